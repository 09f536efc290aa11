/*
 * A single speed boost: firing it applies the boost, either through network RPCs or directly on
 * the local car, plays item sound 6 and then destroys the item.
 */
using UnityEngine;
using UnityEngine.Networking;

public class ItemVelocimetro : Item {

    [SerializeField]
    float duration = 6;
    [SerializeField]
    int impulse = 2;
    [HideInInspector]
    public ItemVelocimetroMultiple itemVelocimetroMultiple;
    void Awake () {
        isNetworkActive = LobbyManagerController.instance.isNetworkActive;
    }
    public override void Fire () {
        if (isNetworkActive) {
            // Only the network path passes impulse; the local call uses duration alone.
            netController.RpcIncreaseVelocityByTime(duration, impulse);
            netController.RpcPlayItemSound(6, false);
        } else {
            carController.IncreaseVelocityByTime(duration);
            AudioManager.instance.PlayItemSound(itemsManager.audioSource, 6, false);
        }
        // Children of an ItemVelocimetroMultiple skip this block, so the parent stays in charge of
        // the UI and the manager's item slot.
        if (!itemVelocimetroMultiple) {
            if (isNetworkActive) {
                netController.RpcHideItemsUI();
            } else if (!itemsManager.isIA) {
                UIManager.instance.HideItemsUI();
            }
            itemsManager.availableItem = ItemType.NULL;
            itemsManager.currentItem = null;
        }
        Destroy(this.gameObject);
    }

}
