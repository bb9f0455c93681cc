/*
 * Texts are parsed lazily: the first lookup in a sheet loads and parses its resource once, caches
 * it, and later lookups read only the cache; a null sheet name means the default sheet.
 */
using System.Collections.Generic;
using QuateVia.ValtaNix.Localization;
using UnityEngine;

/// <summary>
/// The game's texts by key. Each sheet is a text file Resources/Localization/&lt;sheet&gt;.txt of key=text lines
/// (# starts a comment line, \n in a text is a line break). A key missing from its sheet gives an empty text.
/// </summary>
public static class Language
{
    private const string RESOURCE_FOLDER = "Localization/";

    /// <summary>
    /// A sheet whose resource is missing is cached empty, so its warning is logged once and its
    /// keys just miss later.
    /// </summary>
    private static readonly Dictionary<string, Dictionary<string, string>> sheets = new Dictionary<string, Dictionary<string, string>>();

    public static string Get(string key)
    {
        return Get(key, TK.SHEET_DEFAULT);
    }

    public static string Get(string key, string sheet)
    {
        if (sheet == null)
        {
            sheet = TK.SHEET_DEFAULT;
        }
        string text;
        if (GetSheet(sheet).TryGetValue(key, out text))
        {
            return text;
        }
        Debug.LogWarning("Missing text '" + key + "' in sheet " + sheet);
        return string.Empty;
    }

    private static Dictionary<string, string> GetSheet(string sheet)
    {
        // The lock makes concurrent first lookups of one sheet parse it once.
        lock (sheets)
        {
            Dictionary<string, string> texts;
            if (!sheets.TryGetValue(sheet, out texts))
            {
                texts = new Dictionary<string, string>();
                TextAsset asset = Resources.Load<TextAsset>(RESOURCE_FOLDER + sheet);
                if (asset != null)
                {
                    foreach (string line in asset.text.Split('\n'))
                    {
                        int separator = line.IndexOf('=');
                        // Skips lines without '=' and lines starting with '=' (empty key).
                        if (line.StartsWith("#") || separator <= 0)
                        {
                            continue;
                        }
                        // The first '=' splits, so "a=b=c" gives key "a", text "b=c"; a later
                        // duplicate key overwrites, and only the text's trailing '\r' of CRLF
                        // files is removed.
                        texts[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).TrimEnd('\r').Replace("\\n", "\n");
                    }
                }
                else
                {
                    Debug.LogWarning("Localization sheet " + sheet + " not found");
                }
                sheets[sheet] = texts;
            }
            return texts;
        }
    }
}
