// Stand-in for the engine's RouteCallbackCondition: when a registered route callback should fire (a named condition and
// its value: a segment index or a remaining distance).
namespace Sims3.SimIFace
{
    public delegate bool RouteCallbackConditionFunction(Route r, RouteEvent re);

    public class RouteCallbackCondition
    {
        public readonly string Kind;
        public readonly float Value;
        public readonly RouteCallbackConditionFunction Function;

        public RouteCallbackCondition(RouteCallbackConditionFunction function)
        {
            Kind = "Function";
            Function = function;
        }

        public RouteCallbackCondition(string kind, float value)
        {
            Kind = kind;
            Value = value;
        }

        public RouteCallbackCondition(RouteCallbackCondition condition)
        {
            Kind = condition.Kind;
            Value = condition.Value;
            Function = condition.Function;
        }

        public override string ToString()
        {
            return Kind + "(" + Value + ")";
        }
    }
}
