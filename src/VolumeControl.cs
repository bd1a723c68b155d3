/*
 * Drives one exposed mixer parameter, named after its channel, in decibels. Percentages map
 * linearly between -80 dB and the mixer's starting value, muting keeps the stored level, and both
 * volume and mute state are saved to PlayerPrefs.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;

public class VolumeControl
{
	private const float ZERO_VOLUME = -80.0f;

	public enum Channel
	{
		Master = 0,
		Music,
		SFX,
		DungeonMaster,

		MAX
	}

	public event Action<bool> OnMuteChanged = (a) => { };

	private Channel m_channel;
	private AudioMixer m_mixer;

	private float m_defaultVolume;
	private float m_volume;

	private string m_key;
	private bool m_isMute;

	public VolumeControl(Channel channel, AudioMixer mixer)
	{
		m_channel = channel;
		m_mixer = mixer;
		m_key = m_channel.ToString();

		// The value the mixer holds at construction becomes both the default and the top of the
		// percentage scale.
		m_mixer.GetFloat(m_key, out m_defaultVolume);
		m_volume = m_defaultVolume;

		m_isMute = false;
	}

	public Channel VolumeChannel
	{
		get { return m_channel; }
	}

	public float MaxVolume
	{
		get { return m_defaultVolume; }
	}

	public float Volume
	{
		get { return m_volume; }
	}

	public void SetVolumePercent(float percentage)
	{
		SetVolume(PercentToDecibels(percentage));
	}

	private void SetVolume(float value)
	{
		m_volume = value;
		m_mixer.SetFloat(m_key, m_isMute ? ZERO_VOLUME : m_volume);
	}

	public float GetVolumePercent()
	{
		return DecibelsToPercent(m_volume);
	}

	public void ResetVolume()
	{
		SetVolume(m_defaultVolume);
	}

	public void Mute(bool isMute)
	{
		bool wasMute = m_isMute;
		m_isMute = isMute;
		// Muting writes -80 dB but keeps m_volume, so unmuting restores the previous level; the
		// event fires only on a real change.
		m_mixer.SetFloat(m_key, m_isMute ? ZERO_VOLUME : m_volume);
		if (wasMute != isMute)
		{
			OnMuteChanged(isMute);
		}
	}

	public bool GetMute()
	{
		return m_isMute;
	}

	/// **** END API **** ///
	
	private float DecibelsToPercent(float decibels)
	{
		return (decibels - ZERO_VOLUME)/(m_defaultVolume - ZERO_VOLUME);
	}

	private float PercentToDecibels(float percent)
	{
		// Example: with a default of 0 dB, 0.5 gives -40 dB and 1 gives 0 dB; DecibelsToPercent
		// reverses this.
		return ZERO_VOLUME + (percent*(m_defaultVolume - ZERO_VOLUME));
	}

	/// Save and Load

	public void SaveProfile()
	{
		PlayerPrefs.SetFloat(m_key + "_volume", m_volume);
		PlayerPrefs.SetInt(m_key + "_mute", m_isMute ? 1 : 0);
	}

	public void LoadProfile()
	{
		// Keys look like "Music_volume" and "Music_mute"; missing keys fall back to the default
		// volume and the current mute state.
		SetVolume(PlayerPrefs.GetFloat(m_key + "_volume", m_defaultVolume));
		Mute((PlayerPrefs.GetInt(m_key + "_mute", m_isMute ? 1 : 0) > 0));
	}

	public void PostLoadProfile()
	{
	}
}
