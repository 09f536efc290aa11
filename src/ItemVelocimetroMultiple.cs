/*
 * A three-charge speed boost. Initialize creates three single boost items that share the same
 * manager. Each Fire spends the first child and shows the remaining count. When none are left, it
 * hides the items UI, clears the manager's item and destroys itself. OnDestroy removes any
 * children that were not used.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemVelocimetroMultiple : Item {
    [HideInInspector]
    public List<ItemVelocimetro> velocimetros = new List<ItemVelocimetro>(3);
    void Awake () {
        isNetworkActive = LobbyManagerController.instance.isNetworkActive;
    }
    void OnDestroy (){
        foreach (ItemVelocimetro velocimetro in velocimetros)
        {
            if(velocimetro != null){
                Destroy(velocimetro.gameObject);
            }
        }
    }
    public override void Initialize (ItemsManager itemsManager) {
        base.Initialize (itemsManager);
        for (int i = 0; i < 3; i++) {
            // Each child is a single boost. It gets the same manager and a back-reference so it
            // skips the shared cleanup.
            velocimetros.Add (Instantiate (GameStore.instance.items_prefab[(int)ItemType.VELOCIMETRO]).GetComponent<ItemVelocimetro> ());
            velocimetros[i].Initialize (itemsManager);
            velocimetros[i].itemVelocimetroMultiple = this;
        }
    }
    public override void Fire () {
        if (isNetworkActive) {
            // The count is 3 only before the first Fire, so all three children are spawned on the
            // network once, together.
            if (velocimetros.Count == 3) {
                foreach (ItemVelocimetro velocimetro in velocimetros) {
                    itemsManager.SpawnObject (velocimetro.gameObject);
                }
            }
        }
        velocimetros[0].Fire ();
        // Removing the fired child moves the next charge to index 0.
        velocimetros.RemoveAt (0);
        if (velocimetros.Count == 0) {
            if (isNetworkActive) {
                netController.RpcHideItemsUI ();
            } else if (!itemsManager.isIA) {
                UIManager.instance.HideItemsUI ();
            }
            itemsManager.availableItem = ItemType.NULL;
            Destroy (this.gameObject);
        } else {
            if (isNetworkActive) {
                // For example, after the first Fire the count shown is 2, and after the second it
                // is 1.
                netController.RpcUpdateItemsAmmountUI (itemsManager.availableItem, velocimetros.Count);
            } else if (!itemsManager.isIA) {
                UIManager.instance.UpdateItemsAmmountUI (itemsManager.availableItem, velocimetros.Count);
            }
        }

    }
}
