/*
 * Callback for a plain error message, such as a failed server request.
 */
namespace RpcService
{
    public delegate void ReportError(string error);
}
