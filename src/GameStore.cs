/*
 * Holds the game's scene-assigned data in one object reachable through a static field. Awake keeps
 * the first GameStore to wake as that field's value and destroys the GameObject of any later copy,
 * so only one set of tables stays reachable through it.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's data, set in the scene: prefabs, textures, stats tables and the item tables per race
/// position.
/// </summary>
public class GameStore : MonoBehaviour
{
    /// <summary>
    /// Stays null until the first GameStore's Awake runs, so reading it earlier gives no tables.
    /// </summary>
    public static GameStore instance;

    [Header("Prefabs")]
    public GameObject car_prefab;
    public GameObject car_ai_prefab;
    public GameObject[] items_prefab;           //En el orden de ItemType
    public GameObject[] characters_prefabs;
    public GameObject mini_map_player_indicator;
    public GameObject mini_map_ai_indicator;
    public GameObject skid_trails_on_road_prefab;

    [Header("Textures")]
    public Car_Skin[] car_snb_textures;
    public Car_Skin[] car_international_textures;
    public Car_Skin[] car_champions_textures;
    public Car_Skin[] car_cuban_textures;
    public Texture[] car_wheels_textures;

    [Header("Stats")]
    public Characters_Stats[] character_stats;
    public Engines_Stats[] engines_stats;
    public Wheels_Stats[] wheels_stats;
    public Wheels_Stats[] user_wheels_stats;
    public Car_Down_Force[] down_force_per_levels;  //Por pista: build index - 1
    public IA_Level_Per_Cups[] ia_level_per_cups;   //Por copa

    [Header("UI and Shop")]
    public Sprite[] loading_backgrounds;
    public int[] points_shop;                   //Puntos que da cada compra

    [Header("Items per race position")]
    public List<Item_Per_Positions> first_pos_items = new List<Item_Per_Positions>();
    public List<Item_Per_Positions> second_pos_items = new List<Item_Per_Positions>();
    public List<Item_Per_Positions> third_pos_items = new List<Item_Per_Positions>();
    public List<Item_Per_Positions> fourth_pos_items = new List<Item_Per_Positions>();
    public List<Item_Per_Positions> fifth_pos_items = new List<Item_Per_Positions>();
    public List<Item_Per_Positions> sixth_pos_items = new List<Item_Per_Positions>();
    public List<Item_Per_Positions> seventh_pos_items = new List<Item_Per_Positions>();
    public List<Item_Per_Positions> eighth_pos_items = new List<Item_Per_Positions>();

    [Header("Race")]
    public List<Race_Car_Data> race_cars_data = new List<Race_Car_Data>();

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            // This removes the duplicate's whole GameObject, along with any other components on
            // it, while the first instance's tables stay in use.
            Destroy(gameObject);
        }
    }
}
