using System;
using System.IO;
using LitJson;
using UnityEngine;

/// <summary>
/// The login of an assessment under way, kept in a small JSON file in the data directory so that
/// the player can resume it after the app has closed.
/// </summary>
public class SCSavedLogin
{
	private const string FILE_NAME = "savedlogin.json";

	public string playerKey;
	public string pin;
	public string sessionKeyPrs;
	public string sessionKeyApt;

	/// <summary>
	/// Null when there is no saved login, or when the file cannot be read as one.
	/// </summary>
	public static SCSavedLogin Load(string dir)
	{
		string path = Path.Combine(dir, FILE_NAME);
		if (!File.Exists(path))
		{
			return null;
		}

		try
		{
			SCSavedLogin savedLogin = JsonMapper.ToObject<SCSavedLogin>(File.ReadAllText(path));
			return savedLogin == null || string.IsNullOrEmpty(savedLogin.playerKey) ? null : savedLogin;
		}
		catch (Exception e)
		{
			Debug.Log("Ignoring unreadable saved login: " + e.Message);
			return null;
		}
	}

	/// <summary>
	/// Replaces any saved login. Only the personality session key is kept.
	/// </summary>
	public static void Save(string dir, string playerKey, string sessionKeyPrs, string pin)
	{
		var savedLogin = new SCSavedLogin { playerKey = playerKey, sessionKeyPrs = sessionKeyPrs, pin = pin };
		Directory.CreateDirectory(dir);
		File.WriteAllText(Path.Combine(dir, FILE_NAME), JsonMapper.ToJson(savedLogin));
	}

	public static void Delete(string dir)
	{
		string path = Path.Combine(dir, FILE_NAME);
		if (File.Exists(path))
		{
			File.Delete(path);
		}
	}
}
