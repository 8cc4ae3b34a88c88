/*
 * Runs a three-page rating dialog. Page one asks how the game felt; Good or Normal lead to page
 * two, which offers the store page, and Bad leads to page three, which offers a feedback form.
 * reviewWord and btnWord supply the text in the current GameManager language. Buttons enter and
 * leave with DOTween scale tweens, and the message is shown and hidden by tweening the four edge
 * alphas of gradientAlpha. Closing fades the dialog, shows ResultUI when scene 1 is active, and
 * destroys the object.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening;
using UiEffect;

public class ReviewUI : BaseUI
{
    public Text textWord;
    public Image ui;
    public Image bg;
    /// <summary>
    /// Start reads these arrays by index: page1Btns must hold good, normal and bad in that order,
    /// and page2Btns and page3Btns must hold yes then no.
    /// </summary>
    public Button[] page1Btns;
    public Button[] page2Btns;
    public Button[] page3Btns;
    /// <summary>
    /// Its four edge alphas work as a wipe mask over textWord.
    /// </summary>
    public GradientAlpha gradientAlpha;

    public enum pageType { one = 0, two, three };

    /// <summary>
    /// good, normal and bad label page one; yes1 and no1 label page two; yes2 and no2 label page
    /// three.
    /// </summary>
    public enum btnType { good = 0, normal, bad, yes1, no1, yes2, no2 };

    /// <summary>
    /// Returns null for a language that has no case here.
    /// </summary>
    string reviewWord (pageType type)
    {
        string word = null;
        switch (type) {
        case pageType.one:
            switch (GameManager.LanguageType) {
            case GameManager.Language.Japanese:
                word = "Poppin' Ballzをお楽しみいただけましたか？";
                break;
            case GameManager.Language.Formosan:
                word = "好玩嗎？";
                break;
            case GameManager.Language.Chinese:
                word = "好玩嗎？";
                break;
            case GameManager.Language.English:
                word = "Did you liked our App?";
                break;
            }
            break;
        case pageType.two:
            switch (GameManager.LanguageType) {
            case GameManager.Language.Japanese:
                word = "よろしければ\nストアのレビューにてどこが良かったかを\n教えていただけると助かります。\n★をつけてもらうだけでも励みになります！";
                break;
            case GameManager.Language.Formosan:
                word = "感謝協助填寫問卷！\n為了日後能開發出更好玩的遊戲 ，\n請幫忙填寫ＡＰＰ評價！";
                break;
            case GameManager.Language.Chinese:
                word = "感谢协助填写问卷！\n为了日后能开发出更好玩的游戏 ，\n请帮忙填写ＡＰＰ评价！";
                break;
            case GameManager.Language.English:
                word = "If we could, please tell us what you liked about our app. Your review meas a lot to us!";
                break;
            }
            break;
        case pageType.three:
            switch (GameManager.LanguageType) {
            case GameManager.Language.Japanese:
                word = "アンケートにご協力\nありがとうございました。\n改善点がありましたら\n以下のフォームから\nご意見をお聞かせください。";
                break;
            case GameManager.Language.Formosan:
                word = "感謝協助填寫問卷！\n為了日後能開發出更好玩的遊戲 ，\n請幫忙填寫ＡＰＰ評價！";
                break;
            case GameManager.Language.Chinese:
                word = "感谢协助填写问卷！\n为了日后能开发出更好玩的游戏 ，\n请帮忙填写ＡＰＰ评价！";
                break;
            case GameManager.Language.English:
                word = "Thank you for your time! If you have any suggestion within our app, please tell us how we could do better";
                break;
            }

            break;
        }
        return word;
    }

    /// <summary>
    /// Same per-language lookup for the button labels; both no labels use the same text.
    /// </summary>
    string btnWord (btnType type)
    {
        string word = null;
        switch (type) {
        case btnType.good:
            switch (GameManager.LanguageType) {
            case GameManager.Language.Japanese:
                word = "楽しかった";
                break;
            case GameManager.Language.Formosan:
                word = "好好玩喔！";
                break;
            case GameManager.Language.Chinese:
                word = "好好玩喔！";
                break;
            case GameManager.Language.English:
                word = "Great";
                break;
            }
            break;
        case btnType.normal:
            switch (GameManager.LanguageType) {
            case GameManager.Language.Japanese:
                word = "普通";
                break;
            case GameManager.Language.Formosan:
                word = "普普通通囉";
                break;
            case GameManager.Language.Chinese:
                word = "普普通通囉";
                break;
            case GameManager.Language.English:
                word = "Fair";
                break;
            }
            break;
        case btnType.bad:
            switch (GameManager.LanguageType) {
            case GameManager.Language.Japanese:
                word = "つまらない";
                break;
            case GameManager.Language.Formosan:
                word = "完全不行啊";
                break;
            case GameManager.Language.Chinese:
                word = "完全不行啊";
                break;
            case GameManager.Language.English:
                word = "Boring";
                break;
            }
            break;
        case btnType.yes1:
            switch (GameManager.LanguageType) {
            case GameManager.Language.Japanese:
                word = "レビューをする";
                break;
            case GameManager.Language.Formosan:
                word = "填寫評論";
                break;
            case GameManager.Language.Chinese:
                word = "填写评论";
                break;
            case GameManager.Language.English:
                word = "Review this app";
                break;
            }
            break;
        case btnType.no1:
            switch (GameManager.LanguageType) {
            case GameManager.Language.Japanese:
                word = "ゲームに戻る";
                break;
            case GameManager.Language.Formosan:
                word = "不想耶！";
                break;
            case GameManager.Language.Chinese:
                word = "不想耶！";
                break;
            case GameManager.Language.English:
                word = "Back to home";
                break;
            }
            break;
        case btnType.yes2:
            switch (GameManager.LanguageType) {
            case GameManager.Language.Japanese:
                word = "意見を送る";
                break;
            case GameManager.Language.Formosan:
                word = "填寫意見";
                break;
            case GameManager.Language.Chinese:
                word = "填写意见";
                break;
            case GameManager.Language.English:
                word = "Send an opinion";
                break;
            }
            break;
        case btnType.no2:
            switch (GameManager.LanguageType) {
            case GameManager.Language.Japanese:
                word = "ゲームに戻る";
                break;
            case GameManager.Language.Formosan:
                word = "不想耶！";
                break;
            case GameManager.Language.Chinese:
                word = "不想耶！";
                break;
            case GameManager.Language.English:
                word = "Back to home";
                break;
            }
            break;
        }
        return word;
    }
    #region MonoBehaviour callbacks

    void Awake ()
    {
        gameObject.name = "ReviewUI";
    }

    void Reset ()
    {

    }

    void Start ()
    {

        // Each label is the button's child named Text; if that child is missing, this line throws.
        page1Btns [0].transform.Find ("Text").GetComponent<Text> ().text = btnWord (btnType.good);
        page1Btns [1].transform.Find ("Text").GetComponent<Text> ().text = btnWord (btnType.normal);
        page1Btns [2].transform.Find ("Text").GetComponent<Text> ().text = btnWord (btnType.bad);

        page2Btns [0].transform.Find ("Text").GetComponent<Text> ().text = btnWord (btnType.yes1);
        page2Btns [1].transform.Find ("Text").GetComponent<Text> ().text = btnWord (btnType.no1);

        page3Btns [0].transform.Find ("Text").GetComponent<Text> ().text = btnWord (btnType.yes2);
        page3Btns [1].transform.Find ("Text").GetComponent<Text> ().text = btnWord (btnType.no2);
    }

    void Update ()
    {

    }
    #endregion

    /// <summary>
    /// Makes the dialog visible and blocks touches at once, but keeps it non-interactable until a
    /// button finishes scaling in. Pages two and three only swap the text and buttons, so page one
    /// must already be showing.
    /// </summary>
    public void Show (pageType page)
    {

        AdBanner.Hide ();
        canvasGroup.alpha = 1f;
        canvasGroup.blocksRaycasts = true;
        canvasGroup.interactable = false;

        // Buttons pop in 0.1 s apart, and the first one to finish turns interaction back on. For
        // page one (three buttons, 0.5 s each, 0.5 s delay) they finish at 1.0, 1.1 and 1.2 s, so
        // input returns at 1.0 s.
        Action<Button[], float, float> animeScaleIn = (btns, time, delay) => {
            for (var i = 0; i < btns.Length; i++) {
                btns [i].image.rectTransform.DOScale (1f, time).SetEase (Ease.OutBack).SetDelay (0.1f * i + delay).OnComplete (() => {
                    canvasGroup.interactable = true;
                });
            }
        };

        // Outgoing buttons are disabled at once, and on every tween frame the group is made
        // non-interactable again, so taps during the swap do nothing.
        Action<Button[], float, float> animeScaleOut = (btns, time, delay) => {
            for (var i = 0; i < btns.Length; i++) {
                btns [i].interactable = false;
                btns [i].image.rectTransform.DOScale (0f, time).SetEase (Ease.InBack).SetDelay (delay).OnUpdate (() => {
                    canvasGroup.interactable = false;
                });
            }
        };

        // Page one fades the backdrop to half opacity and pops the panel in; its text appears only
        // after the panel has fully scaled.
        if (page == pageType.one) {
            ui.DOFade (0.5f, 0.5f);
            bg.rectTransform.DOScale (1f, 0.5f).SetEase (Ease.OutBack).OnComplete (() => {
                ShowTextWord (pageType.one);
            });
            animeScaleIn (page1Btns, 0.5f, 0.5f);
        }

        if (page == pageType.two) {
            HideTextWord ();
            // The 0.45 s delay equals the hide wipe (0.15 s, then 0.3 s), so the new text starts
            // once the old text is gone. The page-two buttons start at the same moment, after the
            // page-one buttons finish their 0.25 s exit.
            ShowTextWord (pageType.two, 0.45f);
            animeScaleOut (page1Btns, 0.25f, 0f);
            animeScaleIn (page2Btns, 0.25f, 0.45f);
        }

        if (page == pageType.three) {
            HideTextWord ();
            // Same swap as page two, but it ends on the feedback page.
            ShowTextWord (pageType.three, 0.45f);
            animeScaleOut (page1Btns, 0.25f, 0f);
            animeScaleIn (page3Btns, 0.25f, 0.45f);
        }
    }

    public override void Hide ()
    {
        // Blocks input first so no button can fire during the 0.5 s close.
        canvasGroup.interactable = false;
        bg.rectTransform.DOScale (0f, 0.5f).SetEase (Ease.InBack);
        ui.DOFade (0f, 0.5f).OnComplete (() => {
            // Only in build index 1 does the result screen return after the dialog closes.
            if (SceneManager.GetActiveScene ().buildIndex == 1) {
                ResultUI.Instance.Show ();
            }

            // The object is destroyed only after the fade ends, so the closing tweens can finish.
            Destroy (this.gameObject);
        });
    }

    void ShowTextWord (pageType page, float delay = 0f)
    {
        // The text is replaced in OnStart, after the delay, so the change happens while the edges
        // are still transparent. Top and right rise over 0.15 s, then bottom and left follow over
        // 0.3 s.
        DOTween.To (() => gradientAlpha.alphaTop, n => gradientAlpha.alphaTop = n, 1f, 0.15f).SetEase (Ease.Linear).SetDelay (delay).OnStart (() => {
            textWord.text = reviewWord (page);
        }).OnComplete (() => {
            DOTween.To (() => gradientAlpha.alphaBottom, n => gradientAlpha.alphaBottom = n, 1f, 0.3f).SetEase (Ease.Linear);
        });

        DOTween.To (() => gradientAlpha.alphaRight, n => gradientAlpha.alphaRight = n, 1f, 0.15f).SetEase (Ease.Linear).SetDelay (delay).OnComplete (() => {
            DOTween.To (() => gradientAlpha.alphaLeft, n => gradientAlpha.alphaLeft = n, 1f, 0.3f).SetEase (Ease.Linear);
        });
    }

    void HideTextWord (float delay = 0f)
    {
        // Reverse of ShowTextWord: bottom and left drop first, then top and right, 0.45 s in
        // total.
        DOTween.To (() => gradientAlpha.alphaBottom, n => gradientAlpha.alphaBottom = n, 0f, 0.15f).SetEase (Ease.Linear).SetDelay (delay).OnComplete (() => {
            DOTween.To (() => gradientAlpha.alphaTop, n => gradientAlpha.alphaTop = n, 0f, 0.3f).SetEase (Ease.Linear);
        });

        DOTween.To (() => gradientAlpha.alphaLeft, n => gradientAlpha.alphaLeft = n, 0f, 0.15f).SetEase (Ease.Linear).SetDelay (delay).OnComplete (() => {
            DOTween.To (() => gradientAlpha.alphaRight, n => gradientAlpha.alphaRight = n, 0f, 0.3f).SetEase (Ease.Linear);
        });
    }

    /// <summary>
    /// The names come from the button events; any other name does nothing.
    /// </summary>
    public void OnClickPage1 (string name)
    {
        switch (name) {
        case "Good":
            Show (pageType.two);
            break;
        case "Normal":
            Show (pageType.two);
            break;
        case "Bad":
            Show (pageType.three);
            break;
        }
    }

    public void OnClickPage2 (string name)
    {
        switch (name) {
        case "Yes":
            // Opens the store page before closing the dialog.
            Plugins.ShowReviewPage ("YOUR_APP_STORE_ID");
            Hide ();
            break;
        case "No":
            Hide ();
            break;
        }
    }

    public void OnClickPage3 (string name)
    {
        switch (name) {
        case "Yes":
            // Closes the dialog and opens the feedback form URL.
            Hide ();
            Application.OpenURL ("https://forms.example/feedback");
            break;
        case "No":
            Hide ();
            break;
        }
    }
}
