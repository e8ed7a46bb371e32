/*
 * Runs the download button, GetAsset and the level load through the frame loop against the local
 * server folder. The first test leaves villagehouse on the server, and the second writes it again.
 */
using AssetBundles;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// In the order of their names: the button must meet VillageHouse not loaded yet.
[TestCaseOrderer("ByName", "Tests")]
public class BundleJobTests
{
    [Fact]
    public void DownloadButtonShowsItselfAgainWhenTheServerLacksTheBundleThenDownloadsSavesAndHides()
    {
        DownloadButtonControeller button = World.Button;

        DownloadButtonControeller.Instance.DownloadODR();
        Assert.True(World.Run(delegate { return !button.progressContent.gameObject.activeSelf; }));
        Assert.True(button.buttonContent.gameObject.activeSelf);
        Assert.True(button.contentAnim.gameObject.activeSelf);

        // From here the same call finds the bundle, so the progress panel shows at once, before
        // any frame runs.
        World.Bundle(World.Server, "villagehouse", "Greeting.txt");
        DownloadButtonControeller.Instance.DownloadODR();
        Assert.True(button.progressContent.gameObject.activeSelf);
        Assert.True(World.Run(delegate
        {
            return !button.contentAnim.gameObject.activeSelf && !button.buttonContent.gameObject.activeSelf && !button.progressContent.gameObject.activeSelf;
        }));
        Assert.True(DatabaseAssetBundle.BundleExist("villagehouse"));
    }

    [Fact]
    public void GetAssetGivesTheAssetFromItsBundle()
    {
        TextAsset asset = null;
        World.Bundle(World.Server, "villagehouse", "Greeting.txt");

        DL_AssetBundleManager.GetAsset<TextAsset>(AssetBundleName.VillageHouse, "Greeting", delegate (TextAsset loaded) { asset = loaded; });
        Assert.True(World.Run(delegate { return asset != null; }));
        // The asset is asked for as Greeting, and its text is its zip entry's name, which
        // World.Bundle writes as the entry's content.
        Assert.Equal("Greeting.txt", asset.text);
    }

    [Fact]
    public void LoadLevelAsyncLoadsTheSceneFromItsBundle()
    {
        // The level was loaded in World's static constructor; this only checks what that left
        // behind.
        Assert.True(World.Level.isDone);
        Assert.True(SceneManager.GetSceneByName("Village").isLoaded);
    }
}
