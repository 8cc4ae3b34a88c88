// The title scene's jobs, played through the player.
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Each test builds its own Game, drives the title scene with scripted commands such as "wait",
/// "click", "pause" and "resume", and then checks the returned log text or the static and singleton
/// state that results.
/// </summary>
public class TitleTests
{
    [Fact]
    public void StartLoadsTheStage()
    {
        // The using declaration disposes the game when the test method ends, so no test runs on a
        // game left over from another.
        using var game = new Game();
        Assert.Contains("clicked btnStart", game.Run("wait 4", "click btnStart", "wait 2"));
        // Build index 1 is the scene expected after Start, and the StageController singleton must
        // exist once it has loaded.
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
        Assert.NotNull(StageController.Instance);
    }

    [Fact]
    public void SoundAndTapticSettingsAreKept()
    {
        using var game = new Game();
        // Sound is toggled through a scripted button click and taptic by calling its handler
        // directly; after Restart both must still be off, in the static flags and in the button
        // sprites.
        game.Run("wait 4", "click btnSound");
        TitleController.Instance.OnClickTaptic();
        Assert.True(SoundManager.IsMute());
        game.Restart();
        game.Run("wait 1");
        Assert.True(SoundManager.IsMute());
        Assert.Equal("sound_off", TitleController.Instance.btnSound.image.sprite.name);
        Assert.False(GameManager.taptic);
        Assert.Equal("taptic_off", TitleController.Instance.btnTaptic.image.sprite.name);
    }

    [Fact]
    public void RankingBoardShowsWeekAndAllAndCloses()
    {
        // The PlayCount of 2 seeded here is the value the board's player count text must read.
        using var game = new Game(() => PlayerPrefs.SetInt("PlayCount", 2));
        game.Run("wait 4", "click btnRanking", "wait 3");
        Assert.Equal("2", Game.Text("textPlayerCount").text);
        // The tab currently shown is the one left non-interactable: Week when the board opens, All
        // after it is clicked.
        Assert.False(RankingUI.Instance.btnWeek.interactable);
        Assert.Contains("clicked btnAll", game.Run("click btnAll", "wait 1"));
        Assert.False(RankingUI.Instance.btnAll.interactable);
        game.Run("click btnClose", "wait 4");
        Assert.Equal(0f, RankingUI.Instance.canvasGroup.alpha);
        Assert.Contains("clicked btnStart", game.Run("click btnStart"));
    }

    [Fact]
    public void ShopChoosesAnOwnedItem()
    {
        // The seeded Ball states put 2 at index 0 and 1 at index 2; after item prefab 3 is clicked
        // the test expects index 2 selected and the list to read 1, 0, 2, so the old choice drops
        // back to 1.
        using var game = new Game(() => PlayerPrefs.SetString("BallItem", "[2,0,1,0,0,0,0,0,0,0]"));
        game.Run("wait 4", "click btnShop", "wait 3", "click btnItemPrefab 3", "wait 1");
        Assert.Equal(2, GameManager.Instance.selectItemNum(GameManager.Type.Ball));
        Assert.Equal("ball_soccer", TitleController.Instance.ball.sprite.name);
        game.Restart();
        Assert.Equal(new[] { 1, 0, 2 }, GameManager.Instance.itemStateList(GameManager.Type.Ball).Take(3));
    }

    [Fact]
    public void ShopBuysAnItemWithDiamonds()
    {
        using var game = new Game(() => PlayerPrefs.SetInt("CashPoint", 500));
        game.Run("wait 4", "click btnShop", "wait 3", "click btnFlipper", "wait 2", "click btnItemPrefab 3", "wait 1");
        Assert.Equal("Metal", Game.Text("textItem").text);
        game.Run("click btnPurchase", "wait 4");
        // The Metal flipper takes 500 diamonds down to 200, so its price is 300; the checks after
        // Restart show the balance and the new selection were saved.
        Assert.Equal(200, GameManager.cashPoint);
        game.Restart();
        Assert.Equal(200, GameManager.cashPoint);
        Assert.Equal(2, GameManager.Instance.selectItemNum(GameManager.Type.Flipper));
    }

    [Fact]
    public void ShopRefusesAnItemWithTooFewDiamonds()
    {
        using var game = new Game(() => PlayerPrefs.SetInt("CashPoint", 50));
        game.Run("wait 4", "click btnShop", "wait 3", "click btnItemPrefab 2", "wait 1");
        // With only 50 diamonds, clicking item 2 must leave the purchase dialog hidden, the
        // balance at 50 and Ball index 1 still at 0.
        Assert.Equal(0f, ItemPurchaseUI.Instance.canvasGroup.alpha);
        Assert.Equal(50, GameManager.cashPoint);
        Assert.Equal(0, GameManager.Instance.itemStateList(GameManager.Type.Ball)[1]);
    }

    [Fact]
    public void ShopVideoGivesThreeHundredDiamonds()
    {
        using var game = new Game();
        Assert.Contains("[ad] reward video shown", game.Run("wait 4", "click btnShop", "wait 3", "click btnVideoReward", "wait 4"));
        // The shop counter must read 300 right after the video, and the check after Restart shows
        // the amount was saved.
        Assert.Equal("300", ItemShopUI.Instance.textCashPoint.text);
        game.Restart();
        Assert.Equal(300, GameManager.cashPoint);
    }

    [Fact]
    public void RemoveAdsEndsUnpaidAndOnlyAPurchaseRemovesThem()
    {
        using var game = new Game();
        Assert.Contains("not paid", game.Run("wait 4", "click btnNoAds"));
        // Restore after an unpaid attempt must not grant no-ads or hide the button.
        TitleController.Instance.OnClickRestore();
        Assert.False(GameManager.noAds);
        Assert.True(TitleController.Instance.btnNoAds.gameObject.activeSelf);

        var purchaser = Game.Find<Purchaser>();
        // A NonConsumable product carrying the no-ads id goes straight into ProcessPurchase, so
        // the purchase path runs without a store.
        purchaser.ProcessPurchase(new PurchaseEventArgs(new Product(new ProductDefinition("com.app.poppinballz.noads", ProductType.NonConsumable))));
        Assert.Contains("[ad] banner removed", game.Run("wait 1"));
        Assert.False(TitleController.Instance.btnNoAds.gameObject.activeSelf);
        game.Restart();
        Assert.True(GameManager.noAds);
        // After Restart, no banner line of any kind may appear in the log.
        Assert.DoesNotContain("[ad] banner", game.Run("wait 2"));
    }

    [Fact]
    public void RakutenBadgeComesAfterAPlayAndThePortalClaimsIt()
    {
        using var game = new Game(lang: "ja_JP.UTF-8");
        game.ToStage();
        // Two full plays, the second started through Retry, come before the return home.
        game.SkipToResult();
        game.Run("click btnRetry", "wait 7");
        game.SkipToResult();
        game.Run("click btnHome", "wait 4");
        var badge = TitleController.Instance.rakutenBadge;
        Assert.True(badge.activeSelf);
        // the action is logged once a run of the app
        Assert.Equal("1", badge.transform.Find("Text").GetComponent<UnityEngine.UI.Text>().text);
        Assert.Contains("[rakuten] portal opened", game.Run("click btnRakuten", "wait 1"));
        Assert.False(badge.activeSelf);
        // with no video ready the portal opens at once and the banner comes back
        game.Run("wait 3");
        AdVideo.Show(null);
        TitleController.Instance.OnClickRakuten();
        var output = game.Run("wait 1");
        Assert.Contains("[rakuten] portal opened", output);
        // Because [\s\S]* also matches newlines, the banner must be removed and then shown again
        // later in the same output.
        Assert.Matches("banner removed[\\s\\S]*banner BANNER", output);
    }

    [Fact]
    public void LeavingTheAppSchedulesFourNotifications()
    {
        using var game = new Game();
        var output = game.Run("wait 1", "pause");
        // Only lines starting with "[notification] in " are counted, and exactly four must be
        // logged on pause.
        Assert.Equal(4, output.Split('\n').Count(l => l.StartsWith("[notification] in ")));
        Assert.Contains("[notification] all cancelled", game.Run("resume"));
    }
}
