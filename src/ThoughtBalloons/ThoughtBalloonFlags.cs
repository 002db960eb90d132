/*
 * Settings for thought balloons: a flag bit, bubble count, balloon kind, duration, cooldown,
 * priority and axis, each with 0 as its first value.
 */
namespace Sims3.Gameplay.ThoughtBalloons
{
    public enum ThoughtBalloonFlags
    {
        None = 0,
        /// <summary>
        /// ShowIfSleeping is bit 0, so it is tested with a mask. Further flags need their own
        /// higher bits, such as 1 &lt;&lt; 1.
        /// </summary>
        ShowIfSleeping = 1 << 0
    };
    public enum ThoughtBallonNumBubbles
    {
        kUnknown = 0,
        kSingleBalloon,
        kDoubleBalloon
    };

    public enum ThoughtBalloonTypes
    {
        kUnknown = 0,
        kSpeechBalloon = 1,
        kThoughtBalloon = 2,
        kScreamBalloon = 3
    };

    public enum ThoughtBalloonDuration
    {
        Short = 0,
        Medium = 1,
        Long = 2
    }

    public enum ThoughtBalloonCooldown
    {
        None = 0,
        Short = 1,
        Medium = 2,
        Long = 3,
        /// <summary>
        /// Ignore is 4, one past Long (3).
        /// </summary>
        Ignore = 4
    }
    public enum ThoughtBalloonPriority
    {
        Low,
        Medium,
        High,
        /// <summary>
        /// Values run implicitly from Low 0 to Extreme_ShowInSkewer 3, so Extreme_ShowInSkewer
        /// compares greatest.
        /// </summary>
        Extreme_ShowInSkewer
    }

    public enum ThoughtBalloonAxis
    {
        /// <summary>
        /// kInternalCodeDoNotUse is 0 and therefore the value of any unset ThoughtBalloonAxis;
        /// kAutoSelect is 4.
        /// </summary>
        kInternalCodeDoNotUse = 0,
        kLike,
        kNeutral,
        kDislike,
        kAutoSelect
    }
}
