/*
 * Offers a Sim one menu entry for each career hosted at a rabbit hole: either to join that career,
 * or to move an existing job in the same career to this location. The Sim is hired on arrival.
 * AddInteractions walks the rabbit hole's CareerLocations and builds a separate Definition for
 * each eligible location, holding the localized label and the career's Guid. Test and InRabbitHole
 * each look the location up again by that Guid through GetCareerLocation. If the location is gone
 * by then, either step returns false. Before routing in, the Sim changes into formal wear unless
 * swimming.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using static Sims3.SimIFace.Route;
using Sims3.Gameplay.ActorSystems;

namespace Sims3.Gameplay.Careers
{
	public class GetJobInRabbitHole : Abstracts.RabbitHole.ModalDialogRabbitHoleInteraction<Abstracts.RabbitHole>
	{
		private const string sLocalizationKey = "Gameplay/Careers/GetJobInRabbitHole";
		/// <summary>
		/// Parameterless template. AddInteractions returns per-location Definitions, and only those
		/// carry a label and a CareerGuid.
		/// </summary>
		public static readonly InteractionDefinition Singleton = new Definition();
        private sealed class Definition : InteractionDefinition<Sim, Abstracts.RabbitHole, GetJobInRabbitHole>
        {
            /// <summary>
            /// Key into the rabbit hole's CareerLocations, cast to ulong for the lookup in both
            /// Test and InRabbitHole.
            /// </summary>
            public OccupationNames CareerGuid;

            /// <summary>
            /// Already-localized label that GetInteractionName returns unchanged; empty when the
            /// parameterless constructor is used.
            /// </summary>
            private string mName = string.Empty;

            public Definition()
            { }
            /// <summary>
            /// Keeps only the label and the career Guid, not the CareerLocation itself, so later
            /// steps must find the location again by Guid.
            /// </summary>
            public Definition(string s, CareerLocation careerLoc)
            {
                mName = s;
                Sims3.Gameplay.Careers.Career career = careerLoc.Career;
                CareerGuid = career.Guid;
            }

            protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Abstracts.RabbitHole target, List<InteractionObjectPair> results)
            {
                // With no actor, nothing is added and results is left as it was.
                if (actor == null)
                {
                    return;
                }
                using (Dictionary<ulong, CareerLocation>.ValueCollection.Enumerator enumerator = target.CareerLocations.Values.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        CareerLocation careerLocation = enumerator.Current;
                        // Join offer: the Sim has no occupation, or its occupation is neither at
                        // this location nor the same career. Example: a Sim in the same career at
                        // another building fails this test and gets the transfer entry below. A
                        // Sim already at this exact location gets no entry from either branch.
                        if (actor.Occupation == null || (actor.Occupation.CareerLoc != careerLocation && actor.Occupation.Guid != careerLocation.Career.Guid))
                        {
                            // The label key is "JoinCareer" followed by the career Guid's enum
                            // name, with the career Name as its argument, so each career needs its
                            // own localized string.
                            results.Add(new InteractionObjectPair(new Definition(GetJobInRabbitHole.LocalizeString(actor.IsFemale, "JoinCareer" + careerLocation.Career.Guid.ToString(), new object[]
					{
						careerLocation.Career.Name
					}), careerLocation), target));
                        }
                        else if (actor.Occupation.CareerLoc != careerLocation && actor.Occupation.Guid == careerLocation.Career.Guid)
                        {
                            // The transfer label takes no arguments. The Definition still points
                            // at this location, so InRabbitHole hires the Sim here.
                            results.Add(new InteractionObjectPair(new Definition(GetJobInRabbitHole.LocalizeString(actor.IsFemale, "TransferJob", new object[0]), careerLocation), target));
                        }
                    }
                }
            }

					protected override string GetInteractionName(Sim a, Abstracts.RabbitHole target, InteractionObjectPair interaction)
					{
						return this.mName;
					}

			/// <summary>
			/// Each failing check returns false without assigning greyedOutTooltipCallback.
			/// </summary>
			protected override bool Test(Sim a, Abstracts.RabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				SimDescription simDescription = a.SimDescription;
				if (simDescription.IsEnrolledInBoardingSchool())
				{
					return false;
				}
				CareerLocation careerLocation = GetJobInRabbitHole.GetCareerLocation(target, this.CareerGuid);
				if (careerLocation == null)
				{
					return false;
				}
				Career career = careerLocation.Career;
				// School careers skip the job checks. An elementary school accepts only a child
				// not yet in a school, a high school only a teen not yet in a school, and any
				// other School subtype is refused.
				if (career is School)
				{
					if (career is SchoolElementary)
					{
						return simDescription.Child && a.School == null;
					}
					return career is SchoolHigh && simDescription.Teen && a.School == null;
				}
				else
				{
					GreyedOutTooltipCallback newlyHiredCantApplyForMyCareer = InteractionInstance.CreateTooltipCallback("NOT USED");
					// The Sim is ruled out if the career itself refuses, if the career's age test
					// fails, or if a teen's afterschool activities conflict with the job.
					if (!career.CanAcceptCareer(a.ObjectId, ref newlyHiredCantApplyForMyCareer))
					{
						return false;
					}
					if (careerLocation == null || !career.CareerAgeTest(simDescription))
					{
						return false;
					}
					if (simDescription.Teen && AfterschoolActivity.DoesJobConflictWithActivities(a, career))
					{
						return false;
					}
					Career occupationAsCareer = a.OccupationAsCareer;
					// Refuses the job the Sim already holds at this location. A Sim whose
					// occupation is not a Career passes.
					return occupationAsCareer == null || occupationAsCareer.CareerLoc != careerLocation;
				}
			}
        }

		/// <summary>
		/// Prefixes the name with this class's localization namespace and a colon, and passes the
		/// gender flag for gendered text.
		/// </summary>
		private static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, "Gameplay/Careers/GetJobInRabbitHole:" + name, parameters);
		}

		/// <summary>
		/// Returns null when the rabbit hole has no location under that Guid, because TryGetValue
		/// leaves its out value at default.
		/// </summary>
		private static CareerLocation GetCareerLocation(Abstracts.RabbitHole rabbitHole, OccupationNames careerGuid)
		{
			CareerLocation result;
			rabbitHole.CareerLocations.TryGetValue((ulong)careerGuid, out result);
			return result;
		}

			protected override bool RouteNearEntranceAndIntoBuilding(bool canUseCar, RouteMetaType routeMetaType)
			{
				Posture posture = Actor.Posture;
				// The outfit change is skipped while the Sim is swimming; the base routing runs
				// either way.
				if (!(posture is SwimmingInPool))
				{
					Actor.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.GoingToRabbitHole, OutfitCategories.Formalwear);
				}
				return base.RouteNearEntranceAndIntoBuilding(canUseCar, routeMetaType);
			}

			protected override bool InRabbitHole()
			{
				CareerLocation careerLocation = GetJobInRabbitHole.GetCareerLocation(Target, (InteractionDefinition as Definition).CareerGuid);
				if (careerLocation == null)
				{
					return false;
				}
				TryDisablingCameraFollow(Actor);
				// Hires the Sim at the looked-up location and reports success. A missing location
				// returns false above, without hiring.
				AcquireOccupationParameters parameters = new AcquireOccupationParameters(careerLocation, true, true);
				Actor.AcquireOccupation(parameters);
				return true;
			}
		}
}
