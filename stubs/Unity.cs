// Stand-in for the Unity engine objects (UnityEngine, UnityEngine.UI) that the plugin and the game's part touch; no engine behind them.
// ImageConversion.LoadImage decodes for real, with StbImageSharp.
using System.Runtime.CompilerServices;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using StbImageSharp;

namespace UnityEngine
{
    public class Object
    {
        private static int _lastId;
        private readonly int _id = Interlocked.Increment(ref _lastId);
        public string name { get; set; }
        public int GetInstanceID() => _id;
    }

    public enum TextureFormat { RGBA32 = 4, DXT5 = 12 }

    public class Texture2D : Object
    {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) =>
            (this.width, this.height, format) = (width, height, textureFormat);
        public int width { get; internal set; }
        public int height { get; internal set; }
        public TextureFormat format { get; internal set; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; set; }
    }

    public class SpriteRenderer : Object
    {
        public Sprite sprite { get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }

    public static class ImageConversion
    {
        // Replaces the texture's contents with the decoded PNG/JPG; false when the data does not decode.
        public static bool LoadImage(Texture2D tex, Il2CppStructArray<byte> data, bool markNonReadable)
        {
            // Only size and format change here and markNonReadable is ignored; Unity also stores
            // the pixels and, when that flag is true, makes the texture unreadable from script.
            ImageResult image;
            try { image = ImageResult.FromMemory(data.Items, ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            (tex.width, tex.height, tex.format) = (image.Width, image.Height, TextureFormat.RGBA32);
            return true;
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : Object
    {
        public Sprite m_Sprite;
        public Sprite sprite { get => m_Sprite; [MethodImpl(MethodImplOptions.NoInlining)] set => m_Sprite = value; }
        public Sprite overrideSprite { get; set; }
        [MethodImpl(MethodImplOptions.NoInlining)] public void OnEnable() { }
    }

    public class Text : Object
    {
        public string text { get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }
}
