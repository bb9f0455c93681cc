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

/**
 * Custom serializer that registers all protobuf-net types with fancy ids, so that the save format becomes independent from the order of types in source code.
 */
public sealed partial class SaveDataSerializer : TypeModel
{

    static SaveDataSerializer()
    {
        knownTypes = new Dictionary<System.Type, int>(41);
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
}
