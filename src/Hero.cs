/*
 * Turns mouse drags into bow shots. Pressing the button starts an aim and spawns an arrow on the
 * holder, and holding it bends the torso bone and sets launch power while a LineRenderer previews
 * the flight path. The vertical distance dragged from the press point sets the angle, and a
 * leftward horizontal drag sets the power. On release the arrow is detached, given a Rigidbody2D
 * velocity along its right axis, and GameController.ArrowUsed is called. Update stops taking input
 * while noArrows is set, and once the level is completed unless an aim is already held.
 */
using DG.Tweening;
using TigerForge;
using UnityEngine;
using UnityEngine.Events;

public class Hero : MonoBehaviour
{
    [Header("References")]
    [Tooltip("кость у героя для вращения туловища и прицеливания")]
    [SerializeField]
    private Transform bone3; // кость у героя для вращения туловища и прицеливания

    [SerializeField]
    private Transform arrowTransform; // transform стрелы
    [SerializeField]
    private Transform arrowTip; // точка наконечника для траектории

    [SerializeField]
    private Transform arrowHolder; // место на кости, где будет создаваться стрела

    [SerializeField]
    private Arrow arrowPrefab; // префаб стрелы

    [Tooltip("кость для натягивания тетивы лука")]
    [SerializeField]
    private Transform bone2; // кость для натягивания тетивы лука

    [SerializeField]
    private Transform bone2Min; // кость для натягивания тетивы лука

    [SerializeField]
    private Transform bone2Max; // кость для натягивания тетивы лука

    [Header("Aiming")]
    [SerializeField]
    private float maxAngleUp = 80f; // максимальный угол вверх
    [SerializeField]
    private float maxAngleDown = 50f; // максимальный угол вниз
    [SerializeField]
    private float aimSensitivity = 0.15f; // чувствительность прицеливания

    [Header("Power")]
    [SerializeField]
    private float minPower = 3f; // минимальная сила
    [SerializeField]
    private float maxPower = 15f; // максимальная сила
    [SerializeField]
    private float powerSensitivity = 300f; // пикселей для полной силы

    [Header("Trajectory")]
    [SerializeField]
    private int trajectorySteps = 30; // точек на траектории

    [SerializeField]
    private float trajectoryStepTime = 0.06f; // время между точками

    private Camera _camera;

    // Состояние
    private bool isAiming = false;
    private Vector2 startScreenPos; // начало прицеливания
    private float currentPower = 0f;

    private LineRenderer trajectoryLine;
    private Quaternion initialBoneRotation;

    // Стрела (заранее созданная для показа траектории)
    private Arrow currentArrow = null;

    public bool IsAiming => isAiming;
    public float CurrentPower => currentPower;
    /// <summary>
    /// Falls back to world right when no arrow transform is set.
    /// </summary>
    public Vector2 AimDirection => arrowTransform != null ? (Vector2)arrowTransform.right : Vector2.right;

    void Awake()
    {
        _camera = Camera.main;

        // Поиск костей если не назначены
        if (bone3 == null)
            bone3 = FindDeepChild(transform, "bone_3");

        if (arrowTransform == null)
            arrowTransform = FindDeepChild(transform, "arrow");

        SetupTrajectoryLine();

        SetBone2Min();
    }

    /// <summary>
    /// Depth-first search that returns the first match in pre-order, checking a child before that
    /// child's own descendants and before later siblings.
    /// </summary>
    Transform FindDeepChild(Transform parent, string name)
    {
        foreach (Transform child in parent)
        {
            if (child.name == name) return child;
            Transform found = FindDeepChild(child, name);
            if (found != null) return found;
        }
        return null;
    }

    void SetupTrajectoryLine()
    {
        trajectoryLine = GetComponent<LineRenderer>();
        if (trajectoryLine == null)
            trajectoryLine = gameObject.AddComponent<LineRenderer>();

        // The point count is fixed here and must equal trajectorySteps, which sizes the array
        // filled in DrawTrajectory.
        trajectoryLine.positionCount = trajectorySteps;
        trajectoryLine.startWidth = 0.08f;
        trajectoryLine.endWidth = 0.02f;
        trajectoryLine.material = new Material(Shader.Find("Sprites/Default"));
        trajectoryLine.sortingOrder = 10;
        trajectoryLine.startColor = new Color(1f, 1f, 1f, 0.5f);
        trajectoryLine.endColor = new Color(1f, 1f, 1f, 0f);
        // Stays hidden until StartAim or DrawTrajectory turns it on.
        trajectoryLine.enabled = false;
    }

    void Update()
    {
        // Both transforms can still be null if neither the inspector nor the name search supplied
        // them, and then the script stays idle.
        if (bone3 == null || arrowTransform == null) return;

        // An aim already held still ends in Fire on release.
        if (GameManager.Instance.gameController.levelCompleted && !isAiming) return;
        if (GameManager.Instance.gameController.noArrows) return;

        // Клик начала прицеливания
        if (Input.GetMouseButtonDown(0) && !isAiming)
        {
            StartAim();
        }

        // Процесс прицеливания
        if (isAiming)
        {
            // Если кнопка все еще удерживается
            if (Input.GetMouseButton(0))
            {
                UpdateAim();
            }
            else
            {
                // Выстрел
                Fire();
            }
        }
    }

    void SetBone2Min()
    {
        if (bone2 != null && bone2Min != null)
        {
            bone2.position = bone2Min.position;
        }
    }

    void SetBone2Max()
    {
        if (bone2 != null && bone2Max != null)
        {
            bone2.position = bone2Max.position;
        }
    }

    void StartAim()
    {
        GameManager.Instance.audioManager.PlayBowString();
        isAiming = true;

        SetBone2Max();

        startScreenPos = Input.mousePosition;
        currentPower = minPower;
        // Saved so that Fire can put the torso back to its pose at press time.
        initialBoneRotation = bone3.localRotation;

        // Удаляем предыдущую стрелу если есть
        if (currentArrow != null)
            Destroy(currentArrow.gameObject);

        // Without a prefab or holder no arrow is made, but isAiming stays true, so the preview
        // runs from arrowTransform and release still counts an arrow used.
        if (arrowPrefab == null || arrowHolder == null) return;

        // Создаем стрелу заранее
        currentArrow = Instantiate(arrowPrefab, arrowHolder);
        // A zeroed local pose places the arrow exactly on the holder, so it follows the bone while
        // aiming.
        currentArrow.transform.localPosition = Vector3.zero;
        currentArrow.transform.localRotation = Quaternion.identity;

        trajectoryLine.enabled = true;
    }

    void UpdateAim()
    {
        // Вертикаль - поворот руки
        Vector2 currentScreenPos = Input.mousePosition;
        Vector2 delta = currentScreenPos - startScreenPos;

        // Вверх-вниз: угол поворота руки
        float angle = Mathf.Clamp(-delta.y * aimSensitivity, -maxAngleUp, maxAngleDown);
        bone3.localRotation = Quaternion.Euler(0f, 0f, angle);

        // Влево-вправо: сила выстрела
        float powerFactor = Mathf.Clamp01(-delta.x / powerSensitivity);
        currentPower = Mathf.Lerp(minPower, maxPower, powerFactor);

        // Рисуем траекторию
        DrawTrajectory();
    }

    void DrawTrajectory()
    {
        trajectoryLine.enabled = true;

        Vector2 startPos;
        // The start point is taken from arrowTip first, then the spawned arrow, then
        // arrowTransform.
        if (arrowTip != null)
            startPos = arrowTip.position;
        else if (currentArrow != null)
            startPos = currentArrow.transform.position;
        else
            startPos = arrowTransform.position;

        // Uses the same direction and speed that Fire gives the Rigidbody2D, and Physics2D.gravity
        // matches its gravityScale of 1, so the curve follows the real flight.
        Vector2 initialVelocity = (currentArrow != null ? currentArrow.transform.right : arrowTransform.right) * currentPower;
        Vector2 gravity = Physics2D.gravity;

        Vector3[] points = new Vector3[trajectorySteps];

        for (int i = 0; i < trajectorySteps; i++)
        {
            // With the defaults, sample times run from 0 to 29 * 0.06 = 1.74 s, and each point is
            // the constant-acceleration position p0 + v t + g t² / 2.
            float t = i * trajectoryStepTime;
            Vector2 point = startPos + initialVelocity * t + 0.5f * gravity * t * t;
            points[i] = point;
        }

        trajectoryLine.SetPositions(points);
    }

    void Fire()
    {
        GameManager.Instance.audioManager.PlayFire();
        EventManager.EmitEvent(EventManager.HIDE_TUTOR);

        isAiming = false;

        // Отпускаем стрелу
        if (currentArrow != null)
        {
            // An arrow with power at or below 0.1 is discarded instead of launched.
            if (currentPower > 0.1f)
            {
                // Unparenting stops the arrow from following the bow bone once it flies.
                currentArrow.transform.SetParent(null);
                currentArrow.SetFired();

                // Физика - оставляем rotation как есть
                Rigidbody2D rb = currentArrow.GetComponent<Rigidbody2D>();
                // Physics components are added only when the prefab lacks them.
                if (rb == null)
                    rb = currentArrow.gameObject.AddComponent<Rigidbody2D>();

                rb.linearVelocity = currentArrow.transform.right * currentPower;
                rb.gravityScale = 1f;

                // Коллайдер
                if (currentArrow.GetComponent<Collider2D>() == null)
                    currentArrow.gameObject.AddComponent<BoxCollider2D>();
            }
            else
            {
                Destroy(currentArrow.gameObject);
            }
        }

        currentArrow = null;
        trajectoryLine.enabled = false;
        currentPower = 0f;

        bone3.localRotation = initialBoneRotation;

        // Возврат тетивы
        SetBone2Min();

        // Called on every release, including when no arrow was launched.
        GameManager.Instance.gameController.ArrowUsed();
    }
}
