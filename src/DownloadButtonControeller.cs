/*
 * Switches a download panel between a button view and a progress view. ShowButton swaps to the
 * button at once, ShowProgress resets progress to 0 and animates to the progress view, and HideAll
 * animates everything out. Instance returns the object that last ran Awake, or finds one in the
 * scene when none has.
 */
using UnityEngine;
using UnityEngine.UI;

using CoreUi;

public class DownloadButtonControeller : MonoBehaviour
{
    public UiAnimation contentAnim;

    public UiAnimation buttonContent;
    public UiAnimation progressContent;

    public Image progressFill;
    public Text progressText;

    static DownloadButtonControeller instance;
    public static DownloadButtonControeller Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<DownloadButtonControeller>();
            }
            return instance;
        }
    }

    void Awake()
    {
        instance = this;
    }

    public void SetProgress( float progress )
    {
        progress = Mathf.Clamp01( progress );

        progressFill.fillAmount = progress;
        // A progress of 0.456 gives a fill of 0.456 and the text "46%", because F0 rounds 45.6.
        progressText.text = string.Format("{0}{1}", (progress * 100).ToString("F0"), "%");
    }

    public void HideAll() {
        contentAnim.Hide();
        buttonContent.Hide();
        progressContent.Hide();
    }

    public void ShowButton() {
        buttonContent.ShowNow();
        progressContent.HideNow();

            contentAnim.Show();
    }

    public void ShowProgress() {
        contentAnim.Show();

        SetProgress(0);
        buttonContent.Hide();
        progressContent.Show();
    }


    public void DownloadODR()
    {
        DL_AssetBundleController.DownloadODR(true);
    }
}
