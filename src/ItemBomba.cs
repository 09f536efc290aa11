/*
 * Fired item that plants a timed Bomb on each rival car, then clears its owner's item state and
 * destroys itself at once. A rival is skipped if it has no ItemsManager, holds a force field, or
 * already carries something at its bombTarget.
 */
using UnityEngine;
using UnityEngine.Networking;

public class ItemBomba : Item
{
    [SerializeField]
    private GameObject bombPref;

    private void Awake()
    {
        isNetworkActive = LobbyManagerController.instance.isNetworkActive;
    }

    public override void Fire()
    {       
        //Recorre todos los autos de la carrera
        foreach (GameObject r_car in RaceManager.Instance.race_car_list)
        {
            //Comprueba que el auto no sea el mismo que ha lanzado el objeto
            if ( r_car.GetInstanceID() != itemsManager.gameObject.GetInstanceID() )           
            {
                if (bombPref != null)
                {
                    ItemsManager targetItemsManager = r_car.GetComponent<ItemsManager>();
                    if (targetItemsManager)
                    {
                        if (!(targetItemsManager.currentItem is ItemCampoDeFuerza))
                        {
                            Transform targetPos = targetItemsManager.bombTarget;
                            // An occupied bombTarget means a bomb is already there, so bombs never
                            // stack on one car.
                            if (targetPos.childCount == 0)
                            {
                                Bomb bomb = Instantiate(bombPref, targetPos).GetComponent<Bomb>();
                                bomb.transform.localPosition = Vector3.zero;

                                if (isNetworkActive)
                                {
                                    // The server spawns the bomb on clients, then tells the target
                                    // car by netId to parent it at its BOMB support.
                                    itemsManager.SpawnObject(bomb.gameObject);                                    
                                    targetItemsManager.networkPlayerController.RpcFindObjectAndSetParent(bomb.GetComponent<NetworkIdentity>().netId, SupportPosition.BOMB);
                                }
                                // The bomb belongs to the target's manager, so its explosion stops
                                // the target rather than the thrower.
                                bomb.itemsManager = targetItemsManager;
                            }
                        }                        
                    }
                }
            }           
        }

        if (isNetworkActive)
        {
            netController.RpcHideItemsUI();
            netController.RpcPlayItemSound((int)itemsManager.availableItem, false);
        }
        else
        {
            if (!itemsManager.isIA)
            {
                UIManager.instance.HideItemsUI();
            }
        }

        // Offline the sound plays here; networked play sends it as an RPC above.
        if (!isNetworkActive)
        {
            AudioManager.instance.PlayItemSound(itemsManager.audioSource, (int)itemsManager.availableItem, false);
        }
        // Clearing both fields means the next Fire call creates nothing until a new item is
        // activated.
        itemsManager.availableItem = ItemType.NULL;
        itemsManager.currentItem = null;
        Destroy(this.gameObject);

    }
}
