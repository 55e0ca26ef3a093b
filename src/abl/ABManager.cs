/*
 * Fetches assets from asset bundles on the content server. Requests are queued and run one at a
 * time: each finished callback starts the next queued request. A bundle is downloaded once from
 * the bundle base URL and kept as an ABReference, so later requests for its assets load at once.
 * Downloads run as coroutines, so callbacks come on the main thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using uninterop;

namespace abl
{
	public class ABManager : Singleton<ABManager>
	{
		/// <summary>
		/// One asset wanted from one bundle, with the callback and the caller's userdata it gets back.
		/// </summary>
		private class ABRequest
		{
			public string bundlename;
			public string assetname;
			public Type assettype;
			public Action<bool, UnityEngine.Object, object> callback;
			public object userdata;

			public ABRequest(string bundlenameIn, string assetnameIn, Type assettypeIn, Action<bool, UnityEngine.Object, object> callbackIn, object userdataIn)
			{
				bundlename = bundlenameIn;
				assetname = assetnameIn;
				assettype = assettypeIn;
				callback = callbackIn;
				userdata = userdataIn;
			}
		}

		private Queue<ABRequest> mRequestQueue = new Queue<ABRequest>();
		private bool mIsExecutingRequest = false;
		private Dictionary<string, ABReference> mABReferences = new Dictionary<string, ABReference>();
		private static int mBundleVersion = 1;

		public void GetFromBundle<T>(string bundlename, string assetname, Action<bool, UnityEngine.Object, object> callback, object userdata = null) where T : UnityEngine.Object
		{
			mRequestQueue.Enqueue(new ABRequest(bundlename, assetname, typeof(T), callback, userdata));

			if (mIsExecutingRequest == false) {
				mIsExecutingRequest = true;
				dequeueGetFromBundle(mRequestQueue.Dequeue());
			}
		}

		/// <summary>
		/// Calls back with the asset, or false when the bundle is unreachable or lacks it, then
		/// starts the next queued request.
		/// </summary>
		private void dequeueGetFromBundle(ABRequest req)
		{
			downloadAssetBundle(req.bundlename, (success, bundle) =>
			{
				UnityEngine.Object asset = success ? bundle.LoadAsset(req.assetname, req.assettype) : null;
				if (asset == null) {
					Debug.LogError("Unable to retrieve " + req.assetname + " from bundle " + req.bundlename);
				}
				req.callback(asset != null, asset, req.userdata);

				mIsExecutingRequest = false;

				if (mRequestQueue.Count > 0) {
					mIsExecutingRequest = true;
					dequeueGetFromBundle(mRequestQueue.Dequeue());
				}
			});
		}

		private void downloadAssetBundle(string bundlename, Action<bool, AssetBundle> callback)
		{
			ABReference abRef;
			if (mABReferences.TryGetValue(bundlename, out abRef) && abRef.bundle != null) {
				callback(true, abRef.bundle);
				return;
			}

			abRef = new ABReference(bundlename, UnityNativeInterop.baseAssetBundleUrl + bundlename, mBundleVersion);
			StartCoroutine(downloadAssetBundleCoroutine(abRef, callback));
		}

		private IEnumerator downloadAssetBundleCoroutine(ABReference abRef, Action<bool, AssetBundle> callback)
		{
			using (WWW www = WWW.LoadFromCacheOrDownload(abRef.fullUrl, abRef.version)) {
				yield return www;
				AssetBundle bundle = www.error == null ? www.assetBundle : null;
				if (bundle == null) {
					Debug.LogError("WWW download:" + www.error + " " + abRef.fullUrl);
					callback(false, null);
				} else {
					abRef.bundle = bundle;
					mABReferences[abRef.bundlename] = abRef;
					callback(true, bundle);
				}
			}
		}
	}
}
