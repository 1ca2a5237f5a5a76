/*
 * Named result codes, with zero for success and negatives for errors.
 */
namespace SydaTia
{
    public enum StatusCode
    {
        Success = 0,
        InvalidHandleValue = -6,
        UnknownError = -1
    }
}
