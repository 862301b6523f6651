/*
 * Tilts the camera with A/D or the arrow keys and points 2D gravity along the camera's down
 * direction every frame. Nothing updates once the game controller reports no lives left.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class WorldTiltController : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private Transform cameraTransform;

    [Header("Settings")]
    [SerializeField] private float tiltSpeed = 60f;
    [SerializeField] private float maxTiltAngle = 30f;

    private float currentTilt;
    private Vector2 tiltInput;

    void Start()
    {
        if (cameraTransform == null)
            cameraTransform = Camera.main.transform;
    }

    public void OnTilt(InputAction.CallbackContext context)
    {
        tiltInput = context.ReadValue<Vector2>();
    }

    void Update()
    {
        if (GameManager.Instance.gameController.lives <= 0) return;
        
        float direction = 0;
        // A or Left gives +1, which rotates the camera to a negative z angle; when both sides are
        // held, A or Left wins.
        if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow))
            direction = 1f;
        else if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow))
            direction = -1f;
        
        ApplyCameraTilt(direction);
        UpdateGravity();
    }

    void ApplyCameraTilt(float direction)
    {
        if (Mathf.Approximately(direction, 0)) return;

        float tiltDelta = direction * tiltSpeed * Time.deltaTime;
        // With tiltSpeed 60, holding a key for half a second adds 30 degrees, the default
        // maxTiltAngle limit.
        currentTilt = Mathf.Clamp(currentTilt + tiltDelta, -maxTiltAngle, maxTiltAngle);
        
        cameraTransform.rotation = Quaternion.Euler(0, 0, -currentTilt);
    }

    void UpdateGravity()
    {
        // Runs even without input and keeps a fixed magnitude of 9.81.
        Physics2D.gravity = -cameraTransform.up * 9.81f;
    }
}
