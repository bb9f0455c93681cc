using System.IO;
using QuateVia.Protobuf.GameObject;
using UnityEngine;

/// <summary>
/// IdentifiableMapObject that can be saved,
/// i.e. has additional functionalities to
/// save its current information.
/// </summary>
namespace QuateVia.ValtaNix.serialization
{
    [DisallowMultipleComponent]
    public class SaveableMapObject : IdentifiableMapObject
    {
        // Version of the game object (for both updates and saving).
        private const byte      VERSION         = 1;
        /// <summary>
        /// Set from the saved data on load; this class never changes transform.parent from it.
        /// </summary>
        public int              parentSceneObjectID { get; set; }
        public override MapObjectType mapObjectType { get { return MapObjectType.Saveable; } }
            

        /// <summary>
        /// Awake handles the initialization.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
        }

        /// <summary>
        /// Returns standardized game object data.
        /// </summary>
        public virtual byte[] Serialize()
        {
            // Universal game object data.
            ProtoGameObject data = GetProtoGameObject();
            byte[] bytes = ProtoSerializer.SerializeProtoObject(data);
            return bytes;
        }

        /// <summary>
        /// Deserializes raw data and sets the
        /// information back to the object.
        /// </summary>
        public void Deserialize(byte[] bytes)
        {
            ProtoGameObject gameObject = ProtoSerializer.DeserializeProtoObject<ProtoGameObject>(bytes);
            LoadProtoGameObject(gameObject);
        }

        /// <summary>
        /// Builds a proto gameobject from this object.
        ///
        /// NOTE : higher-level classes may override this and
        /// pass in their own 'data' instance to be filled;
        /// a new one is created when 'data' is null.
        /// </summary>
        protected virtual ProtoGameObject GetProtoGameObject(ProtoGameObject data = null)
        {
            if (data == null)
                data = new ProtoGameObject();
            data.name = name;
            data.objectSceneID = sceneObjectID;
            // activeSelf, not activeInHierarchy, so an object under an inactive parent keeps its
            // own flag.
            data.isActive = gameObject.activeSelf;
            // Local values are only meaningful under the same parent, which is why the parent ID
            // is saved alongside them.
            data.position = ProtoConversion.Vec3ToProto(transform.localPosition);
            data.rotation = ProtoConversion.QuaternionToProto(transform.localRotation);
            data.scale = ProtoConversion.Vec3ToProto(transform.localScale);
            // 0 stands for no parent, or for a parent that has no IdentifiableMapObject.
            int parentID = 0;
            // Obtain parent.
            if (transform.parent != null)
            {
                IdentifiableMapObject parentMapObject = transform.parent.GetComponent<IdentifiableMapObject>();
                if (parentMapObject != null)
                {
                    parentID = parentMapObject.sceneObjectID;
                }
            }
            data.parentGameObjectSceneID = parentID;
            SetAdditionalScriptData(data);
            return data;
        }

        // Sets other script's information.
        private void SetAdditionalScriptData(ProtoGameObject data)
        {
            // Every SaveableScript on this same game object is saved, in GetComponents order;
            // scripts on child objects are not included.
            SaveableScript[] scripts = GetComponents<SaveableScript>();
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                // Each record is the type name as a length-prefixed string, an Int32 byte count,
                // then the bytes. LoadAdditionalScriptData reads the same layout.
                for (int i = 0; i < scripts.Length; ++i)
                {
                    SaveableScript script = scripts[i];
                    
                    // Obtain the script's byte[] information.
                    byte[] bytes = script.SerializeBytes();
                    
                    // Write:
                    //
                    // Script's 'class' name.
                    writer.Write(script.GetType().ToString());
                    // Bytes length.
                    writer.Write(bytes.Length);
                    // Contains all the bytes of the script.
                    writer.Write(bytes);
                }
                
                // Returns: the byte[] holding all the scripts' data.
                if (stream.Length > 0)
                {
                    // Left unset when there are no scripts, so loading sees null or empty data and
                    // skips this step.
                    data.additionalDataBytes = stream.ToArray();
                }
            }
        }

        /// <summary>
        /// Loads serialized ProtoGameObject
        /// to the object.
        /// </summary>
        protected virtual void LoadProtoGameObject(ProtoGameObject data)
        {
            name = data.name;
            sceneObjectID = data.objectSceneID;
            // SetActive runs before the script data is loaded, so enabling callbacks fire before
            // the scripts get their saved bytes.
            gameObject.SetActive(data.isActive);
            transform.localPosition = ProtoConversion.ProtoToVec3(data.position);
            transform.localRotation = ProtoConversion.ProtoToQuaternion(data.rotation);
            transform.localScale = ProtoConversion.ProtoToVec3(data.scale);
            parentSceneObjectID = data.parentGameObjectSceneID;
            LoadAdditionalScriptData(data.additionalDataBytes);
        }

        // Sets other script's information.
        private void LoadAdditionalScriptData(byte[] bytes)
        {
            // No scripts data - we cannot proceed.
            if (bytes == null || bytes.Length <= 0)
            { 
                // Objects saved without any SaveableScript have no extra bytes.
                return; 
            }
            SaveableScript[] scripts = GetComponents<SaveableScript>();
            using (MemoryStream stream = new MemoryStream(bytes, 0, bytes.Length))
            using (BinaryReader reader = new BinaryReader(stream))
            {
                // Reads records until the end of the array. A record cut short in its name or
                // length throws EndOfStreamException.
                while (stream.Position < stream.Length)
                {
                    // Read the 'class' name of the script.
                    string name         = reader.ReadString();
                    // Bytes length.
                    int bytesLength     = reader.ReadInt32();
                    // Actual script bytes.
                    byte[] scriptBytes  = reader.ReadBytes(bytesLength);

                    // Matching is by full type name, and the first matching component wins. With
                    // two components of one type, both records go to the first one.
                    bool found          = false;
                    // Find the correct script and try to load it.
                    for (int i = 0; i < scripts.Length && !found; ++i)
                    {
                        SaveableScript script = scripts[i];
                        if (name == script.GetType().ToString())
                        {
                            script.DeserializeBytes(scriptBytes);
                            found = true;
                        }
                    }

                    // Script named 'name' not found, cannot set data.
                    if (!found && Game.IsDebugBuild)
                    {
                        // Unmatched records are reported only in debug builds; otherwise they are
                        // skipped silently.
                        Debug.LogWarning("Could not find script " + name);
                    }
                }
            }
        }
    }
}
