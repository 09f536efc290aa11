using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Networking;

/// <summary>
/// Values double as itemManager indexes, so the array order must match. NULL (-1) means nothing is
/// held.
/// </summary>
public enum ItemType { NULL = -1, BOMB, CAJA, CAMPO, IMPULSE }
/// <summary>
/// Chooses which support AssignTarget replaces.
/// </summary>
public enum SupportPosition { BOMB, BASE }

public class ItemsManager : MonoBehaviour
{
    [HideInInspector]
    public CarControllerBA carController;
    [HideInInspector]
    public RaceCarController raceCarController;
    [HideInInspector]
    public NetworkPlayerController networkPlayerController;

    public Item currentItem;    //Guarda el último item que el auto utilizó
    public ItemType availableItem = ItemType.NULL;  //Tipo de ítem adquirido
    public ItemManager[] itemManager;   //Lista de ítems disponibles 

    public SupportOfItems supportOfItems;   //Soporte de items que lleva consigo el auto y la base del auto
    public Transform bombTarget;      //Soporte de la bomba que va dejar en el próximo auto
    public AudioSource audioSource;
    public bool isIA;

    private void Awake()
    {
        carController = GetComponent<CarControllerBA>();
        raceCarController = GetComponent<RaceCarController>();

        if (!isIA)
        {
            networkPlayerController = GetComponent<NetworkPlayerController>();
        }
    }

    void Update()
    {
        // AI cars pick a type when empty. Otherwise they have a 50% chance per frame to fire it;
        // Fire clears the slot.
        if (isIA)
        {
            if (availableItem == ItemType.NULL)
            {
                // The int max is exclusive: 4 entries give 0..3.
                int randomIndex = Random.Range(0, itemManager.Length);
                ItemType itemType = (ItemType)randomIndex;
                availableItem = itemType;
            }
            else
            {
                if (Random.Range(0, 2) == 0)
                {
                    currentItem = GetItemAttached((int)availableItem);
                }
            }
        }
    }

    /// <summary>
    /// Función para que el personaje obtenga un item
    /// </summary>
    public void GetItem(bool network)
    {
        int randomIndex = Random.Range(0, itemManager.Length);
        ItemType itemType = (ItemType)randomIndex;
        availableItem = itemType;

        // The leader cannot get a bomb and other cars cannot get a force field. Such a roll leaves
        // the slot empty. IMPULSE is never filtered.
        if (itemType != ItemType.IMPULSE)
        {
            bool isFirst = RaceManager.Instance.IsCarFirst(this.gameObject);

            if (isFirst && itemType == ItemType.BOMB)
            {
                availableItem = ItemType.NULL;
                return;
            }
            else if(!isFirst && itemType == ItemType.CAMPO)
            {
                availableItem = ItemType.NULL;
                return;
            }
        }   

        int index = (int)availableItem;
        // rand is 1..quantity, e.g. quantity 3 gives 1, 2 or 3. It picks sprite rand-1 and
        // narrator clip rand-1.
        int rand = Random.Range(1, itemManager[index].quantity + 1);
        if (network)
        {
            networkPlayerController.CallRpcSetImageItem_UI(rand);
        }
        else
        {
            SetImageItem_UI_ForSingleOrIA(rand);
        }

        if (!network)
        {
            AudioManager.instance.PlayNarratorAudio(rand - 1);
        }
    }

    public void SetImageItem_UI_ForSingleOrIA(int item)
    {
        int index = (int)availableItem;

        // When no sprite exists for rand, the item is discarded.
        if (itemManager[index].sprites.Count > item-1)
        {
            if (!isIA)
            {
                UIManager.instance.ActiveItemSelection(itemManager[index].sprites[item - 1]);
            }
        }
        else
        {
            availableItem = ItemType.NULL;
        }
    }

    /// <summary>
    /// Función para lanzar el item 
    /// </summary>
    public void FireItem()
    {
        // Firing with an empty slot does nothing.
        if(!availableItem.Equals(ItemType.NULL))
        {
            currentItem = GetItemAttached((int)availableItem);
        }
    }

    public Item GetItemAttached(int val)
    {
        ItemManager manager = itemManager[val];

        // The prefab variant is rolled again here, independently of the one shown in the UI.
        int rand = Random.Range(1, manager.quantity + 1);

        if (isIA)
        {
            // AI rolls one higher: quantity 2 gives 2 or 3, using prefabs[1] or prefabs[2]. For
            // AI, prefabs needs quantity+1 entries.
            rand++;
        }

        Transform itemSpawn = manager.prefabs[rand -1].GetComponent<Item>().collidesWithBoxes ? 
            supportOfItems.targets[0] : supportOfItems.targets[1];

        var aux_obl = Instantiate(manager.prefabs[rand-1], itemSpawn);
        Item itemInstantiate = ((GameObject)aux_obl).GetComponent<Item>();
        itemInstantiate.Initialize(this);

        if (isIA)
        {
            // AI items take the RaceCarController of player_list[0].
            itemInstantiate.raceCarController = RaceManager.Instance.player_list[0].GetComponent<RaceCarController>();

            if(itemInstantiate is ItemCaja)
            {
                // AI boxes sit higher and further forward.
                itemInstantiate.transform.localPosition = new Vector3(0, 0.9f, 0.6f);
            }
        }         
        return itemInstantiate;
    }   

    /// <summary>
    /// Función para detener este auto si fue afectado por otro mediante un ítem
    /// </summary>
    public void StopCar()
    {
        if (carController)
        {          
            // TrailMovement cars stop by turning toggle off. Others stop for 2 through
            // RaceCarController when it has movement, otherwise through CarControllerBA.
            if (gameObject.GetComponent<TrailMovement>())
            {
                gameObject.GetComponent<TrailMovement>().toggle = false;
            }
            else
            {
                if (raceCarController.movement == null)
                {
                    if (carController != null)
                    {
                        carController.TimeToStop(2);
                    }
                }
                else
                {
                    raceCarController.TimeToStop(2);
                }
            }
        }
    }

    /// <summary>
    /// Función para actualizar la posición de una bomba colocada por otro auto
    /// </summary>
    /// <param name="car"></param>
    public void AssignTarget(SupportPosition position, Transform car)
    {
        // Called from RPCs so clients attach spawned objects to the right support.
        switch (position)
        {
            case SupportPosition.BOMB:
                bombTarget = car;
                break;
            case SupportPosition.BASE:
                supportOfItems.targets[1] = car;
                break;
            default:
                break;
        }       
    }  
    
    public void SpawnObject(GameObject item)
    {
        // AI cars skip this lookup in Awake, so it is fetched here.
        if (!networkPlayerController)
        {
            networkPlayerController = GetComponent<NetworkPlayerController>();
        }
        networkPlayerController.CallCmdSpawnObject(item);
    }

    public List<GameObject> PrefabList()
    {
        // Lists every prefab in array order, duplicates included.
        List<GameObject> temp = new List<GameObject>();
        foreach(var item in itemManager)
        {
            foreach (var pref in item.prefabs)
            {
                temp.Add(pref);
            }
            
        }

        return temp;
    }
}
