/*
 * Forwards this object's 2D collisions to the assigned listener; nothing happens while none is
 * set.
 */
using UnityEngine;

public class OnCollisionEnterListener2D : MonoBehaviour
{
	public IOnCollisionEnter2D listener;

	void OnCollisionEnter2D(Collision2D coll)
	{
		if (listener != null)
		{
			listener.OnCollisionEnter2D(coll);
		}
	}
}
