/*
 * ScriptableObject asset of flipper tuning values, created from the editor menu.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "ScriptableObject/Create FlipperParameter", fileName = "FlipperParameter")]
public class FlipperParameter : ScriptableObject
{
    public float mass;

    public float gravity;

    public float drag;

    public float angularDrag;

    public float force;

    /// <summary>
    /// Integer, so only whole values fit.
    /// </summary>
    public int angle;
}
