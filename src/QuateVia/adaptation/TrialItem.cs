using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using QuateVia.sound;
using UnityEngine;

namespace QuateVia.adaptation
{
    /// <summary>
    /// One stimulus of a trial: a text, image and/or sound that the player may click.
    /// </summary>
    public class TrialItem
    {
        private const string HighlightStart = "<color=#FF8000>";
        private const string HighlightEnd = "</color>";
        /// <summary>
        /// Matches any &lt;...&gt; tag. It is used both to strip tags and to keep them unchanged
        /// when the case changes.
        /// </summary>
        private static readonly Regex TagPattern = new Regex("<[^>]*>");

        public string name;
        public string presetSoundName;
        public ItemType itemType;
        public virtual bool isTarget { get; set; }
        public bool canClick = true;
        public int originalIndex;
        public Vector2 logicalPosition;

        private string image;
        private bool showItemBackground = true;
        private RandomSound[] itemSounds = new RandomSound[0];
        private bool soundPending;

        public TrialItem(string name, string richText, string imagePath = null)
        {
            this.name = name;
            this.RichText = richText;
            this.image = imagePath;
        }

        /// <summary>Item text with rich-text formatting, as shown.</summary>
        public string RichText { get; set; }

        /// <summary>Item text without formatting tags and highlight marks.</summary>
        public string PlainText
        {
            get
            {
                if (RichText == null)
                {
                    return null;
                }
                // Example: "<color=#FF8000>la</color>" gives "la", and "ka{la}" gives "kala".
                return TagPattern.Replace(RichText, string.Empty).Replace("{", string.Empty).Replace("}", string.Empty);
            }
        }

        public string Text
        {
            get { return PlainText; }
        }

        /// <summary>The item in logs and answers: its text as shown (without formatting), or its name when it has no text.</summary>
        public string loggingName
        {
            // Falls back to name only when RichText is null. An empty text is kept as it is.
            get { return PlainText ?? name; }
        }

        public string Image
        {
            get { return image; }
        }

        /// <summary>Folder where the item sound is looked for; the game's default sound folder when null.</summary>
        public string SoundFolder { get; set; }

        /// <summary>Changes the letter case of the item text.</summary>
        public ItemCase ItemCase
        {
            set
            {
                if (RichText == null)
                {
                    return;
                }
                // Any other case value leaves the text unchanged.
                if (value != ItemCase.Lowercase && value != ItemCase.Uppercase)
                {
                    return;
                }
                // Only the text changes case, not the rich-text tags.
                StringBuilder sb = new StringBuilder(RichText.Length);
                int textStart = 0;
                foreach (Match tag in TagPattern.Matches(RichText))
                {
                    // Example: "<b>ka</b>" with Uppercase gives "<b>KA</b>".
                    sb.Append(ChangeCase(RichText.Substring(textStart, tag.Index - textStart), value));
                    sb.Append(tag.Value);
                    textStart = tag.Index + tag.Length;
                }
                // The text after the last tag, or the whole text when there are no tags.
                sb.Append(ChangeCase(RichText.Substring(textStart), value));
                RichText = sb.ToString();
            }
        }

        private static string ChangeCase(string text, ItemCase itemCase)
        {
            // The invariant culture keeps the result the same whatever the device language.
            return itemCase == ItemCase.Uppercase ? text.ToUpperInvariant() : text.ToLowerInvariant();
        }

        public RandomSound[] ItemSounds
        {
            get
            {
                // A deferred lookup runs on first read, so reading ItemSounds can go to the
                // resource list.
                if (soundPending)
                {
                    InitItemSound(true);
                }
                return itemSounds;
            }
        }

        public RandomSound FirstItemSound
        {
            get
            {
                RandomSound[] sounds = ItemSounds;
                return sounds.Length > 0 ? sounds[0] : null;
            }
        }

        public bool HasItemSound
        {
            get { return ItemSounds.Length > 0; }
        }

        /// <summary>
        /// Finds the item sound: presetSoundName if set, otherwise the item name, in SoundFolder.
        /// If loadImmediatelly is false the sound is looked up when it is first needed.
        /// </summary>
        public void InitItemSound(bool loadImmediatelly)
        {
            if (!loadImmediatelly)
            {
                soundPending = true;
                return;
            }
            soundPending = false;
            // An empty presetSoundName falls back to the name.
            string soundName = string.IsNullOrEmpty(presetSoundName) ? name : presetSoundName;
            SetItemSound(FindItemSound(soundName, SoundFolder));
        }

        public void SetItemSound(RandomSound sound)
        {
            soundPending = false;
            // itemSounds is never null; no sound is an empty array, so Length checks are enough.
            itemSounds = sound == null ? new RandomSound[0] : new RandomSound[] { sound };
        }

        public static RandomSound FindItemSound(string name)
        {
            return FindItemSound(name, null);
        }

        /// <summary>
        /// Looks for the sound files of the given name (any extension, and any "$variant") in the sound folder.
        /// A name with a '/' is a path and its own folder is used. Returns null when there is no such sound.
        /// </summary>
        public static RandomSound FindItemSound(string name, string soundFolder)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            string folder = soundFolder;
            if (string.IsNullOrEmpty(folder))
            {
                folder = QuateVia.game.GameSettings.DefaultSoundFolder;
            }
            // A path in the name overrides soundFolder: "animals/cat" looks in "sound/animals" for
            // "cat".
            int nameStart = name.LastIndexOf('/');
            if (nameStart >= 0)
            {
                folder = name.Substring(0, nameStart);
                name = name.Substring(nameStart + 1);
            }
            // Trailing slashes are dropped, and "sound/" is put in front unless the folder already
            // starts with "sound".
            folder = folder.TrimEnd('/');
            if (!folder.StartsWith("sound"))
            {
                folder = "sound/" + folder;
            }

            List<string> found = new List<string>();
            foreach (string path in ResourceList.Instance.ListSoundsInDirectory(folder, true, false))
            {
                string fileName = path.Substring(path.LastIndexOf('/') + 1);
                // The base name ends at '$' if there is one, otherwise at the first '.'. Both
                // "cat$2.ogg" and "cat.ogg" give "cat".
                int end = fileName.IndexOf('$');
                if (end < 0)
                {
                    end = fileName.IndexOf('.');
                }
                string soundName = end < 0 ? fileName : fileName.Substring(0, end);
                // The whole file name also matches, so a name given with its extension finds that
                // file. Letter case is ignored in both checks.
                if (soundName.Equals(name, StringComparison.OrdinalIgnoreCase) || fileName.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    found.Add(path);
                }
            }
            if (found.Count == 0)
            {
                return null;
            }
            // All matching files go into one RandomSound, so the variants belong to the same item.
            return new RandomSound(found.ToArray());
        }

        /// <summary>
        /// Turns the highlight marks of the text ("ka{la}") into coloured rich text; the name loses the marks.
        /// </summary>
        public void ParseHighlight()
        {
            // The text is only replaced when both braces are present. A text with only one brace
            // keeps it, and PlainText still strips it.
            if (RichText != null && RichText.Contains("{") && RichText.Contains("}"))
            {
                RichText = RichText.Replace("{", HighlightStart).Replace("}", HighlightEnd);
            }
            if (name != null)
            {
                // The name always loses its marks, so a sound lookup by name sees "kala" rather
                // than "ka{la}".
                name = name.Replace("{", string.Empty).Replace("}", string.Empty);
            }
        }

        internal void SetHighlight(bool highlight)
        {
            if (RichText == null)
            {
                return;
            }
            // A text counts as highlighted only when it is wrapped at both ends. A text marked as
            // "{kala}" by ParseHighlight also counts; "ka{la}" does not.
            bool highlighted = RichText.StartsWith(HighlightStart) && RichText.EndsWith(HighlightEnd);
            if (highlight && !highlighted)
            {
                RichText = HighlightStart + RichText + HighlightEnd;
            }
            else if (!highlight && highlighted)
            {
                // Exactly one wrapper is stripped. Calling with the same value twice changes
                // nothing.
                RichText = RichText.Substring(HighlightStart.Length, RichText.Length - HighlightStart.Length - HighlightEnd.Length);
            }
        }

        public void SetShowItemBackground(bool show)
        {
            showItemBackground = show;
        }

        public bool GetShowItemBackground()
        {
            return showItemBackground;
        }

        public TrialItem Clone()
        {
            // The sound array is shared with the copy. SetItemSound replaces the array instead of
            // changing it, so the two items stay independent.
            return (TrialItem)MemberwiseClone();
        }

        /// <summary>
        /// Text size that fits the longest of the items' texts into an item of the given size.
        /// </summary>
        public static float GetItemTextSize(IList<TrialItem> items, string font, float itemSize)
        {
            List<string> texts = new List<string>(items.Count);
            for (int i = 0; i < items.Count; i++)
            {
                // Texts are measured without tags or marks, since those are not drawn as
                // characters.
                texts.Add(items[i].PlainText);
            }
            return TextRenderer.GetTextSize(itemSize, texts, font);
        }

        public override string ToString()
        {
            // "*" marks a target in logs.
            return (isTarget ? "*" : string.Empty) + (RichText ?? name);
        }
    }
}
