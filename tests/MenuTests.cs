/*
 * Runs the menu scenes through the step host. It covers LAN server discovery into the client
 * address fields, profile selection into the garage showcase, the points shop with its QR
 * fallback, ranking publication against a live portal, and the two text ciphers. The scene-based
 * tests build a scene with Scene(), wire extra components by hand with the Child and Shop helpers,
 * and advance frames with Host.Run or Host.RunUntil. Each of them ends by asserting that
 * Host.Exceptions is empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;

public class MenuTests : SceneTests
{
    /// <summary>
    /// Creates a named child GameObject under parent, sets its active state before adding the
    /// component, and returns that component. Callers use Child&lt;Transform&gt; only to get a bare
    /// child object through its gameObject.
    /// </summary>
    static T Child<T>(GameObject parent, string name, bool active = true) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        go.SetActive(active);
        return go.AddComponent<T>();
    }

    /// <summary>
    /// Turns the scene's second profile slot into a named player. The chained assignment puts the
    /// same name in both the displayed label and player_name. Callers rely on index 1 existing in
    /// profile_list.
    /// </summary>
    static ProfileElement SecondProfile(RaceScene s, string name, string user, string pin)
    {
        var p = s.Profiles.profile_list[1];
        p.profile_name.text = p.player_name = name;
        p.player_user = user;
        p.player_pin = pin;
        return p;
    }

    // The server list fills from the LAN broadcast, a row fills the address; TrimIP leaves the prefix.
    [Fact]
    public void Server_list_fills_from_broadcast_and_a_row_or_TrimIP_fills_the_address()
    {
        var s = Scene();
        // The scene's own lobby both broadcasts and listens, so it finds itself as well as the
        // second host created below.
        s.Lobby.StartBroadcast(true);
        s.Lobby.ListenServers();
        var otherHost = new GameObject("other_host").AddComponent<NetworkDiscovery>();
        // The payload is name:port. The expected rows below show the space in the name turned into
        // an underscore and 7778 split off as the port.
        otherHost.broadcastData = "Sala dos:7778";
        otherHost.StartAsServer();
        Host.Run(5);

        // The scene's own lobby is expected as the first row. The first row fills the client
        // address fields and is the only highlighted one.
        var rows = s.Lobby.servers_container.gameObject.GetComponentsInChildren<ServersFoundedBehaviour>();
        Assert.Equal(new[] { "Kart_LAN", "Sala_dos" }, rows.Select(r => r.server_name.text));
        Assert.Equal(new[] { "7777", "7778" }, rows.Select(r => r.server_port.text));
        Assert.Equal("127.0.0.1", s.UI.client_ip_text.text);
        Assert.Equal("7777", s.UI.client_port_text.text);
        Assert.Equal(new[] { true, false }, rows.Select(r => r.background_image.enabled));

        // Clicking the second row moves both the port and the highlight to it, so only one row
        // stays highlighted.
        rows[1].OnClickServer();
        Assert.Equal("7778", s.UI.client_port_text.text);
        Assert.True(rows[1].background_image.enabled);
        Assert.False(rows[0].background_image.enabled);

        // TrimIP runs on a fresh object and is given one step. It writes the machine's own IPv4
        // address, cut to three dot-terminated number groups, into the client IP field.
        new GameObject("ip_discovery").AddComponent<IPDiscovery>().TrimIP();
        Host.Run(1);
        string prefix = s.UI.client_ip_text.text;
        // Collects the machine's IPv4 addresses on Ethernet or Wi-Fi interfaces that are up. The
        // prefix check is skipped when there are none.
        var own = NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.OperationalStatus == OperationalStatus.Up &&
                (n.NetworkInterfaceType == NetworkInterfaceType.Ethernet || n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211))
            .SelectMany(n => n.GetIPProperties().UnicastAddresses)
            .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
            .Select(a => a.Address.ToString()).ToList();
        if (own.Count > 0)
        {
            Assert.Matches(@"^(\d+\.){3}$", prefix);
            Assert.Contains(own, a => a.StartsWith(prefix));
        }
        Assert.Empty(Host.Exceptions);
    }

    // SelectProfile highlights and loads one profile; the garage shows it and the showcase turns.
    [Fact]
    public void Selecting_a_profile_loads_it_into_the_garage_whose_showcase_rotates()
    {
        var s = Scene();
        var ana = s.Profile;
        // The second slot starts as Nuevo, so SelectProfile's load from the save list visibly
        // replaces its name, user and pin.
        var beto = SecondProfile(s, "Nuevo", "nuevo", "0000");

        // Assembles the garage by hand: a kart with a rotation script, a shadow that starts
        // hidden, two anchor points, a background and a logo image, and one child per character.
        // Of the two background sprites, index 0 is the default view and index 1 the profile view.
        var g = new GameObject("garage").AddComponent<ProfileCarCustomization>();
        g.profile_kart = new GameObject("profile_kart");
        var rotation = g.profile_kart.AddComponent<ProfileCarRotation>();
        rotation.auto_rotation_speed = 30f;
        g.profile_kart_shadow = Child<Transform>(g.gameObject, "shadow", false).gameObject;
        g.default_pos = Child<Transform>(g.gameObject, "default_pos");
        g.profile_pos = Child<Transform>(g.gameObject, "profile_pos");
        g.profile_pos.position = new Vector3(2, 0, 1);
        g.background_image = Child<Image>(g.gameObject, "background");
        g.logo = Child<Image>(g.gameObject, "logo");
        g.characters_list = Enumerable.Range(0, SceneBuilder.Characters).Select(i => Child<Transform>(g.gameObject, "character_" + i).gameObject).ToList();
        g.backgrounds_list = new List<Sprite> { new Sprite("bg_default"), new Sprite("bg_profile") };
        s.Profiles.profile_car_customization = g;
        Host.Run(1); // the race scene's start saves the profiles over the save data, so it is set after
        // Entry 1 of this list, not the values set on the slot, is what SelectProfile loads into
        // beto.
        s.Save.data_to_save.profile_data_list = new List<ProfileData>
        {
            new ProfileData { profile_name = "Ana", profile_user = "ana", selected_character = 1 },
            new ProfileData { profile_name = "Beto", profile_user = "beto", profile_pin = "5678", selected_character = 4, car_skin = "1_2", points = 77 },
        };

        // Selecting slot 1 makes beto's button fully opaque and ana's transparent, and copies
        // Beto's saved fields over the slot's own. It also moves the kart to profile_pos, shows
        // the shadow, sets the profile background and hides the logo.
        beto.SelectProfile();
        Assert.Equal(1, s.Profiles.selected_profile);
        Assert.Same(beto, s.Profiles.GetCurrentProfile());
        Assert.Equal(1f, beto.profile_button_image.color.a);
        Assert.Equal(0f, ana.profile_button_image.color.a);
        Assert.Equal(("Beto", "beto", "5678", 4, "1_2", 77), (beto.profile_name.text, beto.player_user, beto.player_pin, beto.selected_character, beto.car_skin, beto.points));
        // Only the child at selected_character index 4 stays active.
        Assert.Equal(new[] { 4 }, Enumerable.Range(0, g.characters_list.Count).Where(i => g.characters_list[i].activeSelf));
        Assert.Equal(g.profile_pos.position, g.profile_kart.transform.position);
        Assert.True(g.profile_kart_shadow.activeSelf);
        Assert.Equal("bg_profile", g.background_image.sprite.name);
        Assert.False(g.logo.enabled);

        // Fifty steps make one second here, so an auto_rotation_speed of 30 turns the kart 30
        // degrees about z.
        Host.Run(50);
        Assert.Equal(30f, g.profile_kart.transform.eulerAngles.z, 1);
        // SceneBuilder.Call starts a drag through OnMouseDown. Each of the ten steps then moves
        // the mouse 10 px further right.
        SceneBuilder.Call(rotation, "OnMouseDown");
        for (int i = 1; i <= 10; i++) { Input.SetMousePosition(new Vector3(10 * i, 0, 0)); Host.Step(); }
        // The accepted band puts the angle between 8.9 and 10.1 times manual_rotation_speed below
        // 30 degrees, about one manual_rotation_speed per drag step.
        Assert.InRange(g.profile_kart.transform.eulerAngles.z, 30f - 10.1f * rotation.manual_rotation_speed, 30f - 8.9f * rotation.manual_rotation_speed);
        SceneBuilder.Call(rotation, "OnMouseUp");

        // Returning to the default view stops the turning, so the angle holds to three decimals
        // over 20 steps. The kart, shadow, background and logo also go back to their default
        // state.
        g.ChangeCarPosition(true);
        float z = g.profile_kart.transform.eulerAngles.z;
        Host.Run(20);
        Assert.Equal(z, g.profile_kart.transform.eulerAngles.z, 3);
        Assert.Equal(g.default_pos.position, g.profile_kart.transform.position);
        Assert.False(g.profile_kart_shadow.activeSelf);
        Assert.Equal("bg_default", g.background_image.sprite.name);
        Assert.True(g.logo.enabled);
        Assert.Empty(Host.Exceptions);
    }

    /// <summary>
    /// Builds a points shop on a root that stays inactive until every reference is set. The device
    /// component's sent and delivered events are wired to the shop's handlers. The QR component
    /// gets its image, code field and two panels, with the QR panel starting hidden. Returns the QR
    /// component and hands the shop out through shop.
    /// </summary>
    static QRSMS Shop(out sms shop)
    {
        var root = new GameObject("points_shop");
        root.SetActive(false);
        var device = root.AddComponent<SmsComponent>();
        shop = root.AddComponent<sms>();
        var qr = root.AddComponent<QRSMS>();
        qr.imgQR = Child<RawImage>(root, "qr_image");
        qr.inputCode = Child<InputField>(root, "code");
        qr.points_shop_ui = Child<Transform>(root, "points_shop_ui").gameObject;
        qr.qr_code_ui = Child<Transform>(root, "qr_code_ui", false).gameObject;
        shop.qr = qr;
        shop.smsComponent = device;
        device.sent_Notification = new EventReceived();
        device.sent_Notification.AddListener(shop.SentNotification);
        device.delivered_Notification = new EventReceived();
        device.delivered_Notification.AddListener(shop.Delivereds_notification);
        root.SetActive(true);
        return qr;
    }

    // The shown QR code, read back and decrypted.
    static string QRText(QRSMS qr)
    {
        // Reads the shown QR back from its texture. Each Color32 pixel is unpacked into four bytes
        // in r, g, b, a order, matching the RGBA32 format given to ZXing.
        var tex = (Texture2D)qr.imgQR.texture;
        var px = tex.GetPixels32();
        var bytes = new byte[px.Length * 4];
        for (int i = 0; i < px.Length; i++) (bytes[4 * i], bytes[4 * i + 1], bytes[4 * i + 2], bytes[4 * i + 3]) = (px[i].r, px[i].g, px[i].b, px[i].a);
        // PureBarcode tells ZXing the image holds only the code. A null result means nothing
        // decoded; otherwise the decoded text goes through MD5.Desencriptar.
        var read = new ZXing.BarcodeReaderGeneric { Options = { PureBarcode = true } }.Decode(new ZXing.RGBLuminanceSource(bytes, tex.width, tex.height, ZXing.RGBLuminanceSource.BitmapFormat.RGBA32));
        Assert.NotNull(read);
        return MD5.Desencriptar(read.Text);
    }

    // Off Android the purchase shows a QR of the encrypted request; a wrong code is refused, the game's own code pays.
    [Theory]
    [InlineData(false, "8022|GPRE", 100)]
    [InlineData(true, "8023|GAM", 250)]
    public void Buying_points_shows_the_QR_refuses_a_wrong_code_and_pays_the_generated_one(bool expensive, string request, int points)
    {
        var s = Scene();
        var qr = Shop(out var shop);
        // Off Android, BuyPoints goes straight to the QR panel and hides the shop panel.
        shop.BuyPoints(expensive);
        Assert.True(qr.qr_code_ui.activeSelf);
        Assert.False(qr.points_shop_ui.activeSelf);

        // The code comes from points_code through SceneBuilder.Get. The decrypted QR text must
        // start with that code and a bar, and end with the theory row's request and the fixed
        // tail.
        string code = SceneBuilder.Get<int>(qr, "points_code").ToString();
        string plain = QRText(qr);
        Assert.StartsWith(code + "|", plain);
        Assert.EndsWith("|" + request + " KAR ana/1/1/1", plain);

        // Picks a wrong code that can never equal the real one: 1001 when the code happens to be
        // 1000, otherwise 1000.
        qr.inputCode.text = code == "1000" ? "1001" : "1000";
        qr.ValidateCode();
        Assert.Equal("Código Incorrecto", s.UI.info_ui_tile.text);
        // A refused code credits nothing and leaves the QR panel up.
        Assert.Equal(0, s.Profile.points);
        Assert.True(qr.qr_code_ui.activeSelf);

        qr.inputCode.text = code;
        // The right code credits the theory row's points, 100 for the cheap purchase and 250 for
        // the expensive one, and swaps the panels back.
        qr.ValidateCode();
        Assert.Equal("Compra Realizada", s.UI.info_ui_tile.text);
        Assert.Equal(points, s.Profile.points);
        Assert.False(qr.qr_code_ui.activeSelf);
        Assert.True(qr.points_shop_ui.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    // On Android the SMS goes to a phone with no service: the failed send adds no points and falls back to the QR, whose code pays.
    [Fact]
    public void Buying_points_on_an_Android_phone_without_service_falls_back_to_the_QR()
    {
        var s = Scene();
        // The platform is set before Shop builds the components, so BuyPoints takes the SMS path.
        Application.platform = RuntimePlatform.Android;
        var qr = Shop(out var shop);
        shop.BuyPoints(false);
        Assert.Equal("Compra en proceso", s.UI.info_ui_tile.text);
        Assert.True(s.UI.info_ui.activeSelf);
        Assert.False(qr.qr_code_ui.activeSelf);
        // Two steps later the failed send has closed the in-progress panel and opened the QR, with
        // points still at 0.
        Host.Run(2);
        Assert.False(s.UI.info_ui.activeSelf);
        Assert.True(qr.qr_code_ui.activeSelf);
        Assert.Equal(0, s.Profile.points);

        // The code entered is the first bar-separated field of the decrypted QR text.
        qr.inputCode.text = QRText(qr).Split('|')[0];
        qr.ValidateCode();
        Assert.Equal("Compra Realizada", s.UI.info_ui_tile.text);
        Assert.Equal(100, s.Profile.points);
        Assert.Empty(Host.Exceptions);
    }

    // A time-trial record is shared through both paths; a better time moves it down; no portal, an error panel.
    [Fact]
    public async System.Threading.Tasks.Task Sharing_the_ranking_shows_the_portal_table_and_reports_a_lost_connection()
    {
        var s = Scene(RaceMode.TimeTrial);
        var ana = s.Profile;
        SecondProfile(s, "Beto", "beto", "5678");
        var share = s.Share;
        Host.Run(1);
        // Ana finishes slot 0 in 01:10:00 and Beto slot 1 in 01:05:00. Each EndRace stores the
        // selected profile's time as its record for the track, tagged with track_1_token.
        foreach (var (index, time) in new[] { (0, "01:10:00"), (1, "01:05:00") })
        {
            s.Profiles.selected_profile = index;
            s.UI.UpdateRaceTime(time);
            s.UI.EndRace();
        }
        Assert.Equal(("01:10:00", "track_1_token"), (ana.tt_record_time[0].total_record_time, ana.tt_record_time[0].trackBridetiaToken));

        // The portal listens on port 0, so a free port is picked. The share component's url is
        // pointed at it through SceneBuilder.Set.
        var app = RankingServer.RankingPortal.Start("http://127.0.0.1:0");
        try
        {
            SceneBuilder.Set(share, "url", app.Urls.First() + "/api/web/ranking");
            // Publishes one profile's record and returns the table text. The web-client path
            // finishes within the call. The other path runs over frames, so it steps until the
            // info panel shows, failing after 10 s. Hiding the panel first keeps an earlier panel
            // from passing the check.
            string Shared(int profile, bool webClient)
            {
                s.Profiles.selected_profile = profile;
                s.UI.info_ui.SetActive(false);
                if (webClient) share.StartConnectionAndroid(1);
                else { share.StartConection(1); Assert.True(Host.RunUntil(() => s.UI.info_ui.activeSelf, 10f)); }
                Assert.True(s.UI.info_ui.activeSelf);
                Assert.Equal("Ranking publicado con éxito", s.UI.info_ui_tile.text);
                return s.UI.info_ui_message.text;
            }
            // The sharing player's own row is wrapped in a white colour tag. Publishing the same
            // record again by the other path still leaves ana alone at rank 1.
            Assert.StartsWith("<color=white>  1 01:10:00 - ana", Shared(0, false));
            Assert.StartsWith("Ver ranking completo", share.WebDirecction.text);
            Assert.StartsWith("<color=white>  1 01:10:00 - ana", Shared(0, true));
            // Beto's 01:05:00 takes rank 1 and pushes ana to 2. When ana publishes again, beto's
            // row is the first line and her coloured row the second.
            string beto = Shared(1, true);
            Assert.StartsWith("<color=white>  1 01:05:00 - beto", beto);
            Assert.Contains("  2 01:10:00 - ana", beto);
            var lines = Shared(0, true).Split('\n');
            Assert.StartsWith("  1 01:05:00 - beto", lines[0]);
            Assert.StartsWith("<color=white>  2 01:10:00 - ana", lines[1]);

            // Five players on the track: the fifth sees the top three, the row above its own and its own; the leader, the top three.
            string[] Rows(string table) => table.TrimEnd('\n').Split('\n').Select(l => l.Replace("</color>", "|").TrimEnd()).ToArray();
            // Reuses slot 2 for three more players, each with pin 1111 and one record on the same
            // track token. Each is published in turn, so the portal ends with five times.
            var slot = s.Profiles.profile_list[2];
            string last = null;
            foreach (var (user, time) in new[] { ("carla", "01:20:00"), ("dani", "01:30:00"), ("eva", "01:40:00") })
            {
                (slot.player_user, slot.player_pin) = (user, "1111");
                slot.tt_record_time = new List<TTRecord> { new TTRecord().CreateRecord("", "", "", time, "track_1_token") };
                last = Shared(2, true);
            }
            // Rows turns the closing colour tag into a bar and trims trailing spaces, so the
            // padding inside eva's coloured row stays visible before the bar.
            Assert.Equal(new[] { "  1 01:05:00 - beto", "  2 01:10:00 - ana", "  3 01:20:00 - carla", "  4 01:30:00 - dani", "<color=white>  5 01:40:00 - eva         |" }, Rows(last));
            Assert.Equal(new[] { "<color=white>  1 01:05:00 - beto        |", "  2 01:10:00 - ana", "  3 01:20:00 - carla" }, Rows(Shared(1, true)));
        }
        finally { await app.StopAsync(); }

        // With the portal stopped, the same call reaches no server and shows the connection-error
        // title.
        s.UI.info_ui.SetActive(false);
        share.StartConnectionAndroid(1);
        Assert.True(s.UI.info_ui.activeSelf);
        Assert.Equal("Error de conexión", s.UI.info_ui_tile.text);
        Assert.Empty(Host.Exceptions);
    }

    // Vigenere shifts only charset characters, skipping the key over the rest, and Decode inverts Code.
    [Theory]
    [InlineData("abc", "b", "bcd")]
    [InlineData("9z", "b", "a0")]
    [InlineData("a b-c", "bc", "b d-d")]
    [InlineData("ana 1234 1**01:10:00", "replace_with_ranking_key", "rrp c258 n**8k:8h:0d")]
    public void Vigenere_codes_and_decodes(string plain, string seed, string coded)
    {
        // With seed b, each charset character moves one place: abc becomes bcd, z wraps to 0 and 9
        // wraps back to a. In a b-c with seed bc, a moves by b to b, the space stays, b moves by c
        // to d, the dash stays, and c moves by b again to d. So the key advances only on charset
        // characters.
        Assert.Equal(coded, new Vigenere(plain, seed).Code());
        Assert.Equal(plain, new Vigenere(coded, seed).Decode());
    }

    // MD5's cipher round-trips any UTF-8 text and hides it in Base64.
    [Theory]
    [InlineData("1234|Juego|8022|GPRE KAR ana/1/1/1")]
    [InlineData("Código ñandú")]
    [InlineData("")]
    public void MD5_Encriptar_and_Desencriptar_round_trip(string text)
    {
        // Encriptar returns the same output for the same text, and that output must differ from
        // the input even for the empty string. Desencriptar must restore the exact text, accents
        // included.
        string secret = MD5.Encriptar(text);
        Assert.Equal(secret, MD5.Encriptar(text));
        Assert.NotEqual(text, secret);
        Assert.Equal(text, MD5.Desencriptar(secret));
        // FromBase64String throws on anything that is not valid Base64, so this call alone is the
        // check.
        Convert.FromBase64String(secret);
    }
}
