/*
 * Destroys its GameObject once Lifetime seconds, 3 by default, have counted down from Start.
 */
using UnityEngine;

internal class DestroyAfter : MonoBehaviour
{
    public float Lifetime = 3;

    private float m_timeLeft;

    private void Start()
    {
        m_timeLeft = Lifetime;
    }

    private void Update()
    {
        m_timeLeft -= Time.deltaTime;
        if (m_timeLeft <= 0)
        {
            Destroy(gameObject);
        }
    }
}
