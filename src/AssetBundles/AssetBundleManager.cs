/*
 * Keeps every bundle for the run in three static tables keyed by name: loaded bundles, bundles
 * still in flight, and error messages. Callers that start a load get back an operation.
 * LoadAssetBundle picks the source and either stores the result at once or records an in-flight
 * load. Nothing moves an in-flight load on except UpdateLoading, which the operations call on each
 * step; it moves the name into the loaded or error table. The manifest bundle is named after the
 * platform, and loading it also fills the manifest field. A stored error blocks new loads of that
 * name until it is cleared.
 */
using UnityEngine;
using UnityEngine.iOS;
using System.Collections.Generic;

namespace AssetBundles
{
    /// <summary>
    /// Loads bundles and keeps them for the run; the operations that it hands out move them on.
    /// </summary>
    public class AssetBundleManager
    {
        public delegate string OverrideBaseDownloadingURLDelegate(string bundleName);

        /// <summary>
        /// Asked in turn for each bundle; the first answer that is not null is its base URL.
        /// </summary>
        public static event OverrideBaseDownloadingURLDelegate overrideBaseDownloadingURL;

        /// <summary>
        /// An in-flight load sets exactly one of download or request. url is kept as the source
        /// named in error messages.
        /// </summary>
        private class LoadingBundle
        {
            public string url;
            public uint crc;
            public WWW download;
            public OnDemandResourcesRequest request;
        }

        /// <summary>
        /// This stays empty until SetSourceAssetBundleURL is called; a load made before that builds
        /// the URL "/" + name.
        /// </summary>
        private static string m_BaseDownloadingURL = "";
        private static AssetBundleManifest m_AssetBundleManifest;
        private static Dictionary<string, AssetBundle> m_LoadedAssetBundles = new Dictionary<string, AssetBundle>();
        private static Dictionary<string, LoadingBundle> m_LoadingBundles = new Dictionary<string, LoadingBundle>();
        private static Dictionary<string, string> m_DownloadingErrors = new Dictionary<string, string>();

        public static string BaseDownloadingURL
        {
            get { return m_BaseDownloadingURL; }
        }

        public static bool ManifestExist
        {
            get { return m_AssetBundleManifest != null; }
        }

        public static void SetSourceAssetBundleURL(string url)
        {
            // Off an iPhone, "x" gives "x/Android".
            m_BaseDownloadingURL = url + "/" + Utility.GetPlatformName();
        }

        /// <summary>
        /// Loads afresh the manifest bundle, named after the platform, and the manifest inside it.
        /// With keepLoadedManifest a manifest already loaded is kept, and null returned.
        /// </summary>
        public static AssetBundleLoadManifestOperation Initialize(bool keepLoadedManifest)
        {
            if (keepLoadedManifest && ManifestExist)
            {
                return null;
            }

            string manifestName = Utility.GetPlatformName();
            // The manifest is cleared from all tables before LoadAssetBundle runs. Otherwise the
            // duplicate check or a stored error would make it return without loading anything.
            m_AssetBundleManifest = null;
            m_LoadedAssetBundles.Remove(manifestName);
            m_LoadingBundles.Remove(manifestName);
            ClearErrorsForBundle(manifestName);
            LoadAssetBundle(manifestName, 0);

            return new AssetBundleLoadManifestOperation(manifestName);
        }

        public static void ClearErrorsForBundle(string assetBundleName)
        {
            m_DownloadingErrors.Remove(assetBundleName);
        }

        /// <summary>
        /// This is the only entry that passes a CRC. The other entries pass 0, which means no
        /// check.
        /// </summary>
        public static BundleOnlyLoadOperation LoadAssetBundleWithoutLoadingAssets(string assetBundleName, uint crc)
        {
            LoadAssetBundle(assetBundleName, crc);
            return new BundleOnlyLoadOperation(assetBundleName);
        }

        /// <summary>
        /// An operation is returned even when the bundle is already loaded or in flight;
        /// LoadAssetBundle skips the duplicate.
        /// </summary>
        public static AssetBundleLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName, System.Type type)
        {
            LoadAssetBundle(assetBundleName, 0);
            return new AssetBundleLoadAssetOperation(assetBundleName, assetName, type);
        }

        public static AssetBundleLoadOperation LoadLevelAsync(string assetBundleName, string levelName, bool isAdditive)
        {
            LoadAssetBundle(assetBundleName, 0);
            return new AssetBundleLoadLevelOperation(assetBundleName, levelName, isAdditive);
        }

        /// <summary>
        /// Gives 1 once loaded, the fraction reported while in flight, and 0 otherwise, which
        /// includes a failed bundle and one never asked for.
        /// </summary>
        public static float GetOperationProgress(string assetBundleName)
        {
            LoadingBundle loading;

            if (m_LoadedAssetBundles.ContainsKey(assetBundleName))
            {
                return 1;
            }

            if (m_LoadingBundles.TryGetValue(assetBundleName, out loading))
            {
                // When download is null, request is the one that is set.
                return loading.download != null ? loading.download.progress : loading.request.progress;
            }

            return 0;
        }

        internal static AssetBundle GetLoadedAssetBundle(string assetBundleName)
        {
            AssetBundle bundle;
            m_LoadedAssetBundles.TryGetValue(assetBundleName, out bundle);
            return bundle;
        }

        internal static bool HasError(string assetBundleName)
        {
            return m_DownloadingErrors.ContainsKey(assetBundleName);
        }

        private static void LoadAssetBundle(string assetBundleName, uint crc)
        {
            // A bundle that is already loaded or in flight is never started twice.
            if (m_LoadedAssetBundles.ContainsKey(assetBundleName) || m_LoadingBundles.ContainsKey(assetBundleName))
            {
                return;
            }

            // A handler may clear the bundle's stored error, so the handlers are asked first.
            string baseURL = GetAssetBundleBaseDownloadingURL(assetBundleName);
            bool isManifest = assetBundleName == Utility.GetPlatformName();
            // A base URL under the StreamingAssets path is treated as shipped in the build. The
            // on-demand scheme is matched without regard to case.
            bool isInBuild = baseURL.StartsWith(Application.streamingAssetsPath);
            bool isOnDemand = baseURL.ToLower().StartsWith("odr://");

            // A stored error stops every further load attempt until ClearErrorsForBundle removes
            // it.
            if (m_DownloadingErrors.ContainsKey(assetBundleName))
            {
                return;
            }

            if (isInBuild && isManifest)
            {
                // The shipped manifest is read directly, so no bundle is stored for its name.
                m_AssetBundleManifest = DatabaseAssetBundle.LoadManifestInternal(assetBundleName);
                if (!ManifestExist)
                {
                    SetError(assetBundleName, "No manifest in StreamingAssets");
                }
            }
            else if (isInBuild)
            {
                SetLoaded(assetBundleName, DatabaseAssetBundle.LoadAssetBundleFromStreamingAssets(assetBundleName), baseURL);
            }
            else if (!isOnDemand && !isManifest && DatabaseAssetBundle.BundleExist(assetBundleName))
            {
                SetLoaded(assetBundleName, DatabaseAssetBundle.LoadAssetBundleFromFile(assetBundleName), Application.persistentDataPath);
            }
            else
            {
                LoadingBundle loading = new LoadingBundle();
                loading.url = baseURL + "/" + assetBundleName;
                loading.crc = crc;

                if (isOnDemand)
                {
                    loading.request = OnDemandResources.PreloadAsync(new string[] { assetBundleName });
                }
                else
                {
                    loading.download = new WWW(loading.url);
                }

                m_LoadingBundles.Add(assetBundleName, loading);
            }
        }

        internal static void UpdateLoading(string assetBundleName)
        {
            LoadingBundle loading;

            // Returns unless the bundle is in flight and whichever of its two handles is set
            // reports done.
            if (!m_LoadingBundles.TryGetValue(assetBundleName, out loading) || !(loading.download != null ? loading.download.isDone : loading.request.isDone))
            {
                return;
            }

            // The name is removed before the outcome is stored, so it ends up in exactly one of
            // the loaded and error tables.
            m_LoadingBundles.Remove(assetBundleName);

            if (loading.request != null && loading.request.error != null)
            {
                SetError(assetBundleName, loading.request.error);
            }
            else if (loading.request != null)
            {
                SetLoaded(assetBundleName, AssetBundle.LoadFromFile(loading.request.GetResourcePath(assetBundleName), loading.crc), loading.url);
            }
            else if (loading.download.error != null)
            {
                SetError(assetBundleName, string.Format("Failed downloading {0}: {1}", loading.url, loading.download.error));
            }
            else
            {
                // The download is saved only if it produced a bundle and is not the manifest.
                // Bytes that fail the CRC check or cannot be read are not kept.
                SetLoaded(assetBundleName, AssetBundle.LoadFromMemory(loading.download.bytes, loading.crc), loading.url);

                if (m_LoadedAssetBundles.ContainsKey(assetBundleName) && assetBundleName != Utility.GetPlatformName())
                {
                    DatabaseAssetBundle.SaveDownloadedAssetBundle(loading.download, assetBundleName);
                }
            }
        }

        private static string GetAssetBundleBaseDownloadingURL(string bundleName)
        {
            if (overrideBaseDownloadingURL != null)
            {
                // Handlers are asked in the order they were added. The first one that does not
                // return null wins, and the rest are not called.
                foreach (OverrideBaseDownloadingURLDelegate method in overrideBaseDownloadingURL.GetInvocationList())
                {
                    string result = method(bundleName);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }

            return m_BaseDownloadingURL;
        }

        private static void SetLoaded(string assetBundleName, AssetBundle bundle, string source)
        {
            // A null bundle, for example after a CRC mismatch, becomes a stored error that names
            // the source.
            if (bundle == null)
            {
                SetError(assetBundleName, string.Format("Failed to load {0} from {1}", assetBundleName, source));
                return;
            }

            m_LoadedAssetBundles[assetBundleName] = bundle;

            if (assetBundleName == Utility.GetPlatformName())
            {
                // If the manifest asset is missing, the bundle still counts as loaded, but
                // ManifestExist stays false.
                m_AssetBundleManifest = bundle.LoadAsset(assetBundleName, typeof(AssetBundleManifest)) as AssetBundleManifest;
            }
        }

        private static void SetError(string assetBundleName, string error)
        {
            // A later error for the same name replaces the earlier one.
            m_DownloadingErrors[assetBundleName] = error;
            Debug.LogError(error);
        }
    }
}
