/*
 * Makes a carryable basket object that holds babies: it hides each baby, parents it to a slot on
 * the basket and keeps it occupied with a hidden looping interaction. Later the babies are
 * detached, made visible again and marked for reset. PlaceBabiesFromBasket walks the list stored
 * by AddBabiesToBasket, so the add must come first. A two-person social jig subclass sits
 * alongside, and both types return false from content export.
 */
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Actors;


namespace Sims3.Gameplay.ActorSystems
{
	public class BabyBasket : GameObject, ICarryable
	{
		/// <summary>
		/// Stores the very list passed to AddBabiesToBasket, not a copy, and stays null until that
		/// method runs.
		/// </summary>
		public List<Sim> BabiesInBasket;
		public BabyBasketSocialJig mReservedJig = null;

		public BabyBasket()
		{
			mReservedJig = null;
		}

		/// <summary>
		/// Tears down the reserved jig, when one is set, before the basket itself goes away.
		/// </summary>
		public override void Destroy()
		{
			if (mReservedJig != null)
			{
				mReservedJig.Destroy();
			}
			base.Destroy();
		}

		public class InBabyBasket : Interaction<Sim, BabyBasket>
		{
			public bool ExitBabyBasket;

			public override void ConfigureInteraction()
			{
				Hidden = true;
				base.ConfigureInteraction();
			}

			/// <summary>
			/// Sleeps 10 between checks and returns only once something outside this loop sets
			/// ExitBabyBasket to true.
			/// </summary>
			protected override bool Run()
			{
				while (!ExitBabyBasket)
				{
					Simulator.Sleep(10);
				}
				return true;
			}

			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, BabyBasket, InBabyBasket>, IOverridesAgeTests
			{
				protected override string GetInteractionName(Sim a, BabyBasket target, InteractionObjectPair interaction)
				{
					return "### InBabyBasket";
				}

				protected override bool Test(Sim a, BabyBasket target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				public SpecialCaseAgeTests GetSpecialCaseAgeTests()
				{
					return SpecialCaseAgeTests.None;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();
		}

		public float CarryRouteToObjectRadius
		{
			get
			{
				return 0.7f;
			}
		}

		public string CarryModelName
		{
			get
			{
				return "babyBasket";
			}
		}

		public void AddBabiesToBasket(List<Sim> babies)
		{
			BabiesInBasket = babies;
			// Each baby becomes invisible at once, is attached to the basket's slot and gets the
			// hidden interaction queued at ESRB priority.
			foreach (Sim sim in babies)
			{
				sim.SetOpacity(0f, 0f);
				Sims3.SimIFace.Slots.AttachToSlot(sim.ObjectId, ObjectId, 0xA820F8A6u, false);
				sim.InteractionQueue.Add(InBabyBasket.Singleton.CreateInstance(this, sim, new InteractionPriority(InteractionPriorityLevel.ESRB), false, false));
			}
		}

		/// <summary>
		/// Returning false declines exporting this object's content.
		/// </summary>
		public override bool ExportContent(Sims3.SimIFace.CustomContent.ResKeyTable resKeyTable, Sims3.SimIFace.CustomContent.ObjectIdTable objIdTable, Sims3.SimIFace.IPropertyStreamWriter writer)
		{
			return false;
		}

		public void PlaceBabiesFromBasket()
		{
			// Undoes the attach and the hiding for each stored baby, then marks it for reset.
			foreach (Sim sim in BabiesInBasket)
			{
				sim.UnParent();
				sim.SetOpacity(1f, 0f);
				sim.SetObjectToReset();
			}
		}
	}
	public class BabyBasketSocialJig : SocialJigTwoPerson
	{
		public override bool ExportContent(Sims3.SimIFace.CustomContent.ResKeyTable resKeyTable, Sims3.SimIFace.CustomContent.ObjectIdTable objIdTable, Sims3.SimIFace.IPropertyStreamWriter writer)
		{
			return false;
		}
	}
}
