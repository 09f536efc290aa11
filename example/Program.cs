/*
 * Command-line entry point. The first argument picks single, time-trial or multiplayer mode,
 * SceneBuilder builds the scene, a Person drives the player kart and HudPrinter logs what happens.
 * Drive is the shared loop: act, step the host, observe, until a condition holds or the simulated
 * time runs out. Race and Multiplayer chain these loops and turn the outcome into an exit code: 0
 * success, 1 failure, 2 bad usage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class Program
{
    /// <summary>
    /// A limit in simulated seconds on each race loop, measured with Time.time.
    /// </summary>
    const float RaceCapSeconds = 300f;

    public static int Main(string[] args)
    {
        RaceMode mode;
        // With no arguments FirstOrDefault yields null, which falls to the usage message and exit
        // code 2.
        switch (args.FirstOrDefault())
        {
            case "single": mode = RaceMode.SinglePlayer; break;
            case "timetrial": mode = RaceMode.TimeTrial; break;
            case "multiplayer": mode = RaceMode.MultiPlayer; break;
            default:
                Console.Error.WriteLine("usage: dotnet run --project example -- single|timetrial|multiplayer");
                return 2;
        }
        var s = SceneBuilder.Build(mode);
        var hud = new HudPrinter(s);
        var person = new Person(s);
        // In multiplayer the cars come from the lobby after hosting, so no count is printed here.
        hud.Line($"Scene: {mode}, {(mode == RaceMode.MultiPlayer ? "the lobby's players" : $"{s.Cars.Count} karts")}, {s.Race.lapsRace} laps, " +
                 $"{s.Waypoints.Count} waypoints with a fork at {s.BranchNode.name}, {s.Boxes.Count} item boxes");
        return mode == RaceMode.MultiPlayer ? Multiplayer(s, hud, person) : Race(s, hud, person);
    }

    /// <summary>Runs the player loop with the person at the wheel until done() or the time cap.</summary>
    public static bool Drive(HudPrinter hud, Person person, Func<bool> done, float seconds)
    {
        // Checks the condition before the time cap, so a condition met on the last step still
        // returns true. Person acts before each step so its input applies to that step, and the
        // HUD observes afterwards. Either may be null.
        float end = Time.time + seconds;
        while (!done())
        {
            if (Time.time >= end) return false;
            person?.Act();
            Host.Step();
            hud?.Observe();
        }
        return true;
    }

    static int Race(RaceScene s, HudPrinter hud, Person person)
    {
        // After the loop, Host.Run(1) and one more Observe print the end-panel line and late
        // changes, including when the cap was hit.
        bool ended = Drive(hud, person, () => s.UI.end_race_ui.activeSelf, RaceCapSeconds);
        Host.Run(1);
        hud.Observe();
        if (!ended)
        {
            hud.Line($"The race did not end within {RaceCapSeconds} s of simulated time.");
            return 1;
        }
        if (s.Mode == RaceMode.TimeTrial)
        {
            var records = s.Profile.tt_record_time;
            // SelectedLevel is one-based, so level 1 reads record index 0. The bounds check covers
            // profiles holding fewer records.
            int track = s.UI.SelectedLevel - 1;
            if (track < records.Count)
            {
                var r = records[track];
                hud.Line($"Record stored in profile '{s.Profile.player_name}' for track {s.UI.SelectedLevel}: total {r.total_record_time}, laps {r.lap_01_record_time} / {r.lap_02_record_time} / {r.lap_03_record_time}, token {r.trackBridetiaToken}");
            }
            else hud.Line($"No record stored in profile '{s.Profile.player_name}'.");
        }
        hud.Summary();
        return 0;
    }

    static int Multiplayer(RaceScene s, HudPrinter hud, Person person)
    {
        hud.Line($"Lobby: '{s.Profile.player_name}' presses Host (server '{s.Lobby.server_name}', port {s.Lobby.server_port})");
        // Observes right after hosting so the lobby and scene changes print before the race loop
        // starts.
        s.Lobby.HostRace();
        hud.Observe();
        bool ended = Drive(hud, person, () => s.UI.end_race_ui.activeSelf, RaceCapSeconds);
        Host.Run(1);
        hud.Observe();
        if (!ended)
        {
            hud.Line($"The networked race did not end within {RaceCapSeconds} s of simulated time.");
            return 1;
        }
        hud.Line("End panel: the host presses Exit");
        s.UI.exit_net_race();
        hud.Observe();
        // Requires the lobby panel to be shown and the loading screen to be gone, within 10
        // simulated seconds.
        bool back = Drive(hud, person, () => s.Lobby.lobby_ui.activeSelf && !s.UI.loading_ui.activeSelf, 10);
        hud.Line(back ? "Back in the lobby" : "Did not return to the lobby");
        hud.Line("Join panel: listening for LAN servers");
        s.Lobby.ListenServers();
        // Waits up to 5 seconds for the first server row. Host.Run(2) and Observe then let more
        // rows arrive and print them.
        bool listed = Drive(hud, person, () => s.Lobby.servers_container.childCount > 0, 5);
        Host.Run(2);
        hud.Observe();
        hud.Summary();
        // Returns success only when the return to the lobby and the server listing both happened.
        return back && listed ? 0 : 1;
    }
}

/// <summary>
/// The person at the controls: full throttle, steering toward the car's next waypoint, and the
/// item key (K) when an item is ready.
/// </summary>
public class Person
{
    /// <summary>
    /// keyHeld says whether K was pressed on the previous Act call. nextShot is the earliest
    /// Time.time for the next press.
    /// </summary>
    readonly RaceScene s;
    bool keyHeld;
    float nextShot;

    public Person(RaceScene scene) { s = scene; }

    public void Act()
    {
        var car = s.Player;
        // Does nothing until the player's car exists and while it is destroyed.
        if (!car) return;
        Input.SetAxis("Vertical", 1f);
        var target = car.GetComponent<RaceCarController>().m_TargetWayPoint;
        if (target)
        {
            // Atan2(x, z) in the car's local space gives the signed angle to the target from
            // straight ahead, positive to the right.
            Vector3 local = car.transform.InverseTransformPoint(target.position);
            float angle = Mathf.Atan2(local.x, local.z) * Mathf.Rad2Deg;
            // A 20 degree error gives full lock. For example, a target 10 degrees right steers
            // 0.5, and 30 degrees clamps to 1.
            Input.SetAxis("Horizontal", Mathf.Clamp(angle / 20f, -1f, 1f));
        }
        // A press lasts one Act call, because the next call always releases K. A new press needs
        // an available item and half a second since the last one, so a press at 2.0 s allows the
        // next at 2.5 s.
        if (keyHeld)
        {
            Input.SetKey(KeyCode.K, false);
            keyHeld = false;
        }
        else if (car.GetComponent<ItemsManager>().availableItem != ItemType.NULL && Time.time >= nextShot)
        {
            Input.SetKey(KeyCode.K, true);
            keyHeld = true;
            nextShot = Time.time + 0.5f;
        }
    }
}
