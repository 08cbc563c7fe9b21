/*
 * Pairs an entity clip context with the scene object that shows it.
 */
namespace PeldarenGIS.Geointerface
{
    public class EntityConnection
    {
        public IEntityClipContext Context;
        public SceneObject SceneObject;
    }
}
