/*
 * Serializes a fixed set of save-data types with protobuf-net by mapping each type, or its nearest
 * listed base type, to a fixed integer key. Each value is then written or read field by field
 * through reflection over its protobuf-net attributes. Serialize and Deserialize turn a key back
 * into a type. WriteKnown and ReadKnown then pass the value to a typed overload or fall through to
 * the generic contract and key/value pair paths. Those paths recurse through WriteValue and
 * ReadValue for every nested message, each framed as a length-delimited sub-item, while per-type
 * member metadata is built on first use and cached in a shared dictionary guarded by a lock.
 */
using QuateVia.Protobuf;
using QuateVia.Protobuf.Analysis;
using QuateVia.Protobuf.Logging;
using QuateVia.Protobuf.Player;
using QuateVia.Protobuf.User;
using ProtoBuf;
using ProtoBuf.Meta;
using System.Collections.Generic;
using static QuateVia.Protobuf.Player.ProtoStickerBook;
using QuateVia.Protobuf.GameObject;
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

/**
 * Custom serializer that registers all protobuf-net types with fancy ids, so that the save format becomes independent from the order of types in source code.
 */
public sealed partial class SaveDataSerializer : TypeModel
{

    /// <summary>
    /// Fills the type-to-key table once, before any member of the class is used; the numbers added
    /// here are what GetKeyImpl reports and what TypeOfKey searches when a key comes back.
    /// </summary>
    static SaveDataSerializer()
    {
        knownTypes = new Dictionary<System.Type, int>(41);
        // ProtoDynamicPrefab and ProtoGameObject share key 1, so the reverse search for key 1 in
        // TypeOfKey can land on either of them, and RootOf then settles which type is used.
        knownTypes.Add(typeof(ProtoDynamicPrefab), 1);
        knownTypes.Add(typeof(ProtoGameObject), 1);
        knownTypes.Add(typeof(ProtoWorldState), 2);
        knownTypes.Add(typeof(ProtoVector3), 3);
        knownTypes.Add(typeof(ProtoQuaternion), 4);
        knownTypes.Add(typeof(ProtoAvatarSettings), 5);
        knownTypes.Add(typeof(ProtoPlayer), 6);
        knownTypes.Add(typeof(ProtoPlayerProgress), 7);
        knownTypes.Add(typeof(ProtoPlayerProgressData), 8);
        knownTypes.Add(typeof(ProtoPlayerProgressSummary), 9);
        knownTypes.Add(typeof(ProtoPlayerGroup), 10);
        knownTypes.Add(typeof(ProtoProgressOverview), 11);
        knownTypes.Add(typeof(ProtoUser), 12);
        knownTypes.Add(typeof(ProtoUsersSave), 13);
        knownTypes.Add(typeof(ProtoUserAutoLogin), 14);
        knownTypes.Add(typeof(ProtoAnalysisData), 15);
        knownTypes.Add(typeof(ProtoItemKnowledge), 16);
        knownTypes.Add(typeof(ProtoDistractorData), 17);
        knownTypes.Add(typeof(ProtoItemDistractorKnowledge), 18);
        knownTypes.Add(typeof(ProtoDimensionAdaptationState), 19);
        knownTypes.Add(typeof(ProtoModuleTime), 20);
        knownTypes.Add(typeof(ProtoKnowledgeData), 21);
        knownTypes.Add(typeof(ProtoPlayedLevels), 22);
        knownTypes.Add(typeof(ProtoPlayedLevel), 23);
        knownTypes.Add(typeof(ProtoPlayedLevelResult), 24);
        knownTypes.Add(typeof(ProtoMiniLogArchive), 25);
        knownTypes.Add(typeof(ProtoMiniLog), 26);
        knownTypes.Add(typeof(ProtoMiniLogTrial), 27);
        knownTypes.Add(typeof(ProtoTimedAvatarScaler), 28);
        knownTypes.Add(typeof(ProtoShopProgress), 29);
        knownTypes.Add(typeof(ProtoStickerBook), 30);
        // Key/value pair types get keys of their own because dictionary entries are written as
        // nested messages through WriteValue and WriteKnown.
        knownTypes.Add(typeof(KeyValuePair<string, string>), 31);
        knownTypes.Add(typeof(KeyValuePair<string, byte[]>), 32);
        knownTypes.Add(typeof(KeyValuePair<long, ProtoUser>), 33);
        knownTypes.Add(typeof(KeyValuePair<string, ProtoModuleTime>), 34);
        knownTypes.Add(typeof(KeyValuePair<string, ProtoItemKnowledge>), 35);
        knownTypes.Add(typeof(KeyValuePair<string, ProtoItemDistractorKnowledge>), 36);
        knownTypes.Add(typeof(KeyValuePair<string, ProtoDistractorData>), 37);
        knownTypes.Add(typeof(KeyValuePair<string, ProtoPlayedLevel>), 38);
        knownTypes.Add(typeof(ProtoStickerBookPage), 39);
        knownTypes.Add(typeof(ProtoSticker), 40);
    }

    /// <summary>
    /// Maps each listed type to its key; filled only by the static constructor and read afterwards,
    /// including by the reverse search in TypeOfKey.
    /// </summary>
    private static readonly Dictionary<Type, int> knownTypes;

    /// <summary>
    /// Cache of reflected member metadata per contract type, filled lazily by Members under a lock
    /// on this dictionary.
    /// </summary>
    private static readonly Dictionary<Type, ContractMember[]> contractMembers = new Dictionary<Type, ContractMember[]>();

    /// <summary>
    /// Reflected metadata for one [ProtoMember] field, built once by Members and reused on every
    /// read and write of its type.
    /// </summary>
    private sealed class ContractMember
    {
        public FieldInfo field;
        public ProtoMemberAttribute attribute;
        public object defaultValue; // a non-required member equal to it is not written
        public Type itemType;       // element type of a repeated member (list, array, dictionary), null for a single value
    }

    /// <summary>
    /// Climbs from the given type through its base types and returns the key of the first one
    /// listed, so an unlisted subclass uses its base's key; -1 means no type in the chain is known.
    /// </summary>
    protected override int GetKeyImpl(Type key)
    {
        int value;
        for (Type type = key; type != null; type = type.BaseType)
        {
            if (knownTypes.TryGetValue(type, out value))
            {
                return value;
            }
        }
        return -1;
    }

    /// <summary>
    /// Both overrides receive a key produced by GetKeyImpl and resolve it back to a type before
    /// dispatching; a key with no entry makes First throw.
    /// </summary>
    protected override void Serialize(int key, object value, ProtoWriter dest) => WriteKnown(TypeOfKey(key), value, dest);

    protected override object Deserialize(int key, object value, ProtoReader source) => ReadKnown(TypeOfKey(key), value, source);

    // Types sharing a key (ProtoDynamicPrefab, ProtoGameObject) are written through their base contract.
    private static Type TypeOfKey(int key) => RootOf(knownTypes.First(pair => pair.Value == key).Key);

    /// <summary>
    /// Climbs to the highest ancestor reached through an unbroken chain of base types carrying
    /// [ProtoContract]; contracts are handled from that root because subtypes are reached through
    /// the root's [ProtoInclude] tags.
    /// </summary>
    private static Type RootOf(Type type)
    {
        while (type.BaseType != null && type.BaseType.IsDefined(typeof(ProtoContractAttribute), false))
        {
            type = type.BaseType;
        }
        return type;
    }

    // The hand-written methods where there are, the attribute-driven ones otherwise.
    private static void WriteKnown(Type type, object value, ProtoWriter writer)
    {
        // A type missing from the table leaves key at 0, which matches no case, so it falls
        // through to the generic pair or contract path.
        int key;
        knownTypes.TryGetValue(type, out key);
        switch (key)
        {
            // Keys 18 to 25 go to the typed Write overloads; every other key takes the generic
            // path below.
            case 18: Write((ProtoItemDistractorKnowledge)value, writer); return;
            case 19: Write((ProtoDimensionAdaptationState)value, writer); return;
            case 20: Write((ProtoModuleTime)value, writer); return;
            case 21: Write((ProtoKnowledgeData)value, writer); return;
            case 22: Write((ProtoPlayedLevels)value, writer); return;
            case 23: Write((ProtoPlayedLevel)value, writer); return;
            case 24: Write((ProtoPlayedLevelResult)value, writer); return;
            case 25: Write((ProtoMiniLogArchive)value, writer); return;
        }
        if (IsPair(type)) WritePair(type, value, writer);
        else WriteContract(RootOf(type), value, writer);
    }

    private static object ReadKnown(Type type, object value, ProtoReader reader)
    {
        int key;
        knownTypes.TryGetValue(type, out key);
        switch (key)
        {
            case 18: return Read((ProtoItemDistractorKnowledge)value, reader);
            case 19: return Read((ProtoDimensionAdaptationState)value, reader);
            // Unlike the other cases, a null value is replaced by default(ProtoModuleTime) before
            // the cast; if that type is a struct, casting a null object to it would throw.
            case 20: return Read((ProtoModuleTime)(value ?? default(ProtoModuleTime)), reader);
            case 21: return Read((ProtoKnowledgeData)value, reader);
            case 22: return Read((ProtoPlayedLevels)value, reader);
            case 23: return Read((ProtoPlayedLevel)value, reader);
            case 24: return Read((ProtoPlayedLevelResult)value, reader);
            case 25: return Read((ProtoMiniLogArchive)value, reader);
        }
        // Pairs are rebuilt from scratch, so the existing value is not passed on; contracts
        // receive it so that the fields read are merged into it.
        return IsPair(type) ? ReadPair(type, reader) : ReadContract(RootOf(type), value, reader);
    }

    private static void Write(ProtoItemDistractorKnowledge obj, ProtoWriter writer) => WriteContract(typeof(ProtoItemDistractorKnowledge), obj, writer);

    private static void Write(ProtoMiniLog obj, ProtoWriter writer) => WriteContract(typeof(ProtoMiniLog), obj, writer);

    private static ProtoMiniLog Read(ProtoMiniLog obj, ProtoReader reader) => (ProtoMiniLog)ReadContract(typeof(ProtoMiniLog), obj, reader);

    /// <summary>
    /// GetType on the boxed pair yields the closed KeyValuePair type, whose generic arguments
    /// WritePair and ReadPair use to choose the key and value types.
    /// </summary>
    private static void Write(KeyValuePair<string, ProtoPlayedLevel> obj, ProtoWriter writer) => WritePair(obj.GetType(), obj, writer);

    private static KeyValuePair<string, ProtoPlayedLevel> Read(KeyValuePair<string, ProtoPlayedLevel> obj, ProtoReader reader) =>
        (KeyValuePair<string, ProtoPlayedLevel>)ReadPair(obj.GetType(), reader);

    private static KeyValuePair<string, ProtoDistractorData> Read(KeyValuePair<string, ProtoDistractorData> obj, ProtoReader reader) =>
        (KeyValuePair<string, ProtoDistractorData>)ReadPair(obj.GetType(), reader);

    // protobuf-net 2 wire format from [ProtoContract]/[ProtoMember]/[ProtoInclude]/[DefaultValue]:
    // a subtype inside its include tag first, then the members by tag; lists unpacked; maps as key=1 value=2 pairs.
    private static void WriteContract(Type type, object obj, ProtoWriter writer)
    {
        // Only the first include whose type matches the object is written, nested as a sub-item
        // that recursively writes the subtype's own includes and declared fields before this
        // level's fields follow.
        foreach (ProtoIncludeAttribute include in type.GetCustomAttributes(typeof(ProtoIncludeAttribute), false))
        {
            if (include.KnownType.IsInstanceOfType(obj))
            {
                ProtoWriter.WriteFieldHeader(include.Tag, WireType.String, writer);
                SubItemToken token = ProtoWriter.StartSubItem(null, writer);
                WriteContract(include.KnownType, obj, writer);
                ProtoWriter.EndSubItem(token, writer);
                break;
            }
        }
        // Members come in ascending tag order and hold only fields declared on this type, so each
        // level of a hierarchy writes its own fields once.
        foreach (ContractMember member in Members(type))
        {
            object value = member.field.GetValue(obj);
            // Null values are never written, and a non-required value equal to its default is
            // skipped too; for example, an int field with no [DefaultValue] holding 0 produces no
            // bytes at all.
            if (value == null || (!member.attribute.IsRequired && value.Equals(member.defaultValue)))
            {
                continue;
            }
            if (member.itemType == null)
            {
                WriteValue(member.attribute.Tag, member.field.FieldType, value, writer);
                continue;
            }
            // Each non-null element becomes its own field under the same tag; null elements are
            // dropped, so a list read back can be shorter.
            foreach (object item in (IEnumerable)value)
            {
                if (item != null)
                {
                    WriteValue(member.attribute.Tag, member.itemType, item, writer);
                }
            }
        }
    }

    // As protobuf-net 2.4 maps: a key or value equal to its type's default is left out.
    private static void WritePair(Type type, object pair, ProtoWriter writer)
    {
        // args[0] and args[1] are the key and value types; field 1 carries the key and field 2 the
        // value.
        Type[] args = type.GetGenericArguments();
        object key = type.GetProperty("Key").GetValue(pair), value = type.GetProperty("Value").GetValue(pair);
        // For example, a KeyValuePair<long, ProtoUser> with key 0 omits field 1, and ReadPair
        // restores 0 through DefaultOf.
        if (key != null && !key.Equals(DefaultOf(args[0])))
        {
            WriteValue(1, args[0], key, writer);
        }
        if (value != null && !value.Equals(DefaultOf(args[1])))
        {
            WriteValue(2, args[1], value, writer);
        }
    }

    private static void WriteValue(int tag, Type type, object value, ProtoWriter writer)
    {
        // Anything that is not a scalar is written as a length-delimited sub-item whose body comes
        // from WriteKnown, so messages, pairs and contract types nest to any depth.
        if (!IsScalar(type))
        {
            ProtoWriter.WriteFieldHeader(tag, WireType.String, writer);
            SubItemToken token = ProtoWriter.StartSubItem(type.IsValueType ? null : value, writer);
            WriteKnown(type, value, writer);
            ProtoWriter.EndSubItem(token, writer);
            return;
        }
        ProtoWriter.WriteFieldHeader(tag, WireTypeOf(type), writer);
        // byte[] reports TypeCode.Object, which is why that case casts to byte[]; IsScalar lets no
        // other Object-coded type reach this switch.
        switch (Type.GetTypeCode(type))
        {
            case TypeCode.String: ProtoWriter.WriteString((string)value, writer); break;
            case TypeCode.Single: ProtoWriter.WriteSingle((float)value, writer); break;
            case TypeCode.Double: ProtoWriter.WriteDouble((double)value, writer); break;
            case TypeCode.UInt64: ProtoWriter.WriteUInt64((ulong)value, writer); break;
            case TypeCode.Object: ProtoWriter.WriteBytes((byte[])value, writer); break;
            // Every other scalar goes out as a varint of its Int64 value, for example true as 1
            // and an enum as its underlying number; a negative value takes ten bytes in this
            // encoding.
            default: ProtoWriter.WriteInt64(Convert.ToInt64(value), writer); break; // integers, bool, enums
        }
    }

    private static object ReadContract(Type type, object obj, ProtoReader reader)
    {
        ContractMember[] members = Members(type);
        ProtoIncludeAttribute[] includes = (ProtoIncludeAttribute[])type.GetCustomAttributes(typeof(ProtoIncludeAttribute), false);
        int num;
        // ReadFieldHeader returns 0 at the end of the current sub-item or stream, which ends the
        // loop.
        while ((num = reader.ReadFieldHeader()) > 0)
        {
            ProtoIncludeAttribute include = includes.FirstOrDefault(i => i.Tag == num);
            if (include != null)
            {
                // Because WriteContract puts the include tag before this level's fields, the
                // derived instance is created here before any base field is assigned; an object
                // already of that type is kept and filled.
                if (!include.KnownType.IsInstanceOfType(obj))
                {
                    obj = Create(include.KnownType, reader);
                }
                SubItemToken token = ProtoReader.StartSubItem(reader);
                ReadContract(include.KnownType, obj, reader);
                ProtoReader.EndSubItem(token, reader);
                continue;
            }
            // The object is created lazily on the first non-include field, so a message that
            // starts with an include never builds a base-only instance.
            if (obj == null)
            {
                obj = Create(type, reader);
            }
            ContractMember member = members.FirstOrDefault(m => m.attribute.Tag == num);
            if (member == null)
            {
                // Unknown tags are skipped, so data carrying fields this code does not declare
                // still reads.
                reader.SkipField();
            }
            else if (member.itemType == null)
            {
                // The current field value is passed in so that a nested contract message is merged
                // into the object the field already holds.
                member.field.SetValue(obj, ReadValue(member.field.FieldType, member.field.GetValue(obj), reader));
            }
            else
            {
                ReadItems(member, obj, reader);
            }
        }
        // An empty message still yields a fresh instance of the requested type rather than null.
        return obj ?? Create(type, reader);
    }

    // One occurrence of a repeated member (or one packed block), appended to what the object holds.
    private static void ReadItems(ContractMember member, object obj, ProtoReader reader)
    {
        List<object> items = new List<object>();
        WireType itemWireType = WireTypeOf(member.itemType);
        // A length-delimited header on a member whose items are varint or fixed-width scalars
        // marks a packed block, read value by value until the sub-item is used up; otherwise the
        // field is one element.
        if (reader.WireType == WireType.String && IsScalar(member.itemType) && itemWireType != WireType.String)
        {
            SubItemToken token = ProtoReader.StartSubItem(reader);
            while (ProtoReader.HasSubValue(itemWireType, reader))
            {
                items.Add(ReadValue(member.itemType, null, reader));
            }
            ProtoReader.EndSubItem(token, reader);
        }
        else
        {
            items.Add(ReadValue(member.itemType, null, reader));
        }
        object collection = member.field.GetValue(obj);
        if (member.field.FieldType.IsArray)
        {
            Array old = (Array)collection;
            // Arrays cannot grow, so a new one is allocated and the old elements are copied; for
            // example, an existing length of 2 plus 3 new items gives length 5, with the new items
            // at indexes 2 to 4.
            int length = old == null ? 0 : old.Length;
            Array combined = Array.CreateInstance(member.itemType, length + items.Count);
            if (old != null)
            {
                old.CopyTo(combined, 0);
            }
            for (int i = 0; i < items.Count; i++)
            {
                combined.SetValue(items[i], length + i);
            }
            member.field.SetValue(obj, combined);
            return;
        }
        if (collection == null)
        {
            // A missing collection is created through the field type's public parameterless
            // constructor, so the declared field type has to be a concrete collection.
            member.field.SetValue(obj, collection = Activator.CreateInstance(member.field.FieldType));
        }
        // Add is taken from ICollection<T> of the item type, which serves lists, sets and
        // dictionaries alike; for a dictionary, T is its KeyValuePair type, and a duplicate key
        // makes Add throw.
        MethodInfo add = typeof(ICollection<>).MakeGenericType(member.itemType).GetMethod("Add");
        foreach (object item in items)
        {
            add.Invoke(collection, new object[] { item });
        }
    }

    private static object ReadPair(Type type, ProtoReader reader)
    {
        Type[] args = type.GetGenericArguments();
        object key = null, value = null;
        int num;
        // Repeated key or value fields are merged into what was read before; fields other than 1
        // and 2 are skipped.
        while ((num = reader.ReadFieldHeader()) > 0)
        {
            if (num == 1) key = ReadValue(args[0], key, reader);
            else if (num == 2) value = ReadValue(args[1], value, reader);
            else reader.SkipField();
        }
        // A missing key or value falls back to its type default, matching WritePair leaving
        // defaults out, and the pair is built through its two-argument constructor.
        return Activator.CreateInstance(type, key ?? DefaultOf(args[0]), value ?? DefaultOf(args[1]));
    }

    private static object ReadValue(Type type, object value, ProtoReader reader)
    {
        // Non-scalars are read as a sub-item through ReadKnown, merging into the existing value
        // when there is one.
        if (!IsScalar(type))
        {
            SubItemToken token = ProtoReader.StartSubItem(reader);
            value = ReadKnown(type, value, reader);
            ProtoReader.EndSubItem(token, reader);
            return value;
        }
        switch (Type.GetTypeCode(type))
        {
            case TypeCode.String: return reader.ReadString();
            case TypeCode.Single: return reader.ReadSingle();
            case TypeCode.Double: return reader.ReadDouble();
            case TypeCode.UInt64: return reader.ReadUInt64();
            // AppendBytes with null returns a new array holding just this field's bytes.
            case TypeCode.Object: return ProtoReader.AppendBytes(null, reader);
        }
        long number = reader.ReadInt64();
        // Integers come back as Int64 and are converted to the field type, for example 1 gives
        // true for a bool; Convert.ChangeType throws OverflowException when the number does not
        // fit, such as 3000000000 for an int.
        return type.IsEnum ? Enum.ToObject(type, number) : Convert.ChangeType(number, type);
    }

    private static object Create(Type type, ProtoReader reader)
    {
        // Passing true allows a non-public parameterless constructor; the instance is noted with
        // the reader before any field is read into it.
        object obj = Activator.CreateInstance(type, true);
        ProtoReader.NoteObject(obj, reader);
        return obj;
    }

    private static ContractMember[] Members(Type type)
    {
        // The lock makes the lookup and the add one step when several threads reach a type's first
        // use at once.
        lock (contractMembers)
        {
            ContractMember[] members;
            if (!contractMembers.TryGetValue(type, out members))
            {
                // Only instance fields carrying [ProtoMember] and declared on this very type are
                // taken, and properties are not; they are sorted by tag so that writing follows
                // tag order.
                members = type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                    .Where(field => field.IsDefined(typeof(ProtoMemberAttribute), false))
                    .Select(field => new ContractMember
                    {
                        field = field,
                        attribute = field.GetCustomAttribute<ProtoMemberAttribute>(),
                        defaultValue = DefaultValueOf(field),
                        itemType = ItemType(field.FieldType)
                    })
                    .OrderBy(member => member.attribute.Tag).ToArray();
                contractMembers.Add(type, members);
            }
            return members;
        }
    }

    private static object DefaultValueOf(FieldInfo field)
    {
        Type type = field.FieldType;
        DefaultValueAttribute attribute = field.GetCustomAttribute<DefaultValueAttribute>();
        // Messages, collections and byte[] get null, so for them only a null value is skipped on
        // write.
        if (!IsScalar(type) || type == typeof(byte[]))
        {
            return null;
        }
        if (attribute == null || attribute.Value == null)
        {
            // Without [DefaultValue] the type default is used, 0 or false for value types and null
            // for string, so an empty string is still written.
            return DefaultOf(type);
        }
        // The attribute value is converted to the field type; for example, [DefaultValue(1)] on a
        // float field gives 1f, which then equals a stored 1f in WriteContract.
        return type.IsEnum ? Enum.ToObject(type, attribute.Value) : Convert.ChangeType(attribute.Value, type);
    }

    /// <summary>
    /// Gives null for reference types and the zeroed value for value types, the same fallback
    /// WritePair and ReadPair compare against.
    /// </summary>
    private static object DefaultOf(Type type) => type.IsValueType ? Activator.CreateInstance(type) : null;

    private static Type ItemType(Type type)
    {
        // Scalars, including string and byte[], are checked first so that byte[] stays one bytes
        // field instead of a repeated byte.
        if (IsScalar(type)) return null;
        if (type.IsArray) return type.GetElementType();
        // A dictionary implements ICollection of its KeyValuePair type, so its entries become pair
        // items; a type with no ICollection<T> is treated as a single nested value.
        Type collection = type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICollection<>));
        return collection == null ? null : collection.GetGenericArguments()[0];
    }

    /// <summary>
    /// Decides between a single protobuf field and a nested sub-item in WriteValue, ReadValue and
    /// ItemType.
    /// </summary>
    private static bool IsScalar(Type type) => type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(byte[]);

    private static bool IsPair(Type type) => type.IsGenericType && type.GetGenericTypeDefinition() == typeof(KeyValuePair<,>);

    /// <summary>
    /// float and double use fixed 32- and 64-bit encodings, string and byte[] are length-delimited,
    /// and every other scalar is a varint, matching the write calls chosen in WriteValue.
    /// </summary>
    private static WireType WireTypeOf(Type type) =>
        type == typeof(float) ? WireType.Fixed32 : type == typeof(double) ? WireType.Fixed64 :
        type == typeof(string) || type == typeof(byte[]) ? WireType.String : WireType.Variant;
}
