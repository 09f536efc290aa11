/*
 * Runs the race HUD and the shared menu panels. Once OnSubscribeEventsRace has hooked up the
 * RaceManager events, lap counts and the player's position arrive here. The clock string passed to
 * UpdateRaceTime is the base for every lap split and for the final time. UpdateLaps turns each
 * drop in the laps-left count into a split, and EndRace shows the result; in time trial, EndRace
 * also stores a faster record in the current profile and saves it. The items panel plays a
 * coroutine roulette before it hands the item to the ItemsManager. Point and gas changes go to the
 * current profile and are saved at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The race HUD and the menus' shared panels. Race times are written as TimeController formats
/// them, "mm:ss:cc" (hundredths).
/// </summary>
public class UIManager : MonoBehaviour
{
    public static UIManager instance;

    public delegate void ExitNetRace();
    public ExitNetRace exit_net_race;
    public delegate void SelectServer(int server_pos);
    public SelectServer select_server;

    [Header("Selection")]
    public RaceMode SelectedMode;
    public int SelectedLevel;                   //Build index de la pista
    public int SelectedCup;
    public int cup_tracks_count = 2;            //Pistas de la copa que quedan tras esta; la pone el menu

    [Header("Panels")]
    public GameObject exit_ui;
    public GameObject gas_shop_ui;
    public GameObject options_ui;
    public GameObject info_ui;
    public GameObject items_ui;
    public GameObject loading_ui;
    public GameObject race_countdown_ui;
    public GameObject multiplayer_race_ui;
    public GameObject multiplayer_positions_ui;
    public GameObject end_race_ui;
    public GameObject mp_finish_race_text;
    public GameObject sp_speedometer_hand;
    public GameObject tt_speedometer_hand;
    public GameObject mp_speedometer_hand;

    [Header("Info and Loading")]
    public Text info_ui_tile;
    public Text info_ui_message;
    public Text loading_text;
    public Image loading_image;
    public Image loading_background;

    [Header("Network")]
    public InputField client_ip_text;
    public InputField client_port_text;

    [Header("Race HUD")]
    public Toggle accelerometer_toggle;
    public UICarController ui_car_controller;
    public Text race_time_text;
    public Text race_pos_text;
    public Text laps_text;
    public Text end_race_pos_text;
    public Text end_race_time_text;

    [Header("Items HUD")]
    public Image items_image;
    public Text items_ammount_text;
    public List<Items_UI> items_ui_sprites;     //En el orden de ItemType; se muestra el primer sprite
    public float roulette_time = 2.0f;
    public float roulette_step = 0.1f;

    string race_time = "00:00:00";
    int race_pos;
    /// <summary>
    /// -1 lies below any real lap count, so the first value UpdateLaps receives is taken as the
    /// starting count and not as a finished lap.
    /// </summary>
    int last_laps = -1;
    string lap_start_time = "00:00:00";
    List<string> lap_times = new List<string>();
    Coroutine items_roulette;

    /// <summary>
    /// The first instance stays in the static field; any later copy destroys its own GameObject.
    /// </summary>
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

    public int CupTracksCount()
    {
        return cup_tracks_count;
    }

    public UICarController GetUICarController()
    {
        return ui_car_controller;
    }

    #region Race HUD
    /// <summary>
    /// Call this once for each OnUnSubscribeEventsRace; C# events add one handler per +=, so
    /// subscribing twice would run each handler twice per change.
    /// </summary>
    public void OnSubscribeEventsRace()
    {
        RaceManager.Instance.OnUpdateLaps += UpdateLaps;
        RaceManager.Instance.OnUpdatePlayerPosition += UpdateRacePlayerPos;
        TimeController.Instance.OnSubscribePauseChrono();
    }

    public void OnUnSubscribeEventsRace()
    {
        RaceManager.Instance.OnUpdateLaps -= UpdateLaps;
        RaceManager.Instance.OnUpdatePlayerPosition -= UpdateRacePlayerPos;
        TimeController.Instance.OnUnSubscribePauseChrono();
    }

    /// <summary>
    /// Run this before each race: it restarts the split tracking, and it puts both time strings
    /// back into a form TimeToHundredths can parse.
    /// </summary>
    public void ResetRaceUIElements()
    {
        race_time_text.text = "";
        race_pos_text.text = "";
        laps_text.text = "";
        race_time = lap_start_time = "00:00:00";
        race_pos = 0;
        last_laps = -1;
        lap_times.Clear();
        items_ui.SetActive(false);
        end_race_ui.SetActive(false);
    }

    /// <summary>
    /// UpdateLaps and EndRace read race_time, so a split or final time is only as current as the
    /// last call here.
    /// </summary>
    public void UpdateRaceTime(string time)
    {
        race_time = time;
        race_time_text.text = time;
    }

    public void UpdateRacePlayerPos(int pos)
    {
        race_pos = pos;
        race_pos_text.text = pos.ToString();
    }

    /// <summary>
    /// laps is the number of laps left; each drop ends a lap, whose time is kept for the record.
    /// </summary>
    public void UpdateLaps(int laps)
    {
        // A lap ends only when the count falls. For example, with lap_start_time "00:00:00" and
        // race_time "01:05:30", the split is 6530 hundredths, written as "01:05:30", and the next
        // lap starts from that time.
        if (laps < last_laps)
        {
            lap_times.Add(FormatTime(TimeToHundredths(race_time) - TimeToHundredths(lap_start_time)));
            lap_start_time = race_time;
        }
        last_laps = laps;
        laps_text.text = laps.ToString();
    }

    public void UpdateMultiplayerPositionsUI(bool show)
    {
        multiplayer_positions_ui.SetActive(show);
    }

    public void HideNetworkRaceUI()
    {
        multiplayer_race_ui.SetActive(false);
        mp_finish_race_text.SetActive(true);
    }

    public void EndRace()
    {
        end_race_pos_text.text = race_pos.ToString();
        end_race_time_text.text = race_time;
        end_race_ui.SetActive(true);

        if (SelectedMode == RaceMode.TimeTrial)
        {
            // tt_record_time is indexed by track build index - 1, as ShareRanking reads it.
            List<TTRecord> records = ProfileManager.instance.GetCurrentProfile().tt_record_time;
            // This pads the list so that index SelectedLevel - 1 exists. For example, with
            // SelectedLevel 3 and one record, two empty records are added. SelectedLevel must be
            // at least 1.
            while (records.Count < SelectedLevel)
            {
                records.Add(new TTRecord());
            }
            TTRecord record = records[SelectedLevel - 1];
            // An empty stored total counts as no record; otherwise only a strictly faster time,
            // compared in hundredths, replaces it and triggers a save.
            if (string.IsNullOrEmpty(record.total_record_time) || TimeToHundredths(race_time) < TimeToHundredths(record.total_record_time))
            {
                records[SelectedLevel - 1] = record.CreateRecord(LapTime(0), LapTime(1), LapTime(2), race_time, RaceManager.Instance.trackBridetiaToken);
                SaveManager.instance.Save();
            }
        }
    }

    string LapTime(int lap)
    {
        // A lap that was never completed gives "", so a record from a shorter race has blank
        // splits.
        return lap < lap_times.Count ? lap_times[lap] : "";
    }

    static int TimeToHundredths(string time)
    {
        // Either ':' or '.' separates the parts, and there must be at least three numeric parts.
        // For example, "01:05:30" gives (1*60+5)*100+30 = 6530.
        string[] parts = time.Split(':', '.');
        return (int.Parse(parts[0]) * 60 + int.Parse(parts[1])) * 100 + int.Parse(parts[2]);
    }

    static string FormatTime(int hundredths)
    {
        // Minutes are not wrapped at 60. For example, 7480 gives 7480/6000 = 1, 74 % 60 = 14 and
        // 80, so "01:14:80".
        return string.Format("{0:00}:{1:00}:{2:00}", hundredths / 6000, hundredths / 100 % 60, hundredths % 100);
    }
    #endregion

    #region Items HUD
    /// <summary>
    /// Shows the item (with roulette, after a spin) and then makes it available to the car.
    /// </summary>
    public void ShowItemsUI(ItemType item, ItemsManager items_manager, bool roulette)
    {
        if (items_roulette != null)
        {
            // The interrupted spin never reaches ActivateItem, so only the newest item is handed
            // to the car.
            StopCoroutine(items_roulette);
        }
        items_ui.SetActive(true);
        items_roulette = StartCoroutine(ItemsRoulette(item, items_manager, roulette));
    }

    IEnumerator ItemsRoulette(ItemType item, ItemsManager items_manager, bool roulette)
    {
        items_ammount_text.text = "";
        // With the defaults (2.0 / 0.1) this shows about 20 random images; when roulette is false
        // the loop is skipped and the item appears at once.
        for (float t = 0; roulette && t < roulette_time; t += roulette_step)
        {
            items_image.sprite = items_ui_sprites[Random.Range(0, items_ui_sprites.Count)].items_sprites[0];
            yield return new WaitForSeconds(roulette_step);
        }
        // items_ui_sprites needs one entry for each ItemType value up to this item's.
        items_image.sprite = items_ui_sprites[(int)item].items_sprites[0];
        // This compares by enum order, so COCO_MULTIPLE and any type declared after it show a
        // count of 3.
        if (item >= ItemType.COCO_MULTIPLE)
        {
            items_ammount_text.text = "3";
        }
        items_roulette = null;
        items_manager.ActivateItem();
    }

    public void UpdateItemsAmmountUI(ItemType item, int ammount)
    {
        items_image.sprite = items_ui_sprites[(int)item].items_sprites[0];
        items_ammount_text.text = ammount.ToString();
    }

    public void HideItemsUI()
    {
        items_ui.SetActive(false);
    }
    #endregion

    #region Profile
    public void AddPoints(int points)
    {
        // Each change is written at once: Save copies every profile into the save data and
        // rewrites the file.
        ProfileManager.instance.GetCurrentProfile().points += points;
        SaveManager.instance.Save();
    }

    public void DelGas(int gas)
    {
        ProfileManager.instance.GetCurrentProfile().gas -= gas;
        SaveManager.instance.Save();
    }
    #endregion
}
