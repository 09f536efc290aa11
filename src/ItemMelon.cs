/*
 * Runs a melon projectile that sits on one of the car's support targets, is fired in two stages,
 * and then bounces across the track until it hits something. Initialize parents it to the target
 * slot chosen by supportPosition and caches its physics parts. The first Fire call hands it to
 * supportOfItems and arms height correction; a later Fire call, made once ready is set, launches
 * it along the car's heading. While correctHeight is set, Update keeps it hovering maxHeight over
 * the terrain and explodes it once it has slowed down. Hits, bounces and explosions are decided on
 * the server or offline, and ClientRpcs replay them on clients.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

[RequireComponent(typeof(Rigidbody))]
public class ItemMelon : Item
{
    /// <summary>
    /// Synced so clients learn which slot the melon uses; Start also passes this value and
    /// hasItemMultiple through RpcInitializeItem.
    /// </summary>
    [SyncVar]
    public SupportPosition supportPosition = SupportPosition.CENTER;

    [SyncVar]
    public bool hasItemMultiple = false;

    /// <summary>
    /// Set only for a melon in a three-melon group; the trigger path removes this melon from the
    /// group's list and destroys the group when the list empties.
    /// </summary>
    public ItemMelonMultiple itemMultiple;

    [SerializeField]
    private float speed = 3f;

    [SerializeField]
    private Vector3 direction;

    [SerializeField]
    private GameObject trail;

    [SerializeField]
    private float maxHeight = 1f;

    [SerializeField]
    private float speedSmoothHeigh = 2f;

    [SerializeField]
    private float lifeTime = 30f;

    private RaycastHit hit;

    /// <summary>
    /// Target y that Smooth eases toward, starting from the spawn height in Initialize and then
    /// refreshed by CorrectHeight.
    /// </summary>
    private float pointHeight;
    private bool correctHeight = false;

    private Rigidbody rb;
    private Collider collider;

    private LayerMask terrainLayer;

    /// <summary>
    /// True for myselfTime seconds after launch, during which collisions with the firing car are
    /// ignored so the melon cannot hit its own car as it leaves.
    /// </summary>
    private bool myself = true;
    public float myselfTime = .3f;

    [SerializeField]
    private Transform explosionPrefab;

    /// <summary>
    /// Picks the stage Fire runs: false means the melon is still held, true means the next call
    /// launches it.
    /// </summary>
    private bool ready = false;

    #region INITIALIZAITON

    void Awake()
    {
        isNetworkActive = LobbyManagerController.instance.isNetworkActive;
    }

    // Start is called before the first frame update
    void Start()
    {
        // The server tells clients, by netId, to initialize their copy with the same slot and
        // group flag.
        if (isNetworkActive && isServer) netController.RpcInitializeItem(GetComponent<NetworkIdentity>().netId, supportPosition, hasItemMultiple);
    }

    // Update is called once per frame
    void Update()
    {
        if (correctHeight)
        {
            // CorrectHeight only updates pointHeight; Smooth then moves only y, because both
            // points share x and z.
            CorrectHeight();

            Smooth(transform.position, new Vector3(transform.position.x, pointHeight, transform.position.z));

            // A held melon has no velocity and a launched one starts at speed (3 or more), so only
            // a launched melon that has slowed to 2 or less explodes here.
            if (rb.velocity.magnitude > 0f && rb.velocity.magnitude <= 2f)
            {
                if(!isNetworkActive || (isNetworkActive && isServer))
                {
                    DestroyEffect();
                }
            }
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (!isNetworkActive || (isNetworkActive && isServer))
        {
            if (collision.transform.CompareTag("Player"))
            {
                // The firing car is ignored only during the myselfTime window, so a later rebound
                // can still hit it.
                if (collision.transform == raceCarController.transform && myself) return;

                ItemsManager itemsManager = collision.transform.GetComponent<ItemsManager>();

                // A car whose current item is ItemCampoDeFuerza is not stopped; the melon then
                // falls through and bounces off it as it would off a wall.
                if (itemsManager && !(itemsManager.currentItem is ItemCampoDeFuerza))
                {
                    if (isNetworkActive)
                    {
                        collision.transform.GetComponent<NetworkPlayerController>().RpcStopCar();
                    }
                    else
                    {
                        collision.transform.GetComponent<ItemsManager>().StopCar();
                    }

                    DestroyEffect();
                    return;
                }
            }

            // Hitting any other item destroys this melon.
            Item item = collision.gameObject.GetComponent<Item>();
            if (item)
            {
                DestroyEffect();
                return;
            }

            // The bounce reflects the travel direction off the first contact normal, drops the
            // vertical part and rescales to speed, so the speed is kept. Example: heading (1,0,0)
            // into a wall with normal (-1,0,0) leaves at (-1,0,0) times speed.
            direction = Vector3.Reflect(direction, collision.contacts[0].normal);
            Vector3 velocity = new Vector3(direction.x, 0, direction.z).normalized * speed;
            rb.velocity = velocity;

            if (isNetworkActive && isServer)
            {
                // Clients get the new position and velocity so their copies follow the server's
                // bounce.
                RpcUpdatePositionAndVelocity(transform.position, velocity);
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (isNetworkActive && !isServer) return;

        if (other.gameObject.GetComponent<ItemManchaDeAceite>()) return;

        // The Player-tagged collider sits two levels below the car root, so parent.parent is the
        // car, and the holder's own car is excluded. This trigger path serves the held melon,
        // because launching switches the collider to non-trigger.
        if (other.tag == "Player" && other.transform.parent.parent != raceCarController.transform)
        {
            if (isNetworkActive)
            {
                other.transform.parent.parent.GetComponent<NetworkPlayerController>().RpcStopCar();
                RpcBackCounterAndAdjustPosition();
            }
            else
            {
                other.transform.parent.parent.GetComponent<ItemsManager>().StopCar();
            }

            transform.SetParent(null);
            // The melon leaves the support, so the back counter drops and the remaining items are
            // repositioned; clients do the same in RpcBackCounterAndAdjustPosition.
            itemsManager.supportOfItems.backItemCounter--;
            itemsManager.supportOfItems.AdjustPositions();

            if (itemMultiple)
            {
                itemMultiple.itemsList.Remove(this);
                // Once the last melon of a group is gone, the group object is destroyed too.
                if (itemMultiple.itemsList.Count == 0)
                {
                    Destroy(itemMultiple.gameObject);
                }
            }

            DestroyEffect();
        }
    }
    #endregion

    #region CALLBACKS
    public override void Initialize(ItemsManager itemsManager)
    {
        base.Initialize(itemsManager);

        // A single melon resets the support targets itself, while in a group ItemMelonMultiple
        // does that before it creates its melons.
        if (!hasItemMultiple)
        {
            itemsManager.supportOfItems.ResetTargets();

            if (isNetworkActive && !isServer)
            {
                itemsManager.currentItem = this;
            }
        }

        // SupportPosition is cast to an index into targets, so its values must follow the target
        // order; group melons use 0, 1 and 2.
        transform.SetParent(itemsManager.supportOfItems.targets[(int)supportPosition].transform);
        transform.localPosition = new Vector3(0, 0.21f, 0);
        transform.localRotation = new Quaternion();

        // Limits the CorrectHeight raycast to the Road and outSideRoad layers.
        terrainLayer = (1 << LayerMask.NameToLayer("Road")) | (1 << LayerMask.NameToLayer("outSideRoad"));

        rb = GetComponent<Rigidbody>();
        collider = GetComponent<Collider>();

        // Starting the hover target at the current height means Smooth does not jump before the
        // first raycast.
        pointHeight = transform.position.y;
    }

    public override void Fire()
    {
        if (gameObject)
        {
            if (!ready)
            {
                // In the first stage the collider is off while supportOfItems carries the melon to
                // its firing point, and height correction starts.
                collider.enabled = false;

                AudioManager.instance.PlayItemSound(itemsManager.audioSource, 1, false);
                correctHeight = true;

                if(hasItemMultiple)
                {
                    itemsManager.supportOfItems.FireTarget(this);
                }
                else
                {
                    itemsManager.supportOfItems.FireTarget((int)supportPosition, this);
                }

                ready = true;

                if (!isNetworkActive || (isNetworkActive && isServer))
                {
                    // Schedules self-destruction after lifeTime seconds in case nothing destroys
                    // it sooner, only on the server or offline.
                    Invoke("DestroyEffect", lifeTime);
                }

                return;
            }
            else
            {
                trail.SetActive(true);

                transform.SetParent(null);

                // In a group, the melons still on the support are shifted once this one leaves.
                if (hasItemMultiple) itemsManager.supportOfItems.AdjustPositions();

                collider.enabled = true;
                collider.isTrigger = false;
                rb.isKinematic = false;
                // Starts the myselfTime grace window.
                StartCoroutine("CollideWithMe");
                direction = raceCarController.transform.forward;
                float velocity = raceCarController.GetComponent<Rigidbody>().velocity.magnitude;

                // Launch speed is the base speed unless the car is faster, in which case it
                // becomes the car speed plus 20. Example: a base of 3 with the car at 25 gives 45,
                // while a car at 2 leaves 3. The result is stored in speed, so later bounces keep
                // it.
                if (velocity > speed)
                {
                    speed = velocity + 20f;
                }

                rb.velocity = new Vector3(direction.x, 0, direction.z) * speed;

                // Only a single melon clears the held item and hides the UI here; for a group,
                // ItemMelonMultiple does this.
                if (!hasItemMultiple)
                {
                    if (isNetworkActive && isServer)
                    {
                        netController.RpcHideItemsUI();
                    }
                    else if(!isNetworkActive && !itemsManager.isIA)
                    {
                        UIManager.instance.HideItemsUI();
                    }

                    itemsManager.availableItem = ItemType.NULL;
                    itemsManager.currentItem = null;
                }
            }
        }
        else print("El Melón es null");
    }

    public IEnumerator CollideWithMe()
    {
        yield return new WaitForSeconds(myselfTime);
        myself = false;
    }
    #endregion

    #region METHODS
    public override void DestroyEffect()
    {
        // When networking is active the explosion is spawned over the network so clients also see
        // it.
        GameObject explosion = Instantiate(explosionPrefab, transform.position, new Quaternion()).gameObject;

        if (isNetworkActive) NetworkServer.Spawn(explosion);

        Destroy(gameObject);
    }

    private void CorrectHeight()
    {
        Vector3 dirToCheck = transform.TransformDirection(Vector3.down);

        if (Physics.Raycast(transform.position, dirToCheck, out hit, 10, terrainLayer))
        {
            Debug.DrawLine(transform.position, hit.point, Color.red);

            float distance = hit.distance;

            // With maxHeight 1, a hit at 0.4 gives pointHeight = y + 0.6 and a hit at 1.5 gives y
            // - 0.5. If nothing is hit within 10 units, the old pointHeight is kept.
            if (distance < maxHeight)
            {
                float restante = maxHeight - distance;

                pointHeight = transform.position.y + restante;
            }
            else if (distance > maxHeight)
            {
                float restante = distance - maxHeight;

                pointHeight = transform.position.y - restante;
            }
        }
    }

    private void Smooth(Vector3 from, Vector3 to)
    {
        // Each frame moves the fraction speedSmoothHeigh * deltaTime of the gap, for example 2 *
        // 0.016 = 0.032, so the height eases in rather than snapping.
        transform.position = Vector3.Lerp(from, to, speedSmoothHeigh * Time.deltaTime);
    }
    #endregion

    #region RPCs
    [ClientRpc]
    public void RpcFire()
    {
        // The server has already run Fire, so clients replay it on their own copy.
        if (!isServer) Fire();
    }

    [ClientRpc]
    public void RpcBackCounterAndAdjustPosition()
    {
        // The server did this bookkeeping in OnTriggerEnter; clients repeat it on their copy.
        if (!isServer)
        {
            transform.SetParent(null);
            itemsManager.supportOfItems.backItemCounter--;
            itemsManager.supportOfItems.AdjustPositions();
        }
    }

    [ClientRpc]
    public void RpcUpdatePositionAndVelocity(Vector3 position, Vector3 velosity)
    {
        if (!isLocalPlayer)
        {
            transform.position = position;
            rb.velocity = velosity;
        }
    }
    #endregion
}
