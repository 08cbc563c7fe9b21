/*
 * Command kinds, with None at zero as the default value.
 */
namespace Shared
{
    public enum CommandType
    {
        None = 0,
        SaveStatistics = 1,
        UploadBundle = 2,
        GetPost = 3,
        ConfirmPostReceived = 4
    }
}
