/*
 * Message with no fields: the type alone carries its meaning.
 */
namespace ObjectsBrowser.Scripts.Messages
{
    public struct Close3DBrowserMsg
    {
    }
}
