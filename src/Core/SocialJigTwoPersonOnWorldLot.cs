/*
 * Declares a two-sim social jig that adds IHasFootprintOnWorldLot to its list of interfaces and
 * otherwise inherits all behaviour from SocialJigTwoPerson.
 */
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Seating;
using Sims3.Gameplay.Roles;
using Sims3.UI.CAS;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.StoryProgression;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Objects.Electronics;


using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Socializing;

namespace Sims3.Gameplay.Core
{
    /// <summary>
    /// None of the listed interfaces' members are implemented in this class, so whatever they
    /// require must already be satisfied by SocialJigTwoPerson.
    /// </summary>
    public class SocialJigTwoPersonOnWorldLot : Sims3.Gameplay.Core.SocialJigTwoPerson, Sims3.Gameplay.Interfaces.IHasFootprintOnWorldLot, Sims3.Gameplay.Interfaces.IGameObject, Sims3.Gameplay.Interfaces.IScriptObject, Sims3.SimIFace.IScriptLogic, Sims3.SimIFace.IHasScriptProxy, Sims3.Gameplay.Interfaces.IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
    {
        /// <summary>
        /// The parameterless constructor adds nothing to base construction.
        /// </summary>
        public SocialJigTwoPersonOnWorldLot()
        {
        }
    }
}
