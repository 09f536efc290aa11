/*
 * Tests tool components of the race scene. Each test builds objects by hand or through
 * SceneTests.Scene, advances frames with Host.Run or Host.Step, and then checks object state, the
 * saved JSON and Host.Exceptions. Tests that build by hand call Host.Reset first so that objects
 * from earlier tests cannot leak in. The base class's Dispose resets again and deletes the save
 * file. Several expectations depend on exact frame counts, such as 55 frames giving an FPS text of
 * "50".
 */
using System;
using System.IO;
using System.Linq;
using ProBuilder2.Common;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ToolsTests : SceneTests
{
    /// <summary>
    /// Creates a GameObject and optionally parents it. Passing active false lets a test add
    /// components and wire fields before activation, so Awake and OnEnable see the wired values.
    /// </summary>
    static GameObject Obj(string name, GameObject parent = null, bool active = true)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent.transform);
        go.SetActive(active);
        return go;
    }

    // Protection as it stands destroys itself on load, so the trial counter never runs nor shows its dialog.
    [Fact]
    public void Protection_as_it_stands_removes_itself_and_the_trial_counter_stays()
    {
        Host.Reset();
        var canvas = Obj("Canvas");
        // Created inactive so that save_file_name is set before the component starts and loads.
        var save = Obj("SaveManager", null, false).AddComponent<SaveManager>();
        save.save_file_name = SaveName;
        save.gameObject.SetActive(true);
        // Set after loading; the final assertion shows that Save does not change this counter,
        // because the trial logic never ran.
        save.data_to_save.timeCounter = 100;
        var go = Obj("Protection", canvas, false);
        var p = go.AddComponent<Protection>();
        var background = Obj("trial_background", canvas, false);
        var dialog = Obj("trial_dialog", canvas, false);
        // SceneBuilder.Set assigns the named fields, which the test cannot set directly.
        SceneBuilder.Set(p, "background", background);
        SceneBuilder.Set(p, "messageDialog", dialog);
        SceneBuilder.Set(p, "timeLeft", Obj("time_left", go).AddComponent<Text>());
        go.SetActive(true);
        // Runs 150 frames, giving Protection time to remove itself and, if it had run, to show its
        // dialog.
        Host.Run(150);

        // Unity's overloaded equality makes a destroyed object compare equal to null.
        Assert.True(go == null);
        Assert.True(Protection.instance == null);
        Assert.False(background.activeSelf || dialog.activeSelf);
        save.Save();
        Assert.Equal(100, save.data_to_save.timeCounter);
    }

    // What SaveManager.Save writes, the next scene loads into every profile before its first save.
    [Fact]
    public void Save_file_round_trips_through_a_new_scene()
    {
        var s = Scene();
        var profile = s.Profile;
        profile.points = 321;
        profile.selected_character = 5;
        profile.engines_lock_status[2] = true;
        // Only the first lap, the total and the token are read back after reloading.
        profile.tt_record_time.Add(new TTRecord().CreateRecord("00:40:00", "00:41:00", "", "01:21:00", "track_1_token"));
        var carla = s.Profiles.profile_list[1];
        (carla.player_name, carla.points, carla.gas) = ("Carla", 340, 5);
        s.Profiles.selected_profile = 1;
        s.Save.data_to_save.music_volume = 0.25f;
        s.Save.data_to_save.graphics_quality = KKGraphicsQuality.HIGH;
        s.Save.Save();

        // Building again loads the file just written, so any value set above that is not checked
        // is lost.
        s = Scene();
        var p = s.Profiles.profile_list[0];
        Assert.Same(s.Profiles.profile_list[1], s.Profiles.GetCurrentProfile());
        Assert.Equal(("Carla", 340), (s.Profile.player_name, s.Profile.points));
        // Fields this test never changed keep the builder's values, such as the name, user, PIN,
        // skin and gas of 10.
        Assert.Equal(("Ana", "ana", "1234", 5, "0_3", 321, 10), (p.player_name, p.player_user, p.player_pin, p.selected_character, p.car_skin, p.points, p.gas));
        Assert.Equal(new[] { false, false, true }, p.engines_lock_status);
        Assert.Equal(("00:40:00", "01:21:00", "track_1_token"), (p.tt_record_time[0].lap_01_record_time, p.tt_record_time[0].total_record_time, p.tt_record_time[0].trackBridetiaToken));
        Assert.Equal((0.25f, KKGraphicsQuality.HIGH), (s.Save.data_to_save.music_volume, s.Save.data_to_save.graphics_quality));

        Host.Run(1); // the single race's start takes one gas from the selected profile and saves
        var data = JsonUtility.FromJson<SaveData>(File.ReadAllText(Path.Combine(Application.persistentDataPath, Application.version, SaveName + ".cks")));
        // Reads the file from disk after the race start. The second profile's gas has gone from 5
        // to 4, and the first profile's points are still saved.
        Assert.Equal((321, 340, 4, 1), (data.profile_data_list[0].points, data.profile_data_list[1].points, data.profile_data_list[1].gas, data.selected_profile));
    }

    // The credits roll up and InitializeCredits restarts them from the top at the same pace.
    [Fact]
    public void Credits_roll_and_restart_from_the_start()
    {
        Host.Reset();
        var roll = Obj("credits_text");
        // The roll starts 300 below the origin, so the rise is measured as y plus 300.
        roll.transform.position = new Vector3(0, -300, 0);
        // Credits sits beside the roll, on the object whose trigger restarts it, so SetActive(false) stops no lerp.
        var credits = Obj("credits").AddComponent<Credits>();
        credits.animation_target = roll.transform;
        credits.animation_speed = 30f;
        credits.offset_target_position = 120f;

        // After 50 frames the rise must lie between 25 and 30.01, where 30 is animation_speed.
        Host.Run(50);
        float first = roll.transform.position.y + 300;
        Assert.InRange(first, 25f, 30.01f);
        credits.InitializeCredits();
        // InitializeCredits moves the roll back to its start position immediately, not on a later
        // frame.
        Assert.Equal(-300f, roll.transform.position.y, 3);
        Assert.True(roll.activeSelf);
        Host.Run(50);
        // Another 50 frames give the same rise, to two decimals, which shows the restart also
        // resets the pace.
        Assert.Equal(first, roll.transform.position.y + 300, 2);
        Assert.Empty(Host.Exceptions);
    }

    // The scene's FPS counter shows the frame rate and its colour; the hardware panel shows its report and toggles on F1; GCCollector reads and collects.
    [Fact]
    public void FPS_hardware_panel_and_GC_collector_run_in_the_scene()
    {
        var s = Scene();
        Host.Run(55);
        var fps = s.Fps.GetComponent<Text>();
        // After 55 frames the counter reads "50" and uses the white colour from the scene's own
        // thresholds.
        Assert.Equal("50", fps.text);
        Assert.Equal(Color.white, fps.color);

        string report = s.HwInfo.hwinfo_text.text;
        Assert.StartsWith("<b><color=lightblue>Batery Level: </color></b><i>-1</i>\n", report);
        Assert.Contains("<b><color=lightblue>Processor Count: </color></b><i>" + Environment.ProcessorCount + "</i>\n", report);
        // SystemInfo.graphicsShaderLevel is fixed at 50 here, so only that label is checked.
        Assert.Contains("<b><color=lightblue>Graphics Shader Level: </color></b><i>Shader Model 5.0 (DX11.0)</i>\n", report);
        // Each press holds the key for one step and releases it for one step, so each loop counts
        // as one key-down. Starting hidden, three toggles give shown, hidden, shown.
        bool[] shown = new bool[3];
        for (int i = 0; i < 3; i++)
        {
            Input.SetKey(s.HwInfo.show_info_key, true);
            Host.Step();
            Input.SetKey(s.HwInfo.show_info_key, false);
            Host.Step();
            shown[i] = s.HwInfo.hwinfo_window.activeSelf;
        }
        Assert.Equal(new[] { true, false, true }, shown);

        // The logged size must be a whole number of megabytes and no more than the current heap
        // plus 64 MB.
        float mb = SceneBuilder.Get<float>(s.Gc, "debug_max_allocation_size");
        Assert.Equal(Math.Floor(mb), mb);
        Assert.InRange(mb, 0f, GC.GetTotalMemory(false) / 1048576f + 64f);
        // A threshold of zero makes every frame collect, so 3 frames must add at least 3
        // generation-2 collections.
        s.Gc.max_allocation_size = 0f;
        int collections = GC.CollectionCount(2);
        Host.Run(3);
        Assert.True(GC.CollectionCount(2) >= collections + 3);
        Assert.Empty(Host.Exceptions);
    }

    // FPS takes the last colour whose threshold is at or above the rate (50 here), else the first.
    [Theory]
    [InlineData(1000, 30, 15, 0)]
    [InlineData(100, 50, 15, 1)]
    [InlineData(100, 80, 60, 2)]
    [InlineData(40, 30, 15, 0)]
    public void FPS_colour_is_the_last_threshold_at_or_above_the_rate(int a, int b, int c, int expected)
    {
        Host.Reset();
        var go = Obj("fps", null, false);
        var text = go.AddComponent<Text>();
        var fps = go.AddComponent<FPS>();
        var colours = new[] { Color.white, Color.yellow, Color.red };
        // Worked cases at a rate of 50: with thresholds (100,50,15), 100 and 50 are at or above,
        // so the last of them, index 1, wins. With (40,30,15) none qualifies, so index 0 is used.
        fps.fps_colors = new[] { a, b, c }.Select((t, i) => new ColorFPS { name = "c" + i, min_fps_value = t, fps_color = colours[i] }).ToList();
        go.SetActive(true);
        Host.Run(55);
        Assert.Equal("50", text.text);
        Assert.Equal(colours[expected], text.color);
    }

    // The ProBuilder demo highlights, in blue, the one plane face nearest to the moving object.
    [Fact]
    public void Highlight_picks_the_nearest_face()
    {
        Host.Reset();
        var cam = Obj("camera");
        // The tag lets Camera.main find this camera.
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        var mover = Obj("cube").AddComponent<HighlightNearestFace>();
        Host.Run(120);

        var plane = UnityEngine.Object.FindObjectOfType<pb_Object>();
        // The demo itself moves the camera to this position.
        Assert.Equal(new Vector3(25f, 40f, 0f), cam.transform.position);
        var blue = Assert.Single(plane.faces, f => f.color.Equals(Color.blue));
        Assert.All(plane.faces.Where(f => f != blue), f => Assert.Equal(Color.white, f.color));
        // A face's centre is the mean of its four distinct vertices, offset by the plane's
        // position.
        float Distance(pb_Face f) => Vector3.Distance(mover.transform.position,
            plane.transform.position + f.distinctIndices.Aggregate(Vector3.zero, (v, i) => v + plane.vertices[i]) / 4f);
        // The blue face's distance must equal the smallest distance to four decimals, so tied
        // faces also pass.
        Assert.Equal(plane.faces.Min(Distance), Distance(blue), 4);
        Assert.Empty(Host.Exceptions);
    }
}
