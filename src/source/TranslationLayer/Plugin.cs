/*
 * BepInEx IL2CPP entry point that binds the config options, loads the text, dialogue and image
 * stores, then applies the Harmony patch classes for each hook group that is switched on. The
 * stores are loaded before any patch so that hooks firing right away already have data. Each patch
 * class is applied on its own, so one that fails only loses that hook, and Unload removes every
 * patch made under this plugin's Harmony id.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;

namespace TranslationLayer;

[BepInPlugin(GUID, NAME, VERSION)]
public sealed class Plugin : BasePlugin
{
    /// <summary>
    /// Also used as the Harmony id, so UnpatchSelf removes only the patches made by this instance.
    /// </summary>
    public const string GUID = "com.modder.translationlayer";
    public const string NAME = "TranslationLayer";
    public const string VERSION = "1.0.0";
    public const string AUTHOR = "modder";

    internal static BepInEx.Logging.ManualLogSource Log;
    internal static ConfigEntry<bool> CfgVerbose;
    internal static ConfigEntry<bool> CfgFallbackContains;
    internal static ConfigEntry<bool> CfgLogUntranslatedJapanese;
    internal static ConfigEntry<bool> CfgLogImageNames;
    internal static ConfigEntry<bool> CfgYarnLineHook;
    internal static ConfigEntry<bool> CfgTmpCatchAll;
    internal static ConfigEntry<bool> CfgUiTextHook;
    internal static ConfigEntry<bool> CfgAutoSize;
    internal static ConfigEntry<bool> CfgImageReplacement;

    private Harmony _harmony;
    private readonly HashSet<Type> _patchedTypes = new();

    public override void Load()
    {
        // Assigned first because the stores and patch classes log through the static Plugin.Log.
        Log = base.Log;
        // The Hooks options and ImageReplacement are read only here during Load, so changing them
        // takes effect on the next load; Verbose-style and Layout options are read by the hooks at
        // each call.
        CfgVerbose = Config.Bind("General", "Verbose", false,
            "Log every successful translation. Spammy.");
        CfgFallbackContains = Config.Bind("General", "FallbackContains", false,
            "Last-resort substring replacement for concatenated UI strings. Slower, off by default.");
        CfgLogUntranslatedJapanese = Config.Bind("Debug", "LogUntranslatedJapanese", false,
            "Log each untranslated Japanese string once so missing lines can be added to 99_overrides.json.");
        CfgLogImageNames = Config.Bind("Debug", "LogImageNames", false,
            "Log texture names of images checked for replacement (to discover what to name files in images/).");
        CfgYarnLineHook = Config.Bind("Hooks", "YarnLineHook", true,
            "Translate dialogue/narration via Yarn.Unity.Localization.GetLocalizedString (precise, by line id).");
        CfgTmpCatchAll = Config.Bind("Hooks", "TmpCatchAll", true,
            "Translate Japanese reaching any TextMeshPro component (UI labels, baked menu/scene text, fallback).");
        CfgUiTextHook = Config.Bind("Hooks", "LegacyUiTextHook", true,
            "Also translate legacy UnityEngine.UI.Text components (if any).");
        CfgAutoSize = Config.Bind("Layout", "AutoSizeTranslatedText", true,
            "Shrink-to-fit UI elements whose Japanese we replaced with longer English so labels don't overflow. Never touches the dialogue box.");
        CfgImageReplacement = Config.Bind("Hooks", "ImageReplacement", true,
            "Replace baked artwork (e.g. the logo) by overwriting its atlas texture with a PNG from the images/ folder.");

        Log.LogInfo($"{NAME} v{VERSION} by {AUTHOR} loading");

        // Image files are scanned only when replacement is enabled; otherwise the image store's
        // Count stays 0 and the summary reports zero image replacements.
        TranslationStore.LoadAll();
        YarnLineStore.Load();
        if (CfgImageReplacement.Value) ImageReplacementStore.LoadAll();

        // A single Harmony instance holds every patch so Unload can undo them together.
        _harmony = new Harmony(GUID);
        if (CfgYarnLineHook.Value)
        {
            Patch(typeof(LocalizationGetLocalizedStringPatch));
        }

        if (CfgTmpCatchAll.Value)
        {
            // The four TextMeshPro patches cover text assigned through the setter, through
            // SetText, and text already present at Awake or OnEnable.
            Patch(typeof(TmpTextSetterPatch));
            Patch(typeof(TmpSetTextPatch));
            Patch(typeof(TmpUguiOnEnablePatch));
            Patch(typeof(TmpUguiAwakePatch));
        }

        if (CfgUiTextHook.Value)
        {
            Patch(typeof(UiTextSetterPatch));
        }

        if (CfgImageReplacement.Value)
        {
            Patch(typeof(ImageOnEnablePatch));
            Patch(typeof(ImageSpriteSetterPatch));
            Patch(typeof(SpriteRendererSpriteSetterPatch));
        }

        // Counts are read after patching, so they reflect what the stores loaded, not which hooks
        // succeeded.
        Log.LogInfo($"{NAME} ready: {YarnLineStore.Count} dialogue lines + {TranslationStore.Count} JP->EN entries + {ImageReplacementStore.Count} image replacements active");
    }

    public override bool Unload()
    {
        // Null-conditional because Load may have failed before the Harmony instance was created.
        _harmony?.UnpatchSelf();
        return base.Unload();
    }

    /// <summary>
    /// Applies one patch class at most once; the type is recorded only after success, so a class
    /// that threw can be tried again by a later call.
    /// </summary>
    private void Patch(Type patchType)
    {
        if (_patchedTypes.Contains(patchType)) return;
        try
        {
            // PatchAll with a type applies just the HarmonyPatch attributes declared on that
            // class.
            _harmony.PatchAll(patchType);
            _patchedTypes.Add(patchType);
            Log.LogDebug($"patched {patchType.Name}");
        }
        catch (Exception e)
        {
            // The failure is logged and swallowed so the remaining hooks still get applied.
            Log.LogWarning($"could not patch {patchType.Name}: {e.Message}");
        }
    }
}
