// Plain stand-in for the native dialog plug-in (MNPopup): prints the title, message and actions.
using System;
using System.Collections.Generic;
using System.Linq;

public class MNPopup
{
    readonly string title, message;
    readonly List<(string title, Action action)> actions = new List<(string, Action)>();
    public MNPopup(string title, string message) { this.title = title; this.message = message; }
    public void AddAction(string title, Action action) => actions.Add((title, action));
    /// <summary>
    /// Only prints. No action ever runs, unlike the native dialog, which runs the tapped one.
    /// </summary>
    public void Show() => Console.WriteLine($"[popup] {title}: {message} [{string.Join("] [", actions.Select(a => a.title))}]");
}
