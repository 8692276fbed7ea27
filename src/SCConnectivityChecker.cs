using System.Collections;
using GameCommon;
using GameMetricsApi;
using UnityEngine;

/// <summary>
/// Once a request got no reply, pings the metrics server every few seconds until it answers, and
/// logs when the connection was lost and when it came back.
/// </summary>
public class SCConnectivityChecker : PersistentSingleton<SCConnectivityChecker>
{
	public float checkIntervalSeconds = 5f;

	private bool checking = false;

	/// <summary>
	/// Does nothing while checks are already running.
	/// </summary>
	public void StartChecks()
	{
		if (checking)
		{
			return;
		}
		checking = true;
		StartCoroutine(CheckUntilConnected());
	}

	private IEnumerator CheckUntilConnected()
	{
		Debug.Log("connectivity lost");
		while (true)
		{
			INetworkResponse response = SCAPI.personalityInstance.Ping();
			while (!response.isFinished)
			{
				yield return null;
			}
			// Any HTTP reply, even an error status, means the server can be reached.
			if (response.httpStatusCode > 0)
			{
				break;
			}
			yield return new WaitForSeconds(checkIntervalSeconds);
		}
		Debug.Log("connectivity restored");
		checking = false;
	}
}
