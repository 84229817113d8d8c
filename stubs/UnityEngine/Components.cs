// A plain stand-in for the Unity engine, written from the callers in src/: physics, rendering, animation
// and sound components. Nothing is drawn or heard: each keeps what the scripts set, so it can be read back.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public float mass = 1;
        public Vector3 velocity;

        /// <summary>
        /// Moves this body's box along direction up to maxDistance and returns each other box it would
        /// meet, with the distance travelled until contact; boxes it already overlaps are not hits.
        /// </summary>
        public RaycastHit[] SweepTestAll(Vector3 direction, float maxDistance)
        {
            var hits = new List<RaycastHit>();
            BoxCollider own = GetComponent<BoxCollider>();
            if (!own) return hits.ToArray();
            Bounds me = own.bounds;
            Vector3 d = direction.normalized;
            foreach (BoxCollider other in FindObjectsOfType<BoxCollider>())
            {
                if (other.gameObject == gameObject) continue;
                Bounds b = other.bounds;
                float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
                for (int i = 0; i < 3; i++)
                {
                    float lo = b.min[i] - me.extents[i] - me.center[i], hi = b.max[i] + me.extents[i] - me.center[i];
                    if (Mathf.Abs(d[i]) < 1e-6f)
                    {
                        if (lo > 0 || hi < 0) exit = float.NegativeInfinity;
                        continue;
                    }
                    float t1 = lo / d[i], t2 = hi / d[i];
                    enter = System.Math.Max(enter, System.Math.Min(t1, t2));
                    exit = System.Math.Min(exit, System.Math.Max(t1, t2));
                }
                if (enter >= 0 && enter <= exit && enter <= maxDistance)
                    hits.Add(new RaycastHit { distance = enter, rigidbody = other.GetComponent<Rigidbody>() });
            }
            return hits.ToArray();
        }
    }

    public struct RaycastHit
    {
        public float distance;
        public Rigidbody rigidbody;
    }

    public class BoxCollider : Component
    {
        public Vector3 center;
        public Vector3 size = new Vector3(1, 1, 1);

        /// <summary>The box in world space.</summary>
        public Bounds bounds => new Bounds(transform.position + center, size);
    }

    public class Material : Object
    {
        public Color color = Color.white;
        public Dictionary<string, float> floats = new Dictionary<string, float>();
        public Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();

        public void SetFloat(string name, float value) => floats[name] = value;
        public void SetVector(string name, Vector4 value) => vectors[name] = value;
        internal Material Copy() => new Material { name = name, color = color, floats = new Dictionary<string, float>(floats), vectors = new Dictionary<string, Vector4>(vectors) };
    }

    public class Renderer : Component
    {
        Material own;
        /// <summary>This renderer's own material.</summary>
        public Material material => own ??= new Material();
    }

    public class Animator : Behaviour
    {
        public Dictionary<string, bool> bools = new Dictionary<string, bool>();
        public void SetBool(string name, bool value) => bools[name] = value;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60, aspect = 16f / 9f;

        /// <summary>The camera tagged MainCamera.</summary>
        public static Camera main => GameObject.FindWithTag("MainCamera")?.GetComponent<Camera>();

        /// <summary>Perspective projection: (0,0) bottom left, (1,1) top right, z the depth in front.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2) * p.z;
            return new Vector3(0.5f + p.x / (h * aspect) / 2, 0.5f + p.y / h / 2, p.z);
        }
    }

    public class AudioClip : Object
    {
        public delegate void PCMReaderCallback(float[] data);
        public int samples, channels, frequency;
        internal PCMReaderCallback reader;
        public float length => (float)samples / frequency;

        /// <summary>A streamed clip's reader is called by the audio device every frame its source plays.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback = null) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, reader = pcmreadercallback };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1;
        float playedAt = -1;
        /// <summary>The clips played with PlayOneShot, in order.</summary>
        public List<AudioClip> oneShots = new List<AudioClip>();

        public bool isPlaying => playedAt >= 0 && clip && (loop || Time.time - playedAt < clip.length);
        public void Play() => playedAt = Time.time;
        public void PlayOneShot(AudioClip oneShot) => oneShots.Add(oneShot);
    }

    public static class AudioSettings
    {
        public static int outputSampleRate => 48000;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object { }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = "";
    }
}
