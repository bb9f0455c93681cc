using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.game.Logging;
using QuateVia.ingame;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using UnityEngine;

namespace QuateVia.levels
{
    /// <summary>
    /// Level settings handle all settings for all modules, adaptation, passing, rewarding and analysis of a game level.
    /// </summary>
    public class LevelSettings : IDeepCopyable<LevelSettings>
    {
        /// <summary>
        /// Shared by every LevelSettings, keyed by Name. Lookups return the stored instance itself,
        /// so changing it changes what every later lookup gets.
        /// </summary>
        private static readonly Dictionary<string, LevelSettings> settingTemplates = new Dictionary<string, LevelSettings>();

        // General
        public String description;
        public string background;
        public bool inactive;
        public string theme;
        public string trainingLevels;
        public string levelIcon;
        public string iconOverlay;

        public ModuleSettings moduleSettings = new ModuleSettings();
        public AdaptationSettings adaptationSettings = new AdaptationSettings();
        public RewardSettings rewardSettings = new RewardSettings();
        public PassSettings passSettings = new PassSettings();
        public AnalysisSettings analysisSettings = new AnalysisSettings();
        public TrialSettings trialSettings = new TrialSettings();
        public ItemSettings itemSettings = new ItemSettings();
        public DemoSettings demoSettings = new DemoSettings();
        public InstructionSettings instructionSettings = new InstructionSettings();

        public LevelSettings() { }

        /// <summary>
        /// Rejects null and empty names, because the name becomes a key in settingTemplates.
        /// </summary>
        public LevelSettings(string name)
        {
            if (String.IsNullOrEmpty(name))
            {
                throw new Exception("Invalid template name.");
            }
            Name = name;
        }

        public string Name { get; set; }

        /// <summary>
        /// Cards are allowed only when levelIntention is LEVEL. Assessment and demo intentions
        /// return false.
        /// </summary>
        public bool AllowCards { get { return analysisSettings.levelIntention == LevelIntention.LEVEL; } }

        /// <summary>
        /// Each name can be registered only once. A second add throws, and the first template is
        /// kept. Settings made with the parameterless constructor have a null Name, so ContainsKey
        /// throws for them.
        /// </summary>
        public static void AddTemplate(LevelSettings settings)
        {
            if (settingTemplates.ContainsKey(settings.Name))
            {
                throw new Exception("Template " + settings.Name + " already exists.");
            }
            settingTemplates[settings.Name] = settings;
        }

        /// <summary>
        /// Loads template settings if not loaded and returns them. 
        /// </summary>
        public static LevelSettings GetAddTemplate(string templateName)
        {
            // Returns the cached instance, not a copy. Call DeepCopy before changing it if other
            // levels use the same template.
            if (settingTemplates.ContainsKey(templateName))
            {
                return settingTemplates[templateName];
            }
            else
            {
                // Names not yet registered are handed to LevelTemplates.AddTemplate, and its
                // result is returned.
                return LevelTemplates.AddTemplate(templateName);
            }
        }

        /// <summary>
        /// Each key names a public field, either on this class or inside a settings container. Keys
        /// are applied in dictionary order. The first pair that fails throws, and pairs applied
        /// before it stay applied. A null dictionary changes nothing.
        /// </summary>
        public virtual void ApplyOverrideSettings(Dictionary<string, string> overrideSettingsRawData)
        {
            if (overrideSettingsRawData == null) { return; }

            foreach (KeyValuePair<string, string> pair in overrideSettingsRawData)
            {
                try
                {
                    int index = pair.Key.IndexOf('.');
                    FieldInfo settingsField = null;
                    FieldInfo fieldToOverride = null;
                    // Root-level fields are set on this object. Container fields are set on the
                    // container instance instead.
                    object overridenObject = this;

                    // Only the first dot splits the key. "adaptationSettings.maxItems" sets
                    // maxItems on adaptationSettings. A key starting with a dot has index 0 and
                    // goes to the undotted lookup.
                    if (index > 0)
                    {
                        // dot in key i.e. adaptationSetting.maxItems 
                        // so we need to get the settingsField that has the field to override
                        String settingsName = pair.Key.Substring(0, index);
                        String fieldName = pair.Key.Substring(index + 1);
                        settingsField = this.GetType().GetField(settingsName);
                        // The containers are classes, so this is the live container of this
                        // instance. Setting a field on it changes this LevelSettings with no
                        // write-back. An unknown container name throws here, and the catch below
                        // wraps the error.
                        overridenObject = settingsField.GetValue(this);
                        // An unknown field name leaves this null, and the FieldType access below
                        // then throws.
                        fieldToOverride = settingsField.FieldType.GetField(fieldName);
                    }
                    else
                    {
                        //find the settingsField/setting that has the key name as a FieldInfo
                        fieldToOverride = this.GetType().GetField(pair.Key);

                        // An undotted key that is not a root field is looked up in every public
                        // instance container. If several containers declare that name, only the
                        // first one found is set.
                        if (fieldToOverride == null)
                        {
                            // settings was not found in the settings root, search in settings containers
                            foreach (FieldInfo settingsField2 in typeof(LevelSettings).GetFields(BindingFlags.Public | BindingFlags.Instance))
                            {
                                if (settingsField2.IsPublic && !settingsField2.IsStatic)
                                {
                                    FieldInfo fieldInfo = settingsField2.FieldType.GetField(pair.Key);
                                    if (fieldInfo != null)
                                    {
                                        overridenObject = settingsField2.GetValue(this);
                                        fieldToOverride = fieldInfo;
                                        break;
                                    }
                                }
                            }
                            if (fieldToOverride == null)
                            {
                                throw new InvalidOperationException("Could not find key " + pair.Key);
                            }
                        }
                    }
                    //get the type of the settings object/setting(setting container is not settings object, it is just data container)
                    Type settingType = fieldToOverride.FieldType;
                    // Dictionary values use "key=value" pairs separated by '|'. For example,
                    // "a=1|b=2" gives {a:1, b:2}. Empty segments such as a trailing '|' are
                    // skipped.
                    if (settingType == typeof(Dictionary<string, string>))
                    {
                        // store dictionary items into dictionary
                        Dictionary<string, string> dictionary = new Dictionary<string, string>();
                        string[] dictionaryItems = pair.Value.Split('|');
                        foreach (string item in dictionaryItems)
                        {
                            if (item.Length == 0)
                            {
                                continue;
                            }

                            string[] parts = item.Split('=');
                            // A later duplicate key overwrites an earlier one. An item with no '='
                            // makes parts[1] throw. With more than one '=', only the text between
                            // the first two is kept: "a=1=2" stores "1".
                            dictionary[parts[0]] = parts[1];
                        }
                        // get the current dictionary
                        Dictionary<string, string> currentDict = (Dictionary<string, string>)fieldToOverride.GetValue(overridenObject);
                        // Overrides are merged into a dictionary the template already has, instead
                        // of replacing it.
                        if (currentDict == null)
                        {
                            // no current dictionary -> assign the new one
                            fieldToOverride.SetValue(overridenObject, dictionary);
                        }
                        else
                        {
                            // add to existing dictionary
                            currentDict.AddRange(dictionary);
                            fieldToOverride.SetValue(overridenObject, currentDict);
                        }
                    }
                    else if (settingType.IsEnum)
                    {
                        // The enum member name must match exactly, case-sensitively. A numeric
                        // string is also accepted. Anything else throws.
                        object parsedEnum = Enum.Parse(settingType, pair.Value);
                        fieldToOverride.SetValue(overridenObject, parsedEnum);
                    }
                    else
                    {
                        // The invariant culture makes "1.5" parse the same on every device locale.
                        // A string field gets the value unchanged.
                        var converted = Convert.ChangeType(pair.Value, settingType, System.Globalization.CultureInfo.InvariantCulture);
                        fieldToOverride.SetValue(overridenObject, converted);
                    }
                }
                catch (Exception ex)
                {
                    // The original exception and its stack trace are logged first, because the
                    // rethrown exception carries only the message together with the key and value.
                    UnityEngine.Debug.LogException(ex);
                    throw (new Exception("Error parsing override settings: " + pair.Key + " : " + pair.Value + " " + ex.Message));
                }
            }
        }

        public LevelSettings DeepCopy()
        {
            // MemberwiseClone copies the value fields, the strings and Name. Every container is
            // then replaced with its own copy. Otherwise the copy and the source would share
            // containers, and overriding one would change the other.
            LevelSettings copy = (LevelSettings)this.MemberwiseClone();
            copy.adaptationSettings = this.adaptationSettings.DeepCopy();
            copy.moduleSettings = this.moduleSettings.DeepCopy();
            copy.passSettings = this.passSettings.DeepCopy();
            copy.trialSettings = this.trialSettings.DeepCopy();
            copy.analysisSettings = this.analysisSettings.DeepCopy();
            copy.demoSettings = this.demoSettings.DeepCopy();
            copy.rewardSettings = this.rewardSettings.DeepCopy();
            copy.instructionSettings = this.instructionSettings.DeepCopy();
            copy.itemSettings = this.itemSettings.DeepCopy();
            return copy;
        }


        /// <summary>
        /// Calls are removed at compile time unless DEVELOPMENT_BUILD is defined, so this check
        /// costs nothing in other builds.
        /// </summary>
        [Conditional("DEVELOPMENT_BUILD")]
        internal void CheckMaxItems()
        {
            // The defaults give 8 * 1 = 8, which is within the 21 on screen and passes. maxItems 6
            // with itemCountMultiplier 2 gives 12, which warns if maxItemsOnScreen is 9.
            if (adaptationSettings.maxItems * adaptationSettings.itemCountMultiplier > moduleSettings.maxItemsOnScreen)
            {
                UnityEngine.Debug.LogWarning(String.Format(
                    "{0} cannot handle {1} * {2} items on the screen (max {3}), adaptationSettings.maxItems or adaptationSettings.itemMultiplier should be reduced.",
                    moduleSettings.gameModule, adaptationSettings.maxItems, adaptationSettings.itemCountMultiplier, moduleSettings.maxItemsOnScreen));
            }
        }

        // Begin Settings Containers -------------------------------------------------------------------------------

        /// <summary>
        /// This class contains all settings settings for all minigames and controller modules.
        /// 
        /// A module is the controller/minigame that contains the logic and shows the learning material on the screen.
        /// 
        /// Most game modules read their settings only in their initialization method.
        /// </summary>
        public class ModuleSettings : IDeepCopyable<ModuleSettings>
        {

            /// <summary>
            /// gameModule specifies a single game module to be used in the level
            /// </summary>
            public IngameModule gameModule;
            /// <summary>
            /// array of possible game modules to choose from if randomized
            /// </summary>
            public IngameModule[] possibleGameModules;

            /// <summary>
            /// The maximum amount of items that can be shown on the screen in game modules.
            /// </summary>
            public int maxItemsOnScreen = 21;

            /// <summary>
            /// Only show speed feedback (like speed bonus)
            /// </summary>
            public bool showSpeedFeedback = false;

            /// <summary>
            /// Created on the first AddModuleParam. Keys are boxed enums, and two different enum
            /// types never match even when their numeric values are equal.
            /// </summary>
            private Dictionary<Enum, object> moduleParams;

            public List<int> blacklistedCardIDs;

            public ModuleSettings() { }

            public bool HasModuleParams
            {
                get { return moduleParams != null && moduleParams.Count > 0; }
            }

            /// <summary>
            /// A null key or value is logged and ignored. Adding the same key again replaces the
            /// earlier value.
            /// </summary>
            public void AddModuleParam<T>(Enum key, T value)
            {
                if (key == null || value == null)
                {
                    UnityEngine.Debug.LogError("Invalid module param " + key + " : " + value);
                    return;
                }

                if (moduleParams == null)
                {
                    moduleParams = new Dictionary<Enum, object>();
                }
                moduleParams[key] = value;
            }


            public T GetModuleParam<T>(Enum key)
            {
                return GetModuleParam(key, default(T));
            }

            /// <summary>
            /// The stored value is converted with Convert.ChangeType. A float 20f read as int gives
            /// 20, and a value that cannot convert throws InvalidCastException. A missing key
            /// returns defaultValue.
            /// </summary>
            public T GetModuleParam<T>(Enum key, T defaultValue)
            {
                if (moduleParams != null && moduleParams.ContainsKey(key))
                {
                    object foundValue = moduleParams[key];
                    return (T)Convert.ChangeType(foundValue, typeof(T));
                }
                return defaultValue;
            }

            /// <summary>
            /// Fields are copied one by one, so a field added to this class must also be added
            /// here, or copies get its default value. The dictionary and list are new, but the
            /// objects inside them are shared.
            /// </summary>
            public ModuleSettings DeepCopy()
            {
                ModuleSettings copy = new ModuleSettings();
                copy.gameModule = this.gameModule;
                copy.maxItemsOnScreen = this.maxItemsOnScreen;
                copy.showSpeedFeedback = this.showSpeedFeedback;
                if (possibleGameModules != null)
                {
                    copy.possibleGameModules = (IngameModule[])this.possibleGameModules.Clone();
                }
                if (moduleParams != null)
                {
                    copy.moduleParams = new Dictionary<Enum, object>(moduleParams);
                }
                if (blacklistedCardIDs != null)
                {
                    copy.blacklistedCardIDs = new List<int>(blacklistedCardIDs);
                }
                return copy;
            }

            public bool HasSetting(Enum key)
            {
                return moduleParams != null && moduleParams.ContainsKey(key);
            }
        }


        /// <summary>
        /// This class contains settings for all adaptations available. 
        /// 
        /// Adaptations provide settings for choosing the game module/content based on game level adaptation logic/rules. Settings for the modules
        /// are in ModuleSettings.
        /// </summary>
        public class AdaptationSettings : IDeepCopyable<AdaptationSettings>
        {
            /// <summary>
            /// The type of adaptation that should be used in the level.
            /// </summary>
            public AdaptationType adaptation;

            /// <summary>
            /// Created on the first AddAdaptationParam. Keys follow the same enum-type matching as
            /// moduleParams.
            /// </summary>
            protected Dictionary<Enum, object> adaptationParams;

            /// <summary>
            /// Deprecated: Number of rounds played in the level.
            /// </summary>
            public int trialCount;

            public int maximumTrialCount;

            public bool CountOnlyCorrectTrialsForLevelEnding;

            /// <summary>
            /// Practice rounds at the start of the level. Rounds are included in trialCount
            /// </summary>
            public int practiceTrialsInBeginning;

            /// <summary>
            /// Maximum amount of items to be shown on screen at once.
            /// </summary>
            public int maxItems = 8;

            /// <summary>
            /// Minimum amount of items to be shown on screen at once.
            /// </summary>
            public int minItems = 2;

            /// <summary>
            /// Can be used to increase the amount of items shown on screen at once, but keeping the actual item count calculated by the adaptation the same.
            /// i.e. 2xGather = maxItems: 2, itemCountMultiplier: 2
            /// </summary>
            public int itemCountMultiplier = 1;

            public AdaptationSettings() { }

            public bool HasAdaptationParams
            {
                get { return adaptationParams != null && adaptationParams.Count > 0; }
            }

            /// <summary>
            /// A null key or value is logged and ignored. Adding the same key again replaces the
            /// earlier value.
            /// </summary>
            public virtual void AddAdaptationParam<T>(Enum key, T value)
            {
                if (key == null || value == null)
                {
                    UnityEngine.Debug.LogError("Invalid adaptation param " + key + " : " + value);
                    return;
                }

                if (adaptationParams == null)
                {
                    adaptationParams = new Dictionary<Enum, object>();
                }
                adaptationParams[key] = value;
            }

            /// <summary>
            /// A missing key returns defaultValue. A stored value is converted to T with
            /// Convert.ChangeType, which throws if no conversion exists.
            /// </summary>
            public T GetAdaptationParam<T>(Enum key, T defaultValue)
            {
                if (adaptationParams != null && adaptationParams.ContainsKey(key))
                {
                    object foundValue = adaptationParams[key];
                    return (T)Convert.ChangeType(foundValue, typeof(T));
                }
                return defaultValue;
            }

            /// <summary>
            /// Fields are copied one by one, so a field added to this class must also be listed
            /// here, or copies silently get its default value.
            /// </summary>
            public AdaptationSettings DeepCopy()
            {
                AdaptationSettings copy = new AdaptationSettings();
                copy.adaptation = this.adaptation;
                copy.trialCount = this.trialCount;
                copy.practiceTrialsInBeginning = this.practiceTrialsInBeginning;
                copy.CountOnlyCorrectTrialsForLevelEnding = this.CountOnlyCorrectTrialsForLevelEnding;
                copy.maximumTrialCount = this.maximumTrialCount;
                copy.maxItems = this.maxItems;
                copy.minItems = this.minItems;
                copy.itemCountMultiplier = this.itemCountMultiplier;
                if (adaptationParams != null)
                {
                    copy.adaptationParams = new Dictionary<Enum, object>(adaptationParams);
                }
                return copy;
            }

            /// <summary>
            /// Returns null, not an empty list, when there are no params. Each key and value is
            /// logged as its ToString text.
            /// </summary>
            public List<LogEventParameter> GetLoggableAdaptationParams()
            {
                if (adaptationParams != null && adaptationParams.Count > 0)
                {
                    List<LogEventParameter> list = new List<LogEventParameter>();
                    foreach (var pair in adaptationParams)
                    {
                        list.Add(new LogEventParameter(pair.Key.ToString(), pair.Value.ToString()));
                    }
                    return list;
                }
                return null;
            }

            public bool HasSetting(Enum key)
            {
                return adaptationParams != null && adaptationParams.ContainsKey(key);
            }
        }

        /// <summary>
        /// Contains the settings that are used to decide if the player has passed a level. 
        /// </summary>
        public class PassSettings : IDeepCopyable<PassSettings>
        {
            public int levelPassParameter;

            public int skipLevelAfterTries;
            // Number of wrongs per item
            public int maxMistakesPerItem;

            public float levelTimeOut;

            /// <summary>
            /// computes timeout length per trial relative to that this amount of time it should take to access the game content (e.g. read three items)
            /// </summary>
            public float desiredContentTime;

            public LevelPassType levelPassType = LevelPassType.Always;

            /// <summary>
            /// The maximum amount of time after a trial start in seconds that the timer should be "paused" after the player is not responding anymore
            /// </summary>
            public float levelPauseTimeout = 300f;

            /// <summary>
            /// The maximum amount of time after a trial start in seconds that the trial should be "paused" after the player is not responding anymore
            /// </summary>
            public float trialPauseTimeout = 15f;

            public PassSettings() { }

            /// <summary>
            /// MemberwiseClone is a complete copy here, because every field is a number or an enum.
            /// </summary>
            public PassSettings DeepCopy()
            {
                return (PassSettings)this.MemberwiseClone();
            }
        }

        /// <summary>
        /// Contains the settings that are used to decide if the player has passed/earned rewards from a level. 
        /// </summary>
        public class RewardSettings : IDeepCopyable<RewardSettings>
        {
            public QuateVia.game.Reward.RewardType rewardType;
            public string rewardParameter;
            public ScoreMeterType scoreMeterType;

            public RewardSettings() { }

            /// <summary>
            /// Holds only enums and a string, so MemberwiseClone shares nothing mutable.
            /// </summary>
            public RewardSettings DeepCopy()
            {
                return (RewardSettings)this.MemberwiseClone();
            }
        }

        /// <summary>
        /// Contains the settings that are used to decide how the player's answers to the game are analyzed. 
        /// </summary>
        public class AnalysisSettings : IDeepCopyable<AnalysisSettings>
        {
            public LevelIntention levelIntention;
            public AnalysisMethod analysisMethod;
            public string analysisType;
            public ContentType contentType;

            public bool logItems = true;

            public AnalysisSettings() { }

            /// <summary>
            /// Holds only enums, a string and a bool, so MemberwiseClone shares nothing mutable.
            /// </summary>
            public AnalysisSettings DeepCopy()
            {
                return (AnalysisSettings)this.MemberwiseClone();
            }
        }

        /// <summary>
        /// Settings that the game modules read. Which settings are used is defined in each game module, however the intention is that each module
        /// reads the settings only on initialization.
        /// </summary>
        public class TrialSettings : IDeepCopyable<TrialSettings>
        {
            public bool hourglassVisible;

            /// <summary>
            /// How long the trial runs before timing out. The trial could be faster or slower depending on the adaptive timeout setting.
            /// </summary>
            public float trialTimeout;
            public bool fadeTexts;
            public bool adaptiveTimeout;

            /// <summary>
            /// How many repeats can the player make with the repeat button.
            /// </summary>
            public int allowedSoundReplays = 100;
            public double automatedReplayStimuliTime;
            public float autoPauseTime;

            public string soundFolder;

            public TrialSettings() { }

            /// <summary>
            /// Holds only value types and a string, so MemberwiseClone shares nothing mutable.
            /// </summary>
            public TrialSettings DeepCopy()
            {
                return (TrialSettings)this.MemberwiseClone();
            }
        }

        /// <summary>
        /// Settings that affect how items are rendered in game modules.
        /// </summary>
        public class ItemSettings : IDeepCopyable<ItemSettings>
        {
            public bool allowChangeItemCase = true;
            public string font;

            public ItemCase overrideItemCase;

            public ItemSettings() { }

            /// <summary>
            /// Holds only value types and a string, so MemberwiseClone shares nothing mutable.
            /// </summary>
            public ItemSettings DeepCopy()
            {
                return (ItemSettings)this.MemberwiseClone();
            }
        }

        /// <summary>
        /// Settings for demonstrating the level's game play.
        /// </summary>
        public class DemoSettings : IDeepCopyable<DemoSettings>
        {
            /// <summary>
            /// Possible demo types
            /// </summary>
            public string demoSequence;
            /// <summary>
            /// The demo level to show at the start of the level.
            /// </summary>
            public string joinDemo;
            /// <summary>
            /// Provide a completely different level that shows the demo.
            /// </summary>
            public string demoLevel;
            /// <summary>
            /// If different than the actual level, provide instructions for the demo level.
            /// </summary>
            public string demoInstructions;

            public DemoSettings() { }

            /// <summary>
            /// True if any one of the three demo sources is set. demoInstructions alone does not
            /// count.
            /// </summary>
            public bool HasDemo
            {
                get { return !String.IsNullOrEmpty(joinDemo) || !String.IsNullOrEmpty(demoLevel) || !String.IsNullOrEmpty(demoSequence); }
            }

            /// <summary>
            /// Holds only strings, so MemberwiseClone shares nothing mutable.
            /// </summary>
            public DemoSettings DeepCopy()
            {
                return (DemoSettings)this.MemberwiseClone();
            }
        }

        /// <summary>
        /// Settings for level instructions settings.
        /// </summary>
        public class InstructionSettings : IDeepCopyable<InstructionSettings>
        {
            /// <summary>
            /// A comma separated list of sound filenames to use (without .mp3 extension)
            /// </summary>
            public string instructionSounds;
            /// <summary>
            /// Translation/phonemic code for instructions TXT files
            /// </summary>
            public string instructionsText;
            public InstructorType instructorType = global::QuateVia.game.InstructorType.Default;

            public InstructionSettings() { }

            /// <summary>
            /// Holds only strings and an enum, so MemberwiseClone shares nothing mutable.
            /// </summary>
            public InstructionSettings DeepCopy()
            {
                return (InstructionSettings)this.MemberwiseClone();
            }
        }
    }
}
