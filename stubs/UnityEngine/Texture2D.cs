// Stand-in for Unity's UnityEngine.Texture2D: a texture that keeps its pixels (RGBA32, row 0 at the bottom).
using System;

namespace UnityEngine
{
    public partial class Texture2D : Texture
    {
        Color32[] _pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            if (width <= 0 || height <= 0) throw new ArgumentException("Texture2D size must be positive");
            _width = width;
            _height = height;
            _pixels = new Color32[width * height];
        }

        int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Repeat)
            {
                x = ((x % _width) + _width) % _width;
                y = ((y % _height) + _height) % _height;
            }
            else
            {
                x = Mathf.Clamp(x, 0, _width - 1);
                y = Mathf.Clamp(y, 0, _height - 1);
            }
            return y * _width + x;
        }

        public void SetPixel(int x, int y, Color color) { _pixels[Index(x, y)] = color; }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length < _pixels.Length)
                throw new ArgumentException("Array size must be at least width*height");
            Array.Copy(colors, _pixels, _pixels.Length);
        }

        public Color32[] GetPixels32() { return (Color32[])_pixels.Clone(); }

        // Unity uploads the pixels to the GPU; here they are already where they are read from.
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
    }
}
