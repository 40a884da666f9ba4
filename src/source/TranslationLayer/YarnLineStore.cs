/*
 * Replaces Yarn Spinner dialogue by line id: the Harmony postfix runs after
 * Localization.GetLocalizedString and swaps its result for the English line from yarn_lines.json
 * when that id is present. Load must fill the table first; with an unknown id or no file the
 * game's own text passes through unchanged.
 */
using System.Reflection;
using Yarn.Unity;

namespace TranslationLayer;

[HarmonyLib.HarmonyPatch(typeof(Localization), nameof(Localization.GetLocalizedString))]
internal static class LocalizationGetLocalizedStringPatch
{
    static void Postfix(string key, ref string __result)
    {
        // The game's result may be null for a key its table lacks; the English still replaces it
        // when the store has that id.
        if (!YarnLineStore.TryGet(key, out string english)) return;
        if (Plugin.CfgVerbose.Value) Plugin.Log.LogInfo($"[Yarn {key}] '{__result}' -> '{english}'");
        __result = english;
    }
}

internal static class YarnLineStore
{
    private static readonly Dictionary<string, string> Lines = new();

    public static int Count => Lines.Count;

    // Reads yarn_lines.json beside the plugin: line id -> english.
    public static void Load()
    {
        Lines.Clear();
        string assemblyDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? ".";
        string path = Path.Combine(assemblyDir, "yarn_lines.json");
        if (File.Exists(path)) TranslationStore.ReadJson(path, Lines);

        Plugin.Log.LogInfo($"loaded yarn lines: {Count} from {path}");
    }

    public static bool TryGet(string id, out string english) => Lines.TryGetValue(id, out english);
}
