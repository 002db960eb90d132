// Stand-in for the engine UI's tone menu line: a tone, whether it can be picked, and the reason text when it cannot.
namespace Sims3.UI.Hud
{
    public class InteractionToneDisplay
    {
        public readonly ITone Tone;
        public readonly StringDelegate Reason;
        public readonly bool Valid;

        public InteractionToneDisplay(ITone tone, StringDelegate reason, bool valid)
        {
            Tone = tone;
            Reason = reason;
            Valid = valid;
        }
    }
}
