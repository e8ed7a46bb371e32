// Stand-in for the Unity engine's bundles, downloads, scenes and iOS on-demand resources. A bundle
// file here is a zip archive: each entry is an asset, and an entry ending in .unity is a scene.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.IO.Hashing;
using System.Net.Http;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        internal static readonly List<AssetBundle> loaded = new List<AssetBundle>();
        private ZipArchive m_Archive;

        public static AssetBundle LoadFromFile(string path)
        {
            return LoadFromFile(path, 0);
        }

        public static AssetBundle LoadFromFile(string path, uint crc)
        {
            if (!File.Exists(path))
            {
                Debug.LogError(string.Format("Unable to open archive file: {0}", path));
                return null;
            }
            return LoadFromMemory(File.ReadAllBytes(path), crc);
        }

        public static AssetBundle LoadFromMemory(byte[] binary, uint crc)
        {
            if (crc != 0 && Crc32.HashToUInt32(binary) != crc)
            {
                Debug.LogError(string.Format("CRC Mismatch. Provided {0}, calculated {1}", crc, Crc32.HashToUInt32(binary)));
                return null;
            }
            AssetBundle bundle = new AssetBundle();
            try
            {
                bundle.m_Archive = new ZipArchive(new MemoryStream(binary));
            }
            catch (InvalidDataException e)
            {
                Debug.LogError("Failed to read data for the AssetBundle: " + e.Message);
                return null;
            }
            loaded.Add(bundle);
            return bundle;
        }

        public Object LoadAsset(string name, Type type)
        {
            ZipArchiveEntry entry = Find(name, "");
            if (entry == null)
            {
                return null;
            }
            // In this stub, asking for a manifest gives a new empty AssetBundleManifest whenever a
            // matching entry exists; Unity returns the manifest object stored in the bundle.
            if (type == typeof(AssetBundleManifest))
            {
                return new AssetBundleManifest();
            }
            MemoryStream data = new MemoryStream();
            using (Stream stream = entry.Open())
            {
                stream.CopyTo(data);
            }
            // In this stub, any other requested type gives a TextAsset of the entry's bytes; Unity
            // returns null when the asset is not of the requested type.
            return new TextAsset(data.ToArray());
        }

        internal bool HasScene(string sceneName)
        {
            return Find(sceneName, ".unity") != null;
        }

        private ZipArchiveEntry Find(string name, string extension)
        {
            name = name.ToLower();
            foreach (ZipArchiveEntry entry in m_Archive.Entries)
            {
                string path = entry.FullName.ToLower();
                if ((path == name || Path.GetFileNameWithoutExtension(path) == name) && path.EndsWith(extension))
                {
                    return entry;
                }
            }
            return null;
        }
    }

    public class AssetBundleManifest : Object
    {
    }

    public class TextAsset : Object
    {
        private readonly byte[] m_Bytes;

        internal TextAsset(byte[] bytes)
        {
            m_Bytes = bytes;
        }

        public byte[] bytes { get { return m_Bytes; } }
        public string text { get { return Encoding.UTF8.GetString(m_Bytes); } }
    }

    // Reads a file at the next frame, as Unity hands over a result no sooner.
    public class WWW
    {
        private static readonly HttpClient client = new HttpClient();
        private volatile bool m_IsDone;
        private volatile float m_Progress;
        private byte[] m_Bytes = new byte[0];
        private string m_Error;

        public WWW(string url)
        {
            if (url.StartsWith("http://") || url.StartsWith("https://"))
            {
                ThreadPool.QueueUserWorkItem(delegate { Load(url, true); });
            }
            else
            {
                EngineHost.nextFrame.Add(delegate { Load(url, false); });
            }
        }

        public bool isDone { get { return m_IsDone; } }
        public float progress { get { return m_Progress; } }
        public string error { get { return m_Error; } }
        public byte[] bytes { get { return m_Bytes; } }

        private void Load(string url, bool remote)
        {
            try
            {
                m_Bytes = remote ? Download(url) : File.ReadAllBytes(url.StartsWith("file://") ? new Uri(url).LocalPath : url);
                m_Progress = 1;
            }
            catch (Exception e)
            {
                m_Error = e.Message;
            }
            m_IsDone = true;
        }

        private byte[] Download(string url)
        {
            using (HttpResponseMessage response = client.Send(new HttpRequestMessage(HttpMethod.Get, url), HttpCompletionOption.ResponseHeadersRead))
            {
                response.EnsureSuccessStatusCode();
                long length = response.Content.Headers.ContentLength.GetValueOrDefault();
                MemoryStream data = new MemoryStream();
                byte[] buffer = new byte[16384];
                Stream stream = response.Content.ReadAsStream();
                for (int read = stream.Read(buffer, 0, buffer.Length); read > 0; read = stream.Read(buffer, 0, buffer.Length))
                {
                    data.Write(buffer, 0, read);
                    m_Progress = length > 0 ? (float)data.Length / length : 0;
                }
                return data.ToArray();
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        internal string m_Name;

        public bool isLoaded { get { return SceneManager.loaded.Contains(m_Name); } }
    }

    public static class SceneManager
    {
        internal static readonly List<string> loaded = new List<string>();

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            foreach (AssetBundle bundle in AssetBundle.loaded)
            {
                if (bundle.HasScene(sceneName))
                {
                    AsyncOperation operation = new AsyncOperation();
                    EngineHost.nextFrame.Add(delegate
                    {
                        if (mode == LoadSceneMode.Single)
                        {
                            loaded.Clear();
                        }
                        loaded.Add(sceneName);
                        operation.m_Progress = 1;
                        operation.m_IsDone = true;
                    });
                    return operation;
                }
            }
            Debug.LogError(string.Format("Scene '{0}' couldn't be loaded: no loaded AssetBundle holds it", sceneName));
            return null;
        }

        public static Scene GetSceneByName(string name)
        {
            Scene scene = new Scene();
            scene.m_Name = name;
            return scene;
        }
    }
}

namespace UnityEngine.iOS
{
    public sealed class OnDemandResourcesRequest : AsyncOperation
    {
        internal string m_Error;

        public string error { get { return m_Error; } }

        public string GetResourcePath(string resourceName)
        {
            return Path.Combine(EngineHost.onDemandResourcesPath, resourceName);
        }
    }

    // The on-demand folder holds a file for each tag.
    public static class OnDemandResources
    {
        public static OnDemandResourcesRequest PreloadAsync(string[] tags)
        {
            OnDemandResourcesRequest request = new OnDemandResourcesRequest();
            EngineHost.nextFrame.Add(delegate
            {
                foreach (string tag in tags)
                {
                    if (!File.Exists(request.GetResourcePath(tag)))
                    {
                        request.m_Error = string.Format("On-demand resource tag {0} not found", tag);
                    }
                }
                request.m_Progress = 1;
                request.m_IsDone = true;
            });
            return request;
        }
    }
}
