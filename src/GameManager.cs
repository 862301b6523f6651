/*
 * Keeps one persistent game-wide instance that holds the shared managers, loads saved data and
 * level storage, and switches scenes. The first instance claims the static Instance, initializes
 * localization, adds a SaveManager and survives scene loads, while a later instance destroys its
 * own object. Scene controllers register themselves in its public fields.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;

public class GameManager : MonoBehaviour
{
    public static GameManager Instance { get; private set; }

    [Header("Аудио менеджер")]
    public AudioManager audioManager;
    
    [HideInInspector]
    public MenuController menuController;
    [HideInInspector]
    public GameController gameController;

    [HideInInspector]
    public SaveManager saveManager;

    [HideInInspector]
    public GameDataStorage gameData;

    [HideInInspector]
    public LevelsStorage levelsStorage;
    

    [SerializeField]
    public LevelDataSO[] levels;

    private static int secretPart1 = 2026;
    private static int secretPart2 = 3;
    private static int secretPart3 = 16;
    /// <summary>
    /// Key string built from the three static parts and passed to both storage loads.
    /// </summary>
    private string secret = $"{secretPart1}{secretPart3}{secretPart2}";


    private void Awake()
    {
        // Caps the frame rate at 60 and keeps the screen awake for the whole session.
        Application.targetFrameRate = 60;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        if (Instance == null)
        {
            Instance = this;

            LiteLocalization.Init();

            saveManager = gameObject.AddComponent<SaveManager>();

            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }

        LoadStorages();

        ShowMainMenu();
    }

    private void LoadStorages()
    {
        // The storages are created once per component and then loaded with the key.
        if (gameData == null)
        {
            gameData = new GameDataStorage();
            levelsStorage = new LevelsStorage();
        }

        gameData.Load(secret);
        levelsStorage.LoadLevels(secret);
    }

    public void ShowMainMenu(bool force = false)
    {
        // Without force, the menu loads only from the loading scene. GameController's Escape
        // handler passes true to bypass that check.
        if (force || SceneManager.GetActiveScene().name.Equals(TagManager.TAG_LOADING_SCENE))
            LoadScene(TagManager.TAG_LOAD_PHOTO_SCENE);
    }

    public void StartGame(bool force = false)
    {
        if (force || SceneManager.GetActiveScene().name.Equals(TagManager.TAG_LOADING_SCENE))
            LoadScene(TagManager.TAG_GAME_SCENE);
    }

    public void RestartLevel()
    {
        LoadScene(TagManager.TAG_GAME_SCENE);
    }

    public void LoadScene(string sceneName, float duration = 0.1f)
    {
        // Durations under 0.1 load at once. The default of 0.1 and anything longer wait through a
        // DOTween delayed call.
        if (duration < 0.1f)
        {
            SceneManager.LoadScene(sceneName, LoadSceneMode.Single);
            return;
        }

        DOVirtual.DelayedCall(duration, () => {
            SceneManager.LoadScene(sceneName, LoadSceneMode.Single);
        });
    }

    public LevelDataSO GetLevelDataByID(int levelID)
    {
        LevelDataSO foundLevelData = null;

        // A linear scan returns the first level with a matching ID, or null when none matches.
        foreach (var levelData in levels)
        {
            if (levelData.levelID == levelID)
            {
                foundLevelData = levelData;
                break;
            }
        }

        return foundLevelData;
    }
}
