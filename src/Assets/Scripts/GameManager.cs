/*
 * Keeps game-wide state. The object that is SingletonMono's Instance survives scene loads, loads
 * five parameter assets, copies saved values into static fields, builds the ball and flipper item
 * state lists and then initialises Ranking and Share; any other instance destroys its object. Item
 * changes and setting toggles are written to DataSerializer as soon as they are made, and Update
 * hands every frame to Ranking.
 */
using System.Collections.Generic;
using UnityEngine;
using KoganeUnityLib;

// ゲーム全体の設定・セーブデータ・アイテム状態を扱うクラス（シーン遷移で削除しない）
public class GameManager : SingletonMono<GameManager>
{
    public enum Language
    {
        Japanese,
        Chinese,  // 簡体字
        Formosan, // 繁体字
        English,
    }

    public enum Type
    {
        Ball,
        Flipper,
    }

    // ビルド番号
    public enum Scene
    {
        MAIN,
        GAME,
    }

    // セーブデータのキー
    public enum Save
    {
        Sound,
        UserName,
        UserId,
        PlayCount,
        CashPoint,
        BestScore,
        NoAds,
        Taptic,
        ShowReview,
        BallItem,
        FlipperItem,
    }

    public static Language LanguageType
    {
        get
        {
            // Any other system language falls back to English.
            switch (Application.systemLanguage)
            {
                case SystemLanguage.Japanese: return Language.Japanese;
                case SystemLanguage.ChineseSimplified: return Language.Chinese;
                case SystemLanguage.ChineseTraditional: return Language.Formosan;
                default: return Language.English;
            }
        }
    }

    /// <summary>
    /// Width over height: 750 by 1334 gives about 0.56, 1536 by 2048 gives 0.75, and 1125 by 2436
    /// gives about 0.46, so only the 0.75 screen counts as iPad and only the 0.46 screen fails
    /// iPhone4x.
    /// </summary>
    static float aspect { get { return (float)Screen.width / Screen.height; } }

    // iPadの画面比（3:4）
    public static bool iPad { get { return aspect >= 0.7f; } }

    // iPhoneX系（縦長）以外の画面比
    public static bool iPhone4x { get { return aspect > 0.5f; } }

    public ObstacleParameter obstacleParameter { get; private set; }
    public LevelParameter levelParameter { get; private set; }
    public StageParameter stageParameter { get; private set; }
    public ItemParameter itemParameter { get; private set; }
    public BallParameter ballParameter { get; private set; }

    public static int cashPoint;
    public static int bestScore;
    public static int playCount;
    public static bool noAds;
    public static bool taptic;
    public static bool showReview;

    // アイテムの所持状態（0:未所持 1:所持 2:選択中）
    Dictionary<Type, List<int>> itemStates = new Dictionary<Type, List<int>>();

    // 購入できるアイテムがあるか
    public static bool purchasableSkin
    {
        get
        {
            // Returns true at the first unowned item whose cost fits within cashPoint, balls
            // before flippers; with 100 cash, one unowned ball costing 80 is enough. Indexes
            // follow the parameter lists, and LoadItemState pads the state lists to those lengths.
            var parameter = Instance.itemParameter;
            for (int i = 0; i < parameter.BallList.Count; i++)
            {
                if (Instance.itemStateList(Type.Ball)[i] == 0 && parameter.BallList[i].CostPoint <= cashPoint) return true;
            }
            for (int i = 0; i < parameter.FlipperList.Count; i++)
            {
                if (Instance.itemStateList(Type.Flipper)[i] == 0 && parameter.FlipperList[i].CostPoint <= cashPoint) return true;
            }
            return false;
        }
    }

    void Awake()
    {
        // Any copy that is not Instance leaves before loading anything, so the data is loaded
        // once.
        if (this != Instance)
        {
            Destroy(gameObject);
            return;
        }
        DontDestroyOnLoad(gameObject);

        obstacleParameter = Resources.Load<ObstacleParameter>("ScriptableObject/ObstacleParameter");
        levelParameter = Resources.Load<LevelParameter>("ScriptableObject/LevelParameter");
        stageParameter = Resources.Load<StageParameter>("ScriptableObject/StageParameter");
        itemParameter = Resources.Load<ItemParameter>("ScriptableObject/ItemParameter");
        ballParameter = Resources.Load<BallParameter>("ScriptableObject/BallParameter");

        // Counters and NoAds use GetData without a fallback; taptic and showReview pass 1, so they
        // stay on until a 0 is saved. Any nonzero stored value reads as true.
        cashPoint = DataSerializer.GetData<int>($"{Save.CashPoint}");
        bestScore = DataSerializer.GetData<int>($"{Save.BestScore}");
        playCount = DataSerializer.GetData<int>($"{Save.PlayCount}");
        noAds = DataSerializer.GetData<int>($"{Save.NoAds}") != 0;
        taptic = DataSerializer.GetData<int>($"{Save.Taptic}", 1) != 0;
        showReview = DataSerializer.GetData<int>($"{Save.ShowReview}", 1) != 0;

        // The state lists are sized from the parameter lists, so an item added to the asset shows
        // up as unowned.
        itemStates[Type.Ball] = LoadItemState(Save.BallItem, itemParameter.BallList.Count);
        itemStates[Type.Flipper] = LoadItemState(Save.FlipperItem, itemParameter.FlipperList.Count);

        // Ranking and Share are initialised only after all of the data above has loaded.
        Ranking.Init();
        Share.Init();
    }

    void Update()
    {
        Ranking.Update();
    }

    // 最初はランダム（0番）を所持・選択している
    List<int> LoadItemState(Save key, int count)
    {
        // An empty saved list with count 4 gives [2, 0, 0, 0], and a saved [1, 2] with count 4
        // gives [1, 2, 0, 0]; a list longer than count is kept as it is.
        var list = DataSerializer.GetData($"{key}", new List<int>());
        if (list.Count == 0) list.Add(2);
        while (list.Count < count) list.Add(0);
        return list;
    }

    void SaveItemState(Type type)
    {
        // Any type other than Ball is saved under FlipperItem.
        var key = type == Type.Ball ? Save.BallItem : Save.FlipperItem;
        DataSerializer.SetData($"{key}", itemStates[type]);
    }

    public List<int> itemStateList(Type type)
    {
        return itemStates[type];
    }

    public int selectItemNum(Type type)
    {
        // Returns -1 when no item is selected, or the first selected index when there are several.
        return itemStates[type].IndexOf(2);
    }

    // アイテムを選択する（前に選択していたアイテムは所持に戻す）
    public void SetItem(Type type, int num)
    {
        // When nothing is selected, no item is demoted; picking the item that is already selected
        // sets it to 1 and then back to 2.
        var before = selectItemNum(type);
        if (before >= 0) itemStates[type][before] = 1;
        itemStates[type][num] = 2;
        SaveItemState(type);
    }

    // アイテムを所持する
    public void UnlockItem(Type type, int num)
    {
        // Only an unowned item changes, so a selected one keeps 2; the list is saved either way.
        if (itemStates[type][num] == 0) itemStates[type][num] = 1;
        SaveItemState(type);
    }

    public void ChangeTaptic()
    {
        taptic = !taptic;
        DataSerializer.SetData($"{Save.Taptic}", taptic ? 1 : 0);
    }

    // 広告削除を購入した
    public void PurchaseNoAds()
    {
        noAds = true;
        DataSerializer.SetData($"{Save.NoAds}", 1);
        // TitleController is told only when one exists.
        if (TitleController.Instance != null) TitleController.Instance.PurchasedNoAds();
    }

    // レビュー依頼を表示する
    public void ShowReviewUI()
    {
        var prefab = Resources.Load("ReviewUI") as GameObject;
        var obj = Instantiate(prefab);
        obj.GetComponent<ReviewUI>().Show(ReviewUI.pageType.one);

        // The flag is cleared and saved only after the prefab has been instantiated and shown.
        showReview = false;
        DataSerializer.SetData($"{Save.ShowReview}", 0);
    }
}
