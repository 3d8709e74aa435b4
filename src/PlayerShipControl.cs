/*
 * Copies held keys into the Ship's control flags each frame, then calls DoUpdate. The arrow keys
 * set throttle, A and D steer, and S climbs while W descends.
 */
using UnityEngine;

internal class PlayerShipControl : MonoBehaviour
{
    private Ship m_ship;

    private void Awake()
    {
        m_ship = GetComponent<Ship>();
    }

    private void Update()
    {
        m_ship.ForwardPressed = Input.GetKey(KeyCode.UpArrow);
        m_ship.BackPressed = Input.GetKey(KeyCode.DownArrow);
        m_ship.LeftPressed = Input.GetKey(KeyCode.A);
        m_ship.RightPressed = Input.GetKey(KeyCode.D);
        m_ship.UpPressed = Input.GetKey(KeyCode.S);
        m_ship.DownPressed = Input.GetKey(KeyCode.W);

        m_ship.DoUpdate();
    }
}
