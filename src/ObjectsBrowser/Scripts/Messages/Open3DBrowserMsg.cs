/*
 * Message struct with X, Y, Z coordinates, a NewObject flag and an IEntityClipContext reference.
 */
namespace ObjectsBrowser.Scripts.Messages
{
    public struct Open3DBrowserMsg
    {
        public float X;
        public float Y;
        public float Z;
        
        public bool NewObject;
        
        public IEntityClipContext Context;
    }
}
