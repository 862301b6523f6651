/*
 * Fills the loading screen's localized text and version label, then spawns the GameManager prefab,
 * whose own startup moves on to the next scene.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadingController : MonoBehaviour
{
    [SerializeField] 
    private Image loadingImage;
    [SerializeField] 
    private TextMeshProUGUI loadingLabel;
    [SerializeField]
    private TextMeshProUGUI versionLabel;

    [SerializeField]
    private GameManager gameManagerPrefab;

    void Start()
    {
        // Localization starts here because this code runs before the GameManager below is created.
        LiteLocalization.Init();

        if (loadingLabel != null)
        {
            loadingLabel.text = LiteLocalization.Loading();
        }

        if (versionLabel != null)
        {
            versionLabel.text = $" {Application.version}";
        }

        LoadGameManager();
    }

    private void LoadGameManager()
    {
        Instantiate(gameManagerPrefab);
    }
}
