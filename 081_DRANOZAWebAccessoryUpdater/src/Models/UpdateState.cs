/*
 * Enumerates update progress: no update, in progress, success, and two kinds of failure.
 */
namespace DRANOZA.Web.AccessoryUpdater.Models;

public enum UpdateState
{
    None,
    Updating,
    Success,
    CommandFailed,
    CommandFailedNotPaired
}
