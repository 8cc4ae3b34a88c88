// Plain stand-in for the Rakuten Reward SDK: no portal here. LogAction gives the user a point to claim
// (the SDK then tells the game the unclaimed count); OpenPortal shows the portal, where it is claimed.
using System;
using System.Collections.Generic;

public enum RakutenRewardStatus { Offline, Online }

public interface IAchievementData
{
    string Name { get; }
}

public static class RakutenRewardEventListener
{
    public static event Action<RakutenRewardStatus> NotifyStateChanged;
    public static event Action<IDictionary<string, object>> NotifyUserInfoChanged;
    public static event Action<IAchievementData> NotifyAchievement;
    internal static void UserInfo(int unclaimed) =>
        NotifyUserInfoChanged?.Invoke(new Dictionary<string, object> { ["unclaimedCount"] = unclaimed });
}

public class RakutenReward
{
    static RakutenReward instance;
    int unclaimed;
    static RakutenReward() { UnityEngine.PlayerLoop.onReset += () => instance = null; }
    public static RakutenReward GetInstance() => instance ??= new RakutenReward();

    public void LogAction(string actionCode)
    {
        unclaimed++;
        Console.WriteLine($"[rakuten] action {actionCode}: {unclaimed} point(s) to claim");
        RakutenRewardEventListener.UserInfo(unclaimed);
    }

    public void OpenPortal()
    {
        Console.WriteLine($"[rakuten] portal opened, {unclaimed} point(s) claimed");
        unclaimed = 0;
        RakutenRewardEventListener.UserInfo(unclaimed);
    }
}
