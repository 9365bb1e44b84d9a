/*
 * Reply status; the replies shown here set only Error or Success.
 */
namespace EDOC.CA.Plugin.Models
{
    public enum StatusEnum
    {
        Error = 0,
        Success = 1,
        Warning = 2
    }
}
