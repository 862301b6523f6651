/*
 * Builds a flat grid mesh centred on this object and deforms it every frame by software skinning
 * against up to six bone transforms: a head, a jaw and four corners. BuildFace generates vertices,
 * UVs and per-vertex weights, packs the assigned bones into an array and records bind poses from
 * their current pose. LateUpdate then blends each vertex through those bones and writes the result
 * back to the mesh. SetJawAngle and SetCornerOffset only move bones, and the mesh follows on the
 * next LateUpdate. Bones should be at rest when BuildFace runs, because whatever pose they have
 * then becomes the undeformed shape.
 */
using UnityEngine;

/// <summary>
/// 指定した顔パーツの上にMeshSpriteを配置し、
/// 8x8グリッドの頂点をVertex Weightでボーン変形させる。
/// 顎・四隅がボーン追従する。
/// </summary>
[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
[ExecuteAlways]
public class FaceDeformer : MonoBehaviour {
    [Header("Bones")]
    public Transform headBone;
    public Transform jawBone;
    public Transform cornerTL; // 左上
    public Transform cornerTR; // 右上
    public Transform cornerBL; // 左下
    public Transform cornerBR; // 右下

    [Header("Grid Settings")]
    [Range(2, 32)] public int subdivisionsX = 8;
    [Range(2, 32)] public int subdivisionsY = 8;
    [SerializeField] private string sortingLayerName = "Default";

    [Header("Deformation")]
    public Material faceMaterial;
    public Sprite defaultFaceSprite;
    /// <summary>
    /// Scale for the K-key test motion in Update; SetCornerOffset itself applies offsets unscaled.
    /// </summary>
    [Range(0, 0.5f)] public float cornerOffsetRange = 0.04f;
    /// <summary>
    /// Amplitude in degrees of the J-key test swing; SetJawAngle itself does not clamp to it.
    /// </summary>
    [Range(0, 30)] public float jawAngleRange = 25f;

    [Header("Sorting")]
    [SerializeField] private int sortingOrder;

    // --- private ---

    private Mesh mesh;
    [SerializeField] private MeshFilter meshFilter;
    [SerializeField] private MeshRenderer meshRenderer;
    /// <summary>
    /// Rest positions in this object's local space; LateUpdate always deforms from these, so
    /// deformations never accumulate across frames.
    /// </summary>
    private Vector3[] baseVertices;
    /// <summary>
    /// One per base vertex; indices point into the packed bones array, whose layout depends on
    /// which bones were assigned.
    /// </summary>
    private BoneWeight[] boneWeights;
    /// <summary>
    /// Per bone, maps this object's local space into that bone's local space as it was at
    /// BuildFace; pairing it with the bone's current localToWorldMatrix gives the bone's motion
    /// since then.
    /// </summary>
    private Matrix4x4[] bindPoses;
    private Transform[] bones;
    // Corner local positions (TL, TR, BL, BR) when the face was built; offsets are added to these.
    private Vector3[] cornerRestPositions = new Vector3[4];

    private void Awake() {
        // SpriteRendererが付いていたら非表示にする（MeshDeformと共存不可）
        var sprite = GetComponent<SpriteRenderer>();
        if (sprite != null) { sprite.enabled = false; }

        // SkinnedMeshRendererを削除（LateUpdateでmesh.verticesを直接操作するため）
        var skinned = GetComponent<SkinnedMeshRenderer>();
        if (skinned != null) {
            // Destroy is used in play mode; in edit mode, where this component also runs through
            // ExecuteAlways, the removal has to happen immediately.
            if (Application.isPlaying) {
                Destroy(skinned);
            } else {
                DestroyImmediate(skinned);
            }
        }
    }

    private void Start() {
        // mesh is not serialized, so after a reload or on entering play mode it is null and the
        // face is rebuilt here; an existing mesh is left alone.
        if (headBone != null && mesh == null) {
            BuildFace();
        }
    }

    private void Update() {
        // ExecuteAlways makes Update run in the editor too; the keyboard test below is limited to
        // play mode.
        if (!Application.IsPlaying(this)) return;

        // テスト用: J キー = 顎をパカパカ開閉、K キー = 四隅を出し入れ
        if (Input.GetKey(KeyCode.J)) {
            // Swings between -jawAngleRange and +jawAngleRange with a period of about 2.1 seconds
            // while the key is held.
            float sin = Mathf.Sin(Time.time * 3f) * jawAngleRange;
            SetJawAngle(sin);
        }
        if (Input.GetKeyUp(KeyCode.J)) SetJawAngle(0);

        if (Input.GetKey(KeyCode.K)) {
            float sin = Mathf.Sin(Time.time * 2f);
            // With sin = 1 and the default range 0.04, TL moves by (-0.02, 0.04) and BL by (-0.02,
            // -0.04): each corner moves diagonally outward, half as far sideways as vertically,
            // and all four move inward when sin is negative.
            SetCornerOffset(0, new Vector2(-sin * 0.5f, sin) * cornerOffsetRange);
            SetCornerOffset(1, new Vector2(sin * 0.5f, sin) * cornerOffsetRange);
            SetCornerOffset(2, new Vector2(-sin * 0.5f, -sin) * cornerOffsetRange);
            SetCornerOffset(3, new Vector2(sin * 0.5f, -sin) * cornerOffsetRange);
        }
        if (Input.GetKeyUp(KeyCode.K)) {
            SetCornerOffset(0, Vector2.zero);
            SetCornerOffset(1, Vector2.zero);
            SetCornerOffset(2, Vector2.zero);
            SetCornerOffset(3, Vector2.zero);
        }
    }

    private void LateUpdate() {
        // Nothing to deform until BuildFace has filled all three arrays.
        if (mesh == null || baseVertices == null || bones == null) return;

        var verts = new Vector3[baseVertices.Length];
        for (int i = 0; i < baseVertices.Length; i++) {
            Vector3 deformed = Vector3.zero;
            var bw = boneWeights[i];

            // Each weighted bone carries the rest vertex to world space: bindPose takes it into
            // the bone's space from the build, and the bone's current localToWorldMatrix takes it
            // back out. At the build pose every term equals the vertex's own world position, so
            // weights summing to 1 give back the rest vertex. Weights at or below 0.001 skip the
            // matrix work.
            if (bw.weight0 > 0.001f && bw.boneIndex0 < bones.Length)
                deformed += bw.weight0 * (bones[bw.boneIndex0].localToWorldMatrix * bindPoses[bw.boneIndex0]).MultiplyPoint3x4(baseVertices[i]);
            if (bw.weight1 > 0.001f && bw.boneIndex1 < bones.Length)
                deformed += bw.weight1 * (bones[bw.boneIndex1].localToWorldMatrix * bindPoses[bw.boneIndex1]).MultiplyPoint3x4(baseVertices[i]);
            if (bw.weight2 > 0.001f && bw.boneIndex2 < bones.Length)
                deformed += bw.weight2 * (bones[bw.boneIndex2].localToWorldMatrix * bindPoses[bw.boneIndex2]).MultiplyPoint3x4(baseVertices[i]);
            if (bw.weight3 > 0.001f && bw.boneIndex3 < bones.Length)
                deformed += bw.weight3 * (bones[bw.boneIndex3].localToWorldMatrix * bindPoses[bw.boneIndex3]).MultiplyPoint3x4(baseVertices[i]);

            // The blended world position is brought back into this object's space because mesh
            // vertices are stored in local space.
            verts[i] = transform.worldToLocalMatrix.MultiplyPoint3x4(deformed);
        }

        mesh.vertices = verts;
        // Bounds follow the deformed shape so culling uses where the jaw and corners actually are,
        // not the rest square.
        mesh.RecalculateBounds();
    }

    // --- Public API ---

    [ContextMenu("Build Face")]
    public void BuildFace() {
        if (headBone == null) {
            Debug.LogError("FaceDeformer: headBone is not assigned!");
            return;
        }

        Debug.Log($"[FaceDeformer] headBone worldPos={headBone.position}" +
            (jawBone != null ? $", jawBone worldPos={jawBone.position}" : ", jawBone=null"));

        // --- Generate grid mesh ---
        int vertexRows = subdivisionsY + 1;
        // Example: 8 x 8 subdivisions give 9 x 9 = 81 vertices, stored row by row with idx = y * 9
        // + x.
        int vertexCols = subdivisionsX + 1;
        int totalVerts = vertexRows * vertexCols;

        var vertices = new Vector3[totalVerts];
        var uvs = new Vector2[totalVerts];
        var bw = new BoneWeight[totalVerts];

        for (int y = 0; y < vertexRows; y++) {
            for (int x = 0; x < vertexCols; x++) {
                int idx = y * vertexCols + x;
                float u = (float)x / subdivisionsX;
                float v = (float)y / subdivisionsY;

                // Positions span -0.5 to 0.5 on both axes, a unit square centred on this object,
                // while the UVs span 0 to 1 over the same points, so the whole texture covers the
                // whole grid.
                vertices[idx] = new Vector3(u - 0.5f, v - 0.5f, 0f);
                uvs[idx] = new Vector2(u, v);
                bw[idx] = CalculateBoneWeight(u, v);
            }
        }

        // Triangles
        int quadsX = subdivisionsX;
        int quadsY = subdivisionsY;
        // Two triangles per quad, three indices each: 8 x 8 quads need 384 indices.
        int[] triangles = new int[quadsX * quadsY * 6];
        int triIdx = 0;
        for (int y = 0; y < quadsY; y++) {
            for (int x = 0; x < quadsX; x++) {
                int i00 = y * vertexCols + x;
                int i10 = y * vertexCols + x + 1;
                int i01 = (y + 1) * vertexCols + x;
                int i11 = (y + 1) * vertexCols + x + 1;

                // i00 is the quad's bottom-left, i10 the vertex to its right, i01 the one above
                // and i11 the diagonal; both triangles keep the same winding.
                triangles[triIdx++] = i00;
                triangles[triIdx++] = i01;
                triangles[triIdx++] = i10;
                triangles[triIdx++] = i10;
                triangles[triIdx++] = i01;
                triangles[triIdx++] = i11;
            }
        }

        // --- Create mesh components ---
        if (meshFilter == null) meshFilter = GetComponent<MeshFilter>();
        if (meshFilter == null) meshFilter = gameObject.AddComponent<MeshFilter>();
        if (meshRenderer == null) meshRenderer = GetComponent<MeshRenderer>();
        if (meshRenderer == null) meshRenderer = gameObject.AddComponent<MeshRenderer>();

        // --- Build bones array: [head, jaw, cornerTL, cornerTR, cornerBL, cornerBR] ---
        BuildBonesArray();
        Transform[] corners = { cornerTL, cornerTR, cornerBL, cornerBR };
        for (int ci = 0; ci < corners.Length; ci++) {
            // Current corner positions become the rest positions that SetCornerOffset adds to, so
            // rebuilding while offsets are applied makes the offset pose the new rest.
            if (corners[ci] != null) cornerRestPositions[ci] = corners[ci].localPosition;
        }

        // The previous mesh is released before a rebuild replaces it.
        if (mesh != null) {
            if (Application.isPlaying) {
                Destroy(mesh);
            } else {
                DestroyImmediate(mesh);
            }
        }
        mesh = new Mesh();
        mesh.name = "Face Mesh";
        mesh.vertices = vertices;
        mesh.uv = uvs;
        mesh.triangles = triangles;
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();

        // Bind poses are computed explicitly for the manual skinning in LateUpdate.
        baseVertices = vertices;
        boneWeights = bw;
        bindPoses = new Matrix4x4[bones.Length];
        for (int bi = 0; bi < bones.Length; bi++) {
            // Captures each bone as it stands right now, so any bone movement after this line
            // shows up as deformation in LateUpdate.
            bindPoses[bi] = bones[bi].worldToLocalMatrix * transform.localToWorldMatrix;
        }

        Debug.Log($"[BuildFace] bones={bones.Length}, meshFilter={meshFilter}, meshRenderer={meshRenderer}, mesh={mesh}");

        meshFilter.sharedMesh = mesh;

        if (faceMaterial == null) {
            // Only created when no material is assigned; once set, faceMaterial is reused by later
            // builds.
            faceMaterial = new Material(Shader.Find("Sprites/Default"));
            faceMaterial.name = "Face Material (Auto)";
        }
        if (defaultFaceSprite != null) {
            // Apply sprite's texture directly to material (UV-independent)
            faceMaterial.mainTexture = defaultFaceSprite.texture;
        }

        // sharedMaterial is assigned, so a material set in faceMaterial is used directly rather
        // than copied for this renderer.
        meshRenderer.sharedMaterial = faceMaterial;
        meshRenderer.sortingOrder = sortingOrder;
        meshRenderer.sortingLayerName = sortingLayerName;
    }

    /// <summary>
    /// bones配列を構築する。
    /// index 0: head, 1: jaw, 2: cornerTL, 3: cornerTR, 4: cornerBL, 5: cornerBR
    /// </summary>
    private void BuildBonesArray() {
        int count = 1; // headBone always present
        if (jawBone != null) count++;
        if (cornerTL != null) count++;
        if (cornerTR != null) count++;
        if (cornerBL != null) count++;
        if (cornerBR != null) count++;
        // Unassigned bones take no slot, so later indices shift down: with no jaw but all corners
        // the array is [head, TL, TR, BL, BR] and TL sits at index 1.
        bones = new Transform[count];

        int bi = 0;
        bones[bi++] = headBone;
        if (jawBone != null) bones[bi++] = jawBone;
        if (cornerTL != null) bones[bi++] = cornerTL;
        if (cornerTR != null) bones[bi++] = cornerTR;
        if (cornerBL != null) bones[bi++] = cornerBL;
        if (cornerBR != null) bones[bi++] = cornerBR;
    }

    /// <summary>
    /// 指定したグリッド位置(u, v)のボーンウェイトを計算する。
    /// 顎、四隅がボーン影響を受ける設計。
    /// </summary>
    private BoneWeight CalculateBoneWeight(float u, float v) {
        BoneWeight w = new BoneWeight();

        // Only jawBone and cornerTL are checked. The corner weights assume all four corners, so if
        // TR, BL or BR is missing, the indices point to the wrong bone or go past the end of the
        // array, and LateUpdate drops those indices.
        if (jawBone == null && cornerTL == null) {
            // No deformation bones at all: fully head-bound
            w.boneIndex0 = 0;
            w.weight0 = 1f;
            return w;
        }

        // 顎ウェイト: jawBoneがある場合、grid Y座標(v)でブレンド。
        // v=0.85（顔頂上付近）: jawWeight=0（ほとんど影響なし）
        // v=0   （顎付近）     : jawWeight=1（強く回転）
        float jawWeight = 0f;
        if (jawBone != null) {
            float jawStart = 0.85f;
            float jawEnd = 0f;
            // Rows above v = 0.85 clamp to 0 and stay on the head; SmoothStep eases the ramp, so
            // at v = 0.5 the factor is about 0.41 and the jaw weight about 0.37.
            float blendFactor = Mathf.InverseLerp(jawStart, jawEnd, v);
            jawWeight = Mathf.SmoothStep(0f, 1f, blendFactor);
        }

        // 四隅ウェイト: cornerがあれば、四隅に近い頂点ほど影響させる。
        if (cornerTL == null) {
            // cornerなし: 頭ボーン＋顎ボーンのみでブレンド
            w.boneIndex0 = 0;
            w.weight0 = 1f - jawWeight;
            w.boneIndex1 = 1;
            w.weight1 = jawWeight;
            return w;
        }

        // Distances are measured in grid space from (u, v) to each corner, listed in the same TL,
        // TR, BL, BR order that BuildBonesArray packs them.
        float[] cornerDist = new float[] {
            // cornerTL (左上, u=0, v=1)
            Mathf.Sqrt(u * u + (1f - v) * (1f - v)),
            // cornerTR (右上, u=1, v=1)
            Mathf.Sqrt((1f - u) * (1f - u) + (1f - v) * (1f - v)),
            // cornerBL (左下, u=0, v=0)
            Mathf.Sqrt(u * u + v * v),
            // cornerBR (右下, u=1, v=0)
            Mathf.Sqrt((1f - u) * (1f - u) + v * v),
        };

        // 最も近いcornerの距離
        float minCornerDist = Mathf.Min(Mathf.Min(cornerDist[0], cornerDist[1]),
                                         Mathf.Min(cornerDist[2], cornerDist[3]));

        // 0.707 (=1/sqrt(2)) で正規化してウェイト計算
        float cornerStrength = 1f - Mathf.Clamp01(minCornerDist / 0.707f);

        // 近い順に2つのcornerから補間重みを貢献
        int[] cornerOrder = { 0, 1, 2, 3 };
        // Array.Sort is not stable, so among equal distances, such as the two runners-up at a
        // corner vertex, which corner ranks first is not fixed.
        System.Array.Sort(cornerOrder, (a, b) => cornerDist[a].CompareTo(cornerDist[b]));

        // Within the unit grid the nearest corner is at most about 0.707 away, so corner1Weight is
        // at least about 0.29; a second corner at distance 1 or more contributes 0.
        float corner1Weight = Mathf.Max(0, 1f - cornerDist[cornerOrder[0]]);
        float corner2Weight = Mathf.Max(0, 1f - cornerDist[cornerOrder[1]]);
        float totalCornerWeight = corner1Weight + corner2Weight;

        // Keeps the division below away from zero when both nearest corners are at distance 1 or
        // more.
        if (totalCornerWeight < 0.001f) {
            corner1Weight = 0.5f;
            corner2Weight = 0.5f;
            totalCornerWeight = 1f;
        }

        // 四隅が近いほど内部ボーン(jaw/head)からウェイトを奪い、cornerに渡す
        float cornerInfluence = cornerStrength * 0.3f; // 四隅の最大影響度30%
        float internalWeight = 1f - cornerInfluence;

        w.boneIndex0 = 0; // headBone
        // Head and jaw split internalWeight and the two corners split cornerInfluence, so the four
        // weights add up to 1.
        w.weight0 = (1f - jawWeight) * internalWeight;

        // Without a jaw the jaw weight is 0 and the corners follow the head in the packed array.
        int ji = jawBone != null ? 1 : 0;
        w.boneIndex1 = ji;
        w.weight1 = jawWeight * internalWeight;

        // Corner indices skip the head and the jaw (when there is one) in the bones array.
        w.boneIndex2 = ji + 1 + cornerOrder[0];
        w.weight2 = (corner1Weight / totalCornerWeight) * cornerInfluence;

        w.boneIndex3 = ji + 1 + cornerOrder[1];
        w.weight3 = (corner2Weight / totalCornerWeight) * cornerInfluence;

        return w;
    }

    /// <summary>
    /// Headボーン、顎ボーン、四隅ボーンを新規作成して自動構築する。
    /// </summary>
    [ContextMenu("Auto-Setup Bones")]
    public void AutoSetupBones() {
        // --- ボーンルートオブジェクト ---
        var boneRoot = new GameObject("FaceBones").transform;
        // The bone root shares this object's parent and sits at that parent's origin, not at this
        // object's position.
        boneRoot.SetParent(transform.parent);
        boneRoot.localPosition = Vector3.zero;

        // --- Headボーン ---
        headBone = new GameObject("HeadBone").transform;
        headBone.SetParent(boneRoot);
        headBone.localPosition = new Vector3(0f, 0.1f, 0f);

        // FaceDeformerをheadBoneの子に移す（ターゲット追従）
        transform.SetParent(headBone);
        transform.localPosition = Vector3.zero;

        // --- 顎ボーン ---
        jawBone = new GameObject("JawBone").transform;
        jawBone.SetParent(headBone);
        // Positions are local to the head: the jaw sits 0.1 below it and the corners at ±0.12 on
        // both axes.
        jawBone.localPosition = new Vector3(0f, -0.1f, 0f);

        // --- 四隅ボーン ---
        cornerTL = CreateCorner("CornerTL", headBone, -0.12f, 0.12f);
        cornerTR = CreateCorner("CornerTR", headBone, 0.12f, 0.12f);
        cornerBL = CreateCorner("CornerBL", headBone, -0.12f, -0.12f);
        cornerBR = CreateCorner("CornerBR", headBone, 0.12f, -0.12f);

        // --- メッシュ生成 ---
        BuildFace();
    }

    private Transform CreateCorner(string name, Transform parent, float x, float y) {
        var corner = new GameObject(name).transform;
        corner.SetParent(parent);
        corner.localPosition = new Vector3(x, y, 0f);
        return corner;
    }

    /// <summary>
    /// 表情切り替え時にメッシュの表示テクスチャを変更する。
    /// </summary>
    public void SetFaceTexture(Texture2D texture) {
        Debug.Log($"[SetFaceTexture] texture={(texture != null ? $"{texture.width}x{texture.height}" : "null")}, " +
            $"meshRenderer={meshRenderer}, meshFilter={meshFilter}, mesh={mesh}");

        // A null texture leaves the current one in place.
        if (texture == null) return;

        if (meshRenderer == null) {
            meshRenderer = GetComponent<MeshRenderer>();
        }
        if (meshRenderer == null) {
            meshRenderer = gameObject.AddComponent<MeshRenderer>();
        }
        if (meshFilter == null) {
            meshFilter = GetComponent<MeshFilter>();
        }
        if (meshFilter == null) {
            meshFilter = gameObject.AddComponent<MeshFilter>();
        }

        // Without a head bone no mesh is built, but the texture is still written to whatever
        // material the renderer already has.
        if (mesh == null && headBone != null) {
            Debug.Log("[SetFaceTexture] mesh==null → BuildFace()");
            BuildFace();
        }

        meshRenderer.sortingOrder = sortingOrder;
        meshRenderer.sortingLayerName = sortingLayerName;

        // The texture goes onto the shared material, so every renderer using that material changes
        // with it.
        Material mat = meshRenderer.sharedMaterial;
        Debug.Log($"[SetFaceTexture] meshRenderer.sharedMaterial={mat}");
        if (mat != null) {
            mat.mainTexture = texture;
            Debug.Log($"[SetFaceTexture] texture applied: {texture.width}x{texture.height}");
        } else {
            Debug.LogError("[SetFaceTexture] sharedMaterial is null!");
        }
    }

    /// <summary>顎を回転させる</summary>
    public void SetJawAngle(float degrees) {
        if (jawBone != null) {
            // The whole local rotation is replaced with a turn about Z, the axis normal to the
            // grid, so the angle is absolute rather than added to the previous one.
            jawBone.localRotation = Quaternion.Euler(0f, 0f, degrees);
        }
    }

    /// <summary>四隅の位置をオフセットさせる</summary>
    public void SetCornerOffset(int cornerIndex, Vector2 offset) {
        // Indices follow the TL, TR, BL, BR order of cornerRestPositions; any other index maps to
        // null and is ignored.
        Transform corner = cornerIndex switch {
            0 => cornerTL,
            1 => cornerTR,
            2 => cornerBL,
            3 => cornerBR,
            _ => null
        };
        if (corner != null) {
            // The offset is added to the corner's position when the face was built, so an offset
            // of zero puts the corner back where it was.
            corner.localPosition = cornerRestPositions[cornerIndex] + new Vector3(offset.x, offset.y, 0f);
        }
    }

    // --- テスト用 ---

    [ContextMenu("Jaw Open 30°")]
    public void TestJawOpen() { SetJawAngle(30f); }

    [ContextMenu("Jaw Closed")]
    public void TestJawClosed() { SetJawAngle(0f); }
}
