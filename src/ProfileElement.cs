/*
 * Holds one player profile's data and its list button; selecting it highlights its button, hides
 * the others' highlights and tells ProfileManager which index is selected.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ProfileElement : MonoBehaviour
{
	/// <summary>
	/// Matches by reference against ProfileManager's list, so the stored index is this element's
	/// position; if the element is absent, every highlight is hidden and nothing is selected,
	/// though the click sound still plays.
	/// </summary>
	public void SelectProfile()
	{
		for (int i = 0; i < ProfileManager.instance.profile_list.Count; i++)
		{
			if (ProfileManager.instance.profile_list[i] == this)
			{
				// Alpha 255 shows the highlight while the others get alpha 0; selected_profile is
				// set before GetProfileData runs.
				ProfileManager.instance.profile_list[i].profile_button_image.color = new Color32(byte.MaxValue, byte.MaxValue, 225, byte.MaxValue);
				ProfileManager.instance.selected_profile = i;
				ProfileManager.instance.GetProfileData();
			}
			else
			{
				ProfileManager.instance.profile_list[i].profile_button_image.color = new Color32(byte.MaxValue, byte.MaxValue, 225, 0);
			}
		}
		AudioManager.instance.PlayButtonSound(0);
	}

	[Header("Profile Data Configuration")]
	[Space(5f)]
	public Text profile_name;

	public Image profile_button_image;

	public string player_name;

	public string player_user;

	public string player_pin;

	public int player_state;

	public int selected_character;

	public string car_skin;

	public int car_wheels;

	public int car_engine;

	public int points;

	public int gas;

	public List<bool> car_skin_lock_status;

	public List<bool> wheels_lock_status;

	public List<bool> engines_lock_status;

	public List<bool> cups_lock_status;

	public List<bool> tracks_lock_status;

	public List<bool> network_tracks_lock_status;

	public List<TTRecord> tt_record_time = new List<TTRecord>();
}
