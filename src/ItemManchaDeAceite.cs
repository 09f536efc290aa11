/*
 * Places an oil slick on the ground behind the car and makes any car that touches it call
 * ResaveCar, unless that car holds ItemCampoDeFuerza. Initialize places it and starts the emit
 * effect; Fire plays the drop sound and, for a single slick, clears the owner's item and UI, while
 * a slick from ItemManchaMultiple leaves that to the group. Only the server or offline game keeps
 * the collider and reacts to contacts.
 */
using UnityEngine;
using UnityEngine.Networking;

public class ItemManchaDeAceite : Item {
    [HideInInspector]
    public ItemManchaMultiple itemManchaMultiple;
    private CapsuleCollider capsuleCollider;
    RaycastHit hitResult;
    LayerMask terrainLayer;

    private void Awake()
    {
        isNetworkActive = LobbyManagerController.instance.isNetworkActive;
    }

    private void Start()
    {
        capsuleCollider = GetComponent<CapsuleCollider>();

        // Client copies drop the capsule so contacts are handled only by the server.
        if (isNetworkActive && !isServer)
        {
            Destroy(capsuleCollider);
        }

    }

    private void OnTriggerEnter(Collider other)
    {
        if (isNetworkActive && !isServer)
        {
            return;
        }

        if (other.tag == "Player")
        {
            // Player colliders are two levels under the car root that holds ItemsManager; the
            // owner's own car is not excluded.
            ItemsManager itemManager = other.transform.parent.parent.GetComponent<ItemsManager>();
            if (itemManager && !(itemManager.currentItem is ItemCampoDeFuerza) )
            {
                if (isNetworkActive)
                {
                    itemManager.networkPlayerController.RpcResaveCar();
                    itemManager.networkPlayerController.RpcPlayItemSound(9, false);
                }
                else 
                {
                    itemManager.ResaveCar();
                    AudioManager.instance.PlayItemSound(itemManager.audioSource, 9, false);
                }


                DestroyEffect();
            }
        }
    }

    public override void Initialize(ItemsManager itemsManager)
    {
        base.Initialize(itemsManager);

        itemsManager.supportOfItems.ResetTargets();
        Transform center = itemsManager.supportOfItems.targets[1].transform;
        // Starts 0.8 local units behind the center slot, then moves straight down onto the first
        // Road or outSideRoad hit and tilts to the surface normal; with no hit it stays at that
        // point.
        Vector3 pos = new Vector3(0, 0, -0.8f);
        Vector3 worldPos = center.TransformPoint(pos);
        transform.position = worldPos;
        transform.rotation = center.rotation;
        terrainLayer = (1 << LayerMask.NameToLayer("Road") | 1 << LayerMask.NameToLayer("outSideRoad"));
        

        if (Physics.Raycast(worldPos, -Vector3.up, out hitResult, Mathf.Infinity, terrainLayer))
        {
            transform.position = hitResult.point;
            transform.rotation = Quaternion.FromToRotation(Vector3.up, hitResult.normal);
        }

        // Networked, every client plays the emit effect; offline, only a human owner does.
        if (isNetworkActive)
        {
            netController.RpcEmitAceite();
        }
        else if (!itemsManager.isIA)
        {
            itemsManager.EmitAceite();
        }
    }

    public override void Fire()
    {
        transform.SetParent(null);

        if (isNetworkActive)
        {
            netController.RpcPlayItemSound(8, false);
        }
        else
        {
            AudioManager.instance.PlayItemSound(itemsManager.audioSource, 8, false);
        }

        // Slicks from a group stop here; the group clears the item itself.
        if (itemManchaMultiple)
        {
            return;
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
        itemsManager.currentItem = null;

    }

    public override void DestroyEffect()
    {
        // The slick is removed one second after a hit, not at once, but it takes no other car
        // meanwhile.
        capsuleCollider.enabled = false;
        Destroy(gameObject, 1);
    }
}
