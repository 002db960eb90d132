// Stand-in for the engine UI's fill bar: a bar showing a value between a minimum and a maximum.
namespace Sims3.UI.View
{
    public class FillBarController : WindowBase
    {
        public float MinValue { get; set; }
        public float MaxValue { get; set; } = 1f;
        public float Value { get; set; }
        public float FillFraction { get; private set; }

        public void Initialize(float minValue, float maxValue, float value)
        {
            MinValue = minValue;
            MaxValue = maxValue;
            Value = value;
            RefreshBar();
        }

        public void RefreshBar()
        {
            float range = MaxValue - MinValue;
            float fraction = range > 0f ? (Value - MinValue) / range : 0f;
            FillFraction = fraction < 0f ? 0f : fraction > 1f ? 1f : fraction;
        }
    }
}
