using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Sims3.SimIFace;
using System.Collections.Generic;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using ui = Sims3.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.UI;
using Enums = Sims3.SimIFace.Enums;
using Responder = Sims3.Gameplay.UI.Responder;

namespace Sims3.Gameplay.ActorSystems
{
	/// <summary>
	/// Abstract base for the posture a Sim holds. Lists of interactions are built lazily and are
	/// not persisted, so after a load they are rebuilt on first use.
	/// </summary>
	[Persistable]
	public abstract class Posture 
	{
		#region Fields

		/// <summary>
		/// Set by the state machine constructor overload and left null by the parameterless one.
		/// </summary>
		public StateMachineClient CurrentStateMachine;
		/// <summary>
		/// Satisfies falls back through this chain, so a posture also meets whatever conditions its
		/// previous postures met.
		/// </summary>
		public Posture PreviousPosture;
		[Persistable(false)]
		public CommodityInteractionMap CommodityInteractionMap;
		public bool HasBeenCanceled = false;
		[Persistable(false)]
		List<InteractionObjectPair> mInteractions;
		// The actual interactions instances of this posture that can be determined
		// at construction time (i.e. universal or something constructed with the
		// database).
		[Persistable(false)]
		List<InteractionDefinition> mSocialInteractionDefinitions;
		/// <summary>
		/// Cleared by the base Idle and replaced in GetNextPostureIdle whenever its animation list
		/// runs out.
		/// </summary>
		public IdleInstance CurrentIdleInstance;

		/// <summary>
		/// Reading this can run PopulateInteractions on first access.
		/// </summary>
		public List<InteractionObjectPair> Interactions 
		{
			get 
			{
				TryPopulateInteractionList();
				return mInteractions;
			}
		}

		protected abstract void PopulateInteractions();

		/// <summary>
		/// Appends one pair per social definition aimed at target; results is added to, never
		/// cleared.
		/// </summary>
		public void AddSocialInteractions(Sim target, List<InteractionObjectPair> results)
		{
			TryPopulateInteractionList();

			foreach(InteractionDefinition definition in mSocialInteractionDefinitions)
				results.Add(new InteractionObjectPair(definition, target));
		}

		/// <summary>
		/// Both lists are created before PopulateInteractions runs, so AddInteraction and
		/// AddSocialInteraction called from a subclass can append to them. mInteractions doubles as
		/// the "already populated" flag.
		/// </summary>
		void TryPopulateInteractionList()
		{
			// Lazy load the interaction list.
			// Don't do it in ctor since it uses gameplay systems that aren't
			// initialized yet.
			if(mInteractions == null)
			{
				mInteractions = new List<InteractionObjectPair>();

				mSocialInteractionDefinitions = new List<InteractionDefinition>();

				PopulateInteractions();
			}
		}

		public abstract IGameObject Container
		{
			get;
		}

		public abstract string Name
		{
			get;
		}

		public abstract bool PerformIdleLogic
		{
			get;
		}

		virtual public string StateMachineActorName
		{
			get
			{
				return "x";
			}
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Leaves CurrentStateMachine null.
		/// </summary>
		protected Posture()
		{
		}

		protected Posture(StateMachineClient smc)
			: this()
		{
			CurrentStateMachine = smc;
		}

		#endregion

		#region Implementations

		[Conditional("ENABLE_SACS_WEAK_REFERENCE_LISTS")]
		public static void DebugDump()
		{
		}

		#endregion

		public abstract float Satisfaction(CommodityKind condition, IGameObject target);

		public virtual float GetPostureMotiveDecayUpdate(float currentValue, CommodityKind commodity, float hoursPassed)
		{
			return 0;
		}

		public virtual void OnInteractionQueueEmpty()
		{
		}

		public abstract InteractionInstance GetStandingTransition();

		/// <summary>
		/// Defaults to the standing transition; CancelPosture queues whatever this returns.
		/// </summary>
		public virtual InteractionInstance GetCancelTransition()
		{
			return GetStandingTransition();
		}

		/// <summary>
		/// Base postures have no idle, so the current idle instance is dropped and nothing is
		/// bridged.
		/// </summary>
		public virtual BridgeOrigin Idle()
		{
			CurrentIdleInstance = null;
			return null;
		}

		public abstract Enums.ScriptPosture GetSacsPostureParameter();

		public abstract void Shoo(bool yield, List<Sim> shooedSims);

		public abstract Posture OnReset(IGameObject objectBeingReset);

		/// <summary>
		/// Keeps playing the current idle collection until it yields no more names, then asks the
		/// idle manager for a new collection. The loop only exits once a non-null collection name
		/// comes back, so this blocks if none ever does. The out values for balloon, axis and jazz
		/// graph are only filled when a new collection is chosen; while an existing one is
		/// continued they keep their defaults.
		/// </summary>
		public void GetNextPostureIdle(Sim sim, Enums.ScriptPosture scriptPosture, List<IdleInfo> idleInfoList, out string idleName, out object thoughtBalloon, out ThoughtBalloonAxis thoughtBalloonAxis, out bool customJazzGraph, out ProductVersion productVersion)
		{
			idleName = null;
			productVersion = ProductVersion.BaseGame;
			thoughtBalloon = null;
			thoughtBalloonAxis = ThoughtBalloonAxis.kNeutral;
			customJazzGraph = false;

			int memoryVariation = 0;
			if (CurrentIdleInstance != null)
			{
				idleName = CurrentIdleInstance.GetNextAnimationName();
				productVersion = CurrentIdleInstance.ProductVersion;
			}
			if (string.IsNullOrEmpty(idleName))
			{
				string idleCollectionName = null;

				while (idleCollectionName == null)
				{
					// keep trying until we get a valid idle collection name, which basically means
					// that game has been installed.  We shouldn't even get into the game unless
					// the game is present.
					idleCollectionName = sim.IdleManager.ChoosePostureIdle(scriptPosture, idleInfoList, out thoughtBalloon, out thoughtBalloonAxis, out customJazzGraph, out productVersion, out memoryVariation);
				}

				CurrentIdleInstance = new IdleInstance(idleCollectionName, productVersion, memoryVariation);

				idleName = CurrentIdleInstance.GetNextAnimationName();
			}
		}

		// INTERACTION INSTANCE(S) FILTERING FUNCTIONS ...
		public bool Satisfies(CommodityKind condition, IGameObject target)
		{
			// Any positive satisfaction counts; zero or negative does not.
			bool retValue = Satisfaction(condition, target) > 0.0f;

			// Recursion ends at the first posture with no PreviousPosture.
			retValue = retValue || ((PreviousPosture != null) && PreviousPosture.Satisfies(condition, target));

			return retValue;
		}

		public virtual bool Compatible(Posture currentPosture)
		{
			return false;
		}

		public virtual bool Implicit
		{
			get
			{
				return false;
			}
		}

		public virtual bool OverrideAllowIntersection
		{
			get
			{
				return false;
			}
		}

		public virtual bool HandToolAllowIntersection(IGameObject objectToIntersect, Matrix44 testMatrix, bool bThisObjectShifted)
		{
			return false;
		}

		public virtual bool OverrideFxSlots
		{
			get
			{
				return false;
			}
		}

		public virtual void ParentHeadlineFx(VisualEffect effect, Slot normalSlot)
		{
		}

		public virtual bool OverridePlumbBob
		{
			get
			{
				return false;
			}
		}

		public virtual bool ParentPlumbBob(PlumbBob plumbbob, Slot originalSlot, Vector3 originalOffset)
		{
			return false;
		}

		public virtual bool Satisfies(PreconditionOptions options, IGameObject target, CommodityKind requiredCheck)
		{
			// With no preconditions at all the interaction is treated as unsatisfied.
			if (options == null)
			{
				return false;
			}

			return options.Satisfies(this, target, requiredCheck);
		}

		public virtual float GetAutonomyScoreMultiplierForInteraction(Sim actor, IGameObject target, PosturePreconditionOptionsData options)
		{
			return 1f;
		}

		// This function calculates a transition interaction to take us from our current
		// situation (Sim and Posture) to the one specified in the interaction. This can
		// used in 3 different ways:
		// 1) If an interaction is invalid because of its posture precondition, it can use
		//    this function to find a way to fix the posture precondition. For example, the
		//    interaction might be "sit at the ATM, craft mailbox". The shoo picks "sit at
		//    the ATM" right now because the interactions are unreachable (in the same room).
		//    This function finds a special posture transition interaction that gets us into
		//    the posture needed to do the interaction.
		// 2) The posture can provide a variant version of the interaction if it can find a
		//    reasonable alternative. For InSurfacePosture, we'll return a variant where you
		//    decide the surface you want to lie on after you do the interaction. This is done
		//    by creating a new variant version of the interaction that uses the special
		//    "WaitingForTransition" posture (which always fails satisfaction).
		// 3) For group of sims postures, this function is called by some code path (database
		//    solving for group of sims, or choice list for group of sim) and we need to
		//    calculate the transition interaction in advance to get the precondition right.
		//    We need to "splice" this transition interaction into the transition interaction
		//    queue later.
		public virtual InteractionInstance GetTransition(InteractionInstance interaction)
		{
			// MayCarryChild while carrying a child, pet or holo pet, otherwise None.
			CommodityKind requiredCheck = GetRequiredCheck();

			// Null means no transition is needed because this posture already meets the
			// interaction's preconditions.
			if (Satisfies(interaction.PosturePreconditions, interaction.Target, requiredCheck))
				return null;

			InteractionInstance transitionInteraction = FindTransitionInteraction(interaction, requiredCheck);
			// A found transition is only used if this posture can start it directly; otherwise the
			// Sim stands first.
			if ((transitionInteraction != null) &&
				 Satisfies(transitionInteraction.PosturePreconditions, transitionInteraction.Target, requiredCheck))
			{
				return transitionInteraction;
			}
			else
			{
				return GetStandingTransition();
			}
		}

		public CommodityKind GetRequiredCheck()
		{
			CommodityKind requiredCheck = CommodityKind.None;
			if (Satisfies(CommodityKind.CarryingChild, null) ||
				Satisfies(CommodityKind.CarryingPet, null) ||
				Satisfies(CommodityKind.CarryingHoloPet, null)) 
			{
				requiredCheck = CommodityKind.MayCarryChild;
			}

			return requiredCheck;
		}

		/// <summary>
		/// Gives the autonomy scorer a posture check score for one precondition set; mSet must be
		/// set before each scoring pass.
		/// </summary>
		[Persistable]
		public class FindTransitionInteractionHelper
		{
			FindTransitionInteractionHelper()
			{}

			InteractionInstance mInteraction;
			IGameObject mTarget;

			public FindTransitionInteractionHelper(InteractionInstance interaction, IGameObject target)
			{
				mInteraction = interaction;
				mTarget = target;
			}

			public PreconditionSet mSet;

			public float CalculatePostureCheckScore(InteractionObjectPair iop)
			{
				return InteractionDefinitionUtilities.CalculatePostureCheckScore(iop.InteractionDefinition, mInteraction.InstanceActor, mSet, iop, mTarget);
			}
		}

		/// <summary>
		/// True only when a carrying commodity meets the MayCarryChild check.
		/// </summary>
		public static bool PostureCommodityImpliesCheck(CommodityKind postureCommodity, CommodityKind requiredCheck)
		{
			switch (postureCommodity)
			{
				case CommodityKind.CarryingChild:
				case CommodityKind.CarryingPet:
				case CommodityKind.CarryingHoloPet:
					if (requiredCheck == CommodityKind.MayCarryChild)
						return true;
					break;
			}
			return false;
		}

		/// <summary>
		/// Picks the highest priority interaction over all precondition sets that fit
		/// requiredCheck. It returns null when nothing scores above zero. A winning Standing set
		/// also yields null, meaning staying on foot already fulfils it. While the search runs, the
		/// actor's autonomy scorer modifier and parameter override are replaced, and both are reset
		/// to null at the end, not to their earlier values.
		/// </summary>
		protected static InteractionInstance FindTransitionInteraction(InteractionInstance interaction, CommodityKind requiredCheck)
		{
			PreconditionOptions satisfyableConditions = interaction.PosturePreconditions;
			IActor actor = interaction.InstanceActor;
			IGameObject target = interaction.Target;
			// Searches run on the target's lot unless the target sits in an inventory.
			Lot actorLocation = target.LotCurrent; // Where the actor is going to be
			if (target.InInventory)
			{
				// If it's an object in our inventory, we'll assume we're going to try to
				// use that object on the lot we're on now.
				actorLocation = ((IGameObject)actor).LotCurrent;
			}
			FindTransitionInteractionHelper helper = new FindTransitionInteractionHelper(interaction, target);
			actor.Autonomy.InteractionScorer.InteractionModifier = new InteractionScorer.EvaluateInteraction(helper.CalculatePostureCheckScore);
			actor.Autonomy.OverrideInteractionParameters = interaction.GetInteractionParameters().CloneForPostureTransition();
			InteractionInstance bestInteraction = null;
			float bestPriority = 0f;
			// loop through all of the sets, which represents a set of AND conditions. There
			// can be several options.
			foreach (PreconditionSet set in satisfyableConditions.Sets)
			{
				// With a required check, only sets that carry it or imply it are tried.
				if ((requiredCheck == CommodityKind.None) ||
					 (PostureCommodityImpliesCheck(set.Commodity, requiredCheck)) ||
					 set.ContainsCheck(requiredCheck))
				{
					helper.mSet = set;
					InteractionInstance transitionInteraction;
					float priority;
					if (set.Commodity == CommodityKind.Standing)
					{
						// The scoring uses the way the fitness motive can choose an interaction
						// that "does nothing" even though we set the standing motive requirement. 
						// Thus, we'll ask the autonomy for what RemainStanding is worth and this
						// is the value we'll use for the Standing motive.
						InteractionObjectPair iop = new InteractionObjectPair(RemainStanding.Singleton, target);
						// Don't save the interaction instance because the remain
						// standing instance isn't one we need to run to do this
						// posture transition.
						float valueWas = actor.Autonomy.InteractionScorer.GetUseValue(CommodityKind.Standing);
						// Standing use value is pinned to 1 just for this score and put back right
						// after.
						actor.Autonomy.InteractionScorer.SetUseValue(CommodityKind.Standing, 1f);

						float islandScore = actor.Autonomy.CalculateScore(iop, AutonomySearchType.kAutonomyWithInventoryObjects, InteractionFlags.kNone);
						actor.Autonomy.InteractionScorer.SetUseValue(CommodityKind.Standing, valueWas);
						transitionInteraction = null;
						// The last matching TargetInInventory or PreferIfCurrentPosture condition
						// overrides the set value with 1 or 0.
						priority = set.Value;
						foreach (CommodityKind k in set.Conditions)
						{
							switch (k)
							{
								case CommodityKind.TargetInInventory:
									if (((IGameObject)actor).Inventory.Contains(target))
									{
										priority = 1f;
									}
									else
									{
										priority = 0f;
									}
									break;
								case CommodityKind.PreferIfCurrentPosture:
									if (actor.Posture is Sim.StandingPosture)
									{
										priority = 1f;
									}
									else
									{
										priority = 0f;
									}
									break;
							}
						}

						// Set values above 1 win outright. Otherwise the value is scaled by the
						// island score, e.g. 0.5 times 40 gives 20.
						if (priority > 1f)
						{
							priority = float.MaxValue;
						}
						else
						{
							priority *= islandScore;
						}
					}
					else
					{
						transitionInteraction = actor.Autonomy.FindBestActionForCommodityOnLot(set.Commodity, actorLocation, AutonomySearchType.kAutonomyWithInventoryObjects);
						if (transitionInteraction == null)
						{
							continue;
						}
						priority = transitionInteraction.GetPriority().Value;
					}
					// Strictly greater, so ties keep the earlier set and a zero or negative
					// priority never wins.
					if (priority > bestPriority)
					{
						bestInteraction = transitionInteraction;
						bestPriority = priority;
					}
				}
			}
			// cleanup FindTransitionInteractionHelper
			actor.Autonomy.InteractionScorer.InteractionModifier = null;
			actor.Autonomy.OverrideInteractionParameters = null;

			return bestInteraction;
		}

		public virtual void AddInteractions(IActor actor, IActor target, List<InteractionObjectPair> results)
		{
			foreach (InteractionObjectPair iop in Interactions)
				iop.AddInteractions(actor, results);
		}

		public delegate StateMachineClient GetStateMachineDelegate();

		/// <summary>
		/// Optional function for getting the state machine with the interaction located
		/// if possible, so the correct state machine can be associated with the interaction.
		/// Otherwise, returns null.
		/// </summary>
		/// <param name="interaction"></param>
		/// <param name="GetInteractionStateMachine">An optional virtual function for getting the state machine from the interaction</param>
		/// <returns></returns>
		public virtual StateMachineClient GetPostureStateMachine(PostureInteractions interaction, GetStateMachineDelegate GetInteractionStateMachine)
		{
			if(GetInteractionStateMachine != null)
				return GetInteractionStateMachine();
			return null;
		}

		/// <summary>
		/// Dividing by the count gives a NaN result for an empty list.
		/// </summary>
		protected Vector3 FindAveragePosition(List<Sim> sims)
		{
			Vector3 averagePosition = Vector3.Zero;
			foreach (Sim sim in sims)
			{
				averagePosition += sim.Position;
			}
			averagePosition /= sims.Count;
			return averagePosition;
		}

		/// <summary>
		/// This function cancels the posture and all instances that inherited that posture.
		/// </summary>
		public void CancelPosture(Sim sim)
		{
			OnCancelPosture();
			HasBeenCanceled = true;
			InteractionQueue queue = sim.InteractionQueue;
			InteractionInstance cancelTransiton = GetCancelTransition();
			if (cancelTransiton != null && queue.GetHeadInteraction() != null && cancelTransiton.InteractionDefinition == queue.GetHeadInteraction().InteractionDefinition)
			{
				return;
			}
			// Loop through the interaction list canceling instances unless we hit
			// a MustRun instance (this breaks out) or we hit an instance that inherits
			// from the posture (this makes cancel fail since we don't know whether the
			// child instance wants to be cancelled too)
			bool shouldCancel = true;
			List<ulong> cancelIds = new List<ulong>();
			// Ids are collected first so the queue is not changed while it is being enumerated.
			foreach (InteractionInstance instance in queue.InteractionList)
			{
				if (Satisfies(instance.PosturePreconditions, instance.Target, CommodityKind.None))
				{
					// This will returns true unless it's a MustRun instance or a child instance.
					if (RemoveInteractionFromQueue(instance))
					{
						if (instance.CancellableByPlayer && !instance.MustRun)
						{
							cancelIds.Add(instance.Id);
						}
					}
				}
				else
				{
					// This failed to satisfy our preconditions, so either it is a child instance
					// or it's a MustRun instance.
					// Either way, we'll stop here and halt the entire cancellation.
					shouldCancel = false;
					break;
				}
			}
			foreach (ulong id in cancelIds)
			{ // Cancel in two passes so state machine doesn't stop running because the queue is changing.
				queue.CancelInteraction(id, ExitReason.CancelledByPosture);
			}

			// The hidden cancel transition is queued next only when the whole scan finished
			// without reaching an unsatisfied instance.
			if (shouldCancel)
			{
				if (cancelTransiton != null)
				{
					cancelTransiton.Hidden = true;
					queue.AddNext(cancelTransiton);
				}
			}
		}

		public virtual bool RemoveInteractionFromQueue(InteractionInstance instance)
		{
			return true;
		}

		/// <summary>
		/// The conversation is always left. Queued socials are only cancelled when the HUD's
		/// talked-to Sim exists.
		/// </summary>
		public virtual void CancelSocializing(Sim sim)
		{
			SimDescription talkedToSimDesc = Responder.Instance.HudModel.TalkedToSimDesc as SimDescription;

			sim.SocialComponent.LeaveConversation();

			Sim talkedToSim = talkedToSimDesc == null ? null : talkedToSimDesc.CreatedSim;
			if (talkedToSim == null)
			{
				return;
			}

			InteractionQueue queue = sim.InteractionQueue;

			List<ulong> cancelIds = new List<ulong>();
			foreach (InteractionInstance instance in queue.InteractionList)
			{
				if (Satisfies(instance.PosturePreconditions, instance.Target, CommodityKind.None))
				{
					// This will returns true unless it's a MustRun instance or a child instance.
					if (instance.CancellableByPlayer && !instance.MustRun)
					{
						// Stops at the first cancellable instance aimed at anyone else, so only
						// the leading run of socials with that Sim is cancelled.
						if (instance.Target != talkedToSim)
						{
							break;
						}
						cancelIds.Add(instance.Id);
					}
				}
				else
				{
					// This failed to satisfy our preconditions, so either it is a child instance
					// or it's a MustRun instance.
					// Either way, we'll stop here and halt the entire cancellation.
					break;
				}
			}
			foreach (ulong id in cancelIds)
			{ // Cancel in two passes so state machine doesn't stop running because the queue is changing.
				queue.CancelInteraction(id, ExitReason.UserCanceled);
			}

			// Fired even when no ids were cancelled.
			queue.FireQueueChanged();
		}

		public virtual void OnCancelPosture()
		{
		}

		public virtual void OnExitPosture()
		{
		}

		public virtual void OnSimDestroy()
		{
		}

		public virtual void OnSimDisposed()
		{
		}

		/// <summary>
		/// Non-Sim containers are forced to a medium sized thumbnail.
		/// </summary>
		public virtual ThumbnailKey GetIconKey()
		{
			IGameObject container = Container;
			if (container != null)
			{
				ThumbnailKey ret = container.GetThumbnailKey();
				if (!(container is Sim))
				{
					ret.mSize = ThumbnailSize.Medium;
				}
				return ret;
			}
			return ThumbnailKey.kInvalidThumbnailKey;
		}

		public virtual bool AllowsCallOver()
		{
			return true;
		}

		#region Interactions

		/// <summary>
		/// Only valid once the list exists, as during PopulateInteractions; before that
		/// mInteractions is null.
		/// </summary>
		public void AddInteraction(InteractionDefinition interactionDefinition, IGameObject target)
		{
			InteractionObjectPair iop = new InteractionObjectPair(interactionDefinition, target);
			mInteractions.Add(iop);
		}

		#endregion

		public abstract bool AllowsReactionOverlay();

		public virtual bool AllowsReaction(AutonomyLevel level)
		{
			return true;
		}

		/// <summary>
		/// Should this posture allow effect overlays (like bubbles, sweat, etc)
		/// </summary>
		public virtual bool AllowsOverlays()
		{
			return true;
		}

		public abstract bool AllowsNormalSocials();

		public abstract bool AllowsRouting();

		public virtual bool AllowNonScreamThoughBalloons
		{
			get { return true; }
		}

		/// <summary>
		/// True when the queued instance shares the definition and has not yet run its standard
		/// entry, so it can be swapped out with no state to lose.
		/// </summary>
		public static bool TestForShouldReplace(InteractionInstance thisInteraction, InteractionInstance existingInteraction)
		{
			//Posture change always takes the interaction in the queue since we want to be able to
			//update the interaction preconditions and target, and we don't care about state 
			//from the previous interaction anyway
			if(!existingInteraction.StandardEntryCalled && existingInteraction.InteractionDefinition == thisInteraction.InteractionDefinition)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// True only if the actor is already inside this exact definition on this target.
		/// </summary>
		public static bool TestForRunningDuplicateInteraction(InteractionDefinition definition, Sim actor, IGameObject target)
		{
			InteractionInstance currentInteraction = actor.CurrentInteraction;

			if ((currentInteraction != null) &&
				(currentInteraction.StandardEntryCalled) &&
				(currentInteraction.InteractionDefinition == definition) &&
				(currentInteraction.Target == target))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Like AddInteraction, this needs the lists to have been created by population.
		/// </summary>
		public void AddSocialInteraction(InteractionDefinition interactionDefinition)
		{
			mSocialInteractionDefinitions.Add(interactionDefinition);
		}

		public virtual void PlayScheduledIdle(IdleAnimationData idleAnimData, string jazzStateNamePrefix, bool isDistressIdle)
		{
		}

		public virtual bool HasSlaveRouteObjects(out List<GameObject> slaveObjs, out bool bSlavesRoute)
		{
			slaveObjs = null;
			bSlavesRoute = false;
			return false;
		}

		#region Posture Specific Base Functions

		/// <summary>
		/// Ask all sims in posture to start talking physically
		/// </summary>
		/// <returns></returns>
		public virtual bool GroupTalkStartTalking()
		{
			return false;
		}

		/// <summary>
		/// Ask all sims in posture to start listening physically
		/// </summary>
		/// <returns></returns>
		public virtual bool GroupTalkStartListening()
		{
			return false;
		}

		/// <summary>
		/// Ask all sims in posture to start a response physically
		/// </summary>
		/// <returns></returns>
		public virtual bool GroupTalkPlayResponse(ReactionTypes response)
		{
			return false;
		}

		public virtual void GroupTalkStopTalking()
		{

		}

		public virtual void GroupTalkStopListening()
		{

		}

		public virtual bool ReactionAllowed()
		{
			return false;
		}

		#endregion
	}
}
