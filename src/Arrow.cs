/*
 * Keeps a fired arrow pointing along its velocity. On hitting an Enemy-tagged collider, it pins
 * itself to that object and plays the enemy scream. Rotation only runs after SetFired.
 */
using UnityEngine;

public class Arrow : MonoBehaviour
{
    Rigidbody2D _rb;
    bool _rbChecked;

    Rigidbody2D Rb
    {
        get
        {
            // Retries GetComponent on each access until a body is found, then keeps returning the
            // cached one.
            if (!_rbChecked)
            {
                _rb = GetComponent<Rigidbody2D>();
                if (_rb != null)
                    _rbChecked = true;
            }
            return _rb;
        }
    }

    bool fired;

    public void SetFired() => fired = true;

    void FixedUpdate()
    {
        if (!fired) return;

        Rigidbody2D rb = Rb;
        if (rb != null)
        {
            // Below a speed of 0.1 (squared 0.01), the last rotation is kept.
            if (rb.linearVelocity.sqrMagnitude > 0.01f)
            {
                float angle = Mathf.Atan2(rb.linearVelocity.y, rb.linearVelocity.x) * Mathf.Rad2Deg;
                rb.rotation = angle;
            }
        }
    }

    void OnCollisionEnter2D(Collision2D other)
    {
        if (!other.collider.CompareTag("Enemy")) return;

        var col = GetComponent<Collider2D>();
        if (col != null) col.enabled = false;

        Rigidbody2D rb = Rb;
        if (rb != null)
        {
            rb.linearVelocity = Vector2.zero;
            rb.bodyType = RigidbodyType2D.Kinematic;
            rb.simulated = false;
        }

        // Once parented and unsimulated, the arrow moves with the hit object; Destroy(this)
        // removes only this component, after two seconds.
        transform.SetParent(other.transform);
        Destroy(this, 2f);

        GameManager.Instance.audioManager.PlayEnemyScream();
    }
}
