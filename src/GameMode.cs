/*
 * Runs the game loop: it spawns the player ship and its camera, then spawns each round's turrets
 * and enemy ships and tracks them through their OnDestroyed events. Clearing the last enemy starts
 * the next round after a pause, and the player's destruction starts a five-second countdown before
 * respawning. m_state only decides which text DoGui shows, while the cached player Health, Weapon
 * and Ship decide which bars and radar it draws. IsPlaying goes false when the application quits,
 * which stops respawns and new rounds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

internal class GameMode : MonoBehaviour
{
    private enum State
    {
        Playing,
        Dead,
        BetweenRounds
    }

    public const float TimeBetweenRounds = 3;

    public GUIStyle TextStyle;
    public GameObject PlayerShipPrefab;
    public GameObject EnemyShipPrefab;
    public GameObject TurretPrefab;
    public GameObject ShipCameraPrefab;

    public Texture2D RedTexture;
    public Texture2D GreenTexture;
    public Texture2D LightBlueTexture;
    public Texture2D DarkBlueTexture;

    public Texture2D RadarBackground;
    public Texture2D ShipRadarBlip;
    public Texture2D TurretRadarBlip;

    /// <summary>
    /// Set in Awake; Ship's OnDestroy reads Instance.IsPlaying to decide whether to spawn its
    /// destruction effect.
    /// </summary>
    public static GameMode Instance { get; private set; }
    public bool IsPlaying { get; private set; }

    private Ship m_playerShip;
    private Health m_playerHealth;
    private Weapon m_playerWeapon;
    private int m_currentRound;
    private ShipCamera m_shipCamera;
    private int m_timeToSpawn;

    private const float RadarSize = 32.0f;
    /// <summary>
    /// This is both the world distance that maps to the radar's rim and the half-width of the
    /// square that enemies spawn in.
    /// </summary>
    private const float RadarRange = 200f;

    static readonly Vector3 PlayerShipSpawnPosition = new Vector3(0, 100);
    static readonly Quaternion TurretRotation = Quaternion.Euler(-90, 0, 0);

    private List<Ship> m_enemyShips = new List<Ship>();
    private List<Turret> m_turrets = new List<Turret>();

    /// <summary>
    /// Starts between rounds so the splash text shows until the first round begins.
    /// </summary>
    private State m_state = State.BetweenRounds;

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }
    }

    private void SpawnPlayerShip()
    {
        // Once the application is quitting, no new player ship is made.
        if (!IsPlaying)
            return;
        m_playerShip = Instantiate(PlayerShipPrefab, PlayerShipSpawnPosition, Quaternion.identity).GetComponent<Ship>();
        m_playerShip.OnDestroyed += HandlePlayerShipDestroyed;

        m_shipCamera.Target = m_playerShip.transform;
        m_shipCamera.SetUpTarget();

        m_playerHealth = m_playerShip.GetComponentInChildren<Health>();
        // Health and Weapon are cached for DoGui's bars and are null while the player is dead.
        m_playerWeapon = m_playerShip.GetComponentInChildren<Weapon>();
    }

    private void Awake()
    {
        // Must be set before SpawnPlayerShip, which returns early otherwise.
        IsPlaying = true;
        Application.targetFrameRate = 30;
        
        Instance = this;

        // The camera has to exist before SpawnPlayerShip, which points it at the new ship.
        m_shipCamera = Instantiate(ShipCameraPrefab).GetComponent<ShipCamera>();
        
        SpawnPlayerShip();
        // The first round waits 3 + 7 = 10 seconds.
        StartCoroutine(NextRoundRoutine(TimeBetweenRounds + 7)); // first round starts after the UI splash shows
    }

    private Vector3 GetRandomTurretPosition(float range)
    {
        // x and z are uniform in [-range, range): with range 200, a random value of 0.75 gives
        // 100.
        return new Vector3((UnityEngine.Random.value - 0.5f) * range * 2, 0.3f, (UnityEngine.Random.value - 0.5f) * range * 2);
    }

    private Vector3 GetRandomShipPosition(float range)
    {
        // Ships spawn at heights between 100 and 400.
        return new Vector3((UnityEngine.Random.value - 0.5f) * range * 2, UnityEngine.Random.value * 300 + 100, (UnityEngine.Random.value - 0.5f) * range * 2);
    }

    private void StartRound()
    {
        // m_currentRound is incremented before StartRound runs, so round 1 brings 2 turrets and 1
        // ship, and round 3 brings 4 turrets and 3 ships.
        var numTurrets = m_currentRound + 1;
        var numShips = m_currentRound;
        for (var i = 0; i < numTurrets; i++)
        {

            var turretClone = Instantiate(TurretPrefab, GetRandomTurretPosition(RadarRange), TurretRotation).GetComponent<Turret>();
            turretClone.OnDestroyed += HandleTurretDestroyed;
            m_turrets.Add(turretClone);
        }
        for (var i = 0; i < numShips; i++)
        {

            var shipClone = Instantiate(EnemyShipPrefab, GetRandomShipPosition(RadarRange), Quaternion.identity).GetComponent<Ship>();
            shipClone.OnDestroyed += HandleShipDestroyed;
            m_enemyShips.Add(shipClone);
        }
    }

    private void HandleTurretDestroyed(Turret turret)
    {
        turret.OnDestroyed -= HandleTurretDestroyed;
        // Removing it also drops its blip from the radar and from the enemy count.
        m_turrets.Remove(turret);
        CheckForVictory();
    }

    private void HandleShipDestroyed(Ship ship)
    {
        ship.OnDestroyed -= HandleShipDestroyed;
        m_enemyShips.Remove(ship);
        CheckForVictory();
    }

    private void CheckForVictory()
    {
        if (!IsPlaying)
            return;
        // Only the destruction handlers call this, so the next round is queued by the last enemy
        // to go.
        if (!m_turrets.Any() && !m_enemyShips.Any())
        {
            StartCoroutine(NextRoundRoutine(TimeBetweenRounds));
        }
    }

    private void HandlePlayerShipDestroyed(Ship playerShip)
    {
        playerShip.OnDestroyed -= HandlePlayerShipDestroyed;
        // Clearing these makes DoGui hide the health bar, heat bar and radar until respawn.
        m_playerShip = null;
        m_playerHealth = null;
        m_playerWeapon = null;
        StartCoroutine(SpawnShipRoutine());
    }

    private IEnumerator NextRoundRoutine(float seconds)
    {
        // Heal clamps at StartingHealth, so 1000 refills the player fully; a dead player has no
        // Health to heal.
        if (m_playerHealth != null)
        {
            m_playerHealth.Heal(1000);
        }
        // Incremented before the wait so the between-rounds label shows the coming round's number.
        m_currentRound++;
        m_state = State.BetweenRounds;
        yield return new WaitForSeconds(seconds);
        StartRound();
        m_state = State.Playing;
    }

    private IEnumerator SpawnShipRoutine()
    {
        m_state = State.Dead;
        // Counts 5, 4, 3, 2, 1 once a second for DoGui to show, then respawns after 5 seconds.
        m_timeToSpawn = 5;
        while (m_timeToSpawn > 0)
        {
            yield return new WaitForSeconds(1);
            m_timeToSpawn--;
        }
        m_state = State.Playing;
        SpawnPlayerShip();
    }

    public void DoGui(float targetWidth, float targetHeight)
    {
        // All drawing is relative to a group of the given size starting at the top-left.
        GUI.BeginGroup(new Rect(0, 0, targetWidth, targetHeight));
        if (m_playerHealth != null)
        {
            // Draw a bar underneath the ship's health showing how much health remains
            GUI.DrawTexture(new Rect(0.1f * targetWidth, 4, 0.8f * targetWidth, 12), RedTexture);
            // The green width is scaled by the health fraction: 5 of 10 health covers half of the
            // red bar's 0.8 width.
            GUI.DrawTexture(new Rect(0.1f * targetWidth, 4, 0.8f * targetWidth * m_playerHealth.CurrentHealth / m_playerHealth.StartingHealth, 12), GreenTexture);
        }
        if (m_playerWeapon != null)
        {
            // Draw a bar showing remaining exhaustion time
            var percentExhausted = m_playerWeapon.CooldownTimeRemaining/m_playerWeapon.CooldownTime;
            GUI.DrawTexture(new Rect(targetWidth - 12, 0.1f*targetHeight, 6, 0.8f*targetHeight), LightBlueTexture); // background
            GUI.DrawTexture(new Rect(targetWidth - 12, 0.9f*targetHeight - 0.8f * targetHeight * percentExhausted, 6, 0.8f*targetHeight * percentExhausted), (m_playerWeapon.IsOverheated) ? RedTexture : DarkBlueTexture); // exhaustion
        }

        if(m_playerShip != null)
        {
            //set radar location
            var radarX = 4;
            // The radar sits in the bottom-left corner with a 4-pixel margin.
            var radarY = targetHeight - RadarSize - 4;

            //draw radar background
            GUI.DrawTexture(new Rect(radarX, radarY, RadarSize, RadarSize), RadarBackground);
            
            //get player's ship origin
            var shipOrigin = m_playerShip.transform.position;
            // The inverse rotation puts offsets in the ship's own frame, so anything ahead of the
            // ship shows above the radar's centre.
            var shipRotation = Quaternion.Inverse(m_playerShip.transform.rotation);

            //display other objects
            const float radarLimit = 16f;
            // radarLimit is half of RadarSize, so blips range from the centre to the rim.
            var radarOriginX = radarX + radarLimit;
            var radarOriginY = radarY + radarLimit;
            foreach(var enemyShip in m_enemyShips)
            {
                var radarOffset = enemyShip.transform.position - shipOrigin ;
                var rotatedOffset = shipRotation * radarOffset;
                var offsetDistance = rotatedOffset.magnitude;
                // Distance as a fraction of RadarRange, clamped to 1: an object 100 away lands 8
                // pixels from the centre, and anything beyond 200 sits on the 16-pixel rim.
                var orbDistance = Mathf.Min(1.0f, offsetDistance / RadarRange);
                var circPos = rotatedOffset.normalized * orbDistance * radarLimit;
                // The -1 centres the 3-pixel blip, and z is subtracted because GUI y grows
                // downward.
                GUI.DrawTexture(new Rect(radarOriginX + circPos.x - 1, radarOriginY - circPos.z - 1, 3, 3), ShipRadarBlip);

            }
            foreach (var turret in m_turrets)
            {
                // Turrets use the same mapping as ships.
                var radarOffset = turret.transform.position - shipOrigin;
                var rotatedOffset = shipRotation * radarOffset;
                var offsetDistance = rotatedOffset.magnitude;
                var orbDistance = Mathf.Min(1.0f, offsetDistance / RadarRange);
                var circPos = rotatedOffset.normalized * orbDistance * radarLimit;

                GUI.DrawTexture(new Rect(radarOriginX + circPos.x - 1, radarOriginY - circPos.z - 1, 3, 3), TurretRadarBlip);
            }

        }

        switch (m_state)
        {
            case State.Playing:
                
                GUI.Label(new Rect(targetWidth / 2 - (2*31), targetHeight - 24, targetWidth, 24), "Round: " + m_currentRound +  "     Enemies: " + (m_enemyShips.Count + m_turrets.Count), TextStyle);
                break;
            case State.BetweenRounds:
                // The title and controls show only before round 1; later breaks show the round
                // number.
                if (m_currentRound == 1)
                {
                    var offset = 14f;
                    var offsetX = 11f;
                    GUI.Label(new Rect(targetWidth / offsetX, targetHeight / 6 - offset, targetWidth, 24), "Rouge Squad Run", TextStyle);
                    GUI.Label(new Rect(targetWidth / offsetX, targetHeight / 6, targetWidth, 24), "Controls: WASD, Up, Down, Spacebar", TextStyle);
                    GUI.Label(new Rect(targetWidth / offsetX, targetHeight / 6 + offset, targetWidth, 24), "By Jordan Vale", TextStyle);
                    GUI.Label(new Rect(targetWidth / offsetX, targetHeight / 6 + offset * 2, targetWidth, 24), "For Mini Ludum Dare 64, January 22-24 2016", TextStyle);
                }
                else
                {
                    GUI.Label(new Rect(targetWidth / 2 - 24, targetHeight / 5 - 12, targetWidth, 24), "Round " + m_currentRound, TextStyle);
                }
                break;
            case State.Dead:
                // Shows the seconds left before respawn.
                GUI.Label(new Rect(targetWidth/2 - 2, targetHeight/5 - 12, targetWidth, 24), string.Empty + m_timeToSpawn, TextStyle);
                break;
        }
        GUI.EndGroup();
    }

    private void OnApplicationQuit()
    {
        IsPlaying = false;
    }

    /// <summary>
    /// Unsubscribing keeps objects destroyed after this component from calling its handlers.
    /// </summary>
    private void OnDestroy()
    {
        if(m_playerShip != null)
            m_playerShip.OnDestroyed -= HandlePlayerShipDestroyed;
        foreach (var enemyShip in m_enemyShips)
        {
            enemyShip.OnDestroyed -= HandleShipDestroyed;

        }
        foreach (var turret in m_turrets)
        {
            turret.OnDestroyed -= HandleTurretDestroyed;

        }
        m_playerShip = null;
        m_enemyShips.Clear();
        m_turrets.Clear();
    }
}
