/*
 * Gives three oil slicks from one item, making, spawning and firing a new ItemManchaDeAceite on
 * each Fire call. fireCount tracks what is left: after the first call it is 2 and the item UI
 * shows 2, and at 0 the UI is hidden, the owner's available item cleared and the group removed.
 */
using UnityEngine;
using UnityEngine.Networking;

public class ItemManchaMultiple : Item
{

    [HideInInspector]
    public ItemManchaDeAceite mancha;
    int fireCount = 3;

    private void Awake()
    {
        isNetworkActive = LobbyManagerController.instance.isNetworkActive;
    }

    public override void Initialize(ItemsManager itemsManager)
    {
        base.Initialize(itemsManager);
    }

    public override void Fire()
    {
        mancha = Instantiate(GameStore.instance.items_prefab[(int)ItemType.MANCHA_DE_ACEITE]).GetComponent<ItemManchaDeAceite>();
        // Linking before Fire makes the slick skip the owner's item and UI bookkeeping.
        mancha.itemManchaMultiple = this;
        mancha.Initialize(itemsManager);

        // Only the server spawns it, so clients receive their copy from the server.
        if (isNetworkActive && isServer)
        {
            itemsManager.SpawnObject(mancha.gameObject);
        }

        mancha.Fire();
        fireCount--;

        if (fireCount == 0)
        {
            if (isNetworkActive)
            {
                netController.RpcHideItemsUI();
            }
            else if (!itemsManager.isIA)
            {
                UIManager.instance.HideItemsUI();
            }

            itemsManager.availableItem = ItemType.NULL;
            Destroy(gameObject);
        }
        else
        {
            if (isNetworkActive)
            {
                netController.RpcUpdateItemsAmmountUI(itemsManager.availableItem, fireCount);
            }
            else if (!itemsManager.isIA)
            {
                UIManager.instance.UpdateItemsAmmountUI(itemsManager.availableItem, fireCount);
            }

        }
    }
}
