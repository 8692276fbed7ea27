using System.Collections;
using GameMetricsApi;
using UnityEngine;

/// <summary>
/// Once a request got no reply, pings the metrics server every few seconds until it answers, and
/// logs when the connection was lost and when it came back.
/// </summary>
public class SCConnectivityChecker : MonoBehaviour
{
	public float checkIntervalSeconds = 5f;

	private static SCConnectivityChecker _instance;
	private bool checking = false;

	/// <summary>
	/// Made on first use on an object kept across scenes, and made again if that object was
	/// destroyed (a destroyed component compares equal to null).
	/// </summary>
	public static SCConnectivityChecker instance
	{
		get
		{
			if (_instance == null)
			{
				var holder = new GameObject("SCConnectivityChecker");
				DontDestroyOnLoad(holder);
				_instance = holder.AddComponent<SCConnectivityChecker>();
			}
			return _instance;
		}
	}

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
