/*
 * Keeps downloaded card media as flat files in a cards folder under the app's persistent data
 * path, each named by the bare file name that callers pass as uri. All members are static and
 * share only the folder path and a creation flag.
 */
using System.IO;
using System;
using System.Linq;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.Networking;

namespace RalsaVik.DataRetrieving
{
    public class Cacher
    {
        public static readonly string LOCAL_CACHE = Application.persistentDataPath + "/cards/";
        public static readonly string STREAMINGASSETS_PREFIX = "jar:file://" + Application.dataPath + "!/assets/";
        public const string LOCAL_PREFIX = "file://";

        // Notify when cache changes.
        public static Action OnCacheCleaned;

        /// <summary>
        /// Set only when this class made the folder; if it already existed the flag stays false and
        /// Directory.Exists is checked again on each write.
        /// </summary>
        private static bool _cacheCreated = false;

        /*
	     * Checks if a file exists on the cache folder.
	     */
        public static bool IsCached(string uri)
        {
            bool cached = File.Exists(LOCAL_CACHE + uri);
            HUD.Log("check cache " + uri + " " + cached);
            return cached;
        }

        /*
	     * Write a given file in the local cache.
	     */
        public static void WriteInCache(string uri, byte[] data, bool overWrite= true)
        {
            // Any failure, such as a full disk or null data, is caught and only logged, so callers
            // get no sign that nothing was written.
            try {
                CreateCache();
                // With overWrite false an existing file wins, so a second write of the same name
                // does nothing.
                if (overWrite || !IsCached(uri)) {
                    HUD.Log("saving to cache " + uri);
                    File.WriteAllBytes(LOCAL_CACHE + uri, data); 
                }
            } catch {
                HUD.Log("there was a problem saving to the cache " + uri );
            }
        }

        /*
         * Create local cache if it is not already created
         */
        private static void CreateCache()
        {
            if (!_cacheCreated && !Directory.Exists(LOCAL_CACHE)) {
                Directory.CreateDirectory(LOCAL_CACHE);
                _cacheCreated = true;
            }
        }

        public static void CleanCache() {
            try {
                DirectoryInfo directory = new DirectoryInfo(LOCAL_CACHE);

                // Only files directly in the folder are deleted; subfolders and their files stay.
                foreach (FileInfo file in directory.GetFiles()) {
                    file.Delete();
                }

                // Runs only after every delete succeeded; an exception skips the notification.
                OnCacheCleaned?.Invoke();
            } catch {
                UnityEngine.Debug.Log("there was a problem deleting the cache " + LOCAL_CACHE);
            }
        }

        public static long CacheSize() {
            if (!Directory.Exists(LOCAL_CACHE)) {
                return 0;
            }

            DirectoryInfo directory = new DirectoryInfo(LOCAL_CACHE);
            return directory.GetFiles("*.*", SearchOption.AllDirectories).Sum(file => file.Length);
        }
    }

}
