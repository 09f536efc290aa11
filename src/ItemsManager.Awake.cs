/*
 * Caches the car controllers in Awake; only non-AI cars look up a NetworkPlayerController, which
 * Update and FireFromUI use to route firing.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Networking;

public partial class ItemsManager : MonoBehaviour
{
    private void Awake()
    {
        carController = GetComponent<CarControllerBA>();
        raceCarController = GetComponent<RaceCarController>();

        if (!isIA)
        {
            networkPlayerController = GetComponent<NetworkPlayerController>();
        }
    }
}
