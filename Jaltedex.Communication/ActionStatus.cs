/*
 * Outcome of one action, written to XML by member name.
 */
namespace Jaltedex.Communication
{
    public enum ActionStatus
    {
        Success,
        Fail,
        Cancelled
    }
}
