using System;
using UnityEngine;

/// <summary>
/// Flies straight along its facing and removes its whole top-level object on the first trigger
/// contact.
/// </summary>
internal class Bullet : MonoBehaviour
{
    public GameObject CollisionEffect;
    public Transform Shooter { get; set; }
    public float Speed = 200;
    public float Damage = 1;

    private Transform m_childTransform;

    private void Awake()
    {
        m_childTransform = transform.GetChild(0);
    }

    private void Update()
    {
        transform.position += transform.rotation * Vector3.forward * Speed * Time.deltaTime;
        m_childTransform.rotation = Camera.main.transform.rotation; // make the muzzle display look towards the camera
    }

    private void OnTriggerEnter(Collider collider)
    {
        // Colliders whose top-level parent is Shooter are ignored, so the shooter is never hit by
        // its own shots.
        if (Util.GetUltimateParent(collider.transform) == Shooter)
            return;
        UnityEngine.Object.Instantiate(CollisionEffect, transform.position, transform.rotation);
        // Unity defers Destroy to the end of the frame, so the damage below still applies.
        Destroy(Util.GetUltimateParent(transform).gameObject);
        var health = collider.GetComponent<Health>();
        if (health != null)
        {
            health.Damage(Damage);
        }
    }
}
