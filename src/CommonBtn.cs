/*
 * Gives a Button press feedback: the press shrinks it to 0.9 and fades its image to 0.65 alpha
 * over 0.15s, pausing any looping pulse, while dragging off or clicking restores it and restarts
 * the pulse. Start finds the nearest CanvasGroup among the ancestors, and an uninteractable group
 * suppresses the press and drag feedback. PauseAnime needs PlayAnime to have run first.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;
using KoganeUnityLib;

public class CommonBtn : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler, IPointerUpHandler
{
    const float time = 0.15f;

    const float alpha = 0.65f;

    /// <summary>
    /// Set on pointer down and cleared on pointer up; enter and exit only animate while it is set.
    /// </summary>
    private bool down;

    // キャンバスグループ
    public CanvasGroup canvasGroup { get; private set; }

    public Tween loopTween { get; private set; }

    public Button button { get; private set; }

    void Awake()
    {
        button = GetComponent<Button>();
    }

    void Start()
    {
        // 親にCanvasGroupがあるか検出
        if (this.HasParent())
        {
            var parent = this.GetParent();

            // Climbs one ancestor per pass until a group is found or the root is reached, where
            // the break leaves canvasGroup null.
            while (canvasGroup == null)
            {
                if (!parent.HasComponent<CanvasGroup>())
                {
                    if (parent.HasParent())
                    {
                        parent = parent.GetParent();
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    canvasGroup = parent.GetComponent<CanvasGroup>();
                }
            }
        }
    }

    void Update()
    {

    }

    public void PlayAnime()
    {
        if (loopTween == null)
        {
            // Built once, it pulses to 1.1 and back every 0.5s forever; later calls only restart
            // it.
            loopTween = transform.DOScale(1.1f, 0.5f)
                .SetLoops(-1, LoopType.Yoyo);
        }
        else
        {
            if (!loopTween.IsPlaying())
            {
                loopTween.Restart();
            }
        }
    }

    public void PauseAnime()
    {
        loopTween.Pause();
    }

    // キャンバスグループ存在しcanvasGroup.interactable == falseだった場合
    private bool noInteractable
    {
        get
        {
            return canvasGroup != null && !canvasGroup.interactable;
        }
    }

    // ボタンが押されてるよ
    private void Down()
    {
        if (loopTween != null && loopTween.IsPlaying())
        {
            loopTween.Pause();
        }
        transform.DOScale(0.9f, time);
        button.image.DOFade(alpha, time);
    }

    private void Up()
    {
        // The pulse restarts only after the scale back to 1 finishes, so the two scale tweens
        // don't compete.
        transform.DOScale(1f, time).OnComplete(() =>
        {
            if (loopTween != null && !loopTween.IsPlaying())
            {
                loopTween.Restart();
            }
        });
        button.image.DOFade(1f, time);
    }

    // IPointerDownHandler
    public void OnPointerDown(PointerEventData data)
    {
        down = true;
        if (noInteractable) return;
        Down();
    }

    // IPointerEnterHandler
    public void OnPointerEnter(PointerEventData data)
    {
        if (!down || noInteractable) return;
        Down();
    }

    // IPointerExitHandler
    public void OnPointerExit(PointerEventData data)
    {
        if (!down || noInteractable) return;
        Up();
    }

    // IPointerUpHandler
    public void OnPointerUp(PointerEventData data)
    {
        // Only clears the flag; restoring is left to exit or click.
        down = false;
    }

    // IPointerClickHandler
    public void OnPointerClick(PointerEventData data)
    {
        // Full opacity returns when alpha is at or above the press level; a lower alpha is left as
        // is.
        if (button.image.color.a >= alpha)
        {
            button.image.DOFade(1f, time);
        }

        // The true flag counts only playing tweens, so a click during the shrink skips Up.
        bool dotween = DOTween.IsTweening(transform, true);

        if (!dotween)
        {
            Up();
        }
    }
}
