/*
 * Counts down on the server or offline, then spawns an explosion, stops the car named by
 * itemsManager unless that car holds a force field, and destroys itself. A networked client copy
 * never runs the countdown and only makes its own explosion when it is destroyed.
 */
using UnityEngine;
using UnityEngine.Networking;

public class Bomb : NetworkBehaviour
{
    [System.NonSerialized]
    public ItemsManager itemsManager;

    [SerializeField]
    private float timeToExplode = 4;
    [SerializeField]
    private GameObject explosionPrefab;
    private bool isNetworkActive;

    private void Awake()
    {
        // Read in Awake so that Start and OnDestroy both see the mode.
        isNetworkActive = LobbyManagerController.instance.isNetworkActive;
    }
    void Start()
    {
        if (isNetworkActive && !isServer)
        {
            return;
        }

        Invoke("Explode", timeToExplode);
    }

    private void OnDestroy()
    {
        if (isNetworkActive && !isServer)
        {
            Instantiate(explosionPrefab, transform.position, new Quaternion());
        }
    }

    private void Explode()
    {
        Instantiate(explosionPrefab, transform.position, new Quaternion());
        if (!(itemsManager.currentItem is ItemCampoDeFuerza))
        {
            if (isNetworkActive)
            {
                itemsManager.networkPlayerController.RpcStopCar();
            }
            else
            {
                itemsManager.StopCar();
            }
        }

        Destroy(this.gameObject);
    }
}
