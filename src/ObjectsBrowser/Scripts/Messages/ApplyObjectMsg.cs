/*
 * An empty struct message: its arrival is its whole content.
 */
namespace ObjectsBrowser.Scripts.Messages
{
    public struct ApplyObjectMsg
    {
    }
}
