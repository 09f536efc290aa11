/*
 * Turns game state into timestamped log lines. Observe runs after each simulation step and prints
 * only what changed since its last call. It reads HUD widgets, lobby server rows, each kart's
 * components and Host.Exceptions. Show keeps the last value for each HUD key, and per-kart state
 * lives in Kart records keyed by the car GameObject. rowsSeen and exceptionsSeen act as cursors,
 * so each row and each exception prints once. Counters grow as transitions are seen, Summary
 * prints them, and EndPanel builds the standings when the end panel opens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Prints what the HUD shows as it changes, and what the items did to the karts, read from the
/// game's state after each frame.
/// </summary>
public class HudPrinter
{
    /// <summary>
    /// Holds the state of one kart as seen on the previous call, which is compared with the live
    /// components to find transitions. Laps starts at -1 and Position at 0, so a kart's first
    /// observation is recorded without being counted as a completed lap or a position change.
    /// </summary>
    class Kart
    {
        public string Name;
        /// <summary>
        /// ItemType.NULL means no item. Selected mirrors ItemsManager.selectedItem and Available
        /// mirrors availableItem.
        /// </summary>
        public ItemType Selected = ItemType.NULL, Available = ItemType.NULL;
        /// <summary>
        /// Each flag holds the last seen value, and a line prints on its false-to-true edge. Driver
        /// and Finished are only ever set to true, so they print at most once per kart.
        /// </summary>
        public bool Stopped, Boosted, Bombed, Shielded, Finished, Driver, OffRoad;
        /// <summary>
        /// Stays set while the kart is on any WP03 node and is cleared on other nodes, so taking
        /// the fork again on a later lap prints again.
        /// </summary>
        public string Route;
        /// <summary>
        /// Laps mirrors lapsToGive, which counts down. Position mirrors CurrentPositionRace.
        /// </summary>
        public int Laps = -1, Position;
    }

    readonly RaceScene s;
    /// <summary>
    /// Holds the last value passed to Show for each key, null included. A widget that hides (null)
    /// and later comes back with the same text therefore prints again.
    /// </summary>
    readonly Dictionary<string, string> shown = new Dictionary<string, string>();
    readonly Dictionary<GameObject, Kart> karts = new Dictionary<GameObject, Kart>();
    /// <summary>
    /// Hold how many server rows and exceptions have been printed. Entries below these indices are
    /// not printed again.
    /// </summary>
    int exceptionsSeen, rowsSeen;
    /// <summary>
    /// These counters only grow. They are incremented in ObserveKart on transitions and read by
    /// Summary.
    /// </summary>
    public int PlayerItemsFired, AIItemsFired, PositionChanges, AILaps, Hits, Spins, Boosts;

    public HudPrinter(RaceScene scene) { s = scene; }

    /// <summary>
    /// Prefixes simulated Time.time, right-aligned in seven characters with two decimals. For
    /// example, 3.5 gives "[   3.50s] text".
    /// </summary>
    public void Line(string text) => Console.WriteLine($"[{Time.time,7:0.00}s] {text}");

    void Show(string key, string value, Func<string, string> format)
    {
        // A first call with null stores null without printing, because the null check below skips
        // the print. Some format callbacks ignore their argument and re-read the widget instead.
        if (shown.TryGetValue(key, out var old) && old == value) return;
        shown[key] = value;
        if (value != null) Line(format(value));
    }

    public void Observe()
    {
        var ui = s.UI;
        // P0 formats the fill as a whole percentage, so fillAmount 0.5 prints as 50 percent with
        // no decimals.
        Show("loading", ui.loading_ui.activeSelf ? $"{ui.loading_text.text} ({ui.loading_image.fillAmount:P0})" : null, v => "Loading screen: " + v);
        // Produces one token per countdown light in list order, "(O)" for an active light and "(
        // )" for an inactive one.
        Show("countdown", ui.race_countdown_ui.activeInHierarchy
            ? string.Join(" ", s.Countdown.green_sprites_list.Select(l => l.activeSelf ? "(O)" : "( )")) : null, v => "Countdown lights " + v);
        string time = ui.race_time_text.text;
        // Only the first five characters are compared, so a line prints when that prefix changes
        // rather than on every fraction. The full text is re-read for printing. For example,
        // "01:23.456" is compared as "01:23".
        Show("time", string.IsNullOrEmpty(time) ? null : time.Substring(0, Math.Min(5, time.Length)), _ => "Race time " + ui.race_time_text.text);
        // The total is read from the live car list at print time.
        Show("pos", NullIfEmpty(ui.race_pos_text.text), v => $"Position {v}/{s.Cars.Count}");
        Show("laps", NullIfEmpty(ui.laps_text.text), v => "Laps left " + v);
        Show("items_ui", ui.items_ui.activeInHierarchy ? "on" : null, _ => "Item window opens (roulette)");
        Show("items_count", ui.items_ui.activeInHierarchy ? NullIfEmpty(ui.items_ammount_text.text) : null, v => "Item window count " + v);
        Show("mp_positions", ui.multiplayer_positions_ui.activeInHierarchy ? "on" : null, _ => "Multiplayer positions panel shown");
        Show("mp_finish", ui.mp_finish_race_text.activeInHierarchy ? "on" : null, _ => "HUD: race finished, waiting for the other players");
        Show("lobby", s.Lobby.lobby_ui.activeSelf ? "on" : null, _ => "Lobby panel shown");
        Show("join", NullIfEmpty(ui.client_ip_text.text), v => $"Join panel fields: ip {v}, port {ui.client_port_text.text}");
        // rowsSeen only grows, so rows appended to servers_container since the last call are
        // printed once each, in child order.
        for (; rowsSeen < s.Lobby.servers_container.childCount; rowsSeen++)
        {
            var row = s.Lobby.servers_container.GetChild(rowsSeen).GetComponent<ServersFoundedBehaviour>();
            Line($"Server row {row.pos}: '{row.server_name.text}' at {row.server_ip.text}:{row.server_port.text}");
        }
        // Iterates a copy of the car list and skips entries that Unity's bool conversion reports
        // as destroyed.
        foreach (var car in s.Cars.ToArray()) if (car) ObserveKart(car);
        // Checked after the karts, so the karts dictionary already holds names for EndPanel to
        // reuse.
        Show("end", ui.end_race_ui.activeSelf ? "on" : null, _ => EndPanel());
        // Each new exception prints once, cut to its first four lines joined with " | ", with the
        // later lines trimmed.
        for (; exceptionsSeen < Host.Exceptions.Count; exceptionsSeen++)
            Line("! exception: " + Host.Exceptions[exceptionsSeen].ToString().Split('\n').Take(4).Aggregate((a, b) => a + " | " + b.Trim()));
    }

    static string NullIfEmpty(string text) => string.IsNullOrEmpty(text) ? null : text;

    string Name(GameObject car)
    {
        // The player kart is matched by reference to s.Player. Other karts are numbered by
        // one-based index among cars that have a CarAIController. A car without one gets IndexOf
        // -1 plus 1, which gives "AI-0".
        if (car == s.Player) return "Your kart";
        var character = car.GetComponent<CarControllerBA>().selected_character;
        return $"AI-{s.Cars.Where(c => c.GetComponent<CarAIController>()).ToList().IndexOf(car) + 1} (character {character})";
    }

    void ObserveKart(GameObject car)
    {
        // The record, and so the name, is made on first sight and kept even if the car list order
        // later changes.
        if (!karts.TryGetValue(car, out var k)) karts[car] = k = new Kart { Name = Name(car) };
        var items = car.GetComponent<ItemsManager>();
        var control = car.GetComponent<CarControllerBA>();
        var race = car.GetComponent<RaceCarController>();
        bool player = !items.isIA;

        // A change from NULL to an item means the kart drove through a box. For AI karts only, a
        // change back to NULL counts as firing the previous item. The player's firing is tracked
        // through availableItem instead.
        if (items.selectedItem != k.Selected)
        {
            if (k.Selected == ItemType.NULL) Line($"{k.Name} drives through an item box");
            else if (!player && items.selectedItem == ItemType.NULL) { AIItemsFired++; Line($"{k.Name} fires {k.Selected}"); }
            k.Selected = items.selectedItem;
        }
        if (items.availableItem != k.Available)
        {
            // Player only. A new non-NULL item is announced with the HUD sprite name. A change
            // from an item to NULL counts as the player firing. A direct change from one item to
            // another prints "Item shown", not a fire.
            if (player && items.availableItem != ItemType.NULL)
                Line($"Item shown: {items.availableItem} (HUD sprite '{s.UI.items_image.sprite?.name}'), ready for K");
            else if (player && k.Available != ItemType.NULL) { PlayerItemsFired++; Line($"You fire {k.Available}"); }
            k.Available = items.availableItem;
        }
        // Reads the private rotate flag before the stop check, so a stop that starts while it is
        // set counts as a spin.
        bool spinning = SceneBuilder.Get<bool>(items, "rotate");
        // Stopped is recorded on both edges. Only the edge into a stop is counted, as a spin or as
        // a hit depending on rotate at that moment.
        if (control.StoppedCar != k.Stopped)
        {
            k.Stopped = control.StoppedCar;
            if (k.Stopped)
            {
                if (spinning) Spins++; else Hits++;
                Line(spinning ? $"{k.Name} skids on an oil slick and spins" : $"{k.Name} is hit and stopped");
            }
        }
        bool boosted = SceneBuilder.Get<bool>(control, "_actived_item_velocity");
        // The assignment inside the condition stores every change. Its result is the new value, so
        // the line and the Boosts count happen only when the flag turns true.
        if (boosted != k.Boosted && (k.Boosted = boosted)) { Boosts++; Line($"{k.Name} is boosted (top speed {control._item_top_speed} km/h)"); }
        // A kart counts as carrying a bomb while bombTarget has any child.
        bool bombed = items.bombTarget.childCount > 0;
        if (bombed != k.Bombed && (k.Bombed = bombed)) Line($"{k.Name} carries a bomb");
        // Counts as off-road while at least one wheel is counted in _out_side_road_wheels.
        bool offRoad = control._out_side_road_wheels > 0;
        if (offRoad != k.OffRoad && (k.OffRoad = offRoad)) Line($"{k.Name} runs onto the off-road strip (outSideRoad: top speed falls)");
        // A kart is shielded while its currentItem is an ItemCampoDeFuerza.
        bool shielded = items.currentItem is ItemCampoDeFuerza;
        if (shielded != k.Shielded && (k.Shielded = shielded)) Line($"{k.Name} raises a force field");
        var ai = car.GetComponent<CarAIController>();
        // Reads the private intellBehavior field only for karts that have a CarAIController. Other
        // karts get null.
        var brain = ai ? SceneBuilder.Get<IntelligentBehavior>(ai, "intellBehavior") : null;
        // The assignment always yields true and sets the latch, so the driver line prints once per
        // kart.
        if (brain != null && !k.Driver && (k.Driver = true))
            Line($"{k.Name} is driven by {brain.GetType().Name} with {SceneBuilder.Get<DifficultyLevelsFactory>(brain, "diffLevelFactory").GetType().Name} and {brain.carControl.GetType().Name}");
        string node = race.CurrentNodeWayPoint ? race.CurrentNodeWayPoint.name : null;
        // Only the first node of each branch names a route. For example, reaching WP03_B1 prints
        // the shortcut line, and WP03_B2 keeps it without printing again.
        string route = node == "WP03_A1" ? "the outer road" : node == "WP03_B1" ? "the off-road shortcut" : null;
        if (route != null && route != k.Route) Line($"{k.Name} takes {route} at the fork");
        if (route != null || (node != null && !node.StartsWith("WP03"))) k.Route = route;
        if (race.lapsToGive != k.Laps)
        {
            // lapsToGive counts down, so a drop for an AI kart is a completed lap. The initial -1
            // is never greater, so the first reading is never counted.
            if (k.Laps > race.lapsToGive && !player) { AILaps++; Line($"{k.Name} completes a lap, {race.lapsToGive} left"); }
            k.Laps = race.lapsToGive;
        }
        if (race.CurrentPositionRace != k.Position)
        {
            // A change away from the initial 0 is not counted, so the first reported position is
            // not a change.
            if (k.Position != 0) PositionChanges++;
            k.Position = race.CurrentPositionRace;
        }
        // Both endKartRace and no laps left are needed, and Finished latches so the line prints
        // once.
        if (race.endKartRace && !k.Finished && race.lapsToGive <= 0)
        {
            k.Finished = true;
            Line($"{k.Name} crosses the finish line");
        }
    }

    IEnumerable<GameObject> FinalOrder()
    {
        // Skips destroyed entries. In multiplayer the lobby's finish list replaces RaceManager's
        // list.
        var finished = s.Race.race_finish_car_list.Where(c => c).ToList();
        if (s.Mode == RaceMode.MultiPlayer) finished = s.Lobby.players_finish_race.Where(c => c).ToList();
        // Finishers come first in finish order, then the other live cars sorted by
        // CurrentPositionRace. For example, finishers [player, AI-2] with AI-1 at position 3 and
        // AI-3 at 4 give player, AI-2, AI-1, AI-3.
        return finished.Concat(s.Cars.Where(c => c && !finished.Contains(c))
            .OrderBy(c => c.GetComponent<RaceCarController>().CurrentPositionRace));
    }

    string EndPanel()
    {
        // Uses the Kart record's name when one exists and computes it otherwise. Numbering is
        // one-based in FinalOrder's order.
        var order = FinalOrder().Select((c, i) => $"{i + 1}. {karts.GetValueOrDefault(c)?.Name ?? Name(c)}");
        // The second line's eleven leading spaces line it up under the text that follows Line's
        // timestamp prefix.
        return $"End-of-race panel: position {s.UI.end_race_pos_text.text}, time {s.UI.end_race_time_text.text}\n" +
               $"           Final order: {string.Join(", ", order)}";
    }

    public void Summary()
    {
        // The exceptions figure is the whole Host.Exceptions count, not only those already
        // printed.
        Line($"Summary: items fired by you {PlayerItemsFired}, by AI karts {AIItemsFired}; hits {Hits}, spins {Spins}, boosts {Boosts}; " +
             $"position changes {PositionChanges}; AI laps {AILaps}; exceptions {Host.Exceptions.Count}");
    }
}
