// Stand-in for Unity.VisualScripting (Unity visual scripting): the string helper the project calls.
namespace Unity.VisualScripting
{
    public static class StringExtensions
    {
        public static string ToSafeString(this object value)
        {
            return value == null ? "null" : value.ToString();
        }
    }
}
