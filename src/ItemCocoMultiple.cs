/*
 * Groups three coconuts on the car's support slots and releases them one per Fire call. Initialize
 * creates and links them; the first Fire only announces the item, spawns the coconuts over the
 * network and clears the owner's available item. Later calls fire the last listed coconut and drop
 * it, and once the list is empty the group clears currentItem and removes itself after 3 seconds.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class ItemCocoMultiple : Item {
    [HideInInspector]
    public List<ItemCoco> itemsList = new List<ItemCoco>(3);
    private bool ready;

    private void Awake()
    {
        isNetworkActive = LobbyManagerController.instance.isNetworkActive;
    }

    /// <summary>
    /// Fired coconuts are already out of the list, so only unfired ones go with the group.
    /// </summary>
    private void OnDestroy()
    {
        foreach (ItemCoco item in itemsList)
        {
            if(item != null)
            {
                Destroy(item.gameObject);
            }
        }
    }

    public override void Initialize(ItemsManager itemsManager)
    {
        base.Initialize(itemsManager);
        itemsManager.supportOfItems.ResetTargets();

        if (isNetworkActive)
        {
            netController.RpcResetTargets();
        }

        // Slots 0, 1 and 2 match supportPosition values, and hasItemMultiple is set before
        // Initialize so each coconut skips its own reset.
        for (int i = 0; i < 3; i++)
        {
            itemsList.Add(Instantiate(GameStore.instance.items_prefab[(int)ItemType.COCO]).GetComponent<ItemCoco>());
            itemsList[i].supportPosition = (SupportPosition)i;
            itemsList[i].itemMultiple = this;
            itemsList[i].hasItemMultiple = true;
            itemsList[i].Initialize(itemsManager);
        }
    }

    public override void Fire()
    {
        if (ready)
        {
            if (itemsList.Count > 0)
            {
                // Each coconut gets one Fire call from here, then leaves the list.
                itemsList[itemsList.Count - 1].Fire();

                if (isNetworkActive)
                {
                    itemsList[itemsList.Count - 1].RpcFire();
                }

                itemsList.RemoveAt(itemsList.Count - 1);
            }
            if(itemsList.Count == 0)
            {
                itemsManager.currentItem = null;
                Destroy(gameObject, 3);
            }
        }
        else
        {
            ready = true;
            AudioManager.instance.PlayItemSound(itemsManager.audioSource, 10, false);

            // Spawning happens only while all three are still listed.
            if (isNetworkActive && itemsList.Count == 3)
            {
                foreach (ItemCoco item in itemsList)
                {
                    itemsManager.SpawnObject(item.gameObject);
                }

                netController.RpcPlayItemSound(10, false);
            }

            if (isNetworkActive)
            {
                netController.RpcHideItemsUI();
            }
            else if (!itemsManager.isIA)
            {
                UIManager.instance.HideItemsUI();
            }

            itemsManager.availableItem = ItemType.NULL;
        }
    }
}
