// The two scenes and the prefabs, built as the game's scenes hold them, with the real classes of src/.
using NCMB;
using UiEffect;
using UnityEngine;
using UnityEngine.UI;
using static Build;

/// <summary>
/// Builds each scene and prefab with the Build helpers, wiring the components, private fields and
/// button handlers that the game scripts look up.
/// </summary>
static class Scenes
{
    public static void Register()
    {
        // Scene builders are registered by build index and name; Host loads index 0, so Title
        // comes up first.
        PlayerLoop.RegisterScene(0, "Title", Title);
        PlayerLoop.RegisterScene(1, "Stage", Stage);
        // Each prefab is registered as a function that builds it, not as a built object.
        Resources.RegisterPrefab("PopUpText", () => Go("PopUpText", null).Add<Text>().gameObject);
        Resources.RegisterPrefab("DiamondParticle", () => World("DiamondParticle", 0, 0).Add<ParticleSystem>().gameObject);
        Resources.RegisterPrefab("NCMBSettings", () => World("NCMBSettings", 0, 0).Add<NCMBSettings>().gameObject);
        Resources.RegisterPrefab("TimerIcon", () =>
        {
            var timer = Go("TimerIcon", null).Add<TimerIcon>();
            timer.circle = Image("circle", timer.transform);
            timer.icon = Image("icon", timer.transform);
            return timer.gameObject;
        });
        // GameManager.ShowReviewUI loads this prefab by name and reads ReviewUI from its root, so
        // that component has to stay on the root object.
        Resources.RegisterPrefab("ReviewUI", ReviewUIPrefab);
    }

    // what every scene holds: the camera, the background canvas and the main canvas
    static Transform Common()
    {
        var cam = World("MainCamera", 0, 0, "MainCamera");
        // At z -10 the camera faces the z 0 plane where World places objects. An orthographic size
        // of 6.67 shows 13.34 world units of height, which is 1334 canvas units at the 0.01 canvas
        // scale.
        cam.transform.position = new Vector3(0, 0, -10);
        cam.Add<Camera>().orthographicSize = 6.67f;
        cam.Add<MainCamera>();
        var bg = Canvas("CommonBg");
        Image("bg", bg.transform);
        bg.gameObject.Add<CommonBg>();
        // All scene UI is parented to this main canvas, whose transform is returned.
        return Canvas("Canvas").transform;
    }

    /// <summary>
    /// Only Title calls this, so Stage builds no managers of its own; GameManager keeps itself
    /// across scene loads with DontDestroyOnLoad.
    /// </summary>
    static void Managers()
    {
        World("GameManager", 0, 0).Add<GameManager>();
        World("SoundManager", 0, 0).Add<SoundManager>();
        World("AdBase", 0, 0).Add<AdBase>();
        World("AdBanner", 0, 0).Add<AdBanner>();
        World("AdInterstitial", 0, 0).Add<AdInterstitial>();
        World("AdVideo", 0, 0).Add<AdVideo>();
        World("RakutenManager", 0, 0).Add<RakutenManager>();
        World("LocalNotificationManager", 0, 0).Add<LocalNotificationManager>();
        var common = Canvas("CommonCanvas");
        var cc = common.gameObject.Add<CommonCanvas>();
        // The two wall images sit at x -420 and 420 on the common canvas.
        cc.walls = new[] { Image("wallLeft", common.transform, -420).gameObject, Image("wallRight", common.transform, 420).gameObject };
    }

    static GameObject Corner(string name, Transform parent, float x)
    {
        var corner = Go(name, parent, x, -560);
        // The flipper sprite is a world object re-parented under the UI corner, with its local
        // position kept at zero.
        var flipper = World("Flipper", 0, 0).Add<SpriteRenderer>();
        flipper.transform.SetParent(corner.transform, false);
        return corner;
    }

    static void Title()
    {
        Managers();
        var canvas = Common();
        World("Purchaser", 0, 0).Add<Purchaser>();
        var title = Go("TitleController", canvas);
        var tc = title.Add<TitleController>();
        // TitleController and its CanvasGroup share one GameObject.
        Set(tc, "canvasGroup", title.Add<CanvasGroup>());
        tc.textCashPoint = Text("textCashPoint", title.transform, "", 605, 520);
        tc.logo = Image("logo", title.transform, 0, 900);
        tc.ball = Image("ball", title.transform, 54, 900);
        tc.rightCorner = Corner("rightCorner", title.transform, 260);
        tc.leftCorner = Corner("leftCorner", title.transform, -260);
        // Handlers are passed as method names, so each string has to match a method on the target.
        tc.btnStart = Button("btnStart", title.transform, tc, "OnClickStart");
        tc.btnRanking = Button("btnRanking", title.transform, tc, "OnClickRanking");
        tc.btnShop = Button("btnShop", title.transform, tc, "OnClickShop");
        Image("Badge", tc.btnShop.transform);
        tc.btnNoAds = Button("btnNoAds", title.transform, tc, "OnClickNoAds");
        // topBtns holds four small buttons spaced 100 units apart, from x 0 to 300 inside it.
        tc.topBtns = Image("topBtns", title.transform, -805, 550);
        tc.btnSound = Button("btnSound", tc.topBtns.transform, tc, "OnClickSound");
        tc.btnTaptic = Button("btnTaptic", tc.topBtns.transform, tc, "OnClickTaptic", null, 100);
        tc.btnRestore = Button("btnRestore", tc.topBtns.transform, tc, "OnClickRestore", null, 200);
        tc.btnRakuten = Button("btnRakuten", tc.topBtns.transform, tc, "OnClickRakuten", null, 300);
        // btnRakuten carries a Badge image with a Text inside it.
        Text("Text", Image("Badge", tc.btnRakuten.transform).transform);
        // Index 0 is the on sprite and index 1 the off sprite.
        tc.soundImage = Sprites("sound_on", "sound_off");
        tc.tapticImage = Sprites("taptic_on", "taptic_off");
        SharedUI(canvas);
    }

    // the screens both scenes hold
    static void SharedUI(Transform canvas)
    {
        Ranking(canvas);
        Shop(canvas);
        Purchase(canvas);
        var effect = Go("EffectDiamond", canvas);
        // EffectDiamond.Show reads the ParticleSystem from its own object, so both components go
        // on the same GameObject.
        effect.Add<ParticleSystem>();
        effect.Add<EffectDiamond>();
    }

    static void Ranking(Transform canvas)
    {
        var ui = Ui<RankingUI>("RankingUI", canvas);
        var t = ui.transform;
        ui.btnClose = Button("btnClose", t, ui, "OnClickClose", null, -300, 560);
        // Both tabs call OnClickShow and differ only in the argument, Week or All.
        ui.btnWeek = Button("btnWeek", t, ui, "OnClickShow", "Week", -120, 380);
        ui.btnAll = Button("btnAll", t, ui, "OnClickShow", "All", 120, 380);
        ui.textHeading = Text("textHeading", t, "RANKING", 0, 470);
        ui.playCountBg = Image("playCountBg", t, 0, 300);
        Set(ui, "textPlayerCount", Text("textPlayerCount", ui.playCountBg.transform));
        ui.childHeading = Image("childHeading", t, 0, 230);
        ui.line = Image("line", t, 0, 210);
        var scroll = Image("scrollRect", t, 0, -150).gameObject.Add<ScrollRect>();
        Set(ui, "scrollRect", scroll);
        // Here Content sits directly under the ScrollRect with no Viewport between them, unlike
        // the shop views.
        var content = Go("Content", scroll.transform);
        Set(ui, "content", content);
        // childRank is a single 600 by 80 row whose icon, rank, name and score sit at x -250,
        // -250, -50 and 200; it is stored in a field.
        var child = Go("childRank", content.transform, 0, -50);
        ((RectTransform)child.transform).sizeDelta = new Vector2(600, 80);
        Image("Icon", child.transform, -250);
        Text("TextNum", child.transform, "", -250);
        Text("TextName", child.transform, "", -50);
        Text("TextScore", child.transform, "", 200);
        Set(ui, "childRank", child);
    }

    static void Shop(Transform canvas)
    {
        var ui = Ui<ItemShopUI>("ItemShopUI", canvas);
        var t = ui.transform;
        Set(ui, "btnClose", Button("btnClose", t, ui, "OnClickClose", null, -300, 560));
        // As in Ranking, both tabs share OnClickShow, with Ball or Flipper as the argument.
        Set(ui, "btnBall", Button("btnBall", t, ui, "OnClickShow", "Ball", -120, 380));
        Set(ui, "btnFlipper", Button("btnFlipper", t, ui, "OnClickShow", "Flipper", 120, 380));
        ui.textCashPoint = Text("textCashPoint", t, "", 250, 560);
        Image("Icon", ui.textCashPoint.transform, -60);
        ui.textHeading = Text("textHeading", t, "SHOP", 0, 470);
        // videoRewardText is a child of the reward button itself.
        var video = Button("btnVideoReward", t, ui, "OnClickVideoReward", null, 0, -560);
        Set(ui, "btnVideoReward", video);
        ui.videoRewardText = Text("videoRewardText", video.transform);
        ui.line = Image("line", t, 0, 330);
        // Each scroll view gets a Viewport with a Content inside and is stored in the field of the
        // same name.
        foreach (var view in new[] { "ballScrollView", "flipperScrollView" })
        {
            var scroll = Image(view, t, 0, -100).gameObject.Add<ScrollRect>();
            Go("Content", Go("Viewport", scroll.transform).transform, 0, 0);
            Set(ui, view, scroll);
        }
        Set(ui, "btnItemPrefab", PlayerLoop.BuildPrefab(() =>
        {
            // The item button is built with no target, so it has no listener until BtnItem exists;
            // after that, onClick is wired to BtnItem.OnClick on the same object.
            var item = Button("btnItemPrefab", null, null, null, null, 0, 150);
            var btn = item.gameObject.Add<BtnItem>();
            item.onClick.AddPersistentListener(btn, "OnClick");
            ((RectTransform)item.transform).sizeDelta = new Vector2(180, 200);
            // TextCost and TextName share the position (0, -70).
            Text("TextCost", item.transform, "", 0, -70);
            Text("TextName", item.transform, "", 0, -70);
            btn.ball = Image("Ball", item.transform);
            btn.flipper = Image("Flipper", item.transform);
            // Index 0 is the selected frame and index 1 the normal one.
            btn.btnSprite = Sprites("btn_item_selected", "btn_item");
            return item.gameObject;
        }));
    }

    static void Purchase(Transform canvas)
    {
        var ui = Ui<ItemPurchaseUI>("ItemPurchaseUI", canvas);
        // The root carries a fully transparent Image of its own.
        ui.gameObject.Add<Image>().color = new Color(0, 0, 0, 0);
        ui.bg = Image("bg", ui.transform);
        ui.itemBg = Image("itemBg", ui.bg.transform, 0, 100);
        Set(ui, "ball", Image("ball", ui.itemBg.transform));
        Set(ui, "flipper", Image("flipper", ui.itemBg.transform));
        Set(ui, "textItem", Text("textItem", ui.bg.transform, "", 0, -40));
        Set(ui, "textCostPoint", Text("textCostPoint", ui.bg.transform, "", 0, -100));
        // btnPurchase and btnClose are stored in no field; they are reached only through their
        // handlers or by name.
        Button("btnPurchase", ui.bg.transform, ui, "OnClickPurchase", null, 0, -200);
        Button("btnClose", ui.bg.transform, ui, "OnClickClose", null, 220, 250);
        ui.effectConfetti = Confetti();
    }

    /// <summary>
    /// Each call builds a separate confetti prefab, so Purchase and RankIn do not share one.
    /// </summary>
    static GameObject Confetti() => PlayerLoop.BuildPrefab(() => World("effectConfetti", 0, 0).Add<ParticleSystem>().gameObject);

    static GameObject ReviewUIPrefab()
    {
        // ReviewUI is its own 0.01-scaled canvas, not a child of a scene's main canvas. It starts
        // at alpha 0, with bg and every page button collapsed to zero scale.
        var root = Canvas("ReviewUI");
        var ui = root.gameObject.Add<ReviewUI>();
        ui.canvasGroup = root.gameObject.Add<CanvasGroup>();
        ui.canvasGroup.alpha = 0;
        ui.ui = Image("ui", ui.transform);
        ui.bg = Image("bg", ui.transform).Scale(0, 0);
        ui.textWord = Text("textWord", ui.bg.transform, "", 0, 100);
        ui.gradientAlpha = ui.textWord.gameObject.Add<GradientAlpha>();
        // Page makes one button for each name and argument pair, all calling the same handler, in
        // the given order; page 1 yields Good, Normal and Bad, and each passes its own name.
        Button[] Page(string handler, params (string name, string arg)[] buttons) => System.Array.ConvertAll(buttons, b =>
        {
            var button = Button(b.name, ui.bg.transform, ui, handler, b.arg).Scale(0, 0);
            Text("Text", button.transform);
            return button;
        });
        ui.page1Btns = Page("OnClickPage1", ("Good", "Good"), ("Normal", "Normal"), ("Bad", "Bad"));
        // Pages 2 and 3 pass the same Yes and No arguments under distinct names, Yes1 and Yes2,
        // No1 and No2, so a click by name reaches the buttons of one page only.
        ui.page2Btns = Page("OnClickPage2", ("Yes1", "Yes"), ("No1", "No"));
        ui.page3Btns = Page("OnClickPage3", ("Yes2", "Yes"), ("No2", "No"));
        return root.gameObject;
    }

    // ---------------- stage ----------------
    static void Stage()
    {
        var canvas = Common();
        var sc = Go("StageController", canvas).Add<StageController>();
        // mainCanvas is the Canvas component on the transform that Common returns.
        sc.mainCanvas = canvas.GetComponent<Canvas>();
        var t = sc.transform;
        // Here the corners are plain images, not the Corner objects with flipper sprites used on
        // the title.
        sc.rightCorner = Image("rightCorner", t, 300, -560).gameObject;
        sc.leftCorner = Image("leftCorner", t, -300, -560).gameObject;
        // At x 1.3 and -1.3 the sign sets each Flipper's direction in Awake: the right one gets -1
        // and the left one 1.
        Set(sc, "rightFlipper", Flipper("rightFlipper", 1.3f));
        Set(sc, "leftFlipper", Flipper("leftFlipper", -1.3f));
        // Positions are in canvas units: side walls at x 385 and -385 land at 3.85 and -3.85 world
        // units after the 0.01 canvas scale, and each is sized 1334 units tall.
        Set(sc, "topCollider", Wall("topCollider", t, 0, 640, 750, 20));
        Set(sc, "rightCollider", Wall("rightCollider", t, 385, 0, 20, 1334));
        Set(sc, "leftCollider", Wall("leftCollider", t, -385, 0, 20, 1334));
        // rowArea is at y 667, and rowBox sits 500 units above it.
        var rowArea = Go("rowArea", t, 0, 667);
        sc.rowBox = (RectTransform)Go("rowBox", rowArea.transform, 0, 500).transform;
        // DangerLine is a trigger at world y -3.6; BallDead at -7 lies just below the visible
        // bottom edge at -6.67.
        World("DangerLine", 0, -3.6f, "DangerLine").Add<BoxCollider2D>().isTrigger = true;
        World("BallDead", 0, -7f, "BallDead").Add<BoxCollider2D>();
        // The ball and row prefabs are built once here and handed to StageController.
        sc.ballPrefab = PlayerLoop.BuildPrefab(BallPrefab);
        sc.rowPrefab = PlayerLoop.BuildPrefab(RowPrefab);
        sc.bigRowPrefab = PlayerLoop.BuildPrefab(BigRowPrefab);
        Set(sc, "textScore", Text("textScore", t, "", -600, 517));
        Set(sc, "textCashPoint", Text("textCashPoint", t, "", 105, 520));
        Set(sc, "textLevel", Text("textLevel", t, "", -632, 473));
        sc.textWord1 = Text("textWord1", t, "SCORE", -655, 525);
        sc.textWord2 = Text("textWord2", t, "LEVEL", -678, 470);
        sc.btnPause = Button("btnPause", t, sc, "OnClickPause", null, 1170, 520);
        var slider = Go("levelSlider", t, 0, 420);
        // The level slider starts with zero x scale, so it is collapsed until something scales it
        // back up.
        slider.transform.localScale = new Vector3(0, 1, 1);
        var ls = slider.Add<LevelSlider>();
        ls.slider = slider.Add<Slider>();
        Set(sc, "levelSlider", ls);
        var bonus = Button("bonusBall", t, sc, "OnClickBonusBall", null, -475, -200);
        sc.bonusBall = bonus.gameObject.Add<BtnBonusBall>();
        sc.bonusBall.textCount = Text("textCount", bonus.transform);
        // BONUS starts collapsed at zero scale.
        sc.textBonus = Text("textBonus", t, "BONUS", 0, 200).Scale(0, 0);

        // DangerArea.Awake fetches its CanvasGroup and hides through it, so the CanvasGroup is
        // added before DangerArea.
        var danger = Go("DangerArea", canvas, 0, -360);
        danger.Add<CanvasGroup>();
        danger.Add<DangerArea>();
        Text("Text", danger.transform, "DANGER");

        Pause(canvas);
        Continue(canvas);
        Result(canvas);
        RankIn(canvas);
        SharedUI(canvas);
    }

    /// <summary>
    /// Flipper.Awake reads the Rigidbody2D from its own object, so the body is added first; both
    /// flippers sit at world y -4.6.
    /// </summary>
    static Flipper Flipper(string name, float x)
    {
        var go = World(name, x, -4.6f);
        go.Add<Rigidbody2D>();
        var f = go.Add<Flipper>();
        f.sr = go.Add<SpriteRenderer>();
        f.coll = go.Add<PolygonCollider2D>();
        return f;
    }

    static BoxCollider2D Wall(string name, Transform parent, float x, float y, float w, float h)
    {
        var go = Go(name, parent, x, y);
        ((RectTransform)go.transform).sizeDelta = new Vector2(w, h);
        // The collider goes on a RectTransform object sized w by h in canvas units.
        return go.Add<BoxCollider2D>();
    }

    static GameObject BallPrefab()
    {
        var go = World("Ball", 0, 0);
        // Balls start at zero scale.
        go.transform.localScale = Vector3.zero;
        var ball = go.Add<Ball>();
        ball.coll = go.Add<CircleCollider2D>();
        ball.rb = go.Add<Rigidbody2D>();
        ball.sprite = go.Add<SpriteRenderer>();
        ball.trailRenderer = go.Add<TrailRenderer>();
        // popEffect and fireEffect are child particle systems under the ball.
        ball.popEffect = Particles("popEffect", go.transform);
        ball.fireEffect = Particles("fireEffect", go.transform);
        return go;
    }

    static Obstacle ObstacleAt(Transform parent, float x, float y)
    {
        var go = Go("Obstacle", parent, x, y);
        // Each obstacle holds an Image with a Text inside, plus Line and Circle particle children.
        Text("Text", Image("Image", go.transform).transform);
        Particles("Line", go.transform);
        Particles("Circle", go.transform);
        var obstacle = go.Add<Obstacle>();
        // Material 0 has bounciness 0.5; material 1, named Bumper, has 1.5, so a ball leaves it
        // faster than it arrived.
        obstacle.material = new[] { new PhysicsMaterial2D("Obstacle") { bounciness = 0.5f }, new PhysicsMaterial2D("Bumper") { bounciness = 1.5f } };
        return obstacle;
    }

    static GameObject RowPrefab()
    {
        var go = Go("Row", null);
        // The row prefab is stored inactive.
        go.SetActive(false);
        // Five obstacles sit 88 units apart, at x -176, -88, 0, 88 and 176.
        go.Add<Row>().obstacles = System.Array.ConvertAll(new[] { -176f, -88f, 0f, 88f, 176f }, x => ObstacleAt(go.transform, x, 0));
        return go;
    }

    static GameObject BigRowPrefab()
    {
        var go = Go("BigRow", null);
        var row = go.Add<BigRow>();
        row.bigObstacle = ObstacleAt(go.transform, 0, 0);
        // The three upper obstacles share (0, 44) and the three lower ones share (0, -44).
        row.upObstacle = new[] { ObstacleAt(go.transform, 0, 44), ObstacleAt(go.transform, 0, 44), ObstacleAt(go.transform, 0, 44) };
        row.downObstacle = new[] { ObstacleAt(go.transform, 0, -44), ObstacleAt(go.transform, 0, -44), ObstacleAt(go.transform, 0, -44) };
        return go;
    }

    static void Pause(Transform canvas)
    {
        var ui = Ui<PauseUI>("PauseUI", canvas);
        ui.ui = Image("ui", ui.transform);
        ui.bg = Image("bg", ui.transform);
        ui.textWord = Text("textWord", ui.bg.transform, "PAUSE", 0, 200);
        // In Pause, GradientAlpha goes on the PAUSE text.
        ui.gradientAlpha = ui.textWord.gameObject.Add<GradientAlpha>();
        ui.btnResume = Button("btnResume", ui.bg.transform, ui, "OnClickResume", null, 0, 50);
        ui.btnRetry = Button("btnRetry", ui.bg.transform, ui, "OnClickRetry", null, -100, -100);
        ui.btnHome = Button("btnHome", ui.bg.transform, ui, "OnClickHome", null, 100, -100);
    }

    static void Continue(Transform canvas)
    {
        var ui = Ui<ContinueUI>("ContinueUI", canvas);
        ui.ui = Image("ui", ui.transform);
        ui.bg = Image("bg", ui.transform);
        ui.textWord = Text("textWord", ui.transform, "CONTINUE?", 0, 300);
        ui.circleGuage = Image("circleGuage", ui.transform, 0, 0);
        ui.textTimer = Text("textTimer", ui.circleGuage.transform);
        // btnContinue is a child of circleGuage, while btnSkip sits under the panel root.
        ui.btnContinue = Button("btnContinue", ui.circleGuage.transform, ui, "OnClickContinue", null, 0, -250);
        ui.btnSkip = Button("btnSkip", ui.transform, ui, "OnClickSkip", null, 0, -450);
    }

    static void Result(Transform canvas)
    {
        var ui = Ui<ResultUI>("ResultUI", canvas);
        var t = ui.transform;
        ui.ui = Image("ui", t);
        ui.bg = Image("bg", t);
        ui.textWord1 = Text("textWord1", t, "SCORE", 0, 400);
        ui.textScore = Text("textScore", t, "", 0, 300);
        ui.textWord2 = Text("textWord2", t, "BEST", 0, 200);
        ui.textBest = Text("textBest", t, "", 0, 100);
        ui.textCashPoint = Text("textCashPoint", t, "", 250, 560);
        Image("Icon", ui.textCashPoint.transform, -60);
        // Result's buttons are private fields and go through Set, while its texts are public.
        Set(ui, "btnRetry", Button("btnRetry", t, ui, "OnClickRetry", null, 0, -50));
        Set(ui, "btnHome", Button("btnHome", t, ui, "OnClickHome", null, -200, -250));
        Set(ui, "btnRank", Button("btnRank", t, ui, "OnClickRanking", null, -70, -250));
        var shop = Button("btnShop", t, ui, "OnClickShop", null, 70, -250);
        Image("Badge", shop.transform);
        Set(ui, "btnShop", shop);
        Set(ui, "btnShare", Button("btnShare", t, ui, "OnClickShare", null, 200, -250));
        var video = Button("btnRewardVideo", t, ui, "OnClickRewardVideo", null, 0, -420);
        Text("Text", video.transform);
        Set(ui, "btnRewardVideo", video);
    }

    static void RankIn(Transform canvas)
    {
        var ui = Ui<RankInInputUI>("RankInInputUI", canvas);
        ui.ui = Image("ui", ui.transform);
        ui.bg = Image("bg", ui.transform);
        Set(ui, "textNum", Text("textNum", ui.bg.transform, "", 0, 200));
        // Here GradientAlpha sits on bg, not on a text.
        ui.gradientAlpha = ui.bg.gameObject.Add<GradientAlpha>();
        // The input field keeps the name inputField, which is the name the type command looks for.
        Set(ui, "inputField", Image("inputField", ui.bg.transform).gameObject.Add<InputField>());
        ui.btnShare = Button("btnShare", ui.bg.transform, ui, "OnClickShare", null, -100, -200);
        ui.btnEnter = Button("btnEnter", ui.bg.transform, ui, "OnClickEnter", null, 100, -200);
        ui.confettiPrefab = Confetti();
    }
}
