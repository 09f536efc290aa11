/*
 * Shows a frame-rate readout in a UI Text: LateUpdate sums per-frame rates, averages them once per
 * interval, writes the result from a cached string table, and then ColorizeFPS recolors the text
 * from a threshold list.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

[RequireComponent (typeof(Text))]
public class FPS : MonoBehaviour
{
    [Tooltip("FPS update interval (on seconds)")]
    public float updateInterval = 1.0f;

    [Tooltip("FPS limit (on screen)")]
    public int fps_limit = 200;

    private float accum;  
    private int frames;   
    private float timeleft; 
    private int fps;

    private Text fps_text;
	private string fps_text_format;
    /// <summary>
    /// Filled in Start with the strings "0" to fps_limit, so an index equals the value it shows and
    /// no string is built per update.
    /// </summary>
    private static List<string> fps_values = new List<string>();

    [Tooltip("FPS colors range (on descendent order)")]
    public List<ColorFPS> fps_colors = new List<ColorFPS> ();
    private int selected_fps_color = -1;

	void Start()
    {  
        timeleft = updateInterval;  
        fps_text = GetComponent<Text>();

        for (int i = 0; i <= fps_limit; ++i) 
        {
            fps_values.Add(i.ToString());
        }
    }  

    void LateUpdate()
    {  
        timeleft -= Time.deltaTime;  
        // Each frame adds its instantaneous rate, scaled by timeScale; for example, deltaTime 0.02
        // at timeScale 1 adds 50.
        accum += Time.timeScale/Time.deltaTime;  
        ++frames;  

        if (timeleft <= 0.0)
        {
            // Mean over the interval; for example, 60 frames summing to 3000 give 50.
            fps = Mathf.RoundToInt(accum / frames);
            // The clamp keeps the index inside the 0..fps_limit table, and the comparison skips
            // reassigning identical text.
            if(fps_text.text != fps_values[Mathf.Clamp(fps, 0, fps_limit)])
            {
                fps_text.text = fps_values[Mathf.Clamp(fps, 0, fps_limit)];
            }
				    
			timeleft = updateInterval;  
			accum = 0.0f;  
			frames = 0; 

            ColorizeFPS();
		}  
    }

    void ColorizeFPS()
    {
        selected_fps_color = -1;
        for (int i = 0; i < fps_colors.Count; ++i)
        {
            // The last entry whose threshold is at or above fps wins. With thresholds 60 and 30,
            // fps 25 picks index 1 and fps 45 picks index 0.
            if(fps <= fps_colors[i].min_fps_value)
            {
                selected_fps_color = i;
            }
        }

        if(selected_fps_color != -1)
        {
            fps_text.color = fps_colors[selected_fps_color].fps_color;
        }
        else
        {
            // Used when fps exceeds every threshold, such as 90 with thresholds 60 and 30, so
            // fps_colors must not be empty.
            fps_text.color = fps_colors[0].fps_color;
        }
    }
}
