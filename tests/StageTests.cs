// The stage scene's jobs, played through the player.
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Each test starts a fresh Game, reaches the stage with ToStage, and plays through the player's
/// commands. Statics such as the score and the cash start from their fresh values.
/// </summary>
public class StageTests
{
    /// <summary>
    /// This is the world y of the box that carries the rows. It falls as the rows move down, so
    /// comparing it over waits tells whether the rows moved.
    /// </summary>
    static float RowBoxY => StageController.Instance.rowBox.position.y;

    [Fact]
    public void ABallHitTakesPointsOffABlockAndAddsThemToTheScore()
    {
        using var game = new Game();
        game.ToStage();
        var block = Game.Obstacle(ObstacleParameter.Name.Square, 5);
        // The output echoes the command, and Spec names the first active ball Ball#1.
        Assert.Contains("contact Ball#1", game.Hit(Game.Ball(), block));
        // At the starting power a hit takes 1 point. The square goes from 5 to 4, its label and
        // the score label show it, and the score is 1.
        Assert.Equal(4, block.hitPoint);
        Assert.Equal("4", block.image.transform.Find("Text").GetComponent<UnityEngine.UI.Text>().text);
        Assert.Equal(1, StageController.score);
        Assert.Equal("1", Game.Text("textScore").text);
        float y = RowBoxY;
        // One second of waiting lowers the rows by rowSpeed, checked to 2 decimal places.
        Assert.Equal(y - GameManager.Instance.stageParameter.rowSpeed, RowBoxYAfter(game, 1f), 2);
    }

    static float RowBoxYAfter(Game game, float seconds)
    {
        game.Run($"wait {seconds}");
        return RowBoxY;
    }

    [Fact]
    public void FlippersSwingOnTouchLeftRightAndBoth()
    {
        using var game = new Game();
        game.ToStage();
        var left = Game.Field<Flipper>(StageController.Instance, "leftFlipper");
        var right = Game.Field<Flipper>(StageController.Instance, "rightFlipper");
        // A touch at x 100 swings only the left flipper, to 40 degrees, and a release brings it
        // back to 0. A touch at x 700 swings the right one, to -40. A touch at x 375 swings both.
        game.Run("touch 100 300", "wait 0.2");
        Assert.True(left.shot);
        Assert.False(right.shot);
        Assert.Equal(40f, left.transform.eulerAngles.z);
        game.Run("release");
        Assert.False(left.shot);
        Assert.Equal(0f, left.transform.eulerAngles.z);
        game.Run("touch 700 300");
        Assert.True(right.shot && !left.shot);
        Assert.Equal(-40f, right.transform.eulerAngles.z);
        game.Run("release", "touch 375 300");
        Assert.True(right.shot && left.shot);
        game.Run("release");
        Assert.False(right.shot || left.shot);

        // a finger already down when the stage loads moves and lifts without an error
        using var held = new Game();
        // The touch comes before the click on btnStart, so the finger is already down when the
        // stage scene loads.
        held.Run("wait 4", "touch 100 300", "click btnStart", "wait 6", "release", "wait 0.1");
        Assert.False(StageController.Instance.gameOver);
    }

    [Fact]
    public void ItemsGiveABallPowerSizeAndBasePower()
    {
        using var game = new Game();
        game.ToStage();
        var ball = Game.Ball();
        int balls = StageController.Instance.ballList.Count;
        // Plus adds one ball. PowerUp sets the ball's power to 2. ScallUp grows the ball to 1.5
        // times its size within 0.5 s. BaseUp sets the base power to 2.
        game.Hit(ball, Game.Obstacle(ObstacleParameter.Name.Plus));
        Assert.Equal(balls + 1, StageController.Instance.ballList.Count);
        game.Hit(ball, Game.Obstacle(ObstacleParameter.Name.PowerUp));
        Assert.Equal(2, ball.powerUpPoint);
        game.Hit(ball, Game.Obstacle(ObstacleParameter.Name.ScallUp));
        game.Hit(ball, Game.Obstacle(ObstacleParameter.Name.BaseUp));
        Assert.Equal(2, global::Ball.basePowerPoint);
        game.Run("wait 0.5");
        Assert.Equal(1.5f, ball.transform.localScale.x, 3);
        // "show" prints the texts on screen, and each item's label must be among them.
        var shown = game.Run("show");
        Assert.Contains("+BALL", shown);
        Assert.Contains("POWER x 2", shown);
        Assert.Contains("+SIZE", shown);
        Assert.Contains("POWER UP", shown);

        // With power 2 and base 2, a hit takes 4 from the 9 hp circle, leaving 5.
        var block = Game.Obstacle(ObstacleParameter.Name.Circle, 9);
        game.Hit(ball, block);
        Assert.Equal(5, block.hitPoint);
    }

    [Fact]
    public void StopHoldsTheRowsForItsTimeWithATimerIcon()
    {
        using var game = new Game();
        game.ToStage();
        // A Stop item puts up a timer icon.
        game.Hit(Game.Ball(), Game.Obstacle(ObstacleParameter.Name.Stop));
        Assert.NotNull(Game.Find<TimerIcon>());
        // The rows hold still from 0.1 s to 4.1 s after the hit and move again by 6.1 s. The icon
        // is gone by 7.1 s.
        float y = RowBoxYAfter(game, 0.1f);
        Assert.Equal(y, RowBoxYAfter(game, 4f), 3);
        Assert.True(RowBoxYAfter(game, 2f) < y);
        game.Run("wait 1");
        Assert.Null(Game.Find<TimerIcon>());
    }

    [Fact]
    public void DiamondsAddDiamondsAndTheFirstIsSpecial()
    {
        using var game = new Game();
        game.ToStage();
        // With the flag set, the next diamond made becomes a SpecialDiamond. One hit on it brings
        // the cash to 100 and its hit points from 3 to 2.
        Obstacle.specialDiamond = true;
        var special = Game.Obstacle(ObstacleParameter.Name.Diamond);
        Assert.Equal(ObstacleParameter.Name.SpecialDiamond, special.obsName);
        game.Hit(Game.Ball(), special);
        Assert.Equal(100, GameManager.cashPoint);
        Assert.Equal(2, special.hitPoint);
        var diamond = Game.Obstacle(ObstacleParameter.Name.Diamond);
        Assert.Equal(ObstacleParameter.Name.Diamond, diamond.obsName);
        // Each of three hits on an ordinary diamond adds 1, 5 or 10 cash and breaks it from 3 to
        // 0. The score is 4 in all, one for each hit.
        for (int i = 0; i < 3; i++)
        {
            int before = GameManager.cashPoint;
            game.Hit(Game.Ball(), diamond);
            Assert.Contains(GameManager.cashPoint - before, new[] { 1, 5, 10 });
        }
        Assert.Equal(0, diamond.hitPoint);
        Assert.Equal(GameManager.cashPoint.ToString(), Game.Text("textCashPoint").text);
        Assert.Equal(4, StageController.score);
    }

    [Fact]
    public void LevelUpRaisesTheLevelSliderBlocksAndBalls()
    {
        using var game = new Game();
        game.ToStage();
        // Nine base power-ups let three hits on 45 hp squares reach level 2. Level 2's ball delay
        // is cut to 0.1 s and its power rate set to 50, so the checks below get many balls
        // quickly.
        for (int i = 0; i < 9; i++) global::Ball.BasePowerUp();
        var level2 = GameManager.Instance.levelParameter.LevelList[1];
        level2.MakeBallWaitTime = 0.1f;
        level2.PowerUpRate = 50;
        for (int i = 0; i < 3; i++) game.Hit(Game.Ball(), Game.Obstacle(ObstacleParameter.Name.Square, 45));
        var stage = StageController.Instance;
        Assert.Equal(2, stage.level);
        Assert.Equal("2", Game.Text("textLevel").text);
        // Blocks in plain rows at or above limitRowPosY, items left out, must have hit points
        // within level 2's MinHp to MaxHp.
        var raised = stage.rowList.Where(r => r.name == "Row" && r.transform.position.y >= StageController.limitRowPosY)
            .SelectMany(r => r.GetComponent<Row>().obsList).Where(o => !o.item).ToList();
        Assert.NotEmpty(raised);
        Assert.All(raised, o => Assert.InRange(o.hitPoint, level2.MinHp, level2.MaxHp));
        game.Hit(Game.Ball(), Game.Obstacle(ObstacleParameter.Name.Square, 45));
        game.Run("wait 0.5");
        // One more hit moves the level slider to 0.2 within 0.5 s.
        Assert.Equal(0.2f, Game.Field<LevelSlider>(stage, "levelSlider").slider.value, 2);
        Assert.True(stage.ballList.Count >= stage.minBall);
        // the level's balls come powered up at its rate, a roll for each ball
        int made = stage.ballList.Count;
        // With a new ball every 0.1 s, 3 s gives more than 20. With a 50% rate, both power 1 and
        // power 2 show up.
        game.Run("wait 3");
        var powers = stage.ballList.Skip(made).Select(b => b.powerUpPoint).ToList();
        Assert.True(powers.Count > 20);
        Assert.Contains(1, powers);
        Assert.Contains(2, powers);
    }

    [Fact]
    public void BonusBallsComeByVideoFromTheThirdLevel()
    {
        using var game = new Game();
        game.ToStage();
        // Nineteen base power-ups let four hits on 100 hp squares reach level 3. The bonus ball
        // cannot be clicked before that, and the 2 s wait lets it appear.
        for (int i = 0; i < 19; i++) global::Ball.BasePowerUp();
        Assert.Contains("not clickable: bonusBall", game.Run("click bonusBall"));
        for (int i = 0; i < 4; i++) game.Hit(Game.Ball(), Game.Obstacle(ObstacleParameter.Name.Square, 100));
        Assert.Equal(3, StageController.Instance.level);
        game.Run("wait 2");
        int balls = StageController.Instance.ballList.Count;
        // Clicking it plays a reward video, which adds MaxBonusBall balls within 7 s.
        Assert.Contains("[ad] reward video shown", game.Run("click bonusBall", "wait 7"));
        Assert.Equal(balls + GameManager.Instance.stageParameter.MaxBonusBall, StageController.Instance.ballList.Count);
        // hidden after its video, it can't be clicked again
        Assert.Contains("not clickable: bonusBall", game.Run("click bonusBall"));
    }

    [Fact]
    public void PauseResumesRetriesAndGoesHome()
    {
        using var game = new Game();
        game.ToStage();
        // While paused, the rows stay still over a second and PAUSE is on screen. After resume
        // they move again.
        game.Run("click btnPause", "wait 1");
        float y = RowBoxY;
        Assert.Equal(y, RowBoxYAfter(game, 1f), 3);
        Assert.Contains("PAUSE", game.Run("show"));
        game.Run("click btnResume", "wait 1");
        Assert.True(RowBoxY < y);
        var first = StageController.Instance;
        // Retry reloads scene 1 with a new StageController, and Home goes back to scene 0.
        game.Run("click btnPause", "wait 1", "click btnRetry", "wait 2");
        Assert.NotSame(first, StageController.Instance);
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
        game.Run("wait 5", "click btnPause", "wait 1", "click btnHome", "wait 2");
        Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void GameOverContinuesByVideoOnceThenSkipsToTheResultAfterAnInterstitial()
    {
        using var game = new Game();
        game.ToStage();
        game.GameOver();
        Assert.True(StageController.Instance.gameOver);
        Assert.Contains("CONTINUE?", game.Run("show"));
        // Continuing through a reward video clears the game over, sets the rows back to an
        // anchored y of 470 to 500, and leaves 3 balls.
        Assert.Contains("[ad] reward video shown", game.Run("click btnContinue", "wait 2"));
        var stage = StageController.Instance;
        Assert.False(stage.gameOver);
        Assert.InRange(stage.rowBox.anchoredPosition.y, 470f, 500f);
        Assert.Equal(3, stage.ballList.Count);
        game.Run("wait 5");
        // A second game over goes straight to the result, because the one continue is used, as
        // continueCount 1 shows.
        game.GameOver();
        Assert.Equal(1f, ResultUI.Instance.canvasGroup.alpha);
        Assert.Equal(1, ContinueUI.continueCount);

        using var other = new Game();
        other.ToStage();
        other.GameOver();
        // Skipping the continue shows an interstitial and then the result.
        var output = other.Run("wait 3", "click btnSkip", "wait 2");
        Assert.Contains("[ad] interstitial shown", output);
        Assert.Equal(1f, ResultUI.Instance.canvasGroup.alpha);
        // an interstitial asked for while none is ready still goes on
        bool went = false;
        // These are two Shows 0.02 s apart. The second one's callback has to run even when no
        // interstitial is ready and the stub raises show-failed instead.
        AdInterstitial.Show();
        other.Run("wait 0.02");
        AdInterstitial.Show(() => went = true);
        other.Run("wait 0.02");
        Assert.True(went);
    }

    [Fact]
    public void TheDangerWarningComesWithPinchRowsAndGoesAtTheContinue()
    {
        using var game = new Game();
        game.ToStage();
        Assert.DoesNotContain("DANGER", game.Run("show"));
        // After 30 s the rows come near enough for the DANGER text. After a continue it is gone
        // again.
        Assert.Contains("DangerArea/Text: DANGER", game.Run("wait 30", "show"));
        game.GameOver();
        game.Run("click btnContinue", "wait 1");
        Assert.DoesNotContain("DANGER", game.Run("show"));
    }

    [Fact]
    public void ResultShowsScoreAndBestAndItsVideoGivesDiamonds()
    {
        // The seeded best of 50 shows next to this game's score of 0.
        using var game = new Game(() => PlayerPrefs.SetInt("BestScore", 50));
        game.ToStage();
        game.SkipToResult();
        Assert.Equal("0", ResultUI.Instance.textScore.text);
        Assert.Equal("50", ResultUI.Instance.textBest.text);
        // The result's reward video brings the cash to 300. Its rectangle banner is removed for
        // the video and loaded again afterwards.
        var output = game.Run("click btnRewardVideo", "wait 5");
        Assert.Contains("clicked btnRewardVideo", output);
        Assert.Equal(300, GameManager.cashPoint);
        // the banner taken away for the video comes back after it
        Assert.Matches("banner removed[\\s\\S]*banner RECTANGLE", output);
        // a video asked for before the next one is available gives nothing, then or at a later video
        AdVideo.Show(null);
        game.Run("wait 0.02");
        ResultUI.Instance.OnClickRewardVideo();
        game.Run("wait 0.02");
        AdVideo.Show(null);
        game.Run("wait 5");
        game.Restart();
        Assert.Equal(300, GameManager.cashPoint);
    }

    [Fact]
    public void ResultLeadsToRetryHomeShopAndRanking()
    {
        using var game = new Game();
        game.ToStage();
        game.SkipToResult();
        // From the result, the shop and the ranking each open and close again, then Retry builds a
        // new stage. After a second game over, Home returns to scene 0.
        game.Run("click btnShop", "wait 2");
        Assert.Equal(1f, ItemShopUI.Instance.canvasGroup.alpha);
        game.Run("wait 2", "click btnClose", "wait 4", "click btnRank", "wait 3");
        Assert.Equal(1f, RankingUI.Instance.canvasGroup.alpha);
        game.Run("click btnClose", "wait 6");
        var first = StageController.Instance;
        game.Run("click btnRetry", "wait 2");
        Assert.NotSame(first, StageController.Instance);
        game.Run("wait 5");
        game.SkipToResult();
        game.Run("click btnHome", "wait 2");
        Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void RankInRefusesAnEmptyNameAndSavesTheTypedOne()
    {
        using var game = new Game();
        game.ToStage();
        // One hit gives a score of 1, enough to rank in on an empty board.
        game.Hit(Game.Ball(), Game.Obstacle(ObstacleParameter.Name.Square, 5));
        game.SkipToResult();
        // An empty name brings up the error popup, and nothing is written to the store file as a
        // week board.
        Assert.Contains("[popup] ERROR: Please enter letters", game.Run("type inputField", "click btnEnter"));
        var store = Path.Combine(game.Dir, "ncmb.json");
        Assert.False(File.Exists(store) && File.ReadAllText(store).Contains("WeekRanking"));
        // The typed name goes first on the board and on screen. After a restart, both boards
        // reload from the store with just that entry, and the week best is 1.
        game.Run("type inputField Alice", "click btnEnter", "wait 3");
        Assert.Equal("Alice", Ranking.weekRankList[0].UserName);
        Assert.Contains("ChildRank1/TextName: Alice", game.Run("show"));
        game.Restart();
        Assert.Equal(new[] { "Alice" }, Ranking.weekRankList.Select(r => r.UserName));
        Assert.Equal(new[] { "Alice" }, Ranking.allRankList.Select(r => r.UserName));
        Assert.Equal(1, Ranking.weekBestScore);
    }

    [Fact]
    public void TheReviewDialogComesAfterFourPlaysAndLeadsToTheStoreOrTheForm()
    {
        using var game = new Game();
        game.ToStage();
        // With the play count set to 4, the review dialog comes up after this game's skip.
        GameManager.playCount = 4;
        game.GameOver();
        game.Run("wait 3", "click btnSkip", "wait 3");
        Assert.Contains("Did you liked our App?", game.Run("show"));
        // Good, then Yes1, opens the store review page and turns showReview off. The result
        // follows, and showReview stays off after a restart.
        Assert.Contains("[review] store review page", game.Run("click Good", "wait 1", "click Yes1", "wait 1"));
        Assert.False(GameManager.showReview);
        game.Run("wait 4");
        Assert.Equal(1f, ResultUI.Instance.canvasGroup.alpha);
        game.Restart();
        Assert.False(GameManager.showReview);

        // The dialog can still be opened directly. Bad, then Yes2, opens the feedback form.
        GameManager.Instance.ShowReviewUI();
        Assert.Contains("[url] https://forms.example/feedback", game.Run("wait 1.5", "click Bad", "wait 1", "click Yes2"));
    }

    [Fact]
    public void ShareTweetsTheScore()
    {
        using var game = new Game();
        game.ToStage();
        game.Hit(Game.Ball(), Game.Obstacle(ObstacleParameter.Name.Square, 5));
        game.SkipToResult();
        // The shared text carries the score of 1 from the single hit.
        game.Run("type inputField Bob", "click btnEnter", "wait 3", "click btnClose", "wait 6");
        Assert.Contains("[twitter] I just scored 1! / Poppin' Ballz / https://play.google.com/store/apps/details?id=com.app.poppinballz / #PoppinBallz", game.Run("click btnShare"));
    }

    [Fact]
    public void AdsShowABannerPerScreenAndNoneAfterNoAds()
    {
        // The title screen gets a banner within 2 s, the continue screen a rectangle banner, and
        // the continue removes that banner.
        using var game = new Game();
        Assert.Contains("[ad] banner BANNER", game.Run("wait 2"));
        game.ToStage();
        Assert.Contains("[ad] banner RECTANGLE", game.GameOver());
        Assert.Contains("[ad] banner removed", game.Run("click btnContinue", "wait 2"));

        // With NoAds saved as 1, no ad line is printed, and the result still comes after the skip.
        using var noAds = new Game(() => PlayerPrefs.SetInt("NoAds", 1));
        noAds.ToStage();
        noAds.GameOver();
        Assert.DoesNotContain("[ad]", noAds.Run("wait 3", "click btnSkip", "wait 3"));
        Assert.Equal(1f, ResultUI.Instance.canvasGroup.alpha);
    }

    [Fact]
    public void TheOnlineRankingRefreshesEveryTenMinutesAndCountsThePlays()
    {
        using var game = new Game();
        game.ToStage();
        // Reaching the stage counts one play.
        Assert.Equal(1, GameManager.playCount);
        // This row is saved straight into the local store, as another player's, for the refresh to
        // pick up.
        var other = new NCMB.NCMBObject("WeekRanking") { ["UserId"] = "other", ["UserName"] = "Carol", ["Score"] = 40 };
        other.SaveAsync();
        // After 600 s, even while paused, the boards reload from the store. The play count is
        // sent, so the stored Count becomes 1 and the local count goes back to 0.
        game.Run("click btnPause", "wait 600");
        Assert.Equal("Carol", Ranking.weekRankList.Single().UserName);
        Assert.Equal(1, Ranking.playerCount);
        Assert.Equal(0, GameManager.playCount);
        Assert.Contains("\"Count\": 1", File.ReadAllText(Path.Combine(game.Dir, "ncmb.json")));
    }
}
