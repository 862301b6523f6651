/*
 * Ends the level when the player first enters this trigger: it freezes the jelly's physics and
 * emits LEVEL_COMPLETED once.
 */
using UnityEngine;

public class Door : MonoBehaviour
{
    private bool triggered;
    
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (triggered)
        {
            return;
        }

        // Tripped by the first player-tagged collider to enter; any later entries return at once,
        // so the event fires only once.
        if (other.CompareTag(TagManager.TAG_PLAYER))
        {
            triggered = true;
            // The jelly component is looked up on the parent of the collider that entered, so that
            // collider must have a parent transform.
            var jelly = other.transform.parent.GetComponent<Jelly>();
            
            if (jelly != null)
            {
                jelly.Freeze();
            }
            
            TigerForge.EventManager.EmitEvent(TigerForge.EventManager.LEVEL_COMPLETED);
        }
    }
}
