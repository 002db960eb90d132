/*
 * Marks the sim who is to receive a sing-a-gram. The hover text is a fixed localized string. A
 * left click on a tag with a target only clears the pie menu and shows no interactions. The base
 * handler is never called, so clicks with other buttons, or with no target, do nothing.
 */
using System;
using Sims3.Gameplay;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.EventSystem;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.MapTags
{
    public class SingAGramMapTag : MapTag
    {
        #region Constructors

        protected SingAGramMapTag()
        { }

        public SingAGramMapTag(Sim target, Sim owner) : base(target, owner)
        {
            mType = MapTagType.SingAGram;
        }

        #endregion
        #region Properties

        public override String HoverText
        {
            get
            {
                if (Target != null)
                {
                    // The string takes no arguments, and Target is checked only so that a tag with
                    // no target gets blank text.
                    return Localization.LocalizeString("Gameplay/MapTags/MapTag:SingAGram", new object[0x0]);
                }
                return String.Empty;
            }
        }

        #endregion
        #region Methods

        public override void ClickedOn(UIMouseEventArgs eventArgs)
        {
            if ((Target != null) && (eventArgs.MouseKey == MouseKeys.kMouseLeft))
            {
                // Clear any existing interactions on the pie menu.
                PieMenu.ClearInteractions();
            }
        }

        #endregion
    }
}
