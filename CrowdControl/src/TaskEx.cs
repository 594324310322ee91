/*
 * Lets callers start a Task without awaiting it: each Forget overload awaits it without resuming
 * on the captured context and catches any exception, logging it unless silent is true.
 */
using CrowdControl;
using System;
using System.Threading.Tasks;

namespace CrowdControl;

public static class TaskEx
{
    public static async void Forget(this Task task)
    {
        try
        {
            await task.ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            CrowdControlMod.Instance.Logger.Error(ex);
        }
    }
    public static async void Forget(this Task task, bool silent)
    {
        try
        {
            await task.ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            if (!silent) CrowdControlMod.Instance.Logger.Error(ex);
        }
    }
}
