using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The networked race's lobby. The host is the server and the local player in one process: it
/// spawns the lobby players' cars, starts the race, takes everyone back to the lobby, advertises
/// the server on the LAN and lists the servers it hears.
/// </summary>
public class LobbyManagerController : MonoBehaviour
{
    public static LobbyManagerController instance;

    public bool isNetworkActive;
    public bool is_public_server;
    public NetworkPlayerController local_player;
    public List<GameObject> players_loaded = new List<GameObject>();
    public List<GameObject> players_finish_race = new List<GameObject>();
    public int players_ammount;

    public delegate void StartRaceDelegate();
    public StartRaceDelegate startRaceDelegate;

    [Header("Lobby")]
    public GameObject network_car_prefab;       //Carro con NetworkIdentity, NetworkPlayerController y NetworkSyncTransform
    public List<ProfileElement> lobby_players = new List<ProfileElement>();   //El del host es el perfil actual
    public string server_name = "Servidor";
    public int server_port = 7777;
    public GameObject menu_ui;
    public GameObject lobby_ui;
    public float loading_ui_delay = 1.0f;

    [Header("LAN discovery")]
    public NetworkDiscovery server_discovery;
    public LobbyDiscovery servers_listener;
    public GameObject server_row_prefab;        //Con ServersFoundedBehaviour
    public Transform servers_container;

    private bool is_server;
    private List<string> servers_listed = new List<string>();

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
    }

    public bool IsSinglePlayerOrServer()
    {
        return !isNetworkActive || is_server;
    }

    /// <summary>
    /// The host button: starts the server and the race with every lobby player.
    /// </summary>
    public void HostRace()
    {
        isNetworkActive = true;
        is_server = true;
        UIManager.instance.SelectedMode = RaceMode.MultiPlayer;
        StartBroadcast(false);
        CancelInvoke("DissableNetworkLoadingUI");
        if (!NetworkServer.active)
        {
            NetworkServer.Listen(server_port);
            ClientScene.ConnectLocalServer();
        }

        if (!lobby_players.Contains(ProfileManager.instance.GetCurrentProfile()))
        {
            lobby_players.Insert(0, ProfileManager.instance.GetCurrentProfile());
        }
        players_ammount = lobby_players.Count;
        players_loaded.Clear();
        players_finish_race.Clear();

        lobby_ui.SetActive(false);
        UIManager.instance.ResetRaceUIElements();
        UIManager.instance.loading_image.fillAmount = 0;
        UIManager.instance.loading_text.text = "Cargando carrera";
        UIManager.instance.loading_ui.SetActive(true);
        StartCoroutine(LoadNetworkRace());
    }

    IEnumerator LoadNetworkRace()
    {
        // The race scene's objects start first.
        yield return null;

        RaceManager race = RaceManager.Instance;
        race.cars_start_pos = race.generateStartPositions();
        Transform[] start_pos = race.cars_start_pos.GetComponentsInChildren<Transform>();  //[0] es el contenedor
        for (int i = 0; i < players_ammount; i++)
        {
            SpawnPlayer(lobby_players[i], start_pos[i + 1], lobby_players[i] == ProfileManager.instance.GetCurrentProfile());
            for (int j = 0; j < players_loaded.Count; j++)
            {
                players_loaded[j].GetComponent<NetworkPlayerController>().loading_screen_text = "Cargando jugadores " + players_loaded.Count + "/" + players_ammount;
                players_loaded[j].GetComponent<NetworkPlayerController>().loading_screen_fill = (float)players_loaded.Count / players_ammount;
            }
        }
        race.PrepareNetworkRace();

        // The players start (the local one subscribes startRaceDelegate) and their hooks show the loading.
        do
        {
            yield return null;
        } while (players_loaded.Count < players_ammount);

        for (int i = 0; i < players_loaded.Count; i++)
        {
            players_loaded[i].GetComponent<NetworkPlayerController>().RpcHideLoadingScreen();
        }
    }

    void SpawnPlayer(ProfileElement profile, Transform start_pos, bool is_local)
    {
        GameObject player = Instantiate(network_car_prefab, start_pos.position, start_pos.rotation);
        NetworkPlayerController network_player = player.GetComponent<NetworkPlayerController>();
        // "skinList_skinPos_wheels_engine_character", as ApplyCarCustomization splits it.
        network_player.car_configuration = profile.car_skin + "_" + profile.car_wheels + "_" + profile.car_engine + "_" + profile.selected_character;
        network_player.nick = profile.player_name;
        if (is_local)
        {
            local_player = network_player;
            // The host's own connection: its car is the local player, with authority.
            NetworkServer.AddPlayerForConnection(NetworkServer.localConnections[0], player, 0);
        }
        else
        {
            NetworkServer.Spawn(player);
        }
        RaceManager.Instance.race_car_list.Add(player);
        players_loaded.Add(player);
    }

    /// <summary>
    /// The race's player objects go and the lobby shows; the loading panel hides shortly after.
    /// </summary>
    public void ServerReturnToLobby()
    {
        DestroyRacePlayers();
        UIManager.instance.multiplayer_race_ui.SetActive(false);
        UIManager.instance.ResetRaceUIElements();
        lobby_ui.SetActive(true);
        InvokeDissableNetworkLoadingUI();
    }

    /// <summary>
    /// true advertises this server's name and port on the LAN; false stops advertising.
    /// </summary>
    public void StartBroadcast(bool start)
    {
        if (server_discovery.running)
        {
            server_discovery.StopBroadcast();
        }
        if (start)
        {
            server_discovery.broadcastData = server_name + ":" + server_port;
            server_discovery.StartAsServer();
        }
    }

    /// <summary>
    /// The join panel: listens for servers on the LAN and lists each new one.
    /// </summary>
    public void ListenServers()
    {
        if (!servers_listener.running)
        {
            servers_listener.StartAsClient();
        }
    }

    public void OnServerFound(string fromAddress, string data)
    {
        int port_separator = data.LastIndexOf(':');
        if (port_separator < 0)
        {
            return;
        }
        string[] server_data = new string[] { fromAddress, data.Substring(0, port_separator), data.Substring(port_separator + 1) };
        if (servers_listed.Contains(fromAddress + ":" + server_data[2]))
        {
            return;
        }
        servers_listed.Add(fromAddress + ":" + server_data[2]);
        GameObject row = Instantiate(server_row_prefab, servers_container);
        row.GetComponent<ServersFoundedBehaviour>().SetDataValues(servers_listed.Count - 1, server_data);
    }

    public void InvokeDissableNetworkLoadingUI()
    {
        Invoke("DissableNetworkLoadingUI", loading_ui_delay);
    }

    void DissableNetworkLoadingUI()
    {
        UIManager.instance.loading_ui.SetActive(false);
    }

    /// <summary>
    /// The client leaves: its copies of the race's players go, the network is no longer active and
    /// the menu shows again.
    /// </summary>
    public void StopClientCallback()
    {
        DestroyRacePlayers();
        isNetworkActive = false;
        is_server = false;
        lobby_ui.SetActive(false);
        menu_ui.SetActive(true);
    }

    void DestroyRacePlayers()
    {
        for (int i = 0; i < players_loaded.Count; i++)
        {
            RaceManager.Instance.race_car_list.Remove(players_loaded[i]);
            Destroy(players_loaded[i]);
        }
    }
}

/// <summary>
/// The join panel's listener: hands each server broadcast it hears to the lobby.
/// </summary>
public class LobbyDiscovery : NetworkDiscovery
{
    public override void OnReceivedBroadcast(string fromAddress, string data)
    {
        LobbyManagerController.instance.OnServerFound(fromAddress, data);
    }
}
