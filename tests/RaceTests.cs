/*
 * Runs race scenes through the stepping host, either with a scripted Person driving through
 * Program.Drive or with inputs set directly. It checks the race from countdown to end panel: HUD
 * text, records and the save file, and the networked path. It also covers keyboard and touch
 * controls, wrong-way resets, AI steering and route choice, off-road and boost caps, effects and
 * camera, position ranking, the waypoint graph and the clock. Small helpers wait for the
 * countdown, find waypoints by name, log value changes, check that a kart sits on its segment and
 * parse clock text. The clock test's expected readings imply steps 0.02 s apart.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityStandardAssets.Vehicles.Car;
using Xunit;

public class RaceTests : SceneTests
{
    /// <summary>
    /// Steps until the controller's FinishRace flag clears, failing after 5 s, and returns the
    /// controller.
    /// </summary>
    static CarControllerBA Started(GameObject car)
    {
        var c = car.GetComponent<CarControllerBA>();
        Assert.True(Host.RunUntil(() => !c.FinishRace, 5), "the countdown did not start the race");
        return c;
    }

    static NodeWayPoint Node(RaceScene s, string name) => s.Waypoints.First(w => w.name == name);

    static float Yaw(GameObject go) => go.transform.eulerAngles.y;

    /// <summary>
    /// Appends value only when it is non-empty and differs from the last entry. Frames showing 2,
    /// 2, 1, 1 log as 2, 1, while a value that comes back later is logged again.
    /// </summary>
    static void Track(List<string> seen, string value)
    {
        if (!string.IsNullOrEmpty(value) && value != seen.LastOrDefault()) seen.Add(value);
    }

    /// <summary>
    /// Passes when the kart lines up with the segment from previousNode to currentNode: heading
    /// within 1 degree, sideways offset within 0.1 m, and upright. The x-z cross product of segment
    /// and offset, divided by the segment length, is the signed distance from the segment's line. A
    /// dot product above 0.99 with world up allows about 8 degrees of tilt.
    /// </summary>
    static void AssertOnSegment(GameObject car)
    {
        var race = car.GetComponent<RaceCarController>();
        Vector3 seg = race.currentNode - race.previousNode, off = car.transform.position - race.previousNode;
        Assert.InRange(Vector3.Angle(car.transform.forward, seg), 0f, 1f);
        Assert.InRange((seg.x * off.z - seg.z * off.x) / seg.magnitude, -0.1f, 0.1f);
        Assert.True(Vector3.Dot(car.transform.up, Vector3.up) > 0.99f);
    }

    /// <summary>
    /// Parses mm:ss:cc into hundredths and fails on any other shape. For example, 01:10:00 gives (1
    /// × 60 + 10) × 100 + 0 = 7000.
    /// </summary>
    static int Hundredths(string clock)
    {
        var m = Regex.Match(clock, @"^(\d\d):(\d\d):(\d\d)$");
        Assert.True(m.Success, $"clock '{clock}' is not mm:ss:cc");
        return (int.Parse(m.Groups[1].Value) * 60 + int.Parse(m.Groups[2].Value)) * 100 + int.Parse(m.Groups[3].Value);
    }

    // The single-player race from the countdown to the end panel.
    [Fact]
    public void Single_race_runs_from_countdown_to_end_panel()
    {
        var s = Scene(RaceMode.SinglePlayer);
        var laps = new List<string>();
        var positions = new List<string>();
        var routes = s.AICars.ToDictionary(c => c, c => new List<NodeWayPoint>());
        bool lights = false;
        float start = 0;
        // The callback runs every step until it returns true or 300 s pass. It ORs in whether
        // every green light was ever lit at once, logs lap and position text changes, and notes
        // when the timer first runs. It also logs each AI kart's waypoint changes.
        bool ended = Program.Drive(null, new Person(s), () =>
        {
            lights |= s.Countdown.green_sprites_list.All(l => l.activeInHierarchy);
            Track(laps, s.UI.laps_text.text);
            Track(positions, s.UI.race_pos_text.text);
            if (start == 0 && s.Timer.activeTimer) start = Time.time;
            foreach (var (car, route) in routes)
            {
                var node = car.GetComponent<RaceCarController>().CurrentNodeWayPoint;
                if (node != route.LastOrDefault()) route.Add(node);
            }
            return s.UI.end_race_ui.activeSelf;
        }, 300);
        float end = Time.time;

        Assert.True(ended, "no end panel within 300 s");
        Assert.True(lights, "the countdown lights never all came on");
        Assert.Equal(new[] { "2", "1", "0" }, laps);
        Assert.True(positions.Count > 1, "the position text never changed");
        foreach (var route in routes.Values)
        {
            // Each AI kart must log more than 13 waypoints, and each one must be a neighbour of
            // the one before, so no kart jumps across the graph.
            Assert.True(route.Count > 13, $"an AI kart only reached {route.Count} waypoints");
            for (int i = 1; i < route.Count; i++) Assert.Contains(route[i], route[i - 1].neighbors);
        }
        Assert.False(s.Timer.activeTimer);
        string clock = s.UI.race_time_text.text;
        Assert.Equal(clock, s.UI.end_race_time_text.text);
        // The shown clock may differ from the measured span between timer start and end panel by
        // at most 2 hundredths. It must not move over 50 more steps, so the timer stopped at the
        // finish.
        Assert.InRange(Hundredths(clock) - (int)Math.Round((end - start) * 100), -2, 2);
        Host.Run(50);
        Assert.Equal(clock, s.UI.race_time_text.text);
        Assert.Empty(Host.Exceptions);
    }

    // A time-trial race stores its record in the profile and the save file.
    [Fact]
    public void Time_trial_stores_its_record_in_profile_and_save_file()
    {
        var s = Scene(RaceMode.TimeTrial);
        // The save file sits under persistentDataPath, in a folder named after the application
        // version, with the save name and the .cks extension.
        string file = Path.Combine(Application.persistentDataPath, Application.version, s.Save.save_file_name + ".cks");
        // Taking the start one second early leaves room for file-time rounding in the write-time
        // check below.
        var before = DateTime.UtcNow.AddSeconds(-1);
        Assert.True(Program.Drive(null, new Person(s), () => s.UI.end_race_ui.activeSelf, 300), "no end panel within 300 s");

        // SelectedLevel counts from 1, so level 1's record is at index 0.
        var record = s.Profile.tt_record_time[s.UI.SelectedLevel - 1];
        Assert.Equal(s.UI.end_race_time_text.text, record.total_record_time);
        Assert.Equal(s.Race.trackBridetiaToken, record.trackBridetiaToken);
        // The total equals the two lap times summed in hundredths, and the third lap slot stays
        // empty.
        Assert.Equal(Hundredths(record.total_record_time), Hundredths(record.lap_01_record_time) + Hundredths(record.lap_02_record_time));
        Assert.Equal("", record.lap_03_record_time);
        Assert.True(File.GetLastWriteTimeUtc(file) >= before, "the save file was not written");
        // The file is JSON that JsonUtility reads back, and the selected profile's entry holds the
        // same total.
        var saved = JsonUtility.FromJson<SaveData>(File.ReadAllText(file));
        Assert.Equal(record.total_record_time, saved.profile_data_list[s.Profiles.selected_profile].tt_record_time[s.UI.SelectedLevel - 1].total_record_time);
        Assert.Empty(Host.Exceptions);
    }

    // A hosted race ends through the network paths; laps and position reach the HUD through the SyncVar hooks.
    [Fact]
    public void Hosted_network_race_ends_with_HUD_set_by_SyncVar_hooks()
    {
        var s = Scene(RaceMode.MultiPlayer);
        // Hosting sends the race through the network path, where laps and position reach the HUD
        // by the local player's SyncVar hooks.
        s.Lobby.HostRace();
        var laps = new List<string>();
        var positions = new List<string>();
        float accelerate = 0;
        Assert.True(Program.Drive(null, new Person(s), () =>
        {
            Track(laps, s.UI.laps_text.text);
            Track(positions, s.UI.race_pos_text.text);
            // local_player is null until the host spawns it, so the null-conditional skips those
            // frames. The highest accelerate value seen is kept.
            var driver = s.Lobby.local_player?.GetComponent<CarControllerBA>().character_container.GetComponentInChildren<Animator>();
            if (driver != null) accelerate = Math.Max(accelerate, driver.GetFloat(Animator.StringToHash("accelerate")));
            return s.UI.end_race_ui.activeSelf;
        }, 300), "no end panel within 300 s");

        var net = s.Lobby.local_player;
        Assert.Equal(new[] { "2", "1", "0" }, laps);
        Assert.Equal(new[] { "1" }, positions);
        Assert.Equal(0, net.laps);
        Assert.Equal(1, net.player_pos);
        // The finish is recorded in the lobby's players_finish_race, while the race's own finish
        // list stays empty.
        Assert.Equal(new[] { net.gameObject }, s.Lobby.players_finish_race);
        Assert.Empty(s.Race.race_finish_car_list);
        Assert.True(s.UI.mp_finish_race_text.activeSelf);
        Assert.Equal("1", s.UI.end_race_pos_text.text);
        Assert.True(accelerate > 0.3f, "the driver's accelerate animation never played");
        Assert.Empty(Host.Exceptions);
    }

    // Keyboard throttle, steering, the brake key, and R resets the kart only when it is slow.
    [Fact]
    public void Keyboard_drives_steers_brakes_and_resets_when_slow()
    {
        var s = Scene(RaceMode.TimeTrial);
        var car = s.Player;
        var shake = car.GetComponent<CarControllerBA>().shake_element;
        // Moving the shake element to x 0.8 lets a shake around that point be told apart from one
        // around the origin.
        shake.transform.localPosition = new Vector3(0.8f, 0, 0);
        var c = Started(car);
        Vector3 p0 = car.transform.position, f0 = car.transform.forward;
        // Full throttle for 50 steps, one second, must push speed past 20 and move the kart more
        // than 3 m along its starting heading.
        Input.SetAxis("Vertical", 1);
        Host.Run(50);
        Assert.True(c.speed > 20 && Vector3.Dot(car.transform.position - p0, f0) > 3, "throttle did not drive the kart");
        c.enabled = false; // on the road the kart switches the shake off each frame
        shake.shake = true;
        Host.Run(5);
        Assert.InRange(shake.transform.localPosition.x, 0.75f, 0.85f); // the camera shakes around its start point
        Assert.NotEqual(0.8f, shake.transform.localPosition.x);
        (shake.shake, c.enabled) = (false, true);
        // Full right steering for 25 steps must turn the yaw by more than 10 degrees. DeltaAngle
        // keeps the difference right across 0/360.
        float yaw = Yaw(car);
        Input.SetAxis("Horizontal", 1);
        Host.Run(25);
        Assert.True(Mathf.DeltaAngle(yaw, Yaw(car)) > 10, "steering right did not turn the kart");

        Input.SetAxis("Horizontal", 0);
        Input.SetAxis("Vertical", 0);
        // With both axes released, L brakes and R asks for a reset. The fast kart must lose more
        // than 5 speed over 20 steps yet stay over 10 degrees off its segment, showing R did not
        // reset it.
        Input.SetKey(KeyCode.L, true);
        Input.SetKey(KeyCode.R, true);
        float fast = c.speed;
        Host.Run(20);
        Assert.True(fast - c.speed > 5, "the brake key did not brake");
        var race = car.GetComponent<RaceCarController>();
        Assert.True(Vector3.Angle(car.transform.forward, race.currentNode - race.previousNode) > 10, "R reset a fast kart");
        // R is still held, so once speed falls below 0.5, within 6 s, the reset puts the kart back
        // on its segment.
        Assert.True(Host.RunUntil(() => c.speed < 0.5f, 6), "the kart did not stop");
        AssertOnSegment(car);
        Assert.Empty(Host.Exceptions);
    }

    // Touch driving through UICarController: accelerate while turning, then brake into reverse.
    [Fact]
    public void Touch_controls_accelerate_turn_and_brake_to_reverse()
    {
        var s = Scene(RaceMode.TimeTrial);
        // On Android with the accelerometer toggle off, steering goes through the touch buttons.
        // The touch controller must drive the same CarControllerBA and show all its time-trial
        // buttons.
        Application.platform = RuntimePlatform.Android;
        s.UI.accelerometer_toggle.isOn = false;
        var car = s.Player;
        var c = Started(car);
        var touch = s.UI.ui_car_controller;
        Assert.Same(c, touch.car);
        Assert.All(touch.timeTrialUI, b => Assert.True(b.activeSelf));

        Vector3 p0 = car.transform.position, f0 = car.transform.forward;
        float yaw = Yaw(car);
        // Turn_Right also accelerates. Over 400 steps, 8 s, the kart must move over 2 m forward,
        // give c.fr a positive steerAngle and turn more than a degree.
        touch.Turn_Right();
        Host.Run(400);
        Assert.True(Vector3.Dot(car.transform.position - p0, f0) > 2, "accelerate did not move the kart forward");
        Assert.True(c.fr.steerAngle > 0 && Mathf.DeltaAngle(yaw, Yaw(car)) > 1, "turn right did not turn the kart");

        touch.StopTurning();
        // Held braking carries on into reverse. After 8 s the reversing flag is set and the
        // velocity points backward at more than 0.2.
        touch.Break_and_Reverse();
        Host.Run(400);
        Assert.True(touch.reversing);
        Assert.True(Vector3.Dot(car.GetComponent<Rigidbody>().velocity, car.transform.forward) < -0.2f, "the kart did not reverse");
        Assert.Empty(Host.Exceptions);
    }

    // A wrong-way or upside-down kart is put back on its segment after 3 s.
    [Theory]
    [InlineData(270f, 0f)]
    [InlineData(90f, 180f)]
    public void Wrong_way_or_flipped_kart_is_put_back_on_its_segment(float yaw, float roll)
    {
        var s = Scene(RaceMode.TimeTrial);
        var car = s.Player;
        Started(car);
        // Yaw 270 faces the kart the wrong way. Yaw 90 with roll 180 faces it the right way but
        // upside down.
        var placed = new Vector3(20, 1.5f, -47);
        car.transform.position = placed;
        car.transform.rotation = Quaternion.Euler(0, yaw, roll);
        // 140 steps are 2.8 s, short of the 3 s limit, so z must still be the placed value. 20
        // more steps pass 3 s, and the kart must then be back on its segment.
        Host.Run(140);
        Assert.Equal(placed.z, car.transform.position.z, 2);
        Host.Run(20);
        AssertOnSegment(car);
        Assert.Empty(Host.Exceptions);
    }

    // Short wrong-way spells, each righted before 3 s, do not add up to a reset.
    [Fact]
    public void Short_wrong_way_spells_do_not_add_up_to_a_reset()
    {
        var s = Scene(RaceMode.TimeTrial);
        var car = s.Player;
        Started(car);
        var placed = new Vector3(20, 1.5f, -47);
        car.transform.position = placed;
        // Wrong way for 2 s, right way for 0.1 s, then wrong way for 2 s again. That is 4 s wrong
        // in total but never 3 s at once, so no reset moves the kart and its yaw stays 270.
        foreach (float yaw in new[] { 270f, 90f, 270f })
        {
            car.transform.rotation = Quaternion.Euler(0, yaw, 0);
            Host.Run(yaw == 90f ? 5 : 100);
        }
        Assert.Equal(placed.z, car.transform.position.z, 2);
        Assert.Equal(270f, Yaw(car), 1);
        Assert.Empty(Host.Exceptions);
    }

    // An AI kart steers around a wall on its line (DrawingRays, avoidance angle) and keeps to the route.
    [Fact]
    public void AI_kart_steers_around_an_obstacle_and_follows_the_route()
    {
        var s = Scene(RaceMode.SinglePlayer);
        var ai = s.AICars.First();
        // The other karts are turned off so only the rock can push the AI kart off its line.
        foreach (var other in s.Cars.Where(c => c != ai)) other.SetActive(false);
        var rock = new GameObject("rock");
        // A 2 m box centred at x 15, z -49.5 has its faces 1 m from the centre. A centre gap over
        // 1.5 m therefore keeps the kart's centre more than half a metre clear of the face.
        rock.transform.position = new Vector3(15, 1, -49.5f);
        rock.AddComponent<BoxCollider>().size = new Vector3(2, 2, 2);
        var race = ai.GetComponent<RaceCarController>();
        var route = new List<string>();
        float gap = -1;
        Host.RunUntil(() =>
        {
            Track(route, race.CurrentNodeWayPoint?.name);
            // The gap is sampled once, on the first step the kart's x reaches the rock's x.
            if (gap < 0 && ai.transform.position.x >= rock.transform.position.x)
                gap = Math.Abs(ai.transform.position.z - rock.transform.position.z);
            return route.LastOrDefault() == "WP03";
        }, 12);
        // The route must be exactly WP00 to WP03 in order, reached within 12 s.
        Assert.Equal(new[] { "WP00", "WP01", "WP02", "WP03" }, route);
        Assert.True(gap > 1.5f, $"the kart passed {gap} m from the obstacle's centre");
        Assert.Empty(Host.Exceptions);
    }

    // Beyond Easy (here Normal) the AI karts are built with that difficulty's settings and drive.
    [Fact]
    public void AI_karts_drive_beyond_easy_difficulty()
    {
        var s = Scene(RaceMode.SinglePlayer);
        s.Race.typeDifficultyGame = TypeDifficulty.Normal;
        s.Race.SettingsLevelsDifficulty.Add(s.Race.SettingsLevelsDifficulty[0]);
        var ai = s.AICars.First();
        Vector3 p0 = ai.transform.position;
        // 400 steps, 8 s, must move the first AI kart over 20 m with no exception logged.
        Host.Run(400);
        Assert.Empty(Host.Exceptions);
        Assert.True(Vector3.Distance(ai.transform.position, p0) > 20, "the AI kart did not drive");
    }

    // The standard-assets CarAIControl turns and drives its car to its target.
    [Fact]
    public void Standard_assets_AI_drives_its_car_to_the_target()
    {
        var s = Scene(RaceMode.SinglePlayer);
        var car = s.AICars.First();
        foreach (var other in s.Cars.Where(c => c != car)) other.SetActive(false);
        // The game's own CarAIController is off, so only the added CarAIControl steers. Its target
        // sits 30 m along x and 10 m along z from the kart.
        car.GetComponent<CarAIController>().enabled = false;
        var target = new GameObject("target").transform;
        target.position = car.transform.position + new Vector3(30, 0, 10);
        var driver = car.AddComponent<CarAIControl>();
        driver.RayPointPositionAxisY = 1f;
        driver.SetTarget(target);
        Started(car);
        float before = Vector3.Distance(car.transform.position, target.position);
        Host.Run(200);
        // After 200 steps, 4 s, the kart must have closed over 10 m and point within 15 degrees of
        // the target. Atan2(x, z) gives the yaw that faces a direction, with 0 along z.
        Vector3 to = target.position - car.transform.position;
        Assert.True(before - to.magnitude > 10, $"the car only closed {before - to.magnitude} m on its target");
        Assert.InRange(Mathf.DeltaAngle(Yaw(car), Mathf.Atan2(to.x, to.z) * Mathf.Rad2Deg), -15f, 15f);
        Assert.Empty(Host.Exceptions);
    }

    // Off-road lowers the caps, a boost lifts them over the strip, and back on the road they return to normal.
    [Fact]
    public void Off_road_slows_the_kart_and_a_boost_lifts_the_caps_until_it_ends()
    {
        var s = Scene(RaceMode.TimeTrial);
        var car = s.Player;
        var c = Started(car);
        // The kart starts at WP03_B1 facing WP03_B2 and runs at full throttle for 60 steps. All
        // four wheels must then count as off the road, with the speed cap more than 10 below its
        // initial value and acceleration lowered.
        Vector3 from = Node(s, "WP03_B1").transform.position, to = Node(s, "WP03_B2").transform.position;
        car.transform.position = from;
        car.transform.rotation = Quaternion.LookRotation(to - from);
        Input.SetAxis("Vertical", 1);
        Host.Run(60);
        Assert.Equal(4, c._out_side_road_wheels);
        float offRoadCap = c.max_speed;
        Assert.True(offRoadCap < c._initial_max_speed - 10 && c.acceleration < c._initial_acceleration, "off-road did not lower the caps");

        // A one-second boost runs for 45 steps, 0.9 s, with the kart still short of WP03_B2. Even
        // so, the off-road count reads 0, the caps equal the item values, speed passes the
        // off-road cap and the turbo trail shows.
        c.IncreaseVelocityByTime(1f);
        Host.Run(45);
        Assert.True(car.transform.position.z < to.z, "the kart left the strip too soon");
        Assert.Equal(0, c._out_side_road_wheels);
        Assert.Equal(c._item_top_speed, c.max_speed);
        Assert.Equal(c._item_top_acceleration, c.acceleration);
        Assert.True(c.speed > offRoadCap + 2 && c.turbo_trails_left.activeSelf, "the boost did not lift the kart past the off-road cap");

        // Once the kart is 8 m past WP03_B2 along z, within 5 s, five more steps must restore the
        // initial caps and turn the trail off.
        Assert.True(Host.RunUntil(() => car.transform.position.z > to.z + 8, 5));
        Host.Run(5);
        Assert.Equal(c._initial_max_speed, c.max_speed);
        Assert.Equal(c._initial_acceleration, c.acceleration);
        Assert.True(c.speed <= c._initial_max_speed + 0.5f && !c.turbo_trails_left.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    // Skid marks on wheel-spin, engine pitch with speed, the driver's animation with steering, the chase camera and rear view.
    [Fact]
    public void Skids_engine_pitch_driver_animation_and_camera_follow_the_drive()
    {
        var s = Scene(RaceMode.TimeTrial);
        var car = s.Player;
        var c = Started(car);
        // The first AudioSource is checked as the engine and the second as the skid.
        var audio = car.GetComponents<AudioSource>();
        var driver = c.character_container.GetComponentInChildren<Animator>();
        var cam = c.car_camera.transform;
        var road = s.Race.skid_trails_on_road_instanced.transform;
        float idlePitch = audio[0].pitch;

        Input.SetAxis("Vertical", 1);
        // Five steps of full throttle from rest must add a skidmark clone under the kart and start
        // the skid sound. After 150 more steps, the road skid container has children and the skid
        // sound has stopped.
        Host.Run(5);
        Assert.Contains(car.GetComponentsInChildren<Transform>(), t => t.name == "skidmark(Clone)");
        Assert.True(audio[1].isPlaying, "no skid sound on wheel-spin");
        Host.Run(150);
        Assert.True(road.childCount > 0 && !audio[1].isPlaying, "the skid did not end on the road once the wheels gripped");
        Assert.True(audio[0].pitch > idlePitch + 0.5f, "engine pitch did not rise with speed");
        // The driver's accelerate value must be at least speed over max_speed minus 0.05. The
        // camera must be within 1 m of the point 2 m up and 4.5 m behind the kart.
        Assert.InRange(driver.GetFloat(Animator.StringToHash("accelerate")), c.speed / c.max_speed - 0.05f, 1f);
        Assert.InRange(Vector3.Distance(cam.position, car.transform.TransformPoint(new Vector3(0, 2, -4.5f))), 0f, 1f);

        Input.SetAxis("Horizontal", 1);
        Host.Run(40);
        Assert.True(driver.GetFloat(Animator.StringToHash("steer")) > 0.4f, "the driver did not lean into the turn");
        Assert.True(cam.localPosition.x > 1, "the camera did not swing out with the steering");
        // Holding Z switches to the rear view: the camera faces against the kart from more than 4
        // m in front. Releasing it puts the camera back behind, facing forward.
        Input.SetKey(KeyCode.Z, true);
        Host.Run(2);
        Assert.True(Vector3.Dot(cam.forward, car.transform.forward) < -0.9f && cam.localPosition.z > 4, "Z did not switch to the rear view");
        Input.SetKey(KeyCode.Z, false);
        Host.Run(2);
        Assert.True(Vector3.Dot(cam.forward, car.transform.forward) > 0.9f && cam.localPosition.z < -4, "releasing Z did not restore the front view");
        Assert.Empty(Host.Exceptions);
    }

    // OrderRacePosition through RaceManager's ranking: fewer laps left first, then the later waypoint, then the nearer one.
    [Fact]
    public void Positions_rank_by_laps_left_then_waypoint_then_distance()
    {
        var s = Scene(RaceMode.SinglePlayer);
        Host.Run(2);
        // Puts a kart a fraction of the way between two named waypoints and faces it along that
        // segment. It then overwrites the kart's node fields and laps left directly, so the
        // ranking reads these values.
        void Place(GameObject car, string from, string to, float along, int lapsLeft)
        {
            var race = car.GetComponent<RaceCarController>();
            NodeWayPoint a = Node(s, from), b = Node(s, to);
            car.transform.position = Vector3.Lerp(a.transform.position, b.transform.position, along);
            car.transform.rotation = Quaternion.LookRotation(b.transform.position - a.transform.position);
            race.previousNodeWayPoint = a;
            race.previousNode = a.transform.position;
            race.CurrentNodeWayPoint = b;
            race.currentNode = b.transform.position;
            race.lapsForStanding = lapsLeft;
        }
        var cars = s.Cars.ToList();
        // Fewer laps left ranks first, so cars[1], with 1 left, is first. Of the three with 2
        // left, cars[3] at 0.7 past WP04 leads cars[0] at 0.3, and cars[2] before WP03 is last.
        // That gives 3, 1, 4, 2.
        Place(cars[0], "WP04", "WP05", 0.3f, 2);
        Place(cars[1], "WP01", "WP02", 0.5f, 1);
        Place(cars[2], "WP02", "WP03", 0.9f, 2);
        Place(cars[3], "WP04", "WP05", 0.7f, 2);
        Host.Run(10);
        Assert.Equal(new[] { 3, 1, 4, 2 }, cars.Select(c => c.GetComponent<RaceCarController>().CurrentPositionRace));
        // The HUD shows the player's place, 2 here.
        Assert.Equal("2", s.UI.race_pos_text.text);
        Assert.Empty(Host.Exceptions);
    }

    // GraphWaypoint: sorted from start to goal, positionNode rising along the route, BFS giving the longest path to the goal.
    [Fact]
    public void Waypoint_graph_orders_the_route_and_measures_longest_paths_to_the_goal()
    {
        var s = Scene(RaceMode.SinglePlayer);
        var g = s.Race.graphWayPoint;
        var loop = Enumerable.Range(1, 12).Select(i => Node(s, $"WP{i:00}")).ToList();
        // The start is the scene's InitialNode, whose positionNode equals the graph Size, and the
        // goal is WP12. positionNode rises strictly from WP01 to WP12, and the branch nodes fall
        // strictly between WP03 and WP04.
        Assert.Same(s.InitialNode, g.GetStartWayPoint());
        Assert.Same(loop[11], g.GetGoalWayPoint());
        Assert.Equal(g.Size, s.InitialNode.positionNode);
        for (int i = 1; i < loop.Count; i++) Assert.True(loop[i - 1].positionNode < loop[i].positionNode);
        foreach (var n in new[] { "WP03_A1", "WP03_A2", "WP03_B1", "WP03_B2" })
            Assert.InRange(Node(s, n).positionNode, loop[2].positionNode + 1, loop[3].positionNode - 1);

        float Length(params string[] path) =>
            path.Zip(path.Skip(1), (a, b) => Vector3.Distance(Node(s, a).transform.position, Node(s, b).transform.position)).Sum();
        // BreadthFirstSearch from WP03 to WP12 must return the longer branch to WP04 plus the WP04
        // to WP12 tail, within 0.01. From the goal to itself it returns 0.
        float tail = Length(loop.Skip(3).Select(n => n.name).ToArray());
        float longest = Math.Max(Length("WP03", "WP03_A1", "WP03_A2", "WP04"), Length("WP03", "WP03_B1", "WP03_B2", "WP04"));
        Assert.InRange(g.BreadthFirstSearch(loop[2], loop[11]), longest + tail - 0.01f, longest + tail + 0.01f);
        Assert.Equal(0f, g.BreadthFirstSearch(loop[11], loop[11]));
        foreach (var w in s.Waypoints)
            Assert.InRange(Vector3.Distance(w.positionUnitSphere, w.transform.position), 0f, 1.01f);
    }

    // NodeWayPoint's weights for the race difficulty set GraphWaypoint's branch choice in proportion.
    [Theory]
    [InlineData(TypeDifficulty.Easy, 0.25)]
    [InlineData(TypeDifficulty.Normal, 0.0)]
    [InlineData(TypeDifficulty.Hard, 1.0)]
    public void Branch_choice_follows_the_weights_of_the_difficulty(TypeDifficulty difficulty, double outerShare)
    {
        var s = Scene(RaceMode.SinglePlayer);
        // A1 and B1 start the two branches. Easy weights of 1 and 3 take A1 one time in four,
        // Normal's 0 on A1 rules it out, and Hard's 0 on B1 makes A1 certain. Over 2000 draws the
        // share must land within 0.04.
        Node(s, "WP03_A1").weighingDifficulty = new NodeWayPoint.Weighing { weighEasy = 1, weighNormal = 0, weighHard = 4 };
        Node(s, "WP03_B1").weighingDifficulty = new NodeWayPoint.Weighing { weighEasy = 3, weighNormal = 5, weighHard = 0 };
        s.Race.typeDifficultyGame = difficulty;
        int outer = Enumerable.Range(0, 2000).Count(_ => s.Race.graphWayPoint.ChooseRandomNeighborNode(s.BranchNode).name == "WP03_A1");
        Assert.InRange(outer / 2000.0, outerShare - 0.04, outerShare + 0.04);
    }

    // TimeController: the HUD clock reads mm:ss:cc and holds while the race is paused.
    [Fact]
    public void Race_clock_reads_minutes_seconds_hundredths_and_holds_while_paused()
    {
        var s = Scene(RaceMode.TimeTrial);
        Started(s.Player);
        // 75 steps at 0.02 s are 1.50 s, shown as 00:01:50. The 25 paused steps add nothing, and
        // 25 more give 2.00.
        Host.Run(75);
        Assert.Equal("00:01:50", s.UI.race_time_text.text);
        s.Race.PauseRace(true);
        Host.Run(25);
        Assert.Equal("00:01:50", s.UI.race_time_text.text);
        s.Race.PauseRace(false);
        Host.Run(25);
        Assert.Equal("00:02:00", s.UI.race_time_text.text);
        Time.timeScale = 1.5f; // 3 hundredths a frame: the carry past 100 is kept
        // 100 steps at 3 hundredths each add 3.00 s to 2.00, giving 00:05:00.
        Host.Run(100);
        Assert.Equal("00:05:00", s.UI.race_time_text.text);
    }
}
