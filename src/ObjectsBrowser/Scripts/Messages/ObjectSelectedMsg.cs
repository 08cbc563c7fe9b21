/*
 * Message struct carrying the Id string of a selected object.
 */
namespace ObjectsBrowser.Scripts.Messages
{
    public struct ObjectSelectedMsg
    {
        public string Id;
    }
}
