/*
 * Resolves a movie asset name to a local file URL, downloading the file only when the server's
 * ETag differs from the one stored beside the cached copy or when the copy is missing. Public
 * requests are queued and run strictly one at a time: each finished callback starts the next
 * queued request. The version check is an asynchronous HEAD request whose completion runs off the
 * main thread, so its follow-up work is posted to a locked queue that Update drains each frame.
 * Downloads then run as coroutines. Resolved paths are remembered in a dictionary, so repeat
 * requests skip the network while the file still exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Threading;
using UnityEngine;
using uninterop;

namespace abl
{
    public class MAManager : Singleton<MAManager>
    {
        /// <summary>
        /// Pairs an asset name with the callback that receives success and, on success, the file
        /// URL.
        /// </summary>
        private class MARequest
        {
            public string assetname;
            public Action<bool, string> callback;

            public MARequest()
            {

            }

            public MARequest(string assetnameIn, Action<bool, string> callbackIn)
            {
                assetname = assetnameIn;
                callback = callbackIn;

            }
        }

        /// <summary>
        /// Filled from network completion threads through ExecuteOnMainThread and emptied on the
        /// main thread by ProcessRequests.
        /// </summary>
        private Queue<MainThreadAction> _mainThreadCallbacks = new Queue<MainThreadAction>();
        /// <summary>
        /// Requests that wait while another is in flight; mIsExecutingRequest is set before a
        /// request starts and cleared after its callback returns.
        /// </summary>
        private Queue<MARequest> mRequestQueue = new Queue<MARequest>();

        private bool mIsExecutingRequest = false;
        private bool mHasStarted = false;

        /// <summary>
        /// Maps an asset name to its resolved local file; it is checked first, so a known file that
        /// still exists is returned with no HTTP traffic.
        /// </summary>
        private Dictionary<string, MAReference> mMAReferences = new Dictionary<string, MAReference>();

        protected MAManager()
        {
            // This setting is process-wide for HttpWebRequest: a server certificate is accepted
            // only when validation reported no SSL policy errors.
            System.Net.ServicePointManager.ServerCertificateValidationCallback = ((sender, certificate, chain, errors) => errors == SslPolicyErrors.None);

        }

        /// <summary>
        /// Seconds; it is multiplied by 1000 for HttpWebRequest.Timeout, so 30 becomes 30000 ms.
        /// </summary>
        private static int mTimeout = 30;

        private static readonly object _mainThreadCallbackLock = new object();
        private static Thread _mainThread;


        /// <summary>
        /// Throws until Awake has recorded the main thread.
        /// </summary>
        public static bool IsMainThread()
        {
            if (_mainThread == null)
            {
                throw new Exception("Main thread has not been set, is the ContentManagerGameObject on the scene?");
            }
            return Thread.CurrentThread.Equals(_mainThread);
        }

        /// <summary>
        /// Called when a scene is initialized
        /// </summary>
        void Awake()
        {
            gameObject.name = "MAManager"; // Hack until singleton pattern framework is fixed which will apply given name
            gameObject.hideFlags = HideFlags.HideInHierarchy;
            // Awake runs on Unity's main thread, so the current thread is recorded as the one that
            // runs posted actions.
            if (_mainThread == null || !_mainThread.Equals(Thread.CurrentThread))
            {
                _mainThread = Thread.CurrentThread;
            }
            mHasStarted = true;
        }

        /// <summary>
        /// Re-enabling starts from empty queues; requests and posted actions left from before are
        /// dropped without their callbacks being called.
        /// </summary>
        void OnEnable()
        {
            mRequestQueue.Clear();
            mIsExecutingRequest = false;
            lock (_mainThreadCallbackLock)
            {
                _mainThreadCallbacks.Clear();
            }
            mHasStarted = true;
           

        }

        /// <summary>
        /// Disabling discards pending requests and posted actions, so their callbacks never fire.
        /// Network work already started can still post actions afterwards; these sit unrun until
        /// the next OnEnable clears them.
        /// </summary>
        void OnDisable()
        {
            mRequestQueue.Clear();
            mIsExecutingRequest = false;

            mHasStarted = false;

            lock (_mainThreadCallbackLock)
            {
                _mainThreadCallbacks.Clear();
            }
        }


        // Update is called once per frame
        void Update()
        {
            // Posted network follow-ups run only here, so they stall while the component is
            // disabled.
            ProcessRequests();
        }

        // ----
        // New API
        //--------


        public void GetMovieAssetFullPath(
            string assetname,
            Action<bool, string> callback)
        {

            // This only logs; the request is still queued.
            if (mHasStarted==false)
            {
                Debug.LogError("Use ABManager from Start method onwards!!");
            
            }

            mRequestQueue.Enqueue(new MARequest(assetname, callback));

            // Work starts only when nothing is in flight; otherwise the running request's callback
            // dequeues this one later.
            if(mIsExecutingRequest==false)
            {
                mIsExecutingRequest = true;
                dequeueGetMovieAsset(mRequestQueue.Dequeue());
            }

        }

        /// <summary>
        /// Resolves one request, reports to its callback, then starts the next queued request; the
        /// chain ends when the queue is empty. A cache hit completes synchronously, so consecutive
        /// hits recurse through this method.
        /// </summary>
        private void dequeueGetMovieAsset(MARequest req)
        {
            string assetname = req.assetname;
            Action<bool, string> callback = req.callback;

            downloadMovieAsset(assetname, (success, localPath) =>
            {
                if (success && localPath != null)
                {
                    string strFullPath = "file://" + localPath;

                    callback(success && strFullPath != null, strFullPath);


                    // The flag is cleared only after the callback returns, so a request enqueued
                    // from inside the callback just queues and is picked up right below.
                    mIsExecutingRequest = false;

                    if (mRequestQueue.Count > 0)
                    {
                        mIsExecutingRequest = true;

                        dequeueGetMovieAsset(mRequestQueue.Dequeue());
                    }
                }
                else
                {
                    Debug.LogError("Unable to retitreve Movie Asset " + assetname);
                    // A failure still advances the queue, so one bad asset does not block later
                    // requests.
                    callback(false, null);

                    mIsExecutingRequest = false;

                    if (mRequestQueue.Count > 0)
                    {
                        mIsExecutingRequest = true;

                        dequeueGetMovieAsset(mRequestQueue.Dequeue());
                    }
                }

            }
            );

        }


        /// <summary>
        /// Calls back with the asset's local path: from the caller's thread on a dictionary hit,
        /// and from the main thread otherwise. On a miss it reads stored metadata, sends a
        /// conditional HEAD request, and on completion either downloads, reuses the cached file, or
        /// fails.
        /// </summary>
        private void downloadMovieAsset(string assetname,
            Action<bool, string> callback)
        {

            if (mMAReferences.ContainsKey(assetname))
            {

                if (mMAReferences[assetname].fullLocalPath != null && File.Exists(mMAReferences[assetname].fullLocalPath) == true)
                {
                    callback(true, mMAReferences[assetname].fullLocalPath);
                }
                else
                {
                    //we know it exists in the dictionary but file was deleted on  dowmnload fail  - do same as we would if it wasn't found - remove dictionary key
                    mMAReferences.Remove(assetname);
                    // With the key gone, this call takes the metadata and network path below.
                    downloadMovieAsset(assetname, callback);
                }
            }
            else
            {
                MAMetadata cachedMetadata;

                string url = getUrl(assetname);

                // The metadata file holds the ETag seen at the last check; without it no
                // If-None-Match header is sent.
                bool metadataAvailable = MAMetadata.TryReadMetadataForCachedMediaAsset(assetname, out cachedMetadata);
                bool metadataIsNew = false;

                HttpWebRequest client = (HttpWebRequest)HttpWebRequest.Create(url);
                client.Timeout = mTimeout * 1000;
                // HEAD fetches only headers, which is enough to compare ETags without transferring
                // the movie.
                client.Method = "HEAD"; // Perform a HEAD request

                if (metadataAvailable)
                {
                    client.Headers.Add("If-None-Match", cachedMetadata.etag);
                }


                // The completion runs on a thread-pool thread, so anything touching Unity or
                // mMAReferences is posted through ExecuteOnMainThread.
                client.BeginGetResponse(
                    (h) =>
                    {
                        try
                        {
                            //EndGetResponse throws a WebException for 400 and 500 status codes
                            using (HttpWebResponse response = (HttpWebResponse)client.EndGetResponse(h))
                            {
                                // Only a 200 reply that carries an ETag updates the metadata. For
                                // any other outcome, including an exception, the flags keep the
                                // values taken from the cached file.
                                if (response.StatusCode == HttpStatusCode.OK)
                                {
                                    string etag = response.GetResponseHeader("ETag");
                                    if (etag != null)
                                    {
                                        if (!metadataAvailable)
                                        {
                                            cachedMetadata = new MAMetadata(etag, assetname);
                                            metadataAvailable = true;
                                            metadataIsNew = true;
                                        }
                                        else
                                        {
                                            // Example: the cached tag is "a1" and the server sends
                                            // "b2", so the asset is marked stale; "b2" is written
                                            // only once its download succeeds.
                                            if (cachedMetadata.etag != etag)
                                            {
                                                metadataIsNew = true;
                                            }
                                            cachedMetadata.etag = etag;
                                            cachedMetadata.assetname = assetname;
                                        }
                                    }
                                }
                            }
                        }
                        catch (WebException webException)
                        {
                            // Errors are only logged, and control falls through to the decision
                            // below with the cached metadata, so an unreachable server still
                            // serves an existing cached file.
                            Debug.Log(webException.Status);
                            if (webException.Response != null && webException.Response.ContentLength != 0)
                            {
                                using (var stream = webException.Response.GetResponseStream())
                                using (var sr = new StreamReader(stream))
                                {
                                    Debug.Log(sr.ReadToEnd());
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Any other failure is treated the same way, so the request still
                            // calls back and the queue moves on.
                            Debug.LogError(e.ToString());
                        }


                        // No metadata at all means failure; a changed ETag or a missing asset file
                        // means a download; otherwise the cached file is reused.
                        if (metadataAvailable)
                        {
                            if (!metadataIsNew)
                            {
                                // An unchanged ETag is not enough: the asset file itself must
                                // still be on disk.
                                string cachedFilePath = Path.Combine(MAMetadata.AssetDir, cachedMetadata.assetname);

                                if (!File.Exists(cachedFilePath))
                                {
                                    metadataIsNew = true;
                                }
                            }

                            if (metadataIsNew)
                            {
                                // Do the download
                                MainThreadAction startDownload = new MainThreadAction(this, null,
                                (sender, args) =>
                                {
                                // StartCoroutine must run on the main thread, which is why this is
                                // posted.
                                StartCoroutine(downloadMovieAssetCoroutine(cachedMetadata, url, callback));

                                });

                                ExecuteOnMainThread(startDownload);
                            }
                            else
                            {
                                // Everything already downloaded
                                MainThreadAction reuseCachedFile = new MainThreadAction(this, null,
                                (sender, args) =>
                                {
                                    string fullLocalPath = Path.Combine(MAMetadata.AssetDir, cachedMetadata.assetname);
                                    MAReference maRef = new MAReference(cachedMetadata.assetname, url, fullLocalPath);
                                    // Recorded so later requests for this name return at the
                                    // dictionary check without a HEAD request.
                                    mMAReferences[cachedMetadata.assetname] = maRef;
                                    callback(true, mMAReferences[cachedMetadata.assetname].fullLocalPath);

                                });

                                ExecuteOnMainThread(reuseCachedFile);


                            }
                        }
                        else
                        {

                            // Reached when no metadata file exists and the HEAD request gave no
                            // ETag, e.g. a first request while offline.
                            MainThreadAction reportFailure = new MainThreadAction(this, null,
                            (sender, args) =>
                            {
                                callback(false, null);
                            });

                            ExecuteOnMainThread(reportFailure);

                            Debug.LogError("No metadata found. Won't download");
                        }

                    }, null

                );
            }

        }

        /// <summary>
        /// Runs on the main thread. On success it replaces any existing file with the downloaded
        /// bytes, records the path, calls back and stores the new tag. On a download error the
        /// existing file, its stored tag and the dictionary are left untouched.
        /// </summary>
        private IEnumerator downloadMovieAssetCoroutine(MAMetadata maMeta, string url, Action<bool, string> callback)
        {
            using (WWW www = new WWW(url))
            {
                yield return www; //wait for the data
                if (www.error != null)
                {
                    Debug.LogError("WWW download:" + www.error + " " + url);
                    callback(false, null);
                }
                else
                {
					string fullLocalPath = Path.Combine(MAMetadata.AssetDir, maMeta.assetname);

					if (System.IO.File.Exists(fullLocalPath))
					{
						System.IO.File.Delete(fullLocalPath);
					}
					
					System.IO.File.WriteAllBytes(fullLocalPath, www.bytes);
					
					MAReference maRef = new MAReference(maMeta.assetname, url, fullLocalPath);
					mMAReferences[maMeta.assetname] = maRef;
					callback(true, mMAReferences[maMeta.assetname].fullLocalPath);
					// The tag is stored only with its file on disk, so a failed download leaves the
					// old tag and the next check downloads again.
					MAMetadata.WriteMetadataForCachedMediaAsset(maMeta);

                }
                www.Dispose();


            }
        }

        /// <summary>
        /// After removal, the next request for this name goes through the metadata and HEAD check
        /// again, and the file on disk stays.
        /// </summary>
        private void Unload(string assetname)
        {
            MAReference maRef;

            if (mMAReferences.TryGetValue(assetname, out maRef))
            {
                mMAReferences.Remove(assetname); // Note that removal from the tracked dictionary does not actually unload the bundle, the user needs to close all of the references to the bundle that exist in their own code. 
            }

        }

        /// <summary>
        /// Plain concatenation: the asset name is appended unescaped to the base URL.
        /// </summary>
        private string getUrl(string assetname)
        {
            return UnityNativeInterop.baseRGBAAssetUrl + assetname;
        }

        /// <summary>
        /// Drains every posted action each frame, taking one at a time under the lock so that
        /// actions posted meanwhile also run this frame. Each action is wrapped, so an exception is
        /// logged and the rest still run.
        /// </summary>
        private void ProcessRequests()
        {
            MainThreadAction callback;

            while ((callback = DequeueMainThreadOperation()) != null)
            {
                try
                {
                    callback.callback(callback.sender, callback.args);
                }
                catch (Exception e)
                {
                    Debug.LogError("An unhandled exception was thrown from the callback method - " + e.ToString());
                }
            }
        }

        /// <summary>
        /// Called from network threads; the lock guards the queue against the concurrent dequeue in
        /// ProcessRequests.
        /// </summary>
        private void ExecuteOnMainThread(MainThreadAction action)
        {
            lock (_mainThreadCallbackLock)
            {
                _mainThreadCallbacks.Enqueue(action);
            }
        }

        /// <summary>
        /// Returns null when the queue is empty, which ends the loop in ProcessRequests.
        /// </summary>
        private MainThreadAction DequeueMainThreadOperation()
        {
            MainThreadAction action = null;
            lock (_mainThreadCallbackLock)
            {
                if (_mainThreadCallbacks.Count > 0)
                {
                    action = _mainThreadCallbacks.Dequeue();
                }
            }
            return action;
        }

    }
}
