// Stand-in for Yarn Spinner's Yarn.Unity.Localization: the game's own table of line id to text.
using System.Runtime.CompilerServices;

namespace Yarn.Unity;

public class Localization
{
    private readonly Dictionary<string, string> _strings = new();
    public void AddLocalizedString(string key, string value) => _strings[key] = value;
    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetLocalizedString(string key) => _strings.TryGetValue(key, out string value) ? value : null;
}
