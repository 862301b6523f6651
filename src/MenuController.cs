/*
 * Main menu: registers itself on GameManager, starts the game scene from the play button, and
 * quits from the second button or on Escape.
 */
using UnityEngine.UI;
using UnityEngine;

public class MenuController : MonoBehaviour
{
    [SerializeField]
    private Button btPlay;
    [SerializeField]
    private Button btSettings;

    private void Start()
    {
        GameManager.Instance.menuController = this;

        btPlay.onClick.AddListener(StartGame);
        btSettings.onClick.AddListener(ExitGame);
    }

    private void StartGame()
    {
        // force skips the loading-scene check in GameManager.StartGame.
        GameManager.Instance.StartGame(true);
    }

    private void ExitGame()
    {
        Application.Quit();
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }
    }
}
