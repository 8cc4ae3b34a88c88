/*
 * Drives one shop button for a ball or flipper item. SetUp stores the item's index, cost, name and
 * type, fills the texts and sprite, and activates only the matching item image. ChangeUI then
 * styles the button from the item's state number, read live from GameManager: the text,
 * transparency, button sprite and a looping bounce or rotation all depend on it. OnClick selects
 * an owned item, opens the purchase dialog when points suffice, or shakes the button when they
 * don't.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using KoganeUnityLib;

public class BtnItem : MonoBehaviour
{
    public GameManager.Type Type;
    private Text textCost, textName;

    // アイテム名
    private string itemName;
    // なんばんめのアイテムか
    private int itemNum;
    // 必要ポイント
    private int costPoint;

    // ボタンイメージ
    public Sprite[] btnSprite;

    // btnImage側
    private Image image;

    // アイテムイメージ
    public Image ball, flipper;

    public Vector2 initPos;

    // 初期Y座標記録用
    private float? initY;

    // 購入動画を見てもらう確率
    private const int rewardVideoProbability = 20;

    // 現在の所持状態
    private int stateNum
    {
        // Read on every access, so the UI always reflects GameManager's current list; itemNum must
        // be a valid index into it.
        get { return SingletonMono<GameManager>.Instance.itemStateList(Type)[itemNum]; }
    }

    // アイテムのImage
    public Image itemImage
    {
        get
        {
            if (Type == GameManager.Type.Ball)
            {
                return ball;
            }
            else
            {
                return flipper;
            }
        }
    }
    private void Awake()
    {
        image = GetComponent<Image>();
        // Children named TextCost and TextName must exist, or Find returns null and GetComponent
        // throws.
        textCost = transform.Find("TextCost").GetComponent<Text>();
        textName = transform.Find("TextName").GetComponent<Text>();
    }

	void Start () {

    }

    private void Update()
    {
    }


    // 初期化
    public void SetUp(int num, int cost, string name, Sprite sprite, GameManager.Type type)
    {
        // Recorded on each SetUp call, so it captures whatever layout position the button has at
        // that moment.
        initPos = image.rectTransform.anchoredPosition;

        Type = type;
        itemNum = num;
        costPoint = cost;
        itemName = name;

        itemImage.sprite = sprite;
        // The format adds group separators, e.g. 12500 shows as 12,500 under an English culture.
        textCost.text = cost.ToString("#,0");
        textName.text = itemName;

        ball.gameObject.SetActive(type == GameManager.Type.Ball);
        flipper.gameObject.SetActive(type == GameManager.Type.Flipper);

        ChangeUI();
    }

    //--------------------------------------------------
    //
    //  UI処理
    //
    //--------------------------------------------------

    public void ChangeUI()
    {
        // ボタンのimage切替
        image.sprite = stateNum < 2 ? btnSprite[1] : btnSprite[0];

        // 所持状態でボタンテキストを切り替え
        textCost.gameObject.SetActive(stateNum < 1);
        // Exactly one text is active: the cost at state 0 or below, the name at 1 and up. The item
        // is half transparent at 0 or below.
        textName.gameObject.SetActive(stateNum >= 1);

        // alpha切替
        itemImage.color = stateNum <=0 ? new Color(1f, 1f, 1f, 0.5f) : new Color(1f, 1f, 1f, 1f);
        
        // Below state 2, killing the item image's tweens fires MoveItem's OnKill handlers, which
        // put the ball's Y or the flipper's rotation back to rest.
        if (stateNum < 2)
        {
            itemImage.rectTransform.DOKill();
        } else
        {
            MoveItem();
        }
    }

    // 所持時にアイテムにアニメーション付与
    private void MoveItem()
    {
        const float time = 0.35f;
        var move = new Vector3(0.1f, 0.1f, 0.1f);

        // ボタンを押した時のパンチアニメ
        image.rectTransform.DOPunchScale(move, 0.15f, 10);

        switch (Type)
        {
            // Relative Yoyo loop: the ball rises 50 units in 0.35 seconds and returns, repeating
            // until killed.
            case GameManager.Type.Ball:
                // 初期Y座標を記録
                initY = initY ?? ball.rectTransform.anchoredPosition.y;

                // 上下移動
                ball.rectTransform.DOLocalMoveY(50, time)
                    .SetRelative()
                    .SetEase(Ease.OutCubic)
                    .SetLoops(-1, LoopType.Yoyo)
                    .OnKill(() =>
                    {
                        // Y座標を初期化
                        var pos = ball.rectTransform.anchoredPosition;
                        // initY is only filled the first time, so every later kill restores the
                        // original Y rather than a mid-bounce one.
                        pos.y = (float) initY;
                        ball.rectTransform.anchoredPosition = pos;
                    });

                break;
            case GameManager.Type.Flipper:
                // 回転
                flipper.rectTransform.DOLocalRotate(new Vector3(0f, 0f, 50f), time)
                    .SetRelative()
                    .SetEase(Ease.OutQuint)
                    .SetLoops(-1, LoopType.Yoyo)
                    .OnKill(() =>
                    {
                        // Z rotation goes straight back to 0 rather than to a recorded angle.
                        flipper.SetEulerAngleZ(0);
                    });
                break;
        }
    }

    // アイテムの所持判定
    public void OnClick()
    {
        // 者持時はアイテムを選択する
        if (stateNum > 0)
        {
            // まだ選択していないアイテムだった場合
            if (itemNum != SingletonMono<GameManager>.Instance.selectItemNum(Type))
            {
                // Only an owned item that is not already selected gets here. Afterwards a 20% roll
                // (rewardVideoProbability) shows an ad video, but only if one is loaded.
                ItemShopUI.Instance.SetSelectItem(Type, itemNum);
                SoundManager.PlaySe(SoundManager.Se.BUTTON);

                // 購入動画の再生確率
                if (ProbabilityCalclator.DetectFromPercent(rewardVideoProbability) && AdVideo.isLoaded)
                {
                    AdVideo.Show(null);
                }
            }
        }
        else
        {
            // 未所持時はポイントがあれば購入→選択
            // ポイントがない場合は何もならない画像を切り替え
            if (GameManager.cashPoint >= costPoint)
            {
                Debug.Log("購入可能");

                // No points are deducted here; the item's index, cost, name, sprite and type are
                // handed to ItemPurchaseUI.
                var data = new ItemPurchaseUI.Data();
                data.ItemNum = itemNum;
                data.CostPoint = costPoint;
                data.ItemName = itemName;
                data.ItemSprite = itemImage.sprite;
                data.Type = Type;

                ItemPurchaseUI.Instance.Show(data);
                SoundManager.PlaySe(SoundManager.Se.BUTTON);
            }
            else
            {
                Debug.Log("購入不可");
                // ダメ動作

                var button = GetComponent<Button>();
                // Example: 300 points against a cost of 500 lands here. The button is disabled
                // during the 0.15-second shake so repeated taps can't restart it, and it is
                // re-enabled on completion.
                button.interactable = false;

                image.rectTransform.DOPunchPosition(new Vector2(30f, 0f), 0.15f, 25).OnComplete(() =>
                {
                    button.interactable = true;
                });
            }
        }
    }

}
