/*
 * Runs one play session of a flipper-and-falling-rows game: it lays out the stage, picks ball and
 * flipper looks, slides the HUD in, then starts a descending row box and a ball spawner. Touches
 * drive the two flippers. AddScore moves the level up and refreshes the rows and ball supply.
 * GameOver stops every tween and removes every ball; Continue clears the rows and restarts play.
 * The tween handles are shared state that Pause, Resume, GameOver and the bonus flow all stop,
 * play or kill, so any new tween that moves the stage should be added to each of those paths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using KoganeUnityLib;
using DG.Tweening;
using UnityEngine.UI;

public class StageController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the latest instance, so other scripts reach the current stage through it.
    /// </summary>
    public static StageController Instance;

    public Canvas mainCanvas;
    public GameObject rightCorner;
    public GameObject leftCorner;

    /// <summary>
    /// Both flippers take touch input in Update; their sprites are swapped by ShuffleFlipper and
    /// ChangeFlipperItem.
    /// </summary>
    [SerializeField]
    private Flipper rightFlipper;

    [SerializeField]
    private Flipper leftFlipper;

    /// <summary>
    /// Wall colliders whose sizes are copied from their RectTransform rects in Start, so the
    /// physics bounds match the laid-out UI.
    /// </summary>
    [SerializeField]
    private BoxCollider2D topCollider;

    [SerializeField]
    private BoxCollider2D rightCollider;

    [SerializeField]
    private BoxCollider2D leftCollider;

    public RectTransform rowBox;

    public GameObject ballPrefab;
    public GameObject rowPrefab;
    public GameObject bigRowPrefab;

    [SerializeField]
    private Text textScore;

    [SerializeField]
    private Text textCashPoint;

    [SerializeField]
    private Text textLevel;

    private float rowSpeed;
    /// <summary>
    /// On-screen anchored positions that Show slides the HUD to; Retry slides the same elements to
    /// off-screen values.
    /// </summary>
    private Vector2 pausePos = new Vector2(270, 520);
    private Vector2 word1Pos = new Vector2(-255, 525);
    private Vector2 word2Pos = new Vector2(-278, 470);
    private Vector2 scorePos = new Vector2(-200, 517);
    private Vector2 levelPos = new Vector2(-232, 473);
    private Vector2 cashPos = new Vector2(44, 520);

    [SerializeField]
    private LevelSlider levelSlider;

    public Text textWord1;
    public Text textWord2;
    public Button btnPause;

    /// <summary>
    /// Assigned in Start from the row box's first position and not read again in this class.
    /// </summary>
    private Vector2 rowBoxPos;
    /// <summary>
    /// Declared here but never assigned in this class.
    /// </summary>
    private Coroutine corMoveRow;

    /// <summary>
    /// Static, so the score is reset explicitly in Awake rather than with each new instance.
    /// </summary>
    public static int score { get; private set; }
    public List<Ball> ballList { get; private set; } = new List<Ball>();
    public List<GameObject> rowList { get; set; } = new List<GameObject>();

    public List<Row> poolRowList { get; private set; } = new List<Row>();

    /// <summary>
    /// MaxScore of the current level's entry, or 0 once level passes the last entry.
    /// </summary>
    public int minScore
    {
        get
        {
            if (level <= maxLevel)
            {
                return levelParameter.LevelList[level - 1].MaxScore;
            }
            else
            {
                return 0;
            }
        }
    }

    /// <summary>
    /// MaxScore of the next level's entry, which is the score AddScore must reach to level up; 0 on
    /// the last level. Example: at level 1 with LevelList[1].MaxScore = 100, the level rises once
    /// score reaches 100.
    /// </summary>
    public int maxScore
    {
        get
        {
            if (level < maxLevel)
            {
                return levelParameter.LevelList[level].MaxScore;
            }
            else
            {
                return 0;
            }
        }
    }

    public int level { get; private set; } = 1;
    private int maxLevel { get{ return levelParameter.LevelList.Count; } }

    public bool start  { get; private set; }
    public bool gameOver  { get; private set; }
    public bool bonus { get; private set; }
    public bool pause { get; private set; }
    public static bool retry { get; set; }

    /// <summary>
    /// World Y that splits rows: rows at or above it are levelled up in AddScore, rows below it
    /// count as danger rows in CorContinue.
    /// </summary>
    public const float limitRowPosY = 4f;
    private const int continuePlusBall = 3;

    private LevelParameter levelParameter { get { return SingletonMono<GameManager>.Instance.levelParameter; } }
    private StageParameter stageParameter { get { return SingletonMono<GameManager>.Instance.stageParameter; } }

    /// <summary>
    /// Static, so when retry is set the next stage can reuse the previous random pick instead of
    /// drawing again.
    /// </summary>
    public static int shuffleBallNum { get; private set; }
    public static int shuffleFlipperNum { get; private set; }

    public BtnBonusBall bonusBall;
    public Text textBonus;
    /// <summary>
    /// The fewest balls kept on the field; AddBall is called in a loop until ballList reaches it,
    /// at start, after a level up and after each removal.
    /// </summary>
    public int minBall { get { return levelParameter.LevelList[level - 1].MinBall; } }
    /// <summary>
    /// Endless relative tween that lowers the row box; killed or paused by game over, pause, the
    /// bonus lift and PauseRow.
    /// </summary>
    private Tween tweenMoveRowBox;
    /// <summary>
    /// Delayed call that holds the row box still for a while; see PauseRow.
    /// </summary>
    private Tween tweenPauseRowBox;
    /// <summary>
    /// Looping delayed call that spawns balls on a timer; see AutoAddBall.
    /// </summary>
    private Tween tweenAddBall;
    /// <summary>
    /// World Y the first row is lifted to when a bonus starts below it.
    /// </summary>
    private const float bonusMoveY = 2.9f;
    /// <summary>
    /// Looping bonus spawner; set to null in its own OnKill, so a non-null value means a bonus is
    /// running.
    /// </summary>
    private Tween tweenBonusBall;
    
    
    private void Awake()
    {
        // Resets the per-stage HUD text and the static Row, BigRow and Ball setup before any Start
        // runs.
        Instance = this;
        score = 0;
        textScore.text = score.ToString("#,0");
        textCashPoint.text = GameManager.cashPoint.ToString("#,0");
        textLevel.text = level.ToString();

        Obstacle.specialDiamond = true;
        Row.Init();
        BigRow.Init();
        Ball.Init();
    }

    private void Start()
    {
        // Frame rate is capped at 60 and the walls are sized before the row pool is built.
        rowBoxPos = rowBox.anchoredPosition;
        rowSpeed = SingletonMono<GameManager>.Instance.stageParameter.rowSpeed;

        AdBanner.Show(AdBanner.Type.BANNER);

        Application.targetFrameRate = 60;

        var topRect = topCollider.GetComponent<RectTransform>().rect;
        var rightRect = rightCollider.GetComponent<RectTransform>().rect;
        var leftRect = leftCollider.GetComponent<RectTransform>().rect;
        topCollider.size = new Vector2(topRect.width, topRect.height);
        rightCollider.size = new Vector2(rightRect.width, rightRect.height);
        leftCollider.size = new Vector2(leftRect.width, leftRect.height);

        // Builds Row.maxRow pooled rows under the row box; they stay inactive until Show calls
        // SetUp on each.
        for (int i = 0; i < Row.maxRow; i++)
        {
            var poolRow = Instantiate(rowPrefab);
            poolRow.transform.SetParent(rowBox.transform, false);
            var row = poolRow.GetComponent<Row>();
            poolRowList.Add(row);
        }

        // The incremented play count is written straight to saved data.
        GameManager.playCount += 1;
        DataSerializer.SetData($"{GameManager.Save.PlayCount}", GameManager.playCount);
        
        SoundManager.PlayBgm(SoundManager.Bgm.STAGE);

        //設定したアイテムがない時、シャッフルする
        if (SingletonMono<GameManager>.Instance.selectItemNum(GameManager.Type.Ball) == 0)
        {
            // A selection of 0 means no ball item is chosen, so a random index is drawn, or the
            // previous pick is reused when retry is set.
            shuffleBallNum = retry == true ? shuffleBallNum : UnityEngine.Random.Range(0, SingletonMono<GameManager>.Instance.itemParameter.BallList.Count);
            Ball.selectNum = shuffleBallNum;
        }
        else
        {
            Ball.selectNum = SingletonMono<GameManager>.Instance.selectItemNum(GameManager.Type.Ball);
        }

        if (SingletonMono<GameManager>.Instance.selectItemNum(GameManager.Type.Flipper) == 0)
        {
            // With no flipper item chosen, the HUD only appears after the shuffle animation ends;
            // otherwise the chosen flipper is applied and Show runs at once.
            StartCoroutine(ShuffleFlipper(() => Show()));
        }
        else
        {
            ChangeFlipperItem(SingletonMono<GameManager>.Instance.selectItemNum(GameManager.Type.Flipper));
            Show();
        }
    }

    /// <summary>
    /// Shows a short slot-machine spin of flipper sprites and keeps the last one shown as
    /// shuffleFlipperNum, then invokes cb. On retry it reapplies the previous pick and clears the
    /// retry flag without animating.
    /// </summary>
    private IEnumerator ShuffleFlipper(Action cb = null)
    {
        if (retry)
        {
            rightFlipper.sr.sprite = SingletonMono<GameManager>.Instance.itemParameter.FlipperList[shuffleFlipperNum].RightSprite;
            leftFlipper.sr.sprite = SingletonMono<GameManager>.Instance.itemParameter.FlipperList[shuffleFlipperNum].LeftSprite;
            retry = false;

            cb?.Invoke();
            yield break;
        }

        // Collects ten distinct indices: the first drawn from 1 to count-1, the rest from 0 to
        // count-1 and skipped when already present. The loop only ends once ten distinct values
        // exist, so FlipperList needs at least ten entries.
        var maxFlipper = SingletonMono<GameManager>.Instance.itemParameter.FlipperList.Count;
        var numbers = new List<int>();
        while (numbers.Count < 10)
        {
            if (numbers.Count == 0)
            {
                var first = UnityEngine.Random.Range(1, maxFlipper);
                numbers.Add(first);
            }
            else
            {
                var random = UnityEngine.Random.Range(0, maxFlipper);
                if (!numbers.Exists(n => n.Equals(random))) numbers.Add(random);
            }
        }
        shuffleFlipperNum = numbers[numbers.Count - 1];

        // Flipper colliders are off during the spin, so the flippers cannot hit balls until the
        // final sprite is set.
        rightFlipper.coll.enabled = false;
        leftFlipper.coll.enabled = false;

        var time = 0f;
        for (int i = 0; i < numbers.Count; i++)
        {
            var num = numbers[i];
            rightFlipper.sr.sprite = SingletonMono<GameManager>.Instance.itemParameter.FlipperList[num].RightSprite;
            leftFlipper.sr.sprite = SingletonMono<GameManager>.Instance.itemParameter.FlipperList[num].LeftSprite;
            // Each of the first nine sprites shows for 0.1 s and the last for 0.2 s with a
            // punch-scale, so the spin lasts 1.1 s.
            if (i < numbers.Count - 1)
            {
                time = 0.1f;
            }
            else
            {
                time = 0.2f;
                var amount = new Vector2(0.45f, 0.45f);
                rightFlipper.transform.DOPunchScale(amount, time, 1);
                leftFlipper.transform.DOPunchScale(amount, time, 1);
            }
            yield return new WaitForSeconds(time);
        }

        rightFlipper.coll.enabled = true;
        leftFlipper.coll.enabled = true;

        cb?.Invoke();
    }

    /// <summary>
    /// Applies the sprites of FlipperList[num] to both flippers with no animation.
    /// </summary>
    public void ChangeFlipperItem(int num)
    {
        rightFlipper.sr.sprite = SingletonMono<GameManager>.Instance.itemParameter.FlipperList[num].RightSprite;
        leftFlipper.sr.sprite = SingletonMono<GameManager>.Instance.itemParameter.FlipperList[num].LeftSprite;
    }

    /// <summary>
    /// Slides each HUD element to its on-screen X with staggered delays and grows the level slider.
    /// The pause button is disabled while its tween runs. After delay + 1.2 s, once the tweens have
    /// finished, the pooled rows are set up, start is set, rows begin moving and balls are spawned
    /// up to minBall.
    /// </summary>
    private void Show(float delay = 0f)
    {
        textScore.rectTransform.DOAnchorPosX(scorePos.x, 1f).SetEase(Ease.OutBack).SetDelay(delay + 0.1f);
        textWord1.rectTransform.DOAnchorPosX(word1Pos.x, 1f).SetEase(Ease.OutBack).SetDelay(delay + 0.2f);
        textLevel.rectTransform.DOAnchorPosX(levelPos.x, 1f).SetEase(Ease.OutBack).SetDelay(delay + 0.2f);
        textWord2.rectTransform.DOAnchorPosX(word2Pos.x, 1f).SetEase(Ease.OutBack).SetDelay(delay + 0.3f);
        textCashPoint.rectTransform.DOAnchorPosX(cashPos.x, 1f).SetEase(Ease.OutBack).SetDelay(delay);
        btnPause.image.rectTransform.DOAnchorPosX(pausePos.x, 1f).SetEase(Ease.OutBack).SetDelay(delay + 0.1f)
        .OnStart(() => btnPause.interactable = false)
        .OnComplete(() => btnPause.interactable = true);
        levelSlider.transform.DOScaleX(1f, 1f).SetDelay(delay + 0.1f).SetEase(Ease.OutCubic);

        CoroutineUtils.CallWaitForSeconds(delay + 1.2f, () =>
        {
            poolRowList.ForEach(n => n.SetUp());
            start = true;
            MoveRowBox();
            AutoAddBall();
            while (ballList.Count < minBall) AddBall();
        });
    }

    private void MoveRowBox()
    {
        // Moves down by rowSpeed every second; Incremental loops add each cycle's offset to the
        // last, so the box keeps falling at a constant rate.
        tweenMoveRowBox = rowBox.transform.DOMoveY(-stageParameter.rowSpeed, 1)
            .SetEase(Ease.Linear)
            .SetRelative()
            .SetLoops(-1, LoopType.Incremental);
    }

    /// <summary>
    /// Holds the rows still for stageParameter.pauseTime and then resumes them. A running hold is
    /// killed first, so each new call restarts the full wait. OnUpdate pauses the move tween every
    /// frame of the wait, in case something plays it again meanwhile.
    /// </summary>
    public void PauseRow()
    {
        if (tweenPauseRowBox != null && tweenPauseRowBox.IsPlaying()) tweenPauseRowBox.Kill();

        var delay = stageParameter.pauseTime;
        tweenPauseRowBox = DOVirtual.DelayedCall(delay, () =>
        {
            tweenMoveRowBox.Play();
        })
        .OnUpdate(() =>
        {
            if (tweenMoveRowBox != null && tweenMoveRowBox.IsPlaying()) tweenMoveRowBox.Pause();
        });
    }

    /// <summary>
    /// True when the screen point maps to world X of zero or more, which is the right half when the
    /// camera is centred on X = 0.
    /// </summary>
    private bool right(Vector2 pos)
    {
        return Camera.main.ScreenToWorldPoint(pos).x >= 0 ? true : false;
    }

    /// <summary>
    /// True when the touch X falls in the centre band, which is 40% of the screen width either side
    /// of the middle measured in hundredths of half the width. Example: width 1080 gives centre 540
    /// and step 5.4, so the band is 324 to 756.
    /// </summary>
    private bool both(Vector2 pos)
    {
        float per = Mathf.Clamp(40f, 0, 100);
        float max = Screen.width;
        float centerLine = max / 2f;
        float dis = centerLine / 100;
        float leftPer = centerLine - dis * per;
        float rightPer = centerLine + dis * per;

        if (pos.x >= leftPer && pos.x <= rightPer) return true;
        return false;
    }

    /// <summary>
    /// Routes each touch to a flipper: the centre band works both, otherwise the screen half picks
    /// one. The finger's start position is stored, and move and end phases look it up by fingerId,
    /// so a finger keeps working the flippers it first touched even if it slides.
    /// </summary>
    private void Update()
    {
        var touches = Input.touches;
        foreach (var t in touches)
        {
            if (t.phase == TouchPhase.Began)
            {
                var pos = t.position;
                var finger = new Finger();
                finger.Id = t.fingerId;
                finger.Position = pos;
                fingerList.Add(finger);
                if (both(pos))
                {
                    rightFlipper.TouchStart();
                    leftFlipper.TouchStart();
                }
                else if (right(pos))
                {
                    rightFlipper.TouchStart();
                }
                else
                {
                    leftFlipper.TouchStart();
                }
            }

            if (t.phase == TouchPhase.Moved || t.phase == TouchPhase.Stationary)
            {
                var i = fingerList.FindIndex(n => n.Id == t.fingerId);
                // Touches with no recorded start, such as one that began before this object
                // existed, are ignored.
                if (i < 0) continue;
                var pos = fingerList[i].Position;
                if (both(pos))
                {
                    rightFlipper.Drag();
                    leftFlipper.Drag();
                }
                else if (right(pos))
                {
                    rightFlipper.Drag();
                }
                else
                {
                    leftFlipper.Drag();
                }
            }

            if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
            {
                var i = fingerList.FindIndex(n => n.Id == t.fingerId);
                if (i < 0) continue;
                var pos = fingerList[i].Position;
                if (both(pos))
                {
                    rightFlipper.TouchEnd();
                    leftFlipper.TouchEnd();
                }
                else if (right(pos))
                {
                    rightFlipper.TouchEnd();
                }
                else
                {
                    leftFlipper.TouchEnd();
                }
                // The record is dropped when the finger lifts, so the list holds only active
                // touches.
                fingerList.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Adds points, saves a new best score, and checks for one level up. Only one level is gained
    /// per call even if the score passes several thresholds at once.
    /// </summary>
    public void AddScore(int point = 1)
    {
        score += point;
        textScore.text = score.ToString("#,0");

        if (score > GameManager.bestScore)
        {
            GameManager.bestScore = score;
            DataSerializer.SetData($"{GameManager.Save.BestScore}", score, false);
        }

        // Past the last level no more levels are gained and the slider is no longer updated.
        if (level < maxLevel)
        {
            if (score >= maxScore)
            {
                level += 1;
                textLevel.text = level.ToString();

                // Every BonusBallMultipleLevel levels the bonus ball button appears.
                if (level % stageParameter.BonusBallMultipleLevel == 0) bonusBall.Show();

                // Only rows still at or above limitRowPosY are upgraded; rows are told apart here
                // by GameObject name.
                rowList.ForEach(n => {
                    if (n.transform.position.y >= limitRowPosY)
                    {
                        if (n.name == "Row")
                        {
                            n.GetComponent<Row>().LevelUp();
                        }
                        else if (n.name == "BigRow")
                        {
                            n.GetComponent<BigRow>().LevelUp();
                        }
                    }
                });

                // Restarts the spawner with the new level's timing and tops up to the new minimum.
                AutoAddBall();
                while (ballList.Count < minBall) AddBall();
                SoundManager.PlaySe(SoundManager.Se.LEVEL_UP);
            }
            levelSlider.AddScore(score);
        }
    }

    /// <summary>
    /// Restarts the timed spawner for the current level. A wait time of zero or less turns
    /// automatic spawning off. Each tick spawns one ball, powered up with PowerUpRate percent
    /// chance.
    /// </summary>
    private void AutoAddBall()
    {
        if (tweenAddBall != null) tweenAddBall.Kill();

        var time = levelParameter.LevelList[level - 1].MakeBallWaitTime;
        if (time <= 0f) return;
        var percent = levelParameter.LevelList[level - 1].PowerUpRate;
        tweenAddBall = DOVirtual.DelayedCall(time, () => AddBall(ProbabilityCalclator.DetectFromPercent(percent))).SetLoops(-1);
    }

    /// <summary>
    /// Adds currency, refreshes its text and writes it to saved data.
    /// </summary>
    public void AddCashPoint(int point = 1)
    {
        GameManager.cashPoint += point;
        textCashPoint.text = GameManager.cashPoint.ToString("#,0");
        DataSerializer.SetData($"{GameManager.Save.CashPoint}", GameManager.cashPoint, false);
    }

    /// <summary>
    /// Spawns a ball at (±2.38, -2), with the side chosen by a 50% roll. Does nothing after game
    /// over.
    /// </summary>
    private void AddBall(bool power = false)
    {
        if (gameOver) return;

        bool choice = ProbabilityCalclator.DetectFromPercent(50);
        float posX = !choice ? -2.38f : 2.38f;
        var poolBall = Instantiate(ballPrefab, new Vector2(posX, -2f), Quaternion.identity);
        var ball = poolBall.GetComponent<Ball>();
        ball.AddBall();
        if (power) ball.PowerUp();
        ballList.Add(ball);
    }

    /// <summary>
    /// Spawns a ball at pos and passes the source ball to its PlusBall.
    /// </summary>
    public void PlusBall(Vector2 pos, Ball ball)
    {
        if (gameOver) return;

        var poolBall = Instantiate(ballPrefab, pos, Quaternion.identity);
        var newBall = poolBall.GetComponent<Ball>();
        newBall.PlusBall(ball);
        ballList.Add(newBall);
    }

    /// <summary>
    /// Spawns a powered-up ball at pos. Blocked after game over, which is why CorContinue clears
    /// gameOver before calling it.
    /// </summary>
    public void ContinueBall(Vector2 pos)
    {
        if (gameOver) return;

        var poolBall = Instantiate(ballPrefab, pos, Quaternion.identity);
        var ball = poolBall.GetComponent<Ball>();
        ball.PlusBall();
        ball.PowerUp();
        ballList.Add(ball);
    }

    /// <summary>
    /// Drops every reference to the ball before it dies, then refills to minBall. The refill is
    /// skipped after game over, so GameOver can empty the field.
    /// </summary>
    public void RemoveBall(Ball ball)
    {
        ballList.RemoveAll(b => b == ball);
        ball.Dead();

        if (gameOver) return;
        while (ballList.Count < minBall) AddBall();
    }

    /// <summary>
    /// Runs once per game over. It releases held flippers, stops the row, spawner and bonus tweens
    /// and shakes the camera. After 2 s it shows the continue screen when allowed, or the results.
    /// </summary>
    public void GameOver()
    {
        if (gameOver) return;
        if (rightFlipper.shot) rightFlipper.TouchEnd();
        if (leftFlipper.shot) leftFlipper.TouchEnd();
        gameOver = true;
        if (tweenMoveRowBox != null) tweenMoveRowBox.Kill();
        if (tweenAddBall != null) tweenAddBall.Kill();
        if (tweenBonusBall != null) tweenBonusBall.Kill();

        var rowPos = rowBox.anchoredPosition;

        // The canvas is in world space during the shake and goes back to screen-space-camera when
        // it completes; OnUpdate pins the row box to its position from before the shake.
        mainCanvas.renderMode = RenderMode.WorldSpace;
        Camera.main.transform.DOShakePosition(0.5f, 1, 180, 90)
        .SetDelay(0.5f)
        .OnComplete(() => {mainCanvas.renderMode = RenderMode.ScreenSpaceCamera; })
        .OnUpdate(() => {rowBox.anchoredPosition = rowPos; });

        Action transition = () => 
        {
            if (ContinueUI.Instance.canBeDisplayed) ContinueUI.Instance.Show();
            else ResultUI.Instance.Show();
        };
        CoroutineUtils.CallWaitForSeconds(2f, transition);

        //全てのボールを破壊する
        var newBallList = new List<Ball>();
        // Iterates a copy because RemoveBall removes entries from ballList.
        for (int i = 0; i < ballList.Count; i++)
        {
            newBallList.Add(ballList[i]);
        }
        newBallList.ForEach(n => RemoveBall(n));

        SoundManager.PlaySe(SoundManager.Se.GAME_OVER);
    }

    public void Continue()
    {
        StartCoroutine(CorContinue());
    }

    /// <summary>
    /// Breaks as many rows as lie below limitRowPosY, one at a time with each row's break time
    /// between them. It then clears all rows, rebuilds the pool, moves the row box back to the top
    /// and restarts play with three powered balls.
    /// </summary>
    private IEnumerator CorContinue()
    {
        //ピンチの行を数える
        int breakCount = 0;
        // Counts the rows below the line, then breaks that many from the start of rowList by
        // index.
        rowList.ForEach(n => { if (n.transform.position.y < limitRowPosY) breakCount++; });

        //ピンチの行を壊す
        for (int i = 0; i < breakCount; i++)
        {
            var time = 0f;
            if (rowList[i].tag == "Row")
            {
                time = Row.continueBreakTime;
                rowList[i].GetComponent<Row>().ContinueBreak();
            }
            else if (rowList[i].tag == "BigRow")
            {
                time = BigRow.continueBreakTime;
                rowList[i].GetComponent<BigRow>().ContinueBreak();
            }
            yield return new WaitForSeconds(time);
        }

        //オブジェクトプールに戻せない残りの行はBigRowの可能性があるので、Destroyしておく
        rowList.ForEach(n => { if(n.tag =="BigRow") Destroy(n.gameObject); });

        //行のリストをクリアしてプールを全て再生する
        rowList.Clear();
        // The static row state is reset before the pool is set up again, as in Awake and Show.
        Row.Init();
        BigRow.Init();
        poolRowList.ForEach(n => n.SetUp());

        //ポジションをリセットする
        rowBox.anchoredPosition = new Vector2(0, 500f);

        //アイテムが選択されていなかったらランダムで表示する
        if (SingletonMono<GameManager>.Instance.selectItemNum(GameManager.Type.Ball) == 0)
        {
            // With no ball item chosen, a new random look is drawn without checking retry.
            Ball.selectNum = UnityEngine.Random.Range(0, SingletonMono<GameManager>.Instance.itemParameter.BallList.Count);
        }

        // Clears gameOver before spawning, because ContinueBall does nothing while it is set. The
        // three balls land at random X in [-2, 2) and Y 0.
        Action act = () =>
        {
            //行を動かしはじめる
            MoveRowBox();
            //ボールを生成する
            AutoAddBall();
            //ポーズ解除
            pause = false;
            gameOver = false;
            for (int i = 0; i < continuePlusBall; i++)
            {
                var posX = UnityEngine.Random.Range(-2f, 2f);
                ContinueBall(new Vector2(posX, 0f));
            }
        };

        if (SingletonMono<GameManager>.Instance.selectItemNum(GameManager.Type.Flipper) == 0)
        {
            StartCoroutine(ShuffleFlipper(() => act()));
        }
        else
        {
            act();
        }
    }

    /// <summary>
    /// Marks a bonus in progress and pauses the game without the pause screen while a rewarded ad
    /// plays. When the ad callback runs, it hides the button, resumes and starts the bonus. The
    /// bonus flag keeps OnApplicationPause from opening the pause screen during the ad.
    /// </summary>
    public void OnClickBonusBall()
    {
        if (gameOver) return;

        Action playTween = () => 
        {
            var delay = stageParameter.BonusDelayTime;
            // When the first row is below bonusMoveY, the row box is lifted by the difference over
            // the bonus delay. Example: first row at Y 1.4 lifts by 1.5. Normal movement is killed
            // at the start of the lift and recreated when it ends.
            if (rowList.Count > 0)
            {
                var pos = rowList[0].transform.position;
                if (pos.y < bonusMoveY)
                {
                    var distance = bonusMoveY - pos.y;
                    rowBox.transform.DOMoveY(distance, delay)
                    .SetEase(Ease.OutCubic)
                    .SetRelative()
                    .OnStart(() => 
                    {
                        if (tweenMoveRowBox != null) tweenMoveRowBox.Kill();
                        if (tweenPauseRowBox != null) tweenPauseRowBox.Kill();
                    })
                    .OnComplete(() => MoveRowBox());
                }
            }

            Sequence seq = null;
            // The bonus label pops in, then fades and shrinks in an endless yo-yo until the
            // spawner is killed.
            textBonus.transform.DOScale(1f, 0.35f)
            .SetEase(Ease.OutBack)
            .OnStart(() => 
            {
                textBonus.DOFade(1f, 0);
            })
            .OnComplete(() => 
            {
                seq = DOTween.Sequence();
                seq.Append(
                    textBonus.DOFade(0f, 0.8f).SetEase(Ease.InCubic)
                    ).Join(
                        textBonus.transform.DOScale(0.9f, 0.8f).SetEase(Ease.InCubic)
                    ).SetLoops(-1, LoopType.Yoyo);
            });
            
            var maxBonus = stageParameter.MaxBonusBall;
            // Spawns a powered ball at (0, -2.65) every BonusDelayTime seconds, MaxBonusBall
            // times. Pausing or playing this tween pauses or plays the label loop. OnUpdate keeps
            // the button's active flag set, and OnKill clears it and shrinks the label away.
            tweenBonusBall = DOVirtual.DelayedCall(delay, () => 
                {
                    Ball ball = Instantiate(ballPrefab, new Vector2(0, -2.65f), Quaternion.identity).GetComponent<Ball>();
                    ball.PlusBall();
                    ball.PowerUp();
                    ballList.Add(ball);
                }
            ).SetLoops(maxBonus)
            .OnPause(() => seq.Pause())
            .OnPlay(() => seq.Play())
            .OnUpdate(() => bonusBall.bonusActivatedIn = true)
            .OnKill(() => 
            {
                bonusBall.bonusActivatedIn = false;
                seq?.Kill();
                textBonus.transform.DOKill();
                textBonus.transform.DOScale(0f, 0.35f).SetEase(Ease.InBack);
                textBonus.DOFade(1f, 0.35f);
                tweenBonusBall = null;
            });
        };
        bonus = true;
        Pause(false);
        AdVideo.Show(() =>
        {
            bonusBall.Hide();
            Resume();
            bonus = false;
            playTween();
        });
    }

    public void OnClickPause()
    {
        if (gameOver) return;

        SoundManager.PlaySe(SoundManager.Se.BUTTON);
        Pause(true);
    }

    /// <summary>
    /// Freezes the stage: tweens, bonus button, obstacles in every row and every ball. show opens
    /// the pause screen; the bonus flow passes false.
    /// </summary>
    public void Pause(bool show)
    {
        if (tweenMoveRowBox != null) tweenMoveRowBox.Pause();
        if (tweenPauseRowBox != null) tweenPauseRowBox.Pause();
        if (tweenAddBall != null) tweenAddBall.Pause();
        if (tweenBonusBall != null) tweenBonusBall.Pause();

        bonusBall.Pause();

        pause = true;
        //行の障害物を止める
        rowList.ForEach(n =>
        {
            if (n.tag == "Row")
            {
                n.GetComponent<Row>().obsList.ForEach(m => m.Pause());
            }
            else if (n.tag == "BigRow")
            {
                n.GetComponent<BigRow>().obsList.ForEach(m => m.Pause());
            }
        });
        //ボールを止める
        ballList.ForEach(n => n.Pause());

        if (show)
        {
            PauseUI.Instance.Show();
        }
    }

    /// <summary>
    /// Undoes Pause step for step; it does not close the pause screen.
    /// </summary>
    public void Resume()
    {
        if (tweenMoveRowBox != null) tweenMoveRowBox.Play();
        if (tweenPauseRowBox != null) tweenPauseRowBox.Play();
        if (tweenAddBall != null) tweenAddBall.Play();
        if (tweenBonusBall != null) tweenBonusBall.Play();

        bonusBall.Resume();

        pause = false;
        //行の障害物を動かす
        rowList.ForEach(n =>
        {
            if (n.tag == "Row")
            {
                n.GetComponent<Row>().obsList.ForEach(m => m.Resume());
            }
            else if (n.tag == "BigRow")
            {
                n.GetComponent<BigRow>().obsList.ForEach(m => m.Resume());
            }
        });
        //ボールを動かす
        ballList.ForEach(n => n.Resume());
    }

    /// <summary>
    /// Slides the HUD off-screen and shrinks obstacles and balls to zero for the exit animation. It
    /// also kills any running bonus, whose OnKill hides the label.
    /// </summary>
    public void Retry()
    {
        textCashPoint.text = GameManager.cashPoint.ToString("#,0");

        textWord1.rectTransform.DOAnchorPosX(-655, 0.5f).SetEase(Ease.InBack);
        textWord2.rectTransform.DOAnchorPosX(-678, 0.5f).SetEase(Ease.InBack);
        textScore.rectTransform.DOAnchorPosX(-600, 0.5f).SetEase(Ease.InBack);
        textLevel.rectTransform.DOAnchorPosX(-632, 0.5f).SetEase(Ease.InBack);
        levelSlider.transform.DOScaleX(0f, 0.5f).SetEase(Ease.OutCubic);
        textCashPoint.rectTransform.DOAnchorPosX(105, 0.5f).SetEase(Ease.OutBack);
        btnPause.image.rectTransform.DOAnchorPosX(1170f, 0.5f).SetEase(Ease.InBack);
        btnPause.interactable = false;

        bonusBall.SetActive(false);
        if (tweenBonusBall != null) tweenBonusBall.Kill();

        rowList.ForEach(n =>
        {
            if (n.tag == "Row")
            {
                n.GetComponent<Row>().obsList.ForEach(m => m.gameObject.transform.DOScale(0f, 0.5f).SetEase(Ease.InBack));
            }
            else if (n.tag == "BigRow")
            {
                n.GetComponent<BigRow>().obsList.ForEach(m => m.gameObject.transform.DOScale(0f, 0.5f).SetEase(Ease.InBack));
            }
        });

        ballList.ForEach(n =>
        {
            n.gameObject.transform.DOScale(0f, 0.5f).SetEase(Ease.InBack);
        });
    }

    /// <summary>
    /// Turns off the HUD, corners, bonus button and every row at once, with no animation.
    /// </summary>
    public void Hide()
    {
        textWord1.SetActive(false);
        textWord2.SetActive(false);
        textScore.SetActive(false);
        textLevel.SetActive(false);
        textCashPoint.SetActive(false);
        btnPause.SetActive(false);
        levelSlider.SetActive(false);
        rightCorner.SetActive(false);
        leftCorner.SetActive(false);
        bonusBall.SetActive(false);
        if (tweenBonusBall != null) tweenBonusBall.Kill();

        rowList.ForEach(n => n.gameObject.SetActive(false));
    }

    /// <summary>
    /// When the app is sent to the background during live play, the game pauses and shows the pause
    /// screen. This is skipped before start, after game over and during the bonus ad.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        if (pause == true && start == true && gameOver == false && bonus == false)
        {
            Pause(true);
        }
    }

    /// <summary>
    /// A touch's fingerId and its screen position at TouchPhase.Began, which Update uses for the
    /// touch's whole life.
    /// </summary>
    private class Finger
    {
        public int Id;
        public Vector2 Position;
    }

    private List<Finger> fingerList = new List<Finger>();
}
