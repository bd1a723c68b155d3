/*
 * Binds the settings popup to the music and SFX volume controls that Awake fetches from
 * AudioManager; the setters rely on Awake having run. Every change goes to the control first, then
 * Refresh redraws the whole section from what the controls report. Each muted marker shows while
 * its channel is muted, and each volume shows as a rounded percent, so 0.456 shows 46%.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The settings section: mutes the music and the sounds and sets their volume (0 to 1) on their
/// volume controls, which the profile keeps.
/// </summary>
public class SettingsSection : Popup
{
	[SerializeField] private GameObject m_musicMuted;
	[SerializeField] private GameObject m_soundsMuted;
	[SerializeField] private Text m_musicVolume;
	[SerializeField] private Text m_soundsVolume;

	private VolumeControl m_music;
	private VolumeControl m_sounds;

	protected override void Awake()
	{
		base.Awake();
		AudioManager audioManager = ManagerCollection.Get<AudioManager>();
		m_music = audioManager.GetVolumeControl(VolumeControl.Channel.Music);
		m_sounds = audioManager.GetVolumeControl(VolumeControl.Channel.SFX);
		Refresh();
	}

	public void MuteMusic(bool mute)
	{
		m_music.Mute(mute);
		Refresh();
	}

	public void MuteSounds(bool mute)
	{
		m_sounds.Mute(mute);
		Refresh();
	}

	public void SetMusicVolume(float percentage)
	{
		m_music.SetVolumePercent(percentage);
		Refresh();
	}

	public void SetSoundsVolume(float percentage)
	{
		m_sounds.SetVolumePercent(percentage);
		Refresh();
	}

	private void Refresh()
	{
		m_musicMuted.SetActive(m_music.GetMute());
		m_soundsMuted.SetActive(m_sounds.GetMute());
		m_musicVolume.text = Mathf.RoundToInt(m_music.GetVolumePercent() * 100) + "%";
		m_soundsVolume.text = Mathf.RoundToInt(m_sounds.GetVolumePercent() * 100) + "%";
	}
}
