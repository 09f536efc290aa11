/*
 * Handles one car's items from pickup to use. Touching a collider named Box with no ready item
 * starts SelectItemByPos, which picks selectedItem from the race mode and position. A player then
 * sees it in the UI, while an AI car calls ActivateItem after 3 s, which moves it to availableItem
 * and starts IAShootItem. Fire turns availableItem into a live Item prefab, or fires the live one
 * again, and the items clear this state themselves. Pickups run only on the server or offline, and
 * StopCar and ResaveCar block firing while their coroutines run.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public partial class ItemsManager : MonoBehaviour {

    public List<Item> currentItemList = new List<Item>();
    /// <summary>
    /// Three stages of one item: selectedItem is rolled but not yet usable, availableItem is ready
    /// to fire, and curretItemEnum records the type of the live instance for StealItem.
    /// </summary>
    public ItemType selectedItem = ItemType.NULL;
    public ItemType availableItem = ItemType.NULL;
    public ItemType curretItemEnum = ItemType.NULL;
    [HideInInspector]
    public NetworkPlayerController networkPlayerController;

    [HideInInspector]
    public int fireCount = 3;
    public bool isIA;
    // Teclas para realizar disparos do item.
    public KeyCode shoot_key_first = KeyCode.Alpha2;
    public KeyCode shoot_key_second = KeyCode.K;
    public float ia_shoot_pause = 2;
    public Transform bombTarget;
    /// <summary>
    /// Cleared while StopCarCoroutine or ResaveCarCoroutine runs, which makes Fire do nothing.
    /// </summary>
    bool candFire = true;
    public SupportOfItems supportOfItems;
    public Item currentItem;
    public RaceCarController raceCarController;
    public CarControllerBA carController;

    [HideInInspector]
    public bool isNetworkActive;
    [HideInInspector]
    public bool isLocalPlayer;
    [HideInInspector]
    public bool isServer;


    [SerializeField]
    public AudioSource audioSource;
    // Efeito ao pegar item
    float explosionForce = 7000;
    // Efeito quando colocar mancha de óleo
    float rotateSpeed = 400;
    bool rotate = false;
    [SerializeField]
    AnimationCurve rotateCurve;
    [SerializeField]
    float rotateDuration = 2;
    /// <summary>
    /// Start of the current spin; Update divides the elapsed time by rotateDuration to read
    /// rotateCurve from 0 to 1.
    /// </summary>
    float initialTime;
    [SerializeField]
    ParticleSystem aceiteParticle;
    List<Item_Per_Positions> _items_list = new List<Item_Per_Positions>();
    int _current_race_pos;
    /// <summary>
    /// When false, every pickup yields COCO_MULTIPLE.
    /// </summary>
    [SerializeField]
    bool selectItemByPos = true;
    void Start () {
        supportOfItems.car = transform;
        isNetworkActive = LobbyManagerController.instance.isNetworkActive;
        // Network flags are copied from NetworkPlayerController here; offline they stay false.
        if (isNetworkActive) {
            networkPlayerController = GetComponent<NetworkPlayerController> ();
            isLocalPlayer = networkPlayerController.isLocalPlayer;
            isServer = networkPlayerController.isServer;
        }
        raceCarController = GetComponent<RaceCarController> ();
        carController = GetComponent<CarControllerBA> ();
    }

    void Update () {
        if (Input.GetKeyDown (shoot_key_first) ||
            Input.GetKeyDown (shoot_key_second)) {
            // AI cars ignore the keys. With a NetworkPlayerController, only the local player sends
            // the fire command to the server; offline, Fire runs directly.
            if (!isIA) {
                if (networkPlayerController) {
                    if (isLocalPlayer) {
                        networkPlayerController.CmdFireItem ();
                    }
                } else {
                    Fire ();
                }
            }
        }

        if (rotate) {
            // For example, at 0.02 s per frame and curve value 1, the car turns 400 * 0.02 = 8
            // degrees about its up axis.
            transform.Rotate (Time.deltaTime * rotateSpeed * rotateCurve.Evaluate ((Time.time - initialTime) / rotateDuration) * Vector3.up);
        }
    }
    public void FireFromUI () {
        if (networkPlayerController) {
            if (isLocalPlayer) {
                networkPlayerController.CmdFireItem ();
            }
        } else {
            Fire ();
        }
    }
    void OnTriggerEnter (Collider collider) {
        // Clients return here, so pickups are decided only by the server or offline.
        if (isNetworkActive && !isServer) {
            return;
        }
        if ((!HasAvailableItem () && collider.name == "Box")) {
            SelectItem ();
        }
    }

    void SelectItem () {
        // A pending roll keeps selectedItem set, so a second Box cannot restart it.
        if (selectedItem == ItemType.NULL) {
            StartCoroutine ("SelectItemByPos");
        }
    }

    void ItemSelectionTime () {
        ActivateItem ();
    }

    public void ActivateItem () {
        if (!isIA) {
            // A human car on a client asks the server to activate. The server, offline play and AI
            // cars move the selection straight into availableItem.
            if (isNetworkActive && !isServer) {
                networkPlayerController.CmdActivateItem ();
            } else {
                availableItem = selectedItem;
                selectedItem = ItemType.NULL;
            }
        } else {
            availableItem = selectedItem;
            selectedItem = ItemType.NULL;
            StartCoroutine ("IAShootItem");
        }
    }

    public void Fire () {
        // A live item is fired again, which lets multi-use items and the force field handle repeat
        // presses. Otherwise a new item needs a ready availableItem and
        // supportOfItems.CanResetTargets. The prefab is picked by the enum's integer value,
        // initialized with this manager and, when networked, spawned to clients before its first
        // Fire.
        if (candFire) {
            if (currentItem != null) {
                currentItem.Fire ();
            } else if (HasAvailableItem () && supportOfItems.CanResetTargets ()) {
                currentItem = Instantiate (GameStore.instance.items_prefab[(int) availableItem]).GetComponent<Item> ();
                currentItem.Initialize (this);
                curretItemEnum = availableItem;
                if (isNetworkActive) {
                    NetworkServer.Spawn (currentItem.gameObject);
                }
                currentItem.Fire ();
            }
        }
    }

    /// <summary>
    /// Returns the type taken from this car, or NULL if it had nothing. A live item is destroyed,
    /// and an unused one, or the one a live item still holds (a triple partly fired), is cleared
    /// together with its UI.
    /// </summary>
    public ItemType StealItem () {
        if (currentItem) {
            ItemType item = curretItemEnum;
            curretItemEnum = ItemType.NULL;
            Destroy (currentItem.gameObject);
            // The one a live item still holds is cleared below, as an unused one is.
            if (availableItem != item) {
                return item;
            }
        }
        if (HasAvailableItem ()) {
            ItemType item = availableItem;
            availableItem = ItemType.NULL;
            if (isNetworkActive) {
                networkPlayerController.RpcHideItemsUI ();
            } else if (!isIA) {
                UIManager.instance.HideItemsUI ();
            }
            return item;
        } else {
            return ItemType.NULL;
        }
    }

    public bool HasAvailableItem () {
        return availableItem != ItemType.NULL;
    }

    public void EmitAceite () {
        aceiteParticle.Play ();
    }

    public void StopCar () {
        // Stopping first restarts the 2 s window on a repeated hit, instead of running two
        // coroutines that end at different times.
        StopCoroutine ("StopCarCoroutine");
        StartCoroutine ("StopCarCoroutine");
    }

    IEnumerator StopCarCoroutine () {
        GetComponent<CarSoundController> ().PlayCharacterHitAnimationAudio ();
        candFire = false;
        carController.StoppedCar = true;
        // Velocity is zeroed before the impulse, so the car is thrown along its up axis whatever
        // its speed.
        GetComponent<Rigidbody> ().velocity = Vector3.zero;
        carController.FinishRace = true;
        GetComponent<Rigidbody> ().AddForce (transform.up * explosionForce, ForceMode.Impulse);
        yield return new WaitForSeconds (2);
        // FinishRace is restored from endKartRace, so a car that finished during the hit stays
        // finished.
        carController.FinishRace = raceCarController.endKartRace;
        carController.StoppedCar = false;
        candFire = true;
    }

    public void ResaveCar () {
        StopCoroutine ("ResaveCarCoroutine");
        StartCoroutine ("ResaveCarCoroutine");
    }

    IEnumerator ResaveCarCoroutine () {
        candFire = false;
        yield return new WaitForSeconds (0.2f);
        initialTime = Time.time;
        Rigidbody rgbd = GetComponent<Rigidbody> ();
        Vector3 dir = rgbd.velocity.normalized;
        float speed = rgbd.velocity.magnitude;

        carController.StoppedCar = true;
        carController.FinishRace = true;
        rotate = true;
        // dir * speed is the current velocity, so this multiplies it by 50 (2 m/s becomes 100 m/s)
        // while the spin runs for rotateDuration.
        GetComponent<Rigidbody> ().velocity = dir * speed * 50;
        yield return new WaitForSeconds (rotateDuration);
        carController.StoppedCar = false;
        carController.FinishRace = raceCarController.endKartRace;
        rotate = false;
        candFire = true;
    }

    public void SpawnObject (GameObject obj) {
        // Items call this to spawn the objects they create, such as bombs and explosions, on the
        // network.
        NetworkServer.Spawn (obj);
    }

    IEnumerator SelectItemByPos () {

        if (!selectItemByPos) {
            selectedItem = ItemType.COCO_MULTIPLE;
        } else {
            if (UIManager.instance.SelectedMode == RaceMode.TimeTrial) {
                selectedItem = ItemType.VELOCIMETRO;
            } else {
                _current_race_pos = raceCarController.CurrentPositionRace;
                if (UIManager.instance.SelectedMode == RaceMode.MultiPlayer) {
                    // Multiplayer spreads the 8 position tables over the number of positions. With
                    // 4 positions, each covers ceil(8 / 4) = 2 tables, so position 2 gives start 4
                    // and before 2, and picks 3 or 4 at random. With 3 positions, position 3 is
                    // capped at 8 and picks from 6 to 8.
                    int _carsPosIndexesLength = Singleton<RaceManager>.Instance.raceCarPosition.Length;
                    int _quantityOfPositions = Mathf.CeilToInt (8F / _carsPosIndexesLength);
                    int _startIndex = Mathf.Min (_quantityOfPositions * _current_race_pos, 8);
                    int _beforeIndex = _startIndex - _quantityOfPositions;
                    _current_race_pos = Random.Range (_beforeIndex + 1, _startIndex + 1);
                }

                // Positions 1 to 8 select the matching table; any other value keeps the previous
                // _items_list.
                switch (_current_race_pos - 1) {
                    case 0:
                        _items_list = GameStore.instance.first_pos_items;
                        break;
                    case 1:
                        _items_list = GameStore.instance.second_pos_items;
                        break;
                    case 2:
                        _items_list = GameStore.instance.third_pos_items;
                        break;
                    case 3:
                        _items_list = GameStore.instance.fourth_pos_items;
                        break;
                    case 4:
                        _items_list = GameStore.instance.fifth_pos_items;
                        break;
                    case 5:
                        _items_list = GameStore.instance.sixth_pos_items;
                        break;
                    case 6:
                        _items_list = GameStore.instance.seventh_pos_items;
                        break;
                    case 7:
                        _items_list = GameStore.instance.eighth_pos_items;
                        break;
                }
                selectedItem = selectItemByProbabilities (_items_list);
            }
        }

        // A player sees the roll in the items UI; an AI car activates it after 3 s through
        // ItemSelectionTime.
        if (!isIA) {
            if (isNetworkActive) {
                networkPlayerController.RpcShowItemsUI (selectedItem);
            } else {
                UIManager.instance.ShowItemsUI (selectedItem, this, true);
            }
        } else {
            Invoke ("ItemSelectionTime", 3);
        }
        yield return true;
    }

    ItemType selectItemBySampling (List<Item_Per_Positions> items) {
        // Builds cumulative probabilities, draws 1000 values from 1 to 100 and counts which entry
        // each draw falls in; draws above the total land on the last entry. For example, 70 and 30
        // give sums 70 and 100, so about 700 draws hit entry 0. An empty list throws at items[0].
        int[] frec = new int[items.Count];
        int[] sum = new int[items.Count];
        sum[0] = items[0].probability;
        for (int i = 1; i < items.Count; i++) {
            sum[i] = sum[i - 1] + items[i].probability;
            frec[i] = 0;
        }
        int samples = 1000;
        for (int i = 0; i < samples; i++) {
            int rnd = Random.Range (1, 101);
            int j = 0;
            while (sum[j] < rnd && j < items.Count - 1) {
                j++;
            }
            frec[j]++;
        }

        int upper = frec.Max ();
        int lower = frec.Min ();
        int half = (upper + lower) >> 1;

        if (Random.Range (0, 1) > 0.1f) {
            lower = half;
        }

        // Collects the entries whose counts lie between lower and upper, and returns one of them
        // at random.
        List<int> result = new List<int> ();

        for (int i = 0; i < items.Count; i++) {
            if (frec[i] >= lower && frec[i] <= upper) {
                result.Add (i);
            }
        }

        return items[result[Random.Range (0, result.Count)]].item;
    }
    ItemType selectItemByProbabilities (List<Item_Per_Positions> items) {
        List<ItemType> result = new List<ItemType> ();

        List<int> indexList = new List<int> ();

        // Each index is added as many times as its probability, so the pick is weighted:
        // probabilities 3 and 1 give the first entry 3 of 4 slots, or 75%. If the list is empty or
        // all probabilities are zero, result stays empty and the final index throws.
        for (int i = 0; i < items.Count; i++) {
            int probability = items[i].probability;

            for (int j = 0; j < probability; j++) {
                indexList.Add (i);
            }
        }

        // Moves the indices into result in random order before the final uniform pick.
        while (indexList.Count > 0) {
            int rand = Random.Range (0, indexList.Count);

            result.Add (items[indexList[rand]].item);

            indexList.RemoveAt (rand);
        }

        return result[Random.Range (0, result.Count)];
    }

    IEnumerator IAShootItem () {
        // Single items fire at once. MANCHA_DE_ACEITE_MULTIPLE and VELOCIMETRO_MULTIPLE fire three
        // times, each after ia_shoot_pause. COCO_MULTIPLE and MELON_MULTIPLE fire four times, the
        // first at once and the rest after each pause.
        if (availableItem != ItemType.COCO_MULTIPLE && availableItem != ItemType.MANCHA_DE_ACEITE_MULTIPLE && availableItem != ItemType.MELON_MULTIPLE && availableItem != ItemType.VELOCIMETRO_MULTIPLE) {
            Fire ();
            yield return true;
        } else if (availableItem == ItemType.MANCHA_DE_ACEITE_MULTIPLE || availableItem == ItemType.VELOCIMETRO_MULTIPLE) {
            yield return new WaitForSeconds (ia_shoot_pause);
            Fire ();
            yield return new WaitForSeconds (ia_shoot_pause);
            Fire ();
            yield return new WaitForSeconds (ia_shoot_pause);
            Fire ();
            yield return true;
        } else {
            Fire ();
            yield return new WaitForSeconds (ia_shoot_pause);
            Fire ();
            yield return new WaitForSeconds (ia_shoot_pause);
            Fire ();
            yield return new WaitForSeconds (ia_shoot_pause);
            Fire ();
            yield return true;
        }
    }

}
