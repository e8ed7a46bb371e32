/*
 * Checks the bundle manager's rules one case at a time against the folders World sets up: where
 * the manifest and bundles are looked up, how stored errors, checksums and deletion behave, how
 * names map to the enum, and that KillAllRequest silences callbacks.
 */
using System.IO;
using AssetBundles;
using Xunit;

public class AssetBundleManagerRuleTests
{
    [Fact]
    public void ManifestFallsBackToStreamingAssetsWhenTheServerHasNone()
    {
        // The manifest bundle exists only in the streaming in-build folder World wrote, so it must
        // have come from there.
        Assert.False(File.Exists(Path.Combine(World.Server, "Android")));
        Assert.True(AssetBundleManager.ManifestExist);
    }

    [Fact]
    public void StoredErrorEndsARequestAtOnceUntilCleared()
    {
        Assert.False(World.Load(AssetBundleManager.LoadAssetBundleWithoutLoadingAssets("late", 0)));
        World.Bundle(World.Server, "late", "a");
        // Although the bundle is now on the server, the new request is done before any frame runs.
        Assert.True(AssetBundleManager.LoadAssetBundleWithoutLoadingAssets("late", 0).IsDone());

        AssetBundleManager.ClearErrorsForBundle("late");
        Assert.True(World.Load(AssetBundleManager.LoadAssetBundleWithoutLoadingAssets("late", 0)));
    }

    [Fact]
    public void CrcThatDoesNotMatchFailsAndSavesNothing()
    {
        World.Bundle(World.Server, "checked", "a");
        World.Controller.BundleStorage.bundles.Add(new BundleCRC { name = "checked", crc = 1 });
        Assert.False(World.Download("checked"));
        Assert.False(DatabaseAssetBundle.BundleExist("checked"));
        // The controller lives for the whole run, so the added checksum entry is removed for later
        // tests.
        World.Controller.BundleStorage.bundles.Clear();
    }

    [Fact]
    public void CopyUnderPersistentDataIsLoadedWithoutTheServer()
    {
        // Nothing named cached is on the server, so success means the persistent copy was read.
        World.Bundle(World.Saved, "cached", "a");
        Assert.True(World.Download("cached"));
    }

    [Fact]
    public void OdrBasePreloadsTheBundleFromTheOnDemandFolder()
    {
        World.Bundle(World.OnDemand, "ondemand", "a");
        AssetBundleManager.SetSourceAssetBundleURL("odr://");
        BundleOnlyLoadOperation operation = AssetBundleManager.LoadAssetBundleWithoutLoadingAssets("ondemand", 0);
        // The base is switched back before the operation runs, so the odr choice must already be
        // fixed when the operation is created.
        AssetBundleManager.SetSourceAssetBundleURL(DL_AssetBundleManager.ServerLink);

        Assert.True(World.Load(operation));
    }

    [Fact]
    public void DeleteBundleIsTrueThenFalseOnceGone()
    {
        World.Bundle(World.Saved, "old.unity3d", "a");
        Assert.True(DatabaseAssetBundle.DeleteBundle("old.unity3d"));
        Assert.False(DatabaseAssetBundle.DeleteBundle("old.unity3d"));
    }
}

public class DL_AssetBundleManagerRuleTests
{
    [Fact]
    public void GetBundleEnumTakesTheExactNameElseNoneAndEpsilonKeepsItsStepForZeroOrOne()
    {
        Assert.Equal(AssetBundleName.VillageHouse, DL_AssetBundleManager.GetBundleEnum("VillageHouse"));
        Assert.Equal(AssetBundleName.None, DL_AssetBundleManager.GetBundleEnum("villagehouse"));
        Assert.Equal(AssetBundleName.None, DL_AssetBundleManager.GetBundleEnum("Castle"));
        Assert.Equal(AssetBundleName.None, DL_AssetBundleManager.GetBundleEnum(""));

        // Zero and one are refused, so after these three assignments epsilon still holds the first
        // value; 0.01 is set last for later tests.
        DL_AssetBundleManager.epsilon = 0.05f;
        DL_AssetBundleManager.epsilon = 0;
        DL_AssetBundleManager.epsilon = 1;
        Assert.Equal(0.05f, DL_AssetBundleManager.epsilon);
        DL_AssetBundleManager.epsilon = 0.01f;
    }

    [Fact]
    public void CheckBundleNameMatchesTheLowercaseNameAndItsSceneTwin()
    {
        // The VillageHouse entry stays only for this test, since the controller is shared.
        World.Controller.levelsInBuild.Add(AssetBundleName.VillageHouse);
        Assert.True(DL_AssetBundleManager.CheckBundleName("villagehouse"));
        Assert.True(DL_AssetBundleManager.CheckBundleName("villagehouse_scene"));
        Assert.False(DL_AssetBundleManager.CheckBundleName("VillageHouse"));
        World.Controller.levelsInBuild.Clear();
    }

    [Fact]
    public void KillAllRequestStopsADownloadBeforeItsCallbacks()
    {
        bool called = false;
        World.Bundle(World.Server, "stopped", "a");
        DL_AssetBundleManager.DownloadAssetBundle("stopped", delegate (bool success) { called = true; }, delegate (float progress) { called = true; });
        DL_AssetBundleManager.KillAllRequest();
        // Run gives up after 100 frames, so false means that neither callback came in that time.
        Assert.False(World.Run(delegate { return called; }));
    }
}
