using UnityEngine;

/// <summary>
/// Receives triggers passed on by OnTriggerEnterListener2D, with the object that was entered.
/// </summary>
public interface IOnTriggerEnter2D
{
    void MyOnTriggerEnter2D(Collider2D other, GameObject sender);
}
