/*
 * Builds one horizontal row of obstacles. SetUp places the row above the earlier ones, picks how
 * many obstacles it holds, which slots they fill and what kind each one is, then adds the row to
 * the shared rowList. Sometimes SetUp first inserts a big row and then builds this row above it.
 * The static counters rowNum and makeRowCountForBigRow are shared by all rows, so Init must run
 * before a stage starts. When the last obstacle leaves through RemoveObsList, the same object is
 * set up again as a new row.
 */
using System.Collections.Generic;
using UnityEngine;
using KoganeUnityLib;

public class Row : MonoBehaviour
{
    /// <summary>
    /// Fixed slots in this row; slot i is active only if index i was drawn in SetUp.
    /// </summary>
    public Obstacle[] obstacles;

    /// <summary>
    /// Obstacles still alive in the row; once this list is empty, the row sets itself up again.
    /// </summary>
    public List<Obstacle> obsList { get; private set; } = new List<Obstacle>();

    public const int maxRow = 10;
    public const float interval = 88f;

    /// <summary>
    /// Ordinary rows made since the last big row; compared with MakeRowCountForBigRow.
    /// </summary>
    public static int makeRowCountForBigRow = 0;

    static ObstacleParameter obstacleParameter {
        get{ return GameManager.Instance.obstacleParameter; }
    }

    static LevelParameter levelParameter {
        get{ return GameManager.Instance.levelParameter; }
    }

    static StageParameter stageParameter {
        get{ return GameManager.Instance.stageParameter; }
    }

    static int level {
        get{ return StageController.Instance.level; }
    }

    static int minHp {
        // Levels are 1-based, so level 1 reads LevelList[0].
        get{ return levelParameter.LevelList [level - 1].MinHp; }
    }

    static int maxHp {
        get{ return levelParameter.LevelList [level - 1].MaxHp; }
    }

    public static int hp {
        // Random.Range on ints excludes its upper bound, hence the +1: with MinHp 3 and MaxHp 5
        // this yields 3, 4 or 5. Each read rolls again.
        get{ return Random.Range (minHp, maxHp + 1); }
    }

    public static int rowNum {
        get; private set;
    }

    public RectTransform rect {
        get; private set;
    }

    GameObject bigRowPrefab {
        get{ return StageController.Instance.bigRowPrefab; }
    }

    RectTransform rowBox {
        get{ return StageController.Instance.rowBox; }
    }
        
    public static List<GameObject> rowList {
        get{ return StageController.Instance.rowList; }
    }

    public static float rectPosY {
        // Height of the next row: with rowNum 2 and one big row it is 2 × 88 plus one
        // BigRow.interval.
        get{ return interval * rowNum + BigRow.rowNum * BigRow.interval; }
    }

    public const string tagName = "Row";

    public const float continueBreakTime = 0.1f;

    void Awake ()
    {
        this.name = tagName;
        this.tag = tagName;
        rect = this.GetComponent<RectTransform> ();
    }

    // Use this for initialization
    void Start ()
    {

    }

    // Update is called once per frame
    void Update ()
    {

    }

    public static void Init ()
    {
        rowNum = 0;
        makeRowCountForBigRow = 0;
    }

    public void SetUp ()
    {
        obsList.Clear ();

        //行が最初または、一定の行数を超えたときはスーパー行を生成
        System.Action superRow = () => {
            makeRowCountForBigRow = 0;
            var obj = Instantiate (bigRowPrefab);
            obj.transform.SetParent (rowBox.transform, false);
            obj.GetComponent<BigRow> ().SetUp ();
            SetUp ();
        };

        // The first big row appears once rowNum reaches FirstTimeMakeBigRow and no big row exists
        // yet.
        if (rowNum == stageParameter.FirstTimeMakeBigRow && BigRow.rowNum <= 0) {
            superRow ();
            return;
        }

        // Later big rows need a successful roll and at least MakeRowCountForBigRow ordinary rows
        // since the last one.
        if (rowNum > stageParameter.FirstTimeMakeBigRow && BigRow.rowNum > 0 && ProbabilityCalclator.DetectFromPercent (stageParameter.BigRowProbability) && makeRowCountForBigRow >= stageParameter.MakeRowCountForBigRow) {
            superRow ();
            return;
        }


        this.gameObject.SetActive (true);
        var pos = rect.anchoredPosition;
        // The position is taken before rowNum is incremented, so the nth row made sits at interval
        // × n plus the height of the big rows.
        pos.y = rectPosY;
        rect.anchoredPosition = pos;

        rowNum++;
        makeRowCountForBigRow++;

        //1行あたりに出現する総オブジェクト数の決定
        var obsCountDict = new Dictionary<int, int> ();
        // Keys are obstacle counts starting at 1, so the entries [50, 30, 20] map to counts 1, 2
        // and 3.
        for (var i = 1; i <= stageParameter.RowObstacleTotalProbability.Count; i++) {
            obsCountDict.Add (i, stageParameter.RowObstacleTotalProbability [i - 1]);
        }

        var obsCount = ProbabilityCalclator.DetermineFromDict (obsCountDict);

        //1行あたりの障害物一覧の決定
        var obsIndList = new List<int> ();
        var obsPosDict = new Dictionary<int, int> ();
        for (var i = 0; i < stageParameter.RowObstacleEachProbability.Count; i++) {
            obsPosDict.Add (i, stageParameter.RowObstacleEachProbability [i]);
        }
        // Draws slot indices until obsCount distinct ones are held and draws again on a duplicate;
        // obsCount must not exceed the number of slots that can be drawn.
        while (obsIndList.Count < obsCount) {
            var ind = ProbabilityCalclator.DetermineFromDict (obsPosDict);
            if (obsIndList.Exists (x => x.Equals (ind)))
                continue;
                
            obsIndList.Add (ind);
        }

        //オブジェクト一覧を障害物の確率Dictのかたちに
        var obsDict = new Dictionary<int, int> ();
        var maxObstacle = obstacleParameter.DataList.Count;
        for (int i = 0; i < maxObstacle; i++) {
            // The drawn index is cast to ObstacleParameter.Name, so that enum's order must match
            // DataList.
            obsDict.Add (i, obstacleParameter.DataList [i].Probability);
        }

        for (int i = 0; i < obstacles.Length; i++) {
            var isActive = obsIndList.Exists (x => x.Equals (i));
            obstacles [i].gameObject.SetActive (isActive);

            if (isActive) {
                //障害物のセットアップ
                int ind = ProbabilityCalclator.DetermineFromDict (obsDict);
                ObstacleParameter.Name nameType = (ObstacleParameter.Name)ind;
                ObstacleParameter.Type obsType = obstacleParameter.DataList [ind].Type;
                Sprite sprite = obstacleParameter.DataList [ind].Sprite;

                // hp is read once per obstacle, so each obstacle gets its own roll.
                obstacles [i].SetUp (hp, nameType, obsType, sprite);

                //障害物一覧に加える
                obsList.Add (obstacles [i]);
            }
        }

        rowList.Add (this.gameObject);          
    }

    public void RemoveObsList (Obstacle obs, float time)
    {
        obsList.RemoveAll (n => n == obs);

        // When the row is empty, after time seconds it leaves rowList and SetUp reuses it as a new
        // row at the top.
        if (obsList.Count <= 0)
            CoroutineUtils.CallWaitForSeconds (time, () => {
                rowList.RemoveAll (n => n == this.gameObject);
                SetUp ();
            });
    }

    public void ContinueBreak ()
    {
        obsList.ForEach (n => n.ContinueBreak ());
    }

    public void LevelUp ()
    {
        // Each obstacle receives a separately rolled hp.
        obsList.ForEach (n => n.LevelUp (hp));
    }
}
