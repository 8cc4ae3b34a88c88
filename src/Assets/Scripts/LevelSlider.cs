/*
 * Shows score progress on a UI slider: AddScore maps a score between the stage controller's
 * minimum and maximum score onto the slider's 0–1 range and animates the slider toward that value
 * with DOTween.
 */
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;
using DG.Tweening.Core;

public class LevelSlider : MonoBehaviour
{
    public Slider slider;

    private Tween tween;

    int minScore
    {
        get => StageController.Instance.minScore;
    }

    int maxScore
    {
        get => StageController.Instance.maxScore;
    }

    void Awake()
    {
        slider.value = 0f;
    }

    void Start()
    {

    }

    void Update()
    {

    }

    public void AddScore(int score)
    {
        // Stops an unfinished animation so that two tweens don't write to the slider at the same
        // time.
        if (tween != null && tween.IsPlaying())
        {
            tween.Kill();
        }

        float value = Mathf.InverseLerp(minScore, maxScore, score);

        if (value <= 0f)
        {
            slider.value = 0f;
        }
        else
        {
            tween = DOTween.To(() => slider.value, (float n) => slider.value = n, value, 0.2f);
        }
    }
}
