/*
 * Moves a patrolling enemy back and forth between two points and handles its death when squashed.
 * Start checks the patrol points and sets the first target. FixedUpdate then steps the body along
 * the x axis and reverses at each end, mirroring the sprite. Die can run only once: it credits
 * crumb-mode time, starts a pulsing hit effect on the renderer's own material and shrinks the
 * enemy away. OnDestroy releases the tween and that material afterward.
 */
using UnityEngine;
using DG.Tweening;

public class CookieEnemy : MonoBehaviour
{
    [Header("Patrol Settings")]
    [SerializeField] private Transform pointA;
    [SerializeField] private Transform pointB;
    
    [Header("Drop")]
    [SerializeField] private float crumbTime = 30f;
    [SerializeField] private float moveSpeed = 2f;
    /// <summary>
    /// When false, Flip leaves the scale alone, so the sprite keeps facing one way while the patrol
    /// still reverses.
    /// </summary>
    [SerializeField] private bool isFlipping = true;


    [Header("Detection")]
    [SerializeField] private LayerMask groundLayer;
    [SerializeField] private Transform groundCheckPoint;
    [SerializeField] private float groundCheckRadius = 0.2f;
    
    private Rigidbody2D rb;
    private Transform currentTarget;
    private bool movingRight = true;
    private Vector2 moveDirection;

    private SpriteRenderer _spriteRenderer;
    private SpriteRenderer spriteRenderer
    {
        get
        {
            if (_spriteRenderer == null)
            {
                _spriteRenderer = GetComponent<SpriteRenderer>();
            }
            return _spriteRenderer;
        }
    }
    
    private Material _effectsMaterial;
    /// <summary>
    /// Reading renderer.material gives this renderer its own material instance, so the hit blend
    /// changes only this enemy. The instance is cached here and destroyed in OnDestroy.
    /// </summary>
    private Material effectsMaterial
    {
        get
        {
            if (_effectsMaterial == null)
            {
                _effectsMaterial = spriteRenderer.material;
            }
            return _effectsMaterial;
        }
    }

    private static readonly int HITEFFECT_ON = Shader.PropertyToID("_HITEFFECT_ON");
    private static readonly int HITEFFECT_BLEND = Shader.PropertyToID("_HitEffectBlend");
    private Tweener hitTweener;
    /// <summary>
    /// Set by Die and never cleared, so any later call to Die returns at once. This also stops
    /// crumb time from being credited twice.
    /// </summary>
    public bool die = false;
    
    void Start()
    {
        rb = GetComponent<Rigidbody2D>();
        
        // Disabling the component also stops FixedUpdate, so Patrol never runs with a missing
        // patrol point.
        if (pointA == null || pointB == null)
        {
            Debug.LogError("Patrol points not assigned!", this);
            enabled = false;
            return;
        }
        
        // The first leg always heads to pointB, matching movingRight = true, so SwitchTarget's
        // alternation starts in step.
        currentTarget = pointB;
        movingRight = true;
    }

    public void Die()
    {
        if (die)
        {
            return;
        }

        die = true;
        // If no TransformationManager is found, the enemy still dies but no crumb time is added.
        TransformationManager transformationManager = Object.FindAnyObjectByType<TransformationManager>();
        if (transformationManager != null)
        {
            transformationManager.AddCrumbModeTime(crumbTime);
        }
        // The blend pulses from 0 to 0.3 and back, with each leg taking 0.8 s, and loops forever
        // (-1). OnDestroy is what kills the tween.
        hitTweener = effectsMaterial.DOFloat(0.3f, HITEFFECT_BLEND, 0.8f).From(0f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
        // After 0.3 s the collider is turned off so the jelly cannot hit it again. The enemy then
        // shrinks to zero over 0.2 s, and only then is it hidden and scheduled for destruction 3 s
        // later.
        DOVirtual.DelayedCall(0.3f, () =>
        {
            GetComponent<Collider2D>().enabled = false;
            transform.DOScale(0, 0.2f).SetEase(Ease.InBack).OnComplete(() =>
            {
                gameObject.SetActive(false);
                Destroy(gameObject, 3f);
                
                // Moves the tutorial from step 2 to step 3 the first time an enemy is squashed
                // during that step; at any other index nothing changes.
                if (GameManager.Instance.gameController.tutorTextIndex == 2)
                {
                    GameManager.Instance.gameController.tutorTextIndex = 3;
                    TigerForge.EventManager.EmitEvent(TigerForge.EventManager.UPDATE_TUTOR);
                }
            });
        });
    }

    private void OnDestroy()
    {
        // The endless hit tween and this renderer's own material copy go with the enemy.
        hitTweener?.Kill();
        if (_effectsMaterial != null) Destroy(_effectsMaterial);
    }

    void FixedUpdate()
    {
        Patrol();
    }

    void Patrol()
    {
        if (currentTarget == null)
        {
            return;
        }

        // Patrol halts once the player has no lives left, leaving the enemy standing where it is.
        if (GameManager.Instance.gameController.lives <= 0)
        {
            return;
        }
        
        // The target keeps the body's current y, so the enemy moves only horizontally, whatever
        // height the patrol points are at.
        Vector2 targetPos = new Vector2(currentTarget.position.x, rb.transform.position.y);
        // MoveTowards never overshoots. With moveSpeed 2 and a fixed step of 0.02 s, the body
        // advances 0.04 units per step and lands exactly on the target.
        Vector2 newPosition = Vector2.MoveTowards(rb.position, targetPos, moveSpeed * Time.fixedDeltaTime);
        
        rb.MovePosition(newPosition);
        
        // The 0.05 margin triggers the reversal on the step the body arrives.
        if (Vector2.Distance(rb.position, targetPos) < 0.05f)
        {
            SwitchTarget();
        }
    }

    void SwitchTarget()
    {
        if (movingRight)
        {
            currentTarget = pointA;
            movingRight = false;
        }
        else
        {
            currentTarget = pointB;
            movingRight = true;
        }
        
        Flip();
    }
    
    void Flip()
    {
        if (!isFlipping)
        {
            return;
        }
        
        Vector3 scale = transform.localScale;
        // Abs keeps the scale's magnitude, so only its sign follows the direction: positive when
        // heading right, negative when heading left.
        scale.x = movingRight ? Mathf.Abs(scale.x) : -Mathf.Abs(scale.x);
        transform.localScale = scale;
    }
    
    void CheckGround()
    {
        if (groundCheckPoint == null) return;
        
        RaycastHit2D hit = Physics2D.Raycast(groundCheckPoint.position, Vector2.down, 0.3f, groundLayer);
        if (hit.collider == null)
        {
            SwitchTarget();
        }
        
        Debug.DrawRay(groundCheckPoint.position, Vector3.down * 0.3f, Color.red);
    }

    void OnDrawGizmosSelected()
    {
        if (pointA != null && pointB != null)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere(pointA.position, 0.2f);
            Gizmos.DrawWireSphere(pointB.position, 0.2f);
            Gizmos.DrawLine(pointA.position, pointB.position);
        }
        
        if (groundCheckPoint != null)
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(groundCheckPoint.position, 0.1f);
        }
    }
}
