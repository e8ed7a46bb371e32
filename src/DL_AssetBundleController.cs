using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The game's first scene holds it, and it starts the bundle manager.
/// </summary>
public class DL_AssetBundleController : MonoBehaviour
{
    // The bundles shipped in StreamingAssets.
    public List<AssetBundleName> levelsInBuild = new List<AssetBundleName>();
    public BundleStorage BundleStorage = new BundleStorage();
    public float FakeProgressTime = 5;

    static DL_AssetBundleController instance;
    public static DL_AssetBundleController Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<DL_AssetBundleController>();
            }
            return instance;
        }
    }

    void Awake()
    {
        instance = this;
        DL_AssetBundleManager.Initialize(this);
    }

    /// <summary>
    /// Downloads one after another the bundles not in the build. With showProgress the download
    /// button shows the progress and hides, or shows the button again once one fails.
    /// </summary>
    public static void DownloadODR(bool showProgress)
    {
        List<AssetBundleName> bundles = new List<AssetBundleName>();
        foreach (AssetBundleName bundle in Enum.GetValues(typeof(AssetBundleName)))
        {
            if (bundle != AssetBundleName.None && !Instance.levelsInBuild.Contains(bundle))
            {
                bundles.Add(bundle);
            }
        }

        if (showProgress)
        {
            DownloadButtonControeller.Instance.ShowProgress();
        }

        DownloadNext(bundles, 0, showProgress);
    }

    private static void DownloadNext(List<AssetBundleName> bundles, int done, bool showProgress)
    {
        if (done == bundles.Count)
        {
            if (showProgress)
            {
                DownloadButtonControeller.Instance.HideAll();
            }
            return;
        }

        DL_AssetBundleManager.DownloadAssetBundle(bundles[done], delegate (bool success, AssetBundleName bundleName)
        {
            if (success)
            {
                DownloadNext(bundles, done + 1, showProgress);
            }
            else if (showProgress)
            {
                DownloadButtonControeller.Instance.ShowButton();
            }
        }, delegate (float progress)
        {
            if (showProgress)
            {
                DownloadButtonControeller.Instance.SetProgress((done + progress) / bundles.Count);
            }
        });
    }
}
