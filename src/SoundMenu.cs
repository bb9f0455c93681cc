/*
 * Sound settings menu: showing it pauses the music and loads the stored volumes into the sliders,
 * and hiding it resumes the music unless the game has exited. Save writes the slider values back,
 * persists them and makes the sound and music engines reload their volumes.
 */
using UnityEngine;
using QuateVia;
using QuateVia.sound;
using QuateVia.files;


public class SoundMenu : BaseMenu
{
    public SoundVolumeSlider music;
    public SoundVolumeSlider effects;


    internal override void OnShowMenu()
    {
        base.OnShowMenu();
        MusicEngine.Instance.PauseMusic(true);
        LocalSettingsManager settings = LocalSettingsManager.Instance;
        music.volume = settings.MusicVolume;
        effects.volume = settings.EffectsVolume;
    }

    internal override void OnHideMenu()
    {
        base.OnHideMenu();
        // Resumes the music paused in OnShowMenu, except once Game.Exited is set.
        if (!Game.Exited)
        {
            MusicEngine.Instance.PauseMusic(false);
        }

    }

	public void Save() 
    {
		
        LocalSettingsManager settings = LocalSettingsManager.Instance;

        settings.MusicVolume = this.music.volume;
        settings.EffectsVolume = this.effects.volume;
		
		// Settings are saved before the engines are told to reload their volume.
		settings.SaveChanges();

        // refresh
        SoundEngine.Instance.LoadEffectsVolume();
        MusicEngine.Instance.LoadMusicVolume();
        MusicEngine.Instance.MusicToggled();
	}

	
}
