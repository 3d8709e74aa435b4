/*
 * Drives a Ship without player input by setting the same control flags a player would, then
 * calling its DoUpdate every frame. Update counts down a random decision timer and calls
 * MakeDecisions every frame while the ship has a Target or is flying home, and otherwise only when
 * the timer runs out. MakeDecisions chases the Target through NavigateToTarget, heads back to
 * ReturnTarget once the ship strays too far, and wanders at random when the timer expires.
 * m_returning is shared between Update and MakeDecisions.
 */
using System;
using UnityEngine;

internal class AiShipControl : MonoBehaviour
{
    private const float DistanceToReturn = 1000;
    private const float DistanceToStopReturn = 200;
    private const float FastSpeedRange = 250;
    private const float SlowSpeedRange = 100;
    private const float SteeringAngleThreshold = 2;
    private const float FiringAngleThreshold = 5;
    private const float ClimbDistanceThreshold = 7;
    private const float PassDistanceBeforeTurning = 200;
    private const float MinChasingHeight = 100;

    private Ship m_ship;
    private Weapon m_weapon;
    /// <summary>
    /// ReturnTarget sits at the origin, 200 units up.
    /// </summary>
    private static readonly Vector3 ReturnTarget = new Vector3(0, DistanceToStopReturn);
    private float m_timeToNextDecision;
    private bool m_returning;

    private void Awake()
    {
        m_ship = GetComponent<Ship>();
        m_weapon = GetComponentInChildren<Weapon>();
    }

    private void NavigateToTarget(Vector3 target)
    {
        // vector towards target
        var deltaPosition = target - transform.position;
        var sqrDistanceToTarget = deltaPosition.sqrMagnitude;

        // angle to target
        var desiredOrientation = Quaternion.LookRotation(Quaternion.Inverse(transform.rotation) * deltaPosition);
        var angleToTarget = desiredOrientation.eulerAngles.y;
        // Maps the yaw from [0, 360) to [-180, 180), with negative meaning left; for example, 350
        // gives (350 + 540) % 360 - 180 = -10.
        var normalizedAngleToTarget = (angleToTarget + 180 + 360) % 360 - 180;

        m_ship.LeftPressed = normalizedAngleToTarget < -SteeringAngleThreshold;
        m_ship.RightPressed = normalizedAngleToTarget > SteeringAngleThreshold;

        var speedUp = false;

        if (m_ship.LeftPressed || m_ship.RightPressed)
        {
            var turnAngle = Mathf.Abs(normalizedAngleToTarget);
            var turnSpeed = Mathf.Abs(m_ship.CurrentTurnSpeed);
            var turnStopTime = turnSpeed / Ship.TurnCorrectionAcceleration;
            // This is the angle covered while braking at the correction rate Ship uses once no
            // turn key is held. At 110 deg/s braking takes 0.5 s and 27.5 degrees, so with 20
            // degrees left the keys are released and the ship glides onto the heading.
            var turnDistance = turnSpeed * turnStopTime / 2;
            if (turnDistance >= turnAngle)
            {
                m_ship.LeftPressed = false;
                m_ship.RightPressed = false;
            }
            else if(turnAngle > 90 && sqrDistanceToTarget < (PassDistanceBeforeTurning * PassDistanceBeforeTurning))
            {
                m_ship.LeftPressed = false;
                m_ship.RightPressed = false;
                speedUp = true;
            }
        }

        // Only the horizontal bearing is checked, so the weapon fires even when the height gap is
        // large.
        if (Mathf.Abs(normalizedAngleToTarget) <= FiringAngleThreshold)
        {
            m_weapon.Firing = true;
        }
        else
        {
            m_weapon.Firing = false;

        }

        m_ship.UpPressed = deltaPosition.y > ClimbDistanceThreshold;
        m_ship.DownPressed = transform.position.y > MinChasingHeight && deltaPosition.y < -ClimbDistanceThreshold;

        if (m_ship.UpPressed || m_ship.DownPressed)
        {
            var climbHeight = Mathf.Abs(deltaPosition.y);
            var climbSpeed = Mathf.Abs(m_ship.CurrentClimbSpeed);
            var climbStopTime = climbSpeed / Ship.ClimbCorrectionAcceleration;
            // This is the same braking estimate for height: at a 20 m/s climb with correction 10,
            // braking takes 2 s and 20 units.
            var climbDistance = climbSpeed * climbStopTime / 2;
            if (climbDistance >= climbHeight)
            {
                m_ship.UpPressed = false;
                m_ship.DownPressed = false;
            }
        }

        // && binds tighter than ||, so speedUp alone forces full throttle; otherwise the ship
        // speeds up only when it is over 250 units away with the target less than 90 degrees off.
        m_ship.ForwardPressed = speedUp || sqrDistanceToTarget > (FastSpeedRange * FastSpeedRange) && Mathf.Abs(normalizedAngleToTarget) < 90;
        m_ship.BackPressed = sqrDistanceToTarget < (SlowSpeedRange * SlowSpeedRange);
    }

    private void MakeDecisions(bool infrequent)
    {
        var shouldReturn = (transform.position - ReturnTarget).sqrMagnitude >= (DistanceToReturn * DistanceToReturn); // did we wander too far
        if (m_ship.Target != null && !shouldReturn)
        {
            NavigateToTarget(m_ship.Target.transform.position);
        }
        else
        {
            // going home
            if(m_returning || shouldReturn) // continue on returning if we're returning...
            {
                // close enough -- we can stop
                if((transform.position - ReturnTarget).sqrMagnitude <= (DistanceToStopReturn * DistanceToStopReturn))
                {
                    // Inside the stop radius the return ends, and the flags from the previous
                    // decision stay as they were.
                    m_returning = false;
                }
                else
                {
                    m_returning = true;
                    NavigateToTarget(ReturnTarget);
                    // The home point is empty space, so nothing is there to shoot at.
                    m_weapon.Firing = false;
                }
            }
            // Random wander runs only when the timer expired, and it overwrites any flags
            // NavigateToTarget just set on the way home.
            if (infrequent)
            {
                m_ship.ForwardPressed = UnityEngine.Random.value < 0.2f;
                m_ship.BackPressed = UnityEngine.Random.value < 0.2f;
                m_ship.LeftPressed = UnityEngine.Random.value < 0.2f;
                m_ship.RightPressed = UnityEngine.Random.value < 0.2f;
                var y = transform.position.y;
                // Up is held whenever the ship is below 50 units, and otherwise with a 20% chance
                // only above 75. Down is held whenever it is above 400, and otherwise by chance
                // only below 300.
                m_ship.UpPressed = y < 50 || y > 75 && UnityEngine.Random.value < 0.2f;
                m_ship.DownPressed = y > 400 || y < 300 && UnityEngine.Random.value < 0.2f;
                m_weapon.Firing = false;
            }
        }
    }

    private void Update()
    {
        m_timeToNextDecision -= Time.deltaTime;

        if (m_ship.Target != null)
        {
            // if we found a target, stop returning
            m_returning = false;
        }

        if (m_ship.Target != null || m_returning || m_timeToNextDecision <= 0)
        {
            MakeDecisions(m_timeToNextDecision <= 0);
            // The next timed decision comes between 0 and 2 seconds later.
            m_timeToNextDecision = UnityEngine.Random.value * 2;
        }
        // Flags persist between decisions, so the ship keeps flying on its last choice.
        m_ship.DoUpdate();
    }
}
