/*
 * Drives a ranking panel: it builds one row per possible rank at startup, fills those rows from
 * Ranking.rankList for the chosen ranking type, and animates every element in and out with
 * DOTween. Awake records the resting anchored position of each moving element before anything is
 * offset. Show places each element off its rest point and tweens it back, then calls ShowRank,
 * which fills the rows and keeps input and scrolling locked until the first rows finish arriving.
 * Hide plays the exit tweens and, after the last one, hides the panel and runs an optional
 * callback, which OnClickClose uses to return to the screen for the current scene.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

using DG.Tweening;
using KoganeUnityLib;

public class RankingUI : BaseUI
{
    /// <summary>
    /// References to one row's parts, found by child object name in Start.
    /// </summary>
    public class Child
    {
        public GameObject ChildRank;
        public Image Icon;
        public Text TextNum;
        public Text TextName;
        public Text TextScore;
    }

    /// <summary>
    /// Indexed by rank position; initChildPosList holds each row's resting position at the same
    /// index and is the target the row tweens back to.
    /// </summary>
    List<Child> childList = new List<Child>();
    List<Vector2> initChildPosList = new List<Vector2>();

    [SerializeField] GameObject content;
    [SerializeField] GameObject childRank;
    bool init;
    /// <summary>
    /// Row height taken from the template row, used both to space the rows and to size the scroll
    /// content.
    /// </summary>
    float sizeY;

    [SerializeField] Text textPlayerCount;

    public Button btnClose;
    public Button btnWeek;
    public Button btnAll;

    Vector2 closePos;
    public Text textHeading;
    Vector2 headingPos;
    public Image playCountBg;
    public Image childHeading;
    Vector2 childHeadingPos;
    public Image line;
    Vector2 weekPos;
    Vector2 allPos;
    Vector2 scrollPos;
    [SerializeField] ScrollRect scrollRect;

    public static RankingUI Instance;

    const float tweenSpeed = 0.5f;
    const float tweenBackSpeed = 0.3f;

    void Awake()
    {
        // Hides the panel first, then caches rest positions; because Show offsets these elements
        // before tweening them back, reading the positions here keeps the tweens aimed at the
        // layout positions.
        base.Hide();
        closePos = btnClose.image.rectTransform.anchoredPosition;
        headingPos = textHeading.rectTransform.anchoredPosition;
        childHeadingPos = childHeading.rectTransform.anchoredPosition;
        weekPos = btnWeek.image.rectTransform.anchoredPosition;
        allPos = btnAll.image.rectTransform.anchoredPosition;
        scrollPos = scrollRect.GetComponent<Image>().rectTransform.anchoredPosition;
        Instance = this;
    }

    void Start()
    {
        RectTransform rt = childRank.GetComponent<RectTransform>();
        float startHeight = rt.anchoredPosition.y;
        sizeY = rt.sizeDelta.y;
        // Row 0 reuses the template and each later row is a clone placed one row height lower;
        // with startHeight -50 and sizeY 100, row 2 sits at -250.
        for (int i = 0; i < Ranking.maxRank; i++)
        {
            Child child = new Child();
            if (i == 0)
            {
                child.ChildRank = childRank;
            }
            else
            {
                GameObject prefab = Instantiate(childRank);
                // Passing false keeps the clone's local layout values, so the anchoredPosition set
                // next is measured inside content.
                prefab.transform.SetParent(content.transform, false);
                prefab.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, startHeight - sizeY * i);
                child.ChildRank = prefab;
            }
            child.ChildRank.name = $"ChildRank{i + 1}";
            child.Icon = child.ChildRank.transform.Find("Icon").GetComponent<Image>();
            child.TextNum = child.ChildRank.transform.Find("TextNum").GetComponent<Text>();
            child.TextName = child.ChildRank.transform.Find("TextName").GetComponent<Text>();
            child.TextScore = child.ChildRank.transform.Find("TextScore").GetComponent<Text>();
            childList.Add(child);
            // Rows start hidden; ShowRank turns on only the rows that have data.
            child.ChildRank.SetActive(false);
            Vector2 initPos = child.ChildRank.GetComponent<RectTransform>().anchoredPosition;
            initChildPosList.Add(initPos);
        }
    }

    void Update()
    {
    }

    public void Show(Ranking.Type type)
    {
        canvasGroup.alpha = 1;
        canvasGroup.blocksRaycasts = true;
        // Blocking raycasts while not interactable lets the panel absorb clicks while its buttons
        // stay inert until ShowRank unlocks them.
        canvasGroup.interactable = false;

        scrollRect.vertical = false;

        AdBanner.Show(AdBanner.Type.BANNER);

        scrollRect.GetComponent<Image>().rectTransform.anchoredPosition = scrollPos;

        // The number shown is the sum of both counts, formatted with thousands separators.
        textPlayerCount.text = (Ranking.playerCount + GameManager.playCount).ToString("#,0");
        // アニメーション設定
        // 閉じるボタン
        btnClose.image.rectTransform.anchoredPosition = new Vector2(closePos.x - 500, closePos.y);
        // Each element overshoots its rest point by 10 units and then settles back in
        // tweenBackSpeed.
        btnClose.image.rectTransform.DOAnchorPosX(closePos.x + 10, tweenSpeed).OnComplete(() =>
        {
            btnClose.image.rectTransform.DOAnchorPosX(closePos.x, tweenBackSpeed);
        });
        // テキスト
        textHeading.rectTransform.anchoredPosition = new Vector2(headingPos.x, headingPos.y + 500);
        textHeading.rectTransform.DOAnchorPosY(headingPos.y - 10, tweenSpeed).OnComplete(() =>
        {
            textHeading.rectTransform.DOAnchorPosY(headingPos.y, tweenBackSpeed);
        });
        playCountBg.rectTransform.localScale = new Vector2(0, 0);
        playCountBg.rectTransform.DOScale(1, 0.8f).SetEase(Ease.OutBack);
        line.fillAmount = 0;
        DOTween.To(() => line.fillAmount, n => line.fillAmount = n, 1, 0.5f).SetEase(Ease.OutCubic);

        childHeading.rectTransform.anchoredPosition = new Vector2(childHeadingPos.x, childHeadingPos.y - 1000);
        childHeading.rectTransform.DOAnchorPosY(childHeadingPos.y + 10, tweenSpeed).OnComplete(() =>
        {
            childHeading.rectTransform.DOAnchorPosY(childHeadingPos.y, tweenBackSpeed);
        });


        // ボタン
        btnWeek.image.rectTransform.anchoredPosition = new Vector2(weekPos.x - 500, weekPos.y);
        btnAll.image.rectTransform.anchoredPosition = new Vector2(allPos.x + 500, allPos.y);
        // The relative move of 510 from an offset of 500 ends 10 past the rest x, giving the same
        // overshoot before the settle tween.
        btnWeek.image.rectTransform.DOLocalMoveX(510, tweenSpeed).SetDelay(0).SetRelative().SetEase(Ease.OutCubic).OnComplete(() =>
        {
            btnWeek.image.rectTransform.DOAnchorPosX(weekPos.x, tweenBackSpeed);
        });
        btnAll.image.rectTransform.DOLocalMoveX(-510, tweenSpeed).SetDelay(0).SetRelative().SetEase(Ease.OutCubic).OnComplete(() =>
        {
            btnAll.image.rectTransform.DOAnchorPosX(allPos.x, tweenBackSpeed);
        });
        // Rows begin arriving 0.25 seconds after the header elements.
        ShowRank(type, 0.25f);
    }

    public void ShowRank(Ranking.Type type, float delay = 0)
    {
        canvasGroup.interactable = false;
        scrollRect.vertical = false;

        // The selected tab gets the highlight color and is disabled, so only the other tab can be
        // clicked.
        btnWeek.image.color = type == Ranking.Type.Week ? ColorUtils.ToRGB(0xFF4081) : ColorUtils.ToRGB(0x757575);
        btnAll.image.color = type == Ranking.Type.All ? ColorUtils.ToRGB(0xFF4081) : ColorUtils.ToRGB(0x757575);
        btnWeek.interactable = type != Ranking.Type.Week;
        btnAll.interactable = type != Ranking.Type.All;

        // スクロール
        int childCount = Ranking.rankList(type).Count;
        // Content height equals rows times row height so the scroll range fits the list, and the
        // list is scrolled back to the top.
        content.GetComponent<RectTransform>().sizeDelta = new Vector2(0, sizeY * childCount);
        content.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
        // Competition ranking: tied scores share a rank and the next distinct score takes its
        // position number, so scores 900, 800, 800, 700 show 1, 2, 2, 4.
        int equalCount = 1;

        // Only the first ten rows animate; the rest are shown at their rest positions without a
        // tween.
        int max = childCount >= 10 ? 10 : childCount;
        int index = 0;
        for (int i = 0; i < Ranking.maxRank; i++)
        {
            if (i < childCount)
            {
                int num = i + 1;
                string name = Ranking.rankList(type)[i].UserName;
                int score = Ranking.rankList(type)[i].Score;
                // The rank changes only when the score differs from the row above, which assumes
                // the list is ordered by score.
                if (i > 0 && score != Ranking.rankList(type)[i - 1].Score)
                {
                    // 同スコアの場合は番号固定（2位、2位、4位、5位）
                    equalCount = num;
                }
                // Ranks 1 to 3 show the icon, with one color for rank 1 and another for ranks 2
                // and 3; ties at 3 also get it.
                if (equalCount <= 3)
                {
                    childList[i].Icon.SetActive(true);
                    if (equalCount == 1)
                    {
                        childList[i].Icon.color = ColorUtils.ToRGB(0xFFEA00);
                    }
                    else
                    {
                        childList[i].Icon.color = ColorUtils.ToRGB(0xFFFFFF);

                    }
                }
                else
                {
                    childList[i].Icon.SetActive(false);
                }
                childList[i].ChildRank.SetActive(true);
                childList[i].TextNum.text = equalCount.ToString();
                childList[i].TextName.text = name;
                childList[i].TextScore.text = score.ToString("#,0");

                if (i < max)
                {
                    RectTransform rt = childList[i].ChildRank.GetComponent<RectTransform>();
                    Vector2 initPos = initChildPosList[i];

                    rt.anchoredPosition = new Vector2(initPos.x, initPos.y - 1000);
                    // Entry is staggered by 0.05 seconds per row on top of the caller's delay.
                    rt.DOAnchorPosY(initPos.y + 10, tweenSpeed).SetDelay(0.05f * i + delay).OnComplete(() =>
                    {
                        rt.DOAnchorPosY(initPos.y, tweenBackSpeed).OnComplete(() =>
                        {
                            // index is shared by all row callbacks from this call; when every
                            // animated row has settled, scrolling and input unlock.
                            index++;
                            if (index == max)
                            {
                                scrollRect.vertical = true;
                                canvasGroup.interactable = true;
                            }
                        });
                    });
                }
            }
            else
            {
                childList[i].ChildRank.SetActive(false);
            }
        }
        // With no rows no tween completes, so the unlock happens here instead.
        if (childCount == 0)
        {
            scrollRect.vertical = true;
            canvasGroup.interactable = true;
        }
    }

    public void OnClickClose()
    {

        // Build index 0 returns to the title, 1 to the result screen; any other index only hides
        // the panel.
        Hide(() => {
            // 閉じるボタンでランキング画面開いた場合とクリア画面開いた場合で分岐
            switch (SceneManager.GetActiveScene().buildIndex)
            {
                case 0:
                    TitleController.Instance.Show(0);
                    break;
                case 1:
                    ResultUI.Instance.Show();
                    break;
                default:
                    break;
            }
        });
        // The sound plays at once, while the exit animation is still running.
        SoundManager.PlaySe(SoundManager.Se.BUTTON);
    }

    private void Hide(System.Action cb = null)
    {
        // Input is locked at the start so nothing can be pressed during the exit tweens.
        scrollRect.vertical = false;
        canvasGroup.interactable = false;

        // アニメーション終了後他ボタンで押せないように

        playCountBg.rectTransform.DOScale(0, 0.45f).SetEase(Ease.InBack);
        textHeading.rectTransform.DOLocalMoveY(-10, 0.15f).SetRelative().OnComplete(() =>
        {
            textHeading.rectTransform.DOLocalMoveY(510, 1).SetRelative();
        });
        btnClose.image.rectTransform.DOLocalMoveX(10, 0.15f).SetRelative().OnComplete(() =>
        {
            btnClose.image.rectTransform.DOLocalMoveX(-510, 1).SetRelative();
        });
        DOTween.To(() => line.fillAmount, n => line.fillAmount = n, 0, 0.5f).SetEase(Ease.InCubic);

        btnWeek.image.rectTransform.DOLocalMoveX(10, 0.15f).SetRelative().OnComplete(() =>
        {
            btnWeek.image.rectTransform.DOLocalMoveX(-510, 0.35f).SetRelative().SetEase(Ease.InCubic);
        });
        btnAll.image.rectTransform.DOLocalMoveX(-10, 0.15f).SetRelative().OnComplete(() =>
        {
            btnAll.image.rectTransform.DOLocalMoveX(510, 0.35f).SetRelative().SetEase(Ease.InCubic);
        });

        // The list scrolls back to the top before the scroll area and row heading drop away.
        content.GetComponent<RectTransform>().DOAnchorPosY(0, 0.35f).SetEase(Ease.OutCubic).OnComplete(() =>
        {

            scrollRect.GetComponent<Image>().rectTransform.DOAnchorPosY(10, 0.15f).SetRelative().SetEase(Ease.OutCubic).OnComplete(() =>
            {
                scrollRect.GetComponent<Image>().rectTransform.DOAnchorPosY(-1010, tweenBackSpeed).SetRelative().SetEase(Ease.InCubic);
            });
            childHeading.rectTransform.DOLocalMoveY(10, 0.15f).SetRelative().SetEase(Ease.OutCubic).OnComplete(() =>
            {
                childHeading.rectTransform.DOLocalMoveY(-1010, tweenBackSpeed).SetRelative().SetEase(Ease.InCubic).OnComplete(() =>
                {
                    // The panel hides and the callback runs only after this last chained tween
                    // finishes; the callback may be null.
                    base.Hide();
                    cb?.Invoke();
                });
            });
        });

    }

    // ランキング表示
    public void OnClickShow(string name)
    {
        SoundManager.PlaySe(SoundManager.Se.BUTTON);
        // The button passes a type name that is matched to the enum ignoring case; a name with no
        // match makes Enum.Parse throw.
        Ranking.Type type = (Ranking.Type)System.Enum.Parse(typeof(Ranking.Type), name, true);
        ShowRank(type);
    }
}
