/*
 * Tracks challenge progress for the player as a whole, using one ChallengeNode that is not tied to
 * any sim or household. CreateNodes rebuilds that node, copies the circumstance's subjects into it
 * and restores saved progress from mXmlNodeFromSaveData. DisposeNodes, reached through
 * PlayerLeftGame, clears the node. HasBeenFulfilled, RunFeedbackFunction and Save then recreate it
 * on demand, so they work even after it has been cleared. The completer name comes from the
 * account's social profile rather than from a sim.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.Gameplay.Core;
using Sims3.SimIFace.Enums;
using System.Xml;

namespace Sims3.Gameplay.DynamicChallenges
{
	public class DynamicChallengePlayerCircumstance : DynamicChallengeLeafCircumstance
	{
		/// <summary>
		/// The only progress record; it is null between DisposeNodes and the next lazy recreation.
		/// </summary>
		private ChallengeNode mNode;

		public DynamicChallengePlayerCircumstance()
		{
			mChallengeScope = DynamicChallenge.DynamicChallengeScope.Player;
			// The node built here has no subject array yet; CreateNodes replaces it with a fully
			// prepared node.
			if (!mIsSocialPrimitive)
			{
				mNode = new ChallengeNode(this);
				return;
			}
			mNode = new SocialChallengeNode(this, "kActor");
			mNode.Name = mSocialName;
		}

		public override void DisposeNodes()
		{
			mNode = null;
		}

		public ChallengeNode Node => mNode;

		public override string GetCompleterName()
		{
			return SocialFeatures.Profile.GetProfileName(SocialFeatures.Accounts.GetID());
		}

		public override void PlayerLeftGame()
		{
			DisposeNodes();
		}

		public override void Reset(ulong simID)
		{
			if (mNode != null)
			{
				mNode.Reset();
			}
		}

		public override void CreateNodes(List<Sim> sims)
		{
			if (!mIsSocialPrimitive)
			{
				mNode = new ChallengeNode(this);
			}
			else
			{
				mNode = new SocialChallengeNode(this, "kActor");
				mNode.Name = mSocialName;
			}
			mNode.NodeSubjectArray = new ChallengeNodeSubject[mNodeSubjectCount];
			Array.Copy(mNodeSubjects, mNode.NodeSubjectArray, mNodeSubjectCount);
			BuildNodeFromXmlSaveData();
		}

		public override bool HasBeenFulfilled(ulong simId)
		{
			if (mNode == null)
			{
				// The sims list plays no part in this override, so null is passed.
				CreateNodes((List<Sim>)null);
			}
			return mNode.Fulfilled;
		}

		public override void Save(CustomXmlWriter xmlWriter)
		{
			base.Save(xmlWriter);
			xmlWriter.WriteElementString("CircumstanceType", "Player");
			xmlWriter.WriteStartElement("ChallengeNode");
			// The node is recreated so that a ChallengeNode element is always written. Unlike
			// CreateNodes, this path always builds a plain ChallengeNode, even for social
			// primitives.
			if (mNode == null)
			{
				mNode = new ChallengeNode(this);
				mNode.NodeSubjectArray = new ChallengeNodeSubject[mNodeSubjectCount];
				Array.Copy(mNodeSubjects, mNode.NodeSubjectArray, mNodeSubjectCount);
				if (mXmlNodeFromSaveData != null)
				{
					BuildNodeFromXmlSaveData();
				}
			}
			mNode.Save(xmlWriter);
			xmlWriter.WriteEndElement();
		}

		public override string ToString()
		{
			return "DynamicChallengePlayerCircumstance" + base.ToString();
		}

		private void BuildNodeFromXmlSaveData()
		{
			if (mXmlNodeFromSaveData != null)
			{
				XmlNodeList childNodes = mXmlNodeFromSaveData.ChildNodes;
				// If the saved data holds several ChallengeNode elements, the last one overwrites
				// the others.
				foreach (XmlNode item in childNodes)
				{
					if (item.Name.Equals("ChallengeNode"))
					{
						// InternalCount and Fulfilled must be present, because a missing child
						// makes the indexer return null and InnerText throws. CompletionCount is
						// optional and defaults to 0.
						float num = float.Parse(item["InternalCount"].InnerText);
						bool fulfilled = bool.Parse(item["Fulfilled"].InnerText);
						uint completionCount = 0u;
						XmlNode xmlNode = item["CompletionCount"];
						if (xmlNode != null)
						{
							completionCount = uint.Parse(xmlNode.InnerText);
						}
						mNode.InternalCount = num;
						mNode.Fulfilled = fulfilled;
						mNode.CompletionCount = completionCount;
					}
				}
			}
		}

		internal override bool RunFeedbackFunction(Event e)
		{
			bool result = false;
			try
			{
				// A node recreated here gets its subjects and saved progress restored.
				if (mNode == null)
				{
					CreateNodes((List<Sim>)null);
				}
				if (PlumbBob.SelectedActor != null && PlumbBob.SelectedActor.Household != null && PlumbBob.SelectedActor.Household.Sims != null)
				{
					Sim actorAsSim = e.Actor as Sim;
					Sim targetAsSim = e.TargetObject as Sim;
					// Events from sims outside the selected household are ignored unless the
					// circumstance can be satisfied by a third party.
					if (!PlumbBob.SelectedActor.Household.Sims.Contains(actorAsSim) && !mSatisfiableByThirdParty)
					{
						return result;
					}
					if (mPotentialStartFunction != null)
					{
						List<ChallengeNodeSubject> list = mPotentialStartFunction(e, mNode, actorAsSim);
						foreach (ChallengeNodeSubject item in list)
						{
							mNode.NodeSubject = item;
							// The OR keeps result true once any candidate subject has completed
							// the node.
							result = (RunFeebackFunctionHelper(e, mNode, actorAsSim, targetAsSim) || result);
						}
					}
					else
					{
						result = RunFeebackFunctionHelper(e, mNode, actorAsSim, targetAsSim);
					}
				}
			}
			catch (Exception)
			{
				if (mExceptionCounter < 3)
				{
					mExceptionCounter++;
				}
			}
			return result;
		}

		private bool RunFeebackFunctionHelper(Event e, ChallengeNode node, Sim actorAsSim, Sim targetAsSim)
		{
			bool result = RunCheckFunction(node, actorAsSim);
			if (result)
			{
				ChallengeFeedbackResult challengeFeedbackResult = mFeedbackFunction(e, node, actorAsSim);
				if (challengeFeedbackResult.Result)
				{
					node.CompletionCount++;
					node.InternalCount = 0f;
					// For example, with mNecessaryCompletions = 2, the second accepted feedback
					// fulfils the node and returns true; the fulfilled event fires only once.
					if (node.CompletionCount >= mNecessaryCompletions)
					{
						if (!node.Fulfilled && mTriggerEvent != EventTypeId.kChallengeCircumstanceFulfilled)
						{
							node.Fulfilled = true;
							// A household ID of 0 is passed, because player-scope progress belongs
							// to no household.
							EventTracker.SendEvent(new CircumstanceFulfilledEvent(e, this, node, 0uL));
						}
						node.Fulfilled = true;
						return true;
					}
				}
			}
			return false;
		}
	}
}
