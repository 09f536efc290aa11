using System.IO;
using UnityEngine;

/// <summary>
/// The game's save file: data_to_save as JSON in persistentDataPath/version/save_file_name.cks,
/// the file that Protection deletes when the trial ends.
/// </summary>
public class SaveManager : MonoBehaviour
{
    public static SaveManager instance;

    public SaveData data_to_save = new SaveData();
    public string save_file_name = "save";

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
            return;
        }

        if (File.Exists(SavePath()))
        {
            data_to_save = JsonUtility.FromJson<SaveData>(File.ReadAllText(SavePath()));
        }
        // Whichever of the two managers wakes second brings the saved profiles in.
        if (ProfileManager.instance)
        {
            ProfileManager.instance.LoadSavedProfiles();
        }
    }

    /// <summary>
    /// Copies in the profiles' current values and the trial counter, then writes the file.
    /// </summary>
    public void Save()
    {
        if (ProfileManager.instance)
        {
            for (int i = 0; i < ProfileManager.instance.profile_list.Count; i++)
            {
                ProfileElement profile = ProfileManager.instance.profile_list[i];
                ProfileData data = new ProfileData();
                data.profile_name = profile.player_name;
                data.profile_user = profile.player_user;
                data.profile_pin = profile.player_pin;
                data.profile_state = profile.player_state;
                data.selected_character = profile.selected_character;
                data.car_skin = profile.car_skin;
                data.car_wheels = profile.car_wheels;
                data.car_engine = profile.car_engine;
                data.tt_record_time = profile.tt_record_time;
                data.points = profile.points;
                data.gas = profile.gas;
                data.car_skin_lock_status = profile.car_skin_lock_status;
                data.wheels_lock_status = profile.wheels_lock_status;
                data.engines_lock_status = profile.engines_lock_status;
                data.cups_lock_status = profile.cups_lock_status;
                data.tracks_lock_status = profile.tracks_lock_status;
                data.network_tracks_lock_status = profile.network_tracks_lock_status;

                if (i < data_to_save.profile_data_list.Count)
                {
                    data_to_save.profile_data_list[i] = data;
                }
                else
                {
                    data_to_save.profile_data_list.Add(data);
                }
            }
            data_to_save.selected_profile = ProfileManager.instance.selected_profile;
        }
        // The trial counter only goes forward: a save before Protection has read it keeps the stored one.
        if (Protection.instance)
        {
            data_to_save.timeCounter = Mathf.Max(data_to_save.timeCounter, Protection.instance.timeCounter);
        }

        Directory.CreateDirectory(Application.persistentDataPath + "/" + Application.version);
        File.WriteAllText(SavePath(), JsonUtility.ToJson(data_to_save));
    }

    string SavePath()
    {
        return Application.persistentDataPath + "/" + Application.version + "/" + save_file_name + ".cks";
    }
}
