/*
 * Converts world positions into UI coordinates. The shorter overloads fill missing cameras with
 * Camera.main and delegate to the fullest overload of the same name.
 */
using UnityEngine;

public static class Vector3Extension
{
    public static Vector2 ToScreenPositionCaseScreenSpaceOverlay(this Vector3 position)
    {
        return ToScreenPositionCaseScreenSpaceOverlay(position, Camera.main);
    }

    /// <summary>
    /// Returns screen pixels with the origin at the bottom-left, which for an overlay canvas match
    /// its coordinates.
    /// </summary>
    public static Vector2 ToScreenPositionCaseScreenSpaceOverlay(this Vector3 position, Camera camera)
    {
        return RectTransformUtility.WorldToScreenPoint(camera, position);
    }

    public static Vector2 ToScreenPositionCaseScreenSpaceCamera(this Vector3 position, Canvas canvas)
    {
        return ToScreenPositionCaseScreenSpaceCamera(position, canvas, Camera.main);
    }

    /// <summary>
    /// Camera.main serves as the world camera as well, which fits scenes where one camera renders
    /// both the world and the canvas.
    /// </summary>
    public static Vector2 ToScreenPositionCaseScreenSpaceCamera(this Vector3 position, Canvas canvas, Camera uiCamera)
    {
        return ToScreenPositionCaseScreenSpaceCamera(position, canvas, uiCamera, Camera.main);
    }

    /// <summary>
    /// Projects the point to screen pixels with worldCamera, then maps those pixels into the canvas
    /// RectTransform's local space through uiCamera. The result is relative to the canvas pivot,
    /// not in screen pixels.
    /// </summary>
    public static Vector2 ToScreenPositionCaseScreenSpaceCamera(this Vector3 position, Canvas canvas, Camera uiCamera, Camera worldCamera)
    {
        var screenPosition = RectTransformUtility.WorldToScreenPoint(worldCamera, position);
        var localPosition = Vector2.zero;
        // The bool result is ignored, so if the screen ray misses the canvas plane, Unity leaves
        // localPosition at zero.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(canvas.GetComponent<RectTransform>(), screenPosition, uiCamera, out localPosition);
        return localPosition;
    }
}
