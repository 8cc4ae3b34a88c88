// The rules, branches and error paths the jobs rest on.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test builds a Game first, which puts every static field of the game back to its start
/// value, with lists replaced by new empty ones. The boards and scores filled in by hand here
/// therefore start from nothing.
/// </summary>
public class RankingTests
{
    /// <summary>
    /// The name is set to the id, so an assertion can compare either one.
    /// </summary>
    static Ranking.Rank Rank(string id, int score) => new Ranking.Rank { UserId = id, UserName = id, Score = score };

    [Fact]
    public void RankNumCountsEqualScoresAheadUnlessTheyAreOnesOwn()
    {
        using var game = new Game();
        var me = Ranking.userId;
        Ranking.weekRankList.AddRange(new[] { Rank("a", 100), Rank("b", 80), Rank(me, 80), Rank("c", 50) });
        Assert.Equal(1, Ranking.rankNum(120));
        Assert.Equal(2, Ranking.rankNum(90));
        Assert.Equal(3, Ranking.rankNum(80));
        // This moves one's own 80 ahead of b's, giving a, own, b, c. An equal score now counts
        // only when it stands before one's own entry, so 80 ranks 2nd, with only a ahead.
        Ranking.weekRankList.RemoveAt(2);
        Ranking.weekRankList.Insert(1, Rank(me, 80));
        Assert.Equal(2, Ranking.rankNum(80));
        // A score of 10 is below all four entries, one's own 80 included, so it ranks 5th.
        Assert.Equal(5, Ranking.rankNum(10));
    }

    [Fact]
    public void RankInNeedsALoadedBoardAndABetterScoreThanThisWeeks()
    {
        // The seed runs after the constructor has set PERSISTENT_DATA_PATH, so this unreadable
        // store file lands in this game's own save folder. With no board loaded, rankIn refuses
        // even 1000. After the game over and the skip, the result then shows instead of the
        // rank-in input.
        using var game = new Game(() => File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH"), "ncmb.json"), "not json"));
        Assert.False(Ranking.rankIn(1000));
        game.ToStage();
        game.Hit(Game.Ball(), Game.Obstacle(ObstacleParameter.Name.Square, 5));
        game.GameOver();
        game.Run("wait 3", "click btnSkip", "wait 3");
        Assert.Equal(0f, RankInInputUI.Instance.canvasGroup.alpha);
        Assert.Equal(1f, ResultUI.Instance.canvasGroup.alpha);

        // A second Game in a new folder with no store file. Here a score of 1 ranks in against the
        // empty week board.
        using var loaded = new Game();
        Assert.True(Ranking.rankIn(1));
        // Once 10 is recorded as this week's score, only a strictly higher score ranks in: 10 is
        // refused and 11 is accepted.
        Ranking.RankInUpdate(10, "me");
        Assert.False(Ranking.rankIn(10));
        Assert.True(Ranking.rankIn(11));
    }

    [Fact]
    public void TheWeekStartsOnMondayAtFour()
    {
        using var game = new Game();
        // searchDateTime must be a Monday at hour 4, and it must lie between now and seven days
        // back.
        var start = Ranking.searchDateTime;
        Assert.Equal(DayOfWeek.Monday, start.DayOfWeek);
        Assert.Equal(4, start.Hour);
        Assert.InRange(DateTime.Now - start, TimeSpan.Zero, TimeSpan.FromDays(7));
    }

    [Fact]
    public void RankInUpdateSortsAndKeepsTheTopTwoHundred()
    {
        using var game = new Game();
        // The board gets maxRank entries on each list, with scores 1000 - i. If maxRank is 200, as
        // the test name says, the lowest is 801.
        for (int i = 0; i < Ranking.maxRank; i++)
        {
            Ranking.weekRankList.Add(Rank("w" + i, 1000 - i));
            Ranking.allRankList.Add(Rank("a" + i, 1000 - i));
        }
        // Inserting 900 pushes the list past maxRank. The lowest score, 801, is dropped, so each
        // list stays full and sorted, holds one own entry under the new name, and ends at 802.
        Ranking.RankInUpdate(900, "me");
        foreach (var list in new[] { Ranking.weekRankList, Ranking.allRankList })
        {
            Assert.Equal(Ranking.maxRank, list.Count);
            Assert.Equal(list.OrderByDescending(r => r.Score).Select(r => r.Score), list.Select(r => r.Score));
            Assert.Equal("me", list.Single(r => r.UserId == Ranking.userId).UserName);
            Assert.Equal(802, list.Last().Score);
        }
        // A higher score later in the week replaces one's own week entry instead of adding a
        // second one, and it becomes weekBestScore.
        Ranking.RankInUpdate(950, "me2");
        Assert.Single(Ranking.weekRankList, r => r.UserId == Ranking.userId);
        Assert.Equal(950, Ranking.weekBestScore);
        // a week's best below one's all-time best leaves the all-time board as it is
        Ranking.weekRankList.RemoveAll(r => r.UserId == Ranking.userId);
        // The all-time board keeps the 950, because 920 is below it.
        Ranking.RankInUpdate(920, "me3");
        Assert.Equal(950, Ranking.allRankList.Single(r => r.UserId == Ranking.userId).Score);
    }

    [Fact]
    public void TheWeekBoardLeavesOutScoresFromBeforeThisWeeksMonday()
    {
        // This builds one stored row as JSON with an objectId, an updateDate in round-trip ("O")
        // form, and the ranking fields.
        string Row(string id, int score, DateTime at) =>
            $"{{\"objectId\":\"{id}\",\"updateDate\":\"{at:O}\",\"UserId\":\"{id}\",\"UserName\":\"{id}\",\"Score\":{score}}}";
        // Eight days back always falls before the latest Monday 04:00, since that Monday is at
        // most seven days ago. Now always falls after it.
        var old = DateTime.UtcNow.AddDays(-8);
        var now = DateTime.UtcNow;
        using var game = new Game(() => File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH"), "ncmb.json"),
            $"{{\"WeekRanking\":[{Row("old", 90, old)},{Row("new", 10, now)}],\"Ranking\":[{Row("new", 10, now)},{Row("old", 90, old)}]," +
            $"\"PlayerCount\":[{{\"objectId\":\"p\",\"updateDate\":\"{now:O}\",\"Count\":5}}]}}"));
        // The week board drops the old 90 and keeps only the new 10. The all-time board keeps
        // both, and lists old before new, by score, although the file gives new first.
        Assert.Equal(new[] { "new" }, Ranking.weekRankList.Select(r => r.UserName));
        Assert.Equal(new[] { "old", "new" }, Ranking.allRankList.Select(r => r.UserName));
        Assert.Equal(5, Ranking.playerCount);
    }
}

public class ProbabilityTests
{
    [Fact]
    public void PercentsAndWeightsDecide()
    {
        // This repeats 200 times, so a 0% or 100% roll that slips, or a weight of 0 that wins,
        // would show up in some round.
        for (int i = 0; i < 200; i++)
        {
            Assert.False(ProbabilityCalclator.DetectFromPercent(0));
            Assert.True(ProbabilityCalclator.DetectFromPercent(100));
            Assert.Equal("b", ProbabilityCalclator.DetermineFromDict(new Dictionary<string, int> { ["a"] = 0, ["b"] = 5, ["c"] = 0 }));
        }
        // At 12.5%, 4000 rolls give 500 hits on average; the range 350 to 650 leaves room for
        // chance.
        int hits = Enumerable.Range(0, 4000).Count(_ => ProbabilityCalclator.DetectFromPercent(12.5f));
        Assert.InRange(hits, 350, 650);
        // a fraction below one percent still wins, on a phone that writes decimals with a comma too
        var culture = CultureInfo.CurrentCulture;
        // The German culture writes 0.5 as "0,5". The finally restores the culture, because the
        // tests share one process.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            // At 0.5%, 4000 rolls give 20 hits on average. At least 1 shows that the fraction is
            // not rounded down to 0, and at most 60 shows that it is not rounded up to a whole
            // percent or more.
            Assert.InRange(Enumerable.Range(0, 4000).Count(_ => ProbabilityCalclator.DetectFromPercent(0.5f)), 1, 60);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }
}

public class StageRuleTests
{
    /// <summary>
    /// These are the three block colours the game is expected to use, built from 0xRRGGBB values.
    /// </summary>
    static readonly Color[] baseColor = { KoganeUnityLib.ColorUtils.ToRGB(0xFF9800), KoganeUnityLib.ColorUtils.ToRGB(0xC6FF00), KoganeUnityLib.ColorUtils.ToRGB(0x00E676) };

    [Fact]
    public void ObstaclesTakeColourPowerAndColliderFromTheirKind()
    {
        using var game = new Game();
        game.ToStage();
        // With hit points 1, 5 and 10 the square takes the three colours in turn, and 26 brings
        // back the first. A bumper stays white whatever its hit points.
        Assert.Equal(baseColor[0], Game.Obstacle(ObstacleParameter.Name.Square, 1).image.color);
        Assert.Equal(baseColor[1], Game.Obstacle(ObstacleParameter.Name.Square, 5).image.color);
        Assert.Equal(baseColor[2], Game.Obstacle(ObstacleParameter.Name.Square, 10).image.color);
        Assert.Equal(baseColor[0], Game.Obstacle(ObstacleParameter.Name.Square, 26).image.color);
        Assert.Equal(Color.white, Game.Obstacle(ObstacleParameter.Name.Bumper, 10).image.color);

        // A square is a solid box 65 wide. A Plus is a trigger with 1 hit point, even though 5 is
        // asked for.
        var square = Game.Obstacle(ObstacleParameter.Name.Square);
        Assert.Equal(65f, square.GetComponent<BoxCollider2D>().size.x);
        Assert.False(square.GetComponent<Collider2D>().isTrigger);
        var plus = Game.Obstacle(ObstacleParameter.Name.Plus);
        Assert.True(plus.GetComponent<Collider2D>().isTrigger);
        Assert.Equal(1, plus.hitPoint);
        // Turned off so that this diamond stays an ordinary one with 3 hit points, and is not made
        // the special diamond.
        Obstacle.specialDiamond = false;
        var diamond = Game.Obstacle(ObstacleParameter.Name.Diamond);
        Assert.False(diamond.GetComponent<Collider2D>().isTrigger);
        Assert.Equal(3, diamond.hitPoint);

        // A Plus item reaching the danger line does not end the game.
        game.Run($"contact {Game.Spec(plus)} DangerLine#1");
        Assert.False(StageController.Instance.gameOver);

        var ball = Game.Ball();
        // With both the ball's power-up and the base power-up, a hit takes 4. The 3 hp circle
        // loses only its 3, and the score grows by those 3. The 9 hp circle drops to 5.
        ball.PowerUp();
        global::Ball.BasePowerUp();
        var block = Game.Obstacle(ObstacleParameter.Name.Circle, 3);
        game.Hit(ball, block);
        Assert.Equal(3, StageController.score);
        Assert.Equal(0, block.hitPoint);
        block = Game.Obstacle(ObstacleParameter.Name.Circle, 9);
        game.Hit(ball, block);
        Assert.Equal(5, block.hitPoint);
    }

    [Fact]
    public void RowsAndTheBigRowAreSetUpFromTheData()
    {
        using var game = new Game();
        game.ToStage();
        var stage = StageController.Instance;
        var data = GameManager.Instance.stageParameter;
        var rows = stage.rowList.Select(r => r.GetComponent<RectTransform>()).ToList();
        // There are 11 rows, and the one at FirstTimeMakeBigRow is the big row. Rows are 88 apart,
        // or 132 where the big row is one of the pair; the last argument compares to 1 decimal
        // place.
        Assert.Equal(11, rows.Count);
        Assert.Equal("BigRow", rows[data.FirstTimeMakeBigRow].name);
        for (int i = 1; i < rows.Count; i++)
            Assert.Equal(rows[i].name == "BigRow" || rows[i - 1].name == "BigRow" ? 132f : 88f, rows[i].anchoredPosition.y - rows[i - 1].anchoredPosition.y, 1);
        // Every obstacle's name must be one of the kinds in the data, or SpecialDiamond.
        var names = GameManager.Instance.obstacleParameter.DataList.Select(d => d.Name.ToString()).Append("SpecialDiamond").ToList();
        foreach (var row in stage.rowList.Where(r => r.name == "Row").Select(r => r.GetComponent<Row>()))
        {
            // A plain row holds between one obstacle and as many as RowObstacleEachProbability has
            // entries.
            Assert.InRange(row.obsList.Count, 1, data.RowObstacleEachProbability.Count);
            Assert.All(row.obsList, o => Assert.Contains(o.name, names));
        }
        var big = stage.rowList.Single(r => r.name == "BigRow").GetComponent<BigRow>();
        // The big obstacle sits at one of the double-width x positions. Each active small one
        // above or below it sits at a single-width position.
        Assert.True(big.bigObstacle.big);
        Assert.Contains(big.bigObstacle.rect.anchoredPosition.x, big.init2xPosX);
        Assert.All(big.upObstacle.Concat(big.downObstacle).Where(o => o.gameObject.activeSelf), o => Assert.Contains(o.rect.anchoredPosition.x, big.init1xPosX));
    }

    [Fact]
    public void ALostBallIsReplacedUpToTheLevelsMinimum()
    {
        using var game = new Game();
        game.ToStage();
        var stage = StageController.Instance;
        var lost = Game.Ball();
        // A ball touching the dead line is removed, and within a second the list is filled back up
        // to minBall.
        game.Run($"contact {Game.Spec(lost)} BallDead#1", "wait 1");
        Assert.DoesNotContain(lost, stage.ballList);
        Assert.Equal(stage.minBall, stage.ballList.Count);
        // This hits 30 hp squares after 29 base power-ups until the level reaches 4, where the
        // minimum becomes 2 balls.
        for (int i = 0; i < 29; i++) global::Ball.BasePowerUp();
        while (stage.level < 4) game.Hit(Game.Ball(), Game.Obstacle(ObstacleParameter.Name.Square, 30));
        Assert.Equal(2, stage.minBall);
        Assert.True(stage.ballList.Count >= 2);
    }

    [Fact]
    public void ItemStatesAndThePurchasableBadge()
    {
        // With 150 cash, a new player's first three balls have the states 2, 0, 0. Going by the
        // later states, 2 marks the item in use, 1 an owned one and 0 one still locked.
        using var game = new Game(() => PlayerPrefs.SetInt("CashPoint", 150));
        var gm = GameManager.Instance;
        Assert.Equal(new[] { 2, 0, 0 }, gm.itemStateList(GameManager.Type.Ball).Take(3));
        Assert.Equal(0, gm.selectItemNum(GameManager.Type.Flipper));
        // The badge stays on after one ball is unlocked. It goes off once a flipper is unlocked as
        // well.
        Assert.True(GameManager.purchasableSkin);
        gm.UnlockItem(GameManager.Type.Ball, 1);
        Assert.True(GameManager.purchasableSkin);
        gm.UnlockItem(GameManager.Type.Flipper, 1);
        Assert.False(GameManager.purchasableSkin);
        // Selecting ball 1 turns it to 2 and the old one to 1; selecting ball 0 swaps them back.
        gm.SetItem(GameManager.Type.Ball, 1);
        Assert.Equal(new[] { 1, 2, 0 }, gm.itemStateList(GameManager.Type.Ball).Take(3));
        gm.SetItem(GameManager.Type.Ball, 0);
        Assert.Equal(new[] { 2, 1, 0 }, gm.itemStateList(GameManager.Type.Ball).Take(3));
    }
}
