/*
 * Shows and hides a UI element by moving its CanvasGroup alpha toward 0 or 1 in a coroutine. Show
 * activates the object before fading in, and a fade out deactivates it at the end. The immediate
 * variants stop any running fade first, so a pending fade out cannot hide the element afterwards.
 */
using UnityEngine;
using System.Collections;

namespace CoreUi
{
    /// <summary>
    /// Shows and hides its GameObject by fading its CanvasGroup.
    /// </summary>
    public class UiAnimation : MonoBehaviour
    {
        public float duration = 0.3f;

        CanvasGroup canvasGroup;

        void Awake()
        {
            canvasGroup = GetComponent<CanvasGroup>();
            // A CanvasGroup is added when none is present, so the fades always have one to drive.
            if (canvasGroup == null)
            {
                canvasGroup = gameObject.AddComponent<CanvasGroup>();
            }
        }

        public void Show()
        {
            gameObject.SetActive(true);
            Fade(1);
        }

        // An inactive GameObject is hidden already; a fade out leaves it inactive.
        public void Hide()
        {
            if (gameObject.activeSelf)
            {
                Fade(0);
            }
        }

        public void ShowNow()
        {
            StopAllCoroutines();
            gameObject.SetActive(true);
            canvasGroup.alpha = 1;
        }

        public void HideNow()
        {
            StopAllCoroutines();
            canvasGroup.alpha = 0;
            gameObject.SetActive(false);
        }

        void Fade(float target)
        {
            StopAllCoroutines();
            StartCoroutine(FadeTo(target));
        }

        IEnumerator FadeTo(float target)
        {
            while (canvasGroup.alpha != target)
            {
                yield return null;
                // The step is deltaTime / duration. With 0.3 s and 1/30 s frames, that is about
                // 0.111 per frame, so 0 to 1 takes 9 frames. MoveTowards lands exactly on the
                // target, which ends the loop.
                canvasGroup.alpha = Mathf.MoveTowards(canvasGroup.alpha, target, Time.deltaTime / duration);
            }

            if (target == 0)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
