/*
 * A physics ball that spawns with zero mass, gravity and drag and a disabled collider. AddBall or
 * JumpBall scale it up, turn on the collider and apply the values from GameManager's
 * ballParameter. Update asks StageController to remove a ball that has stayed near rest for
 * maxErasingTime. FixedUpdate caps its speed at maxSpeed. Power-up levels 1 to 4 recolour the
 * trail and fire effect. Pause and Resume freeze the ball by switching it to Static, and Dead
 * plays a pop and destroys the ball after 0.6 s.
 */
using System;
using UnityEngine;
using DG.Tweening;
using KoganeUnityLib;

public class Ball : MonoBehaviour {

    public CircleCollider2D coll;
    public Rigidbody2D rb;
    public SpriteRenderer sprite;
    public TrailRenderer trailRenderer;

    BallParameter parameter;

    const float scallUpSize = 1.5f;
    
    public bool scallUp { get; private set; }

    public const int minPowerUpPoint = 1;
    public const int maxPowerUpPoint = 4;
    public int powerUpPoint { get; private set; } = minPowerUpPoint;
    /// <summary>
    /// Only levels 2 and 3 have their own colours; level 4 and any other value use the default
    /// colour.
    /// </summary>
    Color powerUpColor (int num) {
        switch (num) {
        case 2: return ColorUtils.ToRGB (0xF50057);
        case 3: return ColorUtils.ToRGB (0x00E676);
        default: return ColorUtils.ToRGB (0x00B0FF);
        }
    }
    
    public ParticleSystem popEffect;
    public ParticleSystem fireEffect;

    float elapsedTime;

    float maxSpeed;
    
    float maxErasingTime;

    bool start;

    void Awake () {    
        tag = tagName;
        name = tagName;

        // With everything at zero and the collider off, the ball stays inert until AddBall or
        // JumpBall applies the real values.
        rb.mass = 0;
        rb.gravityScale = 0;
        rb.drag = 0;
        rb.angularDrag = 0;
        coll.enabled = false;

        parameter = SingletonMono<GameManager>.Instance.ballParameter;

        maxSpeed = parameter.maxSpeed;
        maxErasingTime = parameter.maxErasingTime;
    }

    void Start () {
        // selectNum is shared by all balls and must be a valid index into BallList.
        sprite.sprite = SingletonMono<GameManager>.Instance.itemParameter.BallList [selectNum].Sprite;
    }

    void Update () {
        if (start) {
            float vel = rb.velocity.magnitude;
            // A speed within 0.5 of zero counts as stopped.
            if (vel.SafeEquals (0f, 0.5f)) {
                // A paused ball is Static, so its stop timer does not advance while it is frozen.
                if (rb.bodyType == RigidbodyType2D.Static) return;

                elapsedTime += Time.deltaTime;
                // For example, with maxErasingTime 3 a ball must stay near rest for 3 seconds in a
                // row before it is removed.
                if (elapsedTime >= maxErasingTime) StageController.Instance.RemoveBall (this);
            }
            else {
                // Any movement resets the timer, so only unbroken time at rest counts.
                elapsedTime = 0f;
            }
        }
    }

    void FixedUpdate () {
        var force = rb.velocity;
        if (force.magnitude >= maxSpeed) {
            // The ball keeps its direction and drops to maxSpeed. For example, velocity (30, 40)
            // has magnitude 50; with maxSpeed 20 it becomes (20·0.6, 20·0.8) = (12, 16).
            var angle = Mathf.Atan2 (rb.velocity.y, rb.velocity.x);
            float x = Mathf.Cos (angle) * maxSpeed;
            float y = Mathf.Sin (angle) * maxSpeed;

            rb.velocity = new Vector2 (x, y);
        }
    }

    public static int basePowerPoint { get; private set; } = 1;
    public static void Init () {
        basePowerPoint = 1;
    }

    public void AddBall () {
        // The physics values ease in over 0.15 s after the scale-up, and start is set 0.15 s after
        // that, so the stop timer does not begin while the ball is still settling.
        transform.DOScale (1f, 0.15f).SetEase (Ease.InCubic).OnComplete (()=> {
            coll.enabled = true;

            DOTween.To (()=>rb.mass, (n)=>rb.mass = n, parameter.mass, 0.15f);
            DOTween.To (()=>rb.gravityScale, (n)=>rb.gravityScale = n, parameter.gravity, 0.15f);
            DOTween.To (()=>rb.drag, (n)=>rb.drag = n, parameter.drag, 0.15f);
            DOTween.To (()=>rb.angularDrag, (n)=>rb.angularDrag = n, parameter.angularDrag, 0.15f);

            DOVirtual.DelayedCall (0.15f, ()=> start = true);

        });
    }

    public void PlusBall (Ball ball) {
        // The new ball goes the other way from the given ball: if that ball moves right or is
        // still, it launches up and to the left at 100–145°; otherwise up and to the right at
        // 35–80°. Both use speed 12.
        if (ball.rb.velocity.x >= 0f) {
            var rad = UnityEngine.Random.Range (100f, 145f) * Mathf.Deg2Rad;
            JumpBall (rad, 12f);
        }
        else {
            var rad = UnityEngine.Random.Range (35f, 80f) * Mathf.Deg2Rad;
            JumpBall (rad, 12f);
        }
    }

    public void PlusBall () {
        // Launches upward somewhere between 45° and 135° at speed 15.
        var rad = UnityEngine.Random.Range (45f, 135f) * Mathf.Deg2Rad;
        JumpBall (rad, 15f);
    }

    void JumpBall (float rad, float speed) {
        
        transform.DOScale (1f, 0.1f).SetEase (Ease.InCubic).OnComplete (()=> {
            coll.enabled = true;

            // Unlike AddBall, this applies the physics values at once, because the ball is given a
            // set velocity straight away.
            rb.mass = parameter.mass;
            rb.gravityScale = parameter.gravity;
            rb.drag = parameter.drag;
            rb.angularDrag = parameter.angularDrag;

            var x = speed * Mathf.Cos (rad);
            var y = speed * Mathf.Sin (rad);
            rb.velocity = new Vector2 (x, y);

            start = true;
        });
    }

    /// <summary>
    /// Adds the speed.
    /// The velocity may be lower than the specified value, and it will be accelerate.
    /// If velocity is higher than the specified value, nothing is done.
    /// </summary>
    /// <param name="bumper">If set to <c>true</c> bumper.</param>
    public void AddSpeed (bool bumper = false) {
        // The speed rises to the minimum and the direction stays the same. A ball at rest gives
        // Atan2(0, 0) = 0, so it is sent straight right. For example, (0, 2) with a minimum of 5
        // becomes (0, 5).
        var rad = Mathf.Atan2 (rb.velocity.y, rb.velocity.x);
        float minSpeed = bumper ? parameter.minCollisionBumperSpeed : parameter.minCollisionNormalSpeed;
        if (rb.velocity.magnitude <= minSpeed) {
            float addSpeedX = Mathf.Cos (rad) * minSpeed;
            float addSpeedY = Mathf.Sin (rad) * minSpeed;

            rb.velocity = new Vector2 (addSpeedX, addSpeedY);
        }
    }

    void OnCollisionEnter2D (Collision2D other) {
        // Touching anything tagged "BallDead" removes the ball through StageController.
        if (other.gameObject.tag == "BallDead") StageController.Instance.RemoveBall (this);
    }

    /// <summary>
    /// This runs only once. The fire effect grows too only when it is showing, which means a power
    /// level above the minimum.
    /// </summary>
    public void ScallUp () {
        if (!scallUp) {
            transform.DOScale (scallUpSize, 0.15f).SetEase (Ease.OutBack);
            if (powerUpPoint > minPowerUpPoint) fireEffect.transform.DOScale (scallUpSize, 0.15f);
            scallUp = true;
        }
    }

    public static void BasePowerUp () {
        // This is static and shared by every ball until Init resets it to 1.
        basePowerPoint ++;
    }

    public void PowerUp () {
        // At maxPowerUpPoint this does nothing. The trail starts at alpha 100/255 and fades to
        // clear.
        if (powerUpPoint < maxPowerUpPoint) {
            powerUpPoint += 1;

            var color = powerUpColor (powerUpPoint);
            trailRenderer.startColor = new Color (color.r, color.g, color.b, 100/255f);
            trailRenderer.endColor = new Color (color.r, color.g, color.b, 0f);

            var fire = fireEffect.colorOverLifetime;
            // The fire fades in over the first 20% of each particle's life and fades out over the
            // last 20%.
            fire.color = new Gradient {
                colorKeys = new [] {
                    new GradientColorKey (color, 0),
                    new GradientColorKey (color, 1),
                },
                alphaKeys = new [] {
                    new GradientAlphaKey (0, 0),
                    new GradientAlphaKey (1, 0.2f),
                    new GradientAlphaKey (1, 0.8f),
                    new GradientAlphaKey (0, 1),
                },
            };
            fireEffect.Play ();

            // A ball that was already scaled up keeps its fire effect at the larger size at once.
            if (scallUp) fireEffect.transform.DOScale (scallUpSize, 0f);
        }
    }
    
    public void Dead () {
        // The ball is hidden at once and loses its collider so it stops colliding. The 0.6 s
        // destroy delay matches the time the fire takes to shrink.
        transform.DOScale (0f, 0f);
        Destroy (coll);

        Pause ();

        popEffect.Play ();
        if (powerUpPoint > minPowerUpPoint) {
            fireEffect.Stop ();
            fireEffect.transform.DOScale (0f, 0.6f);
        }

        Destroy (gameObject, 0.6f);
    }

    float angular;
    Vector2 velocity;

    /// <summary>
    /// Each Pause overwrites the saved motion. Calling Resume without an earlier Pause restores
    /// zero velocity.
    /// </summary>
    public void Pause () {
        angular = rb.angularVelocity;
        velocity = rb.velocity;
        rb.bodyType = RigidbodyType2D.Static;
    }

    public void Resume () {
        rb.bodyType = RigidbodyType2D.Dynamic;
        rb.velocity = velocity;
        rb.angularVelocity = angular;
    }

    public static int selectNum;

    public const string tagName = "Ball";

}
