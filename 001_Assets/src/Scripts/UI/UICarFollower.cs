/*
 * Pins this UI element above the car at carIndex. Each fixed step it projects the point one unit
 * above the car to screen space and adds a pixel offset. It also sets the animator's "Active" bool
 * while that car's driving style is Attack.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
[RequireComponent(typeof(Animator))]
public class UICarFollower : MonoBehaviour 
{
	public int carIndex;

	[SerializeField] private ClientCar m_carToFollow;
	private RectTransform m_driverInfo;
	private Animator m_animator;
	public Vector2 offset;

	// Use this for initialization
	private void Awake () 
	{
		m_driverInfo = GetComponent<RectTransform>();
		m_animator = GetComponent<Animator>();
	}

	private void OnEnable()
	{
		// The car is looked up only on enable, so changing carIndex takes effect after the object
		// is re-enabled.
		m_carToFollow = Game.Race.Cars.GetCar(carIndex);
	}

	private void FixedUpdate () 
	{
		if (m_carToFollow == null)
		{
			// m_driverInfo is this object's own RectTransform, so with no car the object switches
			// itself off until something re-enables it.
			m_driverInfo.gameObject.SetActive(false);
			return;
		}

		m_animator.SetBool("Active", m_carToFollow.DrivingStyle == QuaroLia.EDrivingStyle.Attack);

		// The Active flag still updates while the camera is off, but the position stays where it
		// was.
		if (!RaceManager.CameraController.CameraEnabled)
			return;

		var position = Camera.main.WorldToScreenPoint(m_carToFollow.transform.position + Vector3.up * 1f);
		position.z = 0;
		position.x = position.x + offset.x;
		position.y = position.y + offset.y;

		m_driverInfo.position = position;

	}

}
