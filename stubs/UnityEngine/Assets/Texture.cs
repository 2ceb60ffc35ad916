// Stand-in for the Unity engine (assets): textures hold real RGBA32 pixels, rows bottom-up as in Unity.
using System;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }
    public enum TextureWrapMode { Repeat, Clamp }

    public partial class Texture : Object
    {
        // Four bytes a pixel, row 0 at the bottom: the layout Unity's pixel APIs expose.
        internal byte[] _pixels = Array.Empty<byte>();
        internal int _width, _height;

        public int width => _width;
        public int height => _height;
        public TextureWrapMode wrapMode { get; set; }

        internal void Allocate(int w, int h)
        {
            _width = Math.Max(w, 0);
            _height = Math.Max(h, 0);
            _pixels = new byte[_width * _height * 4];
        }

        // Camera.Render's plain renderer.
        internal void Fill(Color c)
        {
            for (int i = 0; i < _pixels.Length; i += 4) Put(i, c);
        }

        internal void Put(int i, Color c)
        {
            _pixels[i] = ToByte(c.r);
            _pixels[i + 1] = ToByte(c.g);
            _pixels[i + 2] = ToByte(c.b);
            _pixels[i + 3] = ToByte(c.a);
        }

        private static byte ToByte(float f) => (byte)Math.Round(Math.Clamp(f, 0f, 1f) * 255f);
    }

    public partial class Texture2D : Texture
    {
        // Pixels are held as RGBA32 whatever the format asked for.
        public Texture2D(int width, int height, TextureFormat textureFormat = TextureFormat.RGBA32, bool mipChain = true) => Allocate(width, height);

        // Pixels live on the CPU side only, so there is nothing to upload.
        public void Apply() { }

        public bool Reinitialize(int width, int height)
        {
            Allocate(width, height);
            return true;
        }

        /// <summary>Copies a rectangle of RenderTexture.active (bottom-left origin) to (destX, destY).</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var src = RenderTexture.active;
            if (src == null) return;
            int sx = (int)source.x, sy = (int)source.y, w = (int)source.width, h = (int)source.height;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int fx = sx + x, fy = sy + y, tx = destX + x, ty = destY + y;
                    if (fx < 0 || fy < 0 || fx >= src._width || fy >= src._height) continue;
                    if (tx < 0 || ty < 0 || tx >= _width || ty >= _height) continue;
                    Buffer.BlockCopy(src._pixels, (fy * src._width + fx) * 4, _pixels, (ty * _width + tx) * 4, 4);
                }
        }
    }
}
