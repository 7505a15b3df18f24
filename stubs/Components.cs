// Stand-in for the Unity engine: built-in components, physics, input, PlayerPrefs and blank assets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class Sprite : Object { }
    public class AudioClip : Object { }

    public class Material : Object
    {
        public Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public void SetColor(string property, Color color) => colors[property] = color;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip lastClip;
        public void PlayOneShot(AudioClip clip) => lastClip = clip;
    }

    public class ParticleSystem : Component
    {
        public bool stopped;
        public void Stop(bool withChildren) => stopped = true;
    }

    public class Canvas : Behaviour { }

    public class CanvasGroup : Component
    {
        public float alpha = 1;
        public bool blocksRaycasts = true;
    }

    /// <summary>Bools and floats, plus what the unit's clips hold: an ability event and a clip length.</summary>
    public class Animator : Behaviour
    {
        Dictionary<string, bool> bools = new Dictionary<string, bool>();
        Dictionary<string, float> floats = new Dictionary<string, float>();
        public float speed = 1;
        public string abilityEvent;
        public float clipLength = 1;
        float clipTime;
        string playing;

        public bool GetBool(string name) => bools.TryGetValue(name, out bool v) && v;
        public void SetBool(string name, bool value) => bools[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out float v) ? v : 0;
        public void SetFloat(string name, float value) => floats[name] = value;

        internal void Tick()
        {
            string clip = GetBool("Dead") ? null : GetBool("Ability") && !string.IsNullOrEmpty(abilityEvent) ? abilityEvent : GetBool("Attack") ? "Attack" : null;
            if (clip != playing) clipTime = 0;
            playing = clip;
            if (clip == null) return;
            // Unlike Unity, which runs clips from an animator controller and fires events set on
            // them, this stub sends the clip's name as a message every clipLength seconds, with
            // Attack scaled by the AttackSpeed float.
            clipTime += Time.deltaTime * speed * (clip == "Attack" ? GetFloat("AttackSpeed") : 1);
            if (clipTime >= clipLength)
            {
                clipTime -= clipLength;
                gameObject.SendMessage(clip);
            }
        }
    }

    /// <summary>Looks straight down on the board: x to the right, z up the screen.</summary>
    public class Camera : Behaviour
    {
        public float pixelsPerUnit = 40, width = 1280, height = 720;
        public static Camera main => GameObject.FindGameObjectWithTag("MainCamera")?.GetComponent<Camera>();

        /// <summary>
        /// Unlike Unity, the camera's rotation and projection are ignored: the point is mapped
        /// straight down at a fixed pixelsPerUnit.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3((p.x - c.x) * pixelsPerUnit + width / 2, (p.z - c.z) * pixelsPerUnit + height / 2, c.y - p.y);
        }

        public Ray ScreenPointToRay(Vector3 s)
        {
            Vector3 c = transform.position;
            return new Ray(new Vector3((s.x - width / 2) / pixelsPerUnit + c.x, c.y, (s.y - height / 2) / pixelsPerUnit + c.z), Vector3.down);
        }
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public float distance;
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    /// <summary>Axis-aligned: rotation and scale are not applied.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
        internal Vector3 min => transform.position + center - size / 2;
        internal Vector3 max => transform.position + center + size / 2;
    }

    public static class Physics
    {
        static IEnumerable<BoxCollider> Colliders() => Engine.objects.Where(o => !o.destroyed && o.activeInHierarchy)
            .SelectMany(o => o.components.OfType<BoxCollider>()).Where(c => c.enabled && !c.destroyed);

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents)
        {
            Vector3 lo = center - halfExtents, hi = center + halfExtents;
            return Colliders().Where(c => c.min.x <= hi.x && c.max.x >= lo.x && c.min.y <= hi.y && c.max.y >= lo.y && c.min.z <= hi.z && c.max.z >= lo.z).ToArray<Collider>();
        }

        public static bool Raycast(Ray ray, out RaycastHit hit) => Raycast(ray.origin, ray.direction, out hit);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit)
        {
            hit = new RaycastHit { distance = float.MaxValue };
            float[] o = { origin.x, origin.y, origin.z }, d = { direction.x, direction.y, direction.z };
            foreach (BoxCollider c in Colliders())
            {
                float[] lo = { c.min.x, c.min.y, c.min.z }, hi = { c.max.x, c.max.y, c.max.z };
                float near = 0, far = float.MaxValue;
                for (int i = 0; i < 3 && near <= far; i++)
                {
                    if (Math.Abs(d[i]) < 1e-9f)
                    {
                        if (o[i] < lo[i] || o[i] > hi[i]) far = -1;
                        continue;
                    }
                    float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                }
                if (near <= far && near < hit.distance) hit = new RaycastHit { collider = c, distance = near };
            }
            return hit.collider != null;
        }
    }

    public static class Input
    {
        /// <summary>
        /// Settable here so the host can move the mouse; in Unity, mousePosition is read-only.
        /// </summary>
        public static Vector3 mousePosition;
        static bool held, down, up;
        public static bool GetMouseButtonDown(int button) => button == 0 && down;
        public static bool GetMouseButtonUp(int button) => button == 0 && up;

        /// <summary>The host presses or releases the left button for the next frame.</summary>
        public static void SetMouseButton(bool pressed)
        {
            down = pressed && !held;
            up = !pressed && held;
            held = pressed;
        }

        internal static void EndFrame() => down = up = false;
    }

    /// <summary>Written through to the file named by the PLAYERPREFS_FILE environment variable.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, int> values;
        static string FilePath => Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") ?? "playerprefs.txt";
        static Dictionary<string, int> Values => values ?? Load();

        public static Dictionary<string, int> Load()
        {
            values = new Dictionary<string, int>();
            if (File.Exists(FilePath))
                foreach (string line in File.ReadAllLines(FilePath))
                    values[line.Substring(0, line.LastIndexOf('='))] = int.Parse(line.Substring(line.LastIndexOf('=') + 1));
            return values;
        }

        static void Save() => File.WriteAllLines(FilePath, Values.Select(p => p.Key + "=" + p.Value));

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out int v) ? v : defaultValue;
        public static bool HasKey(string key) => Values.ContainsKey(key);

        /// <summary>
        /// Writes the file on every SetInt, where Unity keeps changes in memory until Save or quit.
        /// </summary>
        public static void SetInt(string key, int value)
        {
            Values[key] = value;
            Save();
        }

        public static void DeleteKey(string key)
        {
            if (Values.Remove(key)) Save();
        }
    }
}

namespace UnityEngine.Audio { class AudioNamespace { } }
namespace UnityEngine.Purchasing { class PurchasingNamespace { } }
