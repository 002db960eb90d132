using System;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.PetSystems;
using static Sims3.Gameplay.PetSystems.PetReactions;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.ActorSystems;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.RouteDestinations;
using Sims3.UI;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Objects
{
    /// <summary>
	/// Listens for sims that come by the owner, and reacts to them in various ways.
	/// </summary>
	public class SimpleAura
	{
		#region Variabels
		[TunableAttribute, TunableCommentAttribute ("Description: Parameters for the broadcaster associated with the aura.")]
		private static ReactionBroadcasterParams kBroadcasterParams = new ReactionBroadcasterParams();
		protected Sim mOwner;
		protected ReactionBroadcaster mReactionBroadcaster = null;
		protected AuraParams mAuraParameters;
		protected string mVFXName = null;
		protected VisualEffect mVFX1 = null;
		protected VisualEffect mVFX2 = null;
		protected VisualEffect mVFX3 = null;
		#endregion
		#region Methods
		public SimpleAura(Sim owner, AuraParams auraParams, string vfxName)
		{
			mOwner = owner;
			mAuraParameters = auraParams;
			mVFXName = vfxName;

			StartBroadcaster();
		}

		public void Dispose ()
		{
			// Disposing the broadcaster first stops OnEntered from restarting effects while they
			// are being torn down.
			if(mReactionBroadcaster != null)
			{
				mReactionBroadcaster.Dispose ();
				mReactionBroadcaster = null;
			}

			StopVFX();
			DestroyVFX();
		}

		/// <summary>
		/// Starts the VFX that surround the sim.
		/// </summary>
		protected void StartVFX()
		{

			// Each joint effect is created only if its slot is empty, so repeated entries never
			// stack effects on the same joint.
			if(mVFX1 == null)
			{
				mVFX1 = VisualEffect.Create(mVFXName);

				mVFX1.ParentTo(mOwner, Sim.FXJoints.Neck);
				mVFX1.Start();

				mOwner.AddAlarm(mAuraParameters.VFXLength, TimeUnit.Minutes, StopVFX, "Aura vfx", AlarmType.NeverPersisted);
				// Both alarms are set only when mVFX1 is created, so a sim entering while the
				// effect still plays does not push the end time back.
				mOwner.AddAlarm(mAuraParameters.VFXLength + mAuraParameters.VFXDieLength, TimeUnit.Minutes, DestroyVFX, "Aura vfx", AlarmType.NeverPersisted);
			}

			if(mVFX2 == null)
			{
				mVFX2 = VisualEffect.Create(mVFXName);
				mVFX2.ParentTo(mOwner, Sim.FXJoints.Spine1);
				mVFX2.Start();
			}

			if(mVFX3 == null)
			{
				mVFX3 = VisualEffect.Create(mVFXName);
				mVFX3.ParentTo(mOwner, Sim.FXJoints.Pelvis);
				mVFX3.Start();
			}
		}

		/// <summary>
		/// Stops the VFX that surround the sim.
		/// </summary>
		protected void StopVFX()
		{
			// StopVFX only stops the effects, so they die out until the DestroyVFX alarm disposes
			// and clears them.
			if(mVFX1 != null)
			{
				mVFX1.Stop();
			}

			if(mVFX2 != null)
			{
				mVFX2.Stop();
			}

			if(mVFX3 != null)
			{
				mVFX3.Stop();
			}
		}

		/// <summary>
		/// Disposes any VFX that are still around.
		/// </summary>
		protected void DestroyVFX()
		{
			if(mVFX1 != null)
			{
				mVFX1.Dispose();
				mVFX1 = null;
			}

			if(mVFX2 != null)
			{
				mVFX2.Dispose();
				mVFX2 = null;
			}

			if(mVFX3 != null)
			{
				mVFX3.Dispose();
				mVFX3 = null;
			}
		}

		/// <summary>
		/// Starts the broadcaster for the aura.
		/// </summary>
		protected void StartBroadcaster()
		{
			// The broadcaster params are static and shared by every aura, so changing them affects
			// all auras.
			mReactionBroadcaster = new ReactionBroadcaster(mOwner, SimpleAura.kBroadcasterParams, OnEntered);
		}

		/// <summary>
		/// Returns whether the array contains the given occupation.
		/// </summary>
		private bool ArrayContainsOccupationName(OccupationNames[] toCheck, OccupationNames occupation)
		{
			bool result = false;
			if(toCheck != null)
			{
				// Returns false for a null array, which lets a tuning value with no occupations
				// turn the check off.
				for(int i = 0; i < toCheck.Length; i++)
				{
					if(toCheck[i] == occupation)
					{
						result = true;
						break;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Tests a sim as it comes within range of the aura and determines what kind of reactions to give him/her.
		/// </summary>
		protected void OnEntered(Sim actor, ReactionBroadcaster broadcaster)
		{
			bool reactionEntended = false;
			// The false argument means no relationship is created, so strangers can end up with a
			// null relationship here.
			Relationship relationship = Relationship.Get(mOwner, actor, false);
			TraitManager traitManager = actor.TraitManager;
			Career occupation = actor.OccupationAsCareer;

			if(!actor.IsPet)
			{
				// Test if a sim should run away.
				if((relationship == null || Relationship.AreStrangers(mOwner, actor) || relationship.LTR.Liking <= mAuraParameters.RelationshipToRunAway) && traitManager.HasAnyElement(mAuraParameters.RunAwayTraits) && mOwner.LotHome != actor.LotHome)
				{
					TraitFunctions.CowardTraitPushRunAwayInteraction(actor, mOwner, new InteractionPriority(mAuraParameters.RunAwayPriority));
					reactionEntended = true;
				}
				else
				{
					// Test for an opposing reaction to the object.
					if(traitManager.HasAnyElement(mAuraParameters.BooTraits) || (occupation != null && ArrayContainsOccupationName(mAuraParameters.BooOccupations, occupation.Guid)))
					{
						ReactionTypes booReaction = RandomUtil.GetRandomObjectFromList(mAuraParameters.NegativeReactions);

						actor.PlayReaction(booReaction, new InteractionPriority( mAuraParameters.ReactionPriority ), mOwner, String.Empty, ResourceKey.kInvalidResourceKey, ThoughtBalloonAxis.kDislike, ReactionSpeed.NowOrLater, null, null, false, actor.ReactionDefaultTimeout);
						// The liking change is skipped when no relationship exists, but the
						// reaction still plays.
						if(relationship != null)
						{
							relationship.LTR.UpdateLiking(mAuraParameters.RelationshipToLose);
						}
						reactionEntended = true;
					}
					else if(traitManager.HasAnyElement(mAuraParameters.CheerTraits) || (occupation != null && ArrayContainsOccupationName(mAuraParameters.CheerOccupations, occupation.Guid)))
					{
						// Test for a positive reaction to the object.
						ReactionTypes cheerReaction = RandomUtil.GetRandomObjectFromList(mAuraParameters.PositiveReactions);

						actor.PlayReaction(cheerReaction, new InteractionPriority( mAuraParameters.ReactionPriority ), mOwner, String.Empty, ResourceKey.kInvalidResourceKey, ThoughtBalloonAxis.kLike, ReactionSpeed.NowOrLater, null, null, false, actor.ReactionDefaultTimeout);
						if(relationship != null)
						{
							relationship.LTR.UpdateLiking(mAuraParameters.RelationshipToGain);
						}
						reactionEntended = true;
					}
				}
			}
			else
			{
				// Pets use the same sim traits for running away, so this applies only when the
				// pet's trait manager holds one of them.
				if((relationship == null || Relationship.AreStrangers(mOwner, actor) || relationship.LTR.Liking <= mAuraParameters.RelationshipToRunAway) && traitManager.HasAnyElement(mAuraParameters.RunAwayTraits) && mOwner.LotHome != actor.LotHome)
				{
					TraitFunctions.CowardTraitPushRunAwayInteraction(actor, mOwner, new InteractionPriority(mAuraParameters.RunAwayPriority));
					reactionEntended = true;
				}
				else
				{
					// Pet reactions leave reactionEntended false, so they never start the effect.
					if(actor.Household == mOwner.Household) // Pet of the owner's household
					{
						actor.InteractionQueue.Add(ReactPositivePet.Singleton.CreateInstance(mOwner, actor, new InteractionPriority(mAuraParameters.ReactionPriority), true, false));
					}
					else // Any other pet
					{
						actor.InteractionQueue.Add(ReactNegativePet.Singleton.CreateInstance(mOwner, actor, new InteractionPriority(mAuraParameters.ReactionPriority), true, false));
					}
				}
			}

			// The effect runs only when a sim ran away, booed or cheered; a sim matching no list
			// shows nothing.
			if(reactionEntended == true)
			{
				StartVFX();
			}
		}
		#endregion
	}
}
