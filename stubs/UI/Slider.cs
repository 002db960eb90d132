// Stand-in for the engine UI's slider: a value between zero and a maximum.
namespace Sims3.UI
{
    public class Slider : WindowBase
    {
        private int mValue;

        public int MaxValue { get; set; } = 100;

        public event UIEventHandler<UIValueChangedEventArgs> SliderValueChange;

        public int Value
        {
            get { return mValue; }
            set
            {
                int clamped = value < 0 ? 0 : value > MaxValue ? MaxValue : value;
                if (clamped != mValue)
                {
                    mValue = clamped;
                    SliderValueChange?.Invoke(this, new UIValueChangedEventArgs());
                }
            }
        }
    }
}
