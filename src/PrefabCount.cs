/// <summary>
/// A prefab and how many of it to create.
/// </summary>
public struct PrefabCount<TPrefab, TCount>
{
    public TPrefab prefab;
    public TCount count;

    /// <summary>
    /// Both fields remain public and writable, and a default instance leaves them at their type
    /// defaults.
    /// </summary>
    public PrefabCount(TPrefab prefab, TCount count)
    {
        this.prefab = prefab;
        this.count = count;
    }
}
