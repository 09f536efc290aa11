/*
 * Runs one player's car in a networked kart race built on Unity's UNet layer, on the owner's
 * machine and on every remote copy. Start reads the synced car_configuration string to skin and
 * tune the car and to spawn its character and minimap marker. It then splits behaviour: the local
 * player gets the camera, audio listener and exit and start delegates, while remote copies swap
 * wheel physics for plain colliders. SyncVar hooks carry server-side changes of loading progress,
 * race position, laps and skidding into the UI and skid marks. Item and animation state goes from
 * the owner to the server by Command and back to every copy by ClientRpc, so each copy's
 * ItemsManager holds the same values.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class NetworkPlayerController : NetworkBehaviour {

	//RACE SYNC STUFF
	[SyncVar (hook  ="UpdateLoadingScreen")]
	public string loading_screen_text;
	/// <summary>
	/// With a hook present, UNet leaves assigning the field to the hook, which is why
	/// UpdateLoadingScreenFill and the other hooks store the value themselves.
	/// </summary>
	[SyncVar (hook = "UpdateLoadingScreenFill")]
	public float loading_screen_fill;
	/// <summary>
	/// Underscore-separated indexes read once in ApplyCarCustomization: car family, texture within
	/// family, wheel, engine, character. No hook, so later changes are not applied.
	/// </summary>
	[SyncVar]
	public string car_configuration;
	[SyncVar (hook = "UpdateCarPositionUI")]
	public int player_pos;
	[SyncVar (hook = "UpdateLapsUI")]
	public int laps;
	/// <summary>
	/// Set on the server by CmdCarSkid; the CarSkid hook then drives the skid marks of remote
	/// copies.
	/// </summary>
	[SyncVar (hook = "CarSkid")]
	public bool car_skid;
	/// <summary>
	/// Used only by NameObject to build the GameObject name.
	/// </summary>
	[SyncVar]
	public string nick = "";

	//PRIVATE
	private CarControllerBA car_controller;
	private AudioListener audio_listener;
	private ItemsManager items_manager;
	private AnimationsController animations_controller;

	private GameObject spawned_character;
	private GameObject spawned_character_prefab;
	/// <summary>
	/// Assigned only on the local player's copy in Start, and chosen by role, so ExitRace depends
	/// on Start having run there.
	/// </summary>
	private Return exit_race;
	private string[] player_car_skin_data;
	private GameObject spawned_mini_map_player;
	/// <summary>
	/// WheelFrictionCurve is a struct, so each wheel's curve is copied out, changed and written
	/// back; changing the copy alone would leave the wheel untouched.
	/// </summary>
	private WheelFrictionCurve _sideway_friction_curve;

	private delegate void Return();

	//ITEMS SYNC STUFF 
	[SyncVar] public int sync_item_type;
	[SyncVar] public int sync_selected_item;
	[SyncVar] public int sync_fire_count;
	[SyncVar] public int sync_type_of_active_item;

	public int selected_character;

	/// <summary>
	/// Components must be fetched first, because every later step in this method uses
	/// car_controller, items_manager or the other references.
	/// </summary>
	void Start () {
		//Get components
		car_controller = GetComponent<CarControllerBA> ();
		audio_listener = GetComponent<AudioListener> ();
		items_manager = GetComponent<ItemsManager> ();
		animations_controller = GetComponent<AnimationsController> ();

		NameObject ();
		// Hooks run only on later changes, so the values already received are pushed into the
		// loading UI here.
		UpdateLoadingScreen (loading_screen_text);
		UpdateLoadingScreenFill (loading_screen_fill);
		ApplyCarCustomization ();
		SpawnMiniMapPlayer ();
		if (isLocalPlayer) {
			UIManager.instance.exit_net_race = new UIManager.ExitNetRace (ExitRace);
			car_controller.car_camera.gameObject.SetActive (true);
			LobbyManagerController.instance.startRaceDelegate = new LobbyManagerController.StartRaceDelegate (StartRace);
			// A host's exit returns everyone to the lobby; a plain client's exit only disconnects
			// itself.
			if (isServer) {
				exit_race = new Return (ReturnToLobbyCallback);
			} else {
				exit_race = new Return (DisconectClientCallback);
			}
			UIManager.instance.UpdateMultiplayerPositionsUI (true);
			audio_listener.enabled = true;
		} else {
			// UpdateLaps is a ServerCallback, so this only takes effect on the server, where it
			// seeds the laps SyncVar with the race's lap count.
			UpdateLaps (Singleton<RaceManager>.Instance.lapsRace);
			car_controller.enabled = false;
			car_controller.br.enabled = false;
			car_controller.bl.enabled = false;
			car_controller.fr.enabled = false;
			car_controller.fl.enabled = false;
			car_controller.br_model.GetComponent<SphereCollider> ().enabled = true;
			car_controller.bl_model.GetComponent<SphereCollider> ().enabled = true;
			car_controller.fr_model.GetComponent<SphereCollider> ().enabled = true;
			car_controller.fl_model.GetComponent<SphereCollider> ().enabled = true;
		}
		// On every non-server instance, each player object, local or remote, adds itself here; the
		// server's own list is not filled by this method.
		if (!isServer) {
			LobbyManagerController.instance.players_loaded.Add (gameObject);
		}
	}

	/// <summary>
	/// Registered as the lobby's startRaceDelegate by the local player. It turns on skid marks for
	/// every car in players_loaded, resets the race clock and starts the race music.
	/// </summary>
	public void StartRace(){
		car_controller.FinishRace = false;
		for (int i = 0; i < LobbyManagerController.instance.players_loaded.Count; i++) {
			LobbyManagerController.instance.players_loaded [i].GetComponent<CarControllerBA>().br.gameObject.GetComponent<SkidMarks>().enabled = true;
			LobbyManagerController.instance.players_loaded [i].GetComponent<CarControllerBA>().bl.gameObject.GetComponent<SkidMarks>().enabled = true;
			LobbyManagerController.instance.players_loaded [i].GetComponent<CarControllerBA>().fr.gameObject.GetComponent<SkidMarks>().enabled = true;
			LobbyManagerController.instance.players_loaded [i].GetComponent<CarControllerBA>().fl.gameObject.GetComponent<SkidMarks>().enabled = true;
		}

		UIManager.instance.UpdateRaceTime ("00:00.00");

		AudioManager.instance.PlayBackgroundSound ();
		AudioManager.instance.BackgroundFadeInTransition ();
		AudioManager.instance.CarRaceTransition (0);
	}

	/// <summary>
	/// SyncVar hook and direct setter at once: stores the text and mirrors it into the shared
	/// loading label.
	/// </summary>
	public void UpdateLoadingScreen(string text){
		loading_screen_text = text;
		UIManager.instance.loading_text.text = text;
	}

	public void UpdateLoadingScreenFill(float fill){
		loading_screen_fill = fill;
		UIManager.instance.loading_image.fillAmount = fill;
	}

	[ClientRpc]
	public void RpcHideLoadingScreen(){
		UIManager.instance.multiplayer_race_ui.SetActive (true);
		UIManager.instance.loading_ui.SetActive (false);
		UIManager.instance.loading_background.sprite = GameStore.instance.loading_backgrounds [0];
		UIManager.instance.race_countdown_ui.SetActive (true);
		AudioManager.instance.CarStartTransition (0);
		AudioManager.instance.StopBackgroundSound ();
	}

	[ClientRpc]
	public void RpcShowLoadingScreen(){
		UIManager.instance.loading_image.fillAmount = 0;
		UIManager.instance.loading_text.text = "Desconectado del servidor";
		UIManager.instance.loading_ui.SetActive (true);
		AudioManager.instance.PlayLoadingSound ();
		AudioManager.instance.CarOffTransition ();
		UIManager.instance.race_countdown_ui.GetComponent<RaceCountdown> ().HideSemaphore ();
	}

	/// <summary>
	/// Bound to UIManager.exit_net_race for the local player. It tells RaceManager the race ended,
	/// then runs whichever role callback Start stored.
	/// </summary>
	public void ExitRace(){
		Singleton<RaceManager>.Instance.OnFinishRace ();
		exit_race ();
	}


	/// <summary>
	/// Host path: resets its own race UI and audio, tells clients through RpcShowLoadingScreen,
	/// then asks the lobby to return to the room. It also empties the lobby's per-race lists and
	/// player count so the next race starts from zero. A public server restarts its broadcast.
	/// </summary>
	private void ReturnToLobbyCallback(){
		UIManager.instance.loading_image.fillAmount = 0;
		UIManager.instance.loading_text.text = "Regresando a la sala";
		UIManager.instance.loading_ui.SetActive (true);
		UIManager.instance.UpdateMultiplayerPositionsUI (false);
		if (UIManager.instance.items_ui.activeSelf) {
			UIManager.instance.HideItemsUI ();
		}
		AudioManager.instance.PlayLoadingSound ();
		AudioManager.instance.CarOffTransition ();
		UIManager.instance.race_countdown_ui.GetComponent<RaceCountdown> ().HideSemaphore ();
		RpcShowLoadingScreen ();
		LobbyManagerController.instance.ServerReturnToLobby ();
		LobbyManagerController.instance.players_loaded.Clear ();
		LobbyManagerController.instance.players_finish_race.Clear ();
		LobbyManagerController.instance.players_ammount = 0;
		if (LobbyManagerController.instance.is_public_server) {
			LobbyManagerController.instance.StartBroadcast (true);
		}
	}

	/// <summary>
	/// Client path: applies the same UI and audio reset as the host path, then stops the client and
	/// clears the same lobby lists and count.
	/// </summary>
	private void DisconectClientCallback(){
		UIManager.instance.loading_image.fillAmount = 0;
		UIManager.instance.loading_text.text = "Desconectado del servidor";
		UIManager.instance.loading_ui.SetActive (true);
		UIManager.instance.UpdateMultiplayerPositionsUI (false);
		if (UIManager.instance.items_ui.activeSelf) {
			UIManager.instance.HideItemsUI ();
		}
		AudioManager.instance.PlayLoadingSound ();
		AudioManager.instance.CarOffTransition ();
		UIManager.instance.race_countdown_ui.GetComponent<RaceCountdown> ().HideSemaphore ();
		LobbyManagerController.instance.InvokeDissableNetworkLoadingUI ();
		LobbyManagerController.instance.StopClientCallback ();
		LobbyManagerController.instance.players_loaded.Clear ();
		LobbyManagerController.instance.players_finish_race.Clear ();
		LobbyManagerController.instance.players_ammount = 0;
	}

	//-------------------------------------- PRIVATE METHODS ---------------------------
	private void ApplyCarCustomization(){
		int player_data_index = 0;
		//Split data
		player_car_skin_data = car_configuration.Split ('_');
		//Set car
		player_data_index = int.Parse (player_car_skin_data [0]);
		switch (player_data_index) {
		case 0:
			car_controller.chassis.GetComponent<MeshRenderer> ().materials [0].mainTexture = GameStore.instance.car_snb_textures [int.Parse (player_car_skin_data [1])].body;
			car_controller.chassis.GetComponent<MeshRenderer> ().materials [1].mainTexture = GameStore.instance.car_snb_textures [int.Parse (player_car_skin_data [1])].logo;
			break;
		case 1:
			car_controller.chassis.GetComponent<MeshRenderer> ().materials [0].mainTexture = GameStore.instance.car_international_textures [int.Parse (player_car_skin_data [1])].body;
			car_controller.chassis.GetComponent<MeshRenderer> ().materials [1].mainTexture = GameStore.instance.car_international_textures [int.Parse (player_car_skin_data [1])].logo;
			break;
		case 2:
			car_controller.chassis.GetComponent<MeshRenderer> ().materials [0].mainTexture = GameStore.instance.car_champions_textures [int.Parse (player_car_skin_data [1])].body;
			car_controller.chassis.GetComponent<MeshRenderer> ().materials [1].mainTexture = GameStore.instance.car_champions_textures [int.Parse (player_car_skin_data [1])].logo;
			break;
		case 3:
			car_controller.chassis.GetComponent<MeshRenderer> ().materials [0].mainTexture = GameStore.instance.car_cuban_textures [int.Parse (player_car_skin_data [1])].body;
			car_controller.chassis.GetComponent<MeshRenderer> ().materials [1].mainTexture = GameStore.instance.car_cuban_textures [int.Parse (player_car_skin_data [1])].logo;
			break;
		}
		//Set wheel
		player_data_index = int.Parse (player_car_skin_data [2]);
		// The wheel index picks both the texture here and the handling stats below, so both tables
		// must be ordered alike.
		car_controller.br_model.GetComponent<MeshRenderer> ().material.mainTexture = GameStore.instance.car_wheels_textures [player_data_index];
		car_controller.bl_model.GetComponent<MeshRenderer> ().material.mainTexture = GameStore.instance.car_wheels_textures [player_data_index];
		car_controller.fr_model.GetComponent<MeshRenderer> ().material.mainTexture = GameStore.instance.car_wheels_textures [player_data_index];
		car_controller.fl_model.GetComponent<MeshRenderer> ().material.mainTexture = GameStore.instance.car_wheels_textures [player_data_index];
		//Set wheel stats
		car_controller.steer_angle = GameStore.instance.user_wheels_stats[player_data_index].steer_angle;

		// The same stiffness from the chosen wheel stats is written into all four wheel colliders.
		_sideway_friction_curve = car_controller.br.sidewaysFriction;
		_sideway_friction_curve.stiffness = GameStore.instance.user_wheels_stats[player_data_index].sideway_stiffness;
		car_controller.br.sidewaysFriction = _sideway_friction_curve;

		_sideway_friction_curve = car_controller.bl.sidewaysFriction;
		_sideway_friction_curve.stiffness = GameStore.instance.user_wheels_stats[player_data_index].sideway_stiffness;
		car_controller.bl.sidewaysFriction = _sideway_friction_curve;

		_sideway_friction_curve = car_controller.fr.sidewaysFriction;
		_sideway_friction_curve.stiffness = GameStore.instance.user_wheels_stats[player_data_index].sideway_stiffness;
		car_controller.fr.sidewaysFriction = _sideway_friction_curve;

		_sideway_friction_curve = car_controller.fl.sidewaysFriction;
		_sideway_friction_curve.stiffness = GameStore.instance.user_wheels_stats[player_data_index].sideway_stiffness;
		car_controller.fl.sidewaysFriction = _sideway_friction_curve;

		//Set engine 
		player_data_index = int.Parse (player_car_skin_data [3]);
		// The starting speed and acceleration are kept in the _initial_ fields beside the item
		// maxima from the same engine entry.
		car_controller.max_speed = GameStore.instance.engines_stats[player_data_index].max_speed;
		car_controller._initial_max_speed = car_controller.max_speed;
		car_controller.acceleration = GameStore.instance.engines_stats[player_data_index].acceleration;
		car_controller._initial_acceleration = car_controller.acceleration;
		car_controller._item_top_speed = GameStore.instance.engines_stats[player_data_index].items_max_speed;
		car_controller._item_top_acceleration = GameStore.instance.engines_stats[player_data_index].items_max_acceleration;

		//Set character 
		player_data_index = int.Parse (player_car_skin_data [4]);
		selected_character = int.Parse(player_car_skin_data [4]);
		spawned_character_prefab = GameStore.instance.characters_prefabs [player_data_index];
		// The character is parented to character_container, then given the prefab's position as
		// its local offset and the container's rotation.
		spawned_character = Instantiate (spawned_character_prefab, car_controller.character_container.transform);
		spawned_character.transform.localPosition = spawned_character_prefab.transform.position;
		spawned_character.transform.rotation = car_controller.character_container.transform.rotation;
		// Character weight becomes the car body's mass, so heavier characters change the car's
		// physics directly.
		GetComponent<Rigidbody>().mass = GameStore.instance.character_stats [selected_character].weight; 
		car_controller.break_force = GameStore.instance.character_stats [selected_character].break_force;
		car_controller.Down_Force_Character = GameStore.instance.character_stats [selected_character].down_force;
		Rigidbody rigidbody = Singleton<RaceManager>.Instance.GetComponent<Rigidbody> ();
		// Unity's overloaded null check also treats a destroyed Rigidbody as missing; when
		// present, the RaceManager's body settings are copied onto this car.
		if (!(rigidbody == null)) {
			GetComponent<Rigidbody> ().useGravity = rigidbody.useGravity;
			GetComponent<Rigidbody> ().isKinematic = rigidbody.isKinematic;
			GetComponent<Rigidbody> ().interpolation = rigidbody.interpolation;
			GetComponent<Rigidbody> ().collisionDetectionMode = rigidbody.collisionDetectionMode;
			GetComponent<Rigidbody> ().constraints = rigidbody.constraints;
		}
		// Arguments are character, wheel and engine indexes, in that order.
		GetComponent<CarSoundController> ().InitializePitchValues (int.Parse(player_car_skin_data [4]), int.Parse(player_car_skin_data [2]), int.Parse(player_car_skin_data [3]));
	}

	/// <summary>
	/// ServerCallback makes calls on clients return without effect; on the server the SyncVar
	/// change replicates and fires UpdateCarPositionUI everywhere.
	/// </summary>
	[ServerCallback]
	public void UpdateCarPosition(int pos){
		player_pos = pos;
	}

	[ServerCallback]
	public void UpdateLaps(int lap){
		laps = lap;
	}

	/// <summary>
	/// Hook: stores the value, and only the owner's copy writes to the shared UIManager so remote
	/// cars don't overwrite the local display.
	/// </summary>
	private void UpdateCarPositionUI(int pos){
		player_pos = pos;
		if (isLocalPlayer) {
			UIManager.instance.UpdateRacePlayerPos (player_pos);
		}
	}

	private void UpdateLapsUI(int lap){
		laps = lap;
		if (isLocalPlayer) {
			UIManager.instance.UpdateLaps (laps);
		}
	}

	/// <summary>
	/// Nick "P1" gives "P1 (Local_Player)" or "P1 (Remote_Player)"; an empty nick leaves only the
	/// suffix.
	/// </summary>
	private void NameObject (){
			gameObject.name = nick;

		if (isLocalPlayer) {
			gameObject.name += " (Local_Player)";
		} else {
			gameObject.name += " (Remote_Player)";
		}
	}

	/// <summary>
	/// The local player gets the player marker and every other copy the AI marker. Each marker is
	/// created at its prefab's pose, pointed at this car, scaled and parented under the race
	/// minimap.
	/// </summary>
	void SpawnMiniMapPlayer(){
		if (isLocalPlayer) {
			spawned_mini_map_player = Instantiate(GameStore.instance.mini_map_player_indicator, GameStore.instance.mini_map_player_indicator.transform.position, GameStore.instance.mini_map_player_indicator.transform.rotation);
		} else {
			spawned_mini_map_player = Instantiate(GameStore.instance.mini_map_ai_indicator, GameStore.instance.mini_map_ai_indicator.transform.position, GameStore.instance.mini_map_ai_indicator.transform.rotation);
		}
		spawned_mini_map_player.GetComponent<MiniMapPlayer> ().target = gameObject;
		spawned_mini_map_player.transform.GetChild(0).localScale = Singleton<RaceManager>.Instance.mini_map_player_scale;
		spawned_mini_map_player.transform.parent = Singleton<RaceManager>.Instance.mini_map.transform;
		spawned_mini_map_player.GetComponent<MiniMapPlayer> ().follow_target = true;

	}


	//---------------------------------- COMMANDS ----------------------------------
	[Command]
	public void CmdSyncItemType(int item_type){
		sync_item_type = item_type;
		items_manager.availableItem = (ItemType)item_type;
		RpcSyncItemType (item_type);
	}

	[Command]
	public void CmdSyncSelectedItem(int selected_item){
		sync_selected_item = selected_item;
		items_manager.selectedItem = (ItemType)selected_item;
		RpcSyncSelectedItem (selected_item);
	}

	[Command]
	public void CmdSyncFireCount(int ammount){
		sync_fire_count = ammount;
		items_manager.fireCount = ammount;
		RpcSyncFireCount (ammount);
	}

	[Command]
	public void CmdSyncTypeOfActiveItem(int type){
		sync_type_of_active_item = type;
		items_manager.curretItemEnum = (ItemType)type;
		RpcSyncTypeOfActiveItem (type);
	}

	[ClientRpc]
	public void RpcSyncItemType(int item_type){
		sync_item_type = item_type;
		items_manager.availableItem = (ItemType)item_type;
	}

	[ClientRpc]
	public void RpcSyncSelectedItem(int selected_item){
		sync_selected_item = selected_item;
		items_manager.selectedItem = (ItemType)selected_item;
	}

	[ClientRpc]
	public void RpcSyncFireCount(int ammount){
		sync_fire_count = ammount;
		items_manager.fireCount = ammount;
	}

	[ClientRpc]
	public void RpcSyncTypeOfActiveItem(int type){
		sync_type_of_active_item = type;
		items_manager.curretItemEnum = (ItemType)type;
	}

	[Command]
	public void CmdFireItem(){
		items_manager.Fire ();
	}

	[ClientRpc]
	public void RpcDisableItemsUI(){
		if (isLocalPlayer) {
			UIManager.instance.HideItemsUI ();
		}
	}

	[ClientRpc]
	public void RpcUpdateItemsUI(){
		if (isLocalPlayer) {
			UIManager.instance.UpdateItemsAmmountUI (((ItemType)sync_type_of_active_item), sync_fire_count);
		}
	}

	[ClientRpc]
	public void RpcFireTarget(int supportPosition, int listIndex){
		items_manager.supportOfItems.FireTarget (supportPosition, items_manager.currentItemList [listIndex]);
		items_manager.currentItemList.Clear ();
	}

	[ClientRpc]
	public void RpcClearCurrentItemList(){
		items_manager.currentItemList.Clear ();
	}

	[ClientRpc]
	public void RpcAdjustPositions(){
		items_manager.supportOfItems.AdjustPositions ();
	}


	[ClientRpc]
	public void RpcUpdateFinishPlayerBehaviour(){
		//WinAnimation
		if (LobbyManagerController.instance.players_finish_race.Count == 0) {
			CmdPlayWinAnimation ();
		}
		LobbyManagerController.instance.players_finish_race.Add (gameObject);
		GetComponent<RaceCarController> ().endKartRace = true;
		GetComponent<CarControllerBA> ().FinishRace = true;
		if (isLocalPlayer) {
			UIManager.instance.HideNetworkRaceUI ();
			CmdDeactivateItems ();
		}
		if (isServer) {
			Singleton<RaceManager>.Instance.CheckNetworkEndRace ();
		}
	}


	[ClientRpc]
	public void RpcShowRaceEndUI(){
		UIManager.instance.EndRace ();
	}

	[Command]
	public void CmdCarSkid(bool skidding){
		car_skid = skidding;
	}

	/// <summary>
	/// Hook for car_skid: the owner's copy is skipped, while remote copies pass the network value
	/// to each wheel's SkidMarks.
	/// </summary>
	public void CarSkid(bool skidding){
		car_skid = skidding;
		if (!isLocalPlayer) {
			GetComponent<CarControllerBA> ().br.gameObject.GetComponent<SkidMarks> ().NetworkSkid (car_skid);
			GetComponent<CarControllerBA> ().bl.gameObject.GetComponent<SkidMarks> ().NetworkSkid (car_skid);
			GetComponent<CarControllerBA> ().fr.gameObject.GetComponent<SkidMarks> ().NetworkSkid (car_skid);
			GetComponent<CarControllerBA> ().fl.gameObject.GetComponent<SkidMarks> ().NetworkSkid (car_skid);
		}
	}


	[ClientRpc]
	public void RpcUpdateCurrentAndPreviousNodes(Vector3 currentNode, Vector3 previousNode){
		GetComponent<RaceCarController>().currentNode = currentNode;
		GetComponent<RaceCarController> ().previousNode = previousNode;
	}

	[ClientRpc]
	public void RpcResetCar(Vector3 current, Vector3 previous){
		GetComponent<RaceCarController> ().RestartTransformCar (current, previous);
	}

	[Command]
	public void CmdRestartTransformCar(){
		RpcResetCar (GetComponent<RaceCarController> ().currentNode, GetComponent<RaceCarController> ().previousNode);
	}

	[Command]
	public void CmdTurboTrial(bool add){
		RpcTurboTrial (add);
	}

	[ClientRpc]
	public void RpcTurboTrial(bool add){
		car_controller.TurboTrails (add);
	}

	//Animations
	[Command]
	public void CmdPlaySteerAnimation(float steering_target){
		RpcPlaySteerAnimation (steering_target);
	}

	[Command]
	public void CmdPlayWinAnimation(){
		RpcPlayWinAnimation ();
	}

	[ClientRpc]
	void RpcPlaySteerAnimation(float steering_target){
		animations_controller._steering_target = steering_target;
	}

	[ClientRpc]
	void RpcPlayWinAnimation(){
		animations_controller.WinAnimnation ();
	}

	//Items
	[Command (channel = 0)]
	public void CmdActivateItem(){
		items_manager.ActivateItem ();
	}

	[ClientRpc (channel = 0)]
	public void RpcShowItemsUI(ItemType selectedItem){
		if (isLocalPlayer) {
			UIManager.instance.ShowItemsUI (selectedItem, items_manager, true);
		}
	}

	[ClientRpc (channel = 0)]
	public void RpcStaticShowItemsUI(ItemType selectedItem){
		if (isLocalPlayer) {
			UIManager.instance.ShowItemsUI (selectedItem, items_manager, false);
		}
	}

	[ClientRpc (channel = 0)]
	public void RpcHideItemsUI(){
		if (isLocalPlayer) {
			if (UIManager.instance.items_ui.activeInHierarchy) {
				UIManager.instance.HideItemsUI ();
			}
		}
	}

	[ClientRpc (channel = 0)]
	public void RpcUpdateItemsAmmountUI(ItemType item_type, int ammount){ 
		if (isLocalPlayer) {
			UIManager.instance.UpdateItemsAmmountUI (item_type, ammount);
		}
	}

	[ClientRpc]
	public void RpcFindObjectAndSetParent(NetworkInstanceId net_id, SupportPosition pos){
		FindObjectAndSetParent (net_id, pos);
	}
	/// <summary>
	/// Resolves a network id to this machine's object and parents it: BASE goes to the item
	/// support, BOMB to bombTarget, and any other value is cast to an index into support targets.
	/// The local position is zeroed so the item sits on its anchor. Returns null when the id is not
	/// found.
	/// </summary>
	public GameObject FindObjectAndSetParent(NetworkInstanceId net_id, SupportPosition pos){
		GameObject found_object = ClientScene.FindLocalObject (net_id);
		if (found_object) {
			if (pos == SupportPosition.BASE) {
				found_object.transform.SetParent (items_manager.supportOfItems.transform);
			} else if (pos == SupportPosition.BOMB) {
				found_object.transform.SetParent (items_manager.bombTarget);
				// Only the owner's copy links the bomb to its ItemsManager.
				if (isLocalPlayer) {
					found_object.GetComponent<Bomb> ().itemsManager = items_manager;
				}
			} else {
				found_object.transform.SetParent (items_manager.supportOfItems.targets[(int)pos].transform);
			}
			found_object.transform.localPosition = Vector3.zero;
		}
		return found_object;
	}

	[ClientRpc]
	public void RpcIncreaseVelocityByTime(float time, int impulse){
		if (isLocalPlayer) {
			car_controller.IncreaseVelocityByTime (time);
			if (impulse > 0) {
				items_manager.GetComponent<Rigidbody> ().AddForce (items_manager.transform.forward * impulse, ForceMode.Impulse);
			}
		}
	}

	[ClientRpc]
	public void RpcStopCar(){
		if (isLocalPlayer) {
			items_manager.StopCar ();
		}
	}
	[ClientRpc]
	public void RpcInitializeItem(NetworkInstanceId net_id, SupportPosition pos, bool multiple){
		if (!isServer) {
			FindObjectAndSetParent (net_id, pos).GetComponent<Item> ().Initialize(items_manager);
			if (!multiple) {
				items_manager.currentItem.Fire ();
			}
		}
	}

	[ClientRpc]
	public void RpcFireItem(){
		if (!isServer && items_manager.currentItem != null) {
			items_manager.currentItem.Fire ();
		}
	}

	[ClientRpc]
	public void RpcSetSupportPosition(SupportPosition pos){
		if (!isServer && items_manager.currentItem != null) {
			FindObjectAndSetParent (items_manager.currentItem.GetComponent<NetworkIdentity> ().netId, pos);
		}
	}

	[ClientRpc]
	public void RpcResetTargets(){
		if (!isServer) {
			items_manager.supportOfItems.ResetTargets ();
		}
	}

	[ClientRpc]
	public void RpcResaveCar(){
		if (isLocalPlayer) {
			items_manager.ResaveCar ();
		}
	}

	[Command]
	public void CmdDeactivateItems(){
		items_manager.availableItem = ItemType.NULL;
		items_manager.currentItem = null;
	}

	[ClientRpc]
	public void RpcEmitAceite(){
		if (isLocalPlayer) {
			items_manager.EmitAceite ();
		}
	}

	[ClientRpc]
	public void RpcPlayItemSound(int clipIndex, bool loop){
		AudioManager.instance.PlayItemSound (items_manager.audioSource, clipIndex, loop);
	}

	[ClientRpc]
	public void RpcStopItemSound(){
		AudioManager.instance.StopItemSound (items_manager.audioSource);
	}
}
