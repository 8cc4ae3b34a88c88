// Plain stand-in for UniLocalNotification: no phone here. Prints what is scheduled and cancelled.
using System;

public static class UniLocalNotification
{
    public static void Initialize() { }
    public static void Register(int delayTime, string message, string title) =>
        Console.WriteLine($"[notification] in {delayTime} s: {message}");
    public static void CancelAll() => Console.WriteLine("[notification] all cancelled");
}
