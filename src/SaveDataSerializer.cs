/*
 * Converts several save-data message types to and from the protocol buffer wire format through
 * protobuf-net's ProtoReader and ProtoWriter, with one static overload per type and direction.
 * Each Write here emits fields in ascending field-number order. It nests a child message or map
 * entry by calling that child's overload between StartSubItem and EndSubItem. Each Read loops over
 * field headers until the current message ends, dispatches on the field number and skips unknown
 * numbers. Repeated fields and maps merge into what the target already holds, and every Read
 * except the ProtoModuleTime one creates its instance lazily and registers it through NoteObject.
 */
#pragma warning disable CS1591, CS0612, NU1608, CS3021, IDE1006
public sealed partial class SaveDataSerializer : ProtoBuf.Meta.TypeModel
{
    /// <summary>
    /// Fills a ProtoItemDistractorKnowledge from the reader, reusing obj when one is passed in and
    /// otherwise creating one. Field 1 is the item name, fields 2 to 6 are int32 counters, and
    /// field 7 is a map from string keys to ProtoDistractorData entries. The result is never null:
    /// a message with no fields still yields a fresh, registered instance.
    /// </summary>
    private static global::QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge Read(global::QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge obj, ProtoBuf.ProtoReader reader)
    {
        int num;
        // ReadFieldHeader returns the next field number, or 0 once the end of this message or
        // sub-item is reached, which ends the loop. Each branch below must consume its field's
        // payload, or the next header read would land in the middle of a value.
        while ((num = reader.ReadFieldHeader()) > 0)
        {
            // The nested tests dispatch on field number: 1 itemName, 2 timesAppearedAsTarget, 3
            // timesCorrectAsTarget, 4 timesAppearedAsDistractorInAllTrials, 5
            // timesWronglySelectedAsDistractor, 6 timesAppearedAsDistractorInCorrectTrial, 7
            // distractorData; any other number is skipped.
            if (num != 1)
            {
                if (num != 2)
                {
                    if (num != 3)
                    {
                        if (num != 4)
                        {
                            if (num != 5)
                            {
                                if (num != 6)
                                {
                                    if (num != 7)
                                    {
                                        // Every branch creates the instance on first need and
                                        // hands it to NoteObject so the reader registers the
                                        // object being built. The check is repeated in each branch
                                        // because any field may be the first to arrive.
                                        if (obj == null)
                                        {
                                            ProtoBuf.ProtoReader.NoteObject(obj = new global::QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge(), reader);
                                        }
                                        // Unknown field numbers are skipped according to their
                                        // wire type, so data carrying extra fields still reads
                                        // without error.
                                        reader.SkipField();
                                    }
                                    else
                                    {
                                        if (obj == null)
                                        {
                                            ProtoBuf.ProtoReader.NoteObject(obj = new global::QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge(), reader);
                                        }
                                        // Entries are added to the dictionary obj already has; a
                                        // new dictionary is made only when the field is null.
                                        global::System.Collections.Generic.Dictionary<string, global::QuateVia.Protobuf.Analysis.ProtoDistractorData> originalData = obj.distractorData;
                                        global::System.Collections.Generic.Dictionary<string, global::QuateVia.Protobuf.Analysis.ProtoDistractorData> distractorData = originalData;
                                        if (distractorData == null)
                                        {
                                            distractorData = new global::System.Collections.Generic.Dictionary<string, global::QuateVia.Protobuf.Analysis.ProtoDistractorData>();
                                        }
                                        // Keeping the field number lets the do-while read a run of
                                        // consecutive field-7 entries. TryReadFieldHeader consumes
                                        // the next header only when it carries the same number,
                                        // and otherwise leaves it for the outer loop.
                                        int fieldNumber = reader.FieldNumber;
                                        do
                                        {
                                            // Each map entry is its own length-prefixed
                                            // sub-message. The token from StartSubItem must be
                                            // passed to EndSubItem so the reader finishes exactly
                                            // at the entry's end.
                                            global::ProtoBuf.SubItemToken token = ProtoBuf.ProtoReader.StartSubItem(reader);
                                            // The KeyValuePair overload of Read decodes the
                                            // entry's key and value. Adding through ICollection
                                            // calls Dictionary's Add, which throws
                                            // ArgumentException if the key already exists, whether
                                            // it was present before this read or repeated within
                                            // the stream.
                                            global::System.Collections.Generic.KeyValuePair<string, global::QuateVia.Protobuf.Analysis.ProtoDistractorData> entry = SaveDataSerializer.Read(default(global::System.Collections.Generic.KeyValuePair<string, global::QuateVia.Protobuf.Analysis.ProtoDistractorData>), reader);
                                            ProtoBuf.ProtoReader.EndSubItem(token, reader);
                                            ((global::System.Collections.Generic.ICollection<global::System.Collections.Generic.KeyValuePair<string, global::QuateVia.Protobuf.Analysis.ProtoDistractorData>>)distractorData).Add(entry);
                                        }
                                        while (reader.TryReadFieldHeader(fieldNumber));
                                        // When the original dictionary was reused, the entries
                                        // already went into it, so resetting to null skips a
                                        // needless reassignment. Only a newly created dictionary
                                        // is stored back on obj.
                                        if (distractorData == originalData)
                                        {
                                            distractorData = null;
                                        }
                                        if (distractorData != null)
                                        {
                                            obj.distractorData = distractorData;
                                        }
                                    }
                                }
                                else
                                {
                                    if (obj == null)
                                    {
                                        ProtoBuf.ProtoReader.NoteObject(obj = new global::QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge(), reader);
                                    }
                                    // Counters are read as varint int32 values and overwrite any
                                    // earlier value, so if a field repeats in the stream the last
                                    // one wins.
                                    obj.timesAppearedAsDistractorInCorrectTrial = reader.ReadInt32();
                                }
                            }
                            else
                            {
                                if (obj == null)
                                {
                                    ProtoBuf.ProtoReader.NoteObject(obj = new global::QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge(), reader);
                                }
                                obj.timesWronglySelectedAsDistractor = reader.ReadInt32();
                            }
                        }
                        else
                        {
                            if (obj == null)
                            {
                                ProtoBuf.ProtoReader.NoteObject(obj = new global::QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge(), reader);
                            }
                            obj.timesAppearedAsDistractorInAllTrials = reader.ReadInt32();
                        }
                    }
                    else
                    {
                        if (obj == null)
                        {
                            ProtoBuf.ProtoReader.NoteObject(obj = new global::QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge(), reader);
                        }
                        obj.timesCorrectAsTarget = reader.ReadInt32();
                    }
                }
                else
                {
                    if (obj == null)
                    {
                        ProtoBuf.ProtoReader.NoteObject(obj = new global::QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge(), reader);
                    }
                    obj.timesAppearedAsTarget = reader.ReadInt32();
                }
            }
            else
            {
                if (obj == null)
                {
                    ProtoBuf.ProtoReader.NoteObject(obj = new global::QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge(), reader);
                }
                // The null guard means a null result leaves the existing itemName in place.
                string value = reader.ReadString();
                if (value != null)
                {
                    obj.itemName = value;
                }
            }
        }
        // Reaching here with obj still null means the message carried no fields at all, as with a
        // zero-length sub-item. A default instance is created and registered so callers never
        // receive null.
        if (obj != null)
        {
            return obj;
        }
        ProtoBuf.ProtoReader.NoteObject(obj = new global::QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge(), reader);
        return obj;
    }

    /// <summary>
    /// Writes a ProtoDimensionAdaptationState as field 1 date and field 2 totalPlayTime, both int64
    /// varints written even when zero, followed by each element of dimensions as field 3.
    /// </summary>
    private static void Write(global::QuateVia.Protobuf.Analysis.ProtoDimensionAdaptationState obj, ProtoBuf.ProtoWriter writer)
    {
        // Only the fields of this exact type are written, so an instance of a derived type is
        // rejected with an exception instead of being written without its extra members.
        if (obj.GetType() != typeof(global::QuateVia.Protobuf.Analysis.ProtoDimensionAdaptationState))
        {
            ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::QuateVia.Protobuf.Analysis.ProtoDimensionAdaptationState), obj.GetType());
        }
        long num = obj.date;
        // Field 1 with the Variant wire type gives the header byte (1 << 3) | 0 = 8, followed by
        // the varint encoding of the value.
        ProtoBuf.ProtoWriter.WriteFieldHeader(1, ProtoBuf.WireType.Variant, writer);
        ProtoBuf.ProtoWriter.WriteInt64(num, writer);
        long num2 = obj.totalPlayTime;
        ProtoBuf.ProtoWriter.WriteFieldHeader(2, ProtoBuf.WireType.Variant, writer);
        ProtoBuf.ProtoWriter.WriteInt64(num2, writer);
        short[] dimensions = obj.dimensions;
        // A null array writes nothing for field 3, and returning early loses nothing because
        // dimensions is the last field. An empty array also produces no field 3, so both read back
        // as whatever dimensions the target held, which is null for a new instance.
        if (dimensions == null)
        {
            return;
        }
        short[] array = dimensions;
        // Elements go out unpacked, one header per value, in array order; the Read side accepts
        // both this form and the packed form.
        for (int i = 0; i < array.Length; i++)
        {
            short num3 = array[i];
            ProtoBuf.ProtoWriter.WriteFieldHeader(3, ProtoBuf.WireType.Variant, writer);
            ProtoBuf.ProtoWriter.WriteInt16(num3, writer);
        }
    }

    /// <summary>
    /// Reads a ProtoDimensionAdaptationState: fields 1 and 2 as int64, field 3 as int16 values
    /// appended to dimensions, and any other field skipped. Like the other creating readers, it
    /// never returns null.
    /// </summary>
    private static global::QuateVia.Protobuf.Analysis.ProtoDimensionAdaptationState Read(global::QuateVia.Protobuf.Analysis.ProtoDimensionAdaptationState obj, ProtoBuf.ProtoReader reader)
    {
        int num;
        while ((num = reader.ReadFieldHeader()) > 0)
        {
            if (num != 1)
            {
                if (num != 2)
                {
                    if (num != 3)
                    {
                        if (obj == null)
                        {
                            ProtoBuf.ProtoReader.NoteObject(obj = new global::QuateVia.Protobuf.Analysis.ProtoDimensionAdaptationState(), reader);
                        }
                        reader.SkipField();
                    }
                    else
                    {
                        if (obj == null)
                        {
                            ProtoBuf.ProtoReader.NoteObject(obj = new global::QuateVia.Protobuf.Analysis.ProtoDimensionAdaptationState(), reader);
                        }
                        // New values are collected in a list first and then placed after any
                        // values obj already holds, so each field-3 run grows the array rather
                        // than replacing it.
                        short[] dimensions = obj.dimensions;
                        global::System.Collections.Generic.List<short> list = new global::System.Collections.Generic.List<short>();
                        int num2;
                        // Repeated scalars may arrive unpacked, with a Variant header per value,
                        // or packed as one length-delimited block with wire type String. Both
                        // forms are handled, so data from either writer style reads back.
                        if (reader.WireType != ProtoBuf.WireType.String)
                        {
                            num2 = reader.FieldNumber;
                            // Unpacked: keep reading while the next header carries the same field
                            // number again.
                            do
                            {
                                list.Add(reader.ReadInt16());
                            }
                            while (reader.TryReadFieldHeader(num2));
                        }
                        else
                        {
                            // Packed: the block is entered as a sub-item, and values are read
                            // until HasSubValue reports its end.
                            global::ProtoBuf.SubItemToken token = ProtoBuf.ProtoReader.StartSubItem(reader);
                            while (ProtoBuf.ProtoReader.HasSubValue(ProtoBuf.WireType.Variant, reader))
                            {
                                list.Add(reader.ReadInt16());
                            }
                            ProtoBuf.ProtoReader.EndSubItem(token, reader);
                        }
                        // For example, with dimensions already {4, 7} and three new values read,
                        // num3 is 2 and combined has length 5. The old values fill indexes 0 and
                        // 1, and the list fills indexes 2 to 4.
                        int num3 = (dimensions == null) ? 0 : dimensions.Length;
                        short[] combined = new short[num3 + list.Count];
                        if (num3 != 0)
                        {
                            dimensions.CopyTo(combined, 0);
                        }
                        list.CopyTo(combined, num3);
                        obj.dimensions = combined;
                    }
                }
                else
                {
                    if (obj == null)
                    {
                        ProtoBuf.ProtoReader.NoteObject(obj = new global::QuateVia.Protobuf.Analysis.ProtoDimensionAdaptationState(), reader);
                    }
                    // Fields 2 and 1 are plain int64 varints; if either appears more than once,
                    // the last value wins.
                    long num4 = reader.ReadInt64();
                    obj.totalPlayTime = num4;
                }
            }
            else
            {
                if (obj == null)
                {
                    ProtoBuf.ProtoReader.NoteObject(obj = new global::QuateVia.Protobuf.Analysis.ProtoDimensionAdaptationState(), reader);
                }
                long num5 = reader.ReadInt64();
                obj.date = num5;
            }
        }
        if (obj != null)
        {
            return obj;
        }
        ProtoBuf.ProtoReader.NoteObject(obj = new global::QuateVia.Protobuf.Analysis.ProtoDimensionAdaptationState(), reader);
        return obj;
    }

    /// <summary>
    /// Writes a ProtoModuleTime: field 1 moduleName only when it is non-null, then field 2
    /// totalModuleTime as an int64 varint even when zero.
    /// </summary>
    private static void Write(global::QuateVia.Protobuf.Analysis.ProtoModuleTime obj, ProtoBuf.ProtoWriter writer)
    {
        string moduleName = obj.moduleName;
        if (moduleName != null)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(1, ProtoBuf.WireType.String, writer);
            ProtoBuf.ProtoWriter.WriteString(moduleName, writer);
        }
        long num = obj.totalModuleTime;
        ProtoBuf.ProtoWriter.WriteFieldHeader(2, ProtoBuf.WireType.Variant, writer);
        ProtoBuf.ProtoWriter.WriteInt64(num, writer);
    }

    /// <summary>
    /// Requires a non-null obj: no instance is created here, so the fields are assigned straight
    /// onto the argument and the same reference is returned. Field 1 is moduleName, field 2 is
    /// totalModuleTime, and any other field is skipped.
    /// </summary>
    private static global::QuateVia.Protobuf.Analysis.ProtoModuleTime Read(global::QuateVia.Protobuf.Analysis.ProtoModuleTime obj, ProtoBuf.ProtoReader reader)
    {
        int num;
        while ((num = reader.ReadFieldHeader()) > 0)
        {
            if (num != 1)
            {
                if (num != 2)
                {
                    // Unknown fields are skipped by wire type, so extra fields in the data do not
                    // stop the read.
                    reader.SkipField();
                }
                else
                {
                    long num2 = reader.ReadInt64();
                    obj.totalModuleTime = num2;
                }
            }
            else
            {
                string text = reader.ReadString();
                if (text != null)
                {
                    obj.moduleName = text;
                }
            }
        }
        return obj;
    }

    /// <summary>
    /// Writes a ProtoKnowledgeData after the exact-type check: field 1 itemName when it is
    /// non-null, and field 2 knowledgePercent as a 32-bit float.
    /// </summary>
    private static void Write(global::QuateVia.Protobuf.Analysis.ProtoKnowledgeData obj, ProtoBuf.ProtoWriter writer)
    {
        if (obj.GetType() != typeof(global::QuateVia.Protobuf.Analysis.ProtoKnowledgeData))
        {
            ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::QuateVia.Protobuf.Analysis.ProtoKnowledgeData), obj.GetType());
        }
        string itemName = obj.itemName;
        if (itemName != null)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(1, ProtoBuf.WireType.String, writer);
            ProtoBuf.ProtoWriter.WriteString(itemName, writer);
        }
        float num = obj.knowledgePercent;
        // A float uses wire type Fixed32, which is four little-endian bytes, so field 2's header
        // byte is (2 << 3) | 5 = 21.
        ProtoBuf.ProtoWriter.WriteFieldHeader(2, ProtoBuf.WireType.Fixed32, writer);
        ProtoBuf.ProtoWriter.WriteSingle(num, writer);
    }

    /// <summary>
    /// Reads field 1 itemName, keeping any existing name when the string read is null, and field 2
    /// knowledgePercent through ReadSingle to match the Fixed32 encoding. An empty message still
    /// returns a new registered instance.
    /// </summary>
    private static global::QuateVia.Protobuf.Analysis.ProtoKnowledgeData Read(global::QuateVia.Protobuf.Analysis.ProtoKnowledgeData obj, ProtoBuf.ProtoReader reader)
    {
        int num;
        while ((num = reader.ReadFieldHeader()) > 0)
        {
            if (num != 1)
            {
                if (num != 2)
                {
                    if (obj == null)
                    {
                        ProtoBuf.ProtoReader.NoteObject(obj = new global::QuateVia.Protobuf.Analysis.ProtoKnowledgeData(), reader);
                    }
                    reader.SkipField();
                }
                else
                {
                    if (obj == null)
                    {
                        ProtoBuf.ProtoReader.NoteObject(obj = new global::QuateVia.Protobuf.Analysis.ProtoKnowledgeData(), reader);
                    }
                    float num2 = reader.ReadSingle();
                    obj.knowledgePercent = num2;
                }
            }
            else
            {
                if (obj == null)
                {
                    ProtoBuf.ProtoReader.NoteObject(obj = new global::QuateVia.Protobuf.Analysis.ProtoKnowledgeData(), reader);
                }
                string value = reader.ReadString();
                if (value != null)
                {
                    obj.itemName = value;
                }
            }
        }
        if (obj != null)
        {
            return obj;
        }
        ProtoBuf.ProtoReader.NoteObject(obj = new global::QuateVia.Protobuf.Analysis.ProtoKnowledgeData(), reader);
        return obj;
    }

    /// <summary>
    /// Writes each entry of the levels dictionary as a separate field-1 sub-message, encoded by the
    /// KeyValuePair overload of Write, in the dictionary's enumeration order. A null dictionary and
    /// an empty one both write nothing.
    /// </summary>
    private static void Write(global::QuateVia.Protobuf.Player.ProtoPlayedLevels obj, ProtoBuf.ProtoWriter writer)
    {
        if (obj.GetType() != typeof(global::QuateVia.Protobuf.Player.ProtoPlayedLevels))
        {
            ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::QuateVia.Protobuf.Player.ProtoPlayedLevels), obj.GetType());
        }
        global::System.Collections.Generic.Dictionary<string, global::QuateVia.Protobuf.Player.ProtoPlayedLevel> levels = obj.levels;
        if (levels == null)
        {
            return;
        }
        foreach (global::System.Collections.Generic.KeyValuePair<string, global::QuateVia.Protobuf.Player.ProtoPlayedLevel> current in levels)
        {
            // The String wire type marks the entry as length-delimited. StartSubItem and
            // EndSubItem bracket the entry so its length prefix covers exactly the bytes written
            // between them.
            ProtoBuf.ProtoWriter.WriteFieldHeader(1, ProtoBuf.WireType.String, writer);
            global::ProtoBuf.SubItemToken token = ProtoBuf.ProtoWriter.StartSubItem(null, writer);
            SaveDataSerializer.Write(current, writer);
            ProtoBuf.ProtoWriter.EndSubItem(token, writer);
        }
    }

    /// <summary>
    /// Reads repeated field 1 as map entries of string keys and ProtoPlayedLevel values and adds
    /// them to obj.levels. Every other field is skipped, and the result is never null.
    /// </summary>
    private static global::QuateVia.Protobuf.Player.ProtoPlayedLevels Read(global::QuateVia.Protobuf.Player.ProtoPlayedLevels obj, ProtoBuf.ProtoReader reader)
    {
        int num;
        while ((num = reader.ReadFieldHeader()) > 0)
        {
            if (num != 1)
            {
                if (obj == null)
                {
                    ProtoBuf.ProtoReader.NoteObject(obj = new global::QuateVia.Protobuf.Player.ProtoPlayedLevels(), reader);
                }
                reader.SkipField();
            }
            else
            {
                if (obj == null)
                {
                    ProtoBuf.ProtoReader.NoteObject(obj = new global::QuateVia.Protobuf.Player.ProtoPlayedLevels(), reader);
                }
                // As with distractorData, entries go into the existing dictionary if there is one,
                // and a duplicate key throws from Dictionary's Add.
                global::System.Collections.Generic.Dictionary<string, global::QuateVia.Protobuf.Player.ProtoPlayedLevel> originalLevels = obj.levels;
                global::System.Collections.Generic.Dictionary<string, global::QuateVia.Protobuf.Player.ProtoPlayedLevel> levels = originalLevels;
                if (levels == null)
                {
                    levels = new global::System.Collections.Generic.Dictionary<string, global::QuateVia.Protobuf.Player.ProtoPlayedLevel>();
                }
                int num2 = reader.FieldNumber;
                do
                {
                    global::ProtoBuf.SubItemToken value = ProtoBuf.ProtoReader.StartSubItem(reader);
                    // Each entry is decoded inside its own sub-item by the KeyValuePair overload
                    // of Read, starting from a default pair.
                    global::System.Collections.Generic.KeyValuePair<string, global::QuateVia.Protobuf.Player.ProtoPlayedLevel> entry = SaveDataSerializer.Read(default(global::System.Collections.Generic.KeyValuePair<string, global::QuateVia.Protobuf.Player.ProtoPlayedLevel>), reader);
                    ProtoBuf.ProtoReader.EndSubItem(value, reader);
                    ((global::System.Collections.Generic.ICollection<global::System.Collections.Generic.KeyValuePair<string, global::QuateVia.Protobuf.Player.ProtoPlayedLevel>>)levels).Add(entry);
                }
                while (reader.TryReadFieldHeader(num2));
                // Only a newly created dictionary needs to be stored; a reused one already holds
                // the added entries.
                if (levels == originalLevels)
                {
                    levels = null;
                }
                if (levels != null)
                {
                    obj.levels = levels;
                }
            }
        }
        if (obj != null)
        {
            return obj;
        }
        ProtoBuf.ProtoReader.NoteObject(obj = new global::QuateVia.Protobuf.Player.ProtoPlayedLevels(), reader);
        return obj;
    }

    /// <summary>
    /// Writes a ProtoPlayedLevel: field 1 levelName when it is non-null, fields 2 and 3 as int16
    /// varints, then each element of levelResults as a field-4 sub-message.
    /// </summary>
    private static void Write(global::QuateVia.Protobuf.Player.ProtoPlayedLevel obj, ProtoBuf.ProtoWriter writer)
    {
        if (obj.GetType() != typeof(global::QuateVia.Protobuf.Player.ProtoPlayedLevel))
        {
            ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::QuateVia.Protobuf.Player.ProtoPlayedLevel), obj.GetType());
        }
        string levelName = obj.levelName;
        if (levelName != null)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(1, ProtoBuf.WireType.String, writer);
            ProtoBuf.ProtoWriter.WriteString(levelName, writer);
        }
        // timesTried and timesPassedOrSkipped are written even when zero, so both appear in every
        // written level.
        short num = obj.timesTried;
        ProtoBuf.ProtoWriter.WriteFieldHeader(2, ProtoBuf.WireType.Variant, writer);
        ProtoBuf.ProtoWriter.WriteInt16(num, writer);
        short num2 = obj.timesPassedOrSkipped;
        ProtoBuf.ProtoWriter.WriteFieldHeader(3, ProtoBuf.WireType.Variant, writer);
        ProtoBuf.ProtoWriter.WriteInt16(num2, writer);
        global::System.Collections.Generic.List<global::QuateVia.Protobuf.Player.ProtoPlayedLevelResult> levelResults = obj.levelResults;
        // Null levelResults ends the write; since field 4 is the last field, nothing else is
        // skipped.
        if (levelResults == null)
        {
            return;
        }
        foreach (global::QuateVia.Protobuf.Player.ProtoPlayedLevelResult current in levelResults)
        {
            // Field 4 with wire type String has the header byte (4 << 3) | 2 = 34. Each result is
            // written by its own overload inside a length-prefixed sub-item, and list order is
            // kept.
            ProtoBuf.ProtoWriter.WriteFieldHeader(4, ProtoBuf.WireType.String, writer);
            global::ProtoBuf.SubItemToken token = ProtoBuf.ProtoWriter.StartSubItem(current, writer);
            SaveDataSerializer.Write(current, writer);
            ProtoBuf.ProtoWriter.EndSubItem(token, writer);
        }
    }

    /// <summary>
    /// Reads a ProtoPlayedLevel: field 1 levelName, field 2 timesTried, field 3
    /// timesPassedOrSkipped, and field 4 entries appended to levelResults; other fields are
    /// skipped.
    /// </summary>
    private static global::QuateVia.Protobuf.Player.ProtoPlayedLevel Read(global::QuateVia.Protobuf.Player.ProtoPlayedLevel obj, ProtoBuf.ProtoReader reader)
    {
        int num;
        while ((num = reader.ReadFieldHeader()) > 0)
        {
            if (num != 1)
            {
                if (num != 2)
                {
                    if (num != 3)
                    {
                        if (num != 4)
                        {
                            if (obj == null)
                            {
                                ProtoBuf.ProtoReader.NoteObject(obj = new global::QuateVia.Protobuf.Player.ProtoPlayedLevel(), reader);
                            }
                            reader.SkipField();
                        }
                        else
                        {
                            if (obj == null)
                            {
                                ProtoBuf.ProtoReader.NoteObject(obj = new global::QuateVia.Protobuf.Player.ProtoPlayedLevel(), reader);
                            }
                            // Results are appended to any list already on obj, so reading into an
                            // instance that has results keeps the old ones and adds the new ones
                            // after them.
                            global::System.Collections.Generic.List<global::QuateVia.Protobuf.Player.ProtoPlayedLevelResult> originalResults = obj.levelResults;
                            global::System.Collections.Generic.List<global::QuateVia.Protobuf.Player.ProtoPlayedLevelResult> levelResults = originalResults;
                            if (levelResults == null)
                            {
                                levelResults = new global::System.Collections.Generic.List<global::QuateVia.Protobuf.Player.ProtoPlayedLevelResult>();
                            }
                            int num2 = reader.FieldNumber;
                            do
                            {
                                global::ProtoBuf.SubItemToken value = ProtoBuf.ProtoReader.StartSubItem(reader);
                                // Passing null makes the result reader create and register a fresh
                                // ProtoPlayedLevelResult for each entry.
                                global::QuateVia.Protobuf.Player.ProtoPlayedLevelResult result = SaveDataSerializer.Read((global::QuateVia.Protobuf.Player.ProtoPlayedLevelResult)null, reader);
                                ProtoBuf.ProtoReader.EndSubItem(value, reader);
                                levelResults.Add(result);
                            }
                            while (reader.TryReadFieldHeader(num2));
                            // A reused list already contains the new results, so only a newly
                            // created list is assigned back.
                            if (levelResults == originalResults)
                            {
                                levelResults = null;
                            }
                            if (levelResults != null)
                            {
                                obj.levelResults = levelResults;
                            }
                        }
                    }
                    else
                    {
                        if (obj == null)
                        {
                            ProtoBuf.ProtoReader.NoteObject(obj = new global::QuateVia.Protobuf.Player.ProtoPlayedLevel(), reader);
                        }
                        // Fields 2 and 3 match the int16 varints the writer emits; a repeat of
                        // either field overwrites the earlier value.
                        short num3 = reader.ReadInt16();
                        obj.timesPassedOrSkipped = num3;
                    }
                }
                else
                {
                    if (obj == null)
                    {
                        ProtoBuf.ProtoReader.NoteObject(obj = new global::QuateVia.Protobuf.Player.ProtoPlayedLevel(), reader);
                    }
                    short num4 = reader.ReadInt16();
                    obj.timesTried = num4;
                }
            }
            else
            {
                if (obj == null)
                {
                    ProtoBuf.ProtoReader.NoteObject(obj = new global::QuateVia.Protobuf.Player.ProtoPlayedLevel(), reader);
                }
                string value2 = reader.ReadString();
                if (value2 != null)
                {
                    obj.levelName = value2;
                }
            }
        }
        if (obj != null)
        {
            return obj;
        }
        ProtoBuf.ProtoReader.NoteObject(obj = new global::QuateVia.Protobuf.Player.ProtoPlayedLevel(), reader);
        return obj;
    }

    /// <summary>
    /// Writes a ProtoPlayedLevelResult as three varints, all written even when zero: field 1
    /// timeStamp as int64, and fields 2 correct and 3 wrong as int16.
    /// </summary>
    private static void Write(global::QuateVia.Protobuf.Player.ProtoPlayedLevelResult obj, ProtoBuf.ProtoWriter writer)
    {
        if (obj.GetType() != typeof(global::QuateVia.Protobuf.Player.ProtoPlayedLevelResult))
        {
            ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::QuateVia.Protobuf.Player.ProtoPlayedLevelResult), obj.GetType());
        }
        long num = obj.timeStamp;
        ProtoBuf.ProtoWriter.WriteFieldHeader(1, ProtoBuf.WireType.Variant, writer);
        ProtoBuf.ProtoWriter.WriteInt64(num, writer);
        short num2 = obj.correct;
        ProtoBuf.ProtoWriter.WriteFieldHeader(2, ProtoBuf.WireType.Variant, writer);
        ProtoBuf.ProtoWriter.WriteInt16(num2, writer);
        short num3 = obj.wrong;
        ProtoBuf.ProtoWriter.WriteFieldHeader(3, ProtoBuf.WireType.Variant, writer);
        ProtoBuf.ProtoWriter.WriteInt16(num3, writer);
    }

    /// <summary>
    /// Reads fields 1 timeStamp, 2 correct and 3 wrong, skipping any other field. When obj is null,
    /// as when called from the ProtoPlayedLevel reader, the instance is created on the first field,
    /// or at the end for an empty entry.
    /// </summary>
    private static global::QuateVia.Protobuf.Player.ProtoPlayedLevelResult Read(global::QuateVia.Protobuf.Player.ProtoPlayedLevelResult obj, ProtoBuf.ProtoReader reader)
    {
        int num;
        while ((num = reader.ReadFieldHeader()) > 0)
        {
            if (num != 1)
            {
                if (num != 2)
                {
                    if (num != 3)
                    {
                        if (obj == null)
                        {
                            ProtoBuf.ProtoReader.NoteObject(obj = new global::QuateVia.Protobuf.Player.ProtoPlayedLevelResult(), reader);
                        }
                        reader.SkipField();
                    }
                    else
                    {
                        if (obj == null)
                        {
                            ProtoBuf.ProtoReader.NoteObject(obj = new global::QuateVia.Protobuf.Player.ProtoPlayedLevelResult(), reader);
                        }
                        short num2 = reader.ReadInt16();
                        obj.wrong = num2;
                    }
                }
                else
                {
                    if (obj == null)
                    {
                        ProtoBuf.ProtoReader.NoteObject(obj = new global::QuateVia.Protobuf.Player.ProtoPlayedLevelResult(), reader);
                    }
                    short num3 = reader.ReadInt16();
                    obj.correct = num3;
                }
            }
            else
            {
                if (obj == null)
                {
                    ProtoBuf.ProtoReader.NoteObject(obj = new global::QuateVia.Protobuf.Player.ProtoPlayedLevelResult(), reader);
                }
                long num4 = reader.ReadInt64();
                obj.timeStamp = num4;
            }
        }
        if (obj != null)
        {
            return obj;
        }
        ProtoBuf.ProtoReader.NoteObject(obj = new global::QuateVia.Protobuf.Player.ProtoPlayedLevelResult(), reader);
        return obj;
    }

    /// <summary>
    /// Writes a ProtoMiniLogArchive: field 1 playerID as an int64 varint even when zero, then each
    /// element of miniLogs as a field-2 sub-message in list order, encoded by the ProtoMiniLog
    /// overload of Write.
    /// </summary>
    private static void Write(global::QuateVia.Protobuf.Logging.ProtoMiniLogArchive obj, ProtoBuf.ProtoWriter writer)
    {
        if (obj.GetType() != typeof(global::QuateVia.Protobuf.Logging.ProtoMiniLogArchive))
        {
            ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::QuateVia.Protobuf.Logging.ProtoMiniLogArchive), obj.GetType());
        }
        long num = obj.playerID;
        ProtoBuf.ProtoWriter.WriteFieldHeader(1, ProtoBuf.WireType.Variant, writer);
        ProtoBuf.ProtoWriter.WriteInt64(num, writer);
        global::System.Collections.Generic.List<global::QuateVia.Protobuf.Logging.ProtoMiniLog> miniLogs = obj.miniLogs;
        // A null list ends the write; playerID has already been written, so the archive still
        // carries it.
        if (miniLogs == null)
        {
            return;
        }
        foreach (global::QuateVia.Protobuf.Logging.ProtoMiniLog current in miniLogs)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(2, ProtoBuf.WireType.String, writer);
            global::ProtoBuf.SubItemToken token = ProtoBuf.ProtoWriter.StartSubItem(current, writer);
            SaveDataSerializer.Write(current, writer);
            ProtoBuf.ProtoWriter.EndSubItem(token, writer);
        }
    }

    /// <summary>
    /// Reads field 1 playerID and repeated field 2 as ProtoMiniLog entries appended to miniLogs.
    /// Other fields are skipped, and the result is never null.
    /// </summary>
    private static global::QuateVia.Protobuf.Logging.ProtoMiniLogArchive Read(global::QuateVia.Protobuf.Logging.ProtoMiniLogArchive obj, ProtoBuf.ProtoReader reader)
    {
        int num;
        while ((num = reader.ReadFieldHeader()) > 0)
        {
            if (num != 1)
            {
                if (num != 2)
                {
                    if (obj == null)
                    {
                        ProtoBuf.ProtoReader.NoteObject(obj = new global::QuateVia.Protobuf.Logging.ProtoMiniLogArchive(), reader);
                    }
                    reader.SkipField();
                }
                else
                {
                    if (obj == null)
                    {
                        ProtoBuf.ProtoReader.NoteObject(obj = new global::QuateVia.Protobuf.Logging.ProtoMiniLogArchive(), reader);
                    }
                    // New entries are appended to any list obj already has; a fresh list is made
                    // only when miniLogs is null.
                    global::System.Collections.Generic.List<global::QuateVia.Protobuf.Logging.ProtoMiniLog> originalLogs = obj.miniLogs;
                    global::System.Collections.Generic.List<global::QuateVia.Protobuf.Logging.ProtoMiniLog> miniLogs = originalLogs;
                    if (miniLogs == null)
                    {
                        miniLogs = new global::System.Collections.Generic.List<global::QuateVia.Protobuf.Logging.ProtoMiniLog>();
                    }
                    int num2 = reader.FieldNumber;
                    do
                    {
                        global::ProtoBuf.SubItemToken value = ProtoBuf.ProtoReader.StartSubItem(reader);
                        // Each entry is read by the ProtoMiniLog overload of Read, starting from
                        // null, inside its own sub-item.
                        global::QuateVia.Protobuf.Logging.ProtoMiniLog miniLog = SaveDataSerializer.Read((global::QuateVia.Protobuf.Logging.ProtoMiniLog)null, reader);
                        ProtoBuf.ProtoReader.EndSubItem(value, reader);
                        miniLogs.Add(miniLog);
                    }
                    while (reader.TryReadFieldHeader(num2));
                    // Only a list created here needs assigning; a reused one already holds the
                    // added logs.
                    if (miniLogs == originalLogs)
                    {
                        miniLogs = null;
                    }
                    if (miniLogs != null)
                    {
                        obj.miniLogs = miniLogs;
                    }
                }
            }
            else
            {
                if (obj == null)
                {
                    ProtoBuf.ProtoReader.NoteObject(obj = new global::QuateVia.Protobuf.Logging.ProtoMiniLogArchive(), reader);
                }
                // playerID is an int64 varint; if field 1 repeats, the last value read is kept.
                long num3 = reader.ReadInt64();
                obj.playerID = num3;
            }
        }
        if (obj != null)
        {
            return obj;
        }
        ProtoBuf.ProtoReader.NoteObject(obj = new global::QuateVia.Protobuf.Logging.ProtoMiniLogArchive(), reader);
        return obj;
    }
}
#pragma warning restore CS1591, CS0612, NU1608, CS3021, IDE1006
