/*
 * Builds one stage row with a double-width obstacle and up to three single-width obstacles in each
 * of an up set and a down set. Single obstacles sit in five slots from -176 to 176, and the double
 * one in six slots from -220 to 220. SetUp places the row from the static row counts of Row and
 * BigRow. It draws the double obstacle's slot and kind from weighted tables and frees the single
 * slots it covers. It then shuffles the rest and fills each set through MakeObstacle before adding
 * itself to Row.rowList. Once all its obstacles are removed, RemoveObsList destroys the row.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using KoganeUnityLib;
using DG.Tweening;

public class BigRow : MonoBehaviour {

    public ObstacleParameter obstacleParameter {
        get { return GameManager.Instance.obstacleParameter; }
    }

    public LevelParameter levelParameter {
        get { return GameManager.Instance.levelParameter; }
    }

    public static StageParameter stageParameter {
        get { return GameManager.Instance.stageParameter; }
    }

    public const float interval = 176;

    public int level {
        get { return StageController.Instance.level; }
    }
    public int minBigHp {
        // level starts at 1, so LevelList is read at level - 1.
        get { return levelParameter.LevelList [level - 1].MinBigHp; }
    }
    public int maxBigHp {
        get { return levelParameter.LevelList [level - 1].MaxBigHp; }
    }

    int bigHp {
        get {
            // The integer Random.Range excludes its upper bound, so the +1 makes maxBigHp
            // possible. For example, min 5 and max 8 give 5 to 8. Each read rolls again.
            return UnityEngine.Random.Range (minBigHp, maxBigHp + 1);
        }
    }

    public readonly float[] init1xPosX = new float[] {
        -176f, -88f, 0f, 88f, 176f,
    };

    public readonly float[] init2xPosX = new float[] {
        -220f, -132f, -44f, 44f, 132f, 220f,
    };

    List<int> upNumList = new List<int> ();
    List<int> downNumList = new List<int> ();

    public static int rowNum { get; private set; }

    public static float rectPosY {
        // This stacks the row above every earlier row. For example, with 2 earlier big rows it
        // adds 2·176 + 44 = 396 to Row.rowNum·Row.interval.
        get { return Row.rowNum * Row.interval + rowNum * interval + 44f; }
    }

    public RectTransform rect { get; private set; }

    public const int maxObstacle = 3;

    public Obstacle bigObstacle;
    public Obstacle [] upObstacle;
    public Obstacle [] downObstacle;

    public List<Obstacle> obsList { get; private set; } = new List<Obstacle> (); 

    public bool x2 (Obstacle obs) {
        return (obs.obsType == ObstacleParameter.Type.Enemyx2);
    }

    public const string tagName = "BigRow";

    void Awake () {
        name = tagName;
        tag = tagName;
        rect = GetComponent <RectTransform> ();

    }

    void Start () {}
    void Update () {}

    public static void Init () {
        rowNum = 0;
    }

    public void SetUp () {
        var pos = rect.anchoredPosition;
        pos.y = rectPosY;
        rect.anchoredPosition = pos;
        // The count goes up after the position is set, so the first big row uses rowNum 0.
        rowNum ++;

        obsList.Clear ();
        upNumList.Clear ();
        downNumList.Clear ();

        for (var i = 0; i < init1xPosX.Length; i ++) {
            upNumList.Add (i);
        }

        for (var i = 0; i < init1xPosX.Length; i ++) {
            downNumList.Add (i);
        }

        // 2XのX座標決定
        Dictionary<int, int> bigPosDict = new Dictionary<int, int> ();
        for (var i = 0; i < stageParameter.BigObstaclePosNumProbability.Count; i ++) {
            bigPosDict.Add (i, stageParameter.BigObstaclePosNumProbability [i]);
        }

        // The drawn key indexes init2xPosX, so BigObstaclePosNumProbability can have at most six
        // entries.
        var bigPosX = ProbabilityCalclator.DetermineFromDict <int> (bigPosDict);
        bigObstacle.rect.anchoredPosition = new Vector2 (init2xPosX [bigPosX], 0);

        var bigInd = 0;
        // When every BigDataList weight is zero, the weighted draw is skipped and an index is
        // picked evenly.
        if (obstacleParameter.BigDataList.FindAll (n => n.Probability.Equals (0)).Count < obstacleParameter.BigDataList.Count) {
            var bigObsDict = new Dictionary<int, int> ();
            for (var i = 0; i < obstacleParameter.BigDataList.Count; i ++) {
                bigObsDict.Add (i, obstacleParameter.BigDataList [i].Probability);
            }
            bigInd = ProbabilityCalclator.DetermineFromDict <int> (bigObsDict);
        }
        else {
            bigInd = UnityEngine.Random.Range (0, obstacleParameter.BigDataList.Count);
        }
        var sprite = obstacleParameter.BigDataList [bigInd].Sprite;
        // The list index is cast straight to Name, so Name values must line up with BigDataList
        // positions.
        var name = (ObstacleParameter.Name)bigInd;

        bigObstacle.SetUp (bigHp, name, ObstacleParameter.Type.Enemyx2, sprite);
        obsList.Add (bigObstacle);

        // This frees single slots bigPosX - 1 and bigPosX. For example, double slot 3 (44) removes
        // slots 2 and 3 (0 and 88). Slot 0 removes only slot 0, and slot 5 removes only slot 4.
        for (var i = bigPosX - 1; i < bigPosX + 1; i ++) {
            if (i >= 0 && i < init1xPosX.Length) {
                upNumList.Remove (i);
                downNumList.Remove (i);
            }
        }

        // Obstacles take the first entries, so shuffling puts them in random free slots.
        upNumList.Shuffle ();
        downNumList.Shuffle ();

        // Upのオブジェクトを作成する
        if (stageParameter.BigRowMakeUpObstacleProbability.FindAll (n => n.Equals (0)).Count < maxObstacle) {
            MakeObstacle (ObstacleType.Up);
        }
        else {
            upObstacle.ForEach (n => n.gameObject.SetActive (false));
        }

        if (stageParameter.BigRowMakeDownObstacleProbability.FindAll (n => n.Equals (0)).Count < maxObstacle) {
            MakeObstacle (ObstacleType.Down);
        }
        else {
            downObstacle.ForEach (n => n.gameObject.SetActive (false));
        }

        Row.rowList.Add (gameObject);
    }

    public enum ObstacleType {
        Down,
        Up,
    }

    void MakeObstacle (ObstacleType type) {

        // 作成する数を決定する
        var countDict = new Dictionary<int, int> ();
        if (type == ObstacleType.Up) {
            for (var i = 0; i < stageParameter.BigRowMakeUpObstacleProbability.Count; i ++) {
                countDict.Add (i, stageParameter.BigRowMakeUpObstacleProbability [i]);
            }
        }
        else if (type == ObstacleType.Down) {
            for (var i = 0; i < stageParameter.BigRowMakeDownObstacleProbability.Count; i ++) {
                countDict.Add (i, stageParameter.BigRowMakeDownObstacleProbability [i]);
            }
        }
        // The drawn index plus one is the count. For example, index 0 gives one obstacle and index
        // 2 gives three.
        var count = ProbabilityCalclator.DetermineFromDict <int> (countDict) + 1;

        // Obstacleの種類を決定する
        var obsDict = new Dictionary<int, int> ();
        for (var i = 0; i < obstacleParameter.DataList.Count; i ++) {
            obsDict.Add (i, obstacleParameter.DataList [i].Probability);
        }

        // Slots past the count are hidden. Both arrays need at least maxObstacle entries, and at
        // least three free slots remain after the double obstacle.
        for (var i = 0; i < maxObstacle; i ++) {
            var obs = type == ObstacleType.Up ? upObstacle [i] : downObstacle [i];
            if (i < count) {
                obs.gameObject.SetActive (true);

                var num = type == ObstacleType.Up ? upNumList [i] : downNumList [i];
                var pos = obs.rect.anchoredPosition;
                pos.x = init1xPosX [num];
                obs.rect.anchoredPosition = pos;

                // Each obstacle draws its own kind, and the index cast to Name must line up with
                // DataList the same way.
                var ind = ProbabilityCalclator.DetermineFromDict <int> (obsDict);
                var name = (ObstacleParameter.Name)ind;
                var sprite = obstacleParameter.DataList [ind].Sprite;

                obs.SetUp (Row.hp, name, obstacleParameter.DataList [ind].Type, sprite);

                obsList.Add (obs);
            }
            else {
                obs.gameObject.SetActive (false);
            }
        }
    }

    public void RemoveObsList (Obstacle obs, float time) {
        // Once the last obstacle is gone, the row leaves Row.rowList and is destroyed after time
        // seconds.
        obsList.RemoveAll (n => n == obs);
        if (obsList.Count <= 0) {
            CoroutineUtils.CallWaitForSeconds (time, ()=> {
                Row.rowList.RemoveAll (n => n == gameObject);
                Destroy (gameObject);
            });
        }
    }

    public void ContinueBreak () {
        // The down obstacles break first, then the up obstacles and the double one 0.1 s later.
        for (var i = 0; i < downObstacle.Length; i ++) {
            if (downObstacle [i].gameObject.activeSelf) downObstacle [i].ContinueBreak ();
        }

        DOVirtual.DelayedCall (0.1f, () => {
            for (var i = 0; i < upObstacle.Length; i ++) {
                if (upObstacle [i].gameObject.activeSelf) upObstacle [i].ContinueBreak ();
            }
            bigObstacle.ContinueBreak ();
        });
    }

    public void LevelUp () {
        obsList.ForEach (n => {
            // The double obstacle gets a fresh roll from the level's big HP range, and the others
            // take Row.hp.
            if (!x2 (n)) n.LevelUp (Row.hp);
            else n.LevelUp (bigHp);
        });
    }

    public const float continueBreakTime = 0.2f;

}
