/*
 * Shows or hides a tutorial label in response to the UPDATE_TUTOR and HIDE_TUTOR events. The text
 * is the localized line for the step index stored on the current GameController.
 */
using UnityEngine;
using TMPro;
using TigerForge;

public class HelperController : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI labelHelper;

    private void Start()
    {
        EventManager.StartListening(EventManager.UPDATE_TUTOR, UpdateText);
        EventManager.StartListening(EventManager.HIDE_TUTOR, HideText);
    }

    private void OnDestroy()
    {
        EventManager.StopListening(EventManager.UPDATE_TUTOR, UpdateText);
        EventManager.StopListening(EventManager.HIDE_TUTOR, HideText);

    }

    private void UpdateText()
    {
        int index = GameManager.Instance.gameController.tutorTextIndex;
        // An index of -1 hides the label instead of asking for text.
        if (index == -1)
        {
            HideText();
            return;
        }

        labelHelper.gameObject.SetActive(true);
        labelHelper.text = LiteLocalization.Tutor(index);
    }

    private void HideText()
    {
        labelHelper.gameObject.SetActive(false);
    }
}
