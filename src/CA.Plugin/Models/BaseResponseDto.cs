/*
 * JSON reply envelope: status and message, plus typed Data in the generic form.
 */
namespace EDOC.CA.Plugin.Models
{
    public class BaseResponseDto
    {
        public string Message { get; set; }
        public StatusEnum Status { get; set; }

    }

    public class BaseResponseDto<T> : BaseResponseDto
    {
        public T Data { get; set; }
    }
}
