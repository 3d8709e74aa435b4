/*
 * Keeps static lists of live player and enemy targets, which Turret queries for players. Objects
 * join in Start and leave in OnDestroy; IsPlayer chooses the list at both points, so it must not
 * change between them.
 */
using System.Collections.Generic;
using UnityEngine;

public class WeaponTarget : MonoBehaviour
{
    static List<WeaponTarget> s_playerInstances = new List<WeaponTarget>();
    static List<WeaponTarget> s_enemyInstances = new List<WeaponTarget>();

    public static IEnumerable<WeaponTarget> PlayerInstances { get { return s_playerInstances; } }
    public static IEnumerable<WeaponTarget> EnemyInstances { get { return s_enemyInstances; } }

    public bool IsPlayer;

    void Start()
    {
        if (IsPlayer)
        {
            s_playerInstances.Add(this);
        }
        else
        {
            s_enemyInstances.Add(this);
        }
    }

    void OnDestroy()
    {
        if (IsPlayer)
        {
            s_playerInstances.Remove(this);
        }
        else
        {
            s_enemyInstances.Remove(this);
        }
    }
}
