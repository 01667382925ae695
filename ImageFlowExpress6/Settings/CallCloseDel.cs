/*
 * Declares a void delegate type whose only parameter is the sending object.
 */
namespace ImageFlowExpress6.Settings
{
    public delegate void CallCloseDel(object sender);
}
