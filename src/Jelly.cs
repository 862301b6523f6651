/*
 * Drives the player's soft-body jelly, built from bone transforms whose last entry acts as the
 * center bone. Bones come from the serialized bones9 array when it is filled, and otherwise from
 * the SpriteSkin. Editor context menus give each bone a collider and a rigidbody, then link the
 * outer bones in a ring of spring joints, with each one also tied to the center. At runtime, child
 * collision listeners forward contacts here. Jump pushes the bones upward when ground lies just
 * below any of them, and landing on an enemy while falling makes that enemy die.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.U2D.Animation;

public class Jelly : MonoBehaviour , IOnCollisionEnter2D
{
    private SpriteSkin spriteSkin;
    [SerializeField] private AudioClip audioClip;
    private static readonly int COLOR_CHANGE_TOLERANCE = Shader.PropertyToID("_ColorChangeTolerance");
    private static readonly int HITEFFECT_BLEND = Shader.PropertyToID("_HitEffectBlend");
    [Header("AnimalID")]
    [SerializeField] private int animalID;
    private bool collided;
    private bool canCollided;

    private bool canMerged = true;
    
    [Header("Collider")]
    [SerializeField] private float colliderRadius = 0.25f;
    
    [Header("RigidBody")]
    [SerializeField] private float mass = 0.01f;
    
    [Header("SpringJoint")]
    [SerializeField] private float dampingRatio = 0.5f;
    [SerializeField] private float frequency = 5f;
    
    [Header("9 bones")]
    [SerializeField] private Transform[] bones9;
    private Rigidbody2D[] rbList;
    private Rigidbody2D bigColliderRB;

    /// <summary>
    /// Parallel to allJoints: originalDistances[i] holds the distance allJoints[i] had when
    /// SaveOriginalJointDistances last ran.
    /// </summary>
    private float[] originalDistances;
    private SpringJoint2D[] allJoints;
    
    [Header("Crumb Mode Settings")]
    [SerializeField] private float crumbScale = 0.5f;
    /// <summary>
    /// Crumb-mode values; in the shown code only isCrumbMode is read, and only in OnEnemyCollided.
    /// </summary>
    [SerializeField] private float crumbJointDistance = 0.001f;
    [SerializeField] private float crumbDuration = 3f;
    
    private bool isCrumbMode;

    private Color colorCrumb = new Color(0.6132076f, 0.2258025f, 0.0433f);

    public LayerMask groundLayerMask;
    public float jumpPower = 10f;
    /// <summary>
    /// Multiplier on jumpPower for every bone except the center bone.
    /// </summary>
    public float sideBoneJumpFactor = 0.3f;
    
    /// <summary>
    /// Tracks the hinge joints created by AddFixedJoints so RemoveFixedJoints can switch them off.
    /// </summary>
    private List<Joint2D> fixedJoints = new List<Joint2D>();
    
    private float groundedTimer = 0f;
    private float groundedBuffer = 0.1f;
    
    private float groundRayLength = 0.25f;

    private Tweener hitTweener;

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
    
    #region Unity functions

    void Start()
    {
        // Child bones carry listeners that forward their collisions here, so OnCollisionEnter2D
        // sees contacts from every bone.
        OnCollisionEnterListener2D[] listeners = GetComponentsInChildren<OnCollisionEnterListener2D>();
        foreach (OnCollisionEnterListener2D listener in listeners)
        {
            listener.listener = this;
        }
        
        SetSortingOrder(5);
        // Captures the spring distances present when play starts.
        SaveOriginalJointDistances();
    }
    
    void SaveOriginalJointDistances()
    {
        allJoints = GetComponentsInChildren<SpringJoint2D>();
        if (allJoints == null || allJoints.Length == 0) return;
        
        // Entries for null joints stay 0.
        originalDistances = new float[allJoints.Length];
        
        for (int i = 0; i < allJoints.Length; i++)
        {
            if (allJoints[i] != null)
            {
                originalDistances[i] = allJoints[i].distance;
            }
        }
        
        Debug.Log($"Saved {allJoints.Length} joint distances");
    }
    
    public void SetSortingOrder(int value)
    {
        GetComponent<SpriteRenderer>().sortingOrder = value;
    }
    
    static string BIG_COLLIDER = "big_collider";
    
    private void InitListRB()
    {
        // Filled on the first call and reused afterward, so Freeze and MakeBetterCollisions work
        // on the same set of bodies.
        if (rbList == null || rbList.Length == 0)
        {
            rbList = transform.GetComponentsInChildrenWithoutName(BIG_COLLIDER);
        }

        if (bigColliderRB == null)
        {
            // Takes the last of the child rigidbodies.
            bigColliderRB = transform.GetComponentsInChildren<Rigidbody2D>().GetLastElement();
        }
    }

    public void MakeBetterCollisions()
    {
        InitListRB();
        
        // Continuous detection and interpolation apply only to the bodies in rbList.
        foreach (Rigidbody2D rBody2D in rbList)
        {
            rBody2D.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
            rBody2D.interpolation = RigidbodyInterpolation2D.Interpolate;
        }
    }
    
    void ChangeJointsFreq()
    {
        SpringJoint2D[] springJoints = GetComponentsInChildren<SpringJoint2D>();
        foreach (SpringJoint2D joint in springJoints)
        {
            joint.frequency = 10f;
        }
    }

    public void Freeze()
    {
        InitListRB();
        // Turning off simulation halts every cached body in place, with no forces, collisions or
        // joint corrections. Door calls this when the level ends.
        foreach (Rigidbody2D rBody2D in rbList)
        {
            rBody2D.simulated = false;
        }
    }

    /// <summary>
    /// Does nothing unless IsGrounded reports ground under some bone.
    /// </summary>
    public void Jump()
    {
        if (!IsGrounded())
        {
            Debug.Log("Can't jump: not grounded");
            return;
        }

        Debug.Log("Jump");
    
        Transform[] bones = GetBones();
        int boneCount = bones.Length;
        
        for (int i = 0; i < boneCount; i++)
        {
            Rigidbody2D currentRB = bones[i].GetComponent<Rigidbody2D>(); 
            float force = jumpPower;
            
            // Only the last bone, the center, gets full force. For example, with jumpPower 10 and
            // factor 0.3, each outer bone gets 3 and the center gets 10, so nine bones receive 34
            // in total.
            if (i < boneCount - 1)
            {
                force *= sideBoneJumpFactor;
            }
            
            // AddForce uses the default force mode, so the push is a single physics step's worth
            // of force and depends on each bone's mass.
            currentRB.AddForce(Vector2.up * force);
        }
    }

    /// <summary>
    /// Tests a small circle just below each bone and stops at the first overlap with
    /// groundLayerMask.
    /// </summary>
    public bool IsGrounded()
    {
        Transform[] bones = GetBones();
        
        int boneCount = bones.Length;
        
        Vector3 rayDirection = Vector3.down;
        float rayLength = 0.2f;
        
        float circleRadius = 0.08f;
        
        // The fixed indices 0 to 8 need at least nine bones; with fewer, bones[i] throws.
        int[] checkIndices = { 0, 1, 2, 3, 4, 5, 6, 7, 8 };
        
        bool isGrounded = false;
        
        foreach (int i in checkIndices)
        {
            // The probe centre sits 0.2 below the bone and has radius 0.08, so it catches ground
            // roughly 0.12 to 0.28 units under the bone centre.
            Vector2 pos = bones[i].position + rayDirection * rayLength;
            
            bool circleHit = Physics2D.OverlapCircle(pos, circleRadius, groundLayerMask);
            
            if (circleHit)
            {
                isGrounded = true;
                break;
            }
        }
        
        Debug.DrawRay(bones[0].position, rayDirection * groundRayLength, 
            isGrounded ? Color.green : Color.red);

        return isGrounded;
    }
    
    public bool IsGroundedBad()
    {
        Transform[] bones = GetBones();
        
        if (bones == null || bones.Length == 0)
        {
            return false;
        }

        // Probes point along gravity, so the check follows any change to Physics2D.gravity.
        Vector3 rayDirection = -Physics2D.gravity.normalized;
        
        float rayLength = 0.35f;
        
        // Only every other bone is cast from.
        int[] checkIndices = { 0, 2, 4, 6 };
        
        bool rayHitGround = false;
        int hitCount = 0;
        
        foreach (int i in checkIndices)
        {
            if (i < bones.Length)
            {
                Vector3 origin = bones[i].position;
                Vector3 end = origin + rayDirection * rayLength;
                
                RaycastHit2D hit = Physics2D.Raycast(origin, rayDirection, rayLength, groundLayerMask);
                
                if (hit.collider != null)
                {
                    Debug.DrawLine(origin, end, Color.green, 0.1f);
                    rayHitGround = true;
                    hitCount++;
                }
                else
                {
                    Debug.DrawLine(origin, end, Color.red, 0.1f);
                }
                
                Debug.DrawRay(origin, Vector3.up * 0.1f, Color.yellow, 0.1f);
            }
        }

        if (hitCount > 0)
        {
            Debug.Log($"Grounded: {hitCount} hits, timer reset");
        }
        
        // A hit refills the timer to groundedBuffer (0.1 s). Without a hit the timer drains by the
        // frame time, so the method keeps reporting grounded for about 0.1 s after contact ends.
        if (rayHitGround)
        {
            groundedTimer = groundedBuffer;
        }
        else
        {
            groundedTimer -= Time.deltaTime;
        }
        
        return groundedTimer > 0;
    }

    private void OnDrawGizmos()
    {
        // Runs only in play mode, because the bones' positions are meaningful only once physics is
        // moving them.
        if (!Application.isPlaying) return;
        
        Transform[] bones = GetBones();
        if (bones == null || bones.Length == 0) return;
        
        // Draws the same four downward casts as IsGroundedBad: green when the ray hits ground and
        // red when it does not.
        Vector3 rayDirection = -Physics2D.gravity.normalized;
        
        float rayLength = 0.35f;
        
        int[] checkIndices = { 0, 2, 4, 6 };
        
        foreach (int i in checkIndices)
        {
            if (i < bones.Length)
            {
                Vector3 origin = bones[i].position;
                Vector3 end = origin + rayDirection * rayLength;

                RaycastHit2D hit = Physics2D.Raycast(origin, rayDirection, rayLength, groundLayerMask);
                
                Gizmos.color = hit.collider != null ? Color.green : Color.red;
                Gizmos.DrawLine(origin, end);
                Gizmos.DrawWireSphere(end, 0.05f); 
                
                Gizmos.color = Color.yellow;
                Gizmos.DrawWireSphere(origin, 0.03f);
            }
        }
    }
    
    public void PlaySound()
    {
        if (audioClip == null)
        {
            return;
        }

        AudioSource.PlayClipAtPoint(audioClip, transform.position);
    }

    public Transform GetCenterBoneTransform()
    {
        Transform[] bones = GetBones();
        // When there are no bones, the jelly's own transform stands in for the center.
        if (bones == null) return transform;
        
        int boneCount = bones.Length;
        
        if (boneCount > 0)
        {
            return bones[boneCount - 1];
        }
        
        return transform;
    }

    public Vector3 GetCenterPos()
    {
        Transform[] bones = GetBones();
        // A null bone array falls back to the jelly's own position. An empty one returns the world
        // origin instead.
        if (bones == null)
        {
            return transform.position;
        }
        
        int boneCount = bones.Length;
        if (boneCount > 0)
        {
            return bones[boneCount - 1].position;
        }
        
        return Vector3.zero;
    }

    #endregion

    #region Bones

    public Transform[] GetBones()
    {
        // The serialized array wins whenever it has entries. Otherwise the SpriteSkin is fetched
        // once, cached, and its bone transforms are returned.
        if (bones9 != null && bones9.Length > 0)
        {
            return bones9;
        }
        else
        {
            if (spriteSkin == null)
            {
                spriteSkin = GetComponent<SpriteSkin>();
            }
        
            return spriteSkin.boneTransforms;
        }
        
    }

    public Rigidbody2D GetCenterBoneRB()
    {
        // The center is taken to be the last bone; this needs that bone to carry a Rigidbody2D.
        return GetBones().GetLastElement().GetComponent<Rigidbody2D>();
    }
    
    /// <summary>
    /// Copies the inspector damping and frequency onto every child spring, flattening any per-joint
    /// stiffness factor that SetSpringJoints applied.
    /// </summary>
    [ContextMenu("Update Spring Joints")]
    void UpdateSpringJoints()
    {
        SpringJoint2D[] springJoints = GetComponentsInChildren<SpringJoint2D>();
        int jointCount = springJoints.Length;

        for (int i = 0; i < jointCount; i++)
        {
            SpringJoint2D currentJoint = springJoints[i];
            
            currentJoint.dampingRatio = dampingRatio;
            currentJoint.frequency = frequency;
        }
        
        Debug.Log($"Updated {jointCount} SpringJoint2D: dampingRatio={dampingRatio}, frequency={frequency}");
    }
    
    [ContextMenu("Add physics to bones")]
    void AddPhysicsToBones()
    {
        // Bails out without a SpriteSkin, even when bones9 is filled.
        spriteSkin = GetComponent<SpriteSkin>();
        
        if (!spriteSkin)
        {
            return;
        }
        
        Transform[] bones = GetBones();
            
        int boneCount = bones.Length;
        
        if (boneCount == 0)
        {
            return;
        }
        
        // Existing colliders and rigidbodies are reused rather than duplicated, so the menu can be
        // run again safely; only radius and mass are overwritten.
        foreach (Transform bone in bones)
        {
            GameObject boneGO = bone.gameObject;
            
            CircleCollider2D col = boneGO.GetComponent<CircleCollider2D>();
            
            if (col == null)
            {
                col = boneGO.AddComponent<CircleCollider2D>();
            }
            
            col.radius = colliderRadius;
            
            Rigidbody2D rb = boneGO.GetComponent<Rigidbody2D>();
            
            if (rb == null)
            {
                rb = boneGO.AddComponent<Rigidbody2D>();
            }
            
            rb.mass = mass; 
        }

        // The center bone, the last one, gets no springs of its own. It is reached through the
        // springs that each outer bone adds toward it.
        for (int i = 0; i < boneCount - 1; i++)
        {
            GameObject boneGO = bones[i].gameObject;
            SetSpringJoints(boneGO, i);
        }
        
        // Refreshes the cached joint list and rest distances so they match the freshly built
        // springs.
        SaveOriginalJointDistances();
    }
    
    void SetSpringJoints(GameObject boneGO, int index)
    {
        SpringJoint2D[] oldJoints = boneGO.GetComponents<SpringJoint2D>();
            
        foreach (SpringJoint2D joint in oldJoints)
        {
            // Clearing the bone's old springs first keeps reruns from stacking joints.
            // DestroyImmediate is used because this runs from an editor menu, where deferred
            // Destroy is not allowed.
            DestroyImmediate(joint);
        }
        
        Transform[] bones = GetBones();
        
        int centerIndex = bones.Length - 1;
        GameObject centerBone = bones[centerIndex].gameObject;
        
        AddSpringJoint(boneGO, centerBone, 1f);
        
        // Outer bones form a ring that wraps at both ends. With nine bones the center is 8, so
        // bone 0 links to bone 7 and bone 1, and bone 7 links to bone 6 and bone 0.
        int prevIndex = index == 0 ? centerIndex - 1 : index - 1;
        GameObject prevBone = bones[prevIndex].gameObject;
        
        // Neighbour springs run at 0.7 of the base frequency; with frequency 5 that gives 3.5,
        // against 5 for the spring to the center.
        AddSpringJoint(boneGO, prevBone, 0.7f);
        
        int nextIndex = index == centerIndex - 1 ? 0 : index + 1;
        GameObject nextBone = bones[nextIndex].gameObject;
        
        AddSpringJoint(boneGO, nextBone, 0.7f); 
    }
    
    void AddSpringJoint(GameObject boneGO, GameObject connectBone, float stiffnessFactor = 1f)
    {
        SpringJoint2D springJoint = boneGO.AddComponent<SpringJoint2D>();
        
        springJoint.connectedBody = connectBone.GetComponent<Rigidbody2D>();
        springJoint.dampingRatio = dampingRatio;
        springJoint.frequency = frequency * stiffnessFactor;
        // The connected anchor is auto-configured, so each spring's target length comes from where
        // the bones sit when the joint is made.
        springJoint.autoConfigureConnectedAnchor = true;
    }
    
    public void RemoveFixedJoints()
    {
        foreach (Joint2D joint in fixedJoints)
        {
            // Joints are only disabled, not removed, so they stay on the bones.
            joint.enabled = false;
        }
    }
    
    public void AddFixedJoints()
    {
        // Clearing drops earlier hinges from tracking; their components remain on the bones.
        fixedJoints.Clear();
        
        Transform[] bones = GetBones();
        
        int boneCount = bones.Length;
        
        int centerIndex = boneCount - 1;
        Transform centerTf = bones[centerIndex];

        for (int i = 0; i < boneCount - 1; i++)
        {
            Transform currentTf = bones[i];
            AddFixedJoint(currentTf.gameObject, centerTf.gameObject);
        }
    }
    
    void AddFixedJoint(GameObject boneGO, GameObject connectBone)
    {
        // A hinge from each outer bone to the center pins the ring's spacing to the center while
        // still letting the bones rotate.
        HingeJoint2D fixedJoint = boneGO.AddComponent<HingeJoint2D>();
        fixedJoint.connectedBody = connectBone.GetComponent<Rigidbody2D>();
        fixedJoint.autoConfigureConnectedAnchor = true;
        fixedJoints.Add(fixedJoint);
    }

    void OnCollisionExit2D(Collision2D other)
    {
        if (this.gameObject.layer == LayerMask.NameToLayer(TagManager.LAYER_UI))
        {
            return;
        }

        if (other.gameObject.layer == LayerMask.NameToLayer(TagManager.LAYER_UI))
        {
            return;
        }

        if (collided)
        {
            return;
        }

        if (!canCollided)
        {
            return;
        }

        var jelly = other.gameObject.GetComponentInParent<Jelly>();

        if (jelly == null)
        {
            return;
        }

        if (jelly.Equals(this))
        {
            return;
        }

        if (jelly.collided)
        {
            return;
        }
        
        if (!jelly.canCollided)
        {
            return;
        }
    }

    void PrintDebugInfo(string method, Collision2D other)
    {
    }

    public void OnCollisionEnter2D(Collision2D other)
    {
        // Contacts where either side is on the UI layer are ignored outright.
        if (this.gameObject.layer == LayerMask.NameToLayer(TagManager.LAYER_UI))
        {
            return;
        }

        if (other.gameObject.layer == LayerMask.NameToLayer(TagManager.LAYER_UI))
        {
            return;
        }

        // Enemy contacts are handled before the collided and canCollided gates, so they are
        // processed whatever state those flags are in.
        if (other.gameObject.CompareTag("Enemy"))
        {
            OnEnemyCollided(other);
            return;
        }

        if (collided)
        {
            return;
        }

        if (!canCollided)
        {
            return;
        }

        if (!canMerged)
        {
            return;
        }

        var jelly = other.gameObject.GetComponentInParent<Jelly>();

        if (jelly == null)
        {
            return;
        }

        if (jelly.Equals(this))
        {
            return;
        }

        if (jelly.collided)
        {
            return;
        }
        
        if (!jelly.canCollided)
        {
            return;
        }

        if (!jelly.canMerged)
        {
            return;
        }
    }

    void OnEnemyCollided(Collision2D other)
    {
        // Once no lives remain, enemy contacts have no effect.
        if (GameManager.Instance.gameController.lives <= 0)
        {
            return;
        }
        
        var contact = other.GetContact(0);
        
        // Only the first contact is checked. A normal with y above 0.5 lies within about 60
        // degrees of straight up, meaning a top-side landing rather than a side bump.
        if (contact.normal.y > 0.5f)
        {
            // In crumb mode a top landing does nothing to the enemy.
            if (isCrumbMode)
            {
                return;
            }

            // The center bone must be falling faster than 1 unit/s. For example, a vertical
            // velocity of -3 gives 3, which kills the enemy, while -0.5 gives 0.5 and does not.
            if (-GetCenterBoneRB().linearVelocity.y > 1f)
            {
                Debug.Log("Killed enemy from above!");
                
                // The component is looked up on the exact object hit, so an enemy whose collider
                // sits on a child object is not killed.
                CookieEnemy cookieEnemy = other.gameObject.GetComponent<CookieEnemy>();
                
                if (cookieEnemy != null)
                {
                    cookieEnemy.Die();
                }

            }
        }
    }
    #endregion
}
