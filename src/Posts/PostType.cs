/*
 * Enum of post kinds; its only member is numbered 1.
 */
namespace Posts
{
    public enum PostType
    {
        CategoryItemChanges = 1
    }
}
