using QuateVia.avatar;
using UnityEngine;

namespace QuateVia.Tests
{
    // The avatar prefab that the scenes reference (player selector, map, inventory): a PlayerAvatar with its
    // expressions and eye follower, over the rigged model with the bones and meshes that BaseAvatar looks up.
    public static class AvatarPrefab
    {
        static GameObject Part<T>(string name, Transform parent) where T : Component
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.AddComponent<T>();
            return go;
        }

        public static GameObject Model(Transform holder)
        {
            GameObject model = new GameObject("MicroMale");
            model.transform.SetParent(holder, false);
            Transform root = Part<Transform>("Root", model.transform).transform;
            Transform head = Part<BoxCollider>("Head", root).transform;
            Part<MeshRenderer>("left_pupil", head);
            Part<MeshRenderer>("right_pupil", head);
            foreach (string bone in new[] { "LeftHandIndex2", "RightHandIndex2", "LeftFoot", "RightFoot" })
                Part<Transform>(bone, root);
            foreach (string mesh in new[] { "HeadModel", "Feet", "Hands", "Shirt", "Dress", "Pants" })
                Part<SkinnedMeshRenderer>(mesh, model.transform);
            Part<Transform>("MicroMaleOriginal", model.transform);
            Part<Transform>("morphtargets", model.transform);
            return model;
        }

        public static PlayerAvatar Create(Transform holder)
        {
            GameObject avatar = new GameObject("Avatar");
            avatar.SetActive(false);
            avatar.transform.SetParent(holder, false);
            avatar.AddComponent<EyeFollower>();
            avatar.AddComponent<AvatarExpressions>();
            PlayerAvatar playerAvatar = avatar.AddComponent<PlayerAvatar>();
            playerAvatar.modelPrefab = Model(holder);
            playerAvatar.femaleHeadMaterial = new Material(Shader.Find("Standard"));
            playerAvatar.maleHeadMaterial = new Material(Shader.Find("Standard"));
            playerAvatar.pupilMaterial = new Material(Shader.Find("Standard"));
            avatar.SetActive(true);
            return playerAvatar;
        }
    }
}
