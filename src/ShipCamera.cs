/*
 * Follows a target ship from behind and shows the view through the camera's render texture, which
 * is letterboxed onto the screen. SetUpTarget must run after Target is assigned and before
 * LateUpdate relies on the cached ship; it also spawns reticles on the ship model and subscribes
 * to its destruction. Each LateUpdate eases a lagging yaw toward the ship's heading and sets the
 * look distance and field of view from the ship's speed. It then places the camera at a fixed
 * offset from a point ahead of the ship. After the ship is destroyed, the camera drifts backward
 * instead.
 */
using UnityEngine;

public class ShipCamera : MonoBehaviour
{
    public GameObject ReticlePrefab;
    public Texture2D BackgroundTexture;
    public Transform Target;
    private Camera m_camera;

    private static readonly Vector3 PositionOffset = new Vector3(0.0f, 12.2f, -57.88f);
    private static readonly Quaternion RotationOffset = Quaternion.Euler(14.0657f, 0.0f, 0.0f);
    private const float TurnAcceleration = 20.0f;
    private const float MaxTurnSpeed = 180.0f;
    private const float MaxTurnCorrectionSpeed = 180.0f;
    private const float MaxTurnError = 15.0f;
    private const float LookTargetDistance = 40.0f;
    private const float BoostLookTargetDistance = 36.0f;
    private const float SlowLookTargetDistance = 39.0f;
    private const float BoostFovFactor = 0.15f;
    private const float SlowFovFactor = -0.15f;

    private const float ShipDestroyedSpeed = 10.0f;

    private Quaternion m_initialTargetRotation;
    private Ship m_ship;
    private Health m_health;
    private float m_currentFacingDirection;
    private float m_originalFov;
    /// <summary>
    /// Starts at the resting distance so the first frame matches the default-speed case.
    /// </summary>
    private float m_currentTargetDistance = LookTargetDistance;

    private Vector3 GetLookTarget()
    {
        // A point m_currentTargetDistance units along the target's forward axis; the camera is
        // positioned relative to this point, not to the ship itself.
        return Target.transform.position + Target.transform.rotation * Vector3.forward * m_currentTargetDistance;
    }

    public void SetUpTarget()
    {
        // LateUpdate applies the inverse of this starting rotation, so if it is a pure yaw the
        // camera begins aligned with the world axes rather than doubling that yaw.
        m_initialTargetRotation = Target.rotation;
        m_ship = Target.GetComponent<Ship>();
        m_health = Target.GetComponentInChildren<Health>();
        m_currentFacingDirection = m_ship.transform.rotation.eulerAngles.y;

        // Two reticles parented to the ship model at local y of -30 (index 0) and -50 (index 1),
        // so they move with the model.
        for (int reticleIndex = 0; reticleIndex < 2; ++reticleIndex)
        {
            GameObject reticle = Object.Instantiate(ReticlePrefab);
            reticle.transform.parent = m_ship.Model;
            reticle.transform.localPosition = new Vector3(0.0f, -(30.0f + reticleIndex * 20.0f), 0.0f);
        }

        // HandleShipDestroyed removes this handler again, so each SetUpTarget call pairs with one
        // unsubscribe.
        m_ship.OnDestroyed += HandleShipDestroyed;
    }

    private void HandleShipDestroyed(Ship ship)
    {
        ship.OnDestroyed -= HandleShipDestroyed;
        // Clearing Target switches LateUpdate to its drift branch on the next frame.
        Target = null;
        m_ship = null;
        m_health = null;
    }

    private void Start()
    {
        m_camera = GetComponent<Camera>();
        // Speed scaling always multiplies this stored base, so the field of view never compounds
        // from frame to frame.
        m_originalFov = m_camera.fieldOfView;
    }

    private void LateUpdate()
    {
        if (Target == null)
        {
            // Drifts along the camera's own backward axis at ShipDestroyedSpeed, 10 units per
            // second.
            transform.position = transform.position + transform.rotation * Vector3.back * ShipDestroyedSpeed * Time.deltaTime;
            return;
        }

        Quaternion rotation = Quaternion.Inverse(m_initialTargetRotation);
        // The goal yaw trails the ship's heading in proportion to its turn rate; at half of
        // Ship.MaxTurnSpeed it sits 7.5 degrees behind, and at full rate 15 degrees behind.
        float targetFacingDirection = m_ship.CurrentFacingDirection - MaxTurnError * (m_ship.CurrentTurnSpeed / Ship.MaxTurnSpeed);
        m_currentFacingDirection = Util.TimeLerpToward(m_currentFacingDirection, targetFacingDirection, m_ship.IsTurning ? MaxTurnSpeed : MaxTurnCorrectionSpeed);
        // However the easing went, the camera yaw is kept within 15 degrees either side of the
        // ship's heading.
        m_currentFacingDirection = Mathf.Clamp(m_currentFacingDirection, m_ship.CurrentFacingDirection - MaxTurnError, m_ship.CurrentFacingDirection + MaxTurnError);
        rotation *= Quaternion.Euler(0.0f, m_currentFacingDirection, 0.0f);

        if (m_ship.CurrentVelocity == Ship.DefaultSpeed)
        {
            m_currentTargetDistance = LookTargetDistance;
            m_camera.fieldOfView = m_originalFov;
        }
        else if (m_ship.CurrentVelocity > Ship.DefaultSpeed)
        {
            // At 20 above default speed t is 1, giving distance 36 and field of view ×1.15; t is
            // not clamped, so 30 above gives distance 34 and ×1.225.
            float t = (m_ship.CurrentVelocity - Ship.DefaultSpeed) / 20.0f;
            m_currentTargetDistance = LookTargetDistance + (BoostLookTargetDistance - LookTargetDistance) * t;
            m_camera.fieldOfView = m_originalFov * (1.0f + BoostFovFactor * t);
        }
        else
        {
            // Dividing by -20 keeps t positive below default speed; 20 below gives distance 39 and
            // field of view ×0.85.
            float t = (m_ship.CurrentVelocity - Ship.DefaultSpeed) / -20.0f;
            m_currentTargetDistance = LookTargetDistance + (SlowLookTargetDistance - LookTargetDistance) * t;
            m_camera.fieldOfView = m_originalFov * (1.0f + SlowFovFactor * t);
        }


        Vector3 lookTarget = GetLookTarget();
        // The rotated offset (12.2 up, 57.88 back) is added to the ahead point, so the camera sits
        // behind and above the ship and turns with the eased yaw.
        transform.position = lookTarget + rotation * PositionOffset;
        transform.rotation = rotation * RotationOffset;
    }

    private void OnGUI()
    {
        // GameMode's GUI is drawn with the camera's texture active and at its size; resetting to
        // null afterwards sends the drawing below to the screen.
        RenderTexture.active = m_camera.targetTexture;
        GameMode.Instance.DoGui(m_camera.targetTexture.width, m_camera.targetTexture.height);
        RenderTexture.active = null;

        float aspect = (float)m_camera.targetTexture.width / m_camera.targetTexture.height;
        float screenAspect = (float)Screen.width / Screen.height;

        GUI.BeginGroup(new Rect(0, 0, Screen.width, Screen.height));
        // The background fills whatever bars the aspect fitting leaves uncovered.
        GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), BackgroundTexture);
        if (aspect == screenAspect)
        {
            GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), m_camera.targetTexture);
        }
        else if (aspect > screenAspect)
        {
            // A wider texture gets bars above and below; for example, a 16:9 texture on a 4:3
            // screen uses 0.75 of the screen height, centred vertically.
            float viewportHeight = Screen.height * (screenAspect / aspect);
            float viewportHalfHeight = viewportHeight * 0.5f;
            GUI.DrawTexture(new Rect(0, Screen.height / 2.0f - viewportHalfHeight, Screen.width, viewportHeight), m_camera.targetTexture);
        }
        else
        {
            // A narrower texture is fitted to full height and centred horizontally, with bars on
            // the left and right.
            float viewportWidth = Screen.width * (aspect / screenAspect);
            float viewportHalfWidth = viewportWidth * 0.5f;
            GUI.DrawTexture(new Rect(Screen.width / 2.0f - viewportHalfWidth, 0, viewportWidth, Screen.height), m_camera.targetTexture);
        }
        GUI.EndGroup();
    }
}
