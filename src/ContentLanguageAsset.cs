/*
 * Asset, creatable from the Unity Assets menu, that holds an array of ContentLanguage entries.
 */
using UnityEngine;

[CreateAssetMenu]
public class ContentLanguageAsset : ScriptableObject
{
    public ContentLanguage[] languages;
}
