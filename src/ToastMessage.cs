/*
 * Shows a short text toast that slides in, waits and fades out. Start parks it off screen and
 * subscribes to SHOW_TOAST. Each event reads the message from EventManager and slides the panel to
 * its shown spot in 0.5 seconds. Hide then waits 3 seconds and fades for 0.4 before parking it
 * again. hideTween acts as the shared busy flag that makes a new toast wait for the current one to
 * leave.
 */
using DG.Tweening;
using TigerForge;
using TMPro;
using UnityEngine;

public class ToastMessage : MonoBehaviour
{
    [SerializeField]
    Canvas canvas;

    /// <summary>
    /// Index 0 is the parking spot MoveOff uses and index 1 the spot Show slides to, so at least
    /// two entries are needed.
    /// </summary>
    [Header("Позиция за экраном и на экране")]
    [SerializeField]
    Transform[] positions;

    TextMeshProUGUI toastText;
    CanvasGroup canvasGroup;

    Tween hideTween;

    void Start()
    {
        toastText = GetComponentInChildren<TextMeshProUGUI>();
        canvasGroup = GetComponent<CanvasGroup>();
        MoveOff();

        EventManager.StartListening(EventManager.SHOW_TOAST, Show, "");
    }

    private void OnDestroy()
    {
        EventManager.StopListening(EventManager.SHOW_TOAST, Show);

        gameObject.SetActive(false);
        DOTween.Kill(gameObject, true);
    }

    void MoveOff()
    {
        transform.position = positions[0].position;
    }

    private void Show()
    {
        if (canvas.worldCamera == null)
        {
            canvas.worldCamera = Camera.main;
        }
        string message = EventManager.GetString(EventManager.SHOW_TOAST);
        Show(message);
    }

    private void Show(string message)
    {
        if (hideTween != null)
        {
            // Completing the wait starts the 0.4-second fade at once; retrying after 0.5 seconds
            // lets that fade clear hideTween first.
            hideTween.Complete(true);

            DOVirtual.DelayedCall(0.5f, () =>
            {
                Show(message);
            });

            return;
        }

        if (message.Length == 0) return;

        toastText.text = message;
        // Brings the group back to full opacity almost instantly after the previous fade to 0.
        canvasGroup.DOFade(1, 0.01f);
        transform.DOMove(positions[1].position, 0.5f)
            .onComplete = Hide;
    }

    void Hide()
    {
        // hideTween is cleared when the fade-out ends, so until then a new toast waits.
        hideTween = DOVirtual.DelayedCall(3, () =>
        {
            canvasGroup.DOFade(0, 0.4f)
                .OnComplete(() =>
                {
                    hideTween = null;
                    MoveOff();

                });
        });
    }
}
