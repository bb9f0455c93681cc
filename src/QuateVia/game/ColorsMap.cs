using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using QuateVia;
using QuateVia.avatar;
using QuateVia.files;
using UnityEngine;

namespace QuateVia.game
{
    /**
     * Mapping between game color-card instances and their archived data. 
     */
    public class ColorsMap
    {
        // Color file that maps colors cards to color values
        public const string COLORS_MAP_FILE_PATH = "Assets/shared/Cards/Resources/ColorsMap.txt";

        /// <summary>
        /// The name Resources.Load takes for the file at COLORS_MAP_FILE_PATH: no folder and no
        /// extension.
        /// </summary>
        public const string COLORS_MAP_RES_FILE = "ColorsMap";

        //  Map between color card prefab ids and their archived data
        Dictionary<int, ColorCardInfo> colorMap = new Dictionary<int, ColorCardInfo>();

        static ColorsMap _instance = null;

        public static ColorsMap Instance
        {
            get
            {
                if (_instance == null)
                {
                    // The first access also loads the map from its resource.
                    _instance = new ColorsMap();
                    _instance.Load();
                }
                return _instance;
            }
        }

        public ColorsMap()
        {
        }

        /**
         * Converts color values to color card IDs.
         * There is no reverse method, because it is not useful to
         * convert card ID to color value because the color card can
         * be attached to clothing (from which it would get the color)
         * or hair (from which is gets another color).
         */
        public int FindColorID(UInt32 rgb)
        {
            // The full ARGB must match, alpha included. When several cards share a value, e.g. a
            // clothes and a hair color, whichever the enumeration meets first is returned.
            foreach (ColorCardInfo cardInfo in colorMap.Values)
            {
                if (cardInfo.colorARGB == rgb)
                {
                    return cardInfo.prefabID;
                }
            }

            Debug.Log("Color value " + rgb.ToString("X") + " not mapped");
            // 0 is returned for an unmapped value, so callers must treat 0 as not found.
            return 0;
        }

        /**
         * Check does the given color ID exist.
         */
        public bool ColorExists(int id)
        {
            return colorMap.ContainsKey(id);
        }

        /**
         * Get color card info based on its prefab ID
         */
        public ColorCardInfo GetColorCardInfo(int id)
        {
            if (!ColorExists(id))
            {
                throw new ArgumentException("Color ID " + id + " is not mapped");
            }
            return colorMap[id]; ;
        }

        /**
         * Get the integer ARGB color based on prefab ID
         */
        public UInt32 GetColorARGB(int id)
        {
            return GetColorCardInfo(id).colorARGB;
        }

        /**
         * Get the floating point RGBA color based on prefab ID
         */
        public Color GetColor(int id)
        {
            return GetColorARGB(id).ARGBUIntToColor();
        }

        /**
         * Load the map of colors from the resource file
         */
        public void Load()
        {
            TextAsset textFile = (TextAsset)Resources.Load(COLORS_MAP_RES_FILE);
            // A missing resource leaves the current map as it is; a found one replaces it
            // entirely.
            if (textFile != null)
            {
                List<String> lines = FileOperations.ReadTextLinesList(textFile.bytes, true);
                Read(lines);
            }
            Resources.UnloadAsset(textFile);
        }

        // Read from list of lines
        void Read(List<String> lines)
        {
            // Each load starts a new dictionary; a later line with the same ID replaces an earlier
            // one.
            colorMap = new Dictionary<int, ColorCardInfo>();

            for (var i = 0; i < lines.Count; i++)
            {
                var ci = ParseInfo(lines[i]);
                colorMap[ci.prefabID] = ci;
            }
        }

        /**
         * Write ColorCardInfo objects in list 'colors' as lines to file 'file'
         * Used by editor only.
         */
        public static void WriteToFile(FileInfo file, List<ColorCardInfo> colors)
        {
            var builder = new System.Text.StringBuilder();
            foreach (ColorCardInfo ci in colors)
            {
                builder.Append(ci.ToString());
                // '\n' line ends, which ReadTextLinesList splits on when the file is loaded.
                builder.Append('\n');
            }
            FileOperations.WriteTextFile(file, builder.ToString());
        }

        // Parse the string 'line' to create a ColorCardInfo
        private ColorCardInfo ParseInfo(string line)
        {
            // A line needs five fields; fewer throws IndexOutOfRangeException.
            var tokens = line.Split('|');
            var ci = new ColorCardInfo();
            ci.prefabID = Int32.Parse(tokens[0]);
            // Enum.Parse takes the member name or its number, so the numbers written by ToString
            // read back.
            ci.colorType = (ColorUnlockType)System.Enum.Parse(typeof(ColorUnlockType), tokens[1]);
            // The result of TryParse is not checked. A value that is not hex, or has a "0x"
            // prefix, leaves colorARGB as 0.
            UInt32.TryParse(tokens[2], NumberStyles.HexNumber,
                           CultureInfo.InvariantCulture, out ci.colorARGB);
            ci.price = Int32.Parse(tokens[3]);
            // Only "1" marks a reward color.
            ci.rewardColor = tokens[4] == "1";
            return ci;
        }

        /**
         * Convert colorCardInfo to cardInfo
         */
        public static CardInfo GetCardInfo(ColorCardInfo colorCardInfo)
        {
            CardFeature features;
            String sortingCategory;

            // Any type other than Clothes is treated as hair.
            if (colorCardInfo.colorType == ColorUnlockType.Clothes)
            {
                features = CardFeature.AvatarColorUnlock | CardFeature.AvatarClothing;
                sortingCategory = "ColorClothes";
            }
            else
            {
                features = CardFeature.AvatarColorUnlock | CardFeature.AvatarHair;
                sortingCategory = "ColorHair";
            }

            if (colorCardInfo.rewardColor)
            {
                // Reward colors can be given as rewards but not bought.
                features |= CardFeature.PossibleReward | CardFeature.NotForSale;
            }

            // The name is "Color#" plus the hex ARGB, e.g. 0xFF336699 gives "Color#FF336699".
            return new CardInfo(colorCardInfo.prefabID, "Color#" + colorCardInfo.colorARGB.ToString("X"),
                CardCategory.USE_ON_ACQUIRE,
                features,
                CardPermanentType.PERMANENT_HIDDEN, sortingCategory,
                colorCardInfo.price);
        }

        // Create instance of the relevant color object in the game
        public Card CreateCardInstance(CardInfo cardInfo)
        {
            // Throws ArgumentException when cardInfo.prefabID is not a mapped color ID.
            ColorCardInfo colorInfo = GetColorCardInfo(cardInfo.prefabID);
            return CreateCardInstance(colorInfo, cardInfo.name);
        }

        /**
         * Create instance of the relevant color object in the game
         */
        public static Card CreateCardInstance(ColorCardInfo colorInfo, String name=null)
        {
            GameObject cardObject;

            if (colorInfo.colorType == ColorUnlockType.Clothes)
            {
                // Each call instantiates a new object; nothing is cached.
                cardObject = GameObject.Instantiate(Resources.Load("GenericClothesColorUnlock")) as GameObject;
            }
            else
            {
                cardObject = GameObject.Instantiate(Resources.Load("GenericHairColorUnlock")) as GameObject;
            }

            // Hide it from the hierarchy
            cardObject.hideFlags = HideFlags.HideInHierarchy;

            var card = cardObject.GetComponent<Card>();
            card.prefabID = colorInfo.prefabID;
            card.price = colorInfo.price;

            // Without a name, the card gets the same "Color#<hex>" name as GetCardInfo gives.
            card.name = name != null ? name : "Color#" + colorInfo.colorARGB.ToString("X");

            var iconColor = cardObject.GetComponent<CardIconColor>();
            iconColor.iconColor = colorInfo.colorARGB.ARGBUIntToColor();

            return card;
        }

        /**
         * Get card infos of all non-default colors
         */
        internal List<CardInfo> GetNonDefaultColorCardInfos()
        {
            var cardInfos = new List<CardInfo>();

            foreach (var colorInfo in colorMap.Values)
            {
                // Do not sell default colors
                if (AvatarColors.IsDefaultColor(colorInfo.prefabID))
                {
                    continue;
                }

                var cardInfo = GetCardInfo(colorInfo);
                cardInfos.Add(cardInfo);
            }

            return cardInfos;
        }

        /**
         * Get all color card infos
         */
        internal IEnumerable<ColorCardInfo> GetColors()
        {
            // This is the map's own value collection, not a copy. A later Load makes a new map and
            // leaves this one on the old values.
            return colorMap.Values;
        }

        /**
         * Get the color card infos of the given color type
         */
        public IEnumerable<ColorCardInfo> GetColors(ColorUnlockType colorType, bool includeDefault = true)
        {
            // A new list, so a later Load does not change what it holds.
            List<ColorCardInfo> colors = new List<ColorCardInfo>();

            foreach (ColorCardInfo colorInfo in colorMap.Values)
            {
                if (colorInfo.colorType == colorType)
                {
                    // Do not sell default colors
                    if (includeDefault || !AvatarColors.IsDefaultColor(colorInfo.prefabID))
                    {
                        colors.Add(colorInfo);
                    }
                }
            }

            return colors;
        }
    }
}
