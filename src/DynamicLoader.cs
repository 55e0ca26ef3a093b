/*
 * Keeps at most Size loadable items resident in a first-in, first-out window and turns changes to
 * that window into pending load and unload work. AddToLoadQueue admits an item and evicts the
 * oldest when the window is full. With continuous loading on, each admission and eviction is also
 * queued as a request. Update then runs the unloads before the loads, so memory is freed before
 * new items take it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using uninterop;

public class DynamicLoader {

	public bool showActivityIndicatorWhileLoading = false;

	public bool enableContinuousLoad = true;

	public abstract class ILoadable : IEquatable<ILoadable> {
		public int uuid;
		public abstract void Load();
		public abstract void Preload();
		public abstract void Unload();
		public abstract GameObject getObject();

		private ILoadable() {}

		public ILoadable(int id) {
			uuid = id;
		}

		public void EnableRenderer(bool enable)
		{
			Renderer target = getObject().GetComponentInChildren<Renderer>();
			if (target != null) {
				target.enabled = enable;
			}
		}

		public bool Equals(ILoadable other) {
			return other != null && uuid == other.uuid;
		}

		public override bool Equals(System.Object obj) {
			return Equals(obj as ILoadable);
		}

		public override int GetHashCode() {
			return uuid.GetHashCode();
		}

		public override string ToString ()
		{
			return uuid.ToString();
		}
	}

	public DynamicLoader(int size) {
		mSize = size;
		mQueue = new Queue<ILoadable>(mSize);
		mLoadRequests = new Queue<ILoadable>();
		mUnloadRequests = new Queue<ILoadable>();
	}

	public int Size {
		get {
			return mSize;
		}
	}

	public int Count {
		get {
			return mQueue.Count;
		}
	}

	/// <summary>
	/// Contains compares through Equals, that is by uuid, so an item whose uuid is already resident
	/// is ignored. Example: with Size 3 holding 1, 2, 3, adding 4 evicts 1 and leaves 2, 3, 4.
	/// </summary>
	public void AddToLoadQueue(ILoadable loadable) {
		if (mQueue.Contains(loadable))
			return;

		if (mQueue.Count >= mSize) {
			var ditch = mQueue.Dequeue();
			// With continuous loading off, the evicted item leaves the window but gets no unload
			// request.
			if (enableContinuousLoad) mUnloadRequests.Enqueue(ditch);
		}
		mQueue.Enqueue(loadable);
		if (enableContinuousLoad) mLoadRequests.Enqueue(loadable);
	}

	public override string ToString() {
		string stats = string.Empty;
		foreach (var item in mQueue) {
			stats += item + " ";
		}
		return stats;
	}

	private Queue<ILoadable> mQueue;
	private Queue<ILoadable> mLoadRequests;
	private Queue<ILoadable> mUnloadRequests;
	private int mSize;
	private int mShowActivityIndicatorWhenLoadingMoreThan = 10;

	/// <summary>
	/// Pending unloads run first, then every item in the window is queued for loading. The items
	/// stay in the window, so later admissions still evict them.
	/// </summary>
	public void FillLoadQueue() {
		UnLoadImmediate();
		mLoadRequests.Clear();
		foreach (ILoadable loadable in mQueue) {
			mLoadRequests.Enqueue(loadable);
		}
	}

	public void LoadImmediate() {
		// The indicator appears only when more than mShowActivityIndicatorWhenLoadingMoreThan (10)
		// loads are pending. Either way, each Load runs in queue order on this call.
		if (showActivityIndicatorWhileLoading && mLoadRequests.Count > mShowActivityIndicatorWhenLoadingMoreThan) {
			if (mLoadRequests.Count > 0)
			{
				Singleton<UnityNativeInterop>.Instance.ShowActivityIndicator(true);
				while (mLoadRequests.Count > 0) {
					ILoadable asset = mLoadRequests.Dequeue();
					asset.Load();
				}
				Singleton<UnityNativeInterop>.Instance.ShowActivityIndicator(false);
			}
		}
		else
		{
			while (mLoadRequests.Count > 0)
			{
				ILoadable asset = mLoadRequests.Dequeue();
				asset.Load();
			}
		}
	}

	public void UnLoadImmediate() {
		while (mUnloadRequests.Count > 0) {
			ILoadable asset = mUnloadRequests.Dequeue();
			asset.Unload();
		}
		// A full collection runs on every call, even when nothing was unloaded.
		System.GC.Collect();
	}

	public void Update() {
		if (enableContinuousLoad) {
			UnLoadImmediate();
			LoadImmediate();
		}
	}
}
