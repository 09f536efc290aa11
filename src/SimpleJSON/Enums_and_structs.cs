using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public struct CameraViewData
{
    public Transform start_pos;
    public Transform look_pos;
}

[System.Serializable]
public struct Car_Skin
{
    public Texture body;
    public Texture logo;
}

[System.Serializable]
public struct CharactersAudio
{
    public string name;
    public AudioClip victory;
    public AudioClip hit;
}

[System.Serializable]
public struct Characters_Stats
{
    public string name;
    public int weight;
    public int break_force;
    public float down_force;
    public float sound_pitch_min;
    public float sound_pitch_max;
}

[System.Serializable]
public struct ColorFPS
{
    public string name;
    /// <summary>
    /// Minimum frame rate at which this color is shown.
    /// </summary>
    public int min_fps_value;
    public Color fps_color;
}

[System.Serializable]
public struct Cup
{
    /// <summary>
    /// Track indices, played in this order within the cup.
    /// </summary>
    public int first_track;
    public int second_track;
    public int third_track;
}

[System.Serializable]
public struct Cup_Sprites
{
    public string name;
    public Sprite gold;
    public Sprite silver;
    public Sprite bronze;
    public Sprite brass;
}

[System.Serializable]
public struct Engines_Stats
{
    public string name;
    public int max_speed;
    public int acceleration;
    public float items_max_speed;
    public float items_max_acceleration;
    public float sound_pitch_min;
    public float sound_pitch_max;
}

[System.Serializable]
public struct GasShopUI
{
    public string element_name;
    public Text gas_ammount;
    public Text price;
    public Button buy_button;
}

[System.Serializable]
public struct IA_Level_Per_Cups
{
    public string name;

    /// <summary>
    /// These Range attributes limit only Inspector editing; nothing here keeps min at or below max,
    /// so readers must handle a swapped pair.
    /// </summary>
    [Range(1,12)]
    public int wheels_min_range;
    [Range(1,12)]
    public int wheels_max_range;

    [Range(1,9)]
    public int engines_min_range;
    [Range(1,9)]
    public int engines_max_range;

    [Range(0,4)]public float steer_angle_stiffness;
    [Range(0,4)]public float break_force_stiffness;

}

[System.Serializable]
public struct Items_UI
{
    public string item_name;
    public List<Sprite> items_sprites;
}

[System.Serializable]
public enum MessageStatus
{
    /// <summary>
    /// RESULT_OK is -1 and the error codes run from 1, so code that treats any positive value as
    /// failure sorts these correctly; values are not in declaration order.
    /// </summary>
    RESULT_OK = -1,
    RESULT_ERROR_GENERIC_FAILURE = 1,
    RESULT_ERROR_NO_SERVICE = 4,
    RESULT_ERROR_NULL_PDU = 3,
    RESULT_ERROR_RADIO_OFF = 2,
    RESULT_USER_CANCELLED = 5,
    /// <summary>
    /// RESULT_CANCELED is an alias with the same value 5, so a switch cannot have separate cases
    /// for it and RESULT_USER_CANCELLED.
    /// </summary>
    RESULT_CANCELED = RESULT_USER_CANCELLED,
    RESULT_ERROR_SHORT_CODE_NOT_ALLOWED = 7,
    RESULT_ERROR_SHORT_CODE_NEVER_ALLOWED = 8,
}

[System.Serializable]
public struct ProfileData
{
    public string profile_name;		/* Nombre del perfil que se elijio */
    public string profile_user;
    public string profile_pin;
    /// <summary>
    /// Profile state is kept as a plain int with values 0, 1 and 2 rather than an enum.
    /// </summary>
    public int profile_state;		/* Estados del perfil( 0 , es nuevo, 1 Incompleto, 2 Completo */

    public int selected_character;

    public string car_skin;			/* Color del carro elegido por el jugador */
    public int car_wheels;			/* Ruedas del carro elegidos por el jugador */
    public int car_engine;			/* Engine del carro elegido por el jugador */

    public List<TTRecord> tt_record_time;

    public int points;

    public int gas;

    /// <summary>
    /// Each lock list is indexed the same way as the list of skins, wheels, engines, cups or tracks
    /// it guards, so its length must match that list.
    /// </summary>
    public List<bool> car_skin_lock_status;
    public List<bool> wheels_lock_status;
    public List<bool> engines_lock_status;
    public List<bool> cups_lock_status;
    public List<bool> tracks_lock_status;
    public List<bool> network_tracks_lock_status;
}

[System.Serializable]
public struct Race_Car_Data
{
    /// <summary>
    /// Two cars may share a character, so this id tells them apart.
    /// </summary>
    public int id;                      //ID del jugador para diferenciar los dobles personajes
    public bool is_ai_player;           //Nos indica si el objeto con este script es una IA o no

    public int selected_character;      //El personaje seleccionado, que lo definira el perfil de player o un random en caso de la IA
    public int car_skin_list;           //En que posicion de la lista de skins se guarda el skin actual
    public int car_skin_pos;            //Posicion del skin en la lista de skins
    public int car_wheels_id;           //Posicion de las ruedas en la lista de ruedas a utilizar
    public int car_engine_id;           //Posicion del engine en la lista de engines a utilizar

    public int car_start_pos;           //Posicion para la corrida inicial
    public int car_points_ammount;      //Cantidad de puntos que tiene el coche, aumenta conforme se progresa en la carrera
}

[System.Serializable]
public struct ShopStruct
{
    public string name;
    /// <summary>
    /// Amount is read only for gas entries; other shop entries leave it unused.
    /// </summary>
    [Tooltip("Only for Gas")]
    public int ammount;
    public int price;
}

[System.Serializable]
public struct Wheels_Stats
{
    public string name;
    public int steer_angle;
    public float sideway_stiffness;
    public float sound_pitch_min;
    public float sound_pitch_max;
}

[System.Serializable]
public struct Item_Per_Positions
{
    public ItemType item;
    /// <summary>
    /// Probability is clamped to 1..100 only in the Inspector; values set from code are not
    /// checked, and the entries in one list are not forced to add up to 100.
    /// </summary>
    [Range(1,100)]
    public int probability;
}

[System.Serializable]
public struct Car_Down_Force
{
    public string name;
    /// <summary>
    /// Down force used normally, and the value used while an item is active.
    /// </summary>
    public float normal;
    public float item;

}

public enum RoadComplexity
{
    Passable,
    Impassable
}

public enum KKGraphicsQuality
{
    VERY_LOW,
    LOW,
    MEDIUM,
    HIGH,
    VERY_HIGH
}

public enum PointsUpdateMode
{
    FIRST,
    ADD,
    DEL
}

public enum RaceMode
{
    SinglePlayer,
    TimeTrial,
    MultiPlayer
}

public enum ViewType
{
    NONE,
    BACK_VIEW,
    FRONT_VIEW
}

public enum TypeDifficulty
{
    Easy,
    Normal,
    Hard
}

public enum ItemType
{
    /// <summary>
    /// NULL is -1 so that 0 stays a real item; an unset ItemType field defaults to BOMBA, not NULL.
    /// </summary>
    NULL = -1,
    /* Items de caja */
    BOMBA = 0,
    MELON = 1,
    COCO = 2,
    IMAN = 3,
    CAMPO_DE_FUERZA = 4,
    PINNA = 5,
    VELOCIMETRO = 6,
    CAJA = 7,
    MANCHA_DE_ACEITE = 8,
    /* Items multiples */
    COCO_MULTIPLE = 9,
    MELON_MULTIPLE = 10,
    VELOCIMETRO_MULTIPLE = 11,
    MANCHA_DE_ACEITE_MULTIPLE = 12
}

public enum SupportPosition
{
    LEFT, CENTER, RIGHT, BASE, BOMB
}

public interface ITestInterface
{
    void OnSpawn();
    void OnWallDestroy();
}

internal struct RaceTime
{
    public string formated_time;

    public int minutes;
    public int seconds;
    public int milliseconds;
    /// <summary>
    /// Total kept alongside the split minutes, seconds and milliseconds; both must be updated
    /// together.
    /// </summary>
    public int total_time;
}

internal enum CarDriveType
{
	FrontWheelDrive,
	RearWheelDrive,
	FourWheelDrive
}

internal enum SpeedType
{
	MPH,
	KPH
}

namespace SimpleJSON
{
    public enum JSONTextMode
    {
        Compact,
        Indent
    }
}
