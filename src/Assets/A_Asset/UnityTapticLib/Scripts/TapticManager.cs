/*
 * Exposes haptic calls that cast the feedback enum to an int and pass it to private methods. Those
 * methods have empty bodies here, so the calls have no effect and IsSupport reports false.
 */
namespace TapticPlugin
{
    public static class TapticManager
    {
        public static void Notification(NotificationFeedback feedback)
        {
            _unityTapticNotification((int)feedback);
        }

        public static void Impact(ImpactFeedback feedback)
        {
            _unityTapticImpact((int)feedback);
        }

        public static void Selection()
        {
            _unityTapticSelection();
        }

        /// <summary>
        /// Callers can test this before requesting feedback. It returns the private check's result,
        /// which is false here.
        /// </summary>
        public static bool IsSupport()
        {
            return _unityTapticIsSupport();
        }

        private static void _unityTapticNotification(int type)
        {
        }

        private static void _unityTapticSelection()
        {
        }

        private static void _unityTapticImpact(int style)
        {
        }

        private static bool _unityTapticIsSupport()
        {
            return false;
        }
    }
}
