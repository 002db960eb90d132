using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Objects.Electronics
{
	/// <summary>
	/// The household's computer: a sim writes on it (the Writing skill), trades the stocks of StocksManager, looks for a
	/// job in the listings and works a hack for an opportunity. It breaks with use as an electrical object.
	/// </summary>
	public class Computer : GameObject, IComputer
	{
		private const string sLocalizationKey = "Gameplay/Objects/Electronics/Computer";

		[Tunable, TunableComment("Electrical breakage of the computer.")]
		public static RepairableComponent.Tuning kRepairableTuning = new RepairableComponent.Tuning();

		[Tunable, TunableComment("Range: skill points per sim minute.  Description: Writing skill gained while writing on the computer.")]
		public static float kWritingSkillGainRate = 1f;

		[Tunable, TunableComment("Range: skill points per sim minute.  Description: Hacking skill gained while hacking.")]
		public static float kHackingSkillGainRate = 1f;

		[Tunable, TunableComment("Range: sim minutes.  Description: How long a stock research or a hack takes.")]
		public static float kResearchAndHackLength = 60f;

		[Tunable, TunableComment("Range: shares.  Description: The number of shares the trade box offers first.")]
		public static int kDefaultSharesToTrade = 10;

		private ComputerGames mComputerGameType;
		private string mVideoType;

		public ComputerGames ComputerGameType
		{
			get { return mComputerGameType; }
			set { mComputerGameType = value; }
		}

		// What the screen plays; null when it is off.
		public string VideoType
		{
			get { return mVideoType; }
		}

		internal static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
		}

		public override void OnStartup()
		{
			base.OnStartup();
			AddComponent<RepairableComponent>(RepairableComponent.RepairableType.Electrical, kRepairableTuning);
			AddInteraction(WriteNovel.Singleton);
			AddInteraction(Study.Singleton);
			AddInteraction(TradeStocks.Singleton);
			AddInteraction(ResearchStocks.Singleton);
			AddInteraction(FindJob.Singleton);
			AddInteraction(OpportunityHack.Singleton);
		}

		public void StartVideo(string videoType)
		{
			mVideoType = videoType;
		}

		public void StopVideo()
		{
			mVideoType = null;
		}

		// A university student studies on the computer (StudyWith, with a laptop in the inventory).
		public InteractionInstance CreateStudyInteractionInstance(Sim actor, InteractionPriority priority, bool isAutonomus, bool cancellableByPlayer)
		{
			return Study.Singleton.CreateInstance(this, actor, priority, isAutonomus, cancellableByPlayer);
		}

		// Common test of every use: a computer that works, not taken by another sim.
		internal bool CanUse(Sim actor)
		{
			return (Repairable == null || !Repairable.Broken) && (!InUse || IsActorUsingMe(actor));
		}

		/// <summary>
		/// The common frame of a use: the sim goes to the computer, the screen plays the video, the body runs, the
		/// computer may break with the use.
		/// </summary>
		public abstract class ComputerInteraction : Interaction<Sim, Computer>
		{
			protected abstract string Video { get; }

			protected abstract bool Use();

			protected override bool Run()
			{
				if (!Actor.RouteToObjectRadius(Target, 0.7f) || !Target.CanUse(Actor))
				{
					return false;
				}
				StandardEntry();
				Target.StartVideo(Video);
				BeginCommodityUpdates();
				bool succeeded = Use();
				EndCommodityUpdates(succeeded);
				Target.StopVideo();
				if (Target.Repairable != null)
				{
					Target.Repairable.UpdateBreakage(Actor);
				}
				StandardExit();
				return succeeded;
			}
		}

		/// <summary>
		/// Writes on the sim's current novel, starting one when none is in progress, gaining Writing skill until the
		/// player stops it or the novel is done.
		/// </summary>
		public class WriteNovel : ComputerInteraction
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			private Writing mSkill;

			protected override string Video
			{
				get { return "Writing"; }
			}

			protected override bool Use()
			{
				mSkill = Actor.SkillManager.AddElement(SkillNames.Writing) as Writing;
				if (mSkill == null)
				{
					return false;
				}
				if (mSkill.CurrentWriting == null)
				{
					BookData.BookGenres genre = BookData.BookGenres.Fiction;
					string title = LocalizeString("NovelTitle", Actor, (mSkill.WrittenBookDataList != null ? mSkill.WrittenBookDataList.Count : 0) + 1);
					mSkill.AddWritingToDataList(title, mSkill.GetNumPagesForWriting(genre), genre, true, null);
				}
				mSkill.StartSkillGain(kWritingSkillGainRate);
				bool succeeded = DoLoop(ExitReason.Default, new InsideLoopFunction(Write), null);
				mSkill.StopSkillGain();
				return succeeded;
			}

			private void Write(StateMachineClient smc, LoopData loopData)
			{
				if (!mSkill.UpdateWritingProgress(loopData.mDeltaTime))
				{
					return;
				}
				WrittenBookData novel = mSkill.CurrentWriting;
				mSkill.SetFinalValues(novel);
				mSkill.WrittenBookDataList.Add(novel.Title, novel);
				mSkill.AddBookToRoyaltyAlarm(novel.Title, novel.Royalty);
				mSkill.ShowCompletedWritingDialog(novel);
				mSkill.CurrentWriting = null;
				Actor.AddExitReason(ExitReason.Finished);
			}

			private sealed class Definition : InteractionDefinition<Sim, Computer, WriteNovel>
			{
				protected override string GetInteractionName(Sim actor, Computer target, InteractionObjectPair iop)
				{
					return LocalizeString("WriteNovel");
				}

				protected override bool Test(Sim a, Computer target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return a.SimDescription.ChildOrAbove && target.CanUse(a);
				}
			}
		}

		/// <summary>
		/// A university student studies for the courses, as from a text book: for an hour, the tone (normal or hard, light
		/// when fatigued) multiplying the academic performance the study gives; the study is recorded as the student's.
		/// </summary>
		public class Study : ComputerInteraction
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			[Tunable, TunableComment("Range: sim minutes.  Description: How long a sim studies on the computer.")]
			public static float kTimeToSpendStudying = 60f;

			private AcademicStudyTone mDefaultTone;
			private bool mStudied;

			protected override string Video
			{
				get { return "Study"; }
			}

			public override void ConfigureInteraction()
			{
				mDefaultTone = new AcademicStudyTone("StudyLight", 0.8f);
				List<Tone> tones = new List<Tone> { new AcademicStudyTone("StudyNormal", 1f, true), new AcademicStudyTone("StudyHard", 1.2f, true) };
				SetAvailableTones(tones);
				CurrentTone = Actor.BuffManager.HasElement(BuffNames.StudyFatigue) ? null : tones[0];
			}

			protected override bool Use()
			{
				DoLoop(ExitReason.Default, new InsideLoopFunction(StudyLoop), null);
				AcademicCareer career = Actor.OccupationAsAcademicCareer;
				if (mStudied && career != null && career.DegreeInformation != null)
				{
					EventTracker.SendEvent(new AcademicEvent(EventTypeId.kStudied, Actor, career.DegreeInformation.AcademicDegreeName));
				}
				return mStudied;
			}

			// Each loop the current tone sets how much academic performance the study gives; the hour done, the study ends.
			private void StudyLoop(StateMachineClient smc, LoopData loopData)
			{
				AcademicStudyTone tone = CurrentTone as AcademicStudyTone ?? mDefaultTone;
				SetMotiveMultiplier(CommodityKind.AcademicPerformance, tone.GetToneMotiveMultiplier());
				if (loopData.mLifeTime > kTimeToSpendStudying)
				{
					mStudied = true;
					Actor.AddExitReason(ExitReason.Finished);
				}
			}

			private sealed class Definition : InteractionDefinition<Sim, Computer, Study>
			{
				protected override string GetInteractionName(Sim actor, Computer target, InteractionObjectPair iop)
				{
					return LocalizeString("Study");
				}

				protected override bool Test(Sim a, Computer target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return a.OccupationAsAcademicCareer != null && target.CanUse(a);
				}
			}
		}

		public enum StockTrade
		{
			Buy,
			Sell,
			SellAll,
			Research,
			Check
		}

		/// <summary>
		/// A trade through StocksManager: buying or selling shares of a discovered stock (the player types how many),
		/// selling the whole holding, researching one stock, or checking the household's stocks. The menu offers
		/// each discovered stock under Stocks.
		/// </summary>
		public class TradeStocks : ComputerInteraction
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			protected override string Video
			{
				get { return "Stocks"; }
			}

			protected override bool Use()
			{
				Definition definition = InteractionDefinition as Definition;
				StocksManager manager = StocksManager.Singleton;
				if (manager == null)
				{
					return false;
				}
				Household household = Actor.Household;
				switch (definition.Trade)
				{
					case StockTrade.Buy:
					case StockTrade.Sell:
						string text = StringInputDialog.Show(LocalizeString(definition.Trade + "Stocks", definition.Stock.name), LocalizeString("HowManyShares"), kDefaultSharesToTrade.ToString(), true);
						int shares;
						if (!int.TryParse(text, out shares) || shares <= 0)
						{
							return false;
						}
						if (definition.Trade == StockTrade.Buy)
						{
							manager.BuyStocks(household, definition.Stock, shares);
						}
						else
						{
							manager.SellStocks(household, definition.Stock, shares);
						}
						break;
					case StockTrade.SellAll:
						manager.SellAll(household, definition.Stock);
						break;
					case StockTrade.Research:
						if (!DoTimedLoop(kResearchAndHackLength))
						{
							return false;
						}
						manager.ResearchSingleStock(definition.Stock);
						break;
					case StockTrade.Check:
						manager.CheckStocks(household);
						break;
				}
				return true;
			}

			public sealed class Definition : InteractionDefinition<Sim, Computer, TradeStocks>
			{
				public StockTrade Trade = StockTrade.Check;
				public Stock Stock;

				public Definition()
				{
				}

				public Definition(StockTrade trade, Stock stock)
				{
					Trade = trade;
					Stock = stock;
				}

				public override string[] GetPath(bool isFemale)
				{
					if (Trade == StockTrade.Check)
					{
						return new string[] { LocalizeString("Stocks") };
					}
					return new string[] { LocalizeString("Stocks"), LocalizeString(Trade + "Stocks", "") };
				}

				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Computer target, List<InteractionObjectPair> results)
				{
					results.Add(new InteractionObjectPair(new Definition(StockTrade.Check, null), target));
					foreach (Stock stock in StocksManager.sStockList)
					{
						if (!stock.isDiscovered)
						{
							continue;
						}
						results.Add(new InteractionObjectPair(new Definition(StockTrade.Buy, stock), target));
						int shares;
						if (stock.shares.TryGetValue(actor.Household, out shares) && shares > 0)
						{
							results.Add(new InteractionObjectPair(new Definition(StockTrade.Sell, stock), target));
							results.Add(new InteractionObjectPair(new Definition(StockTrade.SellAll, stock), target));
						}
						if (!stock.isResearched)
						{
							results.Add(new InteractionObjectPair(new Definition(StockTrade.Research, stock), target));
						}
					}
				}

				protected override string GetInteractionName(Sim actor, Computer target, InteractionObjectPair iop)
				{
					if (Stock == null)
					{
						return LocalizeString("CheckStocks");
					}
					return LocalizeString(Trade + "Stocks", Stock.name);
				}

				protected override bool Test(Sim a, Computer target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return !isAutonomous && StocksManager.Singleton != null && a.SimDescription.TeenOrAbove && a.Household != null && target.CanUse(a);
				}
			}
		}

		/// <summary>
		/// Searches the market for a stock not yet discovered, each loop with StocksManager's odds, until one is found or
		/// the research time is up.
		/// </summary>
		public class ResearchStocks : ComputerInteraction
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			private bool mFound;

			protected override string Video
			{
				get { return "Stocks"; }
			}

			protected override bool Use()
			{
				DoLoop(ExitReason.Default, new InsideLoopFunction(Research), null);
				return mFound;
			}

			private void Research(StateMachineClient smc, LoopData loopData)
			{
				if (StocksManager.Singleton.ResearchNewStock())
				{
					mFound = true;
					Actor.AddExitReason(ExitReason.Finished);
				}
				else if (loopData.mLifeTime > kResearchAndHackLength)
				{
					Actor.AddExitReason(ExitReason.Finished);
				}
			}

			private sealed class Definition : InteractionDefinition<Sim, Computer, ResearchStocks>
			{
				public override string[] GetPath(bool isFemale)
				{
					return new string[] { LocalizeString("Stocks") };
				}

				protected override string GetInteractionName(Sim actor, Computer target, InteractionObjectPair iop)
				{
					return LocalizeString("ResearchNewStock");
				}

				protected override bool Test(Sim a, Computer target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return !isAutonomous && StocksManager.Singleton != null && a.SimDescription.TeenOrAbove && target.CanUse(a);
				}
			}
		}

		/// <summary>
		/// The job listings: the careers the sim can join at the town's workplaces, shown in the career selection,
		/// where the player picks one to join.
		/// </summary>
		public class FindJob : ComputerInteraction
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			protected override string Video
			{
				get { return "Jobs"; }
			}

			protected override bool Use()
			{
				return ShowJobListings(Actor, Target.ObjectId, (InteractionDefinition as Definition).Active);
			}

			// The listings of careers at the workplaces, and those of the active careers.
			public sealed class Definition : InteractionDefinition<Sim, Computer, FindJob>
			{
				public bool Active;

				public Definition()
				{
				}

				public Definition(bool active)
				{
					Active = active;
				}

				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Computer target, List<InteractionObjectPair> results)
				{
					results.Add(new InteractionObjectPair(new Definition(false), target));
					results.Add(new InteractionObjectPair(new Definition(true), target));
				}

				protected override string GetInteractionName(Sim actor, Computer target, InteractionObjectPair iop)
				{
					return LocalizeString(Active ? "FindActiveJob" : "FindJob");
				}

				protected override bool Test(Sim a, Computer target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return !isAutonomous && a.SimDescription.TeenOrAbove && target.CanUse(a);
				}
			}
		}

		// The listings shown in the career selection (the computer's and the newspaper's): the careers at the workplaces,
		// or the active careers; false when none is offered.
		public static bool ShowJobListings(Sim actor, ObjectGuid listingsObject, bool active)
		{
			if (active)
			{
				List<IOccupationEntry> activeCareers = ActiveJobListings(actor);
				if (activeCareers.Count == 0)
				{
					return false;
				}
				CareerSelectionModel.Singleton.ShowActiveCareerSelection(actor, listingsObject, activeCareers);
				return true;
			}
			Dictionary<OccupationNames, CareerLocation> careers = JobListings(actor);
			if (careers.Count == 0)
			{
				return false;
			}
			CareerSelectionModel.Singleton.ShowCareerSelection(actor, listingsObject, careers);
			return true;
		}

		// The careers offered in the listings: those the sim can accept, each at its closest workplace.
		public static Dictionary<OccupationNames, CareerLocation> JobListings(Sim actor)
		{
			Dictionary<OccupationNames, CareerLocation> careers = new Dictionary<OccupationNames, CareerLocation>();
			foreach (Career career in CareerManager.CareerList)
			{
				GreyedOutTooltipCallback callback = null;
				if (careers.ContainsKey(career.Guid) || (actor.Occupation != null && actor.Occupation.Guid == career.Guid) || !career.CanAcceptCareer(actor.ObjectId, ref callback))
				{
					continue;
				}
				CareerLocation location = Career.FindClosestCareerLocation(actor, career.Guid);
				if (location != null)
				{
					careers.Add(career.Guid, location);
				}
			}
			return careers;
		}

		// The active careers offered in the listings: those the code lets a sim join from the computer or the newspaper,
		// open in this town, that the sim can take.
		public static List<IOccupationEntry> ActiveJobListings(Sim actor)
		{
			List<IOccupationEntry> careers = new List<IOccupationEntry>();
			foreach (Occupation occupation in CareerManager.OccupationList)
			{
				ActiveCareer.ActiveCareer career = occupation as ActiveCareer.ActiveCareer;
				ActiveCareer.ActiveCareerStaticData data = career != null ? ActiveCareer.ActiveCareer.GetActiveCareerStaticData(career.Guid) : null;
				GreyedOutTooltipCallback callback = null;
				if (data != null && data.CanJoinCareerFromComputerOrNewspaper && career.IsActiveCareerAvailable()
					&& ActiveCareer.ActiveCareer.CanAddActiveCareer(actor.SimDescription, career.Guid) && career.CanAcceptCareer(actor.ObjectId, ref callback))
				{
					careers.Add(career);
				}
			}
			return careers;
		}

		/// <summary>
		/// Hacking for an opportunity that is completed by this interaction: the sim hacks, gaining Hacking skill, and
		/// the success completes the opportunity.
		/// </summary>
		public class OpportunityHack : ComputerInteraction
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			protected override string Video
			{
				get { return "Hacking"; }
			}

			protected override bool Use()
			{
				Actor.SkillManager.StartGainAndAddSkillIfNeeded(SkillNames.Hacking, kHackingSkillGainRate);
				bool succeeded = DoTimedLoop(kResearchAndHackLength);
				Actor.SkillManager.StopSkillGain(SkillNames.Hacking);
				return succeeded;
			}

			public sealed class Definition : InteractionDefinition<Sim, Computer, OpportunityHack>
			{
				protected override string GetInteractionName(Sim actor, Computer target, InteractionObjectPair iop)
				{
					return LocalizeString("OpportunityHack");
				}

				// Offered while the sim has an opportunity that this interaction completes.
				protected override bool Test(Sim a, Computer target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (isAutonomous || !target.CanUse(a) || a.OpportunityManager == null)
					{
						return false;
					}
					foreach (Opportunities.Opportunity opportunity in a.OpportunityManager.List)
					{
						Opportunities.Opportunity.OpportunitySharedData.InteractionCompleteEventInfo info = opportunity.CompletionEvent as Opportunities.Opportunity.OpportunitySharedData.InteractionCompleteEventInfo;
						if (info != null && info.mInteractionDefinitionType == typeof(Definition))
						{
							return true;
						}
					}
					return false;
				}
			}
		}
	}
}
