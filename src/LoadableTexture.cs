/*
 * Ties one texture, identified by uuid, to a renderer so that DynamicLoader can put it into a
 * pooled texture or release it. Bytes come from the local file when it exists and from the remote
 * URL otherwise. Downloaded bytes are written to the local path, and every fetch keeps its bytes
 * in mRamCache. Load reuses those bytes when present and otherwise starts a download coroutine,
 * while Unload stops that download and returns the texture to TextureCache. The shader float _Mix
 * becomes 0 once an image is shown and 1 on unload.
 */
using UnityEngine;
using System.Collections;
using System.IO;

public class LoadableTexture : DynamicLoader.ILoadable {

	public LoadableTexture (int id, string inName, string inRemoteUrl, string inLocalPath, Renderer inRenderer, MonoBehaviour inTarget, TextureCache inCache) : base(id) {
		mHasLocal = false;
		mIsDownloading = false;
		mRemoteUrl = inRemoteUrl;
		mLocalPath = inLocalPath;
		mTargetRenderer = inRenderer;
		mTargetBehavior = inTarget;
		mTextureCache = inCache;


		// Checked only once here; after that, downloadTexture sets the flag when it writes the
		// file.
		if (File.Exists(mLocalPath)) {
			mHasLocal = true;
		}
	}

	public override GameObject getObject() {
		return mTargetBehavior.gameObject;
	}
	public override void Load () {

		if (mTargetBehavior != null && mTargetRenderer != null) {
			// Cached bytes decode straight into the pooled texture, so no further request is made.
			if (mRamCache != null && mRamCache.Length > 0) {
				mTargetRenderer.material.mainTexture = mTextureCache.GetTexture();
				if (mTargetRenderer.material.mainTexture != null) {
					mTargetRenderer.material.SetFloat("_Mix", 0.0f);
					Texture2D t = mTargetRenderer.material.mainTexture as Texture2D;
					t.LoadImage(mRamCache);
				} else {
					Debug.LogWarning("Request on full texture cache " + uuid);
				}
			} else {
				mTargetRenderer.material.mainTexture = mTextureCache.GetTexture();
				if (mTargetRenderer.material.mainTexture != null) {
					// A preload still running is stopped, so only this download holds mIsDownloading
					// and Unload can stop it.
					if (mIsDownloading && mCurrentCoroutine != null) {
						mTargetBehavior.StopCoroutine(mCurrentCoroutine);
					}
					mCurrentCoroutine = mTargetBehavior.StartCoroutine (downloadTexture (true));
				} else {
					Debug.LogWarning("Request on full texture cache " + uuid);
				}
			}
		}

	}

	public override void Preload() {
		if (mTargetBehavior != null) {
			mCurrentCoroutine = mTargetBehavior.StartCoroutine (downloadTexture (false));
		}
	}

	public override void Unload () {
		if (mTargetBehavior != null) {
			// Only a download still running is stopped; otherwise the coroutine already cleared
			// mIsDownloading when it finished.
			if (mIsDownloading && mCurrentCoroutine != null) {
				mTargetBehavior.StopCoroutine(mCurrentCoroutine);
			}

			if (mTargetRenderer != null) {
				mTextureCache.ReleaseTexture(mTargetRenderer.material.mainTexture as Texture2D);
				mTargetRenderer.material.SetFloat("_Mix", 1.0f);
			}
			mIsDownloading = false;
		}
	}

	private bool mHasLocal;
	private string mRemoteUrl;
	private string mLocalPath;
	private bool mIsDownloading;
	private Renderer mTargetRenderer;
	private MonoBehaviour mTargetBehavior;
	private TextureCache mTextureCache;
	private byte[] mRamCache;
	private Coroutine mCurrentCoroutine;

	private IEnumerator downloadTexture(bool setImmediate) {
		mIsDownloading = true;
		string url = string.Empty;
		if (mHasLocal) {
			url = "file:///" + mLocalPath;
			url = url.Replace("\\", "/");
		} else {
			url = mRemoteUrl;
		}

		using( WWW www = new WWW(url)) {
			yield return www;
			// A failed or empty response leaves mRamCache and the local file as they were.
			if (www.error == null && www.bytes.Length > 0) {
				if (!mHasLocal) {
					System.IO.File.WriteAllBytes(mLocalPath, www.bytes);
					mHasLocal = true;
				}

				mRamCache = www.bytes;
				mTextureCache.publishRamSize(mRamCache.Length);


				// Preload passes false, so it only fills the caches and leaves the renderer
				// untouched.
				if (setImmediate && mTargetRenderer.material.mainTexture != null) {
					www.LoadImageIntoTexture(mTargetRenderer.material.mainTexture as Texture2D);
					mTargetRenderer.material.SetFloat("_Mix", 0.0f);

				}
			} else {
				Debug.LogError("WWW texture download:" + www.error + " " + url);
			}
			www.Dispose();
			mIsDownloading = false;
		}
	}
}
