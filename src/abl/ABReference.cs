/*
 * Holds an asset bundle's name, full URL and version, with a slot for the loaded bundle.
 */
using UnityEngine;

namespace abl
{
	class ABReference
	{
		public string bundlename;
		public AssetBundle bundle;
		public int version;
		public string fullUrl;

		public ABReference(string nameIn, string strUrlIn, int intVersionIn)
		{
			bundlename = nameIn;
			fullUrl = strUrlIn;
			version = intVersionIn;
		}
	}
}
