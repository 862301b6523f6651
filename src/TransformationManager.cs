/*
 * Controls a Jelly character that switches between a normal prefab and a crumb prefab, and moves
 * the camera after it. Update reads Space for a jump and E for a mode switch, and it spends the
 * stored crumb time while crumb mode is on, switching back when that time runs out. A switch
 * deactivates the current character and, after transitionDuration, spawns the other prefab at the
 * old centre bone with the old velocity. LateUpdate then moves the camera using a dead zone, a
 * speed that grows with distance, and an instant snap when the player is too far away.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;
using TigerForge;
using YG;

public class TransformationManager : MonoBehaviour
{
    [SerializeField]
    private GameObject playerHandler;

    [Header("Prefabs")]
    [SerializeField]
    private GameObject normalJellyPrefab; // Префаб обычного состояния
    [SerializeField]
    private GameObject crumbJellyPrefab; // Префаб крошащегося состояния

    [Header("Transition Effect")]
    [SerializeField]
    private ParticleSystem transformParticles; // Particle system
    [SerializeField]
    private float transitionDuration = 0.2f; // Длительность перехода

    // Текущий активный персонаж
    private Jelly currentCharacter;
    /// <summary>
    /// ChangeMode sets this to true right away, before the new prefab exists, so the countdown
    /// already runs during the transition.
    /// </summary>
    private bool isCrumbMode = false;

    // Таймер для крошащегося состояния
    private float crumbDuration = 3f;
    private float crumbTimer;

    /// <summary>
    /// Crumb time budget in seconds: AddCrumbModeTime adds to it, and Update spends it only while
    /// in crumb mode.
    /// </summary>
    private float hasCrumbModeTime;
    [SerializeField]
    private TextMeshProUGUI labelCrumbModeTime;
    /// <summary>
    /// Cooldown in seconds after each accepted mode switch; Update counts it down.
    /// </summary>
    private float changeModeDelay;

    [Header("Camera Follow")]
    [SerializeField]
    private float followSpeed = 10f; // Скорость следования
    [SerializeField]
    private Vector2 deadZone = new Vector2(1f, 1f); // Мертвая зона
    [SerializeField]
    private float lookAheadFactor = 0.005f;
    [SerializeField]
    private float teleportDistance = 20f; // Дистанция для телепорта
    [SerializeField]
    private float fastDistanceThreshold = 5f; // Дистанция для быстрого следования

    [SerializeField]
    private float maxFollowSpeed = 30f; // Максимальная скорость следования
    [SerializeField]
    private float maxDistanceForMaxSpeed = 15f; // Дистанция для максимальной скорости

    [SerializeField]
    private Transform cameraTransform;
    private Vector3 currentVelocity;
    private Vector3 lastPlayerPosition;

    private void Start()
    {
        // Инициализация: находим текущий персонаж

        currentCharacter = playerHandler.GetComponentInChildren<Jelly>();
        if (currentCharacter != null) 
            lastPlayerPosition = currentCharacter.transform.position;

        if (cameraTransform == null)
            cameraTransform = Camera.main.transform;

        UpdateAbilitiesLabels();
    }

    public void AddCrumbModeTime(float addTime)
    {
        hasCrumbModeTime += addTime;
        UpdateAbilitiesLabels();
    }

    private void Update()
    {
        // With no lives left, input, the cooldown and the crumb countdown all pause.
        if (GameManager.Instance.gameController.lives <= 0) return;

        if (changeModeDelay > 0) changeModeDelay -= Time.deltaTime;

        // Управление (кнопка Space)
        if (Input.GetKeyDown(KeyCode.Space))
        {
            currentCharacter?.Jump();
        }

        // Управление (кнопка E)
        if (Input.GetKeyUp(KeyCode.E))
        {
            ChangeMode();
        }

        // Игра "таймер" с крошением
        if (isCrumbMode)
        {
            hasCrumbModeTime -= Time.deltaTime; // если в крошащем режиме идёт отсчёт этого режима
            if (hasCrumbModeTime < 0)
            {
                // Any overshoot below zero is clamped before the exit, so the label never shows a
                // negative time.
                hasCrumbModeTime = 0;
                ExitCrumbMode();
            }
            UpdateAbilitiesLabels();
        }
    }

    private void UpdateAbilitiesLabels()
    {
        // Shows one decimal plus the suffix; for example, 2.34 seconds is shown as 2.3c.
        labelCrumbModeTime.text = $"{hasCrumbModeTime:0.0}c";
    }

    public void ChangeMode()
    {
        if (GameManager.Instance.gameController.lives == 0) return;
        // For example, pressing E at time 0 sets a 2 s cooldown, so a second press at 1.5 s is
        // ignored. The timer in Update calls ExitCrumbMode directly and so is not held back by
        // this cooldown.
        if (changeModeDelay > 0) return;
        changeModeDelay = 2;

        // Leaving crumb mode is always allowed. Entering it needs stored time, and with none the
        // press does nothing, although the cooldown has already been set.
        if (isCrumbMode)
        {
            ExitCrumbMode();
        }
        else if (hasCrumbModeTime > 0)
        {
            Debug.Log("Enter Crumb Mode");
            isCrumbMode = true;
            TransformToCrumb();

            // modify tutors
            if (GameManager.Instance.gameData.data.currentLevelID == 0 && GameManager.Instance.gameController.tutorTextIndex == 3)
            {
                // Only on level 0, entering crumb mode at tutorial step 3 moves the tutorial to
                // step 4.
                GameManager.Instance.gameController.tutorTextIndex = 4;
                EventManager.EmitEvent(EventManager.UPDATE_TUTOR);
            }
        } 
    }

    public void ExitCrumbMode()
    {
        Debug.Log("Exit Crumb Mode. isCrumbMode=" + isCrumbMode);

        // Because of this guard, a second call does nothing until crumb mode is entered again.
        if (!isCrumbMode) return;
        isCrumbMode = false;
        TransformBackToNormal();

        // modify tutors
        if (GameManager.Instance.gameData.data.currentLevelID == 0 && GameManager.Instance.gameController.tutorTextIndex == 5)
        {
            // Only on level 0, leaving crumb mode at tutorial step 5 sets the tutorial index to
            // -1.
            GameManager.Instance.gameController.tutorTextIndex = -1;
            EventManager.EmitEvent(EventManager.UPDATE_TUTOR);
        }
    }

    // Для внешнего использования
    public void TransformToCrumb()
    {
        StartCoroutine(TransformRoutine(crumbJellyPrefab, crumbDuration, true));
    }

    public void TransformBackToNormal()
    {
        // A transform still in progress (crumb time ran out while entering) is cancelled, so only
        // one character is created.
        StopAllCoroutines();
        StartCoroutine(TransformRoutine(normalJellyPrefab, 0, false));
    }

    // Корутина трансформации
    private System.Collections.IEnumerator TransformRoutine(GameObject newPrefab, float duration, bool toCrumb)
    {
        // Эффект трансформации в месте нынешнего состояния
        if (transformParticles != null)
        {
            transformParticles.transform.position = currentCharacter.transform.position;
            transformParticles.Play();
        }

        // Needs currentCharacter to be set. The position and velocity are read from the old
        // character before it is removed, and the velocity comes from its first child Rigidbody2D.
        Vector3 oldPosition = currentCharacter.GetCenterBoneTransform().position;
        Rigidbody2D oldRb = currentCharacter.GetComponentInChildren<Rigidbody2D>();
        Vector2 oldVelocity = oldRb != null ? oldRb.linearVelocity : Vector2.zero;

        // удаляем старый объект
        currentCharacter.gameObject.SetActive(false);
        // The old character is deactivated at once but destroyed only after 2 s, which is longer
        // than the default 0.2 s wait, so it still exists during the swap.
        Destroy(currentCharacter.gameObject, 2f);

        // Ждем дозволенное время
        yield return new WaitForSeconds(transitionDuration);

        // cоздаем новый
        GameObject newCharacter = Instantiate(newPrefab, oldPosition, Quaternion.identity);
        newCharacter.transform.parent = playerHandler.transform;
        // currentCharacter changes only after the wait, so until then jumps and the camera still
        // target the old, inactive object.
        currentCharacter = newCharacter.GetComponent<Jelly>();

        // Восстанавливаем скорость
        Rigidbody2D newRb = newCharacter.GetComponentInChildren<Rigidbody2D>();
        if (newRb != null)
        {
            newRb.linearVelocity = oldVelocity;
        }

        // Sets the mode flag to match the prefab that was actually created.
        isCrumbMode = toCrumb;
        if (toCrumb)
        {
            crumbTimer = duration;
        }
    }

    public bool IsCrumbMode()
    {
        return isCrumbMode;
    }

    public Jelly CurrentPlayer()
    {
        return currentCharacter;
    }

    // Следование камеры
    private void LateUpdate()
    {
        FollowPlayer();
    }

    private void FollowPlayer()
    {
        // The camera stays still while no character exists.
        if (currentCharacter == null) return;

        Transform playerTransform = currentCharacter.GetCenterBoneTransform();
        // The offset from the camera to the player.
        Vector3 playerOffset = playerTransform.position - cameraTransform.position;
        playerOffset.z = 0; // работаем только в 2D
        float distanceToTarget = playerOffset.magnitude;

        // Проверяем не слишком ли далеко цель (телепорт)
        if (distanceToTarget > teleportDistance)
        {
            Debug.Log($"Camera teleported! Distance was {distanceToTarget}");
            Vector3 newCameraPos = playerTransform.position;
            newCameraPos.z = cameraTransform.position.z;
            cameraTransform.position = newCameraPos;
            currentVelocity = Vector3.zero;
            return;
        }

        // Вычисляем скорость игрока (для предсказания движения)
        Vector3 playerVelocity = (playerTransform.position - lastPlayerPosition) / Time.deltaTime;
        lastPlayerPosition = playerTransform.position;

        // Точка, куда идёт камера (опережает игрока)
        Vector3 lookAheadPosition = playerTransform.position + playerVelocity * lookAheadFactor;
        lookAheadPosition.z = cameraTransform.position.z;

        // Проверяем находится ли игрок в мёртвой зоне
        Vector3 moveVector = Vector3.zero;

        // Горизонтальная мёртвая зона
        if (Mathf.Abs(playerOffset.x) > deadZone.x)
        {
            // Only the part of the offset beyond the dead zone is followed. For example, an x
            // offset of 3 with a dead zone of 1 gives a move of 2, and an offset of -0.5 gives 0.
            moveVector.x = playerOffset.x - Mathf.Sign(playerOffset.x) * deadZone.x;
        }

        // Вертикальная мёртвая зона
        if (Mathf.Abs(playerOffset.y) > deadZone.y)
        {
            moveVector.y = playerOffset.y - Mathf.Sign(playerOffset.y) * deadZone.y;
        }

        if (moveVector != Vector3.zero)
        {
            // The target keeps the camera's z. SmoothDamp then eases toward it with a 0.2 s smooth
            // time, capped at currentSpeed, and carries currentVelocity from frame to frame.
            Vector3 followPosition = cameraTransform.position + moveVector;
            followPosition.z = cameraTransform.position.z;

            // Если игрок далеко адаптирует скорость камеры
            float currentSpeed = followSpeed;

            if (distanceToTarget > fastDistanceThreshold)
            {
                // Speed ramps linearly between the thresholds. For example, at 10 units t =
                // InverseLerp(5, 15, 10) = 0.5, so the speed is Lerp(10, 30, 0.5) = 20; at 15
                // units or more it is 30.
                float t = Mathf.InverseLerp(fastDistanceThreshold, maxDistanceForMaxSpeed, distanceToTarget);
                currentSpeed = Mathf.Lerp(followSpeed, maxFollowSpeed, t);
            }

            // Плавно перемещаем камеру
            cameraTransform.position = Vector3.SmoothDamp(
                cameraTransform.position,
                followPosition,
                ref currentVelocity,
                0.2f,
                currentSpeed
            );
        }
    }

}
