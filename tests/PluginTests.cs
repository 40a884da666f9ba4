/*
 * Drives the plugin end to end. The constructor writes translation JSON, yarn lines and two images
 * beside the test assembly and captures the console; Load writes the .cfg under the working
 * directory and starts a fresh plugin. Each test then creates stubbed game objects and asserts on
 * their text, their texture or the captured log. Dispose unloads the last plugin and restores the
 * console.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Yarn.Unity;

namespace TranslationLayer.Tests;

// What the plugin does, through Plugin.Load as BepInEx calls it. One class: the plugin's state and Harmony's
// patches are process-wide, so these tests never run in parallel.
public sealed class PluginTests : IDisposable
{
    /// <summary>
    /// A replaced texture is recognisable by becoming RGBA32 3x2 instead of the 64x64 DXT5 that Tex
    /// makes.
    /// </summary>
    private const string Png3x2 = "iVBORw0KGgoAAAANSUhEUgAAAAMAAAACCAYAAACddGYaAAAAEUlEQVR42mP4z8DwH4YZkDkAm34L9Q9fJiIAAAAASUVORK5CYII=";
    /// <summary>
    /// The stores look for their files beside the plugin's assembly, which these tests take to be
    /// this base directory.
    /// </summary>
    private static readonly string PluginDir = AppContext.BaseDirectory;
    private readonly StringWriter _log = new();
    private readonly TextWriter _console = Console.Out;
    private Plugin _plugin;

    public PluginTests()
    {
        Directory.CreateDirectory(Path.Combine(PluginDir, "images"));
        // 開始 maps to a value that still holds Japanese, which the test at the label assertions
        // expects to be refused.
        File.WriteAllText(Path.Combine(PluginDir, "translations", "00_ui.json"), """{"設定": "Settings", "画面": "Screen", "開始": "Start 開始"}""");
        // This later file overrides 設定, so every test expects "Options" rather than "Settings".
        File.WriteAllText(Path.Combine(PluginDir, "translations", "10_fixes.json"), """{"設定": "Options"}""");
        File.WriteAllText(Path.Combine(PluginDir, "yarn_lines.json"), """{"line:a1": "Good morning."}""");
        File.WriteAllBytes(Path.Combine(PluginDir, "images", "ui_logo.png"), Convert.FromBase64String(Png3x2));
        File.WriteAllText(Path.Combine(PluginDir, "images", "broken.png"), "not an image");
        // Redirected before any plugin exists because the stub log source writes to Console;
        // Logged searches this capture.
        Console.SetOut(_log);
    }

    public void Dispose()
    {
        _plugin?.Unload();
        Console.SetOut(_console);
    }

    private void Load(string settings = "")
    {
        // The previous plugin is unloaded first so patches are not applied twice and the new
        // settings take effect.
        _plugin?.Unload();
        Directory.CreateDirectory(Path.Combine("BepInEx", "config"));
        // The name must be the plugin GUID because the stub BasePlugin builds the config path from
        // it, relative to the working directory; an empty file leaves every setting at its
        // default.
        File.WriteAllText(Path.Combine("BepInEx", "config", "com.modder.translationlayer.cfg"), settings);
        _plugin = new Plugin();
        _plugin.Load();
    }

    private static TextMeshProUGUI Label(string text)
    {
        var label = new TextMeshProUGUI();
        label.text = text;
        return label;
    }

    private static Texture2D Shown(string textureName)
    {
        var renderer = new SpriteRenderer();
        renderer.sprite = new Sprite { texture = Tex(textureName) };
        return renderer.sprite.texture;
    }

    private static Texture2D Tex(string name) => new(64, 64, TextureFormat.DXT5, false) { name = name };

    /// <summary>
    /// Split(text).Length - 1 counts occurrences: a log holding the text twice splits into 3 parts,
    /// giving 2.
    /// </summary>
    private int Logged(string text) => _log.ToString().Split(text).Length - 1;

    [Fact]
    public void Load_LogsCountsAndPatches_UnloadRemovesPatches()
    {
        Load();
        // Three entries because 設定 is overridden, not added; two images because broken.png counts
        // as a file even though it does not decode.
        Assert.Equal(1, Logged("ready: 1 dialogue lines + 3 JP->EN entries + 2 image replacements active"));
        Assert.Equal("Options", Label("設定").text);
        _plugin.Unload();
        Assert.Equal("設定", Label("設定").text);
    }

    [Fact]
    public void YarnLine_EnglishById_UnknownIdKeepsGameText()
    {
        Load();
        var table = new Localization();
        table.AddLocalizedString("line:a1", "おはよう");
        table.AddLocalizedString("line:b2", "こんにちは");
        Assert.Equal(("Good morning.", "こんにちは"), (table.GetLocalizedString("line:a1"), table.GetLocalizedString("line:b2")));
    }

    [Fact]
    public void TmpText_LaterFileWins_ResultHoldingJapaneseRefused()
    {
        Load();
        // 開始 would become "Start 開始", still holding Japanese, so the label keeps its original
        // text.
        Assert.Equal(("Options", "開始"), (Label("設定").text, Label("開始").text));
    }

    [Fact]
    public void TmpSetText_Translates()
    {
        Load();
        var label = new TextMeshProUGUI();
        label.SetText("画面");
        Assert.Equal("Screen", label.text);
    }

    [Fact]
    public void SceneBakedTmp_TranslatedOnAwakeAndOnEnable()
    {
        Load();
        // Setting m_text skips the text setter, so these labels change only if the Awake and
        // OnEnable hooks run.
        var woken = new TextMeshProUGUI { m_text = "設定" };
        var enabled = new TextMeshProUGUI { m_text = "画面" };
        woken.Awake();
        enabled.OnEnable();
        Assert.Equal(("Options", "Screen"), (woken.text, enabled.text));
    }

    [Fact]
    public void LegacyUiText_Translates()
    {
        Load();
        var text = new Text();
        text.text = "画面";
        Assert.Equal("Screen", text.text);
    }

    [Fact]
    public void AutoSize_OnceUpToOldSizeOr24_OffWhenSettingFalse()
    {
        Load();
        var sized = new TextMeshProUGUI { fontSize = 36 };
        sized.text = "設定";
        sized.fontSize = 50;
        sized.text = "画面";
        var baked = new TextMeshProUGUI { m_text = "画面" };
        baked.OnEnable();
        // Text set at fontSize 36 turns auto-size on with range 8–36; the second text at size 50
        // leaves 36, as auto-size is applied once; a baked label with fontSize 0 gets 24.
        Assert.Equal((true, 8f, 36f, 24f), (sized.enableAutoSizing, sized.fontSizeMin, sized.fontSizeMax, baked.fontSizeMax));
        Load("[Layout]\nAutoSizeTranslatedText = false");
        Assert.False(Label("設定").enableAutoSizing);
    }

    [Fact]
    public void FallbackContains_OnlyWhenSwitchedOn()
    {
        // Each test's constructor rewrites this file, so the empty key only affects this test; the
        // fallback must skip it.
        File.WriteAllText(Path.Combine(PluginDir, "translations", "10_fixes.json"), """{"設定": "Options", "": "?"}""");
        Load();
        // Without the setting only exact matches count, so the compound stays Japanese.
        Assert.Equal("設定画面", Label("設定画面").text);
        Load("[General]\nFallbackContains = true");
        Assert.Equal("OptionsScreen", Label("設定画面").text);
    }

    [Fact]
    public void LogUntranslatedJapanese_EachStringOnce()
    {
        Load("[Debug]\nLogUntranslatedJapanese = true");
        Label("未訳");
        Label("未訳");
        Label("plain");
        // 未訳 twice logs once; "plain" holds no Japanese and is never logged.
        Assert.Equal((1, 0), (Logged("untranslated [TMP_Text.text]: 未訳"), Logged(": plain")));
    }

    [Fact]
    public void Verbose_LogsEachTranslation()
    {
        Load("[General]\nVerbose = true");
        Label("画面");
        Assert.Equal(1, Logged("[TMP_Text.text] '画面' -> 'Screen'"));
    }

    [Fact]
    public void ImageReplacement_EachHookOverwritesNamedTexture_UnsafeNameMatchesUnderscore()
    {
        Load();
        // The slash in "ui/logo" is expected to match the file ui_logo.png.
        var enabled = new Image { m_Sprite = new Sprite { texture = Tex("ui/logo") } };
        enabled.OnEnable();
        var assigned = new Image();
        assigned.sprite = new Sprite { texture = Tex("ui_logo") };
        foreach (Texture2D tex in new[] { enabled.sprite.texture, assigned.sprite.texture, Shown("ui_logo") })
            Assert.Equal((TextureFormat.RGBA32, 3, 2), (tex.format, tex.width, tex.height));
    }

    [Fact]
    public void ImageReplacement_UndecodableFileWarnsAndKeepsTexture()
    {
        Load();
        // The texture keeps DXT5 and exactly one warning is logged.
        Assert.Equal(TextureFormat.DXT5, Shown("broken").format);
        Assert.Equal(1, Logged("[Warning:TranslationLayer] failed to decode replacement"));
    }

    [Fact]
    public void LogImageNames_EachUnknownNameOnce()
    {
        Load("[Debug]\nLogImageNames = true");
        Shown("title_bg");
        Shown("title_bg");
        // title_bg has no replacement file; with LogImageNames on, its name is logged only once.
        Assert.Equal(1, Logged("texture: 'title_bg'"));
    }

    [Fact]
    public void HookSettingsFalse_LeaveHooksUnpatched()
    {
        Load("[Hooks]\nYarnLineHook = false\nTmpCatchAll = false\nLegacyUiTextHook = false\nImageReplacement = false");
        var table = new Localization();
        table.AddLocalizedString("line:a1", "おはよう");
        var text = new Text();
        text.text = "画面";
        Assert.Equal(("おはよう", "設定", "画面", TextureFormat.DXT5),
            (table.GetLocalizedString("line:a1"), Label("設定").text, text.text, Shown("ui_logo").format));
        // No log line contains "patched" when all four hooks are switched off.
        Assert.Equal(0, Logged("patched"));
    }
}
