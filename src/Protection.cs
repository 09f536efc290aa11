/*
 * Counts down a trial budget in whole seconds, resuming from a counter held by SaveManager and
 * showing the seconds left in a UI text. When the budget is spent it shows a blocking dialog,
 * mutes two audio mixers and stops counting. On quit it saves progress if time remains and
 * otherwise deletes the save file.
 */
using UnityEngine;
using UnityEngine.UI;

public class Protection : MonoBehaviour
{
    [Tooltip ("The ammount of time (seconds) for the trial version")]
    public int timeAmmount = 3600;
    public static Protection instance;
    public int timeCounter;

    private bool have_time;
    private float initialTime;

    [SerializeField]
    private GameObject background;
    [SerializeField]
    private GameObject messageDialog;
    [SerializeField]
    private Text timeLeft;

	// Use this for initialization

	void Awake () {
        Destroy(gameObject);

        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
        
    }
	void Start () {
        have_time = true;
        initialTime = Time.time;
        timeCounter = SaveManager.instance.data_to_save.timeCounter;

    }
	
	// Update is called once per frame
	void Update () {
        if (have_time)
        {
            timeLeft.text = (timeAmmount - timeCounter).ToString()+" s";
            // Each elapsed second of Time.time adds one to timeCounter; resetting initialTime to
            // the current time drops any fraction past that second.
            if (Time.time - initialTime >= 1)
            {
                timeCounter++;
                initialTime = Time.time;
            }
            // The >= test means a stored counter already at or past timeAmmount ends the trial on
            // the first frame.
            if (timeCounter >= timeAmmount)
            {
                background.SetActive(true);
                messageDialog.SetActive(true);
                timeLeft.text = "0 s";
                AudioManager.instance.audio_mixers[1].SetFloat("master_volume", -80);
                AudioManager.instance.audio_mixers[3].SetFloat("master_volume", -80);
                have_time = false;
            }
        }
	}
    public void ButtonAcept()
    {
        Application.Quit();
    }
    private void OnApplicationQuit()
    {
        if (!have_time)
        {
            // The path joins persistentDataPath, the application version and the save file name
            // with a .cks extension; the file is deleted only if present, so a missing file is not
            // an error.
            string deletePath = Application.persistentDataPath + "/" + Application.version + "/" + SaveManager.instance.save_file_name + ".cks";
            if (System.IO.File.Exists(deletePath))
            {
                System.IO.File.Delete(deletePath);
            }
        }
        else
        {
            SaveManager.instance.Save();
        }
    }
}
