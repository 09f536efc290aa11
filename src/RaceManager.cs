/*
 * Sets up and runs a race in the scene. On wake it decides whether this instance acts as single
 * player or server; if so, it wires the race UI events, starts a ranking loop that runs every 0.1
 * seconds and reads the waypoint graph. Then, when no network session is active, it builds a start
 * grid and spawns the player and AI cars. Car records are written into the shared GameStore list
 * and read back to instantiate each car with its skin, wheel, engine and character stats.
 * CheckEndRace ends the race when the user's car finishes, and the end event stops ranking and
 * clears the event subscriptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The Singleton base gives the shared Instance that the nested comparer uses to reach ChekNullCar.
/// Awake overrides the base version and calls it first.
/// </summary>
public class RaceManager : Singleton<RaceManager>
{
    public RoadComplexity roadComplexity;

    /// <summary>
    /// Sets both the number of grid rows and how many car records PrepareSingleRace builds. The
    /// last index always goes to the player.
    /// </summary>
    [Range(3, 8)]
    public int numberOfCars;
    public GameObject cars_start_pos;
    /// <summary>
    /// Filled by SpawnRaceCars in spawn order. raceCarPosition is an array copy of it that the
    /// ranking loop sorts and compacts, so destroyed cars drop out of the array but stay in this
    /// list.
    /// </summary>
    public List<GameObject> race_car_list;
    public GameObject[] raceCarPosition;
    /// <summary>
    /// Finish order. Whichever car is added while the list is empty plays the win animation.
    /// </summary>
    public List<GameObject> race_finish_car_list;

    public GameObject mini_map;
    public string trackBridetiaToken;

    /// <summary>
    /// Broadcast once through ChangeLaps during InitRace.
    /// </summary>
    [Range(1, 3)]
    public int lapsRace;

    public NodeWayPoint initialNode;


    /// <summary>
    /// These events are raised only through the wrapper methods below, which check for null first,
    /// so raising an event with no subscribers does nothing.
    /// </summary>
    public event Action<int> OnUpdateLaps;
    public event Action<int> OnUpdatePlayerPosition;
    public event Action<bool> OnUpdateFirstPosition;
    public event Action<bool> OnPauseRace;
    public event Action OnEndRace;

    public void ChangeLaps(int laps)
    {
        if (OnUpdateLaps != null)
        {
            OnUpdateLaps(laps);
        }
    }

    public void ChangePlayerPosition(int positionPlayer)
    {
        if (OnUpdatePlayerPosition != null)
        {
            OnUpdatePlayerPosition(positionPlayer);
        }
    }

    /// <summary>
    /// Always sends false; no caller can pass a value through this wrapper.
    /// </summary>
    public void ChangeFirstPosition()
    {
        if (OnUpdateFirstPosition != null)
        {
            OnUpdateFirstPosition(false);
        }
    }

    public void OnFinishRace()
    {
        if (OnEndRace != null)
        {
            OnEndRace();
        }
    }

    /// <summary>
    /// Clears four of the five events. OnEndRace is left untouched, and this method is itself one
    /// of its handlers. InitRace calls it before the UI subscribes again, so handlers from an
    /// earlier race are not stacked.
    /// </summary>
    public void CleanEventRace()
    {
        if (OnUpdateFirstPosition != null)
        {
            OnUpdateFirstPosition = null;
        }

        if (OnUpdatePlayerPosition != null)
        {
            OnUpdatePlayerPosition = null;
        }

        if (OnUpdateLaps != null)
        {
            OnUpdateLaps = null;
        }

        if (OnPauseRace != null)
        {
            OnPauseRace = null;
        }
    }

    public void PauseRace(bool pause)
    {
        if (OnPauseRace != null)
        {
            OnPauseRace(pause);
        }
    }

    /// <summary>
    /// Set to false in InitRace and to true only when the user's car finishes in CheckEndRace.
    /// </summary>
    public bool endRace { get; set; }

   
    public GraphWaypoint graphWayPoint = new GraphWaypoint();

    public List<AIbehaviorSettings> SettingsLevelsDifficulty;
    public TypeDifficulty typeDifficultyGame;
    public GameObject wayPointsContainer;
    public IntelligentBehavior intellBehaviorGame;

    [HideInInspector]
    public GameObject skid_trails_on_road_instanced;
    WheelFrictionCurve _sideway_friction_curve;
    private AIbehaviorSettings settingsBehaviorAIGame;
    /// <summary>
    /// Maps difficulty to a list index: Easy gives 0, Normal gives 1 and Hard gives 2, so the list
    /// needs at least three entries. Any other enum value returns whatever was cached last, which
    /// is null before the first match.
    /// </summary>
    public AIbehaviorSettings SettingsBehaviorAIGame
    {
        get
        {
            switch (typeDifficultyGame)
            {
                case TypeDifficulty.Easy:
                    settingsBehaviorAIGame = SettingsLevelsDifficulty[0];
                    break;
                case TypeDifficulty.Normal:
                    settingsBehaviorAIGame = SettingsLevelsDifficulty[1];
                    break;
                case TypeDifficulty.Hard:
                    settingsBehaviorAIGame = SettingsLevelsDifficulty[2];
                    break;

            }
      
            return settingsBehaviorAIGame;
        }
    }

    /// <summary>
    /// Scratch fields reused by every SpawnRaceCars call; after spawning they refer only to the
    /// last car built.
    /// </summary>
    private GameObject spawned_car, spawned_character, spawned_character_prefab, spawned_mini_map_player;
    /// <summary>
    /// Filled field by field by GetPlayerCarData or GetAICarsData just before being added to
    /// GameStore.instance.race_cars_data.
    /// </summary>
    private Race_Car_Data car_data;

    /// <summary>
    /// Pool of character indices the player did not pick. GetAICarsData removes each pick, so no
    /// two AI cars share a character.
    /// </summary>
    List<int> spawned_characters = new List<int>();
    /// <summary>
    /// Start slot transforms. A car's car_start_pos is an index into this list.
    /// </summary>
    List<Transform> start_pos_list = new List<Transform>();

    private Coroutine updatePositionRaceCoroutine;

    public float mini_map_player_up = 10.0f;
    /// <summary>
    /// Applied to the first child of each mini-map indicator.
    /// </summary>
    public Vector3 mini_map_player_scale = new Vector3(20.0f, 20.0f, 20.0f);

    /// <summary>
    /// Defaults to true and is overwritten in Awake from the lobby controller.
    /// </summary>
    [HideInInspector]
    public bool isSinglePlayerOrServer = true;

    //Estas propiedades permitirán la variación en la prioridad de la reproducción de audio.
    public int cars_audio_priority = 100;

    /// <summary>
    /// Order matters here. The skid-trail instance and the mode flag come first, then InitRace and
    /// the waypoint graph load, and only then the race preparation. generateStartPositions reads
    /// the start and goal waypoints from graphWayPoint.
    /// </summary>
    public override void Awake()
    {
        base.Awake();

        skid_trails_on_road_instanced = Instantiate(GameStore.instance.skid_trails_on_road_prefab);

        //Si existe un networkmanager, se antepone su respuesta
        try
        {
            // Any exception from this lookup, such as a missing lobby instance, falls back to
            // single-player behaviour.
            isSinglePlayerOrServer = LobbyManagerController.instance.IsSinglePlayerOrServer();
        }
        catch (Exception e)
        {
            isSinglePlayerOrServer = true;
        }


        if (isSinglePlayerOrServer)
        {
            InitRace();
            graphWayPoint.updateInitialWaypoint(initialNode);
            graphWayPoint.GetWayPointList(wayPointsContainer);
            // The end handlers run in this order: ranking stops, the UI unsubscribes, then the
            // events are cleared.
            OnEndRace += StopUpdatePosRace;
            OnEndRace += UIManager.instance.OnUnSubscribeEventsRace;
            OnEndRace += CleanEventRace;
        }



        // Cars are prepared locally only when the network is inactive. An exception is logged
        // rather than rethrown, which skips the remaining setup steps in this block.
        try
        {
            if (!(LobbyManagerController.instance).isNetworkActive)
            {
                if (UIManager.instance.SelectedMode == RaceMode.SinglePlayer)
                {
                    PrepareSingleRace();
                }
                else if (UIManager.instance.SelectedMode == RaceMode.TimeTrial)
                {
                    PrepareTimeTrialRace();
                }

            }
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }
    }

    /// <summary>
    /// Sets up audio for the local or network case. Only local single-player races call DelGas(1).
    /// </summary>
    private void Start()
    {
        if(!LobbyManagerController.instance.isNetworkActive)
        {
            AudioManager.instance.BackgroundFadeOutTransition(0.0f);
            AudioManager.instance.CarStartTransition(0);
            if (UIManager.instance.SelectedMode == RaceMode.SinglePlayer)
            {
                UIManager.instance.DelGas(1);
            }
        }
        else
        {
            AudioManager.instance.BackgroundFadeOutTransition(0.0f);
            UIManager.instance.mp_finish_race_text.SetActive(false);
        }


    }

    /// <summary>
    /// Raising the end event on quit runs the same handlers as a finished race: ranking stops and
    /// events are cleared.
    /// </summary>
    private void OnApplicationQuit()
    {
        OnFinishRace();
    }

    /// <summary>
    /// Snapshots race_car_list for the ranking loop, so it must run after the network cars have
    /// been added to that list.
    /// </summary>
    public void PrepareNetworkRace()
    {
        raceCarPosition = race_car_list.ToArray();
    }


    #region SinglePlayer Functions
    /// <summary>
    /// Searches the AI prefab's direct children for "Colliders", then takes that node's first child
    /// only if it is named "ColliderBottom". Any other layout returns null, and
    /// generateStartPositions reads the radius without a null check.
    /// </summary>
    private static CapsuleCollider getCarBodyCollider()
    {
        GameObject _carPrefab = GameStore.instance.car_ai_prefab;
        int carChildCount = _carPrefab.transform.childCount;
        int indexColiders = 0;
        CapsuleCollider _bodySmallCollider = null;
        // The loop has an empty body. It stops at the first matching child or at childCount when
        // there is no match.
        for (; indexColiders < carChildCount && _carPrefab.transform.GetChild(indexColiders).name != "Colliders"; indexColiders++) ;

        if (indexColiders < carChildCount)
        {
            Transform _carColliders = _carPrefab.transform.GetChild(indexColiders);
            if (_carColliders.transform.childCount > 0 && _carColliders.transform.GetChild(0).name == "ColliderBottom")
            {
                _bodySmallCollider = _carColliders.transform.GetChild(0).GetComponent<CapsuleCollider>();
            }
        }
        return _bodySmallCollider;
    }

    /// <summary>
    /// Builds car records, the start grid and the cars, then swaps the loading UI for the
    /// countdown.
    /// </summary>
    void PrepareSingleRace()
    {

        // Generate character list from those who are not selected by the player
        if (UIManager.instance.CupTracksCount() == 2)
        {
            spawned_characters.Clear();
            GameStore.instance.race_cars_data.Clear();

            for (int i = 0; i < numberOfCars; i++)
            {
                // With 6 cars and the player on character 2, the pool is 0, 1, 3, 4, 5. That is
                // exactly one entry for each of the five AI draws below.
                if (i != ProfileManager.instance.GetCurrentProfile().selected_character)
                {
                    spawned_characters.Add(i);
                }
            }


            for (int i = 0; i < numberOfCars; i++)
            {
                // With 6 cars, the AI take slots 0 to 4 and the player takes slot 5, which is the
                // left slot of the row farthest toward the goal waypoint.
                if (i == numberOfCars - 1)
                {
                    GetPlayerCarData(i, false);
                }
                else
                {
                    GetAICarsData(i, true);
                }
            }

        }

        cars_start_pos = generateStartPositions();

        // GetComponentsInChildren returns the container's own transform first, and RemoveAt(0)
        // drops it. Index 0 is then the right slot of row 0, index 1 the left slot of row 0, index
        // 2 the right slot of row 1, and so on.
        start_pos_list.AddRange(cars_start_pos.GetComponentsInChildren<Transform>());
        start_pos_list.RemoveAt(0);
        // Needs at least numberOfCars records in race_cars_data, because each index is read
        // directly.
        for (int i = 0; i < numberOfCars; i++)
        {
            SpawnRaceCars(GameStore.instance.race_cars_data[i]);
        }

        setRigidBodyForCars();
        // Taken after every car is spawned, so the ranking loop sees the full field.
        raceCarPosition = race_car_list.ToArray();


        UIManager.instance.loading_ui.SetActive(false);
        UIManager.instance.loading_image.fillAmount = 0.0f;
        UIManager.instance.race_countdown_ui.SetActive(true);
        AudioManager.instance.StopBackgroundSound();

    }

    /// <summary>
    /// Uses a Rigidbody on this object as a template for physics settings. When there is none, the
    /// cars keep their prefab settings.
    /// </summary>
    void setRigidBodyForCars()
    {
        Rigidbody rbRaceManager = GetComponent<Rigidbody>();

        if (rbRaceManager != null)
        {
            foreach (GameObject car in race_car_list)
            {
                car.GetComponent<Rigidbody>().useGravity = rbRaceManager.useGravity;
                car.GetComponent<Rigidbody>().isKinematic = rbRaceManager.isKinematic;
                car.GetComponent<Rigidbody>().interpolation = rbRaceManager.interpolation;
                car.GetComponent<Rigidbody>().collisionDetectionMode = rbRaceManager.collisionDetectionMode;
                car.GetComponent<Rigidbody>().constraints = rbRaceManager.constraints;
            }
        }
    }

    /// <summary>
    /// The distance D from start to goal is split into numberOfCars units, and rows are placed one
    /// unit apart starting one unit past the start. For example, D = 30 with 6 cars gives a unit of
    /// 5, so rows sit at 5, 10 and 15. Each row has a right and a left slot, 4 collider radii to
    /// either side. With a radius of 0.5 that is ±2. The loop condition pos &lt; 0.5 * N gives 3
    /// rows for both 5 and 6 cars, so an odd count leaves one spare slot.
    /// </summary>
    public GameObject generateStartPositions()
    {
        GameObject positionsContainerGenerated = new GameObject();

        Vector3 startPosition = graphWayPoint.GetStartWayPoint().transform.position;
        Vector3 goalPosition = graphWayPoint.GetGoalWayPoint().transform.position;
        Quaternion rotationInitialPosition = graphWayPoint.GetStartWayPoint().transform.rotation;

        CapsuleCollider _bodySmallCollider = getCarBodyCollider();

        Vector3 normalizedHeadingVector = (goalPosition - startPosition).normalized;
        // Calcular el ancho de la unidad de división por el número de carros.
        float unitsForSide = ((goalPosition - startPosition).magnitude / numberOfCars);
        Vector3 firstPosition = startPosition + (normalizedHeadingVector * unitsForSide);

        float startPositionSideOffset = ((_bodySmallCollider.radius) * 2 * 2);

        Vector3 rightRowPosition;
        Vector3 leftRowPosition;

        for (int pos = 0; pos < 0.5 * numberOfCars; pos++)
        {
            // Each slot takes the start waypoint's rotation before it is offset, so "right"
            // follows that waypoint's orientation, not the start-to-goal heading.
            GameObject rowPositions = new GameObject();
            rowPositions.GetComponent<Transform>().rotation = rotationInitialPosition;
            rightRowPosition = firstPosition + normalizedHeadingVector * (pos * unitsForSide);
            rightRowPosition += rowPositions.transform.right * (startPositionSideOffset);
            rowPositions.GetComponent<Transform>().position = rightRowPosition;
            // Parenting keeps each slot's world position, so the container at the origin does not
            // shift the slots.
            rowPositions.transform.SetParent(positionsContainerGenerated.transform);

            GameObject leftRowPositions = new GameObject();
            leftRowPositions.GetComponent<Transform>().rotation = rotationInitialPosition;
            leftRowPosition = rightRowPosition;
            leftRowPosition -= leftRowPositions.transform.right * (startPositionSideOffset * 2);

            leftRowPositions.GetComponent<Transform>().position = leftRowPosition;
            leftRowPositions.transform.SetParent(positionsContainerGenerated.transform);
        }


        return positionsContainerGenerated;
     
    }

    /// <summary>
    /// A single player car in slot 0. The full grid is still generated for numberOfCars slots.
    /// </summary>
    void PrepareTimeTrialRace()
    {
        cars_start_pos = generateStartPositions();
        start_pos_list.AddRange(cars_start_pos.GetComponentsInChildren<Transform>());
        start_pos_list.RemoveAt(0);
        GameStore.instance.race_cars_data.Clear();
        GetPlayerCarData(0, false);
        SpawnRaceCars(GameStore.instance.race_cars_data[0]);
        setRigidBodyForCars();

        UIManager.instance.loading_ui.SetActive(false);
        UIManager.instance.loading_image.fillAmount = 0.0f;
        UIManager.instance.race_countdown_ui.SetActive(true);
        AudioManager.instance.StopBackgroundSound();

    }

    /// <summary>
    /// car_skin is read as "list_position"; for example "2_7" selects texture set 2, entry 7 in
    /// SpawnRaceCars. A missing underscore or a non-numeric part throws here.
    /// </summary>
    private void GetPlayerCarData(int spawn_pos, bool is_ai_player)
    {
        string[] _carSkin = ProfileManager.instance.GetCurrentProfile().car_skin.Split('_');
        car_data.id = spawn_pos;
        car_data.is_ai_player = is_ai_player;
        car_data.selected_character = ProfileManager.instance.GetCurrentProfile().selected_character;
        car_data.car_skin_list = int.Parse(_carSkin[0]);
        car_data.car_skin_pos = int.Parse(_carSkin[1]);
        car_data.car_wheels_id = ProfileManager.instance.GetCurrentProfile().car_wheels;
        car_data.car_engine_id = ProfileManager.instance.GetCurrentProfile().car_engine;
        car_data.car_start_pos = spawn_pos;
        car_data.car_points_ammount = 0;
        GameStore.instance.race_cars_data.Add(car_data);
    }

    // Generate Random data for each IA (can be custom based on cup level)
    int _ia_stats_min_range;
    int _ia_stats_max_range;
    /// <summary>
    /// The integer Random.Range excludes its upper bound. The texture set is therefore 0 to 3, and
    /// the skin upper bounds 16, 11, 15 and 13 must stay within the matching texture arrays used in
    /// SpawnRaceCars.
    /// </summary>
    private void GetAICarsData(int spawn_pos, bool is_ai_player)
    {
        int character_pos = UnityEngine.Random.Range(0, spawned_characters.Count);
        int car_logo = UnityEngine.Random.Range(0, 4);
        int car_skin = 0;

        switch (car_logo)
        {
            case 0:
                car_skin = UnityEngine.Random.Range(0, 16);
                break;
            case 1:
                car_skin = UnityEngine.Random.Range(0, 11);
                break;
            case 2:
                car_skin = UnityEngine.Random.Range(0, 15);
                break;
            case 3:
                car_skin = UnityEngine.Random.Range(0, 13);
                break;
        }

        car_data.id = spawn_pos;
        car_data.is_ai_player = is_ai_player;
        car_data.selected_character = spawned_characters[character_pos];
        car_data.car_skin_list = car_logo;
        car_data.car_skin_pos = car_skin;
        // The two range fields are reused, first for the engine bounds and then for the wheel
        // bounds.
        _ia_stats_min_range = GameStore.instance.ia_level_per_cups[UIManager.instance.SelectedCup].engines_min_range;
        _ia_stats_max_range = GameStore.instance.ia_level_per_cups[UIManager.instance.SelectedCup].engines_max_range;
        int currentEngineUserLevel = ProfileManager.instance.GetCurrentProfile().car_engine;
        // The engine is never below the user's engine. With min 2, max 5 and a user engine of 3,
        // the draw is Range(3, 5), which gives 3 or 4.
        car_data.car_engine_id = UnityEngine.Random.Range(Math.Max(_ia_stats_min_range - 1, currentEngineUserLevel), _ia_stats_max_range);
        _ia_stats_min_range = GameStore.instance.ia_level_per_cups[UIManager.instance.SelectedCup].wheels_min_range;
        _ia_stats_max_range = GameStore.instance.ia_level_per_cups[UIManager.instance.SelectedCup].wheels_max_range;
        // The wheel bounds are shifted down by one. With min 1 and max 3, the call is Range(0, 3),
        // which gives wheel index 0, 1 or 2.
        car_data.car_wheels_id = UnityEngine.Random.Range(_ia_stats_min_range - 1, _ia_stats_max_range);
        car_data.car_start_pos = spawn_pos;
        car_data.car_points_ammount = 0;
        GameStore.instance.race_cars_data.Add(car_data);
        // Removing the pick keeps characters unique. If the pool is already empty, Range(0, 0)
        // returns 0 and the index read above throws.
        spawned_characters.RemoveAt(character_pos);
    }

    /// <summary>
    /// Instantiates the AI or player prefab at the record's start slot. It then applies textures
    /// and stats from GameStore tables indexed by the record's fields, links a mini-map indicator
    /// and appends the car to race_car_list.
    /// </summary>
    private void SpawnRaceCars(Race_Car_Data data)
    {
        if (data.is_ai_player)
        {
            spawned_car = Instantiate(GameStore.instance.car_ai_prefab, start_pos_list[data.car_start_pos].position, start_pos_list[data.car_start_pos].rotation);
            // Indicators start at their prefab's own pose and are reparented under mini_map
            // further down; assigning parent keeps the world position.
            spawned_mini_map_player = Instantiate(GameStore.instance.mini_map_ai_indicator, GameStore.instance.mini_map_ai_indicator.transform.position, GameStore.instance.mini_map_ai_indicator.transform.rotation);
        }
        else
        {
            spawned_car = Instantiate(GameStore.instance.car_prefab, start_pos_list[data.car_start_pos].position, start_pos_list[data.car_start_pos].rotation);
            spawned_mini_map_player = Instantiate(GameStore.instance.mini_map_player_indicator, GameStore.instance.mini_map_player_indicator.transform.position, GameStore.instance.mini_map_player_indicator.transform.rotation);
        }

        // Material 0 takes the body texture and material 1 the logo. A texture set outside 0 to 3
        // leaves the prefab's textures unchanged.
        switch (data.car_skin_list)
        {
            case 0:
                spawned_car.GetComponent<CarControllerBA>().chassis.GetComponent<MeshRenderer>().materials[0].mainTexture = GameStore.instance.car_snb_textures[data.car_skin_pos].body;
                spawned_car.GetComponent<CarControllerBA>().chassis.GetComponent<MeshRenderer>().materials[1].mainTexture = GameStore.instance.car_snb_textures[data.car_skin_pos].logo;
                break;
            case 1:
                spawned_car.GetComponent<CarControllerBA>().chassis.GetComponent<MeshRenderer>().materials[0].mainTexture = GameStore.instance.car_international_textures[data.car_skin_pos].body;
                spawned_car.GetComponent<CarControllerBA>().chassis.GetComponent<MeshRenderer>().materials[1].mainTexture = GameStore.instance.car_international_textures[data.car_skin_pos].logo;
                break;
            case 2:
                spawned_car.GetComponent<CarControllerBA>().chassis.GetComponent<MeshRenderer>().materials[0].mainTexture = GameStore.instance.car_champions_textures[data.car_skin_pos].body;
                spawned_car.GetComponent<CarControllerBA>().chassis.GetComponent<MeshRenderer>().materials[1].mainTexture = GameStore.instance.car_champions_textures[data.car_skin_pos].logo;
                break;
            case 3:
                spawned_car.GetComponent<CarControllerBA>().chassis.GetComponent<MeshRenderer>().materials[0].mainTexture = GameStore.instance.car_cuban_textures[data.car_skin_pos].body;
                spawned_car.GetComponent<CarControllerBA>().chassis.GetComponent<MeshRenderer>().materials[1].mainTexture = GameStore.instance.car_cuban_textures[data.car_skin_pos].logo;
                break;
        }

        spawned_car.GetComponent<CarControllerBA>().br_model.GetComponent<MeshRenderer>().materials[0].mainTexture = GameStore.instance.car_wheels_textures[data.car_wheels_id];
        spawned_car.GetComponent<CarControllerBA>().bl_model.GetComponent<MeshRenderer>().materials[0].mainTexture = GameStore.instance.car_wheels_textures[data.car_wheels_id];
        spawned_car.GetComponent<CarControllerBA>().fr_model.GetComponent<MeshRenderer>().materials[0].mainTexture = GameStore.instance.car_wheels_textures[data.car_wheels_id];
        spawned_car.GetComponent<CarControllerBA>().fl_model.GetComponent<MeshRenderer>().materials[0].mainTexture = GameStore.instance.car_wheels_textures[data.car_wheels_id];

        spawned_character_prefab = GameStore.instance.characters_prefabs[data.selected_character];
        spawned_character = Instantiate(spawned_character_prefab, spawned_car.GetComponent<CarControllerBA>().character_container.transform);

        // Fix Character position
        spawned_character.transform.localPosition = spawned_character_prefab.transform.position;
        spawned_character.transform.rotation = spawned_car.GetComponent<CarControllerBA>().character_container.transform.rotation;

        spawned_car.GetComponent<CarControllerBA>().selected_character = data.selected_character;

        spawned_mini_map_player.GetComponent<MiniMapPlayer>().target = spawned_car;
        spawned_mini_map_player.transform.GetChild(0).localScale = mini_map_player_scale;
        spawned_mini_map_player.transform.parent = mini_map.transform;
        spawned_mini_map_player.GetComponent<MiniMapPlayer>().follow_target = true;

        spawned_car.GetComponent<CarControllerBA>().max_speed = GameStore.instance.engines_stats[data.car_engine_id].max_speed;
        spawned_car.GetComponent<CarControllerBA>().acceleration = GameStore.instance.engines_stats[data.car_engine_id].acceleration;
        spawned_car.GetComponent<CarControllerBA>()._item_top_speed = GameStore.instance.engines_stats[data.car_engine_id].items_max_speed;
        spawned_car.GetComponent<CarControllerBA>()._item_top_acceleration = GameStore.instance.engines_stats[data.car_engine_id].items_max_acceleration;


        float _steerAngleSetter = GameStore.instance.wheels_stats[data.car_wheels_id].steer_angle;
        float _sidewayStiffnessSetter = GameStore.instance.wheels_stats[data.car_wheels_id].sideway_stiffness;
        // The AI read wheels_stats and the player reads user_wheels_stats, both indexed by the
        // same wheel id.
        if (!data.is_ai_player)
        {
            _steerAngleSetter = GameStore.instance.user_wheels_stats[data.car_wheels_id].steer_angle;
            _sidewayStiffnessSetter = GameStore.instance.user_wheels_stats[data.car_wheels_id].sideway_stiffness;
        }

        spawned_car.GetComponent<CarControllerBA>().steer_angle = _steerAngleSetter;
        // WheelFrictionCurve is a struct, so each wheel's curve is copied, changed and assigned
        // back. Changing only the copy would leave the collider's friction as it was.
        _sideway_friction_curve = spawned_car.GetComponent<CarControllerBA>().br.sidewaysFriction;
        _sideway_friction_curve.stiffness = _sidewayStiffnessSetter;
        spawned_car.GetComponent<CarControllerBA>().br.sidewaysFriction = _sideway_friction_curve;
        _sideway_friction_curve = spawned_car.GetComponent<CarControllerBA>().bl.sidewaysFriction;
        _sideway_friction_curve.stiffness = _sidewayStiffnessSetter;
        spawned_car.GetComponent<CarControllerBA>().bl.sidewaysFriction = _sideway_friction_curve;
        _sideway_friction_curve = spawned_car.GetComponent<CarControllerBA>().fr.sidewaysFriction;
        _sideway_friction_curve.stiffness = _sidewayStiffnessSetter;
        spawned_car.GetComponent<CarControllerBA>().fr.sidewaysFriction = _sideway_friction_curve;
        _sideway_friction_curve = spawned_car.GetComponent<CarControllerBA>().fl.sidewaysFriction;
        _sideway_friction_curve.stiffness = _sidewayStiffnessSetter;
        spawned_car.GetComponent<CarControllerBA>().fl.sidewaysFriction = _sideway_friction_curve;

        // Mass, brake force and down force all come from the character, not from the car parts.
        spawned_car.GetComponent<Rigidbody>().mass = GameStore.instance.character_stats[data.selected_character].weight;
        spawned_car.GetComponent<CarControllerBA>().break_force = GameStore.instance.character_stats[data.selected_character].break_force;
        spawned_car.GetComponent<CarControllerBA>().Down_Force_Character = GameStore.instance.character_stats[data.selected_character].down_force;
        spawned_car.GetComponent<CarSoundController>().InitializePitchValues(data.selected_character, data.car_wheels_id, data.car_engine_id);

        race_car_list.Add(spawned_car);
    }
    #endregion

    #region Common Functions
    /// <summary>
    /// The UI is unsubscribed and events cleared before it subscribes again. ChangeLaps runs after
    /// that subscription, so the UI receives the lap count. Multiplayer keeps its UI elements
    /// without a reset.
    /// </summary>
    private void InitRace()
    {
        UIManager.instance.OnUnSubscribeEventsRace();
        CleanEventRace();

        if(UIManager.instance.SelectedMode != RaceMode.MultiPlayer) {
            UIManager.instance.ResetRaceUIElements();
        }


        UIManager.instance.OnSubscribeEventsRace();

        endRace = false;
        ChangeLaps(lapsRace);

        if (isSinglePlayerOrServer)
        {
            // The handle is kept so that StopUpdatePosRace can stop this loop.
            updatePositionRaceCoroutine = StartCoroutine(StartUpdatePositionRace());
        }



    }

    /// <summary>
    /// Clears each car's finish flag and turns on skid marks on all four wheels, then starts the
    /// race timer and music.
    /// </summary>
    public void StartRace()
    {
        for (int i = 0; i < race_car_list.Count; i++)
        {
            race_car_list[i].GetComponent<CarControllerBA>().FinishRace = false;
            race_car_list[i].GetComponent<CarControllerBA>().br.GetComponent<SkidMarks>().enabled = true;
            race_car_list[i].GetComponent<CarControllerBA>().bl.GetComponent<SkidMarks>().enabled = true;
            race_car_list[i].GetComponent<CarControllerBA>().fr.GetComponent<SkidMarks>().enabled = true;
            race_car_list[i].GetComponent<CarControllerBA>().fl.GetComponent<SkidMarks>().enabled = true;
        }

        Singleton<TimeController>.Instance.StartTimerRace();
        AudioManager.instance.PlayBackgroundSound();
        AudioManager.instance.BackgroundFadeInTransition();
        AudioManager.instance.CarRaceTransition();

    }

    /// <summary>
    /// Cars with laps still to give are ignored. When an AI car finishes, it is only recorded. When
    /// the user's car finishes, every car is flagged as finished, endRace is set, the UI shows the
    /// end and OnEndRace fires.
    /// </summary>
    public void CheckEndRace(RaceCarController car)
    {
        if (car.lapsToGive > 0)
        {
            return;
        }

        if (!car.IsUserController)
        {
            if (race_finish_car_list.Count == 0)
            {
                car.gameObject.GetComponent<AnimationsController>().WinAnimnation();
            }

            race_finish_car_list.Add(car.gameObject);
        }
        else
        {
            if (race_finish_car_list.Count == 0)
            {
                car.gameObject.GetComponent<AnimationsController>().WinAnimnation();
            }
            
            race_finish_car_list.Add(car.gameObject);
            foreach (var _car in race_car_list)
            {
                _car.GetComponent<RaceCarController>().endKartRace = true;
                _car.GetComponent<CarControllerBA>().FinishRace = true;
            }
            endRace = true;
            UIManager.instance.EndRace();
            OnFinishRace();



        }

    }

    /// <summary>
    /// Once every loaded player has finished, and at least one is loaded, the end UI RPC is sent
    /// through the first loaded player's controller.
    /// </summary>
    public void CheckNetworkEndRace()
    {

        if (LobbyManagerController.instance.players_loaded.Count == LobbyManagerController.instance.players_finish_race.Count && LobbyManagerController.instance.players_loaded.Count != 0)
        {
            LobbyManagerController.instance.players_loaded[0].GetComponent<NetworkPlayerController>().RpcShowRaceEndUI();
        }

    }

    /// <summary>
    /// Runs until StopUpdatePosRace stops it. When this instance is not single player or server,
    /// the coroutine ends at once.
    /// </summary>
    IEnumerator StartUpdatePositionRace()
    {
      
        if (isSinglePlayerOrServer)
        {

            while (true)
            {
                yield return new WaitForSeconds(0.1f);
                // Sorted in ascending "ahead" order: the comparer returns 1 when A is ahead, so
                // the leader ends last in the array and position = Length - i gives it 1. With 6
                // cars, index 5 becomes position 1 and index 0 becomes position 6. Destroyed cars
                // are dropped first, so the array sorted is the one numbered below.
                ChekNullCar();
                Array.Sort(raceCarPosition, new OrderRacePosition());
                for (int i = 0; i < raceCarPosition.Length; i++)
                {
                    // Guards against a car destroyed after the compaction above.
                    if (raceCarPosition[i] != null)
                    {
                        raceCarPosition[i].GetComponent<RaceCarController>().CurrentPositionRace = raceCarPosition.Length - i;
                    }
                }


            }
        }

        




    }

    /// <summary>
    /// Ranks cars by laps, then waypoint progress, then distance to their current waypoint.
    /// </summary>
    private class OrderRacePosition : IComparer<GameObject>
    {
        /// <summary>
        /// Returns 1 when A is ahead. First, fewer lapsForStanding counts as ahead. On a tie, a
        /// higher positionNode is ahead; for example, nodes 7 and 5 make A ahead. On a further tie,
        /// the smaller distance to the current waypoint is ahead. Any exception makes the pair
        /// compare equal.
        /// </summary>
        public int Compare(GameObject _objA, GameObject _objB)
        {
            try
            {
                // The ranking coroutine drops destroyed cars before it sorts; a null met here
                // still compacts raceCarPosition.
                if (_objA == null || _objB == null)
                {
                    Singleton<RaceManager>.Instance.ChekNullCar();
                    return 0;
                }

                float lapsForStandingA = _objA.GetComponent<RaceCarController>().lapsForStanding;
                float currentNodePositionCarA = _objA.GetComponent<RaceCarController>().CurrentNodeWayPoint.positionNode;
                float distanceA = (_objA.GetComponent<RaceCarController>().CurrentNodeWayPoint.Value.position - _objA.GetComponent<RaceCarController>().transform.position).magnitude;

                float lapsForStandingB = _objB.GetComponent<RaceCarController>().lapsForStanding;
                float currentNodePositionCarB = _objB.GetComponent<RaceCarController>().CurrentNodeWayPoint.positionNode;
                float distanceB = (_objB.GetComponent<RaceCarController>().CurrentNodeWayPoint.Value.position - _objB.GetComponent<RaceCarController>().transform.position).magnitude;

                if (lapsForStandingA < lapsForStandingB)
                {
                    return 1;
                }

                if (lapsForStandingA > lapsForStandingB)
                {
                    return -1;
                }


                if (currentNodePositionCarA > currentNodePositionCarB)
                {
                    return 1;
                }

                if (currentNodePositionCarA < currentNodePositionCarB)
                {
                    return -1;
                }



                if (distanceA < distanceB)
                {
                    return 1;
                }

                if (distanceA > distanceB)
                {
                    return -1;
                }

                return 0;
            }
            catch (Exception e)
            {
                return 0;
            }
        }
    }

    /// <summary>
    /// Clearing the handle means a second call does nothing.
    /// </summary>
    public void StopUpdatePosRace()
    {
        if (updatePositionRaceCoroutine != null)
        {
            StopCoroutine(updatePositionRaceCoroutine);
            updatePositionRaceCoroutine = null;
        }
    }

    /// <summary>
    /// Unity's overloaded != treats destroyed objects as null. The surviving cars are kept in
    /// order, so [A, destroyed, C] becomes [A, C] and positions run from 1 to 2.
    /// </summary>
    public void ChekNullCar()
    {
        List<GameObject> _noNullCarList = new List<GameObject>();
        for (int index = 0; index < raceCarPosition.Length; index++)
        {
            if (raceCarPosition[index] != null)
            {
                _noNullCarList.Add(raceCarPosition[index]);
            }
        }

        raceCarPosition = _noNullCarList.ToArray();
    }

    #endregion

}
