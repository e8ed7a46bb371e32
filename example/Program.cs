// Does the host's part with the engine stand-in: builds the game's first scene, runs its frames,
// and uses the bundle side once as a game script would.
using System;
using System.Collections.Generic;
using System.Threading;
using CoreUi;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

class Program
{
    static int Main(string[] args)
    {
        // Bundle names from the sixth argument on list the bundles shipped in StreamingAssets. The
        // loop runs no times when there are five or fewer arguments, so it is harmless that it
        // comes before the count check.
        List<AssetBundleName> inBuild = new List<AssetBundleName>();
        for (int i = 5; i < args.Length; i++)
        {
            inBuild.Add(DL_AssetBundleManager.GetBundleEnum(args[i]));
        }
        // Fewer than five arguments, or a bundle name that GetBundleEnum maps to None, prints the
        // usage line and exits with 1.
        if (args.Length < 5 || inBuild.Contains(AssetBundleName.None))
        {
            Console.WriteLine("Usage: dotnet run --project example -- SERVER_URL STREAMING_ASSETS_DIR PERSISTENT_DATA_DIR ASSET LEVEL [BUNDLE_IN_BUILD ...]");
            return 1;
        }

        // The paths are set before any component exists, so the bundle code sees them from its
        // first call.
        EngineHost.SetStreamingAssetsPath(args[1]);
        EngineHost.SetPersistentDataPath(args[2]);
        // ON_DEMAND_DIR chooses the on-demand folder; without it, a relative OnDemandResources
        // folder is used.
        EngineHost.SetOnDemandResourcesPath(Environment.GetEnvironmentVariable("ON_DEMAND_DIR") ?? "OnDemandResources");
        DL_AssetBundleManager.ServerLink = args[0];

        // This list decides which bundles DownloadODR skips. Every other bundle except None is
        // downloaded.
        new GameObject("AssetBundleController").AddComponent<DL_AssetBundleController>().levelsInBuild = inBuild;
        DownloadButtonControeller button = new GameObject("DownloadButton").AddComponent<DownloadButtonControeller>();
        button.contentAnim = new GameObject("Content").AddComponent<UiAnimation>();
        button.buttonContent = new GameObject("Button").AddComponent<UiAnimation>();
        button.progressContent = new GameObject("Progress").AddComponent<UiAnimation>();
        button.progressFill = new GameObject("Fill").AddComponent<Image>();
        button.progressText = new GameObject("Text").AddComponent<Text>();

        BezierPath path = new GameObject("Path").AddComponent<BezierPath>();
        // Four control points make a single cubic segment.
        path.points = new Vector3[] { new Vector3(0, 0, 0), new Vector3(1, 2, 0), new Vector3(3, 2, 0), new Vector3(4, 0, 0) };
        BezierController mover = new GameObject("Mover").AddComponent<BezierController>();
        mover.path = path;
        mover.speed = 0.2f;
        mover.playMode = true;
        Renderer water = new GameObject("Water").AddComponent<Renderer>();
        // The value starts at (0, 0, 0, 1), so the value printed at the end shows what the frames
        // changed.
        water.material.SetVector("_WaveAndDistance", new Vector4(0, 0, 0, 1));
        water.gameObject.AddComponent<EltaViaMobileDistortion>();

        DownloadButtonControeller.Instance.DownloadODR();
        string shown = null;
        // The progress text is printed only when it changes. The download counts as over once the
        // progress panel is inactive, which is the state a finished UiAnimation fade out leaves it
        // in.
        Run("The download", delegate
        {
            if (button.progressText.text != shown)
            {
                shown = button.progressText.text;
                Console.WriteLine("Progress bar: " + shown);
            }
            return !button.progressContent.gameObject.activeSelf;
        });
        Console.WriteLine("Shown: content {0}, button {1}, progress {2}", button.contentAnim.gameObject.activeSelf,
            button.buttonContent.gameObject.activeSelf, button.progressContent.gameObject.activeSelf);

        TextAsset asset = null;
        // The asset arrives through the callback. If it never arrives within Run's frames, asset
        // stays null and its text is not printed.
        DL_AssetBundleManager.GetAsset<TextAsset>(AssetBundleName.VillageHouse, args[3], delegate (TextAsset loaded) { asset = loaded; });
        if (Run("The asset", delegate { return asset != null; }))
        {
            Console.WriteLine("Asset {0}: {1}", args[3], asset.text);
        }

        DL_AsyncOperation level = DL_AssetBundleManager.LoadLevelAsync(AssetBundleName.VillageHouse, args[4]);
        Run("The level", delegate
        {
            Console.WriteLine("Level progress {0}, isDone {1}", level.progress, level.isDone);
            return level.isDone;
        });
        // isLoaded checks the list of loaded scenes, so a name that never loaded gives false.
        Console.WriteLine("Level {0} loaded: {1}", args[4], SceneManager.GetSceneByName(args[4]).isLoaded);

        Vector3 at = mover.transform.position;
        Vector4 wave = water.material.GetVector("_WaveAndDistance");
        Console.WriteLine("Bezier object at ({0}, {1}, {2}); _WaveAndDistance ({3}, {4}, {5}, {6})", at.x, at.y, at.z, wave.x, wave.y, wave.z, wave.w);
        return 0;
    }

    /// <summary>
    /// done is polled before each frame, so a condition already met returns true without running a
    /// frame. Otherwise Run gives up after 300 frames of 1/30 s, about 10 s of game time, and
    /// returns false.
    /// </summary>
    static bool Run(string what, Func<bool> done)
    {
        for (int frame = 0; frame < 300; frame++)
        {
            if (done())
            {
                return true;
            }
            // The 33 ms sleep gives thread-pool downloads real time to progress between frames.
            Thread.Sleep(33);
            EngineHost.RunFrame(1 / 30f);
        }
        Console.WriteLine(what + " did not finish");
        return false;
    }
}
