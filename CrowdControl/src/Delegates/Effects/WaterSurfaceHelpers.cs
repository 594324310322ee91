using System.Reflection;
using Il2Cpp;

namespace CrowdControl.Delegates.Effects;

public static class WaterSurfaceHelpers
{
    private static readonly string[] ContaminationMethods = { "AddContamination", "ChangeContamination", "AddDirtiness" };

    /// <summary>
    /// Changes the pool's contamination through the first of the surface's own methods that takes
    /// the amount; method names the one used. False when none worked.
    /// </summary>
    public static bool TryChangeContamination(WaterSurface water, float amount, out string method)
    {
        foreach (var name in ContaminationMethods)
        {
            var candidate = water.GetType().GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(float) }, null);
            if (candidate == null) continue;
            try
            {
                candidate.Invoke(water, new object[] { amount });
                method = name;
                return true;
            }
            catch (TargetInvocationException e)
            {
                CrowdControlMod.Instance.Logger.Warning($"{name} on {water.name} failed: {e.InnerException?.Message}");
            }
        }
        method = null;
        return false;
    }
}
