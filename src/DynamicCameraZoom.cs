/*
 * Widens an orthographic camera as the player speeds up. Each frame, the speed of the last bone of
 * a Jelly under the player maps to a size between the base zoom and the far zoom, and the camera
 * eases toward that size. Start takes the base size from the camera, and SetZoom can later replace
 * it.
 */
using UnityEngine;
using DG.Tweening;

public class DynamicCameraZoom : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private Transform playerTransform; // объект игрока
    [SerializeField] private Camera targetCamera;

    [Header("Zoom Settings")]
    [SerializeField] private float defaultZoom = 5f;      // стандартный вид
    [SerializeField] private float maxZoom = 8f;          // вид издалека
    [SerializeField] private float zoomSmoothTime = 0.2f; // плавность изменения зума
    [SerializeField] private float zoomSpeed = 5f;        // максимальная скорость изменения зума

    [Header("Speed Thresholds")]
    [SerializeField] private float speedThreshold = 5f;   // скорость, с которой начинается зум
    [SerializeField] private float maxSpeedForZoom = 15f; // скорость для максимального зума

    /// <summary>
    /// SmoothDamp reads and writes this velocity each frame, so it must persist between calls for
    /// the easing to stay continuous.
    /// </summary>
    private float currentZoomVelocity; // для SmoothDamp

    private void Start()
    {
        if (targetCamera == null)
        {
            targetCamera = Camera.main;
        }

        if (targetCamera != null)
        {
            // The base zoom comes from the camera's current size, so the inspector value of
            // defaultZoom only matters until Start runs.
            defaultZoom = targetCamera.orthographicSize;
        }
    }

    private void Update()
    {
        if (playerTransform == null || targetCamera == null)
            return;

        UpdateZoom();
    }

    private void UpdateZoom()
    {
        float speed = GetPlayerSpeed();

        // Регулируем размер камеры в зависимости от скорости
        float zoomFactor = Mathf.InverseLerp(speedThreshold, maxSpeedForZoom, speed);
        zoomFactor = Mathf.Clamp01(zoomFactor);

        float targetSize = Mathf.Lerp(defaultZoom, maxZoom, zoomFactor);
        // zoomSpeed caps how fast the size may change per second, and zoomSmoothTime sets roughly
        // how long reaching the target takes.
        targetCamera.orthographicSize = Mathf.SmoothDamp(
            targetCamera.orthographicSize,
            targetSize,
            ref currentZoomVelocity,
            zoomSmoothTime,
            zoomSpeed
        );
    }

    private float GetPlayerSpeed()
    {
        // Получаем скорость из Jelly
        Jelly jelly = playerTransform.GetComponentInChildren<Jelly>();

        if (jelly != null)
        {
            Transform[] bones = jelly.GetBones();

            if (bones != null && bones.Length != 0)
            {
                // Speed is read from the last bone's Rigidbody2D. A missing Jelly, bones or body
                // gives 0, and the camera settles back to the base size.
                Rigidbody2D body = bones[bones.Length - 1].GetComponent<Rigidbody2D>();

                if (body != null)
                {
                    return body.linearVelocity.magnitude;
                }
            }
        }

        return 0f;
    }

    public void SetZoom(float zoom, float duration = 0.5f)
    {
        defaultZoom = zoom;
        if (targetCamera != null)
        {
            targetCamera.DOOrthoSize(zoom, duration);
        }
    }
}
