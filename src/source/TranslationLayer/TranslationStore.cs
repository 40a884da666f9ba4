/*
 * Holds the Japanese-to-English text table that the plugin's text hooks consult, loaded from JSON
 * files in a translations folder beside the plugin assembly. LoadAll rebuilds the table and a
 * longest-first key list used by the substring fallback. ReadJson merges one flat file and is
 * shared with YarnLineStore. TryTranslateInPlace tries an exact match first, then, if the config
 * allows, replaces every known key inside the string, and logs according to the Plugin settings.
 * Plugin.Log and the Plugin config entries must exist before any of these run.
 */
using System.Reflection;
using System.Text.Json;

namespace TranslationLayer;

internal static class TranslationStore
{
    private static readonly Dictionary<string, string> Entries = new();
    private static readonly HashSet<string> Logged = new();
    /// <summary>
    /// Sorted longest first so that in fallback a longer key is replaced before a shorter key
    /// contained in it, letting a whole phrase with its own entry win over its parts.
    /// </summary>
    private static string[] KeysLongestFirst = Array.Empty<string>();

    public static int Count => Entries.Count;

    // Reads every translations/*.json in ordinal file-name order; a later file overwrites an earlier key.
    public static void LoadAll()
    {
        // Clearing first means a reload drops keys that were removed from the files rather than
        // keeping stale ones.
        Entries.Clear();
        string assemblyDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? ".";
        string dir = Path.Combine(assemblyDir, "translations");
        string[] files = Directory.Exists(dir) ? Directory.GetFiles(dir, "*.json") : Array.Empty<string>();
        // The ordinal sort fixes which file wins regardless of directory listing order: 00_ui.json
        // is read before 10_fixes.json, so a key in both ends with the value from 10_fixes.json.
        Array.Sort(files, StringComparer.Ordinal);
        foreach (string file in files) ReadJson(file, Entries);
        // Empty keys are left out because string.Replace throws on an empty old value, so a ""
        // entry in any file would otherwise break the fallback.
        KeysLongestFirst = Entries.Keys.Where(k => k.Length > 0).OrderByDescending(k => k.Length).ToArray();

        Plugin.Log.LogInfo($"loaded translations: {Count} from {files.Length} files in {dir}");
    }

    // Reads a flat JSON object into entries; a file that fails to parse is skipped.
    internal static void ReadJson(string file, Dictionary<string, string> entries)
    {
        try
        {
            // Broken syntax or a non-string value makes Deserialize throw before any key is
            // copied, so such a file contributes nothing.
            foreach (var kv in JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)))
                entries[kv.Key] = kv.Value;
        }
        catch (Exception e)
        {
            Plugin.Log.LogWarning($"skipped {file}: {e.Message}");
        }
    }

    public static bool TryTranslateInPlace(ref string value, string source)
    {
        // Null and empty strings are neither translated nor logged.
        if (string.IsNullOrEmpty(value)) return false;
        string original = value;
        bool found = Entries.TryGetValue(value, out string english);
        if (found) value = english;
        else if (Plugin.CfgFallbackContains.Value)
        {
            // Each replacement runs over the already changed value: with 設定→Options and 画面→Screen,
            // "設定画面" becomes "OptionsScreen".
            foreach (string key in KeysLongestFirst) value = value.Replace(key, Entries[key]);
            found = value != original;
        }

        if (found)
        {
            if (Plugin.CfgVerbose.Value) Plugin.Log.LogInfo($"[{source}] '{original}' -> '{value}'");
            return true;
        }
        // Logged is never cleared, not even by LoadAll, so each distinct untranslated string is
        // logged at most once per process.
        if (Plugin.CfgLogUntranslatedJapanese.Value && TmpRefresh.Cjk.IsMatch(value) && Logged.Add(value))
            Plugin.Log.LogInfo($"untranslated [{source}]: {value}");
        return false;
    }
}
