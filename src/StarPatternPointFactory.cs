/*
 * Loads star patterns from a list of binary text assets, either by asset name or at random. Each
 * asset is deserialized into a StarPatternPoints named after it. The most recently loaded asset is
 * remembered so GetRandom can avoid giving the same one twice in a row.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class StarPatternPointFactory {
    List<TextAsset> availablePatterns;
    TextAsset latestPattern;

    public StarPatternPointFactory(List<TextAsset> patterns) {
        this.availablePatterns = patterns;
    }

    private StarPatternPoints DeserializeFromBinary(TextAsset assetFile) {
        // Recorded before parsing, so every load through either method counts as the latest
        // pattern.
        latestPattern = assetFile;
        StarPatternPoints sp = null;

        var binary = assetFile.bytes;
        using (var stream = new MemoryStream(binary, 0, binary.Length))
        using (var reader = new BinaryReader(stream)) {
            sp = new StarPatternPoints(assetFile.name);
            sp.ReadBinary(reader);
        }

        return sp;
    }

    public StarPatternPoints GetRandom() {
        int numAvailable = availablePatterns.Count;
        int latestPatternIndex = -1;
        if (latestPattern != null)
            latestPatternIndex = availablePatterns.IndexOf(latestPattern);
        int randomIndex = 0;
        do {
            randomIndex = Random.Range(0, numAvailable);
        }
        while (numAvailable >= 2 && randomIndex == latestPatternIndex);
        var randomAssetfile = availablePatterns[randomIndex];
        return DeserializeFromBinary(randomAssetfile);
    }

    internal StarPatternPoints GetByAssetName(string value) {
        for (int i = 0; i < availablePatterns.Count; i++) {
            if (availablePatterns[i].name == value) {
                return DeserializeFromBinary(availablePatterns[i]);
            }
        }

        // StarPattern.PatternId catches this, resets progress and falls back to GetRandom.
        throw new System.ArgumentException("Pattern by name " + value + " not found");
    }
}
