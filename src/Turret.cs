/*
 * Aims and fires a turret at the nearest player WeaponTarget within range. Awake caches the neck
 * (first child), the head (the neck's first child) and the head's Weapon. Every 2 seconds Update
 * decides whether to fire: always while a target is held, otherwise with 30% odds. While firing,
 * it acquires a target, turns the head toward it and sets the Weapon's Firing flag. OnDestroy
 * raises OnDestroyed and spawns an effect during play.
 */
using UnityEngine;
using System;
using System.Linq;

class Turret : MonoBehaviour
{
	private const float LookSpeed = 3.0f;
	private const float DecisionInterval = 2.0f;
	private const float FiringOdds = 0.30f;
	private const float TargetingRange = 200.0f;

	Transform m_neck;
	Transform m_head;
	Weapon m_weapon;
	Vector3 m_headForward = new Vector3(-1.0f, 1.0f, 1.0f);
	Quaternion m_worldToLocalRotation;
	Quaternion m_forwardToHeadForwardRotation;
	bool m_firing;
	float m_timeToNextFiringDecision;
	public GameObject DestructionEffect;
	WeaponTarget m_target;

	public event Action<Turret> OnDestroyed;

	void Awake()
	{
		m_neck = this.transform.GetChild(0);
		m_head = m_neck.GetChild(0);
		m_weapon = m_head.GetComponent<Weapon>();
		m_worldToLocalRotation = Quaternion.Inverse(this.transform.rotation);
		m_forwardToHeadForwardRotation = Quaternion.FromToRotation(Vector3.forward, m_headForward);
	}

	WeaponTarget GetTarget()
	{
		if (m_target != null)
		{
			// Squared distances are compared, so a range of 200 is tested against 40000 without a
			// square root; a held target that leaves range is dropped and a new one is searched
			// for.
			if ((m_target.transform.position - this.transform.position).sqrMagnitude > TargetingRange * TargetingRange)
			{
				m_target = null;
			}
			else
			{
				return m_target;
			}
		}

		// Returns the closest player target within range, or null when none is in range.
		var targetsInRange =
			from targetInstance in WeaponTarget.PlayerInstances
				  let sqrDistance = (targetInstance.transform.position - this.transform.position).sqrMagnitude
				  where sqrDistance <= TargetingRange * TargetingRange
				  orderby sqrDistance
				  select targetInstance;
		m_target = targetsInRange.FirstOrDefault();
		return m_target;
	}

	void Update()
	{
		m_timeToNextFiringDecision -= Time.deltaTime;
		if (m_timeToNextFiringDecision <= 0.0f)
		{
			// Adding the interval rather than resetting keeps a steady 2-second cadence when a
			// frame overshoots.
			m_timeToNextFiringDecision += DecisionInterval;
			m_firing = m_target != null || UnityEngine.Random.value <= FiringOdds;
		}

		if (m_firing)
		{
			var target = GetTarget();
			if (target != null)
			{
				m_weapon.Firing = true;
				Vector3 headToTarget = target.transform.position - m_head.position;
				// Expresses the direction to the target in the turret's local frame, matching the
				// head's local rotation.
				Vector3 localHeadToTarget = (Quaternion.Inverse(this.transform.rotation) * headToTarget);
				Quaternion targetHeadLookRotation = Quaternion.LookRotation(localHeadToTarget, new Vector3(0.0f, 0.0f, 1.0f));
				// The two fixed Euler turns realign the look rotation with the head's own axes
				// before easing.
				Quaternion targetHeadLocalRotation = targetHeadLookRotation * Quaternion.Euler(0, 90.0f, 0) * Quaternion.Euler(-90.0f, 0, 0);
				// Turns the head's forward direction by about 3 degrees per second until it faces
				// the target.
				Quaternion currentHeadLocalRotation = Util.TimeLerpToward(m_head.transform.localRotation, targetHeadLocalRotation, LookSpeed);
				m_head.transform.localRotation = currentHeadLocalRotation;
			}
			else
			{
				m_weapon.Firing = false;
			}
		}
		else
		{
			m_weapon.Firing = false;
		}
	}

	void OnDestroy()
	{
		if (this.OnDestroyed != null)
		{
			this.OnDestroyed(this);
		}
		// The destruction effect is spawned only while GameMode reports play.
		if (GameMode.Instance.IsPlaying)
		{
			Instantiate(DestructionEffect, this.transform.position, this.transform.rotation);
		}
	}

	void OnDrawGizmos()
	{
		if (m_target == null)
		{
			Gizmos.color = Color.blue;
		}
		else
		{
			Gizmos.color = Color.red;
		}
		// The gizmo radius is one tenth of the range (20); it is red while a target is held.
		Gizmos.DrawWireSphere(transform.position, Turret.TargetingRange * 0.1f);
	}
}
