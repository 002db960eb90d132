/*
 * Supplies NPC dancers to bachelor parties by overriding the base Service hooks. The single
 * instance lives in sInstance. The constructor sets it only when the product check passes. Create
 * either builds the instance or runs PostLoadFixup on the existing one, and it destroys the
 * instance when the current world doesn't support the dancer service. For gender, suitability, how
 * many dancers are needed and which situation to start, the hooks ask the BachelorParty on the lot
 * and otherwise fall back to the base class. New dancers get a localized split name, fixed
 * description flags, every required trait and a random draw of optional traits.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Passport;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Situations;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Services
{
    public class Dancer : Service
    {
        /// <summary>
        /// GetNameForNewNpc splits the localized name string on this character to get the first
        /// name and the last name.
        /// </summary>
        const char kNameSeparator = '/';

        [Tunable]
        static ServiceTuning kServiceTuning = new ServiceTuning();

        /// <summary>
        /// SetTraits adds every entry here before any optional trait, without calling CanAddTrait
        /// first.
        /// </summary>
        [Tunable, TunableComment("Range:  TraitNames[]  Description:  Traits that the dancer must have. Five at most")]
        static TraitNames[] kRequiredTraits = new TraitNames[] { TraitNames.Flirty, TraitNames.PartyAnimal };

        /// <summary>
        /// SetTraits copies and shuffles this pool, then draws from it. Any trait that CanAddTrait
        /// rejects is dropped from the copy.
        /// </summary>
        [Tunable, TunableComment("Range:  TraitNames[]  Description:  Traits that the dancer might have")]
        static TraitNames[] kOptionalTraits = new TraitNames[] { TraitNames.GreatKisser, TraitNames.Kleptomaniac, TraitNames.Athletic, TraitNames.Charismatic, TraitNames.Childish, TraitNames.Clumsy, TraitNames.Diva, TraitNames.Friendly, TraitNames.Mooch, TraitNames.Schmoozer };

        /// <summary>
        /// SetTraits keeps drawing from the shuffled pool until exactly this many optional traits
        /// have been added.
        /// </summary>
        [Tunable, TunableComment("Range:  0 - 5  Description:  The number of optional traits to grant")]
        static int kNumberOfOptionalTraits = 2;
        
        protected override ServiceTuning Tuning
        { get { return kServiceTuning; } }

        /// <summary>
        /// The constructor sets this and DestroyDancer clears it. Create reads it to decide between
        /// building a new instance and fixing up the existing one.
        /// </summary>
        static Dancer sInstance = null;
        public static Dancer Instance
        {
            get { return sInstance; }
        }

        /// <summary>
        /// Create the dancer the game uses.
        /// </summary>
        public Dancer()
        {
            // When the check fails, the object is still constructed but isn't registered, so
            // Instance stays null.
            if (!GameUtils.IsInstalled(ProductVersion.EP4))
            {
                sInstance = null;
            }
            else
            {
                sInstance = this;
            }
        }

        /// <summary>
        /// Create a new dancer iff there isn't one already.
        /// If there is one it will fixup the persisted data
        /// </summary>
        public static void Create()
        {
            // In a world where the dancer service isn't valid, any existing instance is torn down
            // instead of being created or fixed up.
            if (ServiceNPCSpecifications.ValidForCurrentWorld(ServiceType.Dancer))
            {
                if (sInstance == null)
                {
                    // The result isn't kept because the constructor stores itself in sInstance.
                    new Dancer();
                }
                else
                {
                    // An existing instance is kept and repaired by PostLoadFixup rather than
                    // replaced.
                    sInstance.PostLoadFixup();
                }
            }
            else
            {
                DestroyDancer();
            }
        }

        /// <summary>
        /// Destroy the dancer
        /// </summary>
        public static void Destroy()
        {
            DestroyDancer();
        }

        /// <summary>
        /// Actually do the destruction
        /// </summary>
        static void DestroyDancer()
        {
            Service.Destroy(sInstance);
            // Clearing the field means the next Create builds a fresh dancer instead of fixing up
            // the destroyed one.
            sInstance = null;
        }

        public override ServiceType ServiceType
        {
            get { return ServiceType.Dancer; }
        }

        /// <summary>
        /// Get a gender
        /// </summary>
        protected override CASAgeGenderFlags GetGenderForNewNpc(Lot lot)
        {
            if (lot != null)
            {
                // The first BachelorParty whose Lot matches decides the gender. With a null lot or
                // no matching party, the base choice is used.
                foreach (BachelorParty situation in Situation.GetSituations<BachelorParty>())
                {
                    if (situation.Lot == lot)
                    {
                        return situation.GetGenderForDancer();
                    }
                }
            }

            return base.GetGenderForNewNpc(lot);
        }

        /// <summary>
        /// Get a first and last name
        /// </summary>
        protected override void GetNameForNewNpc(bool isMale, WorldName homeWorld, out string firstName, out string lastName)
        {
            string name = Localization.LocalizeString(isMale ? "Gameplay/Services/Dancer:NameMale" : "Gameplay/Services/Dancer:NameFemale");
            // The localized text must contain the separator, because index 1 is read
            // unconditionally. For example, "A/B" gives firstName "A" and lastName "B".
            string[] nameSplit = name.Split(kNameSeparator);

            firstName = nameSplit[0];
            lastName = nameSplit[1];
        }

        /// <summary>
        /// Is this sim ok to be assigned to the lot?
        /// </summary>
        protected override bool CanSimBeAssignedToLot(SimDescription simDescription, Lot lot)
        {
            if (lot != null)
            {
                // The matching bachelor party alone decides suitability, in the same way as the
                // gender choice.
                foreach (BachelorParty situation in Situation.GetSituations<BachelorParty>())
                {
                    if (situation.Lot == lot)
                    {
                        return situation.IsDancerAppropriate(simDescription);
                    }
                }
            }

            return base.CanSimBeAssignedToLot(simDescription, lot);
        }

        /// <summary>
        /// Should a dancer be assigned to the lot
        /// </summary>
        protected override bool NeedsAssignment(Lot lot)
        {
            // Example: with 2 dancers requested and 1 already assigned, 2 > 1 is true and another
            // is assigned. Once 2 are assigned, it returns false.
            return BachelorParty.GetNumberOfDancersRequested(lot) > NumSimsAssignedToLot(lot);
        }

        /// <summary>
        /// Create the dancer situation and send the dancer
        /// </summary>
        protected override ServiceSituation InternalCreateSituation(Lot lot, Sim worker, int cost, ObjectGuid requestingSim)
        {
            // The bachelor party builds the situation that sends this worker to the lot. The cost
            // and the requesting sim play no part here.
            return BachelorParty.CreateDancerServiceSituation(lot, this, worker);
        }

        /// <summary>
        /// Set the properties on the sim description
        /// </summary>
        protected override void SetServiceNPCProperties(SimDescription simDescription)
        {
            simDescription.MotivesDontDecay = true;
            simDescription.CanBeKilledOnJob = true;
            simDescription.Marryable = true;
            simDescription.CanStartFires = true;
            simDescription.Contactable = true;
        }

        /// <summary>
        /// Set the traits
        /// </summary>
        protected override void SetTraits(SimDescription simDescription)
        {
            TraitManager tm = simDescription.TraitManager;
            foreach (TraitNames trait in kRequiredTraits)
            {
                // Required traits go in first, so they are already present when CanAddTrait judges
                // the optional ones.
                tm.AddElement(trait);
            }

            // A copy is made so that shuffling and removing entries leave the tunable array
            // untouched.
            List<TraitNames> optionalTraits = new List<TraitNames>(kOptionalTraits);
            RandomUtil.RandomizeListOfObjects(optionalTraits);
            // i advances only when a trait is added. A rejected trait is removed, which shifts the
            // next candidate into slot i. Example: pool [A,B,C] with 2 wanted and B rejected: A is
            // added (i=1), B is removed, C moves to index 1 and is added (i=2).
            for (int i = 0; i < kNumberOfOptionalTraits; )
            {
                if (tm.CanAddTrait((ulong)optionalTraits[i]))
                {
                    tm.AddElement(optionalTraits[i]);
                    ++i;
                }
                else
                {
                    optionalTraits.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// A description of what this service person does
        /// </summary>
        public override string GetServiceTopic(Sim serviceSim)
        {
            // The same fixed, unlocalized text is returned whatever serviceSim is passed.
            return "Dancer Service";
        }
    }
}
