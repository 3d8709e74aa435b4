using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Arcade flight model. A controller sets the flags and calls DoUpdate once per frame, and speeds
/// ease toward targets those flags choose.
/// </summary>
public class Ship : MonoBehaviour
{
    #region Steering

    public const float Acceleration = 20; // if we have to speed up or slow down, do so at a rate of 20m/s^2
    public const float CorrectionAcceleration = 40; // if we're not really trying to speed up or slow down, accelerate back towards the default speed at a rate of 40m/s^2
    public const float MaxSpeed = 60; // maximum speed is 60m/s
    public const float DefaultSpeed = 40; // default speed is 40
    public const float MinSpeed = 20; // minimum speed is 20
    public const float TurnAcceleration = 180; // if we have to speed up or slow down, do so at a rate of 180 deg/sec^2
    public const float TurnCorrectionAcceleration = 220; // if we're not really trying to turn, accelerate back towards 0 at a rate of 220 deg/s^2
    public const float MaxTurnSpeed = 150; // maximum turn speed is 150 deg/sec
    public const float ClimbAcceleration = 50; // if we have to climb or descend, do so at a rate of 50 m/s
    public const float ClimbCorrectionAcceleration = 10; // if we're not really trying to climb or descend, accelerate back toward 0 at a rate of 10 m/s
    public const float MaxClimbSpeed = 30; // maximum climb speed is 30 m/s
    public const float MaxTilt = 45; // the ship tilts at a maximum of 45 degrees when turning
    public const float MaxClimbTilt = 35; // maximum climb tilt is 35 degrees

    private Rigidbody m_rigidbody;

    private float m_desiredVelocity;
    private float m_desiredTurnSpeed;
    private float m_desiredClimb;

    #endregion

    #region Model

    private Quaternion m_initialMeshRotation;

    #endregion

    #region Targeting

    public const float TargetingRange = 400;

    public float TargetingInterval;
    private float m_timeToNextTargeting;
    private WeaponTarget m_myWeaponTarget;

    public event Action<Ship> OnDestroyed;

    #endregion

    public GameObject DestructionEffect;

    private AudioSource m_boostAudioSource;
    private bool m_forwardWasPressed;

    #region State

    public float CurrentVelocity { get; private set; }
    public float CurrentTurnSpeed { get; private set; }
    public float CurrentFacingDirection { get; private set; } // actually rotation of the rigidbody -- we need to track this separately from euler angles because those can flip between 0/360
    public float CurrentClimbSpeed { get; private set; }
    public Transform Model { get; private set; }

    public bool IsAccelerating { get; private set; }
    public bool IsTurning { get; private set; }
    public bool IsClimbing { get; private set; }

    public WeaponTarget Target { get; private set; }

    #endregion

    #region Control (input from elsewhere)

    public bool ForwardPressed { get; set; }
    public bool BackPressed { get; set; }
    public bool LeftPressed { get; set; }
    public bool RightPressed { get; set; }
    public bool UpPressed { get; set; }
    public bool DownPressed { get; set; }

    #endregion

    private void Awake()
    {
        m_rigidbody = GetComponentInChildren<Rigidbody>();
        Model = GetComponentInChildren<MeshRenderer>().transform;
        m_initialMeshRotation = Model.localRotation;
        CurrentFacingDirection = transform.rotation.eulerAngles.y;
        m_myWeaponTarget = GetComponentInChildren<WeaponTarget>();
        // The boost AudioSource must be on the second child. GetChild throws if there is none.
        m_boostAudioSource = transform.GetChild(1).GetComponent<AudioSource>();
    }

    /// <summary>
    /// Distributes forces, turns the model, and calculates targeting
    /// </summary>
    public void DoUpdate()
    {
        // play the boost sound when forward is first pressed
        if (ForwardPressed && !m_forwardWasPressed)
        {
            // Plays only on the frame Forward goes from released to pressed.
            m_boostAudioSource.Play();
        }
        m_forwardWasPressed = ForwardPressed;

        // velocity acceleration
        m_desiredVelocity = Util.SelectFromThree(MaxSpeed, MinSpeed, DefaultSpeed, ForwardPressed, BackPressed);
        // True only when desired and current speed lie on the same side of default. E.g. desired
        // 60 at current 50 gives 20*10>0, using 20 m/s². At exactly 40 the product is 0 and the 40
        // m/s² rate applies.
        IsAccelerating = m_desiredVelocity != DefaultSpeed && ((m_desiredVelocity - DefaultSpeed) * (CurrentVelocity - DefaultSpeed)) > 0; // we're accelerating if we're not targeting the default speed and we're either correcting toward it or away
        CurrentVelocity = Util.TimeLerpToward(CurrentVelocity, m_desiredVelocity, IsAccelerating ? Acceleration : CorrectionAcceleration);

        // how much do we turn?
        m_desiredTurnSpeed = Util.SelectFromThree(-MaxTurnSpeed, MaxTurnSpeed, 0, LeftPressed, RightPressed);
        // The same sign test: with zero or opposite turn speed, the faster correction rate
        // applies.
        IsTurning = m_desiredTurnSpeed != 0 && m_desiredTurnSpeed * CurrentTurnSpeed > 0;
        CurrentTurnSpeed = Util.TimeLerpToward(CurrentTurnSpeed, m_desiredTurnSpeed, IsTurning ? TurnAcceleration : TurnCorrectionAcceleration);

        // how much do we ascend or descend?
        m_desiredClimb = Util.SelectFromThree(-MaxClimbSpeed, MaxClimbSpeed, 0, DownPressed, UpPressed);
        IsClimbing = m_desiredClimb != 0 && m_desiredClimb * CurrentClimbSpeed > 0;
        // Unlike speed and turn, any climb input uses ClimbAcceleration. The slower rate applies
        // only with no input.
        CurrentClimbSpeed = Util.TimeLerpToward(CurrentClimbSpeed, m_desiredClimb, IsClimbing || m_desiredClimb != 0 ? ClimbAcceleration : ClimbCorrectionAcceleration);

        // movement
        var desiredVelocity = transform.TransformDirection(new Vector3(0, 0, CurrentVelocity));
        // Climb is a separate vertical velocity, not a pitch of the ship.
        desiredVelocity.y = CurrentClimbSpeed;
        m_rigidbody.velocity = desiredVelocity;

        // orientation
        CurrentFacingDirection += CurrentTurnSpeed * Time.deltaTime;
        // Only yaw reaches the body. Bank and pitch below are cosmetic. A full 150 deg/s turn
        // banks 45 degrees, and a 15 m/s climb pitches 17.5.
        m_rigidbody.transform.rotation = Quaternion.Euler(new Vector3(0, CurrentFacingDirection, 0));

        // tilt the ship mesh based on its turn
        Model.transform.localRotation = Quaternion.Euler(MaxClimbTilt * (-CurrentClimbSpeed / MaxClimbSpeed), 0, MaxTilt * (-CurrentTurnSpeed / MaxTurnSpeed)) * m_initialMeshRotation;

        // update targeting
        if (TargetingInterval == 0)
        {
            // An interval of 0 retargets every frame.
            UpdateTargeting();
        }
        else
        {
            m_timeToNextTargeting -= Time.deltaTime;
            if (m_timeToNextTargeting <= 0)
            {
                UpdateTargeting();
                // A random delay of 0 to TargetingInterval spreads searches across frames.
                m_timeToNextTargeting = UnityEngine.Random.value * TargetingInterval;
            }
        }
    }

    /// <summary>
    /// Maintain a target with a weapon on this ship, or select a new one
    /// </summary>
    /// <returns>The current target, or null if none is in range.</returns>
    private WeaponTarget CalculateTarget()
    {
        //maintain a target
        if (Target != null)
        {
            Vector3 distVec = (Target.transform.position - this.transform.position);
            // Kept until beyond 400 units, even if a closer candidate appears.
            if (distVec.sqrMagnitude > (TargetingRange * TargetingRange))
                Target = null;
            else
                return Target;
        }
        
        // Player ships search enemy instances, and all others search player instances.
        var weaponTargets = (m_myWeaponTarget.IsPlayer) ? WeaponTarget.EnemyInstances : WeaponTarget.PlayerInstances;
        // Nearest candidate within 400 units. Null when none qualifies or the list is empty.
        this.Target = weaponTargets
                .Select(weaponTarget => new { weaponTarget, sqrMagnitude = (weaponTarget.transform.position - transform.position).sqrMagnitude })
                .Where(x => x.sqrMagnitude <= (TargetingRange * TargetingRange)) // Get values closer than 400 units
                .OrderBy(x => x.sqrMagnitude)//select nearer target
                .Select(x => x.weaponTarget)
                .FirstOrDefault(); // Get the weapon target object of the first result (which will be the closest if one exists), and leave Target null if not

        return Target;
    }

    private void UpdateTargeting()
    {
        CalculateTarget();
    }

    private void OnDrawGizmos()
    {
        if (Target == null)
            Gizmos.color = Color.blue;
        else
            Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, 20);
    }

    #region Destruction
    private void OnDestroy()
    {
        if (OnDestroyed != null)
        {
            // Fires before the effect spawns. GameMode's handlers remove the ship here.
            OnDestroyed(this);
        }
        // Requires GameMode.Instance. No effect is spawned during shutdown.
        if (GameMode.Instance.IsPlaying)
            Instantiate(DestructionEffect, transform.position, transform.rotation);
    }
    #endregion
}
