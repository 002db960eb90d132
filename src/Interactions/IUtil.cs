/*
 * Converts between booleans and InteractionTestResult values for interaction tests.
 */
namespace Sims3.Gameplay.Interactions;

public static class IUtil
{
    public static bool IsPass(this InteractionTestResult result)
    {
        // This relies on enum ordering: any value numerically at or below Pass counts as passing.
        return result <= InteractionTestResult.Pass;
    }

    public static InteractionTestResult FromBool(bool success)
    {
        if (!success)
        {
            return InteractionTestResult.GenericFail;
        }
        return InteractionTestResult.Pass;
    }

    public static InteractionTestResult FromIsBlocked(bool success)
    {
        // A true argument gives GenericBlocked; false gives GenericUnknown, never Pass.
        if (success)
        {
            return InteractionTestResult.GenericBlocked;
        }
        return InteractionTestResult.GenericUnknown;
    }
}
