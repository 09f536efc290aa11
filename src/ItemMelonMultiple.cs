/*
 * Holds three melons as one item and fires them one at a time. Initialize resets the support
 * targets and creates three melon prefabs under the car in slots 0 to 2, each linked back to this
 * group. The first Fire call only arms the group: it spawns the melons on the network and clears
 * the available item. Each later call fires the last melon in itemsList and removes it, and the
 * group destroys itself three seconds after the list empties.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemMelonMultiple : Item
{
    [HideInInspector]
    public List<ItemMelon> itemsList = new List<ItemMelon>(3);

    bool ready;

    #region INITIALIZATION

    void Awake()
    {
        isNetworkActive = LobbyManagerController.instance.isNetworkActive;
    }

    void OnDestroy()
    {
        // Only melons still in the list are destroyed; fired melons were already removed from it
        // and outlive the group.
        foreach (ItemMelon item in itemsList)
        {
            if (item != null) Destroy(item.gameObject);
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

        // Each melon's flags are set before its Initialize call, because ItemMelon.Initialize
        // reads hasItemMultiple and supportPosition.
        for (int i = 0; i < 3; i++)
        {
            GameObject melon = Instantiate(GameStore.instance.items_prefab[(int)ItemType.MELON],itemsManager.transform);
            itemsList.Add(melon.GetComponent<ItemMelon>());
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
            // Fires the most recently added melon, so with all three present the slot 2 melon goes
            // first, then 1, then 0.
            itemsList[itemsList.Count - 1].Fire();
            if (isNetworkActive)
            {
                itemsList[itemsList.Count - 1].RpcFire();
            }
            // Removing the melon stops it from being fired twice or being destroyed along with the
            // group.
            itemsList.RemoveAt(itemsList.Count - 1);

            if (itemsList.Count == 0)
            {
                itemsManager.currentItem = null;
                Destroy(gameObject, 3f);
            }
        }
        else
        {
            ready = true;

            AudioManager.instance.PlayItemSound(itemsManager.audioSource, 10, false);

            if (isNetworkActive)
            {
                // The melons are spawned only while all three are still in the list.
                if (itemsList.Count == 3)
                {
                    foreach (ItemMelon melon in itemsList)
                    {
                        itemsManager.SpawnObject(melon.gameObject);
                    }
                    netController.RpcPlayItemSound(10, false);
                }
                netController.RpcHideItemsUI();
            }
            else if(!itemsManager.isIA)
            {
                UIManager.instance.HideItemsUI();
            }
            
            itemsManager.availableItem = ItemType.NULL;
        }
    }

    #endregion
}
