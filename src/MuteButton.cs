/*
 * Toggles game sound between silent and full volume and stores the choice in PlayerPrefs so it
 * persists between runs. Awake restores the saved state without logging, while clicks flip it and
 * log the change.
 */
using UnityEngine;
using UnityEngine.UI;

public class MuteButton : MonoBehaviour
{
    private const string PREF_KEY = "mute";
    private const int PREF_VAL_MUTED = 1;
    private const int PREF_VAL_UNMUTED = 0;

    public Sprite muteIcon, soundIcon;

    private bool mute;
    private SCAPI.MetricsLogger Log;
    private string levelId;

    public void Awake()
    {
        Log = SCAPI.GetLoggerForScene();
        levelId = LevelUtils.GetCurrentLevelId();
        
        if (PlayerPrefs.GetInt(PREF_KEY, PREF_VAL_UNMUTED) == PREF_VAL_MUTED)
        {
        	// Restoring a saved mute forces volume to 0, while restoring unmuted keeps whatever
        	// volume is already set.
        	Mute(preserveVolume: false, log: false);
        }
        else
        {
        	UnMute(preserveVolume: true, log: false);
        }
    }

    public void OnClick()
    {
        if (mute)
            UnMute();
        else
            Mute();
    }

    public void UnMute(bool preserveVolume = false, bool log = true)
    {
        // Mute and UnMute both write the preference, swap the button icon and update the mute flag
        // that OnClick reads.
        PlayerPrefs.SetInt(PREF_KEY, PREF_VAL_UNMUTED);

        if (!preserveVolume)
        {
            AudioListener.volume = 1;
        }

        GetComponent<Image>().sprite = soundIcon;

        if (log)
            Log("sound_unmuted", levelId);
        mute = false;
    }

    public void Mute(bool preserveVolume = false, bool log = true)
    {
        PlayerPrefs.SetInt(PREF_KEY, PREF_VAL_MUTED);

        if (!preserveVolume)
        {
            AudioListener.volume = 0;
        }

        GetComponent<Image>().sprite = muteIcon;
        if (log)
            Log("sound_muted", levelId);
        mute = true;
    }
}
