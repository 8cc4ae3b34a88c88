/*
 * Drains a radial fill over the stage's pause time and then fades the icon out and destroys it.
 * Each frame it pauses or resumes that countdown to match the stage's pause flag.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class TimerIcon : MonoBehaviour
{
    public Image circle;
    public Image icon;
    private Tween tween;

    private void Start()
    {
        float time = SingletonMono<GameManager>.Instance.stageParameter.pauseTime;

        // The fill runs linearly from its current amount to 0 over pauseTime seconds.
        tween = DOTween.To(() => circle.fillAmount, n => circle.fillAmount = n, 0, time)
           .SetEase(Ease.Linear)
           .OnComplete(() =>
           {
               // Destruction waits for the circle's 0.5 s fade, and the icon fades in parallel.
               circle.DOFade(0, 0.5f)
                   .OnComplete(() => { Destroy(this.gameObject); });
               icon.DOFade(0, 0.5f);
           });
    }

    private void Update()
    {
        if (StageController.Instance.pause && tween.IsPlaying())
        {
            tween.Pause();
        }
        else if (!StageController.Instance.pause && !tween.IsPlaying())
        {
            tween.Play();
        }
    }
}
