/*
 * Tracks challenge progress for each sim, with a ChallengeNode per SimDescriptionId.
 * mSimDictionary holds the sims currently tracked, and mInactiveSimDictionary holds saved entries
 * for sims outside that set. CreateNodes builds fresh nodes for the given sims and overlays saved
 * progress from mXmlNodeFromSaveData. HouseholdChanged calls PatchNodes, which rebuilds the active
 * set for the selected household and keeps the nodes of sims that are still present.
 * RunFeedbackFunction processes a copy of the acting sim's node and stores it back. Save writes
 * both dictionaries, and if the nodes were disposed it temporarily rebuilds them from the saved
 * XML so that progress is still written.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;
using System.Xml;

namespace Sims3.Gameplay.DynamicChallenges
{
	public class DynamicChallengeSimCircumstance : DynamicChallengeLeafCircumstance
	{
		/// <summary>
		/// Active nodes, keyed by SimDescriptionId; this is null after DisposeNodes.
		/// </summary>
		protected PairedListDictionary<ulong, ChallengeNode> mSimDictionary;
		/// <summary>
		/// Saved progress for sims outside the active set, kept only so that Save can write it out
		/// again.
		/// </summary>
		protected PairedListDictionary<ulong, ChallengeNode> mInactiveSimDictionary;

		public DynamicChallengeSimCircumstance()
		{
			mChallengeScope = DynamicChallenge.DynamicChallengeScope.Sim;
		}

		public override void DisposeNodes()
		{
			mSimDictionary = null;
			mInactiveSimDictionary = null;
		}

		/// <summary>
		/// Saved progress is read through mXmlNodeFromSaveData in BuildSimDictionaryFromXmlSaveData
		/// rather than through this overload.
		/// </summary>
		public override void CreateNodes(XmlNode xmlNode)
		{
		}

		public ChallengeNode GetChallengeNodeForSim(ulong simId)
		{
			if (mSimDictionary != null && mSimDictionary.ContainsKey(simId))
			{
				return mSimDictionary[simId];
			}
			return null;
		}

		public override void CreateNodes(List<Sim> sims)
		{
			// Both dictionaries are replaced, so earlier in-memory progress is dropped before the
			// saved data is reapplied.
			mSimDictionary = null;
			mInactiveSimDictionary = null;
			mSimDictionary = new PairedListDictionary<ulong, ChallengeNode>();
			mInactiveSimDictionary = new PairedListDictionary<ulong, ChallengeNode>();
			ChallengeNode value = null;
			foreach (Sim sim in sims)
			{
				if (!mIsSocialPrimitive)
				{
					value = new ChallengeNode(this);
				}
				else
				{
					value = new SocialChallengeNode(this, "kActor");
					value.Name = mSocialName;
				}
				value.NodeSubjectArray = new ChallengeNodeSubject[mNodeSubjectCount];
				Array.Copy(mNodeSubjects, value.NodeSubjectArray, mNodeSubjectCount);
				mSimDictionary[sim.SimDescription.SimDescriptionId] = value;
			}
			// With forceAddNodes false, saved entries for sims not in the list go to
			// mInactiveSimDictionary instead of creating active nodes.
			BuildSimDictionaryFromXmlSaveData(forceAddNodes: false);
		}

		/// <summary>
		/// Existing node objects are kept for sims still in the list, and new sims get blank nodes.
		/// Sims no longer in the list are dropped; they are not moved to mInactiveSimDictionary.
		/// </summary>
		public void PatchNodes(List<Sim> sims)
		{
			PairedListDictionary<ulong, ChallengeNode> pairedListDictionary = mSimDictionary;
			mSimDictionary = null;
			mSimDictionary = new PairedListDictionary<ulong, ChallengeNode>();
			ChallengeNode value = null;
			// With no previous dictionary, for example after DisposeNodes, every sim gets a fresh
			// node and no saved progress is applied.
			if (pairedListDictionary != null)
			{
				foreach (Sim sim in sims)
				{
					if (pairedListDictionary.ContainsKey(sim.SimDescription.SimDescriptionId))
					{
						mSimDictionary[sim.SimDescription.SimDescriptionId] = pairedListDictionary[sim.SimDescription.SimDescriptionId];
						continue;
					}
					if (!mIsSocialPrimitive)
					{
						value = new ChallengeNode(this);
					}
					else
					{
						value = new SocialChallengeNode(this, "kActor");
						value.Name = mSocialName;
					}
					value.NodeSubjectArray = new ChallengeNodeSubject[mNodeSubjectCount];
					Array.Copy(mNodeSubjects, value.NodeSubjectArray, mNodeSubjectCount);
					mSimDictionary[sim.SimDescription.SimDescriptionId] = value;
				}
				return;
			}
			foreach (Sim sim2 in sims)
			{
				if (!mIsSocialPrimitive)
				{
					value = new ChallengeNode(this);
				}
				else
				{
					value = new SocialChallengeNode(this, "kActor");
					value.Name = mSocialName;
				}
				value.NodeSubjectArray = new ChallengeNodeSubject[mNodeSubjectCount];
				Array.Copy(mNodeSubjects, value.NodeSubjectArray, mNodeSubjectCount);
				mSimDictionary[sim2.SimDescription.SimDescriptionId] = value;
			}
		}

		public override string GetCompleterName()
		{
			if (mSimDictionary != null)
			{
				foreach (KeyValuePair<ulong, ChallengeNode> item in mSimDictionary)
				{
					if (item.Value.Fulfilled)
					{
						// Fulfilled sims that have no instantiated Sim are skipped.
						Sim createdSim = SimDescription.GetCreatedSim(item.Key);
						if (createdSim != null)
						{
							return createdSim.Name;
						}
					}
				}
			}
			return string.Empty;
		}

		public override void HouseholdChanged()
		{
			if (PlumbBob.SelectedActor != null && PlumbBob.SelectedActor.Household != null && PlumbBob.SelectedActor.Household.Sims != null)
			{
				PatchNodes(PlumbBob.SelectedActor.Household.Sims);
			}
		}

		public override void PlayerLeftGame()
		{
			DisposeNodes();
		}

		public override void Reset(ulong simID)
		{
			// A simID of 0 resets every active node; inactive entries are never reset.
			if (simID == 0)
			{
				foreach (KeyValuePair<ulong, ChallengeNode> item in mSimDictionary)
				{
					item.Value.Reset();
				}
			}
			else if (mSimDictionary.ContainsKey(simID))
			{
				mSimDictionary[simID].Reset();
			}
		}

		public override bool HasBeenFulfilled(ulong simId)
		{
			if (mSimDictionary != null && mSimDictionary.ContainsKey(simId) && mSimDictionary[simId].Fulfilled)
			{
				return true;
			}
			return false;
		}

		public override void Save(CustomXmlWriter xmlWriter)
		{
			base.Save(xmlWriter);
			bool flag = false;
			xmlWriter.WriteElementString("CircumstanceType", "Sim");
			// After DisposeNodes, the dictionary is rebuilt from the saved XML so that progress
			// survives this save. forceAddNodes puts every saved entry into mSimDictionary, so the
			// null inactive dictionary is never touched.
			if (mSimDictionary == null && mXmlNodeFromSaveData != null)
			{
				mSimDictionary = new PairedListDictionary<ulong, ChallengeNode>();
				BuildSimDictionaryFromXmlSaveData(forceAddNodes: true);
				flag = true;
			}
			if (mSimDictionary != null)
			{
				foreach (KeyValuePair<ulong, ChallengeNode> item in mSimDictionary)
				{
					xmlWriter.WriteStartElement("ChallengeNode");
					// SimId comes before the node's own fields; BuildSimDictionaryFromXmlSaveData
					// reads it back from the same element.
					xmlWriter.WriteElementString("SimId", item.Key.ToString());
					item.Value.Save(xmlWriter);
					xmlWriter.WriteEndElement();
				}
			}
			if (mInactiveSimDictionary != null)
			{
				foreach (KeyValuePair<ulong, ChallengeNode> item2 in mInactiveSimDictionary)
				{
					xmlWriter.WriteStartElement("ChallengeNode");
					xmlWriter.WriteElementString("SimId", item2.Key.ToString());
					item2.Value.Save(xmlWriter);
					xmlWriter.WriteEndElement();
				}
			}
			// The temporary rebuild is discarded, which restores the disposed state.
			if (flag && mSimDictionary != null)
			{
				mSimDictionary.Clear();
				mSimDictionary = null;
			}
		}

		public override string ToString()
		{
			return "DynamicChallengeSimCircumstance" + base.ToString();
		}

		private void BuildSimDictionaryFromXmlSaveData(bool forceAddNodes)
		{
			if (mXmlNodeFromSaveData != null)
			{
				XmlNodeList childNodes = mXmlNodeFromSaveData.ChildNodes;
				foreach (XmlNode item in childNodes)
				{
					if (item.Name.Equals("ChallengeNode"))
					{
						ulong simId = ulong.Parse(item["SimId"].InnerText);
						float num = float.Parse(item["InternalCount"].InnerText);
						bool fulfilled = bool.Parse(item["Fulfilled"].InnerText);
						uint completionCount = 0u;
						XmlNode xmlNode = item["CompletionCount"];
						if (xmlNode != null)
						{
							completionCount = uint.Parse(xmlNode.InnerText);
						}
						// When forced, a missing sim gets a plain ChallengeNode, so every saved
						// entry lands in the active dictionary.
						if (forceAddNodes && !mSimDictionary.ContainsKey(simId))
						{
							mSimDictionary[simId] = new ChallengeNode(this);
						}
						if (mSimDictionary.ContainsKey(simId))
						{
							mSimDictionary[simId].InternalCount = num;
							mSimDictionary[simId].Fulfilled = fulfilled;
							mSimDictionary[simId].CompletionCount = completionCount;
						}
						else
						{
							// Entries for untracked sims become plain nodes without subjects, kept
							// only for saving.
							mInactiveSimDictionary[simId] = new ChallengeNode(this);
							mInactiveSimDictionary[simId].InternalCount = num;
							mInactiveSimDictionary[simId].Fulfilled = fulfilled;
							mInactiveSimDictionary[simId].CompletionCount = completionCount;
						}
					}
				}
			}
		}

		internal override bool RunFeedbackFunction(Event e)
		{
			bool result = false;
			try
			{
				Sim sim = (e.Actor as Sim);
				Sim sim2 = null;
				ChallengeNode challengeNode = null;
				// The acting sim must already have a node; otherwise only the third-party branch
				// below can count the event.
				if (sim != null && sim.SimDescription != null && mSimDictionary != null && mSimDictionary.ContainsKey(sim.SimDescription.SimDescriptionId) && mSimDictionary[sim.SimDescription.SimDescriptionId] != null)
				{
					challengeNode = mSimDictionary[sim.SimDescription.SimDescriptionId].Copy();
					sim2 = (e.TargetObject as Sim);
					if (mPotentialStartFunction != null)
					{
						List<ChallengeNodeSubject> list = mPotentialStartFunction(e, challengeNode, sim);
						// Tries each candidate subject in turn and ORs the helper results together,
						// as the third-party branch does.
						foreach (ChallengeNodeSubject item in list)
						{
							challengeNode.NodeSubject = item;
							result = (RunFeebackFunctionHelper(e, challengeNode, sim, sim2) || result);
						}
					}
					else
					{
						result = RunFeebackFunctionHelper(e, challengeNode, sim, sim2);
					}
					mSimDictionary[sim.SimDescription.SimDescriptionId] = challengeNode;
				}
				else if (IsSatisfiableByThirdParty && mSimDictionary != null)
				{
					foreach (ulong key in mSimDictionary.Keys)
					{
						SimDescription simDescription = SimDescription.Find(key);
						if (simDescription == null)
						{
							continue;
						}
						Sim createdSim = simDescription.CreatedSim;
						if (createdSim != null)
						{
							challengeNode = mSimDictionary[createdSim.SimDescription.SimDescriptionId].Copy();
							sim2 = (e.TargetObject as Sim);
							if (mPotentialStartFunction != null)
							{
								List<ChallengeNodeSubject> list2 = mPotentialStartFunction(e, challengeNode, createdSim);
								foreach (ChallengeNodeSubject item2 in list2)
								{
									challengeNode.NodeSubject = item2;
									result = (RunFeebackFunctionHelper(e, challengeNode, createdSim, sim2) || result);
								}
							}
							else
							{
								result = RunFeebackFunctionHelper(e, challengeNode, createdSim, sim2);
							}
						}
					}
				}
			}
			catch (Exception)
			{
			}
			return result;
		}

		private bool RunFeebackFunctionHelper(Event e, ChallengeNode node, Sim sim, Sim targetAsSim)
		{
			bool result = RunCheckFunction(node, sim);
			// A null feedback function means a passing check alone never counts as a completion.
			if (result && mFeedbackFunction != null)
			{
				ChallengeFeedbackResult challengeFeedbackResult = mFeedbackFunction(e, node, sim);
				if (challengeFeedbackResult.Result)
				{
					node.CompletionCount++;
					node.InternalCount = 0f;
					// The node is stored back at once, so the completion is kept even in the
					// third-party path.
					mSimDictionary[sim.SimDescription.SimDescriptionId] = node;
					if (node.CompletionCount >= mNecessaryCompletions)
					{
						if (!node.Fulfilled && mTriggerEvent != EventTypeId.kChallengeCircumstanceFulfilled)
						{
							node.Fulfilled = true;
							// The sim's description ID goes into the event as the ID of the
							// completer.
							EventTracker.SendEvent(new CircumstanceFulfilledEvent(e, this, node, sim.SimDescription.SimDescriptionId));
						}
						node.Fulfilled = true;
						return node.Fulfilled;
					}
				}
			}
			return false;
		}
	}
}
