/*
 * Tracks challenge progress separately for each household the player controls, with one
 * ChallengeNode per household ID in mHouseholdDictionary. HouseholdChanged must run first: it adds
 * a node for the selected actor's household and records that household as mLastHouseholdID.
 * RunFeedbackFunction then updates only that household's node when a member of the selected
 * household triggers an event, counting completions up to mNecessaryCompletions. Save writes every
 * node and the last household ID. DisposeNodes and CreateNodes do nothing here, so leaving the
 * game keeps all household nodes.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;

namespace Sims3.Gameplay.DynamicChallenges
{
	public class DynamicChallengeHouseholdCircumstance : DynamicChallengeLeafCircumstance
	{
		/// <summary>
		/// Entries are only added, by HouseholdChanged, and are never removed here, so earlier
		/// households keep their progress.
		/// </summary>
		protected PairedListDictionary<ulong, ChallengeNode> mHouseholdDictionary = new PairedListDictionary<ulong, ChallengeNode>();
		/// <summary>
		/// Holds the household whose node RunFeedbackFunction updates; it stays 0 until
		/// HouseholdChanged first runs with a selected actor that has a household.
		/// </summary>
		private ulong mLastHouseholdID;

		public DynamicChallengeHouseholdCircumstance()
		{
			mChallengeScope = DynamicChallenge.DynamicChallengeScope.Household;
		}

		public override void DisposeNodes()
		{
		}

		public override void CreateNodes(List<Sim> sims)
		{
		}

		/// <summary>
		/// A fulfilled node whose household no longer exists is skipped.
		/// </summary>
		public override string GetCompleterName()
		{
			// If several households are fulfilled, the first one found while enumerating supplies
			// the name.
			foreach (KeyValuePair<ulong, ChallengeNode> item in mHouseholdDictionary)
			{
				if (item.Value.Fulfilled)
				{
					Household household = Household.Find(item.Key);
					if (household != null)
					{
						return household.Name;
					}
				}
			}
			return string.Empty;
		}

		public ChallengeNode GetChallengeNodeForHousehold(ulong householdId)
		{
			if (mHouseholdDictionary != null && mHouseholdDictionary.ContainsKey(householdId))
			{
				return mHouseholdDictionary[householdId];
			}
			return null;
		}

		public override void HouseholdChanged()
		{
			Household household = null;
			if (PlumbBob.SelectedActor != null && PlumbBob.SelectedActor.Household != null)
			{
				household = PlumbBob.SelectedActor.Household;
				ulong householdId = household.HouseholdId;
				// A repeat call for the same household changes nothing, so switching between sims
				// of one household leaves all state alone.
				if (householdId != mLastHouseholdID)
				{
					// An existing node is kept, so returning to an earlier household resumes its
					// progress rather than restarting it.
					if (!mHouseholdDictionary.ContainsKey(householdId))
					{
						if (!mIsSocialPrimitive)
						{
							mHouseholdDictionary[householdId] = new ChallengeNode(this);
						}
						else
						{
							// Social primitives get a SocialChallengeNode in the "kActor" role,
							// named after the social.
							mHouseholdDictionary[householdId] = new SocialChallengeNode(this, "kActor");
							mHouseholdDictionary[householdId].Name = mSocialName;
						}
						// Parent is set after the branch so that both node kinds get it.
						mHouseholdDictionary[householdId].Parent = this;
					}
					mLastHouseholdID = householdId;
				}
			}
		}

		public override void PlayerLeftGame()
		{
			DisposeNodes();
		}

		public override void Reset(ulong simID)
		{
			// simID is ignored; only the selected household's node is reset, and nothing happens
			// if it has no node yet.
			if (PlumbBob.SelectedActor != null && PlumbBob.SelectedActor.Household != null && mHouseholdDictionary.ContainsKey(PlumbBob.SelectedActor.Household.HouseholdId))
			{
				mHouseholdDictionary[PlumbBob.SelectedActor.Household.HouseholdId].Reset();
			}
		}

		public override bool HasBeenFulfilled(ulong simId)
		{
			// simId is ignored; the answer is about the currently selected household.
			if (mHouseholdDictionary.ContainsKey(PlumbBob.SelectedActor.Household.HouseholdId) && mHouseholdDictionary[PlumbBob.SelectedActor.Household.HouseholdId].Fulfilled)
			{
				return true;
			}
			return false;
		}

		public override void Save(CustomXmlWriter xmlWriter)
		{
			base.Save(xmlWriter);
			xmlWriter.WriteElementString("CircumstanceType", "Household");
			if (mHouseholdDictionary != null)
			{
				// Node elements carry no household ID; only LastHouseholdId below identifies a
				// household.
				foreach (KeyValuePair<ulong, ChallengeNode> item in mHouseholdDictionary)
				{
					xmlWriter.WriteStartElement("ChallengeNode");
					item.Value.Save(xmlWriter);
					xmlWriter.WriteEndElement();
				}
			}
			xmlWriter.WriteElementString("LastHouseholdId", mLastHouseholdID.ToString());
		}

		public override string ToString()
		{
			return "DynamicChallengeHouseholdCircumstance" + base.ToString();
		}

		internal override bool RunFeedbackFunction(Event e)
		{
			bool result = false;
			try
			{
				if (PlumbBob.SelectedActor != null && PlumbBob.SelectedActor.Household != null && PlumbBob.SelectedActor.Household.Sims != null)
				{
					Sim sim = e.Actor as Sim;
					bool flag2 = false;
					// Only events whose actor belongs to the selected household can advance
					// progress.
					if (PlumbBob.SelectedActor.Household.Sims.Contains(sim))
					{
						if (mPotentialStartFunction != null)
						{
							// Each candidate subject is set on the node and checked in turn; flag2
							// is overwritten on every pass, but result stays true once any
							// completion fulfils the node.
							List<ChallengeNodeSubject> list = mPotentialStartFunction(e, mHouseholdDictionary[mLastHouseholdID], sim);
							foreach (ChallengeNodeSubject item in list)
							{
								mHouseholdDictionary[mLastHouseholdID].NodeSubject = item;
								flag2 = RunCheckFunction(mHouseholdDictionary[mLastHouseholdID], sim);
								if (flag2)
								{
									ChallengeFeedbackResult challengeFeedbackResult = mFeedbackFunction(e, mHouseholdDictionary[mLastHouseholdID], sim);
									if (challengeFeedbackResult.Result)
									{
										ChallengeNode challengeNode = mHouseholdDictionary[mLastHouseholdID];
										// Each accepted feedback adds one completion and clears
										// the partial count; with mNecessaryCompletions = 3, the
										// third success takes CompletionCount to 3 and fulfils the
										// node.
										challengeNode.CompletionCount++;
										challengeNode.InternalCount = 0f;
										if (challengeNode.CompletionCount >= mNecessaryCompletions)
										{
											// The fulfilled event is sent only on the first
											// transition, and not when this circumstance is itself
											// triggered by kChallengeCircumstanceFulfilled, so
											// fulfilling does not raise the event it listens for.
											if (!challengeNode.Fulfilled && mTriggerEvent != EventTypeId.kChallengeCircumstanceFulfilled)
											{
												EventTracker.SendEvent(new CircumstanceFulfilledEvent(e, this, challengeNode, mLastHouseholdID));
											}
											challengeNode.Fulfilled = true;
											result = true;
										}
									}
								}
							}
						}
						else
						{
							// Without a start function, the circumstance's shared subjects are
							// copied into the node before the check runs.
							Array.Copy(mNodeSubjects, mHouseholdDictionary[mLastHouseholdID].NodeSubjectArray, mNodeSubjectCount);
							flag2 = RunCheckFunction(mHouseholdDictionary[mLastHouseholdID], sim);
							if (flag2)
							{
								ChallengeFeedbackResult challengeFeedbackResult2 = mFeedbackFunction(e, mHouseholdDictionary[mLastHouseholdID], sim);
								if (challengeFeedbackResult2.Result)
								{
									ChallengeNode challengeNode2 = mHouseholdDictionary[mLastHouseholdID];
									challengeNode2.CompletionCount++;
									challengeNode2.InternalCount = 0f;
									if (challengeNode2.CompletionCount >= mNecessaryCompletions)
									{
										if (!mHouseholdDictionary[mLastHouseholdID].Fulfilled && mTriggerEvent != EventTypeId.kChallengeCircumstanceFulfilled)
										{
											mHouseholdDictionary[mLastHouseholdID].Fulfilled = true;
											EventTracker.SendEvent(new CircumstanceFulfilledEvent(e, this, challengeNode2, mLastHouseholdID));
										}
										mHouseholdDictionary[mLastHouseholdID].Fulfilled = true;
										result = true;
									}
								}
							}
						}
					}
				}
			}
			catch (Exception)
			{
				// Exceptions are swallowed, and the counter stops at 3; result keeps whatever
				// value it had when the exception was thrown.
				if (mExceptionCounter < 3)
				{
					mExceptionCounter++;
				}
			}
			return result;
		}
	}
}
