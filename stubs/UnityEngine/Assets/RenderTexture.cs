// Stand-in for the Unity engine (assets): render targets with real pixels that Camera.Render, Graphics.Blit and ReadPixels move.
using System;

namespace UnityEngine
{
    public partial class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            Allocate(width, height);
            this.depth = depth;
        }

        public static RenderTexture active { get; set; }
        public int depth { get; set; }

        public void Release() => Array.Clear(_pixels, 0, _pixels.Length);

        // No pool: each call gives a new texture, and releasing it destroys it.
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0) => new RenderTexture(width, height, depthBuffer);

        public static void ReleaseTemporary(RenderTexture temp) => Destroy(temp);
    }

    public static partial class Graphics
    {
        /// <summary>Copies source into dest when both are the same size (no scaling: sizes that differ copy nothing); dest becomes the active target.</summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            RenderTexture.active = dest;
            if (source == null || dest == null) return;   // a null dest is the screen, which holds no pixels here
            if (source._width == dest._width && source._height == dest._height)
                Buffer.BlockCopy(source._pixels, 0, dest._pixels, 0, dest._pixels.Length);
        }
    }
}
