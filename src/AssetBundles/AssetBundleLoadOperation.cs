/*
 * Bundle loads are driven by polling enumerators that StartCoroutine runs one step at a time. Each
 * step calls Update, and the base Update has the manager finish the bundle's download if it is
 * ready. The enumerator ends once IsDone is true. Subclasses wait until the bundle is either
 * loaded or has an error, and then act once: one loads the named asset, another starts the scene
 * load. All state about bundles lives in AssetBundleManager's static tables, keyed by bundle name,
 * so several operations on one bundle see the same result.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

namespace AssetBundles
{
    // Run with StartCoroutine: each step moves the operation on, and it ends once it is done.
    public class AssetBundleLoadOperation : IEnumerator
    {
        /// <summary>
        /// The key into the manager's loaded, loading and error tables.
        /// </summary>
        protected string m_AssetBundleName;

        public AssetBundleLoadOperation(string assetBundleName)
        {
            m_AssetBundleName = assetBundleName;
        }

        public object Current
        {
            // Each step yields null, so the coroutine resumes on a later frame.
            get { return null; }
        }

        public bool MoveNext()
        {
            // Update runs before the check, so a bundle that finishes during this step ends the
            // enumerator in the same step.
            Update();
            return !IsDone();
        }

        public void Reset()
        {
        }

        /// <summary>
        /// The base gives 0 at all times; only the level operation overrides it.
        /// </summary>
        public virtual float progres
        {
            get { return 0; }
        }

        public bool bundleFound
        {
            get { return AssetBundleManager.GetLoadedAssetBundle(m_AssetBundleName) != null; }
        }

        public virtual void Update()
        {
            AssetBundleManager.UpdateLoading(m_AssetBundleName);
        }

        /// <summary>
        /// An error also counts as done, so a failed bundle ends the wait; callers tell the two
        /// apart by bundleFound.
        /// </summary>
        public virtual bool IsDone()
        {
            return bundleFound || AssetBundleManager.HasError(m_AssetBundleName);
        }
    }

    public class BundleOnlyLoadOperation : AssetBundleLoadOperation
    {
        public BundleOnlyLoadOperation(string assetBundleName) : base(assetBundleName)
        {
        }
    }

    // The manifest from StreamingAssets comes without its bundle.
    public class AssetBundleLoadManifestOperation : AssetBundleLoadOperation
    {
        public AssetBundleLoadManifestOperation(string assetBundleName) : base(assetBundleName)
        {
        }

        /// <summary>
        /// The StreamingAssets manifest is never stored as a loaded bundle and sets no error, so
        /// without the ManifestExist test this operation would never end on that path.
        /// </summary>
        public override bool IsDone()
        {
            return AssetBundleManager.ManifestExist || base.IsDone();
        }
    }

    public class AssetBundleLoadAssetOperation : AssetBundleLoadOperation
    {
        protected string m_AssetName;
        protected System.Type m_Type;
        protected Object m_Asset;
        protected bool m_IsDone;

        public AssetBundleLoadAssetOperation(string assetBundleName, string assetName, System.Type type) : base(assetBundleName)
        {
            m_AssetName = assetName;
            m_Type = type;
        }

        public T GetAsset<T>() where T : Object
        {
            // A stored asset that is not a T also gives null.
            return m_Asset as T;
        }

        public override void Update()
        {
            base.Update();

            // m_IsDone latches, so the asset is loaded at most once. After a bundle error, or a
            // LoadAsset that finds no such name, the operation still ends, and GetAsset gives
            // null.
            if (!m_IsDone && base.IsDone())
            {
                if (bundleFound)
                {
                    m_Asset = AssetBundleManager.GetLoadedAssetBundle(m_AssetBundleName).LoadAsset(m_AssetName, m_Type);
                }

                m_IsDone = true;
            }
        }

        public override bool IsDone()
        {
            return m_IsDone;
        }
    }

    public class AssetBundleLoadLevelOperation : AssetBundleLoadOperation
    {
        protected string m_LevelName;
        protected bool m_IsAdditive;
        protected AsyncOperation m_Request;
        protected bool m_Failed;

        public AssetBundleLoadLevelOperation(string assetBundleName, string levelName, bool isAdditive) : base(assetBundleName)
        {
            m_LevelName = levelName;
            m_IsAdditive = isAdditive;
        }

        public override float progres
        {
            // This stays 0 while the bundle is still loading; only the scene load itself is
            // reported.
            get { return m_Request != null ? m_Request.progress : 0; }
        }

        public override void Update()
        {
            base.Update();

            // The scene load starts only once. m_Failed records a bundle error, or a
            // LoadSceneAsync that returned null, so the operation can end without a request.
            if (m_Request == null && !m_Failed && base.IsDone())
            {
                if (bundleFound)
                {
                    m_Request = SceneManager.LoadSceneAsync(m_LevelName, m_IsAdditive ? LoadSceneMode.Additive : LoadSceneMode.Single);
                }

                m_Failed = m_Request == null;
            }
        }

        public override bool IsDone()
        {
            // This deliberately ignores base.IsDone, because a loaded bundle only means the scene
            // load can begin.
            return m_Failed || (m_Request != null && m_Request.isDone);
        }
    }
}
