// Stand-in for the Unity engine, which cannot run here: resources, audio, animation, logging, math
// and the platform calls. It prints what a phone would let a user hear or see happen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("[warning] " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("[error] " + message);
        }

        internal static string Format(float value)
        {
            return value.ToString("0.##", CultureInfo.InvariantCulture);
        }
    }

    public static class Application
    {
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH")
                    ?? Path.Combine(AppContext.BaseDirectory, "persistent");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static void OpenURL(string url)
        {
            Debug.Log("[browser] opens " + url);
        }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object
        {
            if (!s_Loaded.ContainsKey(path))
            {
                string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".wav");
                if (typeof(T) == typeof(GameObject) && Engine.s_Prefabs.ContainsKey(path))
                {
                    s_Loaded[path] = new GameObject(path, Engine.s_Prefabs[path]);
                }
                else if (typeof(T) == typeof(AudioClip) && File.Exists(file))
                {
                    byte[] wav = File.ReadAllBytes(file);
                    // Unity decodes the audio; this stub only works out the length from the WAV
                    // header: the bytes after a 44-byte header over the byte rate at offset 28, so
                    // 88,244 bytes at 44,100 bytes a second give 2 s.
                    float length = (wav.Length - 44) / (float)BitConverter.ToInt32(wav, 28);
                    s_Loaded[path] = new AudioClip { name = Path.GetFileName(path), length = length };
                }
                else
                {
                    return null;
                }
            }
            return s_Loaded[path] as T;
        }

        /// <summary>
        /// Loads at once and is already done, where Unity's request finishes over later frames.
        /// </summary>
        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            return new ResourceRequest { asset = Load<T>(path), isDone = true };
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (string key in s_Loaded.Where(p => p.Value == assetToUnload).Select(p => p.Key).ToList())
            {
                s_Loaded.Remove(key);
            }
        }

        /// <summary>
        /// Unloads nothing here and is already done, unlike Unity, which frees unreferenced assets
        /// over time.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation { isDone = true };
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public sealed class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    public sealed class AudioSource : Behaviour
    {
        private bool m_Mute;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;

        public bool mute
        {
            get { return m_Mute; }
            set
            {
                if (m_Mute != value)
                {
                    Debug.Log("[audio] " + name + (value ? " muted" : " unmuted"));
                }
                m_Mute = value;
            }
        }

        public void Play()
        {
            Say(clip, loop ? ", looping" : "");
        }

        public void PlayOneShot(AudioClip clip)
        {
            Say(clip, ", once");
        }

        public void Stop()
        {
            Debug.Log("[audio] " + name + " stops");
        }

        private void Say(AudioClip played, string how)
        {
            Debug.Log("[audio] " + name + " plays " + played.name + " at volume " + Debug.Format(volume) + how + (mute ? " (muted)" : ""));
        }
    }

    public sealed class AnimationState
    {
        public float speed = 1f;
        public float length;
    }

    public sealed class Animation : Behaviour
    {
        private readonly List<KeyValuePair<string, AnimationState>> m_Clips = new List<KeyValuePair<string, AnimationState>>();
        private string m_Playing;

        public AnimationState this[string name]
        {
            get { return m_Clips.FirstOrDefault(c => c.Key == name).Value; }
        }

        // For the host, which stands in for the animation clips that the scene would hold.
        public void AddClip(string name, float length)
        {
            m_Clips.Add(new KeyValuePair<string, AnimationState>(name, new AnimationState { length = length }));
        }

        public bool Play()
        {
            return Play(m_Clips[0].Key);
        }

        public bool Play(string animation)
        {
            if (this[animation] == null)
            {
                Debug.Log("[animation] " + name + " has no clip " + animation);
                return false;
            }
            m_Playing = animation;
            Debug.Log("[animation] " + name + " plays " + animation + " at speed " + Debug.Format(this[animation].speed));
            return true;
        }

        public void Stop()
        {
            if (m_Playing != null)
            {
                Debug.Log("[animation] " + name + " stops " + m_Playing);
            }
            m_Playing = null;
        }
    }

    public struct AnimatorStateInfo
    {
        public int fullPathHash { get; internal set; }
        public float normalizedTime { get; internal set; }
    }

    // Has no controller: it holds no states, so views never wait for a clip.
    public sealed class Animator : Behaviour
    {
        /// <summary>
        /// This polynomial hash is not the one Unity uses, so its values only match others made by
        /// this method.
        /// </summary>
        public static int StringToHash(string name)
        {
            return name.Aggregate(17, (hash, c) => hash * 31 + c);
        }

        public bool HasState(int layerIndex, int stateID)
        {
            return false;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo();
        }

        public void SetTrigger(string name)
        {
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool blocksRaycasts { get; set; } = true;
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 360 by 640 in this stub, where Unity reports the device's screen.
        /// </summary>
        public static int width
        {
            get { return 360; }
        }

        public static int height
        {
            get { return 640; }
        }

        public static int sleepTimeout { get; set; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class GL
    {
        public static void InvalidateState()
        {
        }
    }

    public class WWWForm
    {
        internal byte[] m_Contents;
        internal string m_FileName;

        /// <summary>
        /// Keeps only the last file and ignores the field name, where Unity's form holds every
        /// field it is given.
        /// </summary>
        public void AddBinaryData(string fieldName, byte[] contents, string fileName)
        {
            m_Contents = contents;
            m_FileName = fileName;
        }
    }

    public static class Mathf
    {
        public static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * Math.Clamp(t, 0f, 1f);
        }

        public static int Clamp(int value, int min, int max)
        {
            return value < min ? min : value > max ? max : value;
        }
    }

    public static class Random
    {
        private static readonly System.Random s_Random = new System.Random();

        public static int Range(int min, int max)
        {
            return s_Random.Next(min, max);
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public struct Quaternion
    {
        public static Quaternion identity
        {
            get { return new Quaternion(); }
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color32 Lerp(Color32 a, Color32 b, float t)
        {
            t = Math.Clamp(t, 0f, 1f);
            return new Color32((byte)(a.r + (b.r - a.r) * t), (byte)(a.g + (b.g - a.g) * t), (byte)(a.b + (b.b - a.b) * t), (byte)(a.a + (b.a - a.a) * t));
        }
    }
}
