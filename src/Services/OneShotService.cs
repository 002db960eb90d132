/*
 * Base for services that send a worker to a lot only on request. A lot needs an assignment only
 * while the service is requested there and no sim is already assigned to it. Because of the second
 * condition, further requests while a worker is assigned don't bring another one.
 */
using Sims3.UI;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;
using Sims3.Gameplay;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Abstracts;
using Sims3.UI.Controller;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.CAS;
using Sims3.UI.CAS;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Scenarios;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Objects.ScriptedReactions;
using Sims3.Gameplay.Seasons;

namespace Sims3.Gameplay.Services
{
    public abstract class OneShotService : Service
    {
        protected override bool NeedsAssignment(Lot lot)
        {
            // For example, a requested lot with no one assigned returns true, while the same lot
            // with a worker already assigned returns false.
            return (IsServiceRequested(lot) && !IsAnySimAssignedToLot(lot));
        }
    }
}
