/*
 * Spins the object around its local axes by m_speed degrees per second, in unscaled time, so it
 * keeps turning while the game is paused.
 */
using UnityEngine;

public class SimpleRotate : MonoBehaviour
{
	[SerializeField]
	private Vector3 m_speed = new Vector3(0f, 100f, 0f);

	private void Update()
	{
		transform.Rotate(m_speed * Time.unscaledDeltaTime);
	}
}
