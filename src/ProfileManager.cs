using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's profiles: the garage's profile buttons, the selected one, and the garage car that
/// shows it.
/// </summary>
public class ProfileManager : MonoBehaviour
{
    public static ProfileManager instance;

    public List<ProfileElement> profile_list = new List<ProfileElement>();
    public int selected_profile;

    [Header("Garage")]
    public ProfileCarCustomization profile_car_customization;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            // Whichever of the two managers wakes second brings the saved profiles in.
            if (SaveManager.instance)
            {
                LoadSavedProfiles();
            }
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Loads every saved profile into the element at its index, and selects the saved profile
    /// when the file names one that exists.
    /// </summary>
    public void LoadSavedProfiles()
    {
        SaveData data = SaveManager.instance.data_to_save;
        for (int i = 0; i < profile_list.Count; i++)
        {
            LoadProfile(i);
        }
        if (data.selected_profile >= 0 && data.selected_profile < profile_list.Count)
        {
            selected_profile = data.selected_profile;
        }
    }

    public ProfileElement GetCurrentProfile()
    {
        return profile_list[selected_profile];
    }

    /// <summary>
    /// Loads the selected profile's saved data into its element and shows it in the garage: its
    /// character, and the car in the profile view.
    /// </summary>
    public void GetProfileData()
    {
        ProfileElement profile = GetCurrentProfile();
        LoadProfile(selected_profile);
        SaveManager.instance.data_to_save.selected_profile = selected_profile;

        profile_car_customization.SetCharacter(profile.selected_character);
        profile_car_customization.ChangeCarPosition(false);
    }

    /// <summary>
    /// Copies the saved data at index into that profile's element; a profile with nothing saved
    /// yet keeps its scene values.
    /// </summary>
    void LoadProfile(int index)
    {
        List<ProfileData> data_list = SaveManager.instance.data_to_save.profile_data_list;

        if (index < data_list.Count)
        {
            ProfileElement profile = profile_list[index];
            ProfileData data = data_list[index];
            profile.player_name = data.profile_name;
            if (profile.profile_name)
            {
                profile.profile_name.text = data.profile_name;
            }
            profile.player_user = data.profile_user;
            profile.player_pin = data.profile_pin;
            profile.player_state = data.profile_state;
            profile.selected_character = data.selected_character;
            profile.car_skin = data.car_skin;
            profile.car_wheels = data.car_wheels;
            profile.car_engine = data.car_engine;
            profile.points = data.points;
            profile.gas = data.gas;
            profile.tt_record_time = data.tt_record_time ?? new List<TTRecord>();
            profile.car_skin_lock_status = data.car_skin_lock_status;
            profile.wheels_lock_status = data.wheels_lock_status;
            profile.engines_lock_status = data.engines_lock_status;
            profile.cups_lock_status = data.cups_lock_status;
            profile.tracks_lock_status = data.tracks_lock_status;
            profile.network_tracks_lock_status = data.network_tracks_lock_status;
        }
    }
}
