/*
 * Forwards 2D trigger entries to the assigned listener together with this GameObject, so one
 * listener can serve several sources.
 */
using UnityEngine;

public class OnTriggerEnterListener2D : MonoBehaviour
{
    public IOnTriggerEnter2D listener;

    void OnTriggerEnter2D(Collider2D other)
    {
        if (listener != null)
        {
            listener.MyOnTriggerEnter2D(other, this.gameObject);
        }
    }
}
