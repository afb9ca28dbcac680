/*
 * Shows this object only while the connection is not good. The subscription lasts from Start to
 * OnDestroy, so it keeps listening while hidden and can show itself again.
 */
using UnityEngine;

public class UIPoorConnectivity : MonoBehaviour
{
	private RouterSubscription m_routerSubscription;

	private void Start()
	{
		m_routerSubscription = EventRouter.Global.Subscribe(Refresh, MultiplayerEventCode.ConnectionQualityChange);
		Refresh();
	}

	private void OnDestroy()
	{
		m_routerSubscription.Dispose();
		m_routerSubscription = null;
	}

	private void Refresh()
	{
		gameObject.SetActive(!Game.IsGoodConnection);
	}
}
