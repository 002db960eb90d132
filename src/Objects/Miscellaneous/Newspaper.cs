using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Objects.Miscellaneous
{
	/// <summary>
	/// The day's paper (the paper boy's, the mail's): read, or searched for a job in its listings, the careers at the
	/// workplaces and the active careers as the computer lists them. A newer paper on the lot makes it old, as does the
	/// trash can it is found in; a dog may be asked to bring it in.
	/// </summary>
	public class Newspaper : GameObject, INewspaper
	{
		private const string sLocalizationKey = "Gameplay/Objects/Miscellaneous/Newspaper";

		[Tunable, TunableComment("Range: sim minutes.  Description: How long a sim reads the paper.")]
		public static float kReadLength = 30f;

		private bool mIsOld;

		public bool IsOld
		{
			get { return mIsOld; }
		}

		internal static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
		}

		public override void OnStartup()
		{
			base.OnStartup();
			AddInteraction(Read.Singleton);
			AddInteraction(FindJob.Singleton);
			AddInventoryInteraction(FindJob.Singleton);
			// The lot's latest paper is this one; the one before it is old news.
			Lot lot = LotCurrent;
			if (lot != null && !lot.IsWorldLot)
			{
				if (lot.LatestNewspaper != null && lot.LatestNewspaper != this)
				{
					lot.LatestNewspaper.MakeOld();
				}
				lot.LatestNewspaper = this;
			}
		}

		public void MakeOld()
		{
			mIsOld = true;
		}

		public InteractionInstance GetReadInteraction(Sim s)
		{
			return Read.Singleton.CreateInstance(this, s, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);
		}

		public void SetFromReadSomethingInInventory()
		{
			AddInventoryInteraction(Read.Singleton);
		}

		public void PushBringInNewspaper(Sim dog, Sim simToBringNewspaperTo, InteractionPriority priority, bool autonomous, bool cancellableByPlayer)
		{
			BringInNewspaper bring = BringInNewspaper.Singleton.CreateInstance(this, dog, priority, autonomous, cancellableByPlayer) as BringInNewspaper;
			bring.mSimToBringNewspaperTo = simToBringNewspaperTo;
			dog.InteractionQueue.Add(bring);
		}

		/// <summary>
		/// Reads the paper; one read from the world goes into the reader's inventory after, to be read again there.
		/// </summary>
		public class Read : Interaction<Sim, Newspaper>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				bool inInventory = Actor.Inventory.Contains(Target);
				if (!inInventory && !Actor.RouteToObjectRadius(Target, 0.7f))
				{
					return false;
				}
				StandardEntry();
				BeginCommodityUpdates();
				bool succeeded = DoTimedLoop(kReadLength);
				EndCommodityUpdates(succeeded);
				StandardExit();
				if (!inInventory && Actor.Inventory.TryToAdd(Target))
				{
					Target.SetFromReadSomethingInInventory();
				}
				return succeeded;
			}

			private sealed class Definition : InteractionDefinition<Sim, Newspaper, Read>
			{
				protected override string GetInteractionName(Sim actor, Newspaper target, InteractionObjectPair iop)
				{
					return LocalizeString("Read");
				}

				protected override bool Test(Sim a, Newspaper target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return a.SimDescription.ChildOrAbove && !a.IsPet && (!target.InUse || target.IsActorUsingMe(a));
				}
			}
		}

		/// <summary>
		/// The paper's job listings: the careers at the workplaces, or the active careers, in the career selection.
		/// </summary>
		public class FindJob : Interaction<Sim, Newspaper>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				if (!Actor.Inventory.Contains(Target) && !Actor.RouteToObjectRadius(Target, 0.7f))
				{
					return false;
				}
				return Computer.ShowJobListings(Actor, Target.ObjectId, (InteractionDefinition as Definition).Active);
			}

			public sealed class Definition : InteractionDefinition<Sim, Newspaper, FindJob>
			{
				public bool Active;

				public Definition()
				{
				}

				public Definition(bool active)
				{
					Active = active;
				}

				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Newspaper target, List<InteractionObjectPair> results)
				{
					results.Add(new InteractionObjectPair(new Definition(false), target));
					results.Add(new InteractionObjectPair(new Definition(true), target));
				}

				protected override string GetInteractionName(Sim actor, Newspaper target, InteractionObjectPair iop)
				{
					return LocalizeString(Active ? "FindActiveJob" : "FindJob");
				}

				protected override bool Test(Sim a, Newspaper target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return !isAutonomous && a.SimDescription.TeenOrAbove && !a.IsPet && (!target.InUse || target.IsActorUsingMe(a));
				}
			}
		}

		/// <summary>
		/// A dog, asked, fetches the paper and brings it to the sim, who takes it into the inventory.
		/// </summary>
		public class BringInNewspaper : Interaction<Sim, Newspaper>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			internal Sim mSimToBringNewspaperTo;

			protected override bool Run()
			{
				if (mSimToBringNewspaperTo == null || Target.InInventory || !Actor.RouteToObjectRadius(Target, 0.5f))
				{
					return false;
				}
				StandardEntry();
				bool brought = Actor.RouteToObjectRadius(mSimToBringNewspaperTo, 1f) && mSimToBringNewspaperTo.Inventory.TryToAdd(Target);
				StandardExit();
				return brought;
			}

			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, Newspaper, BringInNewspaper>
			{
				protected override string GetInteractionName(Sim actor, Newspaper target, InteractionObjectPair iop)
				{
					return LocalizeString("BringInNewspaper");
				}

				protected override bool Test(Sim a, Newspaper target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return a.IsPet;
				}
			}
		}
	}
}
