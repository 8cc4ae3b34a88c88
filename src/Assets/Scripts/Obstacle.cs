/*
 * Drives one pooled block or item on the canvas. SetUp resets it, picks a collider by name and
 * size class, and sets hit points and colour. It must run after Awake has cached the child objects
 * and before any contact, since it sets the parent and the collider. Ball collisions subtract the
 * ball's power, add score and play feedback; at zero, Dead drops the collider and asks the parent
 * Row or BigRow to remove it. Trigger contacts apply pickups to the ball or stage, or end the game
 * when a non-item reaches the DangerLine.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using KoganeUnityLib;

using DG.Tweening;
using DG.Tweening.Core;

public class Obstacle : MonoBehaviour
{
    /// <summary>
    /// Child Text under the image that shows the remaining hit points; it is blank for items.
    /// </summary>
    Text textHp;

    public ObstacleParameter.Name obsName;
    public ObstacleParameter.Type obsType;

    /// <summary>
    /// Looping spin from SlowSpin or QuickSpin; null until one runs, and Reset, Dead and
    /// ContinueBreak kill it.
    /// </summary>
    private Sequence spinSequence;

    /// <summary>
    /// Goes below zero when damage exceeds it; only a value of 0 or less is treated as dead.
    /// </summary>
    public int hitPoint { get; private set; }
    /// <summary>
    /// Set in SetUp. LevelUp does not change it, and a Ball hit first clamps hitPoint down to it.
    /// </summary>
    public int maxHitPoint { get; private set; }

    public bool dead { get; private set; }

    public Image image { get;private set; }

    public RectTransform rect { get; private set; }

    /// <summary>
    /// 体力に応じて色を変える
    /// </summary>
    readonly Color[] baseColor = 
    {
        ColorUtils.ToRGB(0xFF9800),
        ColorUtils.ToRGB(0xC6FF00),
        ColorUtils.ToRGB(0x00E676),
        ColorUtils.ToRGB(0x00B0FF),
        ColorUtils.ToRGB(0x7C00FF),
        ColorUtils.ToRGB(0xF50057)
    };

    /// <summary>
    /// hp -> color
    /// </summary>
    /// <param name="hp"></param>
    /// <returns></returns>
    Color hpColor(int hp)
    {
        // Bands of 25 repeat the same palette: range = floor((hp - 1) / 25), so hp 27 gives range
        // 1 and is coloured like hp 2; hp of 0 or below gives range 0.
        int range = hp <= 0 ? 0 : Mathf.FloorToInt((hp - 1) / 25f);

        Color color = Color.white;

        // Five sub-bands, 1-5, 6-10, 11-15, 16-20 and 21-25 (offset by 25 × range), each blend two
        // neighbouring baseColor entries. Example: hp 27 falls in 26-30, InverseLerp(26, 30, 27) =
        // 0.25, a quarter of the way from baseColor[0] to baseColor[1]; hp 25 gives baseColor[5]
        // and hp 26 drops back to baseColor[0].
        if (hp >= 1 + 25 * range && hp <= 5 + 25 * range)
        {
            int min = 1 + (25 * range);
            int max = 5 + (25 * range);
            var ratio = Mathf.InverseLerp(min, max, hp);

            color = Color.Lerp(baseColor[0], baseColor[1], ratio);
        }
        else if (hp > 5 + 25 * range && hp <= 10 + 25 * range)
        {
            int min = 5 + (25 * range);
            int max = 10 + (25 * range);
            var ratio = Mathf.InverseLerp(min, max, hp);

            color = Color.Lerp(baseColor[1], baseColor[2], ratio);
        }
        else if (hp > 10 + 25 * range && hp <= 15 + 25 * range)
        {
            int min = 10 + (25 * range);
            int max = 15 + (25 * range);
            var ratio = Mathf.InverseLerp(min, max, hp);

            color = Color.Lerp(baseColor[2], baseColor[3], ratio);
        }
        else if (hp > 15 + 25 * range && hp <= 20 + 25 * range)
        {
            int min = 15 + (25 * range);
            int max = 20 + (25 * range);
            var ratio = Mathf.InverseLerp(min, max, hp);

            color = Color.Lerp(baseColor[3], baseColor[4], ratio);
        }
        else if (hp > 20 + 25 * range && hp <= 25 + 25 * range)
        {
            int min = 20 + (25 * range);
            int max = 25 + (25 * range);
            var ratio = Mathf.InverseLerp(min, max, hp);

            color = Color.Lerp(baseColor[4], baseColor[5], ratio);
        }

        // No band matches hp of 0 or less, so that stays white.
        return color;
    }

    #region 例外処理

    /// <summary>
    /// itemかどうか (ball次第で攻撃できる)
    /// </summary>
    public bool item { get => obsType == ObstacleParameter.Type.Item; }
    /// <summary>
    /// big画かどうか (サイズがでかい)
    /// </summary>
    public bool big { get => obsType == ObstacleParameter.Type.Enemyx2; }

    /// <summary>
    /// itemのうちでもダイヤかどうか
    /// </summary>
    bool diamond
    {
        // True for both diamond kinds. Diamonds get the fixed diamondHp, lose one point per hit
        // and keep a solid collider.
        get => obsName == ObstacleParameter.Name.Diamond || obsName == ObstacleParameter.Name.SpecialDiamond;
    }

    /// <summary>
    /// Shared by every Obstacle. While it is true, the next Diamond passed to SetUp becomes a
    /// SpecialDiamond and clears it, so one upgrade happens each time something sets it true.
    /// </summary>
    public static bool specialDiamond { get; set; } = true;

    #endregion

    #region Particle

    public ParticleSystem linePs { get; private set; }
    public ParticleSystem circlePs { get; private set; }

    #endregion

    /// <summary>
    /// 各体力での加算スコア
    /// </summary>
    const int itemHp = 1;
    /// <summary>
    /// Diamonds need three hits, since each hit removes one point.
    /// </summary>
    const int diamondHp = 3;

    /// <summary>
    /// Keys 1, 5 and 10 all map to specialDiamondCashPoint. A plain Diamond's cash per hit comes
    /// from ProbabilityCalclator.DetermineFromDict over this table.
    /// </summary>
    Dictionary<int, int> randomDiamondCashDict = new Dictionary<int, int>
    {
        {itemHp, specialDiamondCashPoint },
        {itemHp * 5, specialDiamondCashPoint },
        {itemHp * 10, specialDiamondCashPoint },
    };

    /// <summary>
    /// specialダイヤの特別スコア
    /// </summary>
    const int specialDiamondCashPoint = 100;

    /// <summary>
    /// Used as the GameObject tag and as the name given back on Reset and Dead.
    /// </summary>
    public const string tagName = "Obstacle";

    Canvas mainCanvas
    {
        // Needs StageController.Instance to exist whenever a popup, an icon or screenPosition is
        // used.
        get => StageController.Instance.mainCanvas;
    }

    /// <summary>
    /// Children are found by name: the root needs Image, Line and Circle, and the text sits under
    /// the image. If Transform.Find finds nothing, the GetComponent call that follows throws.
    /// </summary>
    void Awake()
    {
        gameObject.tag = tagName;

        rect = GetComponent<RectTransform>();
        image = transform.Find("Image").GetComponent<Image>();
        textHp = image.Find("Text").GetComponent<Text>();

        linePs = transform.Find("Line").GetComponent<ParticleSystem>();
        circlePs = transform.Find("Circle").GetComponent<ParticleSystem>();
    }

    void Start()
    {

    }

    /// <summary>
    /// ポップアップを表示する画面上の位置
    /// </summary>
    public Vector2 screenPosition
    {
        // Converts the world position through the main canvas and Camera.main; AddPopUpText and
        // AddTimerIcon use it as an anchoredPosition on that canvas.
        get => transform.position.ToScreenPositionCaseScreenSpaceCamera(mainCanvas, Camera.main);
    }

    void Update()
    {
        
    }

    /// <summary>
    /// ゆっくり回転
    /// </summary>
    void SlowSpin()
    {
        var duration = 2f;

        // A coin flip picks the spin direction.
        var flag = ProbabilityCalclator.DetectFromPercent(50);

        spinSequence = DOTween.Sequence();
        spinSequence.Append(transform.DORotate(new Vector3(0, 0, flag ? -360 : 360), duration, RotateMode.LocalAxisAdd).SetEase(Ease.Linear));
        // The text turns the opposite way over the same linear duration, cancelling the root's
        // turn so the number stays upright.
        spinSequence.Join(textHp.transform.DOLocalRotate(new Vector3(0, 0, flag ? 360 : -360), duration, RotateMode.LocalAxisAdd).SetEase(Ease.Linear));
        // With -1 the sequence loops forever, so it must be killed before the object is reused or
        // removed.
        spinSequence.SetLoops(-1);
    }

    /// <summary>
    /// ちょっとはやく回転
    /// </summary>
    void QuickSpin()
    {
        var duration = 1f;
        var delay = 1.5f;

        // Flips the image once around Y after a 1.5 s pause with OutCubic easing, and repeats
        // without end; only the image turns, not the root that holds the collider.
        spinSequence = DOTween.Sequence()
            .Append(image.transform.DOLocalRotate(new Vector3(0, 360, 0), duration, RotateMode.LocalAxisAdd).SetEase(Ease.OutCubic).SetDelay(delay))
            .SetLoops(-1);
    }

    /// <summary>
    /// プールに登録する時にリセットする
    /// </summary>
    void Reset()
    {
        // Kills any spin left from the previous use, so two loops never drive the same transforms.
        if (spinSequence != null)
        {
            spinSequence.Kill();
        }

        image.transform.SetLocalScale(1f, 1f);
        // The root pops in from scale 0 to 1 over 0.65 s with an OutBack overshoot.
        transform.SetLocalScale(0f, 0f);
        transform.DOScale(1f, 0.65f).SetEase(Ease.OutBack);
        // Positions and rotations are zeroed because Vibration, SlowSpin and QuickSpin leave them
        // changed.
        image.transform.localPosition = new Vector2(0, 0);
        textHp.rectTransform.anchoredPosition = new Vector2(0, 0);
        transform.eulerAngles = new Vector3(0, 0, 0);
        image.transform.eulerAngles = new Vector3(0, 0, 0);
        textHp.transform.eulerAngles = new Vector3(0, 0, 0);
        // The old collider goes so that SetUp can add one matching the new shape.
        DestroyCollider();
        name = tagName;
    }

    void DestroyCollider()
    {
        // Only the first collider kind found is removed, checked in the order Box, Circle,
        // Polygon.
        if(gameObject.HasComponent<BoxCollider2D>())
        {
            gameObject.RemoveComponents<BoxCollider2D>();
        }
        else if (gameObject.HasComponent<CircleCollider2D>())
        {
            gameObject.RemoveComponents<CircleCollider2D>();
        }
        else if (gameObject.HasComponent<PolygonCollider2D>())
        {
            gameObject.RemoveComponents<PolygonCollider2D>();
        }
    }

    /// <summary>
    /// プールから取り出す時に物理情報を組み込む
    /// </summary>
    /// <param name="hp"></param>
    /// <param name="name"></param>
    /// <param name="type"></param>
    /// <param name="sprite"></param>
    public void SetUp(int hp, ObstacleParameter.Name name, ObstacleParameter.Type type, Sprite sprite)
    {
        // Reset must come first: it kills old tweens and colliders before this call adds new ones.
        Reset();

        // Kept for Dead and ItemBreak, which choose Row or BigRow by this parent's tag.
        parent = this.GetParent().gameObject;

        obsType = type;

        // Example: with the shared flag true, a Diamond request becomes a SpecialDiamond with that
        // entry's sprite, ignoring the passed sprite; later Diamonds stay plain while the flag is
        // false.
        if (name == ObstacleParameter.Name.Diamond && specialDiamond)
        {
            obsName = ObstacleParameter.Name.SpecialDiamond;
            image.sprite = GameManager.Instance.obstacleParameter.SpecialDiamond.Sprite;
            specialDiamond = false;
        }
        else
        {
            obsName = name;
            image.sprite = sprite;
        }

        // base.name is needed because the parameter called name hides Component.name.
        base.name = obsName.ToString();

        Collider2D coll = null;

        // Each builder adds one collider and records it in coll for the material and trigger
        // settings below.
        Action<float> squareCollider= (size) => {
            gameObject.AddComponent<BoxCollider2D>().size = new Vector2(size, size);
            coll = GetComponent<BoxCollider2D>();
        };

        Action<float> circleCollider = (rad) => {
            gameObject.AddComponent<CircleCollider2D>().radius = rad;
            coll = GetComponent<CircleCollider2D>();
        };

        Action triangleCollider = () => {
            var poly = gameObject.AddComponent<PolygonCollider2D>();

            // Triangle vertices in local units; the big triangle uses about twice these values,
            // matching the doubled sizes of the other big shapes.
            var points = new Vector2[] { new Vector2(0f, 44f), new Vector2(-38.5f, -22.1f), new Vector2(38.5f, -22.1f) };
            poly.SetPath(0, points);

            coll = poly;
        };

        Action bigTriangleCollider = () => {
            var poly = gameObject.AddComponent<PolygonCollider2D>();

            var points = new Vector2[] { new Vector2(0f, 87.5f), new Vector2(-77.3f, -44.4f), new Vector2(77.3f, -44.4f) };
            poly.SetPath(0, points);

            coll = poly;
        };

        // Big obstacles double the small sizes: square 65 becomes 130 and circle radius 37.5
        // becomes 75. Bumper has a case only among the small shapes.
        if(!big)
        {
            switch (obsName)
            {
                case ObstacleParameter.Name.Square:
                    squareCollider.Invoke(65);
                    break;
                case ObstacleParameter.Name.Circle:
                    circleCollider.Invoke(37.5f);
                    break;
                case ObstacleParameter.Name.Triangle:
                    triangleCollider.Invoke();
                    break;
                case ObstacleParameter.Name.SpinSquare:
                    squareCollider.Invoke(65);
                    SlowSpin();
                    break;
                case ObstacleParameter.Name.SpinTriangle:
                    triangleCollider.Invoke();
                    SlowSpin();
                    break;
                case ObstacleParameter.Name.Bumper:
                    circleCollider.Invoke(34.5f);
                    break;
            }
        }
        else
        {
            switch (obsName)
            {
                case ObstacleParameter.Name.Square:
                    squareCollider.Invoke(130);
                    break;
                case ObstacleParameter.Name.Circle:
                    circleCollider.Invoke(75);
                    break;
                case ObstacleParameter.Name.Triangle:
                    bigTriangleCollider.Invoke();
                    break;
                case ObstacleParameter.Name.SpinSquare:
                    squareCollider.Invoke(130);
                    SlowSpin();
                    break;
                case ObstacleParameter.Name.SpinTriangle:
                    bigTriangleCollider.Invoke();
                    SlowSpin();
                    break;
            }
        }

        // Every item shape is a circle; each item except the two diamonds also gets QuickSpin.
        if (item)
        {
            switch (obsName)
            {
                case ObstacleParameter.Name.Diamond:
                    circleCollider.Invoke(25f);
                    break;
                case ObstacleParameter.Name.SpecialDiamond:
                    circleCollider.Invoke(35f);
                    break;
                case ObstacleParameter.Name.Plus:
                    QuickSpin();
                    circleCollider.Invoke(20.5f);
                    break;
                case ObstacleParameter.Name.PowerUp:
                    QuickSpin();
                    circleCollider.Invoke(20.5f);
                    break;
                case ObstacleParameter.Name.Stop:
                    QuickSpin();
                    circleCollider.Invoke(20.5f);
                    break;
                case ObstacleParameter.Name.ScallUp:
                    QuickSpin();
                    circleCollider.Invoke(20.5f);
                    break;
                case ObstacleParameter.Name.BaseUp:
                    QuickSpin();
                    circleCollider.Invoke(20.5f);
                    break;
            }
        }

        // Needs one of the cases above to have added a collider. material[1] is used for Bumper
        // and material[0] for everything else, so the array needs two entries.
        coll.sharedMaterial = obsName == ObstacleParameter.Name.Bumper ? material[1] : material[0];

        //体力に数値を割り当てる
        //ダイヤは一定値
        if (item == false)
        {
            // Non-items take hp from the caller and set the maximum to match.
            hitPoint = hp;
            maxHitPoint = hp;
        }
        else
        {
            // Items ignore hp: diamonds get 3 and other items get 1.
            hitPoint = diamond ? diamondHp : itemHp;
            maxHitPoint = diamond ? diamondHp : itemHp;

            //ダイヤ以外のアイテムは触れたら消えるので、triggerをonにする
            coll.isTrigger = diamond ? false : true;
        }
       
        // Colour and text are refreshed once hitPoint is final.
        ChangeColor();
    }

    /// <summary>
    /// Physics materials for the collider: index 0 is the normal one and index 1 is for Bumper.
    /// </summary>
    public UnityEngine.PhysicsMaterial2D[] material;

    void Dead()
    {
        // Forced to 0 so later Ball collisions are ignored, even when this is called from a
        // trigger with points left.
        hitPoint = 0;

        // Removing the collider stops further contacts while the death effect plays.
        DestroyCollider();

        name = tagName;

        // Stops tweens on the image, such as a Vibration punch; the spin sequence is killed
        // separately.
        image.transform.DOKill(false);

        if (spinSequence != null)
        {
            spinSequence.Kill();
        }

        // There are three outcomes. Blocks burst with particles and leave the row after 0.25 s,
        // diamonds spray five particles and leave at once, and other items fade out through
        // ItemBreak.
        if (item == false)
        {
            linePs.Play();
            circlePs.Play();

            image.transform.SetLocalScale(0f, 0f);

            if (parent.tag == "Row")
            {
                parent.GetComponent<Row>().RemoveObsList(this, 0.25f);
            }
            else if (parent.tag == "BigRow")
            {
                parent.GetComponent<BigRow>().RemoveObsList(this, 0.25f);
            }
        }
        else if (diamond)
        {
            //diamond
            AddDiamondParticle(5);
            image.transform.SetLocalScale(0f, 0f);

            if (parent.tag == "Row")
            {
                parent.GetComponent<Row>().RemoveObsList(this, 0f);
            }
            else if (parent.tag == "BigRow")
            {
                parent.GetComponent<BigRow>().RemoveObsList(this, 0f);
            }
        }
        else
        {
            //itembreak
            ItemBreak();
        }
    }

    /// <summary>
    /// Runs the block-death effects of Dead but never calls RemoveObsList, so taking the obstacle
    /// out of its row is left to the caller.
    /// </summary>
    public void ContinueBreak()
    {
        hitPoint = 0;

        DestroyCollider();

        name = tagName;

        image.transform.DOKill(false);

        if (spinSequence != null)
        {
            spinSequence.Kill();
        }

        linePs.Play();
        circlePs.Play();

        image.transform.SetLocalScale(0f, 0f);
    }

    /// <summary>
    /// Set in SetUp; Dead and ItemBreak need it.
    /// </summary>
    GameObject parent;

    void ChangeColor()
    {
        // Items and Bumpers stay white; only other blocks take their colour from hpColor.
        image.color = item ? Color.white : obsName == ObstacleParameter.Name.Bumper ? Color.white : hpColor(hitPoint);
        // Items show no number.
        textHp.text = item ? null : hitPoint.ToString();
    }

    /// <summary>
    /// Raises the current points without touching maxHitPoint. Example: with a maximum of 10,
    /// LevelUp(15) shows 15, but the next Ball hit clamps it to 10 before subtracting.
    /// </summary>
    public void LevelUp(int hp)
    {
        hitPoint = hp;

        ChangeColor();
    }

    public void Pause()
    {
        // Null until a spin has been created, hence the check.
        if(spinSequence != null)
        {
            spinSequence.Pause();
        }
    }

    public void Resume()
    {
        if(spinSequence != null)
        {
            spinSequence.Play();
        }
    }

    void Vibration(Vector2 p1)
    {
        Pause();

        var p = (Vector2)transform.position;

        float dx = p.x - p1.x;
        float dy = p.y - p1.y;

        // Gives the angle from the contact point to the obstacle; its cosine and sine rebuild a
        // unit vector scaled to 20. Example: a ball directly to the left gives 0°, so the image
        // punches 20 units right, away from the ball.
        float deg = Mathf.Atan2(dy, dx) * Mathf.Rad2Deg;

        var maxVibrateNum = 20f;

        Vector2 dir = new Vector2(Mathf.Cos(deg * Mathf.Deg2Rad) * maxVibrateNum, Mathf.Sin(deg * Mathf.Deg2Rad) * maxVibrateNum);

        // The punch lasts 0.1 s with a vibrato of 0.
        image.transform.DOPunchPosition(dir, 0.1f, 0)
            .OnComplete(() => {
                //addscore の後
                image.transform.localPosition = new Vector2(0, 0);
                // The spin resumes only if the obstacle is still alive.
                if (hitPoint > 0) { Resume(); }
            });
    }

    void OnCollisionEnter2D(Collision2D other)
    {
        if (other.gameObject.tag == "Ball")
        {
            // Dead obstacles ignore further contacts until SetUp runs again.
            if (hitPoint <= 0) return;

            var ball = other.gameObject.GetComponent<Ball>();

            //TapticEngine
            if (GameManager.taptic)
            {
                TapticPlugin.TapticManager.Impact(TapticPlugin.ImpactFeedback.Midium);
            }

            // The clamp removes any excess from LevelUp before damage is applied.
            if (hitPoint > maxHitPoint)
            {
                hitPoint = maxHitPoint;
            }

            if (diamond)
            {
                // Diamonds lose one point and add one to the score per hit, whatever the ball's
                // power.
                StageController.Instance.AddScore(1);
                hitPoint -= 1;
            }
            else
            {
                // Damage is basePowerPoint × powerUpPoint, but the score adds only what the block
                // had left. Example: damage 4 against 3 points adds 3 and leaves hitPoint at -1,
                // which leads to Dead.
                int add = hitPoint < Ball.basePowerPoint * ball.powerUpPoint ? 
                    hitPoint : Ball.basePowerPoint * ball.powerUpPoint;

                StageController.Instance.AddScore(add);
                hitPoint -= Ball.basePowerPoint * ball.powerUpPoint;
            }

            // Surviving hits play their own sound and feedback here; killing hits go to Dead.
            if (hitPoint > 0)
            {
                //bumperの特殊効果
                if (obsName == ObstacleParameter.Name.Bumper)
                {
                    var punch = new Vector2(0.5f, 0.5f);
                    // The Bumper punches its scale for 0.25 s and returns to scale 1 when the
                    // tween is killed.
                    image.transform.DOPunchScale(punch, 0.25f, 20, 1)
                        .OnKill(()=> { image.transform.localScale = new Vector2(1, 1); });

                    SoundManager.PlaySe(SoundManager.Se.BUMPER);
                    ChangeColor();
                }
                //itemの特殊効果
                else if (diamond)
                {
                    Vibration(other.transform.position);
                    SoundManager.PlaySe(SoundManager.Se.COIN);
                    AddDiamondParticle();
                }
                else
                {
                    Vibration(other.transform.position);
                    SoundManager.PlaySe(SoundManager.Se.ENEMY);
                    ChangeColor();
                }
            }
            else
            {
                Dead();
            }

            //diamondの時にはスコアを加算する
            if (diamond)
            {

                // Cash is paid on every diamond hit, including the last. A SpecialDiamond pays a
                // fixed specialDiamondCashPoint, and a plain Diamond pays a value drawn from
                // randomDiamondCashDict.
                int cash = obsName == ObstacleParameter.Name.Diamond ? ProbabilityCalclator.DetermineFromDict(randomDiamondCashDict) : specialDiamondCashPoint;
                AddPopUpText($"+{cash}", Color.white);
                StageController.Instance.AddCashPoint(cash);
            }

            //残っている時は上で鳴らしている
            if (obsName != ObstacleParameter.Name.Bumper)
            {
                // Killing hits on anything but a Bumper, diamonds included, play the ENEMY sound.
                // AddSpeed gets true only for a Bumper.
                if (hitPoint <= 0) SoundManager.PlaySe(SoundManager.Se.ENEMY);
                ball.AddSpeed(false);
            }
            else
            {
                if (hitPoint <= 0) SoundManager.PlaySe(SoundManager.Se.BUMPER);
                ball.AddSpeed(true);
            }
        }
    }

    void AddDiamondParticle(int count = 2)
    {
        // The prefab is loaded from Resources on every call. count caps its particles, 2 per
        // surviving diamond hit and 5 on death, and the instance is destroyed after 1.2 s.
        var prefab = Resources.Load("DiamondParticle") as GameObject;
        GameObject dia = Instantiate(prefab, transform.position, Quaternion.identity);
        ParticleSystem ps = dia.GetComponent<ParticleSystem>();
        var main = ps.main;
        main.maxParticles = count;
        ps.Play();
        Destroy(dia, 1.2f);
    }

    void AddPopUpText(string msg, Color color)
    {
        var prefab = Resources.Load("PopUpText") as GameObject;
        GameObject popText = Instantiate(prefab);
        // Parented without keeping its world position, so the anchoredPosition below is in canvas
        // space.
        popText.transform.SetParent(mainCanvas.transform, false);

        Text popUp = popText.GetComponent<Text>();
        popUp.rectTransform.anchoredPosition = screenPosition;

        popUp.text = msg;

        // The text rises 50 units and fades out over 1.3 s, and it is destroyed at that same
        // moment.
        popUp.rectTransform.DOLocalMoveY(50, 1.3f).SetRelative().SetEase(Ease.OutCubic);
        popUp.DOFade(0, 1.3f).SetEase(Ease.InCubic);

        Destroy(popText, 1.3f);
    }

    void AddTimerIcon()
    {
        var prefab = Resources.Load("TimerIcon") as GameObject;
        // The icon is placed over the obstacle on the main canvas; this method does not destroy
        // it.
        GameObject timer = Instantiate(prefab);

        timer.transform.SetParent(mainCanvas.transform, false);
        timer.GetComponent<RectTransform>().anchoredPosition = screenPosition;
    }

    //アイテムが壊れた時の処理
    void ItemBreak()
    {
        // The image grows to 1.1 while fading out over 0.4 s, and the parent removal uses the same
        // 0.4 s delay.
        image.transform.DOScale(1.1f, 0.4f).SetEase(Ease.OutCubic).OnStart(() => { image.DOFade(0, 0.4f); });

        if (parent.tag == "Row")
        {
            parent.GetComponent<Row>().RemoveObsList(this, 0.4f);
        }
        else if (parent.tag == "BigRow")
        {
            parent.GetComponent<BigRow>().RemoveObsList(this, 0.4f);
        }
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        //障害物が画面の下に来た時
        if (other.gameObject.tag == "DangerLine")
        {
            // A block reaching the line calls GameOver; an item is faded out instead.
            if (item == false)
            {
                StageController.Instance.GameOver();
            }
            else
            {
                //アイテムのときにも消す
                ItemBreak();
            }
        }
        //アイテムを取得した時
        else if (other.gameObject.tag == "Ball")
        {
            var ball = other.gameObject.GetComponent<Ball>();

            // Dead runs first and removes the collider, so the pickup fires once; the item's
            // effect is applied after it.
            Dead();

            switch (obsName)
            {
                case ObstacleParameter.Name.ScallUp:
                    SoundManager.PlaySe(SoundManager.Se.ITEM);
                    // Size-up applies only when the ball is not already scaled, and power-up only
                    // while it is below maxPowerUpPoint. The ITEM sound plays either way.
                    if (ball.scallUp == false)
                    {
                        ball.ScallUp();
                        AddPopUpText("+SIZE", Color.white);
                    }
                    break;
                case ObstacleParameter.Name.PowerUp:
                    SoundManager.PlaySe(SoundManager.Se.ITEM);
                    if(ball.powerUpPoint < Ball.maxPowerUpPoint)
                    {
                        ball.PowerUp();
                        AddPopUpText($"POWER x {ball.powerUpPoint}", Color.white);
                    }
                    break;
                case ObstacleParameter.Name.Plus:
                    // Plus, Stop and BaseUp always apply their effect and show a popup.
                    StageController.Instance.PlusBall(transform.position, ball);
                    SoundManager.PlaySe(SoundManager.Se.ITEM);
                    AddPopUpText("+BALL", Color.white);
                    break;
                case ObstacleParameter.Name.Stop:
                    StageController.Instance.PauseRow();
                    AddTimerIcon();
                    AddPopUpText("STOP", Color.white);
                    SoundManager.PlaySe(SoundManager.Se.ITEM);
                    break;
                case ObstacleParameter.Name.BaseUp:
                    Ball.BasePowerUp();
                    AddPopUpText("POWER UP", Color.white);
                    SoundManager.PlaySe(SoundManager.Se.ITEM);
                    break;
            }

            //TapticEngine
            if (GameManager.taptic)
            {
                TapticPlugin.TapticManager.Impact(TapticPlugin.ImpactFeedback.Midium);
            }
        }
    }
}
