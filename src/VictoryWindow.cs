/*
 * Plays the win sequence for a level and leads on to the next one. Show first advances the saved
 * level with NextLevel and writes it to storage at once, so the progress is kept even if the
 * button is never pressed. It then fades in the blocking image over one second, eases the panel up
 * over 0.4 s, and only then reveals the next-level button. That button calls
 * GameManager.StartGame(true).
 */
using DG.Tweening;
using TigerForge;
using UnityEngine;
using UnityEngine.UI;
using YG;

public class VictoryWindow : MonoBehaviour
{

    [SerializeField] private Image block;
    [SerializeField] private RectTransform starsPanel;

    [Header("Buttons")]
    [SerializeField] private Button btNextLevel;   

    [Header("Animations")]
    [SerializeField] private float starsPanelStartY = -420;
    [SerializeField] private float starsPanelEndY = -200;
    [SerializeField] private Ease easeMoveStars = Ease.OutCubic;

    private int levelId;

    public void Show(int starsCount)
    {
        gameObject.SetActive(true);
        // Captured before NextLevel changes currentLevelID.
        levelId = GameManager.Instance.gameData.data.currentLevelID;

        // refresh next level
        GameManager.Instance.gameData.NextLevel();
        GameManager.Instance.gameData.Save(true);

        btNextLevel.gameObject.SetActive(false);

        // A 0.01 s tween acts as an instant reset to the start height.
        starsPanel.DOAnchorPosY(starsPanelStartY, 0.01f);

        block.gameObject.SetActive(true);
        Color curColor = block.color;
        block.color = curColor.SetAlpha(0);
        block.DOColor(curColor, 1f).onComplete = () =>
        {           
            gameObject.SetActive(true);
            MoveCongrats();
        };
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
        btNextLevel.gameObject.SetActive(true);

        InitButtons();
    }

    /// <summary>
    /// The listener is removed before it is added, so repeated showings call StartGame once per
    /// click.
    /// </summary>
    void InitButtons()
    {       
        btNextLevel.onClick.RemoveListener(NextLevel);
        btNextLevel.onClick.AddListener(NextLevel);
    }   

    void NextLevel()
    {
        GameManager.Instance.StartGame(true);
    }
}
