/*
 * Finds bundle files in two places: a per-platform internalBundles folder under streaming assets,
 * and an assetBundles folder under the persistent data path where downloaded bundles are saved.
 * Saving, deleting and the existence check all use the persistent path. Both loaders go through
 * one private helper, which logs an error and returns null when Unity cannot load the file.
 */
using UnityEngine;
using System.IO;
using System;

namespace AssetBundles
{
    public class DatabaseAssetBundle
    {
        /// <summary>
        /// Loads the bundle file named manifestName, then reads the asset with that same name as an
        /// AssetBundleManifest. Returns null if the bundle fails to load, and also if the asset is
        /// missing or of another type, because of the as cast.
        /// </summary>
        public static AssetBundleManifest LoadManifestInternal(string manifestName)
        {
            string manifestPath = Application.streamingAssetsPath + "/internalBundles/" + Utility.GetPlatformName() + "/" + manifestName;

            AssetBundle bundle = LoadAssebundle(manifestPath);
            if (bundle == null)
            {
                return null;
            }

            AssetBundleManifest manifest = bundle.LoadAsset(manifestName, typeof(AssetBundleManifest)) as AssetBundleManifest;

            return manifest;
        }
        /// <summary>
        /// Загружаем бандл из стриминг ассетов
        /// </summary>
        public static AssetBundle LoadAssetBundleFromStreamingAssets(string assetBundleName)
        {
            return LoadAssebundle(Application.streamingAssetsPath + "/internalBundles/" + Utility.GetPlatformName() + "/" + assetBundleName);
        }
        /// <summary>
        /// Удаляет ассетбандл по имени, с учетом расширении (.unity3d)
        /// </summary>
        /// <param name="budnleName">Имя файла, с учетом расширения</param>
        /// <returns></returns>
        public static bool DeleteBundle(string budnleName)
        {
            string path = GetPathAssetBundle(budnleName);

            if (File.Exists(path))
            {
                File.Delete(path);

                return true;
            }

            return false;
        }

        public static bool BundleExist(string budnleName)
        {
            string path = GetPathAssetBundle(budnleName);

            if (File.Exists(path))
            {
                return true;
            }

            return false;
        }

        private static string GetPathAssetBundle(string assetBundleName)
        {
            // The name is appended as given, so it must include the extension: "a.unity3d"
            // resolves to persistentDataPath + "/assetBundles/a.unity3d".
            return GetDirectoryPath + "/" + assetBundleName;
        }

        private static string GetDirectoryPath
        {
            get
            {
                return Application.persistentDataPath + "/assetBundles";
            }
        }

        /// <summary>
        /// An existing file of that name is deleted and the directory is created if absent, so the
        /// write works on a first run as well as on a re-download. The callback runs after the
        /// bytes are written, within the same call.
        /// </summary>
        public static void SaveDownloadedAssetBundle(WWW download, string assetBundleName, Action callback = null)
        {
            string path = GetPathAssetBundle(assetBundleName);
            string directory = GetDirectoryPath;

            if (File.Exists(path))
            {
                File.Delete(path);
            }

            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            byte[] data = download.bytes;
            File.WriteAllBytes(path, data);
            if (callback != null)
            {
                callback();
            }
        }

        public static AssetBundle LoadAssetBundleFromFile(string assetBundleName)
        {
            return LoadAssebundle(GetPathAssetBundle(assetBundleName));
        }

        private static AssetBundle LoadAssebundle(string path)
        {
            // AssetBundle.LoadFromFile returns null when it cannot load the file, so the null
            // check is what turns a missing or unreadable file into a logged error.
            AssetBundle bundle = AssetBundle.LoadFromFile(path);

            if (bundle == null)
            {
                Debug.LogError(string.Format("_______Failed to load {0}", path));
                return null;
            }

            return bundle;
        }
    }
}
