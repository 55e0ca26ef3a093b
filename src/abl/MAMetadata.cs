/*
 * Stores, for each cached movie asset, the asset name and the server ETag last seen for it, as a
 * two-line text file named after the asset with a .txt suffix. Metadata files live in the same
 * directory as the assets, under the app's persistent data path. MAReference holds an asset's
 * name, source URL and local file path once it is resolved.
 */
using System.IO;
using UnityEngine;


namespace abl
{
    class MAMetadata
    {
        public string assetname;

        public string etag;

        public MAMetadata(string etagIn, string assetnameIn)
        {
            etag = etagIn;
            assetname = assetnameIn;
        }

        public static string AssetDir = System.IO.Path.Combine(Application.persistentDataPath, "rgbsbsassets");
        private static string mMetadataDir = AssetDir;
        private static string mMetadataExt = ".txt";

        /// <summary>
        /// Creates the directory if needed, and returns false without error when no metadata file
        /// exists yet.
        /// </summary>
        public static bool TryReadMetadataForCachedMediaAsset(string assetname, out MAMetadata maMeta)
        {
            maMeta = null;
            if (!Directory.Exists(mMetadataDir))
                Directory.CreateDirectory(mMetadataDir);


            string cachedMetadataAssetPath = Path.Combine(mMetadataDir, (assetname + mMetadataExt));
            if (!System.IO.File.Exists(cachedMetadataAssetPath))
            {
                return false;
            }

            using (StreamReader reader = new StreamReader(cachedMetadataAssetPath))
            {
                return TryReadMetadataForCachedMediaAsset(reader, out maMeta);
            }
        }

        /// <summary>
        /// Expects the name on the first line and the ETag on the second; a file with fewer lines
        /// yields false and a null result.
        /// </summary>
        public static bool TryReadMetadataForCachedMediaAsset(StreamReader reader, out MAMetadata maMeta)
        {
            maMeta = null;

            if (reader == null)
                return false;

            string assetname = reader.ReadLine();
            if (assetname == null)
                return false;

            string etag = reader.ReadLine();
            if (etag == null)
                return false;

            maMeta = new MAMetadata(etag, assetname);

            return true;
        }

        public static void WriteMetadataForCachedMediaAsset(MAMetadata maMeta)
        {
            if (!Directory.Exists(mMetadataDir))
                Directory.CreateDirectory(mMetadataDir);


            // Overwrites any earlier metadata for the asset, in the same two-line layout the
            // reader expects.
            using (StreamWriter writer = new StreamWriter(Path.Combine(mMetadataDir, (maMeta.assetname + mMetadataExt))))
            {
                writer.WriteLine(maMeta.assetname);
                writer.WriteLine(maMeta.etag);
            }
        }
    }




    class MAReference
    {
        public string assetname;
        public string fullUrl;
        public string fullLocalPath;

        public MAReference(string nameIn, string strUrlIn, string strPathIn)
        {
            this.assetname = nameIn;
            this.fullUrl = strUrlIn;
            this.fullLocalPath = strPathIn;
            
        }

    }
}
