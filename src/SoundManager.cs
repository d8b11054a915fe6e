using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the app's sound effects. There is no audio device here, so each clip played is recorded
/// in played, in order.
/// </summary>
public class SoundManager : MonoBehaviour
{
	public static SoundManager instance;

	public AudioClip menuPopup;
	public AudioClip endInvincibilitySFX;

	public List<AudioClip> played = new List<AudioClip>();

	void Awake()
	{
		instance = this;
	}

	public void PlaySound(AudioClip clip)
	{
		played.Add(clip);
	}

	public static void PlayOneShot(AudioClip clip)
	{
		instance.PlaySound(clip);
	}
}
