/*
 * Survives scene loads and reads login details from a deep link. The link is split on "://", "?",
 * "&" and "=", and the token after a "user" or "encrypt" key becomes the player key or password
 * hash in the shared credentials object. If a saved login exists for a different player key, any
 * scene other than StartScreen and TitleScreen is replaced by StartScreen.
 */
using UnityEngine;
using System.Text.RegularExpressions;
using UnityEngine.SceneManagement;
using GameCommon;

public class UnityDeeplinks : MonoBehaviour 
{
	public GameObject deepLinkCredentials;
	public DeepLinkCredentials userCredentials;

	void Start () 
	{
		DontDestroyOnLoad(gameObject);
	}

	/// <summary>
	/// Loggon the player if the deeplink is passed.
	/// </summary>
	public void onDeeplink(string deepLink = null) 
	{
		if (deepLink == null)
		{
			return;
		}

		string[] values = Regex.Split(deepLink, "://|\\?|&|=");
		int i = 0;

		if (values != null)
		{
			foreach (string value in values)
			{
				// Only the key token is stripped of non-alphanumerics and compared
				// case-insensitively; the value after it is stored as is.
				string formattedValue = Regex.Replace(value, "[^0-9A-Za-z]", "");

				if (formattedValue.ToLower() == "user" && i + 1 < values.Length) 
				{
					userCredentials.playerKey = values.GetValue(i + 1).ToString();
				}
				else
				if (formattedValue.ToLower() == "encrypt" && i + 1 < values.Length) 
				{
					userCredentials.passwordHash = values.GetValue(i + 1).ToString();
				}

				i++;
			}
		}

		// Missing values are only logged, and values from an earlier link stay in userCredentials.
		if (string.IsNullOrEmpty(userCredentials.passwordHash))
		{
			Debug.LogError("Deeplink passHash acquisition failed");
		}

		if (string.IsNullOrEmpty(userCredentials.playerKey))
		{
			Debug.LogError("Deeplink playerKey acquisition failed");
		}
		else
		{
			SCSavedLogin savedLogin = SCSavedLogin.Load(DeviceUtils.GetDataDirectory());
			if (savedLogin != null && savedLogin.playerKey != userCredentials.playerKey)
			{
				if (SceneManager.GetActiveScene() != SceneManager.GetSceneByName("StartScreen") &&
					SceneManager.GetActiveScene() != SceneManager.GetSceneByName("TitleScreen"))
				{
					SceneManager.LoadScene("StartScreen");
				}
			}
		}
	}
}
