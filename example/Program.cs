// The host's part: BepInEx creates the plugin and calls Load(); the game then makes one object per input line.
using TMPro;
using TranslationLayer;
using UnityEngine;
using UnityEngine.UI;
using Yarn.Unity;

var plugin = new Plugin();
plugin.Load();
var yarnTable = new Localization();
string line;
while ((line = Console.ReadLine()) != null)
{
    // Split with a count of 2 keeps any spaces inside the text; a line with no space gives one
    // word, so arg is "".
    string[] words = line.Split(' ', 2);
    string arg = words.Length > 1 ? words[1] : "";
    switch (words[0])
    {
        case "tmp": { var label = new TextMeshProUGUI(); label.text = arg; Show(label); break; }
        case "settext": { var label = new TextMeshProUGUI(); label.SetText(arg); Show(label); break; }
        // Sets m_text directly, skipping the text setter, then calls Awake and OnEnable as a scene
        // load would, so only hooks on those two methods can change it.
        case "baked": { var label = new TextMeshProUGUI { m_text = arg }; label.Awake(); label.OnEnable(); Show(label); break; }
        case "uitext": { var text = new Text(); text.text = arg; Console.WriteLine(text.text); break; }
        case "line":
            string[] idText = arg.Split(' ', 2);
            // "line a1" with no text stores "" under id a1.
            yarnTable.AddLocalizedString(idText[0], idText.Length > 1 ? idText[1] : "");
            Console.WriteLine(yarnTable.GetLocalizedString(idText[0]));
            break;
        case "image": { var image = new Image { m_Sprite = NewSprite(arg) }; image.OnEnable(); Show(image.sprite.texture); break; }
        case "sprite": { var renderer = new SpriteRenderer(); renderer.sprite = NewSprite(arg); Show(renderer.sprite.texture); break; }
        default: Console.WriteLine("? tmp|settext|baked|uitext <text>, line <id> <text>, image|sprite <texture name>"); break;
    }
}
plugin.Unload();

static Sprite NewSprite(string textureName) =>
    new() { texture = new Texture2D(64, 64, TextureFormat.DXT5, false) { name = textureName } };

static void Show(object shown) => Console.WriteLine(shown switch
{
    TMP_Text label when label.enableAutoSizing => $"{label.text} (auto-size {label.fontSizeMin}-{label.fontSizeMax})",
    TMP_Text label => label.text,
    Texture2D tex => $"{tex.name}: {tex.format} {tex.width}x{tex.height}",
    _ => shown,
});
