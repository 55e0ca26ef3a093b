// Stand-in for the MediaPlayerCtrl video player plug-in: nothing is decoded. Load reads the file
// (a file:// URL or a path) whose first line is the clip's length in ms; OnReady fires on a later
// frame, Play advances the position with game time and OnEnd fires at the clip's end.
using System.IO;
using UnityEngine;

public class MediaPlayerCtrl : MonoBehaviour
{
	public delegate void VideoReady();
	public delegate void VideoEnd();
	public VideoReady OnReady;
	public VideoEnd OnEnd;

	int mLength;
	float mPosition;
	bool mLoaded;
	bool mReadyPending;
	bool mPlaying;

	public void Load(string path)
	{
		mLoaded = mReadyPending = mPlaying = false;
		mPosition = 0;
		try {
			string file = path.StartsWith("file://") ? path.Substring("file://".Length) : path;
			while (file.StartsWith("//")) file = file.Substring(1);
			mLength = int.Parse(File.ReadAllLines(file)[0].Trim());
			mReadyPending = true;
		}
		catch (System.Exception e) {
			Debug.LogError("MediaPlayerCtrl cannot load " + path + ": " + e.Message);
		}
	}

	public void Play() { mPlaying = true; }
	public void Pause() { mPlaying = false; }
	public void Stop() { mPlaying = false; mPosition = 0; }
	public void SeekTo(int ms) { mPosition = Mathf.Clamp(ms, 0, mLength); }
	public int GetSeekPosition() { return (int)mPosition; }
	public int GetDuration() { return mLength; }
	public bool IsPlaying { get { return mLoaded && mPlaying; } }

	void Update()
	{
		if (mReadyPending) {
			mReadyPending = false;
			mLoaded = true;
			if (OnReady != null) OnReady();
			return;
		}
		if (!mLoaded || !mPlaying) return;
		mPosition += Time.deltaTime * 1000f;
		if (mPosition >= mLength) {
			mPosition = mLength;
			mPlaying = false;
			if (OnEnd != null) OnEnd();
		}
	}
}
