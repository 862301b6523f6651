using UnityEngine;

/// <summary>
/// Receives 2D collisions passed on by OnCollisionEnterListener2D from child objects.
/// </summary>
public interface IOnCollisionEnter2D
{
    void OnCollisionEnter2D(Collision2D other);
}
