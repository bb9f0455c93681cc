/*
 * Spawns the parts of a ladder-game floor through the object pool under a given parent: the floor
 * tile, four kinds of wall and ladders, each taken from a prefab in floorResources. Free returns
 * an object to the pool and ignores null.
 */
using UnityEngine;

namespace QuateVia.ingame.laddergame
{
    public class TrialResources : MonoBehaviour
    {
        public FloorResources floorResources;
        public Transform floorParent;

        public enum WallType
        {
            WallTopLeft,
            WallTopRight,
            WallLeft,
            WallRight
        }

        public GameObject CreateFloor(Transform parent)
        {
            return ObjectPool.Spawn(floorResources.floorResource, parent);
        }

        /// <summary>
        /// Maps each WallType to its prefab. A value outside the four defined cases spawns nothing
        /// and returns null.
        /// </summary>
        public GameObject CreateWall(WallType type, Transform parent)
        {
            switch (type)
            {
                case WallType.WallLeft:
                    return ObjectPool.Spawn(floorResources.wallLeftResource, parent);
                case WallType.WallRight:
                    return ObjectPool.Spawn(floorResources.wallRightResource, parent);
                case WallType.WallTopLeft:
                    return ObjectPool.Spawn(floorResources.wallTopLeftResource, parent);
                case WallType.WallTopRight:
                    return ObjectPool.Spawn(floorResources.wallTopRightResource, parent);
            }

            return null;
        }

        public GameObject CreateLadder(Transform parent)
        {
            return ObjectPool.Spawn(floorResources.ladderResource, parent);
        }

        public void Free(GameObject resource)
        {
            if (resource != null)
            {
                ObjectPool.Recycle(resource);
            }
        }
    }
}
