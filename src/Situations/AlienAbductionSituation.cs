using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Situations
{
    /// <summary>
    /// A night-time abduction from the active household's home lot. An alien of the alien
    /// household arrives off-screen, takes a member of the household into its UFO for
    /// AlienUtils.kAbductionLength minutes (the abduction interaction of the UFO does the flying,
    /// the timing and the reactions afterwards) and then goes home. Nothing happens when no alien,
    /// no UFO or nobody to take can be found.
    /// </summary>
    public class AlienAbductionSituation : RootSituation
    {
        public Sim Alien;
        public Sim Abductee;
        private CarUFO mUFO;

        private AlienAbductionSituation()
        {
        }

        private AlienAbductionSituation(Lot lot, Sim alien, Sim abductee, CarUFO ufo)
            : base(lot)
        {
            alien.AssignRole(this);
            Alien = alien;
            Abductee = abductee;
            mUFO = ufo;
            SetState(new Abduct(this));
        }

        public static AlienAbductionSituation Create(Lot lot)
        {
            if (lot == null)
            {
                return null;
            }

            Sim abductee = PickAbductee(lot);
            if (abductee == null)
            {
                return null;
            }

            List<SimDescription> aliens = AlienUtils.GetValidAlienVisitors();
            if ((aliens == null) || (aliens.Count == 0))
            {
                return null;
            }

            // The alien appears off-screen on the lot farthest away, as aliens who visit do.
            Lot startLot = LotManager.GetFarthestLot(lot);
            if (startLot == null)
            {
                return null;
            }
            Sim alien = RandomUtil.GetRandomObjectFromList(aliens).InstantiateOffScreen(startLot);
            if (alien == null)
            {
                return null;
            }

            CarUFO ufo = GetUFO(alien);
            if (ufo == null)
            {
                Sim.MakeSimGoHome(alien, false);
                return null;
            }

            return new AlienAbductionSituation(lot, alien, abductee, ufo);
        }

        // A Sim of the lot's household who is on the lot, awake, older than a child and not an
        // alien, picked at random.
        private static Sim PickAbductee(Lot lot)
        {
            Household household = lot.Household;
            if (household == null)
            {
                return null;
            }

            List<Sim> candidates = new List<Sim>();
            foreach (SimDescription desc in household.SimDescriptions)
            {
                Sim sim = desc.CreatedSim;
                if ((sim != null) && (sim.LotCurrent == lot) && desc.TeenOrAbove && !desc.IsAlien && !sim.IsSleeping)
                {
                    candidates.Add(sim);
                }
            }
            return (candidates.Count > 0) ? RandomUtil.GetRandomObjectFromList(candidates) : null;
        }

        // The alien's own UFO from its inventory, or a new one put there. The abduction puts the
        // UFO back into the inventory when it lands.
        private static CarUFO GetUFO(Sim alien)
        {
            CarUFO ufo = alien.Inventory.Find<CarUFO>();
            if (ufo != null)
            {
                return ufo;
            }

            ufo = GlobalFunctions.CreateObjectOutOfWorld("vehicleUFO", ProductVersion.EP8) as CarUFO;
            if ((ufo != null) && !alien.Inventory.TryToAdd(ufo))
            {
                ufo.Destroy();
                ufo = null;
            }
            return ufo;
        }

        protected override void OnParticipantDeleted(Sim participant)
        {
            if ((participant == Alien) || (participant == Abductee))
            {
                Finish();
            }
        }

        // The alien drops its role and goes home; the situation ends.
        public void Finish()
        {
            if (Alien != null)
            {
                Alien.RemoveRole(this);
                if (Alien.SimDescription != null)
                {
                    Sim.MakeSimGoHome(Alien, false, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior));
                }
            }
            Exit();
        }

        private class Abduct : ChildSituation<AlienAbductionSituation>
        {
            private Abduct()
            {
            }

            public Abduct(AlienAbductionSituation parent)
                : base(parent)
            {
            }

            public override void Init(AlienAbductionSituation parent)
            {
                // Naming the Sim to take before the interaction runs makes it an NPC abduction:
                // the victim is kept for kAbductionLength minutes and reacts when set down.
                CarUFO.AbductSimA abduct = ForceSituationSpecificInteraction(parent.mUFO, parent.Alien, CarUFO.AbductSimA.Singleton, null, OnDone, OnDone, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior)) as CarUFO.AbductSimA;
                if (abduct == null)
                {
                    parent.Finish();
                    return;
                }
                abduct.SimToAbduct = parent.Abductee;
            }

            private void OnDone(Sim actor, float x)
            {
                Parent.Finish();
            }
        }
    }
}
