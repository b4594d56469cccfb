// Stand-in for the Unity engine (it is not rebuilt): colours, textures kept as pixels in memory,
// and the materials that show them. Rows are counted from the bottom, as in the engine.
using System.Collections.Generic;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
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

        public static bool operator ==(Color lhs, Color rhs)
        {
            return lhs.r == rhs.r && lhs.g == rhs.g && lhs.b == rhs.b && lhs.a == rhs.a;
        }

        public static bool operator !=(Color lhs, Color rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object other)
        {
            return other is Color color && this == color;
        }

        public override int GetHashCode()
        {
            return (r, g, b, a).GetHashCode();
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

        public static implicit operator Color(Color32 c)
        {
            return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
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

    public enum TextureFormat
    {
        RGBA32 = 4
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        /// <summary>RGBA bytes, row 0 being the bottom row.</summary>
        internal byte[] pixels;

        protected Texture(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new byte[width * height * 4];
        }
    }

    public class Texture2D : Texture
    {
        /// <summary>
        /// The format and mipChain arguments are ignored: pixels are always four bytes each with no
        /// mip levels, whereas Unity honours both.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : base(width, height)
        {
        }

        /// <summary>Decodes a PNG; its top row becomes the texture's last row.</summary>
        internal static Texture2D FromPNG(byte[] data)
        {
            var image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            var texture = new Texture2D(image.Width, image.Height, TextureFormat.RGBA32, false);
            FlipRows(image.Data, texture.pixels, image.Width, image.Height);
            return texture;
        }

        private static void FlipRows(byte[] from, byte[] to, int width, int height)
        {
            int stride = width * 4;
            for (int row = 0; row < height; row++)
            {
                System.Array.Copy(from, row * stride, to, (height - 1 - row) * stride, stride);
            }
        }

        public Color GetPixel(int x, int y)
        {
            int i = (y * width + x) * 4;
            return new Color32(pixels[i], pixels[i + 1], pixels[i + 2], pixels[i + 3]);
        }

        /// <summary>Copies a rectangle of the active RenderTexture into this texture.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var active = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
            {
                System.Array.Copy(active.pixels, (((int)source.y + y) * active.width + (int)source.x) * 4, pixels, ((destY + y) * width + destX) * 4, (int)source.width * 4);
            }
        }

        /// <summary>
        /// Does nothing, since the pixels already are the texture. In Unity this uploads changes
        /// made by ReadPixels or SetPixel to the GPU, and they are not shown without it.
        /// </summary>
        public void Apply()
        {
        }

        public byte[] EncodeToPNG()
        {
            var data = new byte[pixels.Length];
            FlipRows(pixels, data, width, height);
            using (var stream = new MemoryStream())
            {
                new ImageWriter().WritePng(data, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
                return stream.ToArray();
            }
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;

        public RenderTexture(int width, int height, int depth) : base(width, height)
        {
        }

        /// <summary>Frees the pixels.</summary>
        public void Release()
        {
            pixels = null;
        }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest)
        {
            // Copies raw bytes without scaling, filling dest from the start of source, whereas
            // Unity scales the source to fit the destination.
            System.Array.Copy(source.pixels, dest.pixels, dest.pixels.Length);
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        public void SetTexture(string name, Texture value)
        {
            textures[name] = value;
        }

        public Texture GetTexture(string name)
        {
            return textures.TryGetValue(name, out var value) ? value : null;
        }
    }

    public class Renderer : Component
    {
        public Material material { get; } = new Material();
    }
}
