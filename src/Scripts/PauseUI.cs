/*
 * A pause overlay that animates itself in and out with DOTween and sends each button choice to the
 * stage or to a scene load. Reset sets every animated value to zero, so Show can grow and fade
 * things in from that state. The animated Hide shrinks the background panel and runs its callback
 * only when that shrink finishes. Each button handler uses that callback to resume the stage or
 * load a scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening;
using KoganeUnityLib;
using UiEffect;

public class PauseUI : BaseUI
{
    public static PauseUI Instance;
    public Image ui;
    public Image bg;
    public Text textWord;
    public Button btnResume;
    public Button btnRetry;
    public Button btnHome;
    public GradientAlpha gradientAlpha;
    private void Awake()
    {
        // Uses the inherited Hide, not the animated overload below, so the panel starts hidden
        // with no tween; Instance is set here so other scripts can reach the overlay once it has
        // woken.
        base.Hide();
        Instance = this;
    }

    void Start()
    {
        Reset();
    }

    void Update()
    {

    }

    public void OnClickResume()
    {
        SoundManager.PlaySe(SoundManager.Se.BUTTON);
        ui.DOFade(0, 0.5f);
        Hide(() => {
            base.Hide();
            // Reset runs after hiding so the next Show starts again from zero scale and zero
            // alpha.
            Reset();
            StageController.Instance.Resume();
        });
    }

    public void OnClickRetry()
    {
        SoundManager.PlaySe(SoundManager.Se.BUTTON);
        ui.DOFade(0, 0.5f);
         
        StageController.Instance.Retry();
        
         Hide(() => {
            StageController.retry = true;
            SceneManager.LoadScene((int)GameManager.Scene.GAME);
        });
    }

    public void OnClickHome()
    {
        SoundManager.PlaySe(SoundManager.Se.BUTTON);
        // Unlike resume and retry, the overlay fades to fully opaque here while leaving for the
        // main scene.
        ui.DOFade(1, 0.5f);
        Hide(() => {
            SceneManager.LoadScene((int)GameManager.Scene.MAIN);
        });
    }

    //ポーズ画面表示
    public override void Show()
    {
        transform.SetAsLastSibling();
        canvasGroup.alpha = 1;
        canvasGroup.blocksRaycasts = true;
        // Input stays off until the background pop-in completes, so the buttons cannot be pressed
        // mid-animation.
        canvasGroup.interactable = false;

        ui.DOFade(0.5f, 0.5f);

        bg.rectTransform.DOScale(1, 0.5f).SetEase(Ease.OutBack).OnComplete(delegate 
            { canvasGroup.interactable = true; } );
        btnResume.image.rectTransform.DOScale(1, 0.5f).SetEase(Ease.InOutBack)
            .SetDelay(0.1f);
        btnRetry.image.rectTransform.DOScale(1, 0.5f).SetEase(Ease.InOutBack)
            .SetDelay(0.2f);
        btnHome.image.rectTransform.DOScale(1, 0.5f).SetEase(Ease.InOutBack)
            .SetDelay(0.2f);
        // The top and right gradient edges wait 0.35 s, then fade in over 0.25 s; each then starts
        // the bottom or left edge over a further 0.5 s, so the gradient is fully shown 1.1 s after
        // Show.
        DOTween.To(()=> gradientAlpha.alphaTop, n => gradientAlpha.alphaTop = n, 1, 0.25f)
            .SetDelay(0.35f)
            .SetEase(Ease.Linear).OnComplete(delegate
            {
                DOTween.To(() => gradientAlpha.alphaBottom, n => gradientAlpha.alphaBottom = n, 1, 0.5f)
                   .SetEase(Ease.Linear);
            });
          
        DOTween.To(() => gradientAlpha.alphaRight, n => gradientAlpha.alphaRight = n, 1, 0.25f)
            .SetDelay(0.35f)
            .SetEase(Ease.Linear)
            .OnComplete(delegate
            {
                DOTween.To(() => gradientAlpha.alphaLeft, n => gradientAlpha.alphaLeft = n, 1, 0.5f)
                    .SetEase(Ease.Linear);
            });
    }

    //ポーズ画面非表示
    public void Hide(System.Action cb = null)
    {
        // Interaction is turned off first so no second button press can land while the 0.5 s
        // shrink runs.
        canvasGroup.interactable = false;

        bg.rectTransform.DOScale(0, 0.5f).SetEase(Ease.InBack)
            .OnComplete(delegate
            {
                if (cb != null)
                {
                    cb();
                }
            });
     }

    private void Reset()
    {
        ui.DOFade(0f, 0);
        bg.SetLocalScale(0,0);
        btnResume.SetLocalScale(0, 0);
        btnRetry.SetLocalScale(0, 0);
        btnHome.SetLocalScale(0, 0);
        gradientAlpha.alphaTop = 0;
        gradientAlpha.alphaBottom = 0;
        gradientAlpha.alphaRight = 0;
        gradientAlpha.alphaLeft = 0;
    }
}
