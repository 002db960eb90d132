/*
 * Defines the concrete skating rink types along two axes, size and surface. The two abstract size
 * classes supply the tuning object and the spin-center slot set, which the SkatingRink base reads
 * through the overridden Tuning and SpinSlots properties. The four concrete classes each extend
 * one size class and supply the surface: the IsIceRink flag plus five walk styles for slow,
 * post-stumble, fast and backward skating. Roller and ice variants of the same size differ only in
 * those walk-style values and the flag.
 */
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Objects
{
    public abstract class SkatingRinkSmall : SkatingRink
    {
        /// <summary>
        /// The Tunable attribute lets tuning data replace this default instance, so every small
        /// rink reads one shared set of values, and a change here affects all small rinks at once.
        /// </summary>
        [Tunable, TunableComment("Small Rink Tuning.")]
        protected static RinkTuning kSmallRinkTuning = new RinkTuning();

        protected override RinkTuning Tuning
        {
            get { return kSmallRinkTuning; }
        }

        /// <summary>
        /// Two spin centers for the small size; the getter below returns this same static array to
        /// every small rink rather than a copy.
        /// </summary>
        private static Slot[] sSpinSlots = new Slot[]
        {
            Slot.SpinCenterSmallA,
            Slot.SpinCenterSmallB
        };

        protected override Slot[] SpinSlots
        {
            get { return sSpinSlots; }
        }
    }

    public abstract class SkatingRinkLarge : SkatingRink
    {
        /// <summary>
        /// Shared by every large rink in the same way as the small rink tuning, but kept separate
        /// so the two sizes can be tuned independently.
        /// </summary>
        [Tunable, TunableComment("Large Rink Tuning")]
        public static RinkTuning kLargeRinkTuning = new RinkTuning();

        protected override RinkTuning Tuning
        {
            get { return kLargeRinkTuning; }
        }

        /// <summary>
        /// Four slots: the two small-rink spin centers followed by two large ones, so a large rink
        /// offers every spin position a small rink has plus two more.
        /// </summary>
        public static Sims3.SimIFace.Slot[] sSpinSlots = new Slot[]
        {
            Slot.SpinCenterSmallA,
            Slot.SpinCenterSmallB,
            Slot.SpinCenterLargeA,
            Slot.SpinCenterLargeB
        };

        protected override Slot[] SpinSlots
        {
            get { return sSpinSlots; }
        }
    }

    /// <summary>
    /// Roller surface on the small size; it matches SkatingRinkIceSmall except for the flag and the
    /// roller walk-style values.
    /// </summary>
    public class SkatingRinkRollerSmall : SkatingRinkSmall
    {
        public override bool IsIceRink
        {
            get { return false; }
        }

        public override Sim.WalkStyle SlowSkate
        {
            get { return Sim.WalkStyle.RollerSkateSlow; }
        }

        public override Sim.WalkStyle SlowSkatePostStumble
        {
            get { return Sim.WalkStyle.RollerSkateSlowPostStumble; }
        }

        public override Sim.WalkStyle SlowSkatePostStumble2
        {
            get { return Sim.WalkStyle.RollerSkateSlowPostStumble2; }
        }

        public override Sim.WalkStyle FastSkate
        {
            get { return Sim.WalkStyle.RollerSkate; }
        }

        public override Sim.WalkStyle BackwardSkate
        {
            get { return Sim.WalkStyle.RollerSkateBackward; }
        }
    }

    /// <summary>
    /// Uses exactly the same walk styles as SkatingRinkRollerSmall; only the base class, and with
    /// it the tuning and spin slots, differs.
    /// </summary>
    public class SkatingRinkRollerLarge : SkatingRinkLarge
    {
        public override bool IsIceRink
        {
            get { return false; }
        }

        public override Sim.WalkStyle SlowSkate
        {
            get { return Sim.WalkStyle.RollerSkateSlow; }
        }

        public override Sim.WalkStyle SlowSkatePostStumble
        {
            get { return Sim.WalkStyle.RollerSkateSlowPostStumble; }
        }

        public override Sim.WalkStyle SlowSkatePostStumble2
        {
            get { return Sim.WalkStyle.RollerSkateSlowPostStumble2; }
        }

        public override Sim.WalkStyle FastSkate
        {
            get { return Sim.WalkStyle.RollerSkate; }
        }

        public override Sim.WalkStyle BackwardSkate
        {
            get { return Sim.WalkStyle.RollerSkateBackward; }
        }
    }

    /// <summary>
    /// Ice surface on the small size, mirroring SkatingRinkRollerSmall with the ice walk styles and
    /// IsIceRink returning true.
    /// </summary>
    public class SkatingRinkIceSmall : SkatingRinkSmall
    {
        public override bool IsIceRink
        {
            get { return true; }
        }

        public override Sim.WalkStyle SlowSkate
        {
            get { return Sim.WalkStyle.IceSkateSlow; }
        }

        public override Sim.WalkStyle SlowSkatePostStumble
        {
            get { return Sim.WalkStyle.IceSkateSlowPostStumble; }
        }

        public override Sim.WalkStyle SlowSkatePostStumble2
        {
            get { return Sim.WalkStyle.IceSkateSlowPostStumble2; }
        }

        public override Sim.WalkStyle FastSkate
        {
            get { return Sim.WalkStyle.IceSkate; }
        }

        public override Sim.WalkStyle BackwardSkate
        {
            get { return Sim.WalkStyle.IceSkateBackward; }
        }

    }

    /// <summary>
    /// Ice surface on the large size, combining the large tuning and four spin slots with the same
    /// ice walk styles as SkatingRinkIceSmall.
    /// </summary>
    public class SkatingRinkIceLarge : SkatingRinkLarge
    {
        public override bool IsIceRink
        {
            get { return true; }
        }

        public override Sim.WalkStyle SlowSkate
        {
            get { return Sim.WalkStyle.IceSkateSlow; }
        }

        public override Sim.WalkStyle SlowSkatePostStumble
        {
            get { return Sim.WalkStyle.IceSkateSlowPostStumble; }
        }

        public override Sim.WalkStyle SlowSkatePostStumble2
        {
            get { return Sim.WalkStyle.IceSkateSlowPostStumble2; }
        }

        public override Sim.WalkStyle FastSkate
        {
            get { return Sim.WalkStyle.IceSkate; }
        }

        public override Sim.WalkStyle BackwardSkate
        {
            get { return Sim.WalkStyle.IceSkateBackward; }
        }

    }
}
