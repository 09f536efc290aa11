/*
 * Runs a pineapple that rises ahead of its car and then drops onto a chosen target car, stopping
 * that car on contact. Fire waits 0.5 s, then TurnOnItem starts the climb toward a point
 * frontDistance ahead of the car and maxHeight above it, and ReleaseItem frees the pineapple 0.4 s
 * later. On reaching that point, GoDown picks a target on the server or offline, moves above it,
 * parents to it and sends RpcGoDown so clients do the same.
 */
using UnityEngine;
using UnityEngine.Networking;

public class ItemPinna : Item
{
    [SerializeField]
    private float speed = 10f;

    [SerializeField]
    private float maxHeight = 10f;

    [SerializeField]
    private float frontDistance = 10f;

    private Vector3 highPoint;

    private Transform firstCar;

    [SerializeField]
    private Transform explosionPrefab;

    /// <summary>
    /// These are the two phases of Update: goUp climbs to highPoint and goDown homes in on
    /// firstCar.
    /// </summary>
    private bool goUp;
    private bool goDown;

    /// <summary>
    /// The transform followed during the climb; once ReleaseItem clears it, highPoint stays fixed.
    /// </summary>
    private Transform parent;

    #region INITIALIZATION
    void Awake()
    {
        isNetworkActive = LobbyManagerController.instance.isNetworkActive;
    }

    // Start is called before the first frame update
    void Start()
    {
        if (isNetworkActive && isServer)
        {
            netController.RpcInitializeItem(GetComponent<NetworkIdentity>().netId, SupportPosition.CENTER, false);
        }
        else if (isNetworkActive && !isServer)
        {
            // Clients remove the collider, so trigger hits only happen on the server or offline.
            Destroy(GetComponent<Collider>());
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (goUp)
        {
            if (parent != null)
            {
                // While parent is set, highPoint moves with the car every frame.
                Vector3 pos = parent.position + frontDistance * parent.forward;

                highPoint = new Vector3(pos.x, pos.y + maxHeight, pos.z);
            }

            transform.LookAt(highPoint);
            transform.position = Vector3.MoveTowards(transform.position, highPoint, speed * Time.deltaTime);

            // MoveTowards at speed per second keeps climbing until the pineapple is within 0.2 of
            // highPoint.
            if (Vector3.Distance(transform.position, highPoint) < .2f)
            {
                GoDown();
            }
        }
        else if (goDown)
        {
            transform.LookAt(firstCar);
            // Homes in on the car it is parented to, at the raised speed.
            transform.position = Vector3.MoveTowards(transform.position, firstCar.position, speed * Time.deltaTime);
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            // As with the melon, the Player-tagged collider is two levels below the car root.
            Transform parent = other.transform.parent.parent;

            // A car shielded by ItemCampoDeFuerza is not stopped, but the pineapple still
            // explodes.
            if (parent.GetComponent<ItemsManager>().currentItem && parent.GetComponent<ItemsManager>().currentItem is ItemCampoDeFuerza)
            {
                DestroyEffect();
            }
            else
            {
                if (isNetworkActive)
                {
                    parent.GetComponent<NetworkPlayerController>().RpcStopCar();
                }
                else
                {
                    parent.GetComponent<ItemsManager>().StopCar();
                }

                DestroyEffect();
            }
        }
        else
        {
            // Any other item met on the way is destroyed, and the pineapple carries on.
            Item item = other.gameObject.GetComponent<Item>();
            if (item)
            {
                print("Chocó a un item");
                item.DestroyEffect();
            }
        }
    }
    #endregion

    #region RPCs
    [ClientRpc]
    public void RpcGoDown(NetworkInstanceId net_id)
    {
        if (!isServer)
        {
            // Applies the same speed boost and placement as GoDown, but takes the target from the
            // server's netId.
            speed += 50;

            goUp = false;

            firstCar = ClientScene.FindLocalObject(net_id).transform;

            Vector3 pos = firstCar.position;

            transform.position = new Vector3(pos.x, pos.y + maxHeight, pos.z);

            transform.SetParent(firstCar);

            goDown = true;
        }
    }
    #endregion

    #region OVERRIDE

    void OnDestroy()
    {
        if (isNetworkActive && !isServer)
        {
            // DestroyEffect's explosion is not spawned over the network, so clients make their own
            // at the target car, or where the item is if no target was chosen yet.
            Instantiate(explosionPrefab, firstCar ? firstCar.position : transform.position, new Quaternion());
        }
    }

    public override void Initialize(ItemsManager itemsManager)
    {
        base.Initialize(itemsManager);
        itemsManager.supportOfItems.ResetTargets();
        // The pineapple is held on target slot 1.
        transform.SetParent(itemsManager.supportOfItems.targets[1].transform);

        transform.localPosition = new Vector3(0, 0.423f, 0);
        transform.localEulerAngles = new Vector3(-90f, 0, 0);

        if (isNetworkActive && !isServer) itemsManager.currentItem = this;
    }

    public override void Fire()
    {
        AudioManager.instance.PlayItemSound(itemsManager.audioSource, (int)ItemType.PINNA, false);

        // The climb is delayed, but the UI and the held item are cleared straight away.
        Invoke("TurnOnItem", .5f);
        if (isNetworkActive && isServer) netController.RpcHideItemsUI();
        else if (!isNetworkActive && !itemsManager.isIA) UIManager.instance.HideItemsUI();

        itemsManager.availableItem = ItemType.NULL;
        itemsManager.currentItem = null;
    }

    public override void DestroyEffect()
    {
        Instantiate(explosionPrefab, transform.position, new Quaternion());
        Destroy(gameObject);
    }
    #endregion

    #region METHODS
    private void TurnOnItem()
    {
        // The climb starts tied to the car and is released 0.4 s later.
        Invoke("ReleaseItem", .4f);
        goUp = true;

        parent = transform.parent;
    }

    private void ReleaseItem()
    {
        parent = null;
        transform.SetParent(null);

        if (!isNetworkActive || isNetworkActive && isServer)
        {
            // The collider is enabled only after release, and only where it still exists.
            GetComponent<Collider>().enabled = true;
        }
    }

    private void GoDown()
    {
        // With the default of 10, the speed becomes 60 for the dive.
        speed += 50;

        goUp = false;

        if (!isNetworkActive || isNetworkActive && isServer)
        {
            GameObject[] carsPositions = RaceManager.Instance.raceCarPosition;

            GameObject tempFirstCar = null;

            // Walks raceCarPosition from the highest index down, skipping the holder's car. The
            // first other car seen becomes the fallback, and the first one that has not finished
            // becomes the target. Example: with [A, B, Own] and B finished, B is kept as the
            // fallback and A is picked; if A had also finished, B is used.
            for (int i = (carsPositions.Length - 1); i >= 0; i--)
            {
                // With only one car in the race, the holder's own car is the only choice.
                if(carsPositions.Length == 1)
                {
                    firstCar = itemsManager.transform;
                }

                if (carsPositions[i] != itemsManager.gameObject)
                {
                    if (!firstCar) firstCar = carsPositions[i].transform;

                    // Networked races check the lobby's finished list, and offline races check
                    // RaceManager's list.
                    if (isNetworkActive && !LobbyManagerController.instance.players_finish_race.Contains(carsPositions[i]) || !isNetworkActive && !RaceManager.Instance.race_finish_car_list.Contains(carsPositions[i]))
                    {
                        tempFirstCar = carsPositions[i];
                        break;
                    }
                }
            }

            if (tempFirstCar)
            {
                firstCar = tempFirstCar.transform;
            }

            if (isNetworkActive && isServer)
            {
                RpcGoDown(firstCar.GetComponent<NetworkIdentity>().netId);
            }

            Vector3 pos = firstCar.position;

            // Drops from maxHeight above the target while parented to it, so it falls along with
            // the moving car.
            transform.position = new Vector3(pos.x, pos.y + maxHeight, pos.z);

            transform.SetParent(firstCar);

            goDown = true;
        }
    }
    #endregion
}
