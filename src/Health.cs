using UnityEngine;

internal class Health : MonoBehaviour
{
    public float StartingHealth = 10;
    public float CurrentHealth { get; private set; }

    private void Awake()
    {
        // Health starts full. Later changes to StartingHealth don't alter it.
        CurrentHealth = StartingHealth;
    }

    /// <summary>
    /// Damages this object by the specified amount.
    /// </summary>
    /// <param name="amount">The amount of damage to apply.</param>
    public void Damage(float amount)
    {
        CurrentHealth -= amount;
        // At zero or below, the whole top-level object is removed.
        if (CurrentHealth <= 0)
        {
            Destroy(Util.GetUltimateParent(transform).gameObject);
        }
    }

    /// <summary>
    /// Heals this object by the specified amount.
    /// </summary>
    /// <param name="amount">The amount of healing to apply.</param>
    public void Heal(float amount)
    {
        // Capped at StartingHealth, e.g. 7 healed by 1000 becomes 10.
        CurrentHealth = Mathf.Min(StartingHealth, CurrentHealth + amount);
    }
}
