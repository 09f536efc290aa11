/*
 * Builds a race scene in code. Build resets the Host, seeds Unity's random generator, then creates
 * prefabs, managers with the HUD, the track and the RaceManager. Later steps hand earlier objects
 * to components, so the order matters: the store takes car and item prefabs, the HUD puts fields
 * under the lobby panel, and the race manager takes the waypoints. Objects are often created
 * inactive, filled in, then activated. Private serialized fields are written through reflection
 * with Set, and animation events become callbacks. RaceScene collects the handles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// Handles to what SceneBuilder.Build made: the managers, the HUD, the track and the prefabs.
/// The cars are RaceManager's (spawned by the game), or the lobby's in a networked race.
/// </summary>
public class RaceScene
{
    /// <summary>
    /// Mode is copied into UIManager.SelectedMode by BuildHud and read by HudPrinter and Program.
    /// </summary>
    public RaceMode Mode;
    public RaceManager Race;
    public UIManager UI;
    public GameStore Store;
    public AudioManager Audio;
    public ProfileManager Profiles;
    public SaveManager Save;
    public LobbyManagerController Lobby;
    public TimeController Timer;
    public RaceCountdown Countdown;
    public Animator CountdownAnimator;
    public ShareRanking Share;
    public FPS Fps;
    public HWInfo HwInfo;
    public GCCollector Gc;
    /// <summary>
    /// Road and OffRoad carry the track colliders. MiniMap is handed to RaceManager.
    /// </summary>
    public GameObject Canvas, WaypointsContainer, Road, OffRoad, MiniMap;
    public List<NodeWayPoint> Waypoints = new List<NodeWayPoint>();
    /// <summary>
    /// InitialNode is WP00 and BranchNode is WP03, where the route forks.
    /// </summary>
    public NodeWayPoint InitialNode, BranchNode;
    public List<ItemBox> Boxes = new List<ItemBox>();
    public GameObject CarPrefab, AICarPrefab, NetworkCarPrefab, ServerRowPrefab, BombPrefab, ExplosionPrefab;
    public GameObject[] ItemPrefabs, CharacterPrefabs;
    public GameObject MiniMapPlayerPrefab, MiniMapAIPrefab, SkidMarkPrefab, SkidTrailsPrefab;

    /// <summary>
    /// Returns RaceManager's list itself, so its contents change as the game spawns and removes
    /// cars.
    /// </summary>
    public List<GameObject> Cars => Race.race_car_list;
    /// <summary>
    /// The first live car with _is_user_control set, or null before any such car exists.
    /// </summary>
    public GameObject Player => Cars.FirstOrDefault(c => c && c.GetComponent<CarControllerBA>()._is_user_control);
    public IEnumerable<GameObject> AICars => Cars.Where(c => c && c.GetComponent<CarAIController>());
    /// <summary>
    /// Whatever ProfileManager reports as current, which BuildManagers sets to index 0.
    /// </summary>
    public ProfileElement Profile => Profiles.GetCurrentProfile();
}

/// <summary>
/// Unity's part of loading a race scene: the objects, their components and serialized values, and
/// the prefabs (assets that never run). Private [SerializeField] values are set by name, as scene
/// loading does.
/// </summary>
public static class SceneBuilder
{
    /// <summary>
    /// BuildIndex is used both as the active scene index and as UIManager.SelectedLevel. Characters
    /// sizes the character prefabs, audio entries and stats arrays.
    /// </summary>
    public const int NumberOfCars = 4, Laps = 2, Characters = 6, BuildIndex = 1;
    /// <summary>
    /// Written into ShareRanking's private url field in BuildHud.
    /// </summary>
    public const string RankingUrl = "http://127.0.0.1:5080/api/web/ranking";

    /// <summary>
    /// A fixed seed (7 by default) makes every build draw the same random sequence, as long as
    /// calls happen in the same order. The steps must run in this order because each one reads
    /// handles that the earlier ones stored in s.
    /// </summary>
    public static RaceScene Build(RaceMode mode, int seed = 7, string save_file_name = "example")
    {
        Host.Reset();
        UnityEngine.Random.InitState(seed);
        Host.SetActiveScene(BuildIndex);
        var s = new RaceScene { Mode = mode };
        BuildPrefabs(s);
        BuildManagers(s, save_file_name);
        BuildTrack(s);
        BuildRaceManager(s);
        return s;
    }

    #region reflection and objects
    /// <summary>
    /// DeclaredOnly limits each lookup to one type. Set, Get and Call therefore walk BaseType
    /// themselves, which reaches private fields declared on base classes that a lookup on the
    /// derived type would not return.
    /// </summary>
    const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    /// <summary>
    /// The most derived declaration with the name wins. If no class in the chain declares it, a
    /// MissingFieldException names the runtime type. SetValue throws if the value cannot be
    /// assigned to the field's type.
    /// </summary>
    public static void Set(object component, string field, object value)
    {
        for (var t = component.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(field, Fields);
            if (f != null) { f.SetValue(component, value); return; }
        }
        throw new MissingFieldException(component.GetType().Name, field);
    }

    /// <summary>
    /// The cast unboxes directly, so T must match the field's type exactly. For example, reading a
    /// float field as double throws InvalidCastException.
    /// </summary>
    public static T Get<T>(object component, string field)
    {
        for (var t = component.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(field, Fields);
            if (f != null) return (T)f.GetValue(component);
        }
        throw new MissingFieldException(component.GetType().Name, field);
    }

    /// <summary>An animation event: the clip calls the method by name, private ones too.</summary>
    public static void Call(object component, string method)
    {
        // Only methods with no parameters are found, because the lookup passes Type.EmptyTypes.
        for (var t = component.GetType(); t != null; t = t.BaseType)
        {
            var m = t.GetMethod(method, Fields, null, Type.EmptyTypes, null);
            if (m != null) { m.Invoke(component, null); return; }
        }
        throw new MissingMethodException(component.GetType().Name, method);
    }

    /// <summary>
    /// Parents the object before setting localPosition, so pos is relative to the parent, or world
    /// space when there is none. Deactivation comes last.
    /// </summary>
    static GameObject Obj(string name, GameObject parent = null, Vector3 pos = default, bool active = true)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent.transform);
        go.transform.localPosition = pos;
        go.transform.localRotation = Quaternion.identity;
        if (!active) go.SetActive(false);
        return go;
    }

    static T Obj<T>(string name, GameObject parent, Vector3 pos = default, bool active = true) where T : Component =>
        Obj(name, parent, pos, active).AddComponent<T>();

    /// <summary>
    /// Gets no parent and is passed to Host.MarkAsset, unlike the scene objects made by Obj.
    /// </summary>
    static GameObject Prefab(string name)
    {
        var go = new GameObject(name);
        Host.MarkAsset(go);
        return go;
    }

    static Sprite Sprite(string name) => new Sprite(name);
    /// <summary>
    /// A 4x4 RGBA32 texture without mipmaps, named after its slot.
    /// </summary>
    static Texture2D Texture(string name) => new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = name };
    static AudioClip Clip(string name) => new AudioClip(name);

    static MeshRenderer Renderer(GameObject go, params string[] materials)
    {
        var r = go.AddComponent<MeshRenderer>();
        // Creates one new Material per name, in the order given, so "body", "logo" gives two
        // material slots.
        r.materials = materials.Select(m => new Material(m)).ToArray();
        return r;
    }

    /// <summary>
    /// Reads the arguments as time, value pairs. For example, Curve(0, 1, 1, 0) gives keys (0,1)
    /// and (1,0). An odd trailing number is dropped by the integer division.
    /// </summary>
    static AnimationCurve Curve(params float[] timeValue)
    {
        var keys = new Keyframe[timeValue.Length / 2];
        for (int i = 0; i < keys.Length; i++) keys[i] = new Keyframe(timeValue[2 * i], timeValue[2 * i + 1]);
        return new AnimationCurve(keys);
    }

    static T Collider<T>(GameObject go, bool trigger, bool enabled = true) where T : Collider
    {
        var c = go.AddComponent<T>();
        c.isTrigger = trigger;
        c.enabled = enabled;
        return c;
    }

    static Rigidbody Body(GameObject go, float mass, bool kinematic, bool gravity)
    {
        var rb = go.AddComponent<Rigidbody>();
        rb.mass = mass;
        rb.isKinematic = kinematic;
        rb.useGravity = gravity;
        return rb;
    }
    #endregion

    #region prefabs
    /// <summary>
    /// The explosion is built first because the bomb and the item prefabs reference it. The bomb
    /// comes before the items because BOMBA reads s.BombPrefab. The skidmark comes before the cars.
    /// </summary>
    static void BuildPrefabs(RaceScene s)
    {
        var explosion = Prefab("explosion");
        explosion.AddComponent<NetworkIdentity>();
        explosion.AddComponent<ParticleSystem>();
        explosion.AddComponent<MyDestroyObject>().time = 1.0f;
        s.ExplosionPrefab = explosion;

        var bomb = Prefab("bomb");
        bomb.AddComponent<NetworkIdentity>();
        Renderer(bomb, "bomb");
        var bombScript = bomb.AddComponent<Bomb>();
        Set(bombScript, "timeToExplode", 3f);
        Set(bombScript, "explosionPrefab", explosion);
        s.BombPrefab = bomb;

        // Thirteen prefabs indexed by ItemType value, so ItemPrefabs[(int)type] is that type's
        // prefab. The audio clips and HUD sprites use the same 0 to 12 ordering.
        s.ItemPrefabs = Enumerable.Range(0, 13).Select(i => ItemPrefab((ItemType)i, s)).ToArray();

        var skidmark = Prefab("skidmark");
        Renderer(skidmark, "skidmark");
        var skidTrails = Prefab("skid_trails_on_road");

        // Three kart variants from one builder. Only the AI one gets CarAIController, and only the
        // networked one gets network components.
        s.CarPrefab = Car("Kart", false, false, skidmark);
        s.AICarPrefab = Car("KartAI", true, false, skidmark);
        s.NetworkCarPrefab = Car("KartNet", false, true, skidmark);

        var row = Prefab("server_row");
        var rowScript = row.AddComponent<ServersFoundedBehaviour>();
        // The row's background image starts disabled.
        rowScript.background_image = row.AddComponent<Image>();
        rowScript.background_image.enabled = false;
        rowScript.server_name = Obj<Text>("server_name", row);
        rowScript.server_ip = Obj<Text>("server_ip", row);
        rowScript.server_port = Obj<Text>("server_port", row);
        s.ServerRowPrefab = row;

        // One prefab per character index 0 to Characters-1, each with an Animator and a renderer
        // named after it.
        s.CharacterPrefabs = Enumerable.Range(0, Characters).Select(i =>
        {
            var c = Prefab("character_" + i);
            c.AddComponent<Animator>();
            Renderer(c, "character_" + i);
            return c;
        }).ToArray();
        s.MiniMapPlayerPrefab = MiniMapIndicator("mini_map_player");
        s.MiniMapAIPrefab = MiniMapIndicator("mini_map_ai");
        s.SkidMarkPrefab = skidmark;
        s.SkidTrailsPrefab = skidTrails;
    }

    static GameObject MiniMapIndicator(string name)
    {
        var go = Prefab(name);
        // Each indicator is a MiniMapPlayer root with a child icon whose renderer uses the
        // indicator's name as its material.
        go.AddComponent<MiniMapPlayer>();
        Renderer(Obj("icon", go), name);
        return go;
    }

    static GameObject ItemPrefab(ItemType type, RaceScene s)
    {
        var go = Prefab("item_" + type);
        go.AddComponent<NetworkIdentity>();
        Renderer(go, "item_" + type);
        Transform explosion = s.ExplosionPrefab.transform;
        // Trail makes an inactive child 0.3 behind the item. Timer adds a MyDestroyObject with the
        // given time and returns it for the item's destroyObject field.
        GameObject Trail() => Obj("trail", go, new Vector3(0, 0, -0.3f), false);
        MyDestroyObject Timer(float t) { var d = go.AddComponent<MyDestroyObject>(); d.time = t; return d; }
        // Every item gets a kinematic body without gravity except CAJA. Colliders start enabled
        // only for BOMBA, MELON, COCO, CAMPO_DE_FUERZA and MANCHA_DE_ACEITE.
        switch (type)
        {
            case ItemType.BOMBA:
                Set(go.AddComponent<ItemBomba>(), "bombPref", s.BombPrefab);
                Collider<SphereCollider>(go, true).radius = 0.3f;
                Body(go, 1, true, false);
                break;
            case ItemType.MELON:
            case ItemType.COCO:
                Body(go, 1, true, false);
                Item thrown = type == ItemType.MELON ? go.AddComponent<ItemMelon>() : (Item)go.AddComponent<ItemCoco>();
                Set(thrown, "trail", Trail());
                Set(thrown, "explosionPrefab", explosion);
                Set(thrown, "speed", 3f);
                Set(thrown, "maxHeight", 1f);
                Set(thrown, "lifeTime", 20f);
                // Only the COCO variant gets detectionRadius and delayToCheck.
                if (thrown is ItemCoco) { Set(thrown, "detectionRadius", 40f); Set(thrown, "delayToCheck", 0.5f); }
                Collider<SphereCollider>(go, true).radius = 0.3f;
                break;
            case ItemType.IMAN:
                // IMAN's 3-unit trigger starts disabled and its timer is 8 seconds.
                // CAMPO_DE_FUERZA below has an enabled 1.6-unit trigger and a 5-second timer.
                Collider<SphereCollider>(go, true, false).radius = 3f;
                var magnet = go.AddComponent<ItemIman>();
                Set(magnet, "destroyObject", Timer(8f));
                Body(go, 1, true, false);
                break;
            case ItemType.CAMPO_DE_FUERZA:
                var shield = go.AddComponent<ItemCampoDeFuerza>();
                Collider<SphereCollider>(go, true).radius = 1.6f;
                Set(shield, "destroyObject", Timer(5f));
                Body(go, 1, true, false);
                break;
            case ItemType.PINNA:
                var pinna = go.AddComponent<ItemPinna>();
                Set(pinna, "speed", 10f);
                Set(pinna, "maxHeight", 10f);
                Set(pinna, "frontDistance", 10f);
                Set(pinna, "explosionPrefab", explosion);
                Collider<SphereCollider>(go, true, false).radius = 0.6f;
                Body(go, 1, true, false);
                break;
            case ItemType.VELOCIMETRO:
                var boost = go.AddComponent<ItemVelocimetro>();
                Set(boost, "duration", 3f);
                // impulse is passed as an int, so the field must accept an int for SetValue to
                // succeed.
                Set(boost, "impulse", 2);
                Collider<SphereCollider>(go, true, false).radius = 0.3f;
                Body(go, 1, true, false);
                break;
            case ItemType.CAJA:
                Set(go.AddComponent<ItemCaja>(), "explosionPrefab", explosion);
                // The only solid collider of all the items, and disabled at first. It pairs with a
                // 5-mass, non-kinematic body that uses gravity.
                Collider<BoxCollider>(go, false, false).size = new Vector3(0.8f, 0.8f, 0.8f);
                Body(go, 5, false, true);
                break;
            case ItemType.MANCHA_DE_ACEITE:
                go.AddComponent<ItemManchaDeAceite>();
                var slick = Collider<CapsuleCollider>(go, true);
                slick.radius = 1.2f;
                slick.height = 2.4f;
                Body(go, 1, true, false);
                break;
            // Every type not matched above and not one of the three named multiple types falls
            // through to ItemManchaMultiple.
            default:
                if (type == ItemType.COCO_MULTIPLE) go.AddComponent<ItemCocoMultiple>();
                else if (type == ItemType.MELON_MULTIPLE) go.AddComponent<ItemMelonMultiple>();
                else if (type == ItemType.VELOCIMETRO_MULTIPLE) go.AddComponent<ItemVelocimetroMultiple>();
                else go.AddComponent<ItemManchaMultiple>();
                Collider<SphereCollider>(go, true, false).radius = 0.3f;
                Body(go, 1, true, false);
                break;
        }
        return go;
    }

    /// <summary>
    /// Order br, bl, fr, fl. Back wheels sit at z -0.7 and front wheels at 0.7, right at x 0.6 and
    /// left at -0.6. The wheel, skid and model arrays share this index for the tuple assignments.
    /// </summary>
    static readonly string[] WheelNames = { "br", "bl", "fr", "fl" };
    static readonly Vector3[] WheelPositions = { new Vector3(0.6f, 0, -0.7f), new Vector3(-0.6f, 0, -0.7f), new Vector3(0.6f, 0, 0.7f), new Vector3(-0.6f, 0, 0.7f) };

    /// <summary>The kart: the player's (user control), the AI's (CarAIController, isIA) or the networked one.</summary>
    static GameObject Car(string name, bool ai, bool net, GameObject skidmarkPrefab)
    {
        // Both the root and ColliderBottom are tagged "Player". The body weighs 950 and uses
        // gravity.
        var root = Prefab(name);
        root.tag = "Player";
        Body(root, 950, false, true);
        // Five audio sources. ItemsManager is given the one at index 2.
        var sources = Enumerable.Range(0, 5).Select(_ => root.AddComponent<AudioSource>()).ToArray();
        if (net)
        {
            root.AddComponent<NetworkIdentity>();
            root.AddComponent<NetworkPlayerController>();
            root.AddComponent<NetworkSyncTransform>();
            // The networked kart's AudioListener is added disabled.
            root.AddComponent<AudioListener>().enabled = false;
        }
        var car = root.AddComponent<CarControllerBA>();
        root.AddComponent<RaceCarController>();
        var items = root.AddComponent<ItemsManager>();
        root.AddComponent<CarSoundController>();
        root.AddComponent<AnimationsController>();
        if (ai) root.AddComponent<CarAIController>();

        var bottom = Obj("ColliderBottom", Obj("Colliders", root), new Vector3(0, 0.45f, 0));
        bottom.tag = "Player";
        var capsule = bottom.AddComponent<CapsuleCollider>();
        capsule.radius = 0.45f;
        capsule.height = 2f;
        // direction 2 lays the capsule along the local z axis, front to back.
        capsule.direction = 2;

        var wheels = new WheelCollider[4];
        var skids = new SkidMarks[4];
        var models = new Transform[4];
        for (int i = 0; i < 4; i++)
        {
            var w = Obj("wheel_" + WheelNames[i], root, WheelPositions[i]);
            wheels[i] = w.AddComponent<WheelCollider>();
            wheels[i].radius = 0.35f;
            // sidewaysFriction is a struct, so the copy has to be written back for the stiffness
            // to apply.
            var friction = wheels[i].sidewaysFriction;
            friction.stiffness = 1f;
            wheels[i].sidewaysFriction = friction;
            skids[i] = w.AddComponent<SkidMarks>();
            skids[i].car = car;
            skids[i].skidmarks_prefab = skidmarkPrefab;
            // Skid marks start disabled. Each one is given the car controller and the skidmark
            // prefab.
            skids[i].enabled = false;
            var model = Obj(WheelNames[i] + "_model", root, WheelPositions[i]);
            Renderer(model, "wheel");
            // The wheel model's sphere collider is added disabled.
            Collider<SphereCollider>(model, false, false).radius = 0.35f;
            models[i] = model.transform;
        }
        (car.br, car.bl, car.fr, car.fl) = (wheels[0], wheels[1], wheels[2], wheels[3]);
        (car.br_skid, car.bl_skid, car.fr_skid, car.fl_skid) = (skids[0], skids[1], skids[2], skids[3]);
        (car.br_model, car.bl_model, car.fr_model, car.fl_model) = (models[0], models[1], models[2], models[3]);

        car.chassis = Obj("chassis", root, new Vector3(0, 0.4f, 0));
        Renderer(car.chassis, "body", "logo");
        car.character_container = Obj("character_container", root, new Vector3(0, 0.6f, -0.2f));
        car.center_of_mass = Obj("center_of_mass", root, new Vector3(0, -0.2f, 0)).transform;
        car._point_front_ray_cast = Obj("_point_front_ray_cast", root, new Vector3(0, 0.5f, 1.3f)).transform;

        var shake = Obj("ShakeElement", root);
        // The camera object is active only on the player kart. AI and networked karts keep theirs
        // inactive.
        var camera = Obj("camera", shake, new Vector3(0, 2, -4.5f), !ai && !net);
        camera.AddComponent<Camera>();
        var cam = camera.AddComponent<CameraController>();
        cam.car = root;
        cam.front_pos = Obj("front_pos", shake, new Vector3(0, 2, 4.5f)).transform;
        cam.back_pos = Obj("back_pos", shake, new Vector3(0, 2, -4.5f)).transform;
        cam.front_look_point = Obj("front_look_point", shake, new Vector3(0, 1, 3)).transform;
        cam.back_look_point = Obj("back_look_point", shake, new Vector3(0, 1, -3)).transform;
        car.car_camera = cam;
        car.shake_element = shake.AddComponent<ShakeElement>();
        car.shake_element.car_controller = car;
        car.shake_element.camera_transform = camera.transform;
        car.shake_element.noise_ammount = new Vector2(0.05f, 0.05f);

        car.turbo_trails_left = Obj("turbo_trails_left", root, new Vector3(-0.4f, 0.3f, -1.1f), false);
        car.turbo_trails_right = Obj("turbo_trails_right", root, new Vector3(0.4f, 0.3f, -1.1f), false);
        car.turbo_trails_left.AddComponent<ParticleSystem>();
        car.turbo_trails_right.AddComponent<ParticleSystem>();
        // True for the networked kart too, since only the AI variant clears it.
        car._is_user_control = !ai;
        car._steer_helper = 0.5f;
        car.wheels_ground_offset = 0.7f;
        // Sets the private finish_race field by reflection.
        Set(car, "finish_race", true);

        var support = Obj<SupportOfItems>("SupportOfItems", root, new Vector3(0, 0.5f, 0));
        // Three item targets share the same curves. xAxis runs from -1.5 to 1.5 over time 0 to 1.
        // zAxis holds -1.3 until 0.6, then rises to 2.2 at 0.8 and 2.5 at 1.
        support.targets = new[] { "left", "center", "right" }.Select(n =>
        {
            var t = Obj<ItemTarget>("target_" + n, support.gameObject);
            t.xAxis = Curve(0, -1.5f, 1, 1.5f);
            t.zAxis = Curve(0, -1.3f, 0.6f, -1.3f, 0.8f, 2.2f, 1, 2.5f);
            return t;
        }).ToArray();
        items.supportOfItems = support;
        items.bombTarget = Obj("bomb_target", root, new Vector3(0, 1.5f, 0)).transform;
        items.audioSource = sources[2];
        items.isIA = ai;
        // rotateCurve falls from 1 at time 0 to 0 at time 1, and rotateDuration is 2.
        Set(items, "rotateCurve", Curve(0, 1, 1, 0));
        Set(items, "rotateDuration", 2f);
        Set(items, "aceiteParticle", Obj<ParticleSystem>("oil", root, new Vector3(0, 0.2f, -1.2f)));
        return root;
    }
    #endregion

    #region managers and HUD
    /// <summary>
    /// Runs after BuildPrefabs because the lobby and the store take prefabs. The lobby is built
    /// before BuildHud because the HUD puts its join fields under lobby_ui.
    /// </summary>
    static void BuildManagers(RaceScene s, string save_file_name)
    {
        // The SaveManager gets its file name while inactive and is activated only after that.
        var save = Obj("SaveManager", null, default, false);
        s.Save = save.AddComponent<SaveManager>();
        s.Save.save_file_name = save_file_name;
        save.SetActive(true);

        var profiles = Obj("ProfileManager", null, default, false);
        s.Profiles = profiles.AddComponent<ProfileManager>();
        // The garage's three profile buttons: Ana's, then two empty ones.
        s.Profiles.profile_list = Enumerable.Range(1, 3).Select(n =>
        {
            var p = Obj<ProfileElement>("profile_" + n, profiles);
            p.profile_name = Obj<Text>("name", p.gameObject);
            p.profile_button_image = p.gameObject.AddComponent<Image>();
            return p;
        }).ToList();
        // The first of the three profiles is filled in and selected. The other two keep their
        // defaults.
        var profile = s.Profiles.profile_list[0];
        profile.profile_name.text = profile.player_name = "Ana";
        profile.player_user = "ana";
        profile.player_pin = "1234";
        profile.player_state = 2;
        profile.selected_character = 1;
        profile.car_skin = "0_3";
        profile.car_wheels = 1;
        profile.car_engine = 1;
        profile.gas = 10;
        // Lock lists are sized to the store's arrays: 16 entries like the snb skins, and 3 each
        // for wheels and engines.
        profile.car_skin_lock_status = Enumerable.Repeat(false, 16).ToList();
        profile.wheels_lock_status = Enumerable.Repeat(false, 3).ToList();
        profile.engines_lock_status = Enumerable.Repeat(false, 3).ToList();
        profile.cups_lock_status = new List<bool> { false };
        profile.tracks_lock_status = new List<bool> { false };
        profile.network_tracks_lock_status = new List<bool> { false };
        s.Profiles.selected_profile = 0;
        profiles.SetActive(true);

        var canvas = s.Canvas = Obj("Canvas");
        var lobby = Obj("LobbyManager", null, default, false);
        s.Lobby = lobby.AddComponent<LobbyManagerController>();
        s.Lobby.network_car_prefab = s.NetworkCarPrefab;
        s.Lobby.server_name = "Kart LAN";
        s.Lobby.is_public_server = true;
        s.Lobby.menu_ui = Obj("menu_ui", canvas, default, false);
        // The lobby panel starts active only in multiplayer mode.
        s.Lobby.lobby_ui = Obj("lobby_ui", canvas, default, s.Mode == RaceMode.MultiPlayer);
        s.Lobby.server_discovery = Obj<NetworkDiscovery>("server_discovery", lobby);
        s.Lobby.servers_listener = Obj<LobbyDiscovery>("servers_listener", lobby);
        s.Lobby.server_row_prefab = s.ServerRowPrefab;
        // Server rows are added under join_ui's servers_container, where HudPrinter counts them.
        s.Lobby.servers_container = Obj("servers_container", Obj("join_ui", canvas)).transform;
        lobby.SetActive(true);

        var audio = Obj("AudioManager", null, default, false);
        s.Audio = audio.AddComponent<AudioManager>();
        s.Audio.audio_mixers = new[] { "master", "music", "effects", "cars" }.Select(n => new AudioMixer(n)).ToArray();
        s.Audio.characters_audio_clip = Enumerable.Range(0, Characters).Select(i => new CharactersAudio
            { name = "character_" + i, victory = Clip("victory_" + i), hit = Clip("hit_" + i) }).ToArray();
        // Item clips follow ItemType order 0 to 12, like the item prefabs.
        s.Audio.items_clips = Enumerable.Range(0, 13).Select(i => Clip("item_" + (ItemType)i)).ToArray();
        s.Audio.buttons_clips = new[] { Clip("button") };
        s.Audio.background_clip = Clip("background");
        s.Audio.loading_clip = Clip("loading");
        s.Audio.background_source = audio.AddComponent<AudioSource>();
        s.Audio.buttons_source = audio.AddComponent<AudioSource>();
        audio.SetActive(true);

        var storeObj = Obj("GameStore", null, default, false);
        var store = s.Store = storeObj.AddComponent<GameStore>();
        store.car_prefab = s.CarPrefab;
        store.car_ai_prefab = s.AICarPrefab;
        store.items_prefab = s.ItemPrefabs;
        store.characters_prefabs = s.CharacterPrefabs;
        store.mini_map_player_indicator = s.MiniMapPlayerPrefab;
        store.mini_map_ai_indicator = s.MiniMapAIPrefab;
        store.skid_trails_on_road_prefab = s.SkidTrailsPrefab;
        store.car_snb_textures = Skins("snb", 16);
        store.car_international_textures = Skins("international", 11);
        store.car_champions_textures = Skins("champions", 15);
        store.car_cuban_textures = Skins("cuban", 13);
        store.car_wheels_textures = Enumerable.Range(0, 3).Select(i => (Texture)Texture("wheels_" + i)).ToArray();
        // Weight grows by 20 per character, so character 0 weighs 900 and character 5 weighs 1000.
        store.character_stats = Enumerable.Range(0, Characters).Select(i => new Characters_Stats
            { name = "character_" + i, weight = 900 + 20 * i, break_force = 2000, down_force = 0.05f, sound_pitch_min = 0.05f, sound_pitch_max = 0.1f }).ToArray();
        // Engines 0 to 2 get max_speed 66, 69 and 72 and acceleration 1100, 1150 and 1200.
        store.engines_stats = Enumerable.Range(0, 3).Select(i => new Engines_Stats
            { name = "engine_" + i, max_speed = 66 + 3 * i, acceleration = 1100 + 50 * i, items_max_speed = 95, items_max_acceleration = 1800, sound_pitch_min = 0.05f, sound_pitch_max = 0.1f }).ToArray();
        store.wheels_stats = Enumerable.Range(0, 3).Select(i => new Wheels_Stats
            { name = "wheels_" + i, steer_angle = 30, sideway_stiffness = 1f + 0.1f * i, sound_pitch_min = 0.02f, sound_pitch_max = 0.05f }).ToArray();
        // Holds one entry per wheels_stats entry, each with steer_angle set to 28.
        store.user_wheels_stats = store.wheels_stats.Select(w => { w.steer_angle = 28; return w; }).ToArray();
        store.down_force_per_levels = new[] { new Car_Down_Force { name = "track_1", normal = 0.3f, item = 0.5f } };
        store.ia_level_per_cups = new[] { new IA_Level_Per_Cups { name = "cup_1", wheels_min_range = 1, wheels_max_range = 3, engines_min_range = 1, engines_max_range = 3, steer_angle_stiffness = 1f, break_force_stiffness = 1f } };
        store.loading_backgrounds = new[] { Sprite("loading_0"), Sprite("loading_1") };
        store.points_shop = new[] { 100, 250 };
        // Each table's probabilities add up to 100. For example, front is 25+25+20+15+15.
        var front = Table(ItemType.MANCHA_DE_ACEITE, 25, ItemType.CAJA, 25, ItemType.MELON, 20, ItemType.CAMPO_DE_FUERZA, 15, ItemType.MANCHA_DE_ACEITE_MULTIPLE, 15);
        var middle = Table(ItemType.MELON, 20, ItemType.COCO, 20, ItemType.IMAN, 15, ItemType.VELOCIMETRO, 15, ItemType.MELON_MULTIPLE, 15, ItemType.BOMBA, 15);
        var back = Table(ItemType.PINNA, 20, ItemType.BOMBA, 20, ItemType.VELOCIMETRO_MULTIPLE, 20, ItemType.COCO_MULTIPLE, 20, ItemType.COCO, 20);
        store.first_pos_items = front;
        store.second_pos_items = middle;
        // Third through eighth positions all receive the same back table.
        store.third_pos_items = back;
        store.fourth_pos_items = back;
        store.fifth_pos_items = back;
        store.sixth_pos_items = back;
        store.seventh_pos_items = back;
        store.eighth_pos_items = back;
        store.race_cars_data = new List<Race_Car_Data>();
        storeObj.SetActive(true);

        BuildHud(s, canvas);

        s.Timer = Obj<TimeController>("TimeController", null);
    }

    static Car_Skin[] Skins(string list, int count) => Enumerable.Range(0, count)
        .Select(i => new Car_Skin { body = Texture(list + "_body_" + i), logo = Texture(list + "_logo_" + i) }).ToArray();

    /// <summary>
    /// Arguments alternate item and probability. Each pair must be a boxed ItemType and a boxed
    /// int, or the casts throw.
    /// </summary>
    static List<Item_Per_Positions> Table(params object[] itemProbability)
    {
        var table = new List<Item_Per_Positions>();
        for (int i = 0; i < itemProbability.Length; i += 2)
            table.Add(new Item_Per_Positions { item = (ItemType)itemProbability[i], probability = (int)itemProbability[i + 1] });
        return table;
    }

    /// <summary>
    /// SelectedLevel is BuildIndex, which Program later turns into track record index 0.
    /// </summary>
    static void BuildHud(RaceScene s, GameObject canvas)
    {
        var uiObj = Obj("UIManager", null, default, false);
        var ui = s.UI = uiObj.AddComponent<UIManager>();
        ui.SelectedMode = s.Mode;
        ui.SelectedLevel = BuildIndex;
        ui.SelectedCup = 0;
        ui.cup_tracks_count = 2;

        GameObject Panel(string name, bool active) => Obj(name, canvas, default, active);
        ui.exit_ui = Panel("exit_ui", false);
        ui.gas_shop_ui = Panel("gas_shop_ui", false);
        ui.options_ui = Panel("options_ui", false);
        ui.info_ui = Panel("info_ui", false);
        ui.info_ui_tile = Obj<Text>("title", ui.info_ui);
        ui.info_ui_message = Obj<Text>("message", ui.info_ui);
        ui.loading_ui = Panel("loading_ui", true);
        ui.loading_text = Obj<Text>("loading_text", ui.loading_ui);
        ui.loading_image = Obj<Image>("loading_fill", ui.loading_ui);
        ui.loading_background = Obj<Image>("loading_background", ui.loading_ui);

        // Outside multiplayer the panel is an active race_ui and a separate inactive
        // multiplayer_race_ui is made. In multiplayer the inactive panel is itself
        // multiplayer_race_ui. Either way, the race widgets below become its children.
        var hud = Panel(s.Mode == RaceMode.MultiPlayer ? "multiplayer_race_ui" : "race_ui", s.Mode != RaceMode.MultiPlayer);
        ui.multiplayer_race_ui = s.Mode == RaceMode.MultiPlayer ? hud : Panel("multiplayer_race_ui", false);
        ui.multiplayer_positions_ui = Obj("multiplayer_positions_ui", hud, default, false);
        ui.mp_finish_race_text = Panel("mp_finish_race_text", false);
        Obj<Text>("text", ui.mp_finish_race_text).text = "¡Carrera terminada! Esperando a los demás";
        ui.sp_speedometer_hand = Obj("sp_speedometer_hand", hud);
        ui.tt_speedometer_hand = Obj("tt_speedometer_hand", hud);
        ui.mp_speedometer_hand = Obj("mp_speedometer_hand", hud);
        ui.race_time_text = Obj<Text>("race_time", hud);
        ui.race_pos_text = Obj<Text>("race_pos", hud);
        ui.laps_text = Obj<Text>("laps", hud);
        ui.items_ui = Obj("items_ui", hud, default, false);
        ui.items_image = Obj<Image>("item_image", ui.items_ui);
        ui.items_ammount_text = Obj<Text>("item_ammount", ui.items_ui);
        ui.items_ui_sprites = Enumerable.Range(0, 13).Select(i => new Items_UI
            { item_name = ((ItemType)i).ToString(), items_sprites = new List<Sprite> { Sprite(((ItemType)i).ToString()) } }).ToList();
        ui.end_race_ui = Panel("end_race_ui", false);
        ui.end_race_pos_text = Obj<Text>("end_pos", ui.end_race_ui);
        ui.end_race_time_text = Obj<Text>("end_time", ui.end_race_ui);
        // The end screen's share buttons: ShareRanking's url points at the portal's stand-in on this machine.
        s.Share = ui.end_race_ui.AddComponent<ShareRanking>();
        s.Share.WebDirecction = Obj<Text>("web_direction", ui.end_race_ui);
        Set(s.Share, "url", RankingUrl);
        // The IP and port fields sit under the lobby panel, which is why BuildManagers must run
        // first.
        ui.client_ip_text = Obj<InputField>("client_ip", s.Lobby.lobby_ui);
        ui.client_port_text = Obj<InputField>("client_port", s.Lobby.lobby_ui);
        ui.accelerometer_toggle = Obj<Toggle>("accelerometer", ui.options_ui);

        var touch = Obj("touch_controls", canvas);
        ui.ui_car_controller = touch.AddComponent<UICarController>();
        // Each mode gets four inactive buttons named with the mode prefix.
        List<GameObject> Buttons(string mode) => new[] { "left", "right", "brake", "shoot" }.Select(b => Obj(mode + "_" + b, touch, default, false)).ToList();
        ui.ui_car_controller.singlePlayerUI = Buttons("sp");
        ui.ui_car_controller.timeTrialUI = Buttons("tt");
        ui.ui_car_controller.multiplayerUI = Buttons("mp");

        var countdown = Obj("race_countdown_ui", canvas, default, false);
        countdown.AddComponent<AudioSource>();
        var animator = s.CountdownAnimator = countdown.AddComponent<Animator>();
        var rc = s.Countdown = countdown.AddComponent<RaceCountdown>();
        rc.countdown_text = Obj<Text>("countdown_text", countdown);
        rc.green_sprites_list = Enumerable.Range(1, 3).Select(i => { var l = Obj("light_" + i, countdown); l.AddComponent<Image>(); return l; }).ToList();
        rc.audio_list = new List<AudioClip> { Clip("beep"), Clip("go") };
        // The default state starts the counter. The "hide" trigger calls the private
        // ResetAndDeactivate through Call.
        animator.OnDefaultState(() => rc.StartCounter());
        animator.OnTrigger("hide", () => Call(rc, "ResetAndDeactivate"));
        ui.race_countdown_ui = countdown;
        // The UIManager is activated only after all its fields and the countdown are wired.
        uiObj.SetActive(true);

        var fps = Obj("fps", canvas, default, false);
        fps.AddComponent<Text>();
        s.Fps = fps.AddComponent<FPS>();
        // Colors are listed from the highest min_fps_value to the lowest.
        s.Fps.fps_colors = new List<ColorFPS>
        {
            new ColorFPS { name = "good", min_fps_value = 1000, fps_color = Color.white },
            new ColorFPS { name = "slow", min_fps_value = 30, fps_color = Color.yellow },
            new ColorFPS { name = "bad", min_fps_value = 15, fps_color = Color.red },
        };
        fps.SetActive(true);
        var hw = Obj("hwinfo", canvas, default, false);
        s.HwInfo = hw.AddComponent<HWInfo>();
        s.HwInfo.hwinfo_window = Obj("hwinfo_window", hw, default, false);
        s.HwInfo.hwinfo_text = Obj<Text>("hwinfo_text", s.HwInfo.hwinfo_window);
        hw.SetActive(true);
        s.Gc = Obj<GCCollector>("gc_collector", canvas);
    }
    #endregion

    #region track
    /// <summary>
    /// Thirteen nodes forming a loop. WP03 is where the fork leaves and WP04 where it rejoins.
    /// </summary>
    static readonly (string name, float x, float z)[] Loop =
    {
        ("WP00", 0, -50), ("WP01", 35, -50), ("WP02", 62, -44), ("WP03", 80, -22),
        ("WP04", 78, 46), ("WP05", 45, 52), ("WP06", 5, 52), ("WP07", -35, 52), ("WP08", -66, 46),
        ("WP09", -82, 22), ("WP10", -82, -18), ("WP11", -68, -44), ("WP12", -35, -52),
    };
    public const float WaypointHeight = 0.5f;

    static void BuildTrack(RaceScene s)
    {
        // A road box of 260 by 180 whose top face sits at y 0. The off-road box tops out at 0.01
        // and spans x 62 to 74 and z 1 to 31, which covers WP03_B1 and WP03_B2.
        s.Road = Obj("Road", null, new Vector3(0, -0.5f, 0));
        s.Road.layer = LayerMask.NameToLayer("Road");
        s.Road.AddComponent<BoxCollider>().size = new Vector3(260, 1, 180);
        s.OffRoad = Obj("OffRoad", null, new Vector3(68, -0.49f, 16));
        s.OffRoad.layer = LayerMask.NameToLayer("outSideRoad");
        s.OffRoad.AddComponent<BoxCollider>().size = new Vector3(12, 1, 30);
        s.MiniMap = Obj("mini_map", s.Canvas);

        // The container stays inactive while nodes are created and linked.
        var container = s.WaypointsContainer = Obj("WayPoints", null, default, false);
        NodeWayPoint Node(string name, float x, float z) =>
            Obj<NodeWayPoint>(name, container, new Vector3(x, WaypointHeight, z));
        var loop = Loop.Select(w => Node(w.name, w.x, w.z)).ToList();
        var a1 = Node("WP03_A1", 88, 0);
        var a2 = Node("WP03_A2", 88, 25);
        var b1 = Node("WP03_B1", 68, 2);
        var b2 = Node("WP03_B2", 68, 26);
        // Each call overwrites previousNeighbor on its targets, so WP04 ends with WP03_A2, the
        // last node linked to it. The node is turned to face its first neighbor.
        void Link(NodeWayPoint from, params NodeWayPoint[] to)
        {
            from.neighbors = to.ToList();
            foreach (var n in to) n.previousNeighbor = from;
            from.transform.rotation = Quaternion.LookRotation(to[0].transform.position - from.transform.position);
        }
        // The modulo links WP12 back to WP00. WP03 is skipped because it gets the fork below.
        for (int i = 0; i < loop.Count; i++)
            if (i != 3) Link(loop[i], loop[(i + 1) % loop.Count]);
        Link(loop[3], a1, b1);
        Link(a1, a2);
        Link(b1, b2);
        Link(b2, loop[4]);
        Link(a2, loop[4]);
        // Both branch heads get weight 2 at every difficulty.
        a1.weighingDifficulty.weighEasy = a1.weighingDifficulty.weighNormal = a1.weighingDifficulty.weighHard = 2;
        b1.weighingDifficulty.weighEasy = b1.weighingDifficulty.weighNormal = b1.weighingDifficulty.weighHard = 2;
        // Passing true includes inactive nodes, giving 17 in hierarchy order: the loop, then A1,
        // A2, B1 and B2.
        s.Waypoints = container.GetComponentsInChildren<NodeWayPoint>(true).ToList();
        s.InitialNode = loop[0];
        s.BranchNode = loop[3];
        container.SetActive(true);

        // Three rows of three boxes spaced 3.5 apart. For example, the first row sits at x 18 and
        // z -53.5, -50 and -46.5. The third row runs along x at -85.5, -82 and -78.5 with z 0.
        foreach (var (x, z, across) in new[] { (18f, -50f, Vector3.forward), (25f, 52f, Vector3.forward), (-82f, 0f, Vector3.right) })
            for (int i = -1; i <= 1; i++)
                s.Boxes.Add(ItemBoxAt(new Vector3(x, 0.8f, z) + across * (3.5f * i)));
    }

    static ItemBox ItemBoxAt(Vector3 position)
    {
        // The box stays inactive until its collider, renderer and animator callbacks are in place.
        var go = Obj("Box", null, position, false);
        go.layer = LayerMask.NameToLayer("BoxItem");
        var collider = Collider<BoxCollider>(go, true);
        collider.size = new Vector3(1.2f, 1.2f, 1.2f);
        var renderer = Renderer(go, "item_box");
        var animator = go.AddComponent<Animator>();
        var box = go.AddComponent<ItemBox>();
        box.animator = animator;
        // The hide clip switches the box off and its event calls InvokeShowBox; the show clip switches it on.
        animator.OnTrigger("Hide", () => { collider.enabled = renderer.enabled = false; box.InvokeShowBox(); });
        // Turns the collider and renderer back on.
        animator.OnTrigger("Show", () => collider.enabled = renderer.enabled = true);
        go.SetActive(true);
        return box;
    }

    /// <summary>
    /// Built last because it needs the waypoint container, the initial node and the mini map from
    /// BuildTrack.
    /// </summary>
    static void BuildRaceManager(RaceScene s)
    {
        var go = Obj("RaceManager", null, default, false);
        var race = s.Race = go.AddComponent<RaceManager>();
        race.roadComplexity = RoadComplexity.Passable;
        race.numberOfCars = NumberOfCars;
        race.lapsRace = Laps;
        race.race_car_list = new List<GameObject>();
        race.race_finish_car_list = new List<GameObject>();
        // Starts empty; the lists above start empty too.
        race.raceCarPosition = new GameObject[0];
        race.mini_map = s.MiniMap;
        race.trackBridetiaToken = "track_1_token";
        race.initialNode = s.InitialNode;
        race.wayPointsContainer = s.WaypointsContainer;
        race.typeDifficultyGame = TypeDifficulty.Easy;
        race.SettingsLevelsDifficulty = new List<AIbehaviorSettings>
        {
            new AIbehaviorSettings
            {
                // The only AI settings entry, matching typeDifficultyGame Easy.
                TypeDifficultyAI = TypeDifficulty.Easy,
                carControlSettings = new CarControlSettings
                {
                    m_Driving = true,
                    rayCastSettings = new CarControlSettings.RayCastSettings(),
                    m_BrakeCondition = CarControlSettings.BrakeCondition.TargetDirectionDifference,
                    m_CautiousSpeedFactor = 0.5f,
                    m_CautiousMaxAngle = 60f,
                    m_CautiousAngularVelocityFactor = 10f,
                    m_SteerSensitivity = 0.05f,
                    m_AccelSensitivity = 0.1f,
                    m_BrakeSensitivity = 0.2f,
                },
            },
        };
        // Activated only after every field above has been set.
        go.SetActive(true);
    }
    #endregion
}
