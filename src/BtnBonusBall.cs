/*
 * Slides a bonus-ball button into view, pulses it in a loop, and slides it back out. Start records
 * the resting position and the button width, hides the image and shows the stage's maximum
 * bonus-ball count. Show slides the button right by one width, then starts a looping tween that
 * punch-scales it every 1.5 seconds and, each frame, enables it only when an ad video is loaded
 * and bonusActivatedIn is false. Hide kills that loop and slides back. Pause and Resume, also
 * driven by application pause, hold and restart the loop while it is shown.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using KoganeUnityLib;

public class BtnBonusBall : MonoBehaviour
{
    private float width;
    public Text textCount;
    private Vector2 initPos;
    private bool show;
    public bool bonusActivatedIn;

    public Button button { get; private set; }
    private Tween loopTween { get; set; }

    private void SetAlpha(Image image, float a)
    {
        Color color = image.color;
        color.a = a;
        image.color = color;
    }

    private void Awake()
    {
        button = GetComponent<Button>();
    }

    private void Start()
    {
        // 初期位置
        initPos = button.image.rectTransform.anchoredPosition;

        // 移動する幅
        width = button.image.rectTransform.sizeDelta.x;

        // BonusBallの最大発射数を表示
        button.interactable = false;

        // The count is the stage's MaxBonusBall read once at start; the button stays disabled
        // until the looping tween's OnUpdate turns it on.
        textCount.text = SingletonMono<GameManager>.Instance.stageParameter.MaxBonusBall.ToString();

        // プレイ開始時は非表示
        SetAlpha(button.image, 0f);
    }

    private void Update()
    {
    }

    public void Show()
    {
        // 表示状態の場合は無視
        if (show) return;

        show = true;
        bonusActivatedIn = false;
        button.interactable = false;

        // 表示
        SetAlpha(button.image, 1f);

        // The move is relative, so the button travels one width from wherever it sits now. Hide
        // returns to the absolute initPos.x, so an interrupted slide still ends at rest.
        button.image.rectTransform.DOAnchorPosX(width, 0.5f)
            .SetRelative()
            .SetEase(Ease.OutCubic)
            .OnComplete(() =>
            {
                var scale = new Vector2(0.15f, 0.15f);

                // The true argument makes the delay ignore Time.timeScale. With infinite loops
                // this tween runs until Hide kills it, and its OnKill resets the scale and
                // disables the button.
                loopTween = DOVirtual.DelayedCall(1.5f, () =>
                    {
                        // もったいないサイン
                        transform.DOPunchScale(scale, 0.25f, 1);
                    },true)
                    .SetLoops(-1)
                    .OnUpdate(() =>
                    {
                        var color = button.image.color;

                        if (!bonusActivatedIn)
                        {
                            color.a = !AdVideo.isLoaded ? 0.65f : 1f;
                        }
                        else
                        {
                            color.a = 0.65f;
                        }

                        button.image.color = color;

                        // Example: with an ad loaded and bonusActivatedIn false, alpha is 1 and
                        // the button is clickable. In any other case alpha is 0.65 and it is not.
                        button.interactable = !bonusActivatedIn && AdVideo.isLoaded;
                    })
                    .OnKill(() =>
                    {
                        transform.DOKill();
                        button.interactable = false;
                        transform.SetLocalScale(1f, 1f);
                    });
            });
    }

    public void Hide()
    {
        show = false;

        if (loopTween != null)
        {
            loopTween.Kill();
        }

        // スライドインの途中なら止める
        button.image.rectTransform.DOKill();
        button.image.rectTransform.DOAnchorPosX(initPos.x, 0.5f)
            .SetEase(Ease.InCubic)
            .OnComplete(() =>
            {
                SetAlpha(button.image, 0f);
            });
    }

    public void Pause()
    {
        if (!show) return;
        if (loopTween != null && loopTween.IsPlaying())
        {
            loopTween.Pause();
        }
    }

    public void Resume()
    {
        if (!show) return;
        if (loopTween != null && !loopTween.IsPlaying())
        {
            loopTween.Play();
        }
    }

    // 中断・復帰
    private void OnApplicationPause(bool pauseStatus)
    {
        // Pause and resume are forwarded only while StageController reports gameOver; otherwise
        // the loop is left as it is.
        if (!StageController.Instance.gameOver) return;
        if (pauseStatus)
        {
            Pause();
        }
        else
        {
            Resume();
        }
    }
}
