/*
 * Tracks one level's progress (arrows used, enemies killed, stars collected and the tutorial step)
 * and shows it in the UI: the arrows label, the hint panel, and the win or lose window. Start
 * registers this instance on GameManager so other objects can report to it, and subscribes to
 * event-manager messages that OnDestroy unsubscribes in matching pairs. Arrow limits and enemy
 * counts come from the level data for the saved current level ID.
 */
using UnityEngine;
using DG.Tweening;
using TigerForge;
using UnityEngine.UI;
using TMPro;

public class GameController : MonoBehaviour
{
    [Header("Help")]
    [SerializeField] private GameObject hintPanel;
    [SerializeField] private Text labelHint;
    [SerializeField] private Text labelArrowsCount;

    [Header("UI")]
    [SerializeField]
    private Button btPause;
    [SerializeField]
    private VictoryWindow winWindow;
    [SerializeField]
    private NoArrowsWindow loseWindow;
    [SerializeField]
    private PauseWindow pauseWindow;


    public int levelIndex = 0;

    [HideInInspector]
    public int lives = 3;
    [HideInInspector]
    public int starsCollected = 0;
    [HideInInspector]
    public int enemyKilled;
    [HideInInspector]
    public int arrowsUsed = 0;

    /// <summary>
    /// A value of -1 means no tutorial step, and the helper label hides itself on it.
    /// </summary>
    [HideInInspector]
    public int tutorTextIndex = -1;

    [HideInInspector]
    public bool levelCompleted = false;
    [HideInInspector]
    public bool noArrows = false;

    private void Start()
    {
        GameManager.Instance.gameController = this;
        EventManager.StartListening(EventManager.UPDATE_UI, UpdateUI);
        EventManager.StartListening(EventManager.HIDE_TUTOR, HideHint);
        EventManager.StartListening(EventManager.UPDATE_UI, UpdateArrowsText);
        EventManager.StartListening(EventManager.LEVEL_COMPLETED, LevelCompleted);
        btPause.onClick.AddListener(ShowPause);
        ShowHint();
        GameManager.Instance.audioManager.PlayBackMusic();
    }

    private void ShowHint()
    {
        // Only a level index of 0 or below shows the tutorial hint.
        if(levelIndex > 0)
        {
            hintPanel.gameObject.SetActive(false);
            return;
        }

        hintPanel.gameObject.SetActive(true);
        labelHint.text = LiteLocalization.Jam10TutorGame1();
    }

    private void UpdateArrowsText()
    {
        int currentLevelID = GameManager.Instance.gameData.data.currentLevelID;
        int arrowsMax = GameManager.Instance.GetLevelDataByID(currentLevelID).arrowsCount;

        // With 5 arrows allowed and 2 used, the label reads "3/5".
        int arrowsLeft = arrowsMax - arrowsUsed;

        labelArrowsCount.text = $"{arrowsLeft}/{arrowsMax}";
    }

    private void HideHint()
    {
        hintPanel.gameObject.SetActive(false);
    }

    private void ShowPause()
    {
        pauseWindow.Show();
    }

    private void OnDestroy()
    {
        EventManager.StopListening(EventManager.UPDATE_UI, UpdateUI);
        EventManager.StopListening(EventManager.HIDE_TUTOR, HideHint);
        EventManager.StopListening(EventManager.UPDATE_UI, UpdateArrowsText);
        EventManager.StopListening(EventManager.LEVEL_COMPLETED, LevelCompleted);
    }

    private void UpdateUI()
    {
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            GameManager.Instance.ShowMainMenu(true);
        }
    }

    public void ArrowUsed()
    {
        arrowsUsed++;

        int currentLevelID = GameManager.Instance.gameData.data.currentLevelID;
        int arrowsMax = GameManager.Instance.GetLevelDataByID(currentLevelID).arrowsCount;
        // The limit fires as the last allowed arrow is counted. With a limit of 3, the third call
        // starts the lose countdown.
        if (arrowsMax<= arrowsUsed)
        {
            NoArrows();
        }

        UpdateArrowsText();
    }

    public void EnemyKilled()
    {
        enemyKilled++;

        int currentLevelID = GameManager.Instance.gameData.data.currentLevelID;
        LevelDataSO levelData =  GameManager.Instance.GetLevelDataByID(currentLevelID);

        // Once kills reach the level's enemy count, the level is won. The same method also runs on
        // the LEVEL_COMPLETED event.
        if(enemyKilled >= levelData.enemyCount)
        {
            LevelCompleted();
        }
    }

    private void LevelCompleted()
    {
        // A request to hide the lose window goes out before the win window is shown.
        EventManager.EmitEvent(EventManager.HIDE_LOSE_WINDOW);

        levelCompleted = true;
        Debug.Log("OnLevelCompleted!");

        winWindow.Show(starsCollected);
    }

    public void NoArrows()
    {
        Debug.Log("NoArrows!");
        noArrows = true;
        // The lose window waits four seconds that ignore the time scale, so the countdown runs
        // even when the time scale is zero. If the level completes within that time, the loss is
        // dropped.
        DOVirtual.DelayedCall(4, () => {
            if (levelCompleted)
                return;

            loseWindow.Show();
        }, ignoreTimeScale: true);
    }
}
