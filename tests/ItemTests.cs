/*
 * xUnit tests build a race scene through SceneBuilder, step it with Host, hand items to karts and
 * check what each item does to karts, item boxes and the player's items UI. Each test makes its
 * scene with Scene or SceneBuilder.Build under one shared save name, lays karts out along the x
 * axis with Place, hands out items with Give and fires the player's item with PressK. Every test
 * ends by asserting that Host.Exceptions stayed empty. Draw tests overwrite the GameStore position
 * tables with single-item tables and call SelectItem through SceneBuilder.Call, so each drawn item
 * tells which table it came from. Dispose runs after every test, resetting the host and deleting
 * the save file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ItemTests : IDisposable
{
    const string SaveName = "item_tests";

    /// <summary>
    /// xUnit makes a new instance for each test and calls this afterwards. The file deleted is the
    /// one named after SaveName, under persistentDataPath and the version folder, which is the save
    /// name every scene here is built with.
    /// </summary>
    public void Dispose()
    {
        Host.Reset();
        string file = Path.Combine(Application.persistentDataPath, Application.version, SaveName + ".cks");
        if (File.Exists(file)) File.Delete(file);
    }

    /// <summary>
    /// Runs one step after building so the scene's start-up code has run. With started set, it
    /// hides the countdown semaphore and starts the race directly. Tests that only need items, not
    /// driving karts, pass false.
    /// </summary>
    static RaceScene Scene(bool started)
    {
        var s = SceneBuilder.Build(RaceMode.SinglePlayer, save_file_name: SaveName);
        Host.Run(1);
        if (started)
        {
            s.Countdown.HideSemaphore();
            s.Race.StartRace();
        }
        return s;
    }

    /// <summary>
    /// Karts face +x and move along +x, so a larger x means further ahead. For example,
    /// Place(player, -10, -50, 15) puts the kart at (-10, 0.5, -50) moving at 15 toward +x; with no
    /// speed given, the velocity is zeroed.
    /// </summary>
    static void Place(GameObject car, float x, float z, float speed = 0f)
    {
        car.transform.position = new Vector3(x, 0.5f, z);
        car.transform.rotation = Quaternion.LookRotation(Vector3.right);
        car.GetComponent<Rigidbody>().velocity = Vector3.right * speed;
    }

    // The player's item as the items UI leaves it (ShowItemsUI activates it); an AI kart's as its 3 s timer does.
    static ItemsManager Give(RaceScene s, GameObject car, ItemType item)
    {
        var items = car.GetComponent<ItemsManager>();
        items.selectedItem = item;
        // An AI kart's item is activated on the spot, while the player's goes through ShowItemsUI,
        // whose widgets (items_ui, items_image, items_ammount_text) the tests then read.
        if (items.isIA) items.ActivateItem();
        else s.UI.ShowItemsUI(item, items, false);
        return items;
    }

    /// <summary>
    /// Holds K for exactly one step and then releases it, so each call counts as a single press;
    /// framesAfter further steps give the item time to act.
    /// </summary>
    static void PressK(int framesAfter)
    {
        Input.SetKey(KeyCode.K, true);
        Host.Run(1);
        Input.SetKey(KeyCode.K, false);
        Host.Run(framesAfter);
    }

    static CarControllerBA Car(GameObject car) => car.GetComponent<CarControllerBA>();
    static int Rank(GameObject car) => car.GetComponent<RaceCarController>().CurrentPositionRace;

    /// <summary>
    /// Only x and z count, so vertical bouncing or falling does not. For example, a velocity of (3,
    /// -9, 4) gives 5.
    /// </summary>
    static float FlatSpeed(GameObject car)
    {
        var v = car.GetComponent<Rigidbody>().velocity;
        return (float)Math.Sqrt(v.x * v.x + v.z * v.z);
    }

    /// <summary>
    /// Builds one position table from (item, probability) pairs. The draw test expects the
    /// probabilities to act as relative weights.
    /// </summary>
    static List<Item_Per_Positions> Table(params (ItemType item, int probability)[] entries) =>
        entries.Select(e => new Item_Per_Positions { item = e.item, probability = e.probability }).ToList();

    /// <summary>
    /// Tables are given in place order, starting with first. With fewer than eight, only places one
    /// to four are overwritten and places five to eight keep the store's own tables; fewer than
    /// four throws IndexOutOfRangeException.
    /// </summary>
    static void SetPositionTables(GameStore store, params List<Item_Per_Positions>[] tables)
    {
        store.first_pos_items = tables[0];
        store.second_pos_items = tables[1];
        store.third_pos_items = tables[2];
        store.fourth_pos_items = tables[3];
        if (tables.Length < 8) return;
        store.fifth_pos_items = tables[4];
        store.sixth_pos_items = tables[5];
        store.seventh_pos_items = tables[6];
        store.eighth_pos_items = tables[7];
    }

    // A box gives the player its place's item through the roulette; an AI kart gets (and fires) its own after 3 s.
    [Fact]
    public void Item_box_gives_the_player_its_places_item_through_the_items_UI_and_an_AI_kart_one_after_3_s()
    {
        var s = Scene(true);
        // Each place's table holds a single item, so the item a kart gets shows which table it
        // drew from: the first place gets the boost triple, the second the force field.
        SetPositionTables(s.Store, Table((ItemType.VELOCIMETRO_MULTIPLE, 10)), Table((ItemType.CAMPO_DE_FUERZA, 10)),
            Table((ItemType.IMAN, 10)), Table((ItemType.VELOCIMETRO, 10)));
        var player = s.Player;
        var ai = s.AICars.First();
        var playerItems = player.GetComponent<ItemsManager>();
        var aiItems = ai.GetComponent<ItemsManager>();
        // The player at x 14 is ahead of the AI kart at x 8, so it ranks first and the AI second.
        Place(player, 14, -46.5f);
        Place(ai, 8, -50);
        Input.SetAxis("Vertical", 1f);

        // The roulette opens while availableItem is still NULL; the item itself is asserted to
        // arrive later, after the roulette.
        Assert.True(Host.RunUntil(() => s.UI.items_ui.activeSelf, 2f));
        Assert.Equal(1, Rank(player));
        Assert.Equal(ItemType.NULL, playerItems.availableItem);
        Host.Run(1);
        // The box taken is the one nearest the player; one step after the pickup, both its
        // collider and its renderer must be off.
        var taken = s.Boxes.OrderBy(b => Vector3.Distance(b.transform.position, player.transform.position)).First();
        Assert.False(taken.GetComponent<Collider>().enabled || taken.GetComponent<Renderer>().enabled, "a taken box stays on");

        Assert.True(Host.RunUntil(() => aiItems.selectedItem != ItemType.NULL, 1f));
        // The pick time is recorded so the AI's item can be shown to stay only selected at 2.9 s
        // and to be fired ten steps later.
        float picked = Time.time;
        Assert.Equal(2, Rank(ai));
        Assert.Equal(ItemType.CAMPO_DE_FUERZA, aiItems.selectedItem);

        Assert.True(Host.RunUntil(() => playerItems.HasAvailableItem(), 2.5f));
        Assert.Equal(ItemType.VELOCIMETRO_MULTIPLE, playerItems.availableItem);
        Assert.Equal("VELOCIMETRO_MULTIPLE", s.UI.items_image.sprite.name);
        // The boost triple shows a count of 3.
        Assert.Equal("3", s.UI.items_ammount_text.text);

        Host.RunUntil(() => Time.time >= picked + 2.9f, 3f);
        Assert.Equal(ItemType.CAMPO_DE_FUERZA, aiItems.selectedItem);
        Assert.Equal(ItemType.NULL, aiItems.curretItemEnum);
        Host.Run(10);
        Assert.Equal(ItemType.NULL, aiItems.selectedItem);
        Assert.Equal(ItemType.CAMPO_DE_FUERZA, aiItems.curretItemEnum);
        Assert.IsType<ItemCampoDeFuerza>(aiItems.currentItem);
        // The taken box must come back on, with both its collider and renderer re-enabled.
        Assert.True(Host.RunUntil(() => taken.GetComponent<Collider>().enabled && taken.GetComponent<Renderer>().enabled, 3f), "the box did not come back");
        Assert.Empty(Host.Exceptions);
    }

    // Bomb and force field: an AI's bomb stops every other kart after 3 s but skips the boosted player in its field.
    [Fact]
    public void Bomb_stops_the_other_karts_but_not_the_one_in_a_force_field_which_also_boosts_it()
    {
        var s = Scene(true);
        var player = s.Player;
        var ai = s.AICars.ToList();
        var car = Car(player);
        var playerItems = Give(s, player, ItemType.CAMPO_DE_FUERZA);
        // Activating the force field raises max_speed to _item_top_speed and shows the turbo
        // trails; this is the boost named in the test.
        PressK(1);
        Assert.IsType<ItemCampoDeFuerza>(playerItems.currentItem);
        Assert.False(s.UI.items_ui.activeSelf);
        Assert.Equal(car._item_top_speed, car.max_speed);
        Assert.True(car.turbo_trails_left.activeSelf);

        // The AI's bomb puts a Bomb under the bombTarget of every other AI kart, but none on the
        // shielded player or on the bomber itself.
        var bomber = Give(s, ai[0], ItemType.BOMBA);
        Assert.Equal(ItemType.NULL, bomber.availableItem);
        Assert.Equal(0, playerItems.bombTarget.childCount);
        Assert.Equal(0, bomber.bombTarget.childCount);
        var targets = ai.Skip(1).ToList();
        Assert.All(targets, c => Assert.NotNull(c.GetComponent<ItemsManager>().bombTarget.GetChild(0).GetComponent<Bomb>()));

        // 140 steps on, the targets must still be driving faster than 5, so the bombs have not yet
        // gone off; within the next half second they must all stop.
        Host.Run(140);
        Assert.All(targets, c => Assert.True(FlatSpeed(c) > 5f));
        Assert.True(Host.RunUntil(() => targets.All(c => Car(c).StoppedCar), 0.5f));
        Host.Run(2);
        Assert.All(targets, c =>
        {
            Assert.True(FlatSpeed(c) < 0.5f);
            // Each bombed kart is stopped, marked FinishRace, and its bomb is gone.
            Assert.True(Car(c).FinishRace);
            Assert.Equal(0, c.GetComponent<ItemsManager>().bombTarget.childCount);
        });
        Assert.False(car.StoppedCar);
        Assert.Empty(Host.Exceptions);
    }

    // Box: the box an AI kart drops behind it stops the player who runs into it.
    [Fact]
    public void Box_dropped_by_a_kart_stops_the_kart_that_runs_into_it()
    {
        var s = Scene(true);
        var player = s.Player;
        var ai = s.AICars.ToList();
        // ai[0] is 15 ahead of the player on the same line, and the two other karts are 6 away to
        // either side in z, so only the player drives into the box dropped behind ai[0].
        Place(ai[0], -10, -50);
        Place(player, -25, -50, 15);
        Place(ai[1], -25, -44);
        Place(ai[2], -25, -56);
        Input.SetAxis("Vertical", 1f);

        var dropper = Give(s, ai[0], ItemType.CAJA);
        var box = UnityEngine.Object.FindObjectOfType<ItemCaja>();
        Assert.NotNull(box);
        // The dropped box has no parent, so it stays where it fell rather than following the kart.
        Assert.Null(box.transform.parent);
        Assert.Equal(ItemType.NULL, dropper.availableItem);

        Assert.True(Host.RunUntil(() => Car(player).StoppedCar, 2f));
        Host.Run(25);
        // A destroyed Unity object compares equal to null, so this checks that the box removed
        // itself after the hit.
        Assert.True(box == null);
        Assert.True(FlatSpeed(player) < 0.5f);
        Assert.False(Car(ai[0]).StoppedCar);
        Assert.Empty(Host.Exceptions);
    }

    // Coconut and melon: one press arms it on the support, the target run launches it, and it stops the kart ahead
    // (the melon from a kart at 5, so launched at an ordinary 25).
    [Theory]
    [InlineData(ItemType.COCO, 15f)]
    [InlineData(ItemType.MELON, 5f)]
    public void Coconut_and_melon_arm_launch_and_stop_the_kart_ahead(ItemType item, float speed)
    {
        var s = Scene(true);
        var player = s.Player;
        var ai = s.AICars.ToList();
        var center = player.GetComponent<ItemsManager>().supportOfItems.targets[(int)SupportPosition.CENTER];
        // ai[0] is shifted in z by the centre slot's xAxis curve at finalValue, which puts it on
        // the line the launched item takes.
        float launchSide = center.xAxis.Evaluate(center.finalValue);
        Place(player, -30, -50, speed);
        Place(ai[0], -20, -50 - launchSide, speed);
        Place(ai[1], -2, -44);
        Place(ai[2], -2, -56);
        Input.SetAxis("Vertical", 1f);

        var items = Give(s, player, item);
        // A single press arms the item on the centre slot and sets center.fire; the launch then
        // follows without another press and must happen within half a second.
        PressK(0);
        var thrown = items.currentItem;
        Assert.NotNull(thrown);
        Assert.Same(center.transform, thrown.transform.parent);
        Assert.True(center.fire);

        Assert.True(Host.RunUntil(() => thrown.transform.parent == null, 0.5f));
        Assert.Equal(ItemType.NULL, items.availableItem);
        Assert.Null(items.currentItem);
        Assert.False(s.UI.items_ui.activeSelf);

        Assert.True(Host.RunUntil(() => Car(ai[0]).StoppedCar, 1.5f));
        Host.Run(2);
        Assert.True(thrown == null);
        Assert.True(FlatSpeed(ai[0]) < 0.5f);
        Assert.False(Car(player).StoppedCar);
        Assert.Empty(Host.Exceptions);
    }

    // Triples: SupportOfItems' firing order (last loaded slot first) and AdjustPositions (re-centring the rest).
    [Theory]
    [InlineData(ItemType.COCO_MULTIPLE)]
    [InlineData(ItemType.MELON_MULTIPLE)]
    public void Triples_fire_three_times_right_to_left_and_recentre_the_rest(ItemType item)
    {
        var s = Scene(false);
        var items = Give(s, s.Player, item);
        var support = items.supportOfItems;
        var slots = support.targets;
        Assert.Equal("3", s.UI.items_ammount_text.text);

        // One press loads all three items, one per slot, each at a local y of about 0.21, and
        // closes the items UI.
        PressK(10);
        Assert.False(s.UI.items_ui.activeSelf);
        Assert.Equal(ItemType.NULL, items.availableItem);
        Assert.All(slots, t =>
        {
            Assert.Equal(1, t.transform.childCount);
            Assert.Equal(0.21f, t.transform.GetChild(0).localPosition.y, 2);
        });

        // These are the xAxis inputs expected for the slots still loaded after each shot: 0.45 and
        // 0.55 after the first, 0.5 after the second, and none after the third.
        float[][] recentred = { new[] { 0.45f, 0.55f }, new[] { 0.5f }, new float[0] };
        for (int shot = 0; shot < 3; shot++)
        {
            PressK(15);
            // Shots empty slot 2, then slot 1, then slot 0, and backItemCounter equals the number
            // of items left. For example, it is 2 after the first shot, with slot 2 empty.
            int fired = 2 - shot;
            Assert.Equal(fired, support.backItemCounter);
            Assert.Equal(0, slots[fired].transform.childCount);
            for (int i = 0; i < fired; i++)
            {
                Assert.Equal(1, slots[i].transform.childCount);
                Assert.Equal(slots[i].xAxis.Evaluate(recentred[shot][i]), slots[i].transform.localPosition.x, 3);
            }
        }
        Assert.Null(items.currentItem);
        // Once all three shots are fired, the support must allow its targets to be reset.
        Assert.True(support.CanResetTargets());
        Assert.Empty(Host.Exceptions);
    }

    // Magnet: once its field is on, it takes the item of the kart it touches and shows it in the player's UI.
    [Fact]
    public void Magnet_steals_the_item_of_the_kart_it_touches()
    {
        var s = Scene(false);
        var player = s.Player;
        var ai = s.AICars.First();
        // The AI kart is 3.5 behind the player, at rest.
        Place(ai, player.transform.position.x - 3.5f, player.transform.position.z);
        var aiItems = Give(s, ai, ItemType.VELOCIMETRO_MULTIPLE);
        var items = Give(s, player, ItemType.IMAN);
        PressK(0);
        var magnet = items.currentItem;
        Assert.IsType<ItemIman>(magnet);
        Assert.False(s.UI.items_ui.activeSelf);
        // The magnet's sound loops while its field is on; it must stop once the magnet is gone.
        Assert.True(items.audioSource.loop && items.audioSource.isPlaying, "the magnet's sound does not loop");

        // The stolen triple becomes the player's availableItem, and the AI's item is cleared; one
        // step later the magnet object is destroyed.
        Assert.True(Host.RunUntil(() => items.HasAvailableItem(), 1.5f));
        Assert.Equal(ItemType.VELOCIMETRO_MULTIPLE, items.availableItem);
        Assert.Equal(ItemType.NULL, aiItems.availableItem);
        Assert.True(s.UI.items_ui.activeSelf);
        Assert.Equal("VELOCIMETRO_MULTIPLE", s.UI.items_image.sprite.name);
        Host.Run(1);
        Assert.True(magnet == null);
        Assert.False(items.audioSource.isPlaying);
        Assert.Empty(Host.Exceptions);
    }

    // Magnet: an AI kart's magnet switches on, takes the player's partly fired triple with its
    // HUD, and the AI kart then gets that triple.
    [Fact]
    public void AI_magnet_steals_a_partly_fired_triple_and_gets_it()
    {
        var s = Scene(false);
        var player = s.Player;
        var ai = s.AICars.First();
        Place(ai, player.transform.position.x + 3.5f, player.transform.position.z);
        var items = Give(s, player, ItemType.VELOCIMETRO_MULTIPLE);
        // This press fires one boost of the triple, leaving a count of 2 that the AI's magnet then
        // takes.
        PressK(1);
        Assert.Equal("2", s.UI.items_ammount_text.text);
        var aiItems = Give(s, ai, ItemType.IMAN);
        Assert.IsType<ItemIman>(aiItems.currentItem);

        // When the magnet takes the player's item, it clears currentItem and availableItem and
        // closes the player's items UI.
        Assert.True(Host.RunUntil(() => items.currentItem == null, 1.5f));
        Assert.Equal(ItemType.NULL, items.availableItem);
        Assert.False(s.UI.items_ui.activeSelf);
        Assert.True(Host.RunUntil(() => aiItems.availableItem == ItemType.VELOCIMETRO_MULTIPLE, 1.5f));
        Assert.Empty(Host.Exceptions);
    }

    // Oil: the slick (or each of the three) dropped behind the player spins the kart that follows.
    [Theory]
    [InlineData(ItemType.MANCHA_DE_ACEITE)]
    [InlineData(ItemType.MANCHA_DE_ACEITE_MULTIPLE)]
    public void Oil_spins_the_kart_that_drives_over_it(ItemType item)
    {
        var s = Scene(true);
        var player = s.Player;
        var ai = s.AICars.ToList();
        Place(player, -10, -50, 15);
        Place(ai[0], -25, -50, 15);
        Place(ai[1], -30, -44);
        Place(ai[2], -30, -56);
        Input.SetAxis("Vertical", 1f);

        var items = Give(s, player, item);
        int drops = item == ItemType.MANCHA_DE_ACEITE ? 1 : 3;
        for (int left = drops - 1; left >= 0; left--)
        {
            PressK(3);
            // After each drop except the last, the count left is shown: 2 and then 1 for the
            // triple.
            if (left > 0) Assert.Equal(left.ToString(), s.UI.items_ammount_text.text);
        }
        Assert.Equal(ItemType.NULL, items.availableItem);
        Assert.False(s.UI.items_ui.activeSelf);

        Assert.True(Host.RunUntil(() => Car(ai[0]).StoppedCar, 1.5f));
        // Sums the signed yaw change per step with DeltaAngle, so a wrap from 359 to 1 counts as 2
        // degrees. The old heading is passed first and then replaced within the same call; over 25
        // steps, the skidding kart must turn more than 100 degrees.
        float turned = 0f, heading = ai[0].transform.eulerAngles.y;
        for (int i = 0; i < 25; i++)
        {
            Host.Run(1);
            turned += Mathf.DeltaAngle(heading, heading = ai[0].transform.eulerAngles.y);
        }
        Assert.True(turned > 100f, $"turned {turned}");
        Assert.True(Car(ai[0]).FinishRace);
        Assert.False(Car(player).StoppedCar);
        Assert.Empty(Host.Exceptions);
    }

    // Oil: only the first kart over a slick skids; the one close behind it drives on.
    [Fact]
    public void Oil_spins_only_the_first_kart_over_it()
    {
        var s = Scene(true);
        var ai = s.AICars.ToList();
        Place(s.Player, -10, -50, 15);
        Place(ai[0], -25, -50, 15);
        // ai[1] follows ai[0] 4 behind at the same speed, so it reaches the slick right after
        // ai[0]; 40 steps later it must still be driving.
        Place(ai[1], -29, -50, 15);
        Place(ai[2], -30, -56);
        Input.SetAxis("Vertical", 1f);

        Give(s, s.Player, ItemType.MANCHA_DE_ACEITE);
        PressK(3);
        Assert.True(Host.RunUntil(() => Car(ai[0]).StoppedCar, 1.5f));
        Host.Run(40);
        Assert.False(Car(ai[1]).StoppedCar);
        Assert.Empty(Host.Exceptions);
    }

    // Pinna: it rises ahead of the thrower and drops on the kart in first place.
    [Fact]
    public void Pinna_lands_on_the_race_leader()
    {
        var s = Scene(false);
        // Ten steps before the start give the karts their ranks; the leader has to be an AI kart,
        // so the target is not the thrower.
        Host.Run(10);
        var leader = s.Cars.Single(c => Rank(c) == 1);
        Assert.NotSame(s.Player, leader);

        var items = Give(s, s.Player, ItemType.PINNA);
        PressK(0);
        // The pinna leaves currentItem null at once, unlike the coconut, which waits on the
        // support.
        Assert.Null(items.currentItem);
        Assert.Equal(ItemType.NULL, items.availableItem);
        Assert.False(s.UI.items_ui.activeSelf);

        Assert.True(Host.RunUntil(() => Car(leader).StoppedCar, 4f));
        // Only the leader is stopped.
        Assert.All(s.Cars.Where(c => c != leader), c => Assert.False(Car(c).StoppedCar));
        Assert.Empty(Host.Exceptions);
    }

    // Boost: each boost (one, or the triple's three) lifts the cap and the kart passes its normal top speed.
    [Theory]
    [InlineData(ItemType.VELOCIMETRO)]
    [InlineData(ItemType.VELOCIMETRO_MULTIPLE)]
    public void Boost_and_its_triple_raise_the_speed_past_the_normal_top(ItemType item)
    {
        var s = Scene(true);
        var player = s.Player;
        var car = Car(player);
        Place(player, -10, -50, 19);
        Input.SetAxis("Vertical", 1f);
        // Starting at 19 with full throttle, the speed after 5 steps stays within 1 of max_speed,
        // which is recorded as the normal top speed.
        Host.Run(5);
        float normalTop = car.max_speed;
        Assert.True(car.speed <= normalTop + 1f);

        var items = Give(s, player, item);
        int shots = item == ItemType.VELOCIMETRO ? 1 : 3;
        for (int left = shots - 1; left >= 0; left--)
        {
            PressK(2);
            // Every shot sets max_speed to _item_top_speed.
            Assert.Equal(car._item_top_speed, car.max_speed);
            if (left > 0) Assert.Equal(left.ToString(), s.UI.items_ammount_text.text);
        }
        Assert.Equal(ItemType.NULL, items.availableItem);
        Assert.False(s.UI.items_ui.activeSelf);

        Host.Run(40);
        // 40 steps later the kart must be more than 15 above the normal top speed, with its turbo
        // trails showing.
        Assert.True(car.speed > normalTop + 15f);
        Assert.True(car.turbo_trails_left.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    // Impulse pad: a kart on the pad gets impulse/mass of speed along its heading.
    [Fact]
    public void Impulse_pad_pushes_the_kart_along_its_heading()
    {
        var s = Scene(true);
        var player = s.Player;
        var body = player.GetComponent<Rigidbody>();
        var pad = new GameObject("impulse_pad");
        // The pad stays inactive while its components and fields are set, so Impulse is enabled
        // only once impulse, indicator and indicatorSpeed hold their values.
        pad.SetActive(false);
        pad.transform.position = player.transform.position;
        var trigger = pad.AddComponent<BoxCollider>();
        trigger.isTrigger = true;
        trigger.size = new Vector3(3f, 0.4f, 3f);
        var indicator = pad.AddComponent<MeshRenderer>();
        indicator.materials = new[] { new Material("impulse_arrows") };
        var impulse = pad.AddComponent<Impulse>();
        // An impulse of 10 times the body's mass gives 10/mass·mass = 10 of speed. The forward
        // component must fall between 9.5 and 10.1 and the sideways one within 0.1.
        SceneBuilder.Set(impulse, "impulse", 10f * body.mass);
        SceneBuilder.Set(impulse, "indicator", indicator);
        SceneBuilder.Set(impulse, "indicatorSpeed", 0.5f);
        pad.SetActive(true);

        Host.Run(2);
        Assert.InRange(Vector3.Dot(body.velocity, player.transform.forward), 9.5f, 10.1f);
        Assert.InRange(Vector3.Dot(body.velocity, player.transform.right), -0.1f, 0.1f);
        Assert.Empty(Host.Exceptions);
    }

    // selectItemByProbabilities draws each entry in proportion to its probability, never one at 0.
    [Fact]
    public void Item_draws_follow_the_table_probabilities()
    {
        var s = Scene(false);
        Host.Run(5);
        // Weights of 30, 10 and 0 out of 40 mean that about 300 of the 400 draws should be MELON
        // (260 to 340 is accepted), the rest COCO, and IMAN never.
        var weighted = Table((ItemType.MELON, 30), (ItemType.COCO, 10), (ItemType.IMAN, 0));
        SetPositionTables(s.Store, weighted, weighted, weighted, weighted);
        var items = s.AICars.First().GetComponent<ItemsManager>();

        var counts = new Dictionary<ItemType, int>();
        for (int i = 0; i < 400; i++)
        {
            // selectedItem is set back to NULL before each draw, as it is for a kart that has no
            // pick.
            items.selectedItem = ItemType.NULL;
            SceneBuilder.Call(items, "SelectItem");
            counts[items.selectedItem] = counts.GetValueOrDefault(items.selectedItem) + 1;
        }
        Assert.Equal(new[] { ItemType.MELON, ItemType.COCO }, counts.Keys.OrderBy(k => k));
        Assert.InRange(counts[ItemType.MELON], 260, 340);
        Assert.Empty(Host.Exceptions);
    }

    // In a networked race, SelectItemByPos spreads each place over its share of the eight position tables.
    [Theory]
    [InlineData(3, "1,2,3|4,5,6|6,7,8")]
    [InlineData(4, "1,2|3,4|5,6|7,8")]
    public void Networked_places_draw_from_their_share_of_the_eight_tables(int players, string tablesByPlace)
    {
        var s = SceneBuilder.Build(RaceMode.MultiPlayer, save_file_name: SaveName);
        for (int i = 1; i < players; i++)
        {
            var guest = new GameObject("guest_" + i).AddComponent<ProfileElement>();
            guest.player_name = "guest " + i;
            guest.car_skin = "0_" + i;
            // Each guest gets its own name, skin and character, so the lobby spawns one car per
            // player.
            guest.selected_character = i + 1;
            s.Lobby.lobby_players.Add(guest);
        }
        s.Lobby.HostRace();
        Host.Run(20);
        Assert.Equal(players, s.Race.raceCarPosition.Length);
        // The lobby's spawn calls: every car runs on the server; only the host's own is its local player, with authority.
        var net = s.Cars.Select(c => c.GetComponent<NetworkPlayerController>()).ToList();
        Assert.True(net.All(n => n.isServer));
        Assert.Equal(new[] { s.Lobby.local_player }, net.Where(n => n.isLocalPlayer && n.hasAuthority));
        // Table t holds only ItemType t at weight 10, so a drawn item's value plus one names its
        // table, from 1 to 8.
        SetPositionTables(s.Store, Enumerable.Range(0, 8).Select(t => Table(((ItemType)t, 10))).ToArray());

        // With 3 players, the places use tables 1-3, 4-6 and 6-8, so table 6 is shared; with 4
        // players, each place uses two tables.
        var expected = tablesByPlace.Split('|');
        Assert.Equal(Enumerable.Range(1, players), s.Cars.Select(Rank).OrderBy(p => p));
        foreach (var car in s.Cars)
        {
            var items = car.GetComponent<ItemsManager>();
            var drawn = new SortedSet<int>();
            // With 40 draws, missing one of the tables by chance is unlikely: for three equal
            // tables the chance is about 3·(2/3)^40, under one in a million.
            for (int i = 0; i < 40; i++)
            {
                items.selectedItem = ItemType.NULL;
                SceneBuilder.Call(items, "SelectItem");
                drawn.Add((int)items.selectedItem + 1);
            }
            Assert.Equal(expected[Rank(car) - 1], string.Join(",", drawn));
        }
        Assert.True(s.UI.items_ui.activeSelf);
        Assert.Empty(Host.Exceptions);
    }
}
