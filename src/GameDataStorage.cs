/*
 * Keeps the player's progress and settings in one serializable GameData object and stores it as a
 * single JSON string under the key "json" in an EasyFileSave file. Load should run first, because
 * it stores the secret that Save later passes back. When saver.Load reports failure, Load falls
 * back to a fresh GameData. The gameplay methods only change fields in memory, and nothing is
 * written until Save is called, as Reset and ResetHighscore do. Highscore changes raise
 * UPDATE_HIGHSCORE_TEXT_UI so the UI can refresh.
 */
using System;
using UnityEngine;
using TigerForge;
using YG;

public class GameDataStorage
{
    private static string FILE_NAME = "game_data";
    private static string PREFS_JSON = FILE_NAME + "json";

    [Serializable]
    public class GameData
    {
        public int money = 0; // текущая валюта/очки/монеты
        public int moneyAllTime = 0; // всего монет 
        public int highscore = 0; // рекорд
        public int score = 0;
        public int currentLevelID = 1; // текущий уровень
        public float musicVolume = 0.25f; // громкость музыки
        public float soundVolume = 0.5f; // громкость звуков
    }

    public GameData data = new GameData(); // данные по умолчанию
    
    public int rateSend = 0;

    private string secret;

    private bool cryptPrefs = false;

    public void Load(string secret)
    {
        this.secret = secret;

        EasyFileSave saver = new EasyFileSave(FILE_NAME);

        if (saver.Load(secret))
        {
            string json = saver.GetString("json", "");
            // An empty or unparsable string leaves data at fresh defaults, not at the values it
            // held before.
            FillDataFromJson(json);

            saver.Dispose();
        }
        else
        {
            data = new GameData();
        }

        EventManager.EmitEvent(EventManager.UPDATE_HIGHSCORE_TEXT_UI);
    }
   
    void CheckDataFromYandexCloud()
    {
    }

    public void FillDataFromJson(string json)
    {
        GameData dataFromJson = ParseJson(json);
       
        if (dataFromJson != null)
        {
            data = dataFromJson;
        }
        else
        {
            data = new GameData();
        }
    }

    /// <summary>
    /// Advances currentLevelID, and when GameManager has no level data for the new ID it wraps to
    /// level 2, not 1. For example, with levels up to 5, ID 5 becomes 6, nothing is found, and it
    /// is set to 2.
    /// </summary>
    public void NextLevel()
    {
        data.currentLevelID++;
        if (GameManager.Instance.GetLevelDataByID(data.currentLevelID) == null)
            data.currentLevelID = 2;
    }

    public void Reset()
    {
        data.score = 0;
        data.highscore = 0;

        Save(true);
    }

    public void ResetScore()
    {
        data.score = 0;        
    }

    public void AddMoney(int value)
    {
        data.money += value;
        data.moneyAllTime += value;
    }

    public bool SpendMoney(int value)
    {
        // Refuses without any change when the balance is short. Spending exactly the current money
        // is allowed and leaves 0.
        if (data.money < value)
            return false;

        data.money -= value;
        return true;
    }

    public void AddScore(int pointsAdd)
    {
        data.score += pointsAdd;

        // The event fires only when the score rises strictly above the record, so matching the old
        // record stays silent.
        if (data.score > data.highscore)
        {
            data.highscore = data.score;
            EventManager.EmitEvent(EventManager.UPDATE_HIGHSCORE_TEXT_UI);
        }
    }

    public bool IsNewHighscore(int newScore)
    {
        return newScore >= data.highscore;
    }

    public bool UpdateHighscore()
    {
        if (IsNewHighscore(data.score))
        {
            data.highscore = data.score;
            return true;
        }

        return false;
    }

    public void ResetHighscore()
    {
        data.highscore = 0;
        Save(true);
    }

    /// <summary>
    /// The whole data object is rewritten each time, using the secret stored by Load; before Load
    /// runs, that field is null.
    /// </summary>
    public void Save(bool saveCloud = false)
    {
        string json = JsonUtility.ToJson(data);

        EasyFileSave saver = new EasyFileSave(FILE_NAME);
        saver.Add("json", json);
        saver.Save(secret);
        saver.Dispose();
    }

    void YandexSaveData(string json)
    {
    }

    public static GameData ParseJson(string json, bool needEncrypt = false)
    {
        if (json.Length == 0)
            return null;

        // Text that does not begin with a brace is treated as encrypted and decrypted first, even
        // when needEncrypt is false.
        if (needEncrypt || !json.StartsWith("{"))
        {
            json = EncryptionHelper.Decrypt(json);
        }

        GameData dataFromJson = null;
        try
        {
            dataFromJson = JsonUtility.FromJson<GameData>(json);
        }
        catch (Exception e)
        {
            // Parse errors are logged and swallowed, so callers receive null instead of an
            // exception.
            Debug.LogError(e.Message + "\n" + e.StackTrace);
        }

        return dataFromJson;
    }

    public string GetJson()
    {
        return JsonUtility.ToJson(data);
    }
}
