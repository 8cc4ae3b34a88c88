/*
 * Editor-created asset that stores one ball's tuning values: physics settings, a speed cap,
 * collision speed thresholds and a maximum erasing time.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "ScriptableObject/Create BallParameter", fileName = "BallParameter")]
public class BallParameter : ScriptableObject
{
    public float mass;
    public float gravity;
    public float drag;
    public float angularDrag;

    public float maxSpeed;

    public float minCollisionNormalSpeed;
    public float minCollisionBumperSpeed;

    public float maxErasingTime;
}
