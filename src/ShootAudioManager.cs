/*
 * Singleton audio player for the shoot scene. Load requests each ball's sound from the shoot
 * bundle and files it under a ball type taken from its name, and PlayAudio plays that clip. A ball
 * has no sound until its asynchronous callback has run.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShootAudioManager : MonoBehaviour {
	private static ShootAudioManager instance;
	private AudioSource _audio;

	private Dictionary<GameController.BallType, AudioClip> ballSounds = new Dictionary<GameController.BallType, AudioClip>();

	private ShootAudioManager ()
	{
	}
	
	public static ShootAudioManager Instance {
		get {
			if (instance == null) {
				// Looked up on the "AudioManager" object on first read and cached after.
				instance = Utils.SafeFindComponent<ShootAudioManager>("AudioManager");
			}
			return instance;
		}
	}

	void Awake()
	{
		_audio = GetComponent<AudioSource>();
	}

	public void Load(Dictionary<string, BallData> balls)
	{
		foreach (KeyValuePair<string, BallData> pair in balls)
		{
			string soundPath = pair.Value.soundname;
			// The sound name travels as userdata, so each callback gets back its own name.
			abl.ABManager.Instance.GetFromBundle<AudioClip>(SceneShootManager.shootAssetBundleName, soundPath, delegate(bool success, Object asset, object userdata) { 
				if(success && asset != null) {
					string name = userdata as string;
					AudioClip audioClip = asset as AudioClip;
					if(!string.IsNullOrEmpty(name) && audioClip != null) {
						// The ball type comes from a case-sensitive substring of the name, checked
						// in this order. For example, "kick_spain" goes to Spain, and a name
						// matching none is dropped.
						if(name.Contains("spain")) {
							ballSounds.Add(GameController.BallType.Spain, audioClip);
						}
						else if(name.Contains("malawi")) {
							ballSounds.Add(GameController.BallType.Malawi, audioClip);
						}
						else if(name.Contains("philippines")) {
							ballSounds.Add(GameController.BallType.Philippines, audioClip);
						}
						else if(name.Contains("brazil")) {
							ballSounds.Add(GameController.BallType.Brazil, audioClip);
						}
						else if(name.Contains("serbia")) {
							ballSounds.Add(GameController.BallType.Serbia, audioClip);
						}
					}
				}
			}, soundPath);
		}
	}

	public void PlayAudio(GameController.BallType ballType) {
		if(ballSounds.ContainsKey(ballType)) {
			AudioClip clip = ballSounds[ballType];
			PlayClip(clip);
		}
	}

	public void PlayClip(AudioClip clip) {
		if(clip == null) {
			Debug.LogWarning("PlayClip clip is null");
			return;
		}

		// Stopping first lets a new clip cut off the current one.
		_audio.Stop();
		_audio.clip = clip;
		_audio.Play();
	}

	public void StopClip()
	{
		_audio.Stop();
	}
}
