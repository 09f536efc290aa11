/*
 * Drives a coconut projectile that rides on a slot of the car's item support, is then launched
 * forward and steers toward the nearest other car. Fire runs in two stages: the first hands the
 * coconut to the support and starts a height-holding glide, and the second frees it as a physics
 * body and starts a periodic target search in Check. Hits on cars, and on anything outside the two
 * terrain layers, end in DestroyEffect, which spawns an explosion and removes the coconut. With
 * networking active only the server resolves contacts, while client copies replay Fire and the
 * support bookkeeping through the two ClientRpc methods.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

[RequireComponent(typeof(Rigidbody))]
public class ItemCoco : Item {
    /// <summary>
    /// Index into the support's targets array used in Initialize; ItemCocoMultiple assigns 0, 1 and
    /// 2.
    /// </summary>
    [SyncVar]
    public SupportPosition supportPosition = SupportPosition.CENTER;
    /// <summary>
    /// True when the coconut belongs to an ItemCocoMultiple; it makes Initialize skip the target
    /// reset and Fire skip the owner's item bookkeeping.
    /// </summary>
    [SyncVar]
    public bool hasItemMultiple;
    [HideInInspector]
    public ItemCocoMultiple itemMultiple;
    /// <summary>
    /// Car chosen by Check; once set, Check stops searching and only re-aims at it.
    /// </summary>
    Transform objetive;
    [SerializeField]
    private float detectionRadius;
    [SerializeField]
    private GameObject trail;
    [SerializeField]
    private float delayToCheck = 0.5f;
    [SerializeField]
    private float speed = 3f;
    [SerializeField]
    private float maxHeight = 1f;
    [SerializeField]
    private float speedSmoothHeigh = 2f;
    [SerializeField]
    private float lifeTime = 30f;
    Vector3 direction;
    RaycastHit hit;
    /// <summary>
    /// World Y the coconut glides toward while correctHeight is on; it starts at the attach height.
    /// </summary>
    private float pointHeight;
    Rigidbody rb;
    Collider cocoCollider;
    LayerMask terrainLayer;
    [SerializeField]
    private Transform explosionPrefab;
    /// <summary>
    /// False until the first Fire call; it selects which of Fire's two stages runs.
    /// </summary>
    private bool ready;
    private bool correctHeight;
    /// <summary>
    /// Set false by CollideWithMe after myselfTime, so the shooter's own car cannot be hit right
    /// after launch.
    /// </summary>
    bool myself = true;
    public float myselfTime = 0.3f;

    private void Awake()
    {
        isNetworkActive = LobbyManagerController.instance.isNetworkActive;
    }

    private void Start()
    {
        if (isNetworkActive && isServer)
        {
            netController.RpcInitializeItem(GetComponent<NetworkIdentity>().netId, supportPosition, hasItemMultiple);
        }
    }

    private void Update()
    {
        if (correctHeight)
        {
            // Each frame re-reads the ground and lerps only Y toward pointHeight, leaving X and Z
            // to the current position.
            CorrectHeight();            
            Smooth(transform.position, new Vector3(transform.position.x, pointHeight, transform.position.z));
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        // Client copies ignore contacts; the server reports stops through RPCs.
        if (isNetworkActive && !isServer)
        {
            return;
        }

        if (collision.transform.CompareTag("Player"))
        {
            // On launch the coconut can touch its own car first; for myselfTime seconds those
            // contacts are ignored.
            if ((collision.transform == raceCarController.transform) && myself)
            {
                return;
            }

            ItemsManager itemManager = collision.transform.GetComponent<ItemsManager>();

            // A car whose current item is ItemCampoDeFuerza is not stopped; the contact then falls
            // through to the layer test below.
            if (itemManager && !(itemManager.currentItem is ItemCampoDeFuerza))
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

        // Contact with Road or outSideRoad keeps the coconut flying; any other layer ends it.
        int layer = collision.gameObject.layer;
        if ( layer != LayerMask.NameToLayer("Road") && layer != LayerMask.NameToLayer("outSideRoad") )
        {
            DestroyEffect();
        }
        
    }

    private void OnTriggerEnter(Collider other)
    {
        if ( isNetworkActive && !isServer )
        {
            return;
        }

        // Oil slicks do not set it off.
        if (other.gameObject.GetComponent<ItemManchaDeAceite>())
        {
            return;
        } 

        // Player colliders sit two levels under the car root, so parent.parent is compared with
        // the owner's car to ignore the owner.
        if (other.CompareTag("Player") && other.transform.parent.parent != raceCarController.transform)
        {
            if (isNetworkActive)
            {
                other.transform.parent.parent.GetComponent<NetworkPlayerController>().RpcStopCar();
                // Clients keep their own copy of the support counter; this RPC makes them detach
                // and re-lay positions as the server does below.
                RpcBackCounterAndAdjustPosition();
            }
            else
            {
                other.transform.parent.parent.GetComponent<ItemsManager>().StopCar();
            }

            transform.SetParent(null);
            itemsManager.supportOfItems.backItemCounter--;
            itemsManager.supportOfItems.AdjustPositions();

            // The group object is removed once its list is empty.
            if (itemMultiple)
            {
                itemMultiple.itemsList.Remove(this);
                if (itemMultiple.itemsList.Count == 0)
                {
                    Destroy(itemMultiple.gameObject);
                }
            }

            DestroyEffect();

        }
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, detectionRadius);
    }

    public override void Initialize(ItemsManager itemsManager)
    {
        base.Initialize(itemsManager);

        // A group has already reset the support and owns currentItem, so only a single coconut
        // does both.
        if (!hasItemMultiple)
        {
            itemsManager.supportOfItems.ResetTargets();
            if (isNetworkActive && !isServer)
            {
                itemsManager.currentItem = this;
            }
        }
        
        // Parents under the slot picked by supportPosition, 0.21 units above it, with identity
        // rotation.
        transform.SetParent(itemsManager.supportOfItems.targets[(int)supportPosition].transform);

        transform.localPosition = new Vector3(0f, 0.21f, 0f);
        transform.localRotation = new Quaternion();
        terrainLayer = (1 << LayerMask.NameToLayer("Road") | 1 << LayerMask.NameToLayer("outSideRoad"));
        rb = GetComponent<Rigidbody>();
        cocoCollider = GetComponent<Collider>();
        pointHeight = transform.position.y;
    }

    public override void Fire()
    {
        if (!gameObject)
        {
            print("El Coco es null");
            return;
        }

        // First stage: collider off while on the support, height correction on, and the support
        // takes the coconut by slot when single or by instance when grouped.
        if (!ready)
        {
            cocoCollider.enabled = false;
            AudioManager.instance.PlayItemSound(itemsManager.audioSource, 2, false);
            correctHeight = true;

            if (hasItemMultiple)
            {
                itemsManager.supportOfItems.FireTarget(this);
            }
            else
            {
                itemsManager.supportOfItems.FireTarget((int)supportPosition, this);
            }

            ready = true;

            // The lifetime timer runs only where contacts are resolved, so the server or offline
            // game decides when an unhit coconut expires.
            if (!isNetworkActive || (isNetworkActive && isServer))
            {
                Invoke("DestroyEffect", lifeTime);
            }

        }
        else
        {
            trail.SetActive(true);
            // Second stage: detach, re-lay the remaining grouped coconuts, and switch to a solid,
            // non-kinematic body.
            transform.SetParent(null);

            if (hasItemMultiple)
            {
                itemsManager.supportOfItems.AdjustPositions();
            }

            cocoCollider.enabled = true;
            cocoCollider.isTrigger = false;
            rb.isKinematic = false;
            StartCoroutine(CollideWithMe());

            direction = raceCarController.transform.forward;
            float auxSpeed = raceCarController.GetComponent<Rigidbody>().velocity.magnitude;
            // Launch speed must beat the car: at 25 m/s with speed 3, speed becomes 45 and stays
            // so for later Check calls.
            if (auxSpeed > speed)
            {
                speed = auxSpeed + 20f;
            }
            rb.velocity = direction * speed;

            // First search after 0.2 s, then every delayToCheck seconds until DestroyEffect
            // cancels it.
            InvokeRepeating("Check", 0.2f, delayToCheck);

            // Only a single coconut clears the owner's item and UI; a group does this itself.
            if (!hasItemMultiple)
            {
                if ( isNetworkActive && isServer )
                {
                    netController.RpcHideItemsUI();
                }
                else if ( !isNetworkActive && !itemsManager.isIA )
                {
                    UIManager.instance.HideItemsUI();
                }
                itemsManager.availableItem = ItemType.NULL;
                itemsManager.currentItem = null;
            }

        }
        
    }

    public IEnumerator CollideWithMe()
    {
        yield return new WaitForSeconds(myselfTime);
        myself = false;
    }

    /// <summary>
    /// Spawns the explosion on all clients when networked; CancelInvoke stops both the Check
    /// repetition and the pending lifetime call before the object goes.
    /// </summary>
    public override void DestroyEffect()
    {
        GameObject go_explosionPrefab = Instantiate(explosionPrefab, transform.position, new Quaternion()).gameObject;
        if (isNetworkActive)
        {
            NetworkServer.Spawn(go_explosionPrefab);
        }
        CancelInvoke();
        Destroy(gameObject);
    }

    /// <summary>
    /// Casts along the coconut's local down up to 10 units onto terrain and sets pointHeight so the
    /// gap becomes maxHeight: with maxHeight 1 and ground 0.4 below, dif is 0.6 and the target Y
    /// rises by 0.6. Without a hit pointHeight keeps its last value.
    /// </summary>
    private void CorrectHeight()
    {
        Vector3 dirToCheck = transform.TransformDirection(Vector3.down);

        if (Physics.Raycast(transform.position, dirToCheck, out hit, 10f, terrainLayer ))
        {              
            Debug.DrawLine(transform.position, hit.point, Color.red);

            float toGround = hit.distance;
            float dif = maxHeight - toGround;

            pointHeight = transform.position.y + dif;
        }
    }

    /// <summary>
    /// While no target is held, takes Player colliders within detectionRadius of the coconut, picks
    /// the car nearest to the shooter's car, skipping the shooter, and turns height correction off.
    /// </summary>
    private void Check()
    {
        if (objetive == null)
        {
            Collider[] colliders = Physics.OverlapSphere(transform.position, detectionRadius);
            float closest = float.MaxValue;
            Transform actualPosition = raceCarController.transform;

            foreach (Collider col in colliders)
            {
                if (col.tag == "Player")
                {
                    Transform player = col.transform.parent.parent;
                    float distance = Vector3.Distance(actualPosition.position, player.position);
                    if ((player != actualPosition) && (distance < closest) )
                    {
                        closest = distance;
                        objetive = player;
                        correctHeight = false;
                    }
                }
            }
        }

        if ( objetive != null )
        {
            // Re-aims velocity straight at the target each tick; within 6 units it adds 10 to
            // speed, so 45 becomes 55.
            direction = (objetive.position - transform.position).normalized;
            if (Vector3.Distance(transform.position, objetive.position) <= 6)
            {
                rb.velocity = direction * (speed + 10);
            }
            else
            {
                rb.velocity = direction * speed;
            }
        }

    }

    /// <summary>
    /// Closes speedSmoothHeigh × deltaTime of the gap per frame: 2 × 0.016 is about 3 percent each
    /// frame.
    /// </summary>
    void Smooth(Vector3 from, Vector3 to)
    {
        transform.position = Vector3.Lerp(from, to, speedSmoothHeigh * Time.deltaTime);
    }

    /// <summary>
    /// Replays Fire on non-server clients so their copy passes through the same two stages.
    /// </summary>
    [ClientRpc]
    public void RpcFire()
    {
        if (!isServer)
        {
            Fire();
        }
    }

    /// <summary>
    /// Mirrors the server's detach and counter decrement, skipped on the server where
    /// OnTriggerEnter already did it.
    /// </summary>
    [ClientRpc]
    public void RpcBackCounterAndAdjustPosition()
    {
        if (!isServer)
        {
            transform.SetParent(null);
            itemsManager.supportOfItems.backItemCounter--;
            itemsManager.supportOfItems.AdjustPositions();
        }
    }
}
