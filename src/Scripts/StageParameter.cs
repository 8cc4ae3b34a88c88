using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(menuName = "ScriptableObject/Create StageParameter", fileName = "StageParameter")]
public class StageParameter : ScriptableObject
{
    /// <summary>
    /// 段が動く速度
    /// </summary>
    public float rowSpeed;

    /// <summary>
    /// 段と段のあいだの間隔
    /// </summary>
    public float pauseTime;

    /// <summary>
    /// ボールが2つになるレベル
    /// </summary>
    public int twoBallLevel;

    /// <summary>
    /// 段が作られる確率
    /// </summary>
    [SerializeField]
    public List<int> RowObstacleTotalProbability;


    /// <summary>
    /// 1段ごとが作られる確率
    /// </summary>
    [SerializeField]
    public List<int> RowObstacleEachProbability;

    /// <summary>
    /// 大段が出る確率
    /// </summary>
    public int BigRowProbability;

    /// <summary>
    /// 初めての大段
    /// </summary>
    public int FirstTimeMakeBigRow;

    /// <summary>
    /// 段を何個作ったら大段を出すか
    /// </summary>
    public int MakeRowCountForBigRow;

    /// <summary>
    /// ボーナスボールが何レベルごとに増えるか
    /// </summary>
    public int BonusBallMultipleLevel;

    /// <summary>
    /// ボーナスボールの最大値
    /// </summary>
    public int MaxBonusBall;

    /// <summary>
    /// ボーナスの出てくるディレイ
    /// </summary>
    public float BonusDelayTime;

    /// <summary>
    /// 大段の時の障害物の個数
    /// </summary>
    public List<int> BigObstaclePosNumProbability;

    /// <summary>
    /// 大段の時の障害物を置く場所　上段
    /// </summary>
    public List<int> BigRowMakeUpObstacleProbability;

    /// <summary>
    /// 大段の時の障害物を置く場所　下段
    /// </summary>
    public List<int> BigRowMakeDownObstacleProbability;

}
