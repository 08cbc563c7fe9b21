/*
 * Message struct carrying a new alias string in a public field.
 */
namespace ObjectsBrowser.Scripts.Messages
{
    public struct AliasChangedMsg
    {
        public string NewAlias;
    }
}
