/*
 * A venue-scored meta interaction that sends a Sim to another lot and names the choice after the
 * lot or its venue type. Run first chooses clothing: formal wear when the definition carries a
 * sim-finder id, otherwise whatever the cocktail check decides. It then routes to the lot;
 * autonomous trips sometimes have car planning turned off. After a successful trip that has a
 * sim-finder id, the actor walks up to that Sim, queues a chat on them, and credits that Sim's
 * social networking skill.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.Hud;
namespace Sims3.Gameplay.Core
{
	public class GoToCommunityLot : Interaction<Sim, Lot>
	{
		public sealed class Definition : MetaInteractionScoredByVenue<Sim, Lot, GoToCommunityLot>
		{
			/// <summary>
			/// A SimDescription id. When it is non-zero, Run dresses the actor formally and, after
			/// arrival, seeks out that Sim.
			/// </summary>
			public ulong mSimFinderActorID;

			protected override string GetInteractionName(Sim actor, Lot target, InteractionObjectPair iop)
			{
				string name = target.Name;
				if (!string.IsNullOrEmpty(name))
				{
					return LocalizeString(actor.IsFemale, "VisitNamedLot", name);
				}
				// An unnamed lot uses a string for its venue type when one exists, and otherwise
				// falls back to the generic visit-lot string.
				string text = "Gameplay/Core/VisitCommunityLot:" + target.GetMetaAutonomyVenueType();
				if (Localization.HasLocalizationString(text))
				{
					return Localization.LocalizeString(actor.IsFemale, text);
				}
				return Localization.LocalizeString(actor.IsFemale, "Gameplay/Core/VisitLot:VisitLot");
			}

			protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				// The entry is hidden for the lot the Sim is already standing on.
				if (a.LotCurrent == target)
				{
					return false;
				}
				return true;
			}
		}

		public static readonly InteractionDefinition Singleton = new Definition();

		private const string sLocalizationKey = "Gameplay/Core/VisitCommunityLot";

		private static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, "Gameplay/Core/VisitCommunityLot:" + name, parameters);
		}

		protected override bool Run()
		{
			Definition definition = base.InteractionDefinition as Definition;
			if (definition != null && definition.mSimFinderActorID != 0)
			{
				// The first formal outfit is used, and only when the Sim is not already in the
				// formal category.
				if (base.Actor.CurrentOutfitCategory != OutfitCategories.Formal)
				{
					SimOutfit outfit = base.Actor.SimDescription.GetOutfit(OutfitCategories.Formal, 0);
					base.Actor.SwitchToOutfitWithHiding(OutfitCategories.Formal, outfit);
				}
			}
			else
			{
				Sim.SwitchToFormalOutfitIfCocktail(base.Actor, base.Target);
			}
			Route route = base.Actor.CreateRoute();
			// Only autonomous trips roll the car chance. A failed roll turns car planning off, and
			// a successful roll leaves the route's default options unchanged.
			if (base.Autonomous)
			{
				bool flag = RandomUtil.RandomChance(Lot.ChanceOfGoingToCommunityLotByCar);
				if (!flag)
				{
					route.SetOption(Route.RouteOption.EnablePlanningAsCar, flag);
				}
			}
			base.Target.PlanToLotEx(route);
			bool result = base.Actor.DoRoute(route);
			// This is checked whether or not the route succeeded, so go-home interactions are
			// dropped whenever the Sim ends up on the target lot.
			if (base.Actor.LotCurrent == base.Target)
			{
				Sim.RemoveGoHomeInteractions(base.Actor, toadInteraction: false);
			}
			// Meeting the sim-finder Sim needs a successful route and a Sim that currently exists.
			// Otherwise the trip result is returned with no social follow-up.
			if (result && definition != null && definition.mSimFinderActorID != 0)
			{
				SimDescription simDescription = SimDescription.Find(definition.mSimFinderActorID);
				if (simDescription != null && simDescription.CreatedSim != null)
				{
					SocialNetworkingSkill socialNetworkingSkill = simDescription.CreatedSim.SkillManager.GetElement(SkillNames.SocialNetworking) as SocialNetworkingSkill;
					if (socialNetworkingSkill != null)
					{
						// If the actor cannot reach social range, no chat is queued, but the met
						// count and points below are still credited. They go to the sought Sim's
						// skill, not the actor's.
						if (base.Actor.RouteToObjectRadius(simDescription.CreatedSim, base.Actor.GetSocialRadiusWith(simDescription.CreatedSim)))
						{
							InteractionPriority priority = new InteractionPriority(InteractionPriorityLevel.Zero, 0f);
							InteractionInstance currentInteraction = simDescription.CreatedSim.CurrentInteraction;
							if (currentInteraction != null)
							{
								priority = currentInteraction.GetPriority();
							}
							// The chat is placed just above the other Sim's current work. A
							// current priority value of 3 gives CriticalNPCBehavior with value 4.
							// No interaction, or a Zero-level priority, gives value 1.
							InteractionPriority priority2 = new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior, (priority.Level != InteractionPriorityLevel.Zero) ? (priority.Value + 1) : 1f);
							// AddNext puts the chat next in the other Sim's queue, with the actor
							// as the one who starts it.
							simDescription.CreatedSim.InteractionQueue.AddNext(new SocialInteractionA.Definition("Chat", new string[0], null, false).CreateInstance(base.Actor, simDescription.CreatedSim, priority2, true, true));
						}
						socialNetworkingSkill.AddSimsMetViaSimFinderApp();
						socialNetworkingSkill.AddPoints(SocialNetworkingSkill.SimFinderSocialNetworkingSkill);
					}
				}
			}
			return result;
		}
	}
}
