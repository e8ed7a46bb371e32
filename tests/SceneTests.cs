/*
 * Checks the scene scripts by driving frames by hand: the button's progress display, UiAnimation
 * fading, BezierController moving along a path, and the water distortion's material vector.
 */
using CoreUi;
using UnityEngine;
using Xunit;

public class SceneTests
{
    [Fact]
    public void SetProgressFillsTheBarAndShowsTheRoundedPercent()
    {
        World.Button.SetProgress(0.456f);

        Assert.Equal(0.456f, World.Button.progressFill.fillAmount);
        // 0.456 is 45.6 percent, which rounds to 46.
        Assert.Equal("46%", World.Button.progressText.text);
    }

    [Fact]
    public void UiAnimationShowFadesInOverItsDurationAndHideNowHidesAtOnce()
    {
        UiAnimation part = new GameObject("Part").AddComponent<UiAnimation>();
        CanvasGroup group = part.GetComponent<CanvasGroup>();
        part.duration = 1;

        part.HideNow();
        Assert.False(part.gameObject.activeSelf);
        Assert.Equal(0, group.alpha);

        part.Show();
        // With a duration of 1, half a second is half the fade, so alpha is 0.5.
        EngineHost.RunFrame(0.5f);
        Assert.True(part.gameObject.activeSelf);
        Assert.Equal(0.5f, group.alpha, 4);
        EngineHost.RunFrame(0.5f);
        Assert.Equal(1, group.alpha);
    }

    [Fact]
    public void BezierControllerMovesItsObjectAlongTheChainByTAndByDistance()
    {
        BezierPath path = new GameObject("Path").AddComponent<BezierPath>();
        // Seven points on the x axis, at 0 to 6, so a position along the chain can be read from x
        // alone.
        path.points = new Vector3[7];
        for (int i = 0; i < path.points.Length; i++)
        {
            path.points[i] = new Vector3(i, 0, 0);
        }
        BezierController byT = Mover(path, false);
        BezierController byDistance = Mover(path, true);

        // After 0.5 s the t mover is at x 3, the chain's middle, while the distance mover has gone
        // 0.5 units; ten more seconds leave both at the last point.
        EngineHost.RunFrame(0.5f);
        Assert.Equal(3, byT.transform.position.x, 4);
        Assert.Equal(0.5f, byDistance.transform.position.x, 4);

        EngineHost.RunFrame(10);
        Assert.Equal(6, byT.transform.position.x, 4);
        Assert.Equal(6, byDistance.transform.position.x, 4);
    }

    static BezierController Mover(BezierPath path, bool byDist)
    {
        BezierController mover = new GameObject("Mover").AddComponent<BezierController>();
        mover.path = path;
        mover.byDist = byDist;
        mover.playMode = true;
        return mover;
    }

    [Fact]
    public void EltaViaMobileDistortionRaisesXAndLowersYByTheSameStep()
    {
        Renderer water = new GameObject("Water").AddComponent<Renderer>();
        water.material.SetVector("_WaveAndDistance", new Vector4(1, 2, 3, 4));
        water.gameObject.AddComponent<EltaViaMobileDistortion>();

        EngineHost.RunFrame(1);
        Vector4 wave = water.material.GetVector("_WaveAndDistance");
        Assert.True(wave.x >= 1);
        // Whatever step was taken, x gained it and y lost it, while z and w stay as set.
        Assert.Equal(wave.x - 1, 2 - wave.y, 4);
        Assert.Equal(3, wave.z);
        Assert.Equal(4, wave.w);
    }
}
