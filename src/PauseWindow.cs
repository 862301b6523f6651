using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Stops time while shown. The resume button hides it and lets time run again.
/// </summary>
public class PauseWindow : MonoBehaviour
{
    [Header("Buttons")]
    [SerializeField] private Button btResume;

    private void Awake()
    {
        // Awake runs at the first activation, so the listener is added only once.
        btResume.onClick.AddListener(Resume);
    }

    public void Show()
    {
        gameObject.SetActive(true);
        Time.timeScale = 0;
    }

    private void Resume()
    {
        gameObject.SetActive(false);
        Time.timeScale = 1;
    }
}
