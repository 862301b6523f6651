/*
 * Runs a timed entry sequence for a window whose only action is restarting. The panel is snapped
 * to its start height, the blocking image fades back to its own color over one second, and the
 * panel then eases up over 0.4 s. Only after that does the restart button appear and receive its
 * click handler, which calls GameManager.StartGame(true). While shown, the window listens for
 * HIDE_LOSE_WINDOW so it can hide itself.
 */
using DG.Tweening;
using TigerForge;
using UnityEngine;
using UnityEngine.UI;
using YG;

public class NoArrowsWindow : MonoBehaviour
{

    [SerializeField] private Image block;
    [SerializeField] private RectTransform starsPanel;

    [Header("Buttons")]
    [SerializeField] private Button btRestart;   

    [Header("Animations")]
    [SerializeField] private float starsPanelStartY = -420;
    [SerializeField] private float starsPanelEndY = -200;
    [SerializeField] private Ease easeMoveStars = Ease.OutCubic;

    private int levelId;

    public void Show()
    {
        gameObject.SetActive(true);
        levelId = GameManager.Instance.gameData.data.currentLevelID;

        btRestart.gameObject.SetActive(false);

        // A 0.01 s tween acts as an immediate move to the start height.
        starsPanel.DOAnchorPosY(starsPanelStartY, 0.01f);

        block.gameObject.SetActive(true);
        Color curColor = block.color;
        block.color = curColor.SetAlpha(0);
        block.DOColor(curColor, 1f).onComplete = () =>
        {           
            gameObject.SetActive(true);
            MoveCongrats();
        };

        // Each Show subscribes again. Hide deactivates the object, which runs OnDisable and
        // removes the listener, so a hide-then-show cycle does not stack listeners.
        EventManager.StartListening(EventManager.HIDE_LOSE_WINDOW, Hide);
    }

    private void OnDisable()
    {
        EventManager.StopListening(EventManager.HIDE_LOSE_WINDOW, Hide);
    }

    void Hide()
    {
        gameObject.SetActive(false);
    }

    void MoveCongrats()
    {
        starsPanel.DOAnchorPosY(starsPanelEndY, 0.4f).SetEase(easeMoveStars)
            .onComplete = () =>
           {
               ShowButtons();
           };        
    }

    void ShowButtons()
    {
        btRestart.gameObject.SetActive(true);

        InitButtons();
    }

    /// <summary>
    /// The listener is removed before it is added, so a reused window calls StartGame once per
    /// click.
    /// </summary>
    void InitButtons()
    {       
        btRestart.onClick.RemoveListener(RestartLevel);
        btRestart.onClick.AddListener(RestartLevel);
    }   

    void RestartLevel()
    {
        GameManager.Instance.StartGame(true);
    }
}
