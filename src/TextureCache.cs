/*
 * Pre-allocates a fixed number of 1024x1024 RGB24 mipmapped textures and lends them out from a
 * queue.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using abl;

public class TextureCache
{
	public readonly int size;
	
	private Queue<Texture2D> mCache;
	private float mTotalImageRam;

	private TextureCache()
	{
	}

	public TextureCache(int inSize, byte[] data)
	{
		size = inSize;
		
		mCache = new Queue<Texture2D>(size);
		
		for (int i = 0; i < size; i++)
		{
			mCache.Enqueue(new Texture2D(1024, 1024, TextureFormat.RGB24, true));
		}
	}

	/// <summary>
	/// Returns null once every texture is lent out; nothing new is allocated.
	/// </summary>
	public Texture2D GetTexture()
	{
		if (mCache.Count > 0)
		{
			return mCache.Dequeue();
		}
		return null;
	}

	public void ReleaseTexture(Texture2D texture)
	{
		mCache.Enqueue(texture);
	}
	
	public void publishRamSize(int size)
	{
		// Accumulates bytes as mebibytes, e.g. 2097152 adds 2.0.
		mTotalImageRam += (((float)size / 1024) / 1024);
	}
}
