/*
 * Holds the serializable save data: per-track lap and total record times, audio and input
 * settings, graphics quality and the list of player profiles.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public struct TTRecord
{
    public string lap_01_record_time;
    public string lap_02_record_time;
    public string lap_03_record_time;
    public string total_record_time;
    public string trackBridetiaToken;

    /// <summary>
    /// Because TTRecord is a struct, this fills the fields of the instance it is called on and
    /// returns a copy of that instance. Times are stored as strings.
    /// </summary>
    public TTRecord CreateRecord(string lap_01, string lap_02, string lap_03, string total, string bridetiaToken)
    {
        lap_01_record_time = lap_01;
        lap_02_record_time = lap_02;
        lap_03_record_time = lap_03;
        total_record_time = total;
        trackBridetiaToken = bridetiaToken;
        return (this);
    }
}

[System.Serializable]
public class SaveData
{
    public string saved_date;

    public float music_volume;
    public float fx_volume;

    public bool vibrate = true;
    public bool accelerometer;
    public KKGraphicsQuality graphics_quality = KKGraphicsQuality.MEDIUM;

    public List<ProfileData> profile_data_list = new List<ProfileData>();
    public bool profile_first_time;
    public int timeCounter;
    public int selected_profile = -1;
}
