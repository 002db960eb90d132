/*
 * Sends a Sim who holds a career to the rabbit hole where that career is located, as a working
 * interaction that blocks socializing on the way. The Definition's Test admits a Sim only when its
 * current Career is registered here at its own CareerLocation, the day is not a special work day,
 * and the Sim is allowed or expected to work. Otherwise Test may supply a tooltip explaining why.
 * Routing reserves a vehicle the player chose through the Definition, handles the clothing change
 * and tells the visit situation the Sim is leaving. It then routes with the GoRabbitHole meta
 * type, whatever meta type was passed in. The tone text and tone description come from fixed
 * strings, and the icon comes from the InteractionIconKey field.
 */
using System;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using static Sims3.SimIFace.Route;
using Sims3.UI;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Pools;

namespace Sims3.Gameplay.Careers
{
    public class GoToPassportEventInRabbitHole : Abstracts.RabbitHole.RabbitHoleInteraction<Sim, Abstracts.RabbitHole>, IPreventSocialization, IAutoGameSpeedRabbitHoleInteraction, ICountsAsWorking
    {
        private const string sLocalizationKey = "Gameplay/Passport/GoToPassportEventInRabbitHole";
        /// <summary>
        /// Looks the name up under the Passport localization namespace, with no gender flag.
        /// </summary>
        public static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString("Gameplay/Passport/GoToPassportEventInRabbitHole:" + name, parameters);
        }

        public static int NumSuccess = 0;
        public static int NumFail = 0;

        public Career mCareer;

        public static readonly InteractionDefinition Singleton = new Definition();
        internal sealed class Definition : MetaInteractionDefinition<Sim, Abstracts.RabbitHole, GoToPassportEventInRabbitHole>
        {
            
            public Definition()
            {
            }
            /// <summary>
            /// Set only through the one-argument constructor. The Singleton leaves it null, so
            /// routing reserves no vehicle.
            /// </summary>
            public Vehicle PlayerChosenVehicle = null;
            public Definition(Vehicle playerChosenVehicle)
            {
                PlayerChosenVehicle = playerChosenVehicle;
            }

            protected override string GetInteractionName(Sim actor, Abstracts.RabbitHole target, InteractionObjectPair iop)
            {
                // The label comes from the rabbit hole itself, not from the career.
                return target.WorkInRabbitHoleName(actor);
            }

            protected override bool Test(Sim a, Abstracts.RabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                Career career = a.OccupationAsCareer;
                Abstracts.RabbitHole rabbitHole = target;
                if (career == null)
                {
                    return false;
                }                                
                // NPCs who are guests at a party are excluded; selectable Sims pass this check
                // even at a party.
                if (!a.IsSelectable && Party.IsGuestAtAParty(a))
                {
                    return false;
                }
                CareerLocation careerLocation;
                // The career must be listed here under its Guid, and that entry must be the Sim's
                // own location, so the same career at another rabbit hole fails.
                if (!rabbitHole.CareerLocations.TryGetValue((ulong)career.Guid, out careerLocation) || career.CareerLoc != careerLocation)
                {
                    return false;
                }
                bool flag = career.IsAllowedToWork() || career.ShouldBeAtWork();
                // A special work day rules the Sim out with no tooltip, before flag is read.
                if (career.SpecialWorkDay)
                {
                    return false;
                }
                if (!flag || career.DayLength == 0f)
                {
                    // The callback reads career only when it is shown. A zero-length day gives the
                    // ZeroDayLengthError text; otherwise the closed message shows the hours until
                    // work. Example: a career allowed to work but with DayLength 0 still fails
                    // here and shows the zero-length message.
                    greyedOutTooltipCallback = delegate
                    {
                        if (career.DayLength == 0f)
                        {
                            return GoToPassportEventInRabbitHole.LocalizeString("ZeroDayLengthError", new object[0]);
                        }
                        return Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Careers/WorkInRabbitHole:Closed", new object[]
						{
							career.GetHoursUntilWorkStringRaw()
						});
                    };
                    return false;
                }
                // Autonomous runs by selectable Sims are refused while the carpool is still due:
                // the level has one, it is enabled, and at least kHoursBeforeStartCarpoolArrives
                // remain. The comparison is >=, so being exactly at that threshold is still
                // refused.
                if (isAutonomous && a.IsSelectable && career.CurLevel.HasCarpool && career.CarpoolEnabled && career.HoursUntilWork >= Career.kHoursBeforeStartCarpoolArrives)
                {
                    return false;
                }
                return true;
            }
        }

        public bool SocializationAllowed(Sim simA, Sim simB)
        {
            return SocialInteraction.SocializationAllowedCommonTest(simA, simB);
        }

        public string GreyedOutTooltipText(Sim simA, Sim simB)
        {
            // The tooltip names simB, using simB's gender and SimDescription for the text.
            string name = "Gameplay/Socializing/SocialInteractionA:CannotSocializeWhileGoingToWork";


            return Localization.LocalizeString(simB.IsFemale, name, new object[]
			{
				simB.SimDescription
			});
        }

        public override bool IsWorkingInCareerInteraction
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// GetIconKey returns this as it is. No code in this class assigns it, so it stays at the
        /// default key unless set from outside.
        /// </summary>
        public ThumbnailKey InteractionIconKey;

        public MotiveDelta mFunMotiveDelta;

        public override string DefaultToneText
        {
            get
            {
                return Sims3.Gameplay.Utilities.Localization.LocalizeString("Ui/Caption/HUD/InteractionQueue/Tones:NeutralText", new object[0]);
            }
        }

        public override string DefaultToneDescription
        {
            get
            {
                return Sims3.Gameplay.Utilities.Localization.LocalizeString("Ui/Caption/HUD/InteractionQueue/Tones:NeutralDescription", new object[0]);
            }
        }


        public override ThumbnailKey GetIconKey()
        {
            return InteractionIconKey;
        }

        protected override bool RouteNearEntranceAndIntoBuilding(bool canUseCar, RouteMetaType routeMetaType)
        {
            // The as-cast gives null for any other definition type, which skips the vehicle
            // reservation.
            Definition definition = InteractionDefinition as GoToPassportEventInRabbitHole.Definition;
            if (definition != null && definition.PlayerChosenVehicle != null)
            {
                Actor.SetReservedVehicle(definition.PlayerChosenVehicle);



            }

            DateAndTime currentTime = SimClock.CurrentTime();


            OutfitCategories outfit;
            // A standing Sim changes clothes on the spot with a spin. A Sim in another posture on
            // a different lot records the work outfit to wear when routing off the lot instead. A
            // Sim in another posture on the same lot keeps its outfit.
            if (Actor.Posture == Actor.Standing)
            {
                Actor.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.GoingToWork);
            }
            else
            {
                if (Actor.LotCurrent != Target.LotCurrent)
                {
                    Actor.GetOutfitForClothingChange(Sim.ClothesChangeReason.GoingToWork, out outfit);
                    Actor.OutfitCategoryToUseForRoutingOffLot = outfit;
                }
            }

            // Detaches the Sim from any visit before leaving, whichever clothing branch ran.
            VisitSituation.OnSimLeavingLot(Actor);


            // The incoming routeMetaType is replaced by GoRabbitHole.
            bool result = base.RouteNearEntranceAndIntoBuilding(canUseCar, RouteMetaType.GoRabbitHole);
            return result;
        }

        protected override bool BeforeEnteringRabbitHole()
        {
            return true;
        }

        public override void Cleanup()
        {

            base.Cleanup();
        }

        protected override bool InRabbitHole()
        {
            bool flag = false;

            return flag;
        }

        protected override bool AfterExitingRabbitHole()
        {

            bool flag = base.AfterExitingRabbitHole();


            return flag;
        }

        protected void LoopDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
        {

        }
    }
}
