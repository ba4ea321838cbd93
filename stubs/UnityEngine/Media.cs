// Stand-in for UnityEngine's audio, particles, canvas, materials, textures and sprites: the members that
// the scripts call, keeping their state plainly, with no sound card or GPU behind them.
using System;
using System.Collections.Generic;
using System.Linq;
using StbImageSharp;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public int samples { get; private set; }
        public int frequency { get; private set; }

        public float length
        {
            get { return samples / (float)frequency; }
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
        }
    }

    /// <summary>
    /// Plays until its clip's length has passed, unless it loops.
    /// </summary>
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        float level = 1;
        bool playing;
        float startedAt;

        /// <summary>
        /// Kept within 0..1, as the engine does.
        /// </summary>
        public float volume
        {
            get { return level; }
            set { level = Mathf.Clamp01(value); }
        }

        public bool isPlaying
        {
            get { return playing && clip != null && (loop || Time.time - startedAt < clip.length); }
        }

        public void Play()
        {
            playing = true;
            startedAt = Time.time;
        }

        public void Stop()
        {
            playing = false;
        }
    }

    /// <summary>
    /// Emits ten particles a second while playing; Clear removes those alive.
    /// </summary>
    public sealed class ParticleSystem : Component
    {
        const float Rate = 10;
        bool playing;
        float emitted, since;

        public bool isPlaying
        {
            get { return playing; }
        }

        /// <summary>
        /// Particles here never die, so the count keeps growing while playing and drops only
        /// through Clear; in Unity, particles die at the end of their lifetime and their number is
        /// capped.
        /// </summary>
        public int particleCount
        {
            get
            {
                Emit();
                return (int)emitted;
            }
        }

        public void Play(bool withChildren = true)
        {
            foreach (var system in Systems(withChildren))
            {
                system.Emit();
                system.playing = true;
            }
        }

        public void Clear(bool withChildren = true)
        {
            foreach (var system in Systems(withChildren))
            {
                system.Emit();
                system.emitted = 0;
            }
        }

        IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }

        void Emit()
        {
            if (playing)
            {
                emitted += (Time.time - since) * Rate;
            }
            since = Time.time;
        }
    }

    public sealed class Canvas : Behaviour
    {
        public bool isRootCanvas
        {
            get
            {
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    if (t.GetComponent<Canvas>() != null)
                    {
                        return false;
                    }
                }
                return true;
            }
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1;
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader here, while Unity returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader?.name;
        }

        public Shader shader { get; }

        public void SetFloat(string name, float value)
        {
            floats[name] = value;
        }

        public float GetFloat(string name)
        {
            return floats.TryGetValue(name, out var value) ? value : 0;
        }
    }

    public enum TextureFormat
    {
        RGBA32 = 4
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    /// <summary>
    /// Pixels kept row by row from the bottom, as Unity keeps them; LoadImage decodes PNG and JPEG
    /// through StbImageSharp.
    /// </summary>
    public sealed class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
            mipmapCount = mipChain ? 1 + (int)Math.Log2(Math.Max(1, Math.Max(width, height))) : 1;
            pixels = new Color[width * height];
        }

        public TextureFormat format { get; private set; }
        public int mipmapCount { get; private set; }

        /// <summary>
        /// The mip level is ignored here and in SetPixels, so this always returns the full-size
        /// pixels; Unity works on that level's smaller array.
        /// </summary>
        public Color[] GetPixels(int miplevel = 0)
        {
            return (Color[])pixels.Clone();
        }

        public void SetPixels(Color[] colors, int miplevel = 0)
        {
            if (colors.Length != pixels.Length)
            {
                throw new ArgumentException("Array size must be at least width*height");
            }
            pixels = (Color[])colors.Clone();
        }

        /// <summary>
        /// Coordinates are not checked here: an x outside the width reads a pixel of another row or
        /// throws; Unity clamps or repeats them by the wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y)
        {
            return pixels[y * width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            pixels[y * width + x] = color;
        }

        /// <summary>
        /// Nothing to upload: the stand-in has no GPU, and the pixels are already in place.
        /// </summary>
        public void Apply(bool updateMipmaps = true)
        {
        }

        /// <summary>
        /// The format is set to RGBA32 for any image; Unity's LoadImage gives ARGB32 for PNG and
        /// RGB24 for JPEG.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            width = image.Width;
            height = image.Height;
            format = TextureFormat.RGBA32;
            pixels = new Color[width * height];
            for (int i = 0; i < pixels.Length; i++)
            {
                int x = i % width, row = height - 1 - i / width, at = (row * width + x) * 4;
                pixels[i] = new Color(image.Data[at] / 255f, image.Data[at + 1] / 255f, image.Data[at + 2] / 255f, image.Data[at + 3] / 255f);
            }
            return true;
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        /// <summary>
        /// The pivot is stored as given. Unity reads it as a fraction of the rect from 0 to 1 and
        /// reports Sprite.pivot in pixels.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture.name };
        }
    }
}
