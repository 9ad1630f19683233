// Stand-in for the Unity engine, which cannot run here: textures with real pixels (PNG through the
// BigGustave package), a camera that renders nothing, and the UI, event and event system types.
using System;
using System.Linq;
using BigGustave;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24,
        ARGB32,
        BGRA32,
        RGB565
    }

    public enum FilterMode
    {
        Bilinear
    }

    public enum TextureWrapMode
    {
        Clamp
    }

    public class Texture : Object
    {
        // Pixels run bottom row first, as the engine's pixel arrays do.
        internal Color32[] m_Pixels;

        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }

        internal Texture(int width, int height)
        {
            this.width = width;
            this.height = height;
            m_Pixels = new Color32[width * height];
        }

        /// <summary>
        /// Unity returns the graphics API's native texture handle here; this stub returns the
        /// object's hash code, so the value only tells textures apart.
        /// </summary>
        public IntPtr GetNativeTexturePtr()
        {
            return new IntPtr(GetHashCode());
        }
    }

    public sealed class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth) : base(width, height)
        {
        }
    }

    public sealed class Texture2D : Texture
    {
        /// <summary>
        /// The format and mip flag are ignored here, unlike Unity: every texture keeps 32-bit
        /// colour pixels.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : base(width, height)
        {
        }

        public Color32[] GetPixels32()
        {
            return (Color32[])m_Pixels.Clone();
        }

        public void SetPixels32(Color32[] colors)
        {
            m_Pixels = (Color32[])colors.Clone();
        }

        /// <summary>
        /// Unity uploads the pixels to the GPU here; this stub does nothing, since its pixel array
        /// is the only copy and is read directly.
        /// </summary>
        public void Apply()
        {
        }

        public void ReadPixels(Rect source, int destX, int destY)
        {
            Texture from = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    m_Pixels[(destY + y) * width + destX + x] = from.m_Pixels[((int)source.y + y) * from.width + (int)source.x + x];
                }
            }
        }

        public byte[] EncodeToPNG()
        {
            PngBuilder builder = PngBuilder.Create(width, height, true);
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                Color32 c = m_Pixels[i];
                builder.SetPixel(new Pixel(c.r, c.g, c.b, c.a, false), i % width, height - 1 - i / width);
            }
            return builder.Save();
        }

        /// <summary>
        /// This stub reads only PNG and never returns false, where Unity also reads JPEG and
        /// returns false for data it cannot decode.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            Png png = Png.Open(data);
            width = png.Width;
            height = png.Height;
            m_Pixels = new Color32[width * height];
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                Pixel p = png.GetPixel(i % width, height - 1 - i / width);
                m_Pixels[i] = new Color32(p.R, p.G, p.B, p.A);
            }
            return true;
        }
    }

    // No renderer is rebuilt: a render leaves the target blank.
    public sealed class Camera : Behaviour
    {
        public RenderTexture targetTexture { get; set; }

        public void Render()
        {
            Array.Clear(targetTexture.m_Pixels);
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private UnityAction m_Calls;

        public void AddListener(UnityAction call)
        {
            m_Calls += call;
        }

        public void Invoke()
        {
            m_Calls?.Invoke();
        }
    }

    public class UnityEvent<T0>
    {
        private UnityAction<T0> m_Calls;

        public void AddListener(UnityAction<T0> call)
        {
            m_Calls += call;
        }

        public void Invoke(T0 arg0)
        {
            m_Calls?.Invoke(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour
    {
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem)
        {
        }
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
    }

    public class RawImage : Behaviour
    {
        public Texture texture { get; set; }
    }

    public class Text : Behaviour
    {
        public string text { get; set; } = "";
    }

    public class Selectable : Behaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public UnityEvent onClick { get; } = new UnityEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            if (interactable)
            {
                onClick.Invoke();
            }
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        private bool m_IsOn = true;

        public UnityEvent<bool> onValueChanged { get; } = new UnityEvent<bool>();

        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn != value)
                {
                    m_IsOn = value;
                    onValueChanged.Invoke(value);
                }
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (interactable)
            {
                isOn = !isOn;
            }
        }
    }
}
