/*
 * Replaces game textures with image files from an images folder beside the plugin assembly,
 * matching each texture by its name. Harmony postfixes on Image.OnEnable, the Image.sprite setter
 * and the SpriteRenderer.sprite setter pass the displayed sprite's texture to TryOverwriteTexture,
 * which decodes the file into that same texture object. LoadAll must run first to build the
 * name-to-file table; while it is empty, every hook returns at once. Texture instance ids are
 * recorded after a successful decode, so later sprite assignments of an already replaced texture
 * skip the file read.
 */
using System.Collections.Concurrent;
using System.Reflection;
using BepInEx.Logging;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine;
using UnityEngine.UI;

namespace TranslationLayer;

[HarmonyLib.HarmonyPatch(typeof(Image), nameof(Image.OnEnable))]
internal static class ImageOnEnablePatch
{
    /// <summary>
    /// Runs after OnEnable so the sprite is already set; the source label shows up in warnings and
    /// in the candidate-log dedup key.
    /// </summary>
    static void Postfix(Image __instance) => ImageReplacementStore.ApplyImage(__instance, "Image.OnEnable");
}

[HarmonyLib.HarmonyPatch(typeof(Image), "sprite", HarmonyLib.MethodType.Setter)]
internal static class ImageSpriteSetterPatch
{
    static void Postfix(Image __instance) => ImageReplacementStore.ApplyImage(__instance, "Image.sprite");
}

[HarmonyLib.HarmonyPatch(typeof(SpriteRenderer), "sprite", HarmonyLib.MethodType.Setter)]
internal static class SpriteRendererSpriteSetterPatch
{
    /// <summary>
    /// SpriteRenderer has no overrideSprite, so the assigned sprite is read directly, and any
    /// exception is swallowed so it never reaches the game's sprite assignment.
    /// </summary>
    static void Postfix(SpriteRenderer __instance)
    {
        try
        {
            Sprite s = __instance != null ? __instance.sprite : null;
            if (s != null) ImageReplacementStore.TryOverwriteTexture(s.texture, "SpriteRenderer.sprite");
        }
        catch { }
    }
}

internal static class ImageReplacementStore
{
    /// <summary>
    /// Keyed by file name without extension, case-insensitive, so "Logo.png" matches texture
    /// "logo"; if two files share a key (logo.png and logo.jpg, or the same name in two
    /// subfolders), whichever is enumerated last wins.
    /// </summary>
    private static readonly Dictionary<string, Entry> Entries = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Instance ids of textures already decoded from a replacement file.
    /// </summary>
    private static readonly HashSet<int> OverwrittenTex = new();
    /// <summary>
    /// Dedup set for candidate logging keyed by "source:name"; the byte value is ignored, and
    /// LoadAll does not clear it.
    /// </summary>
    private static readonly ConcurrentDictionary<string, byte> Logged = new(StringComparer.OrdinalIgnoreCase);
    private static string ImagesDir;

    public static int Count => Entries.Count;

    public static void LoadAll()
    {
        // Clearing the overwritten ids on reload lets textures be replaced again from the newly
        // scanned files.
        Entries.Clear();
        OverwrittenTex.Clear();
        string assemblyDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? ".";
        ImagesDir = Path.Combine(assemblyDir, "images");
        // A creation failure is ignored; the Exists check below then skips scanning.
        try { Directory.CreateDirectory(ImagesDir); } catch { }

        if (Directory.Exists(ImagesDir))
        {
            // Subfolders are scanned, but only the file name becomes the key, so folders do not
            // separate names.
            foreach (string file in Directory.EnumerateFiles(ImagesDir, "*.*", SearchOption.AllDirectories))
            {
                string ext = Path.GetExtension(file);
                if (!ext.Equals(".png", StringComparison.OrdinalIgnoreCase) &&
                    !ext.Equals(".jpg", StringComparison.OrdinalIgnoreCase) &&
                    !ext.Equals(".jpeg", StringComparison.OrdinalIgnoreCase))
                    continue;

                string key = Path.GetFileNameWithoutExtension(file);
                if (string.IsNullOrWhiteSpace(key)) continue;
                // The trimmed key lets "logo .png" match a texture named "logo".
                Entries[key.Trim()] = new Entry { Key = key.Trim(), Path = file };
            }
        }

        Plugin.Log.LogInfo($"loaded image replacements: {Count} from {ImagesDir}");
    }

    // Patch a texture in place.
    public static bool TryOverwriteTexture(Texture2D tex, string source)
    {
        // Returns true when the texture holds a replacement, including one done earlier. Lookup
        // tries the trimmed name, then the name with invalid file-name characters turned into '_',
        // so a texture named "a:b" can be matched by a file "a_b.png" where ':' is invalid.
        if (tex == null || Count == 0) return false;
        string textureName;
        try { textureName = tex.name; } catch { return false; }

        Entry entry = null;
        string trimmedName = string.IsNullOrWhiteSpace(textureName) ? "" : textureName.Trim();
        if (trimmedName.Length == 0 || !Entries.TryGetValue(trimmedName, out entry) && !Entries.TryGetValue(SafeFileName(trimmedName), out entry))
        {
            LogCandidate(source, textureName);
            return false;
        }

        int id;
        try { id = tex.GetInstanceID(); } catch { return false; }
        try
        {
            // A recorded id is skipped only while the format is still RGBA32, so a recorded
            // texture in another format is decoded again; if the format can't be read, the record
            // alone is enough.
            if (OverwrittenTex.Contains(id) && tex.format == TextureFormat.RGBA32) return true;
        }
        catch
        {
            if (OverwrittenTex.Contains(id)) return true;
        }

        try
        {
            byte[] bytes = File.ReadAllBytes(entry.Path);
            // ImageConversion.LoadImage here takes an Il2Cpp array, so the managed bytes are
            // copied into one element by element.
            var arr = new Il2CppStructArray<byte>(bytes.Length);
            for (int i = 0; i < bytes.Length; i++) arr[i] = bytes[i];
            // markNonReadable is false, so the texture stays CPU-readable after the decode.
            bool ok = ImageConversion.LoadImage(tex, arr, false);
            if (ok)
            {
                // The id is recorded only on success, so a failed decode is retried on the next
                // hook call.
                OverwrittenTex.Add(id);
                Plugin.Log.LogInfo($"replaced texture '{textureName}' with {Path.GetFileName(entry.Path)}");
                return true;
            }
            else Plugin.Log.LogWarning($"failed to decode replacement {entry.Path}");
        }
        catch (Exception e)
        {
            Plugin.Log.LogWarning($"{source} texture overwrite failed for '{textureName}': {e.Message}");
        }
        return false;
    }

    public static void ApplyImage(Image img, string source)
    {
        // overrideSprite is preferred because, when set, it is what the Image draws instead of
        // sprite.
        if (img == null || Count == 0) return;
        Sprite s;
        try { s = img.overrideSprite != null ? img.overrideSprite : img.sprite; }
        catch { return; }
        if (s == null) return;
        try { TryOverwriteTexture(s.texture, source); } catch { }
    }

    private static string SafeFileName(string value)
    {
        // Null or whitespace is returned unchanged; the caller has already ruled out both.
        if (string.IsNullOrWhiteSpace(value)) return value;
        char[] invalid = Path.GetInvalidFileNameChars();
        char[] chars = value.Trim().ToCharArray();
        // Each character is compared with the platform's invalid set and swapped for '_', e.g.
        // "ui:logo" becomes "ui_logo" where ':' is invalid.
        for (int i = 0; i < chars.Length; i++)
        {
            foreach (char c in invalid)
                if (chars[i] == c) { chars[i] = '_'; break; }
        }
        return new string(chars);
    }

    private static void LogCandidate(string source, string name)
    {
        // CfgLogImageNames is null until Plugin.Load binds it, which is checked before reading
        // Value.
        if (Plugin.CfgLogImageNames == null || !Plugin.CfgLogImageNames.Value) return;
        if (string.IsNullOrWhiteSpace(name)) return;
        // Logs once per source and name pair, e.g. "Image.sprite:logo", however often that texture
        // is seen.
        if (!Logged.TryAdd($"{source}:{name}", 0)) return;
        Plugin.Log.LogInfo($"image candidate [{source}] texture: '{name}'  (drop '{name}.png' in images/ to replace)");
    }

    private sealed class Entry
    {
        public string Key;
        public string Path;
    }
}
