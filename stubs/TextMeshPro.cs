// Stand-in for TextMeshPro's text components; m_text is the serialized text that a scene load fills in.
using System.Runtime.CompilerServices;

namespace TMPro;

public class TMP_Text : UnityEngine.Object
{
    public string m_text;
    public string text { get => m_text; [MethodImpl(MethodImplOptions.NoInlining)] set => m_text = value; }
    [MethodImpl(MethodImplOptions.NoInlining)] public void SetText(string sourceText) => m_text = sourceText;
    public float fontSize { get; set; }
    public bool enableAutoSizing { get; set; }
    public float fontSizeMin { get; set; }
    public float fontSizeMax { get; set; }
}

public class TextMeshProUGUI : TMP_Text
{
    /// <summary>
    /// Public here; in TextMeshPro, Awake and OnEnable are protected.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)] public void Awake() { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void OnEnable() { }
}
