// Plain stand-in for the native store review plug-in: no store here. Prints the page it would open.
using System;

public static class Plugins
{
    public static void ShowReviewPage(string appId) => Console.WriteLine($"[review] store review page of {appId}");
}
