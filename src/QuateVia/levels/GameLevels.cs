/*
 * Parses a line-based levels text file into named streams of levels, then serves lookups, copies
 * and searches over them. LoadFileInternal reads the file line by line and moves the shared phase
 * field between sections. Header lines ('[DefaultSettings]', '[StreamSettings:name]',
 * '%new:source', '#stream:level') set the phase. Other lines go to the default dictionaries, to
 * ReadStreamLine or to ReadLevelLine. Once every line is read, two passes apply each level's raw
 * override settings and adaptation params, then resolve referenceLevel links, so forward
 * references work. A referenceFile line parses another file recursively through the same instance.
 * CopyStream and GetStreamsCopy hand out deep copies in which referenceNextFromStream placeholders
 * are replaced by a real level.
 */
using QuateVia.adaptation;
using QuateVia.ingame;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using QuateVia.player;
using UnityEngine;
using UnityEngine.UI;
using Vectrosity;
using QuateVia.ui;

namespace QuateVia.levels
{
    /// <summary>
    /// A named, ordered list of levels with optional stream-wide default settings that template
    /// lines build on; renaming the stream pushes the new name into the levels it already holds.
    /// </summary>
    public class GameLevelStream : IDeepCopyable<GameLevelStream>
    {
        private string _streamName;
        /// <summary>
        /// Setting this loops over streamLevels, so only levels already in the list get the new
        /// StreamName; levels added to the list afterwards keep whatever name they had. The '%'
        /// copy in LoadFileInternal relies on this to rename the copied levels.
        /// </summary>
        public string streamName
        {
            get
            {
                return _streamName;
            }
            set
            {
                if (_streamName == value) return;
                _streamName = value;
                for (int i = 0; i < streamLevels.Count; i++)
                {
                    streamLevels[i].StreamName = _streamName;
                }
            }
        }
        public string description;
        public LevelSettings streamDefaultSettings;
        /* Shared rewards for this stream */
        public List<int> streamRewards;


        /// <summary>
        /// Order is file order; GetFirstApplicableLevel, GetLastApplicableLevel and the least-tried
        /// choice in HandleDynamicReferences all depend on it.
        /// </summary>
        public List<GameLevel> streamLevels = new List<GameLevel>();

        public GameLevelStream(string name)
        {
            this.streamName = name;
        }

        /// <summary>
        /// Copies the name, the description and a deep copy of the default settings but no levels;
        /// DeepCopy fills those in. The streamName assignment runs the renaming setter over a list
        /// that is still empty here.
        /// </summary>
        private GameLevelStream(GameLevelStream originalStream)
        {
            this.streamName = originalStream.streamName;
            this.description = originalStream.description;
            if (originalStream.streamDefaultSettings != null)
            {
                streamDefaultSettings = originalStream.streamDefaultSettings.DeepCopy();
            }
        }
        /// <summary>
        /// Levels are deep-copied one by one, so the copy can be filtered or edited without
        /// touching this stream.
        /// </summary>
        public GameLevelStream DeepCopy()
        {
            var copy = new GameLevelStream(this);
            for (int i = 0; i < streamLevels.Count; i++)
            {
                var copiedLevel = streamLevels[i].DeepCopy();
                copy.streamLevels.Add(copiedLevel);
            }
            return copy;
        }
        /// <summary>
        /// Overwrites the target's description and replaces its level list with copies of this
        /// stream's levels, but keeps the target's own name. The target's default settings are
        /// replaced only when this stream has some; otherwise the target keeps its old ones.
        /// </summary>
        public void DeepCopy(GameLevelStream copiedStream)
        {
            copiedStream.description = description;
            if (streamDefaultSettings != null)
            {
                copiedStream.streamDefaultSettings = streamDefaultSettings.DeepCopy();
            }
            copiedStream.streamLevels.Clear();
            for (int i = 0; i < streamLevels.Count; i++)
            {
                var copiedLevel = streamLevels[i].DeepCopy();
                copiedStream.streamLevels.Add(copiedLevel);
            }
        }
        /// <summary>
        /// A name containing ':' is compared to FullName, otherwise to LevelName, in both cases
        /// ignoring case; the first match wins and null means none. For example, "easy:l1" matches
        /// a level whose FullName is "Easy:L1", and "l1" matches on LevelName alone.
        /// </summary>
        public GameLevel FindLevel(string levelName)
        {
            var containsLevelStream = levelName.Contains(":");
            for (int j = 0; j < streamLevels.Count; j++)
            {
                var level = streamLevels[j];
                if (containsLevelStream && level.FullName.Equals(levelName, StringComparison.InvariantCultureIgnoreCase) || 
                    !containsLevelStream && level.LevelName.Equals(levelName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return level;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Holds the loaded streams and the parsing logic; the static Instance is the copy the rest of
    /// the game reads.
    /// </summary>
    public class GameLevels
    {
        /// <summary>
        /// The section currently being parsed. It is instance state read by ReadLevelLine, and a
        /// nested load for a referenceFile line moves it too.
        /// </summary>
        private Phase phase;

        private List<GameLevelStream> streams = new List<GameLevelStream>();

        /// <summary>
        /// Read by LoadDefaultLevelsFile, so changing LevelsResourcePath only matters before
        /// CreateInstance is called.
        /// </summary>
        private static string levelsResourcePath = "levels/levels.txt";

        public static GameLevels Instance { get; private set; }
        public static string LevelsResourcePath
        {
            get
            {
                return levelsResourcePath;
            }
            set
            {
                levelsResourcePath = value;
            }
        }
        /// <summary>
        /// Default for GetLevel's shouldExist, so a missing level is logged unless the caller opts
        /// out.
        /// </summary>
        const bool ShouldLevelExist = true;


        /// <summary>
        /// Replaces Instance each time; when the file is missing, Instance still ends up set to an
        /// object with no streams.
        /// </summary>
        public static void CreateInstance()
        {
            Instance = LoadDefaultLevelsFile();
        }


        /// <summary>
        /// Replaces every stream at once; nothing from an earlier load is kept.
        /// </summary>
        public virtual void Load(string text, string levelsFileName)
        {
            streams = LoadFileInternal(text, levelsFileName);
        }

        /// <summary>
        /// None is set by a '%' copy line, so plain lines after it are logged as errors until the
        /// next header.
        /// </summary>
        protected enum Phase
        {
            None,
            DefaultSettings,
            StreamSettings,
            LevelSettings,
            LevelContent
        }
        private List<GameLevelStream> LoadFileInternal(string levelsFileText, string levelsFileName)
        {


            using (TextReader r = new StringReader(levelsFileText))
            {
                return LoadFileInternal(r, levelsFileName);
            }
        }
        /// <summary>
        /// A '$' macro from a default section; its key is replaced by its text in every later level
        /// line, content lines included.
        /// </summary>
        protected class StringReplacement
        {
            public StringReplacement(string key, string val)
            {
                this.key = key;
                this.replacement = val;
            }
            public string key;
            public string replacement;
        }
        /// <summary>
        /// Example input: "[DefaultSettings]", "$FAST = 3", "speed: 1", "#easy:L1", "template:
        /// basic", "content: a b", "c d". This gives stream "easy" with level "easy:L1": raw
        /// overrides {speed: 1}, settings copied from template "basic", and content lines "a b" and
        /// "c d".
        /// </summary>
        private List<GameLevelStream> LoadFileInternal(TextReader r, string levelsFileName)
        {
            Debug.Log("Loading levels file " + levelsFileName);
            // A flat list of every level from every stream, copied streams included; it is used
            // for the uniqueness check and for both passes that run after reading.
            List<GameLevel> allLevels = new List<GameLevel>();
            List<GameLevelStream> allStreams = new List<GameLevelStream>();
            string line;
            GameLevel currentLevel = null;
            GameLevelStream currentStream = null;
            int lineNumber = 0;

            // Stays null until a [DefaultSettings] header. A later default block replaces the
            // dictionary, so levels declared before it keep the copy they already took.
            Dictionary<string, string> currentDefaults = null;
            var stringReplacements = new List<StringReplacement>();

            var isComment = false;

            // Maps stream names to streams, ignoring case, so "Easy" and "easy" count as the same
            // stream when checking for duplicates.
            var nameToStreamMap = new Dictionary<string, GameLevelStream>(StringComparer.CurrentCultureIgnoreCase);

            while ((line = r.ReadLine()) != null)
            {
                lineNumber++;
                // Trimming first lets headers and keys be indented in the file and makes
                // whitespace-only lines count as empty.
                line = line.Trim();
                if (line.Length <= 0) continue;
                // Comments
                if (line.StartsWith(";") || line.StartsWith("//")) continue;

                if (line.StartsWith("/*"))
                    isComment = true;

                if (isComment)
                {
                    if (line.Contains("*/"))
                        isComment = false;
                }
                else if (line.StartsWith("[DefaultSettings]"))
                {
                    // Each header starts a fresh defaults dictionary, but '$' replacements keep
                    // adding up across blocks.
                    phase = Phase.DefaultSettings;
                    currentDefaults = new Dictionary<string, string>();
                }
                else if (line.StartsWith("[StreamSettings:"))
                {
                    phase = Phase.StreamSettings;

                    // For "[StreamSettings:easy]", start is just after the colon and the name runs
                    // up to ']', giving "easy". A stream declared here is later reused by
                    // '#easy:...' lines rather than created again.
                    var start = line.IndexOf(':') + 1;
                    var streamName = line.Substring(start, line.IndexOf(']') - start);
                    if (nameToStreamMap.ContainsKey(streamName))
                    {
                        throw new IOException("Error reading levels file, line: " + lineNumber + ". Stream already defined: " + streamName);
                    }
                    currentStream = new GameLevelStream(streamName);
                    allStreams.Add(currentStream);
                    nameToStreamMap[streamName] = currentStream;
                }
                else if (line.StartsWith("%"))
                {
                    // For "%hard:easy", splitting on ':' gives "%hard" and "easy", so the new
                    // stream is "hard" copied from "easy". The source must already be in the map,
                    // otherwise the indexer throws KeyNotFoundException.
                    phase = Phase.None;
                    var nameAndReferenceFile = line.Split(':');
                    var streamName = nameAndReferenceFile[0].Substring(1).Trim();
                    var referenceedStream = nameAndReferenceFile[1].Trim();
                    if (nameToStreamMap.ContainsKey(streamName))
                    {
                        throw new IOException("Error reading levels file, line: " + lineNumber + ". Stream already defined: " + streamName);
                    }
                    // The copy is taken at this point, so levels added to the source stream later
                    // are not included. It holds the levels' raw data and settings as they are
                    // before the passes that run after reading.
                    var copyStream = nameToStreamMap[referenceedStream].DeepCopy();
                    // Adding the copied levels to allLevels lets them get their own override and
                    // reference resolution after reading.
                    allLevels.AddRange(copyStream.streamLevels);

                    // Renaming after the copy is made pushes "hard" into each copied level through
                    // the streamName setter.
                    copyStream.streamName = streamName;
                    allStreams.Add(copyStream);
                    nameToStreamMap[streamName] = copyStream;
                }
                else if (line.StartsWith("#"))
                {
                    phase = Phase.LevelSettings;
                    currentLevel = new GameLevel();
                    // For "#easy:L1", FullName becomes "easy:L1"; the stream part is then read
                    // back through currentLevel.StreamName.
                    currentLevel.FullName = line.Substring(1).Trim();
                    if (currentLevel.FullName.Length < 2)
                    {
                        throw new IOException("Error reading levels file, line: " + lineNumber + ". Level name not long enough: " + currentLevel.FullName);
                    }
                    // Names are compared ignoring case against every level read so far, so
                    // "Easy:L1" after "easy:L1" is rejected with the line number.
                    foreach (var level in allLevels)
                    {
                        if (level.FullName.Equals(currentLevel.FullName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            throw new IOException("Error reading levels file, line: " + lineNumber + ". Level name not unique: " + currentLevel.FullName);
                        }
                    }
                    allLevels.Add(currentLevel);
                    // Get stream name from full level name
                    string streamName = currentLevel.StreamName;
                    // A level whose stream has no StreamSettings header gets a new stream on the
                    // spot, so headers are optional.
                    currentStream = null;
                    if (nameToStreamMap.ContainsKey(streamName))
                    {
                        currentStream = nameToStreamMap[streamName];
                    }
                    else
                    {
                        currentStream = new GameLevelStream(streamName);
                        nameToStreamMap[streamName] = currentStream;
                        allStreams.Add(currentStream);
                    }
                    currentStream.streamLevels.Add(currentLevel);
                    if (currentDefaults != null)
                    {
                        // Each level gets its own copy of the defaults, so its own key lines can
                        // overwrite entries without changing other levels.
                        currentLevel.overrideSettingsRawData = new Dictionary<string, string>(currentDefaults);
                    }
                }
                else
                {
                    if (phase == Phase.DefaultSettings)
                    {
                        if (line.StartsWith("$"))
                        {
                            // "$FAST = 3" gives key "$FAST" and value "3"; the '$' stays in the
                            // key, so that is the text replaced later. A '$' line without '='
                            // makes Substring throw.
                            var i = line.IndexOf("=");
                            var key = line.Substring(0, i).Trim();
                            var val = line.Substring(i + 1).Trim();
                            stringReplacements.Add(new StringReplacement(key, val));
                        }
                        else
                        {
                            var i = line.IndexOf(":");
                            var key = line.Substring(0, i).Trim();
                            // In a default section keys are checked only in debug builds, while
                            // level lines check them in every build.
                            if (Game.IsDebugBuild)
                            {
                                try
                                {
                                    CheckSettingKey(key);
                                }
                                catch (IOException e)
                                {
                                    Debug.LogError("Error reading levels file, line: " + lineNumber);
                                    throw e;
                                }
                            }
                            var val = line.Substring(i + 1).Trim();
                            currentDefaults[key] = val;
                        }
                    }
                    else if (phase == Phase.StreamSettings)
                    {
                        // currentStream is the stream from the most recent header, so these lines
                        // set that stream's description and sound folder.
                        ReadStreamLine(currentStream, line, lineNumber);
                    }
                    else if (phase == Phase.LevelSettings || phase == Phase.LevelContent)
                    {
                        // Replace defaults
                        for (int i = 0; i < stringReplacements.Count; i++)
                        {
                            var repl = stringReplacements[i];
                            if (line.Contains(repl.key))
                            {
                                line = line.Replace(repl.key, repl.replacement);
                            }
                        }
                        ReadLevelLine(currentStream, currentLevel, line, lineNumber, levelsFileName);
                    }
                    else
                    {
                        Debug.LogError("Invalid phase " + phase + " on line " + lineNumber + ": " + line);
                    }
                }
            }

            // Go through all levels, apply level specific overrides
            foreach (GameLevel level in allLevels)
            {
                if (level.settings != null)
                {
                    try
                    {
                        level.settings.ApplyOverrideSettings(level.overrideSettingsRawData);
                    }
                    catch (Exception e)
                    {
                        throw new Exception("Error reading levels file:" + levelsFileName + ". Level: " + level.FullName + ". " + e.Message);
                    }
                }
                else if (level.referenceLevel == null && level.referenceFile == null && level.referenceNextFromStream == null)
                {
                    throw new Exception("Error reading levels file:" + levelsFileName + ". Level: " + level.FullName + " template not set.");
                }

                // Adaptation params are parsed only here, after overrides, so the adaptation
                // chosen by a level's settings is final. Errors are logged per line and do not
                // stop the load.
                if (level.adaptationParamsRawData != null)
                {
                    foreach (var kp in level.adaptationParamsRawData)
                    {

                        try
                        {
                            AddOverrideAdaptationParams(level, kp.Key, kp.Value);
                        }
                        catch (Exception e)
                        {
                            Debug.LogError("Failed to verify adaptation params for level " + level.FullName + " in " + levelsFileName + " line " + kp.Key);
                            Debug.LogException(e);
                        }

                    }
                }
            }
            // Go through levels, add references now that all levels are read
            foreach (GameLevel level in allLevels)
            {
                if (level.referenceLevel != null)
                {
                    bool foundReferenceLevel = false;
                    foreach (var importedLevel in allLevels)
                    {
                        if (importedLevel.FullName.Equals(level.referenceLevel))
                        {
                            foundReferenceLevel = true;
                            // Content is copied only when the source has some; otherwise the
                            // referencing level keeps any content it declared itself.
                            if (importedLevel.contentRawData != null)
                            {
                                level.contentRawData = new List<string>(importedLevel.contentRawData.Count);
                                foreach (var data in importedLevel.contentRawData)
                                {
                                    level.contentRawData.Add(data);
                                }
                            }
                            // The source's settings already carry its own overrides from the pass
                            // above; this level's overrides are then applied on top of a deep copy
                            // of them.
                            level.settings = importedLevel.settings.DeepCopy();
                            level.settings.ApplyOverrideSettings(level.overrideSettingsRawData);
                            level.templateName = importedLevel.templateName;
                        }
                    }

                    if (!foundReferenceLevel)
                    {
                        throw new Exception("Error reading levels file:" + levelsFileName + ". Level: " + level.FullName + " referenceLevel not found:" + level.referenceLevel);
                    }
                }
            }

            // Streams are returned in the order they were first met, which sets the order of every
            // search below.
            return allStreams;
        }


        /// <summary>
        /// Only description and soundFolder are read here; any other key in a StreamSettings block
        /// is ignored without a message.
        /// </summary>
        private void ReadStreamLine(GameLevelStream stream, string line, int lineNumber)
        {
            if (line.StartsWith("description:"))
            {
                stream.description = line.Substring(line.IndexOf(':') + 1).Trim();
            }
            else if (line.StartsWith("soundFolder:"))
            {
                if (stream.streamDefaultSettings == null)
                {
                    // The stream's default settings are created on first use and named
                    // "<stream>_defaultSettings"; template lines in this stream then start from
                    // them.
                    stream.streamDefaultSettings = new LevelSettings(stream.streamName + "_defaultSettings");
                }
                var setting = line.Substring(line.IndexOf(':') + 1).Trim();
                stream.streamDefaultSettings.trialSettings.soundFolder = setting;
            }
        }
        /// <summary>
        /// Keys are tested in order, and the first match consumes the line. Shortcut keys write
        /// into level.settings, so in the file they must come after the template or referenceFile
        /// line that creates it.
        /// </summary>
        private void ReadLevelLine(GameLevelStream currentStream, GameLevel level, string line, int lineNumber, string levelsFileName)
        {
            // After a content: line, every line up to the next header is raw content, including
            // lines that look like keys.
            if (phase == Phase.LevelContent)
            {
                level.AddContentRawData(line);
                return;
            }
            if (phase != Phase.LevelSettings)
            {
                throw new InvalidOperationException("Invalid phase");
            }

            if (line.StartsWith("referenceNextLevelFromStream:"))
            {
                var referenceLevelFromStream = line.Substring("referenceNextLevelFromStream:".Length).Trim();
                // Only the stream name is stored; HandleDynamicReferences replaces the level with
                // one from that stream when a copy is made.
                level.referenceNextFromStream = referenceLevelFromStream;
            }
            else if (line.StartsWith("visibleName:"))
            {
                level.VisibleName = line.Substring("visibleName:".Length).Trim();
            }
            else if (line.StartsWith("description:"))
            {
                level.description = line.Substring("description:".Length).Trim();
            }
            else if (CheckShortCuts(level, line))
            {

            }
            else if (line.StartsWith("template:"))
            {
                level.templateName = line.Substring("template:".Length).Trim();
                // With stream defaults, the template is applied over a deep copy of them, so a
                // template value wins over a stream value such as soundFolder.
                if (currentStream != null && currentStream.streamDefaultSettings != null)
                {
                    // Use stream default settings as base
                    level.settings = currentStream.streamDefaultSettings.DeepCopy();
                    level.settings.Name = level.templateName;
                    // Template overrides stream settings
                    LevelTemplates.ApplyTemplateSettings(level.settings, level.templateName);
                }
                else
                {
                    // Without stream defaults the template itself is deep-copied, so later edits
                    // to this level never reach the shared template.
                    var templateSettings = LevelSettings.GetAddTemplate(level.templateName);
                    if (templateSettings == null)
                    {
                        throw new IOException("Error reading levels file:" + levelsFileName + "\n  Line: " + lineNumber + ". Template does not exist: " + level.templateName);
                    }
                    level.settings = templateSettings.DeepCopy();
                }

            }
            else if (line.StartsWith("referenceLevel:"))
            {
                // Only the name is stored; the second pass after reading copies the named level's
                // content and settings.
                level.referenceLevel = line.Substring("referenceLevel:".Length).Trim();
            }
            else if (line.StartsWith("referenceFile:"))
            {
                level.referenceFile = line.Substring("referenceFile:".Length).Trim();

                var levelsText = ResourceList.Instance.GetText(level.referenceFile);
                if (string.IsNullOrEmpty(levelsText))
                {
                    throw new IOException("Error reading levels file:" + levelsFileName + "\n  Line: " + lineNumber + ". Referenced file does not exist: " + level.referenceFile);
                }

                // The referenced text goes through a full nested parse with its own defaults and
                // macros, including its passes after reading, so its level's overrides are applied
                // before the copy below.
                var referencedLevels = LoadFileInternal(levelsText, level.referenceFile);
                phase = Phase.LevelSettings; // the referenced file's reading moved it on; this level's lines go on
                // Count is the number of streams in the referenced file. Exactly one is required,
                // and only the first level of that stream is used.
                if (referencedLevels.Count != 1)
                {
                    throw new IOException("Error reading levels file:" + levelsFileName + "\n  Line: " + lineNumber + ". Referenced file contains " + referencedLevels.Count + " levels:" + level.referenceFile);
                }
                {
                    GameLevel reference = referencedLevels[0].streamLevels[0];
                    level.contentRawData = new List<string>(reference.contentRawData.Count);
                    foreach (var data in reference.contentRawData)
                    {
                        level.AddContentRawData(data);
                    }
                    level.templateName = reference.templateName;
                    level.settings = reference.settings.DeepCopy();
                }
            }
            else if (line.StartsWith("content:"))
            {
                // Any text after "content:" on the same line becomes the first content line, so
                // "content: a b" and a bare "content:" followed by "a b" give the same result.
                phase = Phase.LevelContent;
                level.contentRawData = new List<string>();

                var content = line.Substring(("content:").Length).Trim();
                if (content.Length > 0)
                {
                    level.AddContentRawData(content);
                }
            }
            else
            {
                if (level == null)
                {
                    throw new IOException("Error reading levels file:" + levelsFileName + "\n  Line: " + lineNumber + ". No level.");
                }
                // "trialSettings.soundFolder: x" gives key "trialSettings.soundFolder". A line
                // with no colon throws, and a line starting with ':' is ignored.
                var i = line.IndexOf(':');

                if (i < 0)
                {
                    throw new IOException("Unrecognized line " + line);
                }
                // if value exists
                if (i > 0)
                {
                    var key = line.Substring(0, i).Trim();
                    var val = line.Substring(i + 1).Trim();

                    if (key.Equals("moduleParams"))
                    {
                        try
                        {
                            // Module params are parsed at once from level.settings, so the
                            // template must already have set the game module; failures are only
                            // logged.
                            AddOverrideModuleParams(level, lineNumber, val);
                        }
                        catch (Exception e)
                        {
                            Debug.LogError("Failed to verify module params for level " + level.FullName + " in " + levelsFileName);
                            Debug.LogException(e);
                        }
                    }
                    else if (key.Equals("adaptationParams"))
                    {
                        if (level.adaptationParamsRawData == null) level.adaptationParamsRawData = new Dictionary<int, string>();
                        // Keyed by line number so several adaptationParams lines are all kept;
                        // they are parsed after reading.
                        level.adaptationParamsRawData[lineNumber] = val;
                    }
                    else
                    {
                        try
                        {
                            // The key is checked by reflection before storing; the value itself is
                            // not checked until ApplyOverrideSettings runs after reading.
                            CheckSettingKey(key);
                        }
                        catch (IOException e)
                        {
                            Debug.LogError("Error reading levels file:" + levelsFileName + "\n  Line: " + lineNumber);
                            throw e;
                        }
                        if (level.overrideSettingsRawData == null)
                            level.overrideSettingsRawData = new Dictionary<string, string>();
                        // The last value for a key wins, whether it came from defaults or an
                        // earlier line of this level.
                        level.overrideSettingsRawData[key] = val;
                    }
                }
            }
        }

        /// <summary>
        /// Handles keys that write straight into a named settings field instead of going through
        /// the raw override dictionary; returns false when the line is none of them.
        /// </summary>
        private bool CheckShortCuts(GameLevel level, string line)
        {
            if (line.StartsWith("levelProbabilityMultiplier:"))
            {
                // Parsing with the invariant culture makes "1.5" mean one and a half whatever the
                // device locale.
                level.levelProbabilityMultiplier = float.Parse(line.Substring("levelProbabilityMultiplier:".Length).Trim(), CultureInfo.InvariantCulture);
                return true;
            }
            else if (line.StartsWith("instructions:"))
            {
                level.settings.instructionSettings.instructionSounds = line.Substring("instructions:".Length).Trim();
                return true;
            }
            else if (line.StartsWith("instructionSounds:"))
            {
                level.settings.instructionSettings.instructionSounds = line.Substring("instructionSounds:".Length).Trim();
                return true;
            }
            else if (line.StartsWith("instructionsText:"))
            {
                level.settings.instructionSettings.instructionsText = line.Substring("instructionsText:".Length).Trim();
                return true;
            }
            else if (line.StartsWith("demoSequence:"))
            {
                level.settings.demoSettings.demoSequence = line.Substring("demoSequence:".Length).Trim();
                return true;
            }
            else if (line.StartsWith("joinDemo:"))
            {
                level.settings.demoSettings.joinDemo = line.Substring("joinDemo:".Length).Trim();
                return true;
            }
            else if (line.StartsWith("demoLevel:"))
            {
                level.settings.demoSettings.demoLevel = line.Substring("demoLevel:".Length).Trim();
                return true;
            }
            else if (line.StartsWith("demoInstructions:"))
            {
                level.settings.demoSettings.demoInstructions = line.Substring("demoInstructions:".Length).Trim();
                return true;
            }
            else if (line.StartsWith("demo:"))
            {
                if (Game.IsDebugBuild) Debug.LogWarning("The old 'demo' attribute is now 'joinDemo'");
                level.settings.demoSettings.joinDemo = line.Substring("demo:".Length).Trim();
                return true;
            }
            else if (line.StartsWith("soundFolder:"))
            {
                level.settings.trialSettings.soundFolder = line.Substring("soundFolder:".Length).Trim();
                return true;
            }

            else if (line.StartsWith("contentType:"))
            {
                // Enum.Parse here is case-sensitive and throws on an unknown name; the exception
                // leaves the whole load.
                level.settings.analysisSettings.contentType = (ContentType)Enum.Parse(typeof(ContentType), line.Substring("contentType:".Length).Trim());
                return true;
            }
            else if (line.StartsWith("blacklistedCards:"))
            {
                if (level.settings.moduleSettings.blacklistedCardIDs == null)
                {
                    level.settings.moduleSettings.blacklistedCardIDs = new List<int>();
                }
                // "blacklistedCards: 3, 7" splits into " 3" and " 7", which int.Parse accepts with
                // their spaces. An empty entry, such as from a trailing comma, throws. IDs are
                // appended, so repeated lines add up.
                var cardIdStrings = line.Substring("blacklistedCards:".Length).Split(',');
                foreach (var cardIdString in cardIdStrings)
                {
                    level.settings.moduleSettings.blacklistedCardIDs.Add(int.Parse(cardIdString));
                }
                return true;
            }
            return false;


        }
        /// <summary>
        /// Checks a key against LevelSettings' public fields by reflection in three forms:
        /// "group.member", a direct field name, or a member of any public instance field's type.
        /// Only existence is checked; anything else throws IOException.
        /// </summary>
        private static void CheckSettingKey(string key)
        {
            // This throws InvalidOperationException, which the IOException handlers around the
            // callers do not catch, so no line number is logged for it.
            if (key.EndsWith("maxItemsOnScreen"))
            {
                throw new InvalidOperationException("maxItemsOnScreen cannot be changed from the levels file, it is a module limit!");
            }
            // i > 0 means a key starting with '.' is not taken as "group.member" and falls through
            // to the plain-name checks.
            var i = key.IndexOf('.');
            if (i > 0)
            {
                // Member override?
                var settingName = key.Substring(0, i).Trim();
                var memberName = key.Substring(i + 1);

                var member = typeof(LevelSettings).GetField(settingName);
                if (member == null)
                {
                    throw new IOException("LevelSetting member \"" + settingName + "\" does not exist.");
                }
                // For "trialSettings.soundFolder", the field trialSettings must exist on
                // LevelSettings and soundFolder must exist on that field's type.
                var valType = member.FieldType.GetField(memberName);
                if (valType == null)
                {
                    throw new IOException("Setting \"" + memberName.Trim() + "\" does not exist in " + member.FieldType.ToString() + ".");
                }
                return;
            }
            if (typeof(LevelSettings).GetField(key) != null)
                return;

            // The first settings group whose type has a field with this name is enough; a name
            // that fits two groups still passes.
            foreach (var member in typeof(LevelSettings).GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (!member.IsPublic) continue;
                if (member.IsStatic) continue;
                if (member.FieldType.GetField(key) != null)
                {
                    return;
                }
            }

            throw new IOException("Setting \"" + key.Trim() + "\" does not exist.");
        }

        /// <summary>
        /// "speed=2|count=4" splits on '|', and empty segments are skipped. Names are looked up in
        /// the module's nested ModuleParams enum, or its base class's, then in
        /// BaseTrialGame.BaseModuleParams. A segment without '=' makes Substring throw.
        /// </summary>
        private void AddOverrideModuleParams(GameLevel level, int lineNumber, string moduleParamsRaw)
        {
            var moduleParams = moduleParamsRaw.Split('|');

            var gameModuleType = IngameModuleFinder.GetGameModuleType(level.settings.moduleSettings.gameModule);
            var moduleParamsType = gameModuleType.GetNestedType("ModuleParams") ?? gameModuleType.BaseType.GetNestedType("ModuleParams");

            foreach (var moduleParamArray in moduleParams)
            {
                if (moduleParamArray.Length == 0) continue;
                var i = moduleParamArray.IndexOf("=");

                var paramName = moduleParamArray.Substring(0, i).Trim();
                Enum param = null;
                if (moduleParamsType != null)
                {
                    try
                    {
                        // A failed parse is swallowed so the next enum can be tried; only when
                        // none match is the IOException below thrown.
                        param = (Enum)Enum.Parse(moduleParamsType, paramName);
                    }
                    catch
                    { }
                }
                if (param == null)
                {
                    try
                    {
                        param = (Enum)Enum.Parse(typeof(BaseTrialGame.BaseModuleParams), paramName);
                    }
                    catch
                    { }
                }
                if (param == null)
                {
                    throw new IOException(string.Format("Unknown module parameter {0} for module {1} (level {2}, template {3}, line {4}", paramName, level.settings.moduleSettings.gameModule, level.FullName, level.settings.Name, lineNumber));
                }
                var valueRaw = moduleParamArray.Substring(i + 1).Trim();

                var expectedType = ModuleParamsMapper.GetExpectedType(param);

                // The value is parsed to the type ModuleParamsMapper expects for this parameter,
                // for example "2" to int 2, before it is stored on the module settings.
                level.settings.moduleSettings.AddModuleParam(param, Convert.ChangeType(ParseType(valueRaw, expectedType), expectedType));
            }
        }
        /// <summary>
        /// Works like AddOverrideModuleParams but has no fallback enum. If neither the adaptation
        /// class nor its base has an AdaptationParams enum, Enum.Parse throws, which is swallowed,
        /// and the unknown-parameter IOException follows.
        /// </summary>
        private void AddOverrideAdaptationParams(GameLevel level, int lineNumber, string adaptationParamsRaw)
        {
            var adaptationParams = adaptationParamsRaw.Split('|');

            var adaptationClass = AdaptationFinder.GetAdaptationClass(level.settings.adaptationSettings.adaptation);
            var adaptationParamsType = adaptationClass.GetNestedType("AdaptationParams") ?? adaptationClass.BaseType.GetNestedType("AdaptationParams");

            foreach (var adaptationParamArray in adaptationParams)
            {
                if (adaptationParamArray.Length == 0) continue;
                var i = adaptationParamArray.IndexOf("=");

                var paramName = adaptationParamArray.Substring(0, i).Trim();
                Enum param = null;
                try
                {
                    param = (Enum)Enum.Parse(adaptationParamsType, paramName);
                }
                catch
                { }
                if (param == null)
                {
                    throw new IOException(string.Format("Unknown adaptation parameter {0} for adaptation {1} (level {2}, module {3}, template {4}, line {5}", paramName, level.adaptationSettings.adaptation, level.FullName, level.settings.moduleSettings.gameModule, level.settings.Name, lineNumber));
                }
                var valueRaw = adaptationParamArray.Substring(i + 1).Trim();

                var expectedType = AdaptationParamsMapper.GetExpectedType(param);
                var value = ParseType(valueRaw, expectedType);

                level.settings.adaptationSettings.AddAdaptationParam(param, Convert.ChangeType(value, expectedType));
            }
        }
        /// <summary>
        /// Converts input to T through Convert.ChangeType, which throws when no conversion exists.
        /// </summary>
        public T ConvertExamp1<T>(object input)
        {
            return (T)Convert.ChangeType(input, typeof(T));
        }
        /// <summary>
        /// Supports string, int, bool, float and enums; any other type throws. For example, "0.25"
        /// with float uses the invariant culture, and bool.Parse takes "true" or "False" regardless
        /// of case.
        /// </summary>
        private static object ParseType(string value, Type expectedType)
        {
            if (expectedType == typeof(string))
            {
                return value;
            }
            else if (expectedType == typeof(int))
            {
                return int.Parse(value);
            }
            else if (expectedType == typeof(bool))
            {
                return bool.Parse(value);
            }
            else if (expectedType == typeof(float))
            {
                return float.Parse(value, CultureInfo.InvariantCulture.NumberFormat);
            }
            else if (expectedType.IsEnum)
            {
                return Enum.Parse(expectedType, value);
            }
            else
            {
                throw new Exception("Parsing string " + value + " to type " + expectedType + " not supported");
            }
        }

        /// <summary>
        /// "L1" is looked up only in the stream named in GameSettings.levelSelection. "easy:L1" is
        /// looked up in the stream whose name equals the text before the first colon. A missing
        /// level is logged only when shouldExist is true.
        /// </summary>
        public virtual GameLevel GetLevel(string levelName, bool shouldExist = ShouldLevelExist)
        {
            int containsLevelSeparatorPosition = levelName.IndexOf(':');
            if (containsLevelSeparatorPosition < 0) // One level part => no stream
            {
                // Use a stream if the settings defines
                if (QuateVia.game.GameSettings.levelSelection.levelStreamName != null)
                {
                    var stream = GetStream(QuateVia.game.GameSettings.levelSelection.levelStreamName);
                    GameLevel streamLevel = null;
                    if (stream != null)
                    {
                        streamLevel = stream.FindLevel(levelName);
                    }
                    if (shouldExist && streamLevel == null)
                    {
                        Debug.LogError(string.Format("Could not find level {0} in default stream {1}",
                            levelName, QuateVia.game.GameSettings.levelSelection.levelStreamName));
                    }
                    return streamLevel;
                }
                else
                {
                    if (shouldExist)
                    {
                        Debug.LogError(string.Format("No stream part in level name {0} and no game default stream",
                            levelName));
                    }
                    return null;
                }
            }
            else // Member of stream, search from correct stream instead of searching in every
            {
                for (int j = 0; j < streams.Count; j++)
                {
                    var stream = streams[j];
                    // For "easy:L1" the colon is at 4, so only a stream named exactly "easy",
                    // ignoring case, matches; the length check stops a stream "eas" from matching
                    // on prefix alone.
                    if (stream.streamName.Length == containsLevelSeparatorPosition &&
                        levelName.StartsWith(stream.streamName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        var level = stream.FindLevel(levelName);
                        if (level != null)
                        {
                            return level;
                        }
                    }
                }
            }

            if (shouldExist)
            {
                Debug.LogWarning(string.Format("Could not find level {0}",
                    levelName));
            }
            return null;
        }

        /// <summary>
        /// Returns the loaded list itself, so changes made by the caller change the levels every
        /// other caller sees; GetStreamsCopy returns copies instead.
        /// </summary>
        public List<GameLevelStream> GetStreamsReference()
        {
            return streams;
        }
        /// <summary>
        /// Streams left with no levels after inactive ones are filtered out are dropped from the
        /// result.
        /// </summary>
        public virtual List<GameLevelStream> GetStreamsCopy(bool includeInactive = true)
        {
            var copiedStreams = new List<GameLevelStream>(streams.Count);
            for (int i = 0; i < streams.Count; i++)
            {
                var level = CopyStream(streams[i], includeInactive);
                if (level.streamLevels.Count > 0)
                    copiedStreams.Add(level);
            }
            return copiedStreams;
        }
        /// <summary>
        /// The name must match a loaded stream; GetStream returns null otherwise.
        /// </summary>
        public virtual GameLevelStream CopyStream(string streamName, bool includeInactive = true)
        {
            var stream = GetStream(streamName);
            return CopyStream(stream, includeInactive);
        }

        public virtual GameLevelStream CopyStream(GameLevelStream stream, bool includeInactive = true)
        {
            // Filtering and reference replacement work on the copy, so the loaded streams stay
            // unchanged.
            stream = stream.DeepCopy();

            if (!includeInactive)
            {
                // Walking backwards keeps RemoveAt from shifting an unvisited level into the slot
                // just checked.
                for (int i = stream.streamLevels.Count - 1; i >= 0; i--)
                {
                    var level = stream.streamLevels[i];
                    if (level.settings != null && level.settings.inactive)
                    {
                        stream.streamLevels.RemoveAt(i);
                    }
                }
            }

            HandleDynamicReferences(stream);
            return stream;
        }
        private void HandleDynamicReferences(GameLevelStream stream)
        {
            HandleDynamicReferences(stream.streamLevels);
        }
        /// <summary>
        /// Entries are replaced in place, and a placeholder that finds no level becomes null in the
        /// list.
        /// </summary>
        private void HandleDynamicReferences(List<GameLevel> levels)
        {
            for (int i = 0; i < levels.Count; i++)
            {
                levels[i] = HandleDynamicReferences(levels[i]);
            }
        }
        /// <summary>
        /// Replaces a placeholder with a level from its named stream. With no current player the
        /// first level is taken. Otherwise the least-tried level is taken, with ties going to the
        /// earlier one because of the strict '&lt;'; tries 3, 1, 1 pick the second. A missing or
        /// empty stream gives null. The level returned comes from the loaded stream, not from the
        /// copy.
        /// </summary>
        private GameLevel HandleDynamicReferences(GameLevel level)
        {
            if (level.referenceNextFromStream != null)
            {
                var player = PlayerHandler.CurrentPlayer;
                GameLevel bestLevel = null;
                int bestTimesTriedValue = int.MaxValue;

                var stream = GetStream(level.referenceNextFromStream);
                if (stream != null)
                {
                    for (int i = 0; i < stream.streamLevels.Count; i++)
                    {
                        var compareLevel = stream.streamLevels[i];
                        if (player == null)
                        {
                            return compareLevel;
                        }
                        var timesTried = player.playedLevels.GetTimesTried(compareLevel.FullName);

                        if (timesTried < bestTimesTriedValue)
                        {
                            bestTimesTriedValue = timesTried;
                            bestLevel = compareLevel;
                        }
                    }
                }
                return bestLevel;
            }
            return level;
        }

        /// <summary>
        /// A case-insensitive linear search where the first match wins; null when none.
        /// </summary>
        public GameLevelStream GetStream(string streamName)
        {
            for (int i = 0; i < streams.Count; i++)
            {
                var stream = streams[i];
                if (stream.streamName.Equals(streamName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return stream;
                }
            }
            return null;
        }

        /// <summary>
        /// A missing or empty file logs an error and returns an instance with no streams instead of
        /// throwing.
        /// </summary>
        public static GameLevels LoadDefaultLevelsFile()
        {
            GameLevels instance = new GameLevels();

            var levelsText = ResourceList.Instance.GetText(LevelsResourcePath);

            if (string.IsNullOrEmpty(levelsText))
            {
                Debug.LogError("Levels file not found: " + LevelsResourcePath);
            }
            else
            {
                instance.Load(levelsText, LevelsResourcePath);
            }

            return instance;
        }

        public IList<string> GetStreamNamesList()
        {
            var streamNames = new List<string>(streams.Count);
            for (int i = 0; i < streams.Count; i++)
            {
                streamNames.Add(streams[i].streamName);
            }
            return streamNames;
        }

        public delegate bool LevelCheckDelegate(GameLevel level);

        /// <summary>
        /// Searches streams and their levels from last to first and returns the first level the
        /// checker accepts, or null.
        /// </summary>
        public GameLevel GetLastApplicableLevel(LevelCheckDelegate levelChecker)
        {

            // Go through all level until suitable level found, starting from the latest level (uses end of readable levels file for default order).
            for (int i = streams.Count - 1; i >= 0; i--)
            {
                var levelStream = streams[i];
                for (int j = levelStream.streamLevels.Count - 1; j >= 0; j--)
                {
                    var level = levelStream.streamLevels[j];
                    if (levelChecker(level))
                    {
                        return level;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Go through all levels until suitable level found, starting from the first level in levels file.
        /// </summary>
        /// <param name="levelChecker"></param>
        /// <returns></returns>
        public GameLevel GetFirstApplicableLevel(LevelCheckDelegate levelChecker)
        {
            for (int i = 0; i < streams.Count; i++)
            {
                var levelStream = streams[i];
                for (int j = 0; j < levelStream.streamLevels.Count; j++)
                {
                    var level = levelStream.streamLevels[j];
                    if (levelChecker(level))
                    {
                        return level;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Searches only the given stream in file order; in debug builds each rejected level is
        /// logged.
        /// </summary>
        public GameLevel GetFirstApplicableLevelFromStream(GameLevelStream stream, LevelCheckDelegate levelChecker)
        {
            for (int j = 0; j < stream.streamLevels.Count; j++)
            {
                var level = stream.streamLevels[j];
                if (levelChecker(level))
                {
                    return level;
                }
                else
                {
                    if (Game.IsDebugBuild) Debug.Log(" - skipped " + level.FullName);
                }
            }
            return null;
        }

        /// <summary>
        /// Appends every level in file order to the caller's list without clearing it first; the
        /// entries are the loaded levels themselves.
        /// </summary>
        public void GetLevelList(IList<GameLevel> levelsList)
        {
            for (int i = 0; i < streams.Count; i++)
            {
                var levelStream = streams[i];
                for (int j = 0; j < levelStream.streamLevels.Count; j++)
                {
                    var level = levelStream.streamLevels[j];
                    levelsList.Add(level);
                }
            }
        }
    }
}
