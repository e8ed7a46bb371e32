/*
 * Builds, once per test run, the folders, in-build bundles and scene objects that every test
 * shares, and offers helpers that write bundles and drive frames. The static constructor points
 * the engine's paths into a fresh temp folder, writes the manifest and the scene bundle, wires the
 * download button's parts and loads the VillageHouse level. Run, Download and Load each cap their
 * wait at 100 frames.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using AssetBundles;
using CoreUi;
using UnityEngine;
using UnityEngine.UI;
using Xunit.Abstractions;
using Xunit.Sdk;

// The engine's and the manager's state is static and lives for the whole run: one collection.
[assembly: Xunit.CollectionBehavior(Xunit.CollectionBehavior.CollectionPerAssembly)]

// The first scene, woken once for the run, and a server folder that has no manifest.
static class World
{
    /// <summary>
    /// A new GUID for each run keeps that run's files apart from earlier ones.
    /// </summary>
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "dl-tests-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Server is the Android folder under the folder that ServerLink names.
    /// </summary>
    public static readonly string Server = Path.Combine(Root, "server", "Android");
    public static readonly string Saved = Path.Combine(Root, "persistent", "assetBundles");
    public static readonly string OnDemand = Path.Combine(Root, "odr");
    public static readonly DL_AssetBundleController Controller;
    public static readonly DownloadButtonControeller Button;
    public static readonly DL_AsyncOperation Level;

    static World()
    {
        EngineHost.SetStreamingAssetsPath(Path.Combine(Root, "streaming"));
        EngineHost.SetPersistentDataPath(Path.Combine(Root, "persistent"));
        EngineHost.SetOnDemandResourcesPath(OnDemand);
        string inBuild = Path.Combine(Root, "streaming", "internalBundles", "Android");
        Bundle(inBuild, "Android", "Android");
        Bundle(inBuild, "villagehouse_scene", "Village.unity");
        DL_AssetBundleManager.ServerLink = "file://" + Path.Combine(Root, "server");

        Controller = new GameObject("Controller").AddComponent<DL_AssetBundleController>();
        Button = new GameObject("Button").AddComponent<DownloadButtonControeller>();
        Button.contentAnim = new GameObject("Content").AddComponent<UiAnimation>();
        Button.buttonContent = new GameObject("ButtonContent").AddComponent<UiAnimation>();
        Button.progressContent = new GameObject("ProgressContent").AddComponent<UiAnimation>();
        Button.progressFill = new GameObject("Fill").AddComponent<Image>();
        Button.progressText = new GameObject("Text").AddComponent<Text>();
        // Init stopped starts again, and a level in the build asked for before it ends waits.
        DL_AssetBundleManager.KillAllRequest();
        Controller.levelsInBuild.Add(AssetBundleName.VillageHouse);
        Level = DL_AssetBundleManager.LoadLevelAsync(AssetBundleName.VillageHouse, "Village", false);
        Run(delegate { return Level.isDone; });
        Controller.levelsInBuild.Clear();
    }

    // A zip whose entries hold their own names.
    public static void Bundle(string folder, string name, params string[] assets)
    {
        Directory.CreateDirectory(folder);
        // File.Create overwrites, so writing a bundle again replaces it.
        using (ZipArchive zip = new ZipArchive(File.Create(Path.Combine(folder, name)), ZipArchiveMode.Create))
        {
            foreach (string asset in assets)
            {
                using (StreamWriter writer = new StreamWriter(zip.CreateEntry(asset).Open()))
                {
                    writer.Write(asset);
                }
            }
        }
    }

    public static bool Run(Func<bool> done)
    {
        // At most 100 frames of 0.1 s, which is ten seconds of engine time. The result is the
        // condition's final value, so false means it never held.
        for (int frame = 0; frame < 100 && !done(); frame++)
        {
            EngineHost.RunFrame(0.1f);
        }
        return done();
    }

    public static bool Download(string bundle)
    {
        bool? found = null;
        DL_AssetBundleManager.DownloadAssetBundle(bundle, delegate (bool success) { found = success; });
        Run(delegate { return found.HasValue; });
        // If no callback came within Run's frames, found stays null and Value throws, which fails
        // the test.
        return found.Value;
    }

    public static bool Load(BundleOnlyLoadOperation operation)
    {
        // The operation is itself the coroutine's enumerator, stepped by the frame loop on the
        // shared controller.
        Controller.StartCoroutine(operation);
        Run(operation.IsDone);
        return operation.bundleFound;
    }
}

public class ByName : ITestCaseOrderer
{
    public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : ITestCase
    {
        List<T> ordered = new List<T>(testCases);
        // The comparison is ordinal, so capital letters sort before lowercase ones.
        ordered.Sort(delegate (T a, T b) { return string.CompareOrdinal(a.TestMethod.Method.Name, b.TestMethod.Method.Name); });
        return ordered;
    }
}
