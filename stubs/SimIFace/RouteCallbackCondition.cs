// Stand-in for the engine's RouteCallbackCondition: when a registered route callback should fire.
namespace Sims3.SimIFace
{
    public class RouteCallbackCondition
    {
        public RouteCallbackConditions Condition;
        public float Value;

        public RouteCallbackCondition(RouteCallbackConditions condition)
        {
            Condition = condition;
        }

        public RouteCallbackCondition(RouteCallbackConditions condition, float value)
        {
            Condition = condition;
            Value = value;
        }
    }
}
