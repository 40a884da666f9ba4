/*
 * Translates Japanese text as it reaches TextMeshPro and legacy UI Text components. Prefixes on
 * the text setters and on SetText rewrite the incoming string by reference before the component
 * stores it, while postfixes on Awake and OnEnable re-translate text the component already holds.
 * Every path goes through TryCleanTranslate, which accepts a result only when it changed and left
 * no Japanese characters. TextMeshPro components that receive a translation get auto-sizing turned
 * on once per instance.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TranslationLayer;

internal static class TmpRefresh
{
    /// <summary>
    /// Instance ids currently inside Refresh, so a nested Refresh for the same component while its
    /// text is reassigned returns at once.
    /// </summary>
    private static readonly HashSet<int> Refreshing = new();
    /// <summary>
    /// Never cleared, so auto-sizing is set at most once per instance id for the whole session.
    /// </summary>
    private static readonly HashSet<int> AutoSized = new();

    /// <summary>
    /// Matches hiragana and katakana (U+3040–U+30FF) plus CJK extension A and unified ideographs
    /// (U+3400–U+9FFF).
    /// </summary>
    internal static readonly Regex Cjk = new(@"[\u3040-\u30ff\u3400-\u9fff]");

    /// <summary>
    /// Works on a copy and writes back only when the store succeeded, the text changed and no
    /// Japanese remains; e.g. a partial result like "Start 開始" is rejected and the original string
    /// is kept.
    /// </summary>
    public static bool TryCleanTranslate(ref string value, string source)
    {
        string modified = value;
        if (TranslationStore.TryTranslateInPlace(ref modified, source) && modified != value
            && !Cjk.IsMatch(modified))
        {
            value = modified;
            return true;
        }
        return false;
    }

    // Re-applies translation to text already present when a component wakes up or is enabled.
    // Guarded against re-entrancy.
    public static void Refresh(TMP_Text tmp)
    {
        if (tmp == null) return;
        int id;
        try { id = tmp.GetInstanceID(); } catch { return; }
        // Add returns false when this id is already being refreshed.
        if (!Refreshing.Add(id)) return;
        try
        {
            string current = tmp.text;
            if (string.IsNullOrEmpty(current)) return;
            string modified = current;
            if (TryCleanTranslate(ref modified, "TMP.OnEnable") && modified != current)
            {
                // This assignment passes through the setter prefix too, which sees no Japanese
                // left and leaves the string alone.
                tmp.text = modified;
                EnableAutoSize(tmp, id);
            }
        }
        catch (Exception e)
        {
            Plugin.Log.LogWarning($"TMP refresh failed: {e.Message}");
        }
        finally
        {
            // Runs on every exit, including the early return and exceptions, so the id never stays
            // blocked.
            Refreshing.Remove(id);
        }
    }

    // Turns on TMP auto-sizing once per component, capped at its current font size.
    public static void EnableAutoSize(TMP_Text tmp, int id)
    {
        // CfgAutoSize is null until Plugin.Load binds it.
        if (Plugin.CfgAutoSize == null || !Plugin.CfgAutoSize.Value) return;
        if (!AutoSized.Add(id)) return;
        try
        {
            float size = tmp.fontSize;
            // A non-positive font size falls back to 24 as the maximum.
            if (size <= 0f) size = 24f;
            tmp.enableAutoSizing = true;
            tmp.fontSizeMin = 8f;
            // E.g. a 30pt label gets an auto-size range of 8 to 30, so translated text can shrink
            // but never grow.
            tmp.fontSizeMax = size;
        }
        catch (Exception e)
        {
            Plugin.Log.LogWarning($"autosize failed: {e.Message}");
        }
    }
}

[HarmonyPatch(typeof(TMP_Text), nameof(TMP_Text.text), MethodType.Setter)]
internal static class TmpTextSetterPatch
{
    static void Prefix(TMP_Text __instance, ref string value)
    {
        // Translation happens even when the instance is null; only the auto-size step needs the
        // instance.
        if (TmpRefresh.TryCleanTranslate(ref value, "TMP_Text.text") && __instance != null)
        {
            try { TmpRefresh.EnableAutoSize(__instance, __instance.GetInstanceID()); } catch { }
        }
    }
}

// Covers the SetText overloads whose first parameter is a string.
[HarmonyPatch]
internal static class TmpSetTextPatch
{
    /// <summary>
    /// Selects every public SetText overload whose first parameter is a string, such as
    /// SetText(string) and the formatting overloads with float arguments; overloads taking other
    /// first arguments are left unpatched.
    /// </summary>
    static IEnumerable<MethodBase> TargetMethods()
    {
        foreach (MethodInfo m in typeof(TMP_Text).GetMethods())
        {
            if (m.Name != nameof(TMP_Text.SetText)) continue;
            ParameterInfo[] ps = m.GetParameters();
            if (ps.Length == 0 || ps[0].ParameterType != typeof(string)) continue;
            yield return m;
        }
    }

    /// <summary>
    /// HarmonyArgument(0) binds the first parameter by position, so one prefix fits overloads whose
    /// parameter names differ.
    /// </summary>
    static void Prefix(TMP_Text __instance, [HarmonyArgument(0)] ref string sourceText)
    {
        if (TmpRefresh.TryCleanTranslate(ref sourceText, "TMP_Text.SetText") && __instance != null)
        {
            try { TmpRefresh.EnableAutoSize(__instance, __instance.GetInstanceID()); } catch { }
        }
    }
}

[HarmonyPatch(typeof(TextMeshProUGUI), nameof(TextMeshProUGUI.OnEnable))]
internal static class TmpUguiOnEnablePatch
{
    /// <summary>
    /// Text loaded with the component does not go through the setter, so it is translated here once
    /// OnEnable has run.
    /// </summary>
    static void Postfix(TextMeshProUGUI __instance) => TmpRefresh.Refresh(__instance);
}

[HarmonyPatch(typeof(TextMeshProUGUI), nameof(TextMeshProUGUI.Awake))]
internal static class TmpUguiAwakePatch
{
    static void Postfix(TextMeshProUGUI __instance) => TmpRefresh.Refresh(__instance);
}

[HarmonyPatch(typeof(Text), nameof(Text.text), MethodType.Setter)]
internal static class UiTextSetterPatch
{
    static void Prefix(ref string value)
    {
        // Legacy Text only gets the string rewrite; auto-sizing applies to TextMeshPro alone.
        TmpRefresh.TryCleanTranslate(ref value, "UnityEngine.UI.Text.text");
    }
}
