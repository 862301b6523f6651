/*
 * Collects the names the game looks up at run time: scene names, PlayerPrefs keys, object tags,
 * layer names, leaderboard IDs and flag keys, plus the integer YG_REWARD_AD. Only
 * GPGS_Leaderboard1 is a const; the others are static fields, so they cannot serve as switch case
 * labels.
 */
using UnityEngine;
using TigerForge;

public class TagManager
{
    public const string GPGS_Leaderboard1 = "YOUR_GPGS_LEADERBOARD_ID";

    public static string TAG_LOADING_SCENE = "LoadingScene";
    public static string TAG_LOAD_PHOTO_SCENE = "LoadPhotoScene";
    public static string TAG_GAME_SCENE = "GameScene";

    public static string PREF_KEY_MUSIC_VOLUME = "PREF_KEY_MUSIC_VOLUME";
    public static string PREF_KEY_SOUND_VOLUME = "PREF_KEY_SOUND_VOLUME";

    public static string TAG_PLAYER = "Player";
    public static string TAG_STAR = "Star";

    public static string LAYER_ANIMALS = "Animals";
    public static string LAYER_SPAWN = "Spawn";

    public static string LAYER_UI = "UI";

    public static string LAYER_GROUND = "GROUND";

    public static string YG_LEADERBOARD1 = "LB1";

    public static string YG_FLAG_TIME_AD = "TIME_AD";
    public static int YG_REWARD_AD = 1;
    public static string FLAG_SHOW_ADS = "show_ads";
    public static string FLAG_TIME_AD = "time_ad";
}
