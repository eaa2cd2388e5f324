// Stand-in for Unity's assets: AssetBundle, Texture2D with ImageConversion.LoadImage, Sprite,
// Animator and AnimationClip. A bundle here is a stand-in format, UTF-8 text: its first line is the
// bundle's name, each further line the name of one GameObject asset. LoadImage reads a PNG's size
// from its IHDR header and decodes no pixels.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        private static readonly List<AssetBundle> Loaded = new List<AssetBundle>();
        private Object[] _assets;

        /// <summary>Null when a bundle of that name is already loaded, as the engine does.</summary>
        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            string[] lines = Encoding.UTF8.GetString(binary).Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            if (lines.Length == 0) return null;
            if (Loaded.Any(b => b != null && b.name == lines[0]))
            {
                Console.WriteLine("[Unity] The AssetBundle '" + lines[0] + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            var bundle = new AssetBundle { name = lines[0] };
            bundle._assets = lines.Skip(1).Select(asset => (Object)new GameObject(asset)).ToArray();
            Loaded.Add(bundle);
            return bundle;
        }

        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles() => Loaded.Where(b => b != null).ToArray();

        public T[] LoadAllAssets<T>() where T : Object => _assets.OfType<T>().ToArray();
    }

    public enum TextureFormat
    {
        RGBA32 = 4,
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }
    }

    public static class ImageConversion
    {
        private static readonly byte[] PngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            if (data.Length < 24 || !data.Take(8).SequenceEqual(PngSignature) || Encoding.ASCII.GetString(data, 12, 4) != "IHDR") return false;
            tex.width = BigEndian(data, 16);
            tex.height = BigEndian(data, 20);
            return true;
        }

        private static int BigEndian(byte[] data, int at) => (data[at] << 24) | (data[at + 1] << 16) | (data[at + 2] << 8) | data[at + 3];
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture };
        }
    }

    public sealed class Animator : Behaviour
    {
    }

    public sealed class AnimationClip : Object
    {
    }
}
