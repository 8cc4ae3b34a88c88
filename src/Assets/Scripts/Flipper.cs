/*
 * Swings one flipper. TouchStart and Drag set it to the configured angle, with angular velocity
 * direction times force. TouchEnd sets angle 0 with that velocity reversed. Awake copies mass,
 * gravity and both drags from the FlipperParameter asset to the Rigidbody2D, and only TouchStart
 * plays the sound and, when enabled, taptic feedback.
 */
using UnityEngine;
using TapticPlugin;
using KoganeUnityLib;

public class Flipper : MonoBehaviour
{
    public SpriteRenderer sr;
    public Collider2D coll;

    public bool shot { get; private set; }

    FlipperParameter parameter;
    Rigidbody2D rb;

    // 左は反時計回り、右は時計回りに打ち上げる
    float direction;

    void Awake()
    {
        parameter = Resources.Load<FlipperParameter>("ScriptableObject/FlipperParameter");
        rb = GetComponent<Rigidbody2D>();
        rb.mass = parameter.mass;
        rb.gravityScale = parameter.gravity;
        rb.drag = parameter.drag;
        rb.angularDrag = parameter.angularDrag;
        // A starting x of -1.3 gives direction 1, as the left flipper has; an x of exactly 0
        // counts as right and gives -1.
        direction = transform.position.x < 0f ? 1f : -1f;
    }

    public void TouchStart()
    {
        shot = true;
        SoundManager.PlaySe(SoundManager.Se.FLIPPER);
        if (GameManager.taptic)
        {
            TapticManager.Impact(ImpactFeedback.Midium);
        }
        Swing(parameter.angle, parameter.force);
    }

    // 指が離れるまで上げたまま
    public void Drag()
    {
        if (shot) Swing(parameter.angle, parameter.force);
    }

    public void TouchEnd()
    {
        shot = false;
        Swing(0, -parameter.force);
    }

    void Swing(float angle, float force)
    {
        rb.angularVelocity = direction * force;
        this.SetEulerAngleZ(direction * angle);
    }
}
