/*
 * A one-shot trigger that, on the player's first entry, stores its step index on the
 * GameController and emits UPDATE_TUTOR so the helper label shows that step.
 */
using UnityEngine;
using TigerForge;

public class TutorStepTrigger : MonoBehaviour
{
    [SerializeField]
    private int tutorStepIndex = 0;

    private bool  triggered = false;

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (triggered)
            return;

        if (other.gameObject.tag.Equals(TagManager.TAG_PLAYER))
        {
            triggered = true;
            GameManager.Instance.gameController.tutorTextIndex = tutorStepIndex;
            EventManager.EmitEvent(EventManager.UPDATE_TUTOR);
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
    }
}
