/*
 * Crate item carried at the back of the car and dropped on Fire. Initialize parents it behind
 * targets[1]; Fire unparents it, enables its collider and clears the owner's item state without
 * destroying it. On the server or offline, a car that hits it is stopped unless that car holds a
 * force field, and any other item except another crate blows it up. Adjust checks once a second
 * and unfreezes its rotation after it comes to rest.
 */
using UnityEngine;
using UnityEngine.Networking;

public class ItemCaja : Item
{
    private Rigidbody rb;
    [SerializeField]
    private Transform explosionPrefab;

    private void Awake()
    {
        isNetworkActive = LobbyManagerController.instance.isNetworkActive;
        rb = GetComponent<Rigidbody>();
    }

    private void Start()
    {
        if (isNetworkActive && !isServer)
        {
            // A client copy enables its collider and starts the settling check here, matching what
            // Fire sets up.
            GetComponent<Collider>().enabled = true;
            Invoke("Adjust", 1f);
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        // Collisions are resolved only on the server or offline.
        if (isNetworkActive && !isServer)
        {
            return;
        }

        if (collision.transform.tag == "Player")
        {
            if (collision.transform.GetComponent<ItemsManager>().currentItem)
            {
                if (collision.transform.GetComponent<ItemsManager>().currentItem is ItemCampoDeFuerza)
                {
                    return;
                }
            }

            if (isNetworkActive)
            {
                collision.transform.GetComponent<NetworkPlayerController>().RpcStopCar();
            }
            else
            {
                collision.transform.GetComponent<ItemsManager>().StopCar();
            }

            DestroyEffect();
        }
        else
        {
            Item nItem = collision.gameObject.GetComponent<Item>();
            if (nItem)
            {
                //No explota si choca con una caja
                if(!(nItem is ItemCaja))
                {
                    print("Lo chocó un item");
                    DestroyEffect();
                }        
            }

        }
    }

    public override void Initialize(ItemsManager itemsManager)
    {
        base.Initialize(itemsManager);
        // Targets are reset before parenting to targets[1].
        itemsManager.supportOfItems.ResetTargets();
        transform.SetParent(itemsManager.supportOfItems.targets[1].transform);
        // Offset 0.4 behind the support point on local z.
        transform.localPosition = new Vector3(0, 0, -0.4f);
        rb = GetComponent<Rigidbody>();
    }

    public override void Fire()
    {
        // Once detached, the crate stays in the world as an obstacle while its owner can receive a
        // new item.
        transform.SetParent(null);

        GetComponent<Collider>().enabled = true;
        Invoke("Adjust", 1f);

        if (isNetworkActive)
        {
            netController.RpcHideItemsUI();
            netController.RpcPlayItemSound((int)itemsManager.availableItem, false);
        }
        else
        {
            if(!itemsManager.isIA)
            {
                UIManager.instance.HideItemsUI();
            }                
        }

        if (!isNetworkActive)
        {
            AudioManager.instance.PlayItemSound(itemsManager.audioSource, (int)itemsManager.availableItem, false);
        }

        itemsManager.availableItem = ItemType.NULL;
        itemsManager.currentItem = null;
    }

    public override void DestroyEffect()
    {
        // On the network, the explosion is spawned through the owner's manager before the crate is
        // removed.
        GameObject explosion = Instantiate(explosionPrefab, transform.position, new Quaternion()).gameObject;
        if (isNetworkActive)
        {
            itemsManager.SpawnObject(explosion);
        }
        Destroy(this.gameObject);
    }

    public void Adjust()
    {
        // For example, 0.5 m/s schedules another check in 1 s; at 0.01 or less, rotation is
        // unfrozen and the checks stop.
        if (rb.velocity.magnitude <= 0.01f)
        {
            rb.freezeRotation = false;
        }
        else
        {
            Invoke("Adjust", 1f);
        }
    }
}
