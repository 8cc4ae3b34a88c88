/*
 * Feedback kinds for taptic calls; Flipper passes ImpactFeedback.Midium.
 */
namespace TapticPlugin
{
    public enum NotificationFeedback
    {
        Success,
        Warning,
        Error
    }

    public enum ImpactFeedback
    {
        Light,
        Midium,
        Heavy
    }
}
