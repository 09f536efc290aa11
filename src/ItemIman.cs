/*
 * Handles a magnet that sits on the center support slot and, once fired, steals the item of
 * another car it touches. Fire starts the sound, hides the item UI and turns the collider on after
 * about a second; a later trigger contact calls StealItem on the other car's ItemsManager and
 * hands the result to the owner through BorrowItem. Contact handling runs only on the server or
 * offline, and removing the magnet clears the owner's currentItem and stops its sound.
 */
using UnityEngine;
using UnityEngine.Networking;

[RequireComponent(typeof(SphereCollider))]
public class ItemIman : Item {
    [SerializeField]
    private MyDestroyObject destroyObject;
    private bool used;
    SphereCollider collider;

    private void Awake()
    {
        isNetworkActive = LobbyManagerController.instance.isNetworkActive;
    }

    private void Start()
    {
        collider = GetComponent<SphereCollider>();

        // Client copies lose the collider, the Item component and MyDestroyObject, so only the
        // server detects contacts.
        if (isNetworkActive && !isServer)
        {
            Destroy(collider);
            Destroy(GetComponent<Item>());
            Destroy(GetComponent<MyDestroyObject>());
        }

        if (isNetworkActive && isServer)
        {
            netController.RpcResetTargets();
            netController.RpcFindObjectAndSetParent(GetComponent<NetworkIdentity>().netId, SupportPosition.CENTER);
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (isNetworkActive && !isServer)
        {
            return;
        }

        if (other.tag == "Player" && other.transform.parent.parent != raceCarController.transform)
        {
            ItemsManager itemsManagerReference = other.transform.parent.parent.GetComponent<ItemsManager>();

            // Nothing is stolen while the owner still holds an available item.
            if (!itemsManager.HasAvailableItem())
            {
                if (itemsManagerReference)
                {
                    ItemType type = itemsManagerReference.StealItem();

                    // With ItemType.NULL the magnet stays and keeps listening.
                    if (type != ItemType.NULL)
                    {
                        BorrowItem(type);
                        Destroy(gameObject);
                    }
                }
            }
        }
    }

    private void OnDestroy()
    {
        if (!isNetworkActive || (isNetworkActive && isServer))
        {
            itemsManager.currentItem = null;

            if (isNetworkActive)
            {
                netController.RpcStopItemSound();
            }
            else
            {
                AudioManager.instance.StopItemSound(itemsManager.audioSource);
            }

        }
    }

    private void BorrowItem(ItemType type)
    {
        // The stolen type becomes the owner's selection; a human owner sees it in the item UI.
        itemsManager.selectedItem = type;

        itemsManager.currentItem = null;

        if (!itemsManager.isIA)
        {
            if (isNetworkActive)
            {
                netController.RpcStaticShowItemsUI(type);
            }
            else
            {
                UIManager.instance.ShowItemsUI(type, itemsManager, false);
            }
        }
        else
        {
            // AI has no item UI, so it activates the stolen item after 1 s. The owner's
            // ItemsManager runs the timer, because the magnet is destroyed at once.
            itemsManager.Invoke("ItemSelectionTime", 1);
        }
    }

    private void ItemSelectionTime()
    {
        itemsManager.ActivateItem();
    }

    public override void Initialize(ItemsManager itemsManager)
    {
        base.Initialize(itemsManager);
        itemsManager.supportOfItems.ResetTargets();
        // Index 1 is the same slot as SupportPosition.CENTER used in Start.
        transform.SetParent(itemsManager.supportOfItems.targets[1].transform);
        transform.localPosition = Vector3.zero;
        transform.localRotation = new Quaternion();
    }

    public override void Fire()
    {
        // Only the first call acts; used blocks repeats.
        if (!used)
        {
            if (isNetworkActive)
            {   
                netController.RpcHideItemsUI();
                netController.RpcPlayItemSound((int)itemsManager.availableItem, true);
                // The collider comes on 1.1 s later when networked and 1 s later offline.
                Invoke("EnableCollider", 1.1f);
            }
            else if(!itemsManager.isIA)
            {
                UIManager.instance.HideItemsUI();
            }

            if (!isNetworkActive)
            {
                Invoke("EnableCollider", 1f);
                AudioManager.instance.PlayItemSound(itemsManager.audioSource, (int)itemsManager.availableItem, true);
            }

            itemsManager.availableItem = ItemType.NULL;
            used = true;
           
        }

    }

    private void EnableCollider()
    {
        collider.enabled = true;
    }
}
