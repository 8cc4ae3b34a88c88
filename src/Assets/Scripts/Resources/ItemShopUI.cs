/*
 * Runs a shop panel with two tabs, balls and flippers, each a scroll list of item buttons built in
 * Start from GameManager's item data and laid out in a three-column grid. Show slides the header
 * controls in with DOTween and then hands off to ShowItem, which animates the chosen list and
 * cycles a random preview sprite on the list's first button. Hide plays the reverse motion and,
 * after a fixed delay, stops both preview tweens, calls the base Hide and runs an optional
 * callback. The field Type records which list ShowItem last opened, and Hide uses it to decide
 * which list to animate away.
 */
using System.Collections.Generic;
using UnityEngine;
using KoganeUnityLib;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.SceneManagement;

public class ItemShopUI : BaseUI {
    public static ItemShopUI Instance;
    private List<BtnItem> ballList = new List<BtnItem>();
    private List<BtnItem> flipperList = new List<BtnItem>();
    private List<int> shuffleBallNum = new List<int>();
    private List<int> shuffleFlipperNum = new List<int>();

    [SerializeField]
    private ScrollRect ballScrollView;
    [SerializeField]
    private ScrollRect flipperScrollView;
    [SerializeField]
    private GameObject btnItemPrefab;
    [SerializeField]
    private Button btnBall;
    [SerializeField]
    private Button btnFlipper;
    [SerializeField]
    private Button btnClose;
    public Text textCashPoint;
    public Text textHeading;
    public Text videoRewardText;
    [SerializeField]
    private Button btnVideoReward;
    private Vector2 closePos;
    private Vector2 cashPos;
    private Vector2 headingPos;
    private Vector2 ballPos;
    private Vector2 flipperPos;

    private GameManager.Type Type;
    private Tween tweenShuffleBall;
    private Tween tweenShuffleFlipper;
    const int maxShuffle = 5;
    const float shuffleTime = 0.3f;

    public Image line;

    /// <summary>
    /// Gives the "Content" child of the ball scroll view for Ball; any other type gets the flipper
    /// view's content.
    /// </summary>
    GameObject content(GameManager.Type type) {
        if (type == GameManager.Type.Ball) {
            return ballScrollView.FindDeep("Content");
        }
        return flipperScrollView.FindDeep("Content");
    }
    /// <summary>
    /// Same fallback as content: any type but Ball maps to the flipper list.
    /// </summary>
    public List<BtnItem> btnItemList(GameManager.Type type) {
        if (type == GameManager.Type.Ball) {
            return ballList;
        }
        return flipperList;
    }

    ItemParameter itemParameter{
        get { return GameManager.Instance.itemParameter;}
    }

    /// <summary>
    /// Caches each header control's anchoredPosition as its home spot. Show offsets controls from
    /// these spots and then returns them, so this must run before Show.
    /// </summary>
    void Awake () {
        base.Hide();
        closePos = btnClose.image.rectTransform.anchoredPosition;
        cashPos = textCashPoint.rectTransform.anchoredPosition;
        headingPos = textHeading.rectTransform.anchoredPosition;
        ballPos = btnBall.image.rectTransform.anchoredPosition;
        flipperPos = btnFlipper.image.rectTransform.anchoredPosition;
        Instance = this;
    }
    // Use this for initialization
    void Start () {
        // ボール
        System.Action<int, GameObject> SetPosition = (i, prefab) => {
            Vector2 pos = prefab.GetComponent<RectTransform>().anchoredPosition;
            // Column comes from i % 3 and row from i / 3, with rows 215 units apart. For example,
            // i = 4 gives x = 0 and y lowered by 215.
            pos.x = (i % 3 == 0) ? -200 : (i % 3 == 1) ? 0 : 200;
            pos.y = pos.y - 215 * Mathf.FloorToInt(i / 3);
            prefab.GetComponent<RectTransform>().anchoredPosition = pos;
        };
        int ballCount = itemParameter.BallList.Count;
        for (int i=0; i<ballCount; i++) {
            GameObject btnItemObj = Instantiate(btnItemPrefab);
            btnItemObj.transform.SetParent(content(GameManager.Type.Ball).transform, false);
            int layerNum = itemParameter.BallList[i].LayerNum;
            // The grid slot comes from the item's LayerNum, not its list index, so the data
            // decides the layout order.
            SetPosition(layerNum-1, btnItemObj);
            BtnItem btnItem = btnItemObj.GetComponent<BtnItem>();
            int costPoint = itemParameter.BallList[i].CostPoint;
            string name = itemParameter.BallList[i].Name;
            Sprite ballSprite = itemParameter.BallList[i].Sprite;
            // The list index i given here is what SetSelectItem later uses to index btnItemList,
            // so buttons must stay in list order.
            btnItem.SetUp(i, costPoint, name, ballSprite, GameManager.Type.Ball);
            btnItemList(GameManager.Type.Ball).Add(btnItem);
        }
        // ボールランダム表示用
        while (shuffleBallNum.Count < maxShuffle) {
            // Draws until maxShuffle distinct indices are held. Duplicates are discarded, so the
            // result is a random set in random order.
            var random = UnityEngine.Random.Range(0, ballCount);
            if (!shuffleBallNum.Exists(n=>n.Equals(random))) {
                shuffleBallNum.Add(random);
            }
        }

        // フリッパー
        int flipperCount = itemParameter.FlipperList.Count;
        for (int i=0; i<flipperCount; i++) {
            GameObject btnItemObj = Instantiate(btnItemPrefab);
            btnItemObj.transform.SetParent(content(GameManager.Type.Flipper).transform, false);
            int layerNum = itemParameter.FlipperList[i].LayerNum;
            SetPosition(layerNum-1, btnItemObj);
            BtnItem btnItem = btnItemObj.GetComponent<BtnItem>();
            int costPoint = itemParameter.FlipperList[i].CostPoint;
            string name = itemParameter.FlipperList[i].Name;
            // Flipper buttons show the left-hand sprite as their icon.
            Sprite flipperSprite = itemParameter.FlipperList[i].LeftSprite;
            btnItem.SetUp(i, costPoint, name, flipperSprite, GameManager.Type.Flipper);
            btnItemList(GameManager.Type.Flipper).Add(btnItem);
        }
        // フリッパーランダム表示用
        while (shuffleFlipperNum.Count < maxShuffle) {
            var random = UnityEngine.Random.Range(0, flipperCount);
            if (!shuffleFlipperNum.Exists(n=>n.Equals(random))) {
                shuffleFlipperNum.Add(random);
            }
        }

        // Height is 215 per extra row plus one button height. For example, 7 items make ceil(7/3)
        // = 3 rows, giving 430 + the prefab height.
        System.Action<int, GameObject> SetContentHeight = (count, content) => {
            float space = btnItemPrefab.GetComponent<RectTransform>().sizeDelta.y;
            int num = Mathf.CeilToInt(count / 3f);
            Vector2 contentSize = content.GetComponent<RectTransform>().sizeDelta;
            contentSize.y = 215 * (num-1);
            contentSize.y += space;
            content.GetComponent<RectTransform>().sizeDelta = contentSize;
        };
        SetContentHeight(ballCount, content(GameManager.Type.Ball));
        SetContentHeight(flipperCount, content(GameManager.Type.Flipper));

        // The label shows the same 300 that OnClickVideoReward passes to ChangeCashPoint.
        videoRewardText.text = string.Format("+{0}", 300);
    }
    void Update() {
        // Polls ad availability only while the canvas group alpha is at least 1, which Show sets.
        if (canvasGroup.alpha >= 1) {
            btnVideoReward.interactable = AdVideo.isLoaded;
        }
    }
    public void Show(GameManager.Type type) {
        canvasGroup.alpha = 1;
        canvasGroup.blocksRaycasts = true;

        AdBanner.Show(AdBanner.Type.BANNER);

        line.fillAmount = 0;
        DOTween.To(() => line.fillAmount, n=>line.fillAmount = n, 1, 0.5f).SetEase(Ease.OutCubic);

        float waitTime = 0.2f;
        // Starts 500 left of home, then moves 510 relative to overshoot by 10, then eases back to
        // the cached spot. For example, with x = 100 the control goes to -400, then 110, then 100.
        btnClose.image.rectTransform.anchoredPosition = new Vector2(closePos.x-500, closePos.y);
        // 閉じるボタン
        btnClose.image.rectTransform.DOLocalMoveX(510, 0.5f).SetDelay(waitTime).SetRelative(true).SetEase(Ease.OutCubic).
        OnComplete(()=>{
            btnClose.image.rectTransform.DOAnchorPosX(closePos.x, shuffleTime);
        });
        // 所持コイン数表示
        textCashPoint.rectTransform.anchoredPosition = new Vector2(cashPos.x+500, cashPos.y);
        textCashPoint.rectTransform.DOLocalMoveX(-510, 0.5f).SetDelay(waitTime).SetRelative(true).SetEase(Ease.OutCubic).
        OnComplete(()=>{
            textCashPoint.rectTransform.DOAnchorPosX(cashPos.x, shuffleTime);
        });
        // The "#,0" format adds group separators, so 12345 shows as "12,345".
        textCashPoint.text = GameManager.cashPoint.ToString("#,0");
        // 見出し表示
        textHeading.rectTransform.anchoredPosition = new Vector2(headingPos.x, headingPos.y+500);
        textHeading.rectTransform.DOLocalMoveY(-510, 0.5f).SetDelay(waitTime).SetRelative(true).SetEase(Ease.OutCubic).
        OnComplete(()=>{
            textHeading.rectTransform.DOAnchorPosY(headingPos.y, shuffleTime);
        });
        // 動画を見るボタン
        float waitTime2 = 0.2f;
        btnVideoReward.image.rectTransform.localScale = new Vector2(0, 0);
        btnVideoReward.image.rectTransform.DOScale(1f, 0.5f).SetDelay(waitTime2).SetEase(Ease.OutBack);

        // ボールボタン
        float waitTime3 = 0.2f;
        btnBall.image.rectTransform.anchoredPosition = new Vector2(ballPos.x-500, ballPos.y);
        // フリッパーボタン
        btnFlipper.image.rectTransform.anchoredPosition = new Vector2(flipperPos.x+500, flipperPos.y);
        btnBall.image.rectTransform.DOLocalMoveX(510, 0.5f).SetDelay(waitTime3).SetRelative(true).SetEase(Ease.OutCubic).
        OnComplete(()=>{
            btnBall.image.rectTransform.DOAnchorPosX(ballPos.x, shuffleTime);
        });
        btnFlipper.image.rectTransform.DOLocalMoveX(-510, 0.5f).SetDelay(waitTime3).SetRelative(true).SetEase(Ease.OutCubic).
        OnComplete(()=>{
            btnFlipper.image.rectTransform.DOAnchorPosX(flipperPos.x, shuffleTime);
        });
        // The 0.7 s delay (0.2 + 0.5) starts the item buttons once the header slide has finished.
        ShowItem(type, waitTime+0.5f);
    }
    void ShowItem(GameManager.Type type, float waitTime=0) {
        // 最初に表示するアイテムを決める（ランダム）
        if (type == GameManager.Type.Ball) {
            // Stops any earlier preview loop so only one cycle drives this image.
            tweenShuffleBall.Kill();

            int randomIndex = UnityEngine.Random.Range(0, maxShuffle);
            Image ballImage = btnItemList(type)[0].transform.Find("Ball").GetComponent<Image>();
            ballImage.sprite = itemParameter.BallList[shuffleBallNum[randomIndex]].Sprite;
            // Repeats every shuffleTime forever, with the ignore-timescale flag set, and steps
            // through the five picked indices with wrap-around. For example, a start of 3 gives 3,
            // 4, 0, 1, …
            tweenShuffleBall = DOVirtual.DelayedCall(shuffleTime, ()=>{
                randomIndex++;
                randomIndex = (randomIndex >= maxShuffle) ? 0 : randomIndex;
                ballImage.sprite = itemParameter.BallList[shuffleBallNum[randomIndex]].Sprite;
            }, true).SetLoops(-1);

        } else {
            tweenShuffleFlipper.Kill();

            int randomIndex = UnityEngine.Random.Range(0, maxShuffle);
            Image flipperImage = btnItemList(type)[0].transform.Find("Flipper").GetComponent<Image>();
            flipperImage.sprite = itemParameter.FlipperList[shuffleFlipperNum[randomIndex]].LeftSprite;
            tweenShuffleFlipper = DOVirtual.DelayedCall(shuffleTime, ()=>{
                randomIndex++;
                randomIndex = (randomIndex >= maxShuffle) ? 0 : randomIndex;
                flipperImage.sprite = itemParameter.FlipperList[shuffleFlipperNum[randomIndex]].LeftSprite;
            }, true).SetLoops(-1);
        }

        // Stored so Hide animates and locks the list that is actually shown.
        Type = type;
        // コンテンツの位置を先頭に戻す
        content(type).GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
        // Input and scrolling stay off until the callback queued at 245 turns them back on.
        canvasGroup.interactable = false;
        ballScrollView.vertical = false;
        flipperScrollView.vertical = false;
        // ボタン表示アニメーション
        float waitTime2 = 0.08f;
        float time = 0.4f;
        for (int i=0; i<btnItemList(type).Count; i++) {
            RectTransform rect = btnItemList(type)[i].GetComponent<RectTransform>();
            Vector2 pos = rect.anchoredPosition;
            pos.y = btnItemList(type)[i].initPos.y - 500;
            rect.anchoredPosition = pos;
            rect.SetLocalScaleY(0);
            // Each button rises 500 from below its initPos while its y-scale grows from 0. Column
            // i % 3 adds 0.08 s per step, so columns arrive 0, 0.08 and 0.16 s after waitTime.
            rect.DOAnchorPosY(btnItemList(type)[i].initPos.y, time).SetDelay(waitTime2*(i%3)+waitTime).SetEase(Ease.OutCubic);
            rect.DOScaleY(1, time).SetDelay(waitTime2*(i%3)+waitTime).SetEase(Ease.OutBack);
        }
        // 表示切り替え
        ballScrollView.gameObject.SetActive(type==GameManager.Type.Ball);
        flipperScrollView.gameObject.SetActive(type==GameManager.Type.Flipper);
        // ヘッダーの色切り替え
        btnBall.image.color = (type==GameManager.Type.Ball) ? ColorUtils.ToRGB(0xff4081) : ColorUtils.ToRGB(0x757575);
        btnFlipper.image.color = (type==GameManager.Type.Flipper) ? ColorUtils.ToRGB(0xff4081) : ColorUtils.ToRGB(0x757575);
        btnBall.interactable = (type!=GameManager.Type.Ball);
        btnFlipper.interactable = (type!=GameManager.Type.Flipper);
        // The wait is the last column's delay plus the tween length, so input returns once the
        // final button lands. From Show this is 0.16 + 0.7 + 0.4 = 1.26 s.
        CoroutineUtils.CallWaitForSeconds(0.16f+waitTime+time, ()=> {
            canvasGroup.interactable = true;
            if (type == GameManager.Type.Ball) {
                btnFlipper.interactable = true;
                ballScrollView.vertical = true;
            } else {
                btnBall.interactable = true;
                flipperScrollView.vertical = true;
            }
            btnVideoReward.GetComponent<CommonBtn>().PlayAnime();
        });
    }
    void Hide(System.Action cb = null) {
        canvasGroup.interactable = false;
        btnVideoReward.GetComponent<CommonBtn>().PauseAnime();
        // Blocks input first so nothing is clicked while the panel leaves.
        DOTween.To(() => line.fillAmount, n=>line.fillAmount = n, 0, 0.5f).SetEase(Ease.InCubic);
        // 閉じるボタン
        btnClose.image.rectTransform.DOLocalMoveX(10, 0.15f).SetRelative(true).
        OnComplete(()=>{
            btnClose.image.rectTransform.DOLocalMoveX(-510, 0.5f).SetRelative(true).SetEase(Ease.InCubic);
        });
        // 所持コイン数表示
        textCashPoint.rectTransform.DOLocalMoveX(-10, 0.15f).SetRelative(true).
        OnComplete(()=>{
            textCashPoint.rectTransform.DOLocalMoveX(510, 0.5f).SetRelative(true).SetEase(Ease.InCubic);
        });
        // 購入時タイトル表示
        textHeading.rectTransform.DOLocalMoveY(-10, 0.15f).SetRelative(true).
        OnComplete(()=>{
            textHeading.rectTransform.DOLocalMoveY(510, 0.5f).SetRelative(true).SetEase(Ease.InCubic);
        });
        // 動画を見るボタン
        btnVideoReward.image.rectTransform.DOScale(0, 0.5f).SetEase(Ease.InBack);

        // ボールボタン
        btnBall.image.rectTransform.DOLocalMoveX(10, 0.15f).SetRelative(true).
        OnComplete(()=>{
            btnBall.image.rectTransform.DOLocalMoveX(-510, 0.35f).SetRelative(true).SetEase(Ease.InCubic);
        });
        // フリッパーボタン
        btnFlipper.image.rectTransform.DOLocalMoveX(-10, 0.15f).SetRelative(true).
        OnComplete(()=>{
            btnFlipper.image.rectTransform.DOLocalMoveX(510, 0.35f).SetRelative(true).SetEase(Ease.InCubic);
        });

        // アイテムリストを下にずらす
        content(Type).GetComponent<RectTransform>().DOAnchorPosY(0, 0.35f).SetEase(Ease.OutCubic);
        if (Type == GameManager.Type.Ball) {
            ballScrollView.vertical = false;
        } else {
            flipperScrollView.vertical = false;
        }
        for (int i=0; i<btnItemList(Type).Count; i++) {
            RectTransform rect = btnItemList(Type)[i].GetComponent<RectTransform>();
            // ボタン表示アニメーション
            rect.DOLocalMoveY(-750, 0.5f).SetDelay(0.1f).SetRelative(true).SetEase(Ease.InCubic);
        }
        // Both preview tweens are killed here so neither keeps swapping sprites while the panel is
        // hidden.
        CoroutineUtils.CallWaitForSeconds(0.6f, ()=>{
            tweenShuffleBall.Kill();
            tweenShuffleFlipper.Kill();
            base.Hide();
            if (cb != null) {
                cb();
            }
        });
    }
    public void SetSelectItem(GameManager.Type type, int index) {
        // The previous index is read before SetItem so that both the old and the new button
        // refresh their selected look.
        int beforeIndex = GameManager.Instance.selectItemNum(type);
        GameManager.Instance.SetItem(type, index);
        btnItemList(type)[beforeIndex].ChangeUI();
        btnItemList(type)[index].ChangeUI();
        int sceneNum = SceneManager.GetActiveScene().buildIndex;
        // Build index 0 forwards every change to the title screen. Any other scene forwards only
        // flipper changes to StageController.
        switch (sceneNum) {
            case 0:
                TitleController.Instance.ChangeItem(type, index);
            break;
            default:
                if (type == GameManager.Type.Flipper) {
                    StageController.Instance.ChangeFlipperItem(index);
                }
                break;
        }
    }

    /// <summary>
    /// The setter writes the GameManager total and refreshes the label, so a tween on this property
    /// shows each step.
    /// </summary>
    int cashPoint {
        get { return GameManager.cashPoint; }
        set {
            GameManager.cashPoint = value;
            textCashPoint.text = GameManager.cashPoint.ToString("#,0");
        }
    }

    public void OnClickVideoReward() {
        SoundManager.PlaySe(SoundManager.Se.BUTTON);
        AdBanner.Hide();
        // Input is blocked once the video callback fires and is turned back on by
        // ChangeCashPoint's completion.
        AdVideo.Show(()=>{
            canvasGroup.interactable = false;
            SingletonMono<EffectDiamond>.Instance.Show(50, ()=>{
                ChangeCashPoint(300);
                AdBanner.Show(AdBanner.Type.BANNER);
            });
        });
    }

    public void ChangeCashPoint(int point, float delay = 0f) {
        // The target is fixed at call time. For example, 1000 with point 300 counts up to 1300
        // over 1 s, after the delay.
        DOTween.To(() => cashPoint, n=>cashPoint = n, GameManager.cashPoint+point, 1f).
        SetDelay(delay).SetEase(Ease.OutQuad).
        OnComplete(()=>{
            // The save key is the CashPoint member of GameManager.Save formatted as a string. The
            // stored value is the total after the tween.
            DataSerializer.SetData(string.Format("{0}", GameManager.Save.CashPoint), GameManager.cashPoint);
            canvasGroup.interactable = true;
            SoundManager.PlaySe(SoundManager.Se.REWARD);
        });
        Image image = textCashPoint.Find("Icon").GetComponent<Image>();
        // Four yoyo loops of 0.25 s pulse the icon for the same 1 s as the count-up and end at the
        // scale it started from.
        image.rectTransform.DOScale(1.2f, 0.25f).SetLoops(4, LoopType.Yoyo).SetDelay(delay);
    }

    public void OnClickShow(string name) {
        SoundManager.PlaySe(SoundManager.Se.BUTTON);
        // Parses a button-supplied name without regard to case, so "ball" maps to Ball. A name
        // that matches no member makes Enum.Parse throw.
        GameManager.Type type = (GameManager.Type)System.Enum.Parse(typeof(GameManager.Type), name, true);
        ShowItem(type);
    }
    public void OnClickClose() {
        // The next screen opens only after Hide's delay. Build index 0 reopens the title and index
        // 1 reopens the result screen; other scenes open nothing.
        Hide(()=>{
            Scene scene = SceneManager.GetActiveScene();
            switch (scene.buildIndex) {
                case 0:
                    TitleController.Instance.Show();
                    break;
                case 1:
                    ResultUI.Instance.Show();
                    break;
            }
        });
        SoundManager.PlaySe(SoundManager.Se.BUTTON);
    }
}
