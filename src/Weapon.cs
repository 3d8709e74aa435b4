/*
 * Spawns bullets at a fixed interval while Firing is set, or while Space is held for a
 * user-controlled weapon, and tracks a heat budget. CooldownTimeRemaining starts at CooldownTime,
 * loses 0.2 per shot and regains 1 per second. Reaching zero overheats the weapon and blocks
 * firing until the budget is full again. With the defaults, continuous fire drains roughly 0.1 per
 * shot and overheats after about 25 shots.
 */
using UnityEngine;

class Weapon : MonoBehaviour
{
    const float CooldownTimePerBullet = 0.2f;

    public GameObject BulletPrefab;
    public float FireRate = 0.1f;
    public Vector3 BulletRotation = new Vector3(90.0f, 0.0f, 0.0f);
    public float CooldownTime = 2.5f;
    public bool UserControlled;

    float m_timeToNextFire;
    AudioSource m_audioSource;

    public bool Firing
    {
        get;
        set;
    }

    public float CooldownTimeRemaining
    {
        get;
        private set;
    }

    public bool IsOverheated
    {
        get;
        private set;
    }

    void Awake()
    {
        CooldownTimeRemaining = CooldownTime;
        m_audioSource = GetComponent<AudioSource>();
    }

    void Fire()
    {
        if (IsOverheated)
            return;

        m_timeToNextFire = FireRate;
        var instance = Instantiate(BulletPrefab, this.transform.position, this.transform.rotation * Quaternion.Euler(BulletRotation)).GetComponent<Bullet>();
        // Bullets record the root of the weapon's hierarchy as their shooter, not the weapon
        // object.
        instance.Shooter = this.transform.GetUltimateParent();

        CooldownTimeRemaining = Mathf.Max(0.0f, CooldownTimeRemaining - CooldownTimePerBullet);
        // Mathf.Max clamps at exactly zero, so this equality test reliably detects the overheat.
        if (CooldownTimeRemaining == 0.0f)
        {
            IsOverheated = true;
            m_audioSource.Stop();
        }
        if (!IsOverheated && !m_audioSource.isPlaying)
        {
            m_audioSource.Play();
        }
    }

    void Update()
    {
        CooldownTimeRemaining = Mathf.Min(CooldownTime, CooldownTimeRemaining + Time.deltaTime);

        // Overheat clears only once the Mathf.Min clamp restores the budget exactly to
        // CooldownTime.
        if (CooldownTimeRemaining == CooldownTime)
            IsOverheated = false;

        if (m_timeToNextFire >= 0.0f)
            m_timeToNextFire = Mathf.Max(0.0f, m_timeToNextFire - Time.deltaTime);

        // A shot is allowed only after the interval has counted down to exactly zero; when no one
        // is firing, the sound is stopped.
        if (m_timeToNextFire == 0.0f)
        {
            bool localFiring = Firing || (UserControlled && Input.GetKey(KeyCode.Space));
            if (localFiring)
            {
                Fire();
            }
            else if (m_audioSource.isPlaying)
            {
                m_audioSource.Stop();
            }
        }
    }
}
