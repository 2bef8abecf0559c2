/*
 * Plays one persistent music track in every scene except "Game", with its volume taken from saved
 * settings.
 */
using UnityEngine;

public class MusicManager : MonoBehaviour
{
	private static MusicManager instance;
	private AudioSource musicSource;
	
	void Start ()
	{
		instance = this;
		musicSource = this.audio;
		musicSource.volume = PlayerPrefs.GetFloat(SettingsViewController.MUSIC_OPTION, 1);
		DontDestroyOnLoad(gameObject);
	}

    void OnLevelWasLoaded(int level)
    {
        if (Application.loadedLevelName.Equals("Game"))
        {
            musicSource.Stop();
        }
        else
        {
            // Restarts the music only when it is stopped, so a playing track keeps its position.
            if (this.audio.isPlaying == false)
            {
                musicSource.Play();
            }
        }
    }
	
	public static void UpdateMusicVolume(float volume)
	{
		// Throws if Start has not run yet.
		instance.musicSource.volume = volume;
	}
}
