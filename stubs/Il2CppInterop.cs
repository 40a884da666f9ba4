// Stand-in for Il2CppInterop's array of IL2CPP value types, over a managed array.
namespace Il2CppInterop.Runtime.InteropTypes.Arrays;

public sealed class Il2CppStructArray<T> where T : unmanaged
{
    internal readonly T[] Items;
    public Il2CppStructArray(long size) => Items = new T[size];
    /// <summary>
    /// Set-only here; the Il2CppInterop indexer also reads.
    /// </summary>
    public T this[int index] { set => Items[index] = value; }
}
