/*
 * Force field that sits on the owner's item support. Its first Fire gives the car a speed boost
 * for timeToDestroy seconds and plays a looping item sound, while the instance stays as
 * currentItem so other items treat the car as shielded. On the server or offline, its trigger
 * stops rival cars it touches and destroys loose items. When it is destroyed, it clears the
 * owner's currentItem and stops the sound. Client copies lose their collider and MyDestroyObject,
 * so only the server acts.
 */
using UnityEngine;
using UnityEngine.Networking;

public class ItemCampoDeFuerza : Item
{
    [SerializeField]
    private MyDestroyObject destroyObject;

    /// <summary>
    /// Replaced by destroyObject.time when a MyDestroyObject is assigned in the inspector or found on
    /// the item.
    /// </summary>
    private float timeToDestroy = 5;
    /// <summary>
    /// Set on the first Fire; later Fire calls reach this same instance through currentItem and do
    /// nothing.
    /// </summary>
    private bool used;



	private void Awake()
	{
        isNetworkActive = LobbyManagerController.instance.isNetworkActive;
	}

	void Start()
    {
        if (isNetworkActive && !isServer)
        {
            Destroy(GetComponent<Collider>());
            Destroy(GetComponent<MyDestroyObject>());
            return;
        }

        if (isNetworkActive && isServer)
        {
            // Clients are told by netId to parent their copy at the BASE support, as Initialize
            // did on the server.
            netController.RpcFindObjectAndSetParent(GetComponent<NetworkIdentity>().netId, SupportPosition.BASE);
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (isNetworkActive && !isServer)
        {
            return;
        }

        // The owner's own car is excluded by comparing its CarControllerBA.
        if (other.tag == "Player" && (other.transform.parent.parent.GetComponent<CarControllerBA>() != carController))
        {
            if (isNetworkActive)
            {
                other.transform.parent.parent.GetComponent<NetworkPlayerController>().RpcStopCar();
            }
            else
            {
                other.transform.parent.parent.GetComponent<ItemsManager>().StopCar();
            }
        }
        else
        {
            Item nItem = other.GetComponent<Item>();
            // Only unparented items count, so items still carried on a car are left alone.
            if (nItem && nItem.transform.parent == null)
            {
                nItem.DestroyEffect();
            }
        }
    }

    private void OnDestroy()
    {
        if (isNetworkActive)
		{
            if (isServer)
            {
                // Clearing currentItem lets the owner fire a new item again.
                itemsManager.currentItem = null;
                netController.RpcStopItemSound();
            }
        }
		else
		{
            itemsManager.currentItem = null;
            AudioManager.instance.StopItemSound(itemsManager.audioSource);
        }
    }

    public override void Initialize(ItemsManager itemsManager)
    {
        base.Initialize(itemsManager);
        transform.SetParent(itemsManager.supportOfItems.transform);
        transform.localPosition = Vector3.zero;

        // If the field is empty, the destroyer is found by GetComponent. Without one,
        // timeToDestroy stays 5.
        if (!destroyObject)
        {
            destroyObject = GetComponent<MyDestroyObject>();
        }
        if (destroyObject)
        {
            timeToDestroy = destroyObject.time;
        }
    }

    public override void Fire()
    {
        if (!used)
        {
            if (isNetworkActive)
            {
                netController.RpcIncreaseVelocityByTime(timeToDestroy, 0);
                netController.RpcHideItemsUI();
                netController.RpcPlayItemSound((int)itemsManager.availableItem, true);
            }
            else if (!itemsManager.isIA)
            {
                carController.IncreaseVelocityByTime(timeToDestroy);
                UIManager.instance.HideItemsUI();
            }
            else
            {
                carController.IncreaseVelocityByTime(timeToDestroy);
            }

            if (!isNetworkActive)
            {
                AudioManager.instance.PlayItemSound(itemsManager.audioSource, (int)itemsManager.availableItem, true);
            }
            // availableItem is cleared but currentItem is kept, which is what the Bomb, ItemBomba
            // and ItemCaja checks look for.
            itemsManager.availableItem = ItemType.NULL;
            used = true;
        }
    }
}
