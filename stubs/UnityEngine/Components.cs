// Stand-in for the Unity engine (UnityEngine): camera, 2D physics, audio, particles and renderers. They
// hold their state and simulate nothing; the host reports contacts through PlayerLoop.Contact.
namespace UnityEngine
{
    public sealed class Sprite : Object { public static Sprite Blank(string name) => new Sprite { name = name }; }
    public sealed class AudioClip : Object { public static AudioClip Blank(string name) => new AudioClip { name = name }; }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public static Camera main
        {
            get
            {
                foreach (var c in PlayerLoop.LiveComponents())
                    if (c is Camera cam && cam.gameObject.activeInHierarchy && cam.tag == "MainCamera") return cam;
                return null;
            }
        }
        float unitsPerPixel => 2f * orthographicSize / Screen.height;
        /// <summary>
        /// The mapping assumes an orthographic, unrotated camera and keeps p.z as the world z,
        /// unlike Unity, which treats the screen z as a distance in front of the camera.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            var c = transform.position;
            return new Vector3(c.x + (p.x - Screen.width / 2f) * unitsPerPixel, c.y + (p.y - Screen.height / 2f) * unitsPerPixel, p.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var c = transform.position;
            return new Vector3((p.x - c.x) / unitsPerPixel + Screen.width / 2f, (p.y - c.y) / unitsPerPixel + Screen.height / 2f, p.z);
        }
    }

    public enum RigidbodyType2D { Dynamic, Kinematic, Static }
    public class Rigidbody2D : Component
    {
        public float mass = 1, gravityScale = 1, drag, angularDrag = 0.05f, angularVelocity;
        public Vector2 velocity;
        public RigidbodyType2D bodyType;
    }

    public class PhysicsMaterial2D : Object
    {
        public float bounciness, friction;
        public PhysicsMaterial2D() { }
        public PhysicsMaterial2D(string name) { this.name = name; }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public PhysicsMaterial2D sharedMaterial;
    }
    public class BoxCollider2D : Collider2D { public Vector2 size = Vector2.one; }
    public class CircleCollider2D : Collider2D { public float radius = 0.5f; }
    public class PolygonCollider2D : Collider2D
    {
        public Vector2[][] paths = new Vector2[1][];
        public void SetPath(int index, Vector2[] points) => paths[index] = points;
    }

    public class Collision2D
    {
        public Collider2D collider { get; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
        public Collision2D(Collider2D collider) { this.collider = collider; }
    }

    public class AudioSource : Behaviour
    {
        public bool mute, loop, playOnAwake = true;
        public float volume = 1f;
        public AudioClip clip;
        /// <summary>
        /// isPlaying stays true until Stop is called, unlike Unity, where it turns false once a
        /// non-looping clip finishes.
        /// </summary>
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = clip != null;
        public void Stop() => isPlaying = false;
        public void PlayOneShot(AudioClip c) { }
    }

    public class ParticleSystem : Component
    {
        int maxParticles = 1000;
        Gradient colorOverLifetimeGradient;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public MainModule main => new MainModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public int maxParticles { get => ps.maxParticles; set => ps.maxParticles = value; }
        }
        public struct ColorOverLifetimeModule
        {
            readonly ParticleSystem ps;
            internal ColorOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }
            public MinMaxGradient color { get => ps.colorOverLifetimeGradient; set => ps.colorOverLifetimeGradient = value.gradient; }
        }
        public struct MinMaxGradient
        {
            public Gradient gradient;
            public static implicit operator MinMaxGradient(Gradient g) => new MinMaxGradient { gradient = g };
        }
    }

    public class Renderer : Component { }
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }
    public class TrailRenderer : Renderer { public Color startColor = Color.white, endColor = Color.white; }
}
