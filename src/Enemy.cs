/*
 * Drives a soft-body enemy made of skinned sprite bones. On start it passes the texture from
 * PhotoLoader.LoadSavedCutTexture to a child FaceDeformer, when both exist. Each frame it reports
 * a single death once the ninth bone drops below y = -10. Two editor context-menu commands build
 * or retune the physics rig: every bone gets a circle collider and rigidbody, and all bones but
 * the last are linked in a ring of springs that also pull toward the last bone.
 */
using UnityEngine;
using UnityEngine.U2D.Animation;

public class Enemy : MonoBehaviour
{
    [Header("Collider")]
    [SerializeField] private float colliderRadius = 0.25f;
    
    [Header("RigidBody")]
    [SerializeField] private float mass = 0.01f;
    
    [Header("SpringJoint")]
    [SerializeField] private float dampingRatio = 0.5f;
    [SerializeField] private float frequency = 5.0f;

    [Header("Bones")]
    [SerializeField] private Transform[] bones9;

    private SpriteSkin spriteSkin;

    bool killed;

    void Start()
    {
        Texture2D tex = PhotoLoader.LoadSavedCutTexture();
        if (tex != null)
        {
            FaceDeformer face = GetComponentInChildren<FaceDeformer>();
            if (face != null)
                face.SetFaceTexture(tex);
        }
    }

    void Update()
    {
        Transform[] bones = GetBones();
        // The length check guards index 8, and Death ignores repeat calls, so a body lying below
        // the line reports only once.
        if (bones != null && bones.Length >= 9 && bones[8].position.y < -10)
        {
            Death();
        }
    }

    /// <summary>
    /// Uses the serialized bones9 array when it has entries. Otherwise it falls back to the child
    /// SpriteSkin's bone transforms, caching that SpriteSkin, and returns null when neither exists.
    /// </summary>
    public Transform[] GetBones()
    {
        if (bones9 != null && bones9.Length > 0)
            return bones9;
        if (spriteSkin == null)
            spriteSkin = GetComponentInChildren<SpriteSkin>();
        return spriteSkin != null ? spriteSkin.boneTransforms : null;
    }

    [ContextMenu("Update Spring Joints")]
    void UpdateSpringJoints()
    {
        SpringJoint2D[] joints = GetComponentsInChildren<SpringJoint2D>();
        for (int i = 0; i < joints.Length; i++)
        {
            joints[i].dampingRatio = dampingRatio;
            joints[i].frequency = frequency;
        }
        Debug.Log($"Updated {joints.Length} SpringJoint2D: dampingRatio={dampingRatio}, frequency={frequency}");
    }

    [ContextMenu("Add physics to bones")]
    void AddPhysicsToBones()
    {
        // Builds nothing when no child SpriteSkin exists, even if bones9 is filled.
        spriteSkin = GetComponentInChildren<SpriteSkin>();
        if (!spriteSkin) return;

        Transform[] bones = GetBones();
        int boneCount = bones != null ? bones.Length : 0;
        Debug.Log($"AddPhysicsToBones. count={boneCount}");
        if (boneCount == 0) return;

        foreach (var bone in bones)
        {
            GameObject boneGO = bone.gameObject;
            
            CircleCollider2D col = boneGO.GetComponent<CircleCollider2D>();
            if (col == null) col = boneGO.AddComponent<CircleCollider2D>();
            col.radius = colliderRadius;

            Rigidbody2D rb = boneGO.GetComponent<Rigidbody2D>();
            if (rb == null) rb = boneGO.AddComponent<Rigidbody2D>();
            rb.mass = mass;
        }

        // The last bone acts as the centre and gets no springs of its own; every other bone gets
        // three.
        for (int i = 0; i < boneCount-1; i++)
        {
            GameObject boneGO = bones[i].gameObject;
            SetSpringJoints(boneGO, i);
        }
    }

    void SetSpringJoints(GameObject boneGO, int index)
    {
        SpringJoint2D[] existingJoints = boneGO.GetComponents<SpringJoint2D>();
        // Removing existing springs first lets the command be rerun without stacking joints.
        foreach (SpringJoint2D j in existingJoints)
            DestroyImmediate(j);

        Transform[] bones = GetBones();
        int size = bones.Length;
        
        AddSpringJoint(boneGO, bones[size - 1].gameObject, 1.0f); // основная пружина к центру
        
        // The ring covers indices 0 to size-2; with nine bones, bone 0 links to 7 and 1, and bone
        // 7 links to 6 and 0.
        int prevIndex = (index == 0) ? size - 2 : index - 1; // если index 0, то предыдущая это size-2
        AddSpringJoint(boneGO, bones[prevIndex].gameObject, 0.7f); // пружина к предыдущей кости
        
        int nextIndex = (index == size - 2) ? 0 : index + 1; // если index size-2, то следующая это 0
        AddSpringJoint(boneGO, bones[nextIndex].gameObject, 0.7f); // пружина к следующей кости
    }

    private void AddSpringJoint(GameObject boneGO, GameObject connectBone, float stiffnessFactor = 1.0f)
    {
        SpringJoint2D joint = boneGO.AddComponent<SpringJoint2D>();
        // Connects to the target bone's Rigidbody2D, which AddPhysicsToBones added in its first
        // loop.
        joint.connectedBody = connectBone.GetComponent<Rigidbody2D>();
        joint.dampingRatio = dampingRatio;
        // Neighbour springs use 0.7 of the frequency, so with the default 5 they run at 3.5 while
        // centre springs run at 5.
        joint.frequency = frequency * stiffnessFactor;
        joint.autoConfigureConnectedAnchor = true;
    }

    void Death()
    {
        if (killed) return;
        killed = true;
        GameManager.Instance.gameController.EnemyKilled();
    }   
}
