/*
 * The shape used for collision tests: bounding box, circle, hexagon or mesh.
 */
namespace QuateVia.rendering
{
    public enum CollisionType
    {
        BOUNDINGBOX,
        CIRCLE,
        HEXAGON,
        MESH
    }
}
