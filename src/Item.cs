/*
 * Base for fired items: Initialize copies the owning ItemsManager and its car, race and network
 * controllers into fields for subclasses, whose Fire and DestroyEffect overrides hold the
 * behaviour; here both do nothing.
 */
using UnityEngine;
using UnityEngine.Networking;

public class Item : NetworkBehaviour
{
    [HideInInspector]
    public ItemsManager itemsManager;
    [HideInInspector]
    public CarControllerBA carController;
    [HideInInspector]
    public RaceCarController raceCarController;
    [HideInInspector]
    public NetworkPlayerController netController;
    /// <summary>
    /// Left false here; each subclass shown sets it in its own Awake.
    /// </summary>
    [HideInInspector]
    public bool isNetworkActive;

    /// <summary>
    /// False lets the item pass through item boxes without hiding them.
    /// </summary>
    public bool collidesWithBoxes = true;

    public virtual void Initialize(ItemsManager itemsManager)
    {
        this.itemsManager = itemsManager;
        carController = itemsManager.carController;
        raceCarController = itemsManager.raceCarController;
        netController = itemsManager.networkPlayerController;
    }

    public virtual void Fire()
    {

    }

    public virtual void DestroyEffect()
    {

    }

}
