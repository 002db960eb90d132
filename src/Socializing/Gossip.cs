/*
 * Keeps a bounded list of recent gossip items, each a type plus up to two sims, and turns them
 * into quoted, localized conversation lines. Adding an item drops exact repeats of the same type
 * and argument pair. It also evicts older items about the same pair that are less interesting.
 * Retrieval filters items by validity, household, per-item tests and an optional subject. It ranks
 * them by how well the listener knows the subjects, then by interestingness, and removes the
 * winner. When nothing qualifies, made-up gossip about random sims is used instead.
 * GossipManager.CreateGossipTable must run before any lookup, since data and text are read
 * straight from its dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.Socializing
{
	public class Gossip
	{
		/// <summary>
		/// Holds at most 30 items in unique mode. Adding to a full list drops the oldest entry.
		/// </summary>
		static ForgetfulList<GossipElement> sRecentGossip = new ForgetfulList<GossipElement>(kNumGossipElements, true);
		static public String GetBestGossipTextFor(Sim speaker, Sim listener)
		{
			// No subject filter here, so any qualifying item may be chosen.
			GossipElement el = GetBestGossipElementFor(speaker, listener, null);

			Sim target1;
			Sim target2;
			if (el == null)
			{
				target1 = FindRandomSimToTalkAbout(speaker, listener, null);
				// Passing target1 as the third exclusion keeps target2 out of target1's household
				// as well.
				target2 = FindRandomSimToTalkAbout(speaker, listener, target1);

				if (target1 != null && target2 != null)
				{
					// The fabricated Untrue item is only used for this line and is never stored in
					// the list.
					el = new GossipElement(GossipType.Untrue, target1.SimDescription, target2.SimDescription);
				}
				else
				{
					return null;
				}
			}

			String text = GossipManager.GetGossipText(el, speaker, listener);
			if (String.IsNullOrEmpty(text))
			{
				return null;
			}
			else
			{
				// A found text is wrapped in literal double quotes.
				return "\"" + text + "\""; 
			}
		}

		static public String GetGossipAbout(Sim speaker, Sim listener, Sim about)
		{
			GossipElement el = GetBestGossipElementFor(speaker, listener, about);

			Sim target;
			if (el == null)
			{
				// The random sim must differ from the subject and belong to another household.
				// Without a subject, no gossip is made up.
				target = FindRandomSimToTalkAbout(speaker, listener, about);

				if (about != null && target != null)
				{
					el = new GossipElement(GossipType.Untrue, about.SimDescription, target.SimDescription);
				}
				else
				{
					return null;
				}
			}


			String text = GossipManager.GetGossipText(el, speaker, listener);
			// As in GetBestGossipTextFor, an empty result yields no text.
			if (String.IsNullOrEmpty(text))
			{
				return null;
			}
			return "\"" + text + "\"";
		}

		static public void AddGossip (GossipType t)
		{
			AddGossip (new GossipElement(t));
		}

		static public void AddGossip(GossipType t, SimDescription arg1)
		{
			AddGossip(new GossipElement(t, arg1));
		}

		static public void AddGossip(GossipType t, SimDescription arg1, SimDescription arg2)
		{
			AddGossip(new GossipElement(t, arg1, arg2));
		}

		/// <summary>
		/// Items are stored by reference, so the duplicate check compares type and the exact
		/// argument objects.
		/// </summary>
		static private void AddGossip(GossipElement e)
		{
			List<GossipElement> elementsToRemove = new List<GossipElement>();
			for (int i = 0; i < sRecentGossip.Count; ++i)
			{
				GossipElement oldElement = sRecentGossip.GetElement(i);
				if (oldElement.Type == e.Type && oldElement.Arg1 == e.Arg1 && oldElement.Arg2 == e.Arg2)
				{
					//We don't want a bunch of eisentheater messages
					return;
				}

				// The pair matches in either order. An old item about (A, B) and a new one about
				// (B, A) share a source.
				bool isFromSameSource = ((oldElement.Arg1 == e.Arg1 && oldElement.Arg2 == e.Arg2) ||
										 (oldElement.Arg1 == e.Arg2 && oldElement.Arg2 == e.Arg1));

				if (isFromSameSource)
				{
					GossipData d1 = GossipManager.GetGossipData(oldElement.Type);
					GossipData d2 = GossipManager.GetGossipData(e.Type);

					// The replacement must be strictly more interesting. With equal
					// interestingness, both items stay.
					if (d2.Interestingness > d1.Interestingness)
					{
						elementsToRemove.Add(oldElement);
					}
				}
			}

			// The new item is added before the removals. Removing an entry already evicted by a
			// full list does nothing.
			sRecentGossip.Add(e);

			// Removals are deferred so the list is not changed while the loop indexes into it.
			foreach (GossipElement element in elementsToRemove)
			{
				sRecentGossip.Remove(element);
			}
		}

		static public GossipElement GetBestGossipElementFor (Sim speaker, Sim listener, Sim about)	
		{
			// Starting from (0, 0), an item must know-score above 0 or have interestingness above
			// 0 to be picked at all.
			GossipScore bestScore = new GossipScore (0, 0);
			GossipElement bestElement = null;

			for (int i = 0; i < sRecentGossip.Count; i++)
			{
				GossipElement el = sRecentGossip.GetElement(i);
				// Items about sims whose descriptions are no longer valid are skipped.
				if (el.Arg1 != null && el.Arg1.IsValidDescription == false)
				{
					continue;
				}

				if (el.Arg2 != null && el.Arg2.IsValidDescription == false)
				{
					continue;
				}

				// This check and the next three drop any item whose subject lives with the speaker
				// or the listener.
				if (el.Arg1 != null && el.Arg1.Household == speaker.Household)
				{
					//Avoid self references after very short time
					continue;
				}

				if (el.Arg1 != null && el.Arg1.Household == listener.Household)
				{
					//Avoid self references after very short time
					continue;
				}

				if (el.Arg2 != null && el.Arg2.Household == speaker.Household)
				{
					//Avoid self references after very short time
					continue;
				}

				if (el.Arg2 != null && el.Arg2.Household == listener.Household)
				{
					//Avoid self references after very short time
					continue;
				}

				if (el.Test(speaker, listener) == false) 
				{
					continue;
				}

				// With a subject given, the item must name that sim in either slot.
				if (about != null && el.Arg1 != about.SimDescription && el.Arg2 != about.SimDescription)
				{
					continue;
				}

				GossipScore curScore = el.Score(speaker, listener);

				// Because the comparison is strict, ties keep the earlier (older) item.
				if (curScore.IsGreaterThan(bestScore))
				{
					bestScore = curScore;
					bestElement = el;
				}
			}

			if (bestElement != null)
			{
				// The chosen item is consumed, so the same gossip is not told twice.
				sRecentGossip.Remove(bestElement);
			}

			return bestElement;

		}

		const int kNumGossipElements = 30;
		static public ForgetfulList<GossipElement> CurrentGossip ()
		{
			return sRecentGossip;
		}

		static private Sim FindRandomSimToTalkAbout (Sim except1, Sim except2, Sim except3)
		{
			// Makes up to 10 random picks and returns null if every one is rejected. except1 and
			// except2 must be non-null, since their households are read.
			for (int i = 0; i < 10; i++)
			{
				Sim sim = RandomUtil.GetRandomObjectFromList<Sim>(LotManager.Actors);

				if (sim == except1)
					continue;
				if (sim == except2)
					continue;
				if (sim == except3)
					continue;
				// Only teens and older are gossiped about.
				if (sim.SimDescription.TeenOrAbove == false)
					continue;
				if (sim.Household == except1.Household)
					continue;
				if (sim.Household == except2.Household)
					continue;
				if (except3 != null && sim.Household == except3.Household)
					continue;

				return sim;
			}

			return null;
		}

		static public void ClearStatics()
		{
			// Replaces the list with a fresh empty one of the same capacity.
			sRecentGossip = new ForgetfulList<GossipElement>(kNumGossipElements, true);
		}
	}

	/// <summary>
	/// An immutable record of a gossip type and up to two subject sims. Either subject may be null.
	/// </summary>
	public class GossipElement
	{
		public GossipElement(GossipType t)
		{
			Type = t;
		}

		public GossipElement(GossipType t, SimDescription arg1)
		{
			Type = t;
			Arg1 = arg1;
		}

		public GossipElement(GossipType t, SimDescription arg1, SimDescription arg2)
		{
			Type = t;
			Arg1 = arg1;
			Arg2 = arg2;
		}

		public readonly GossipType Type;
		public readonly SimDescription Arg1;
		public readonly SimDescription Arg2;

		/// <summary>
		/// Rejects the item when the speaker or listener is a subject, or a NewJob item names a
		/// teen or younger. It also rejects it when the speaker has any trait the type's data lists
		/// as restricting.
		/// </summary>
		public bool Test(Sim speaker, Sim listener)
		{
			if (speaker.SimDescription == Arg1 || speaker.SimDescription == Arg2)
			{
				return false;
			}

			if (listener.SimDescription == Arg1 || listener.SimDescription == Arg2)
			{
				return false;
			}

			if (this.Type == GossipType.NewJob)
			{
				if (Arg1 != null && Arg1.TeenOrBelow)
				{
					return false;
				}
			}

			GossipData gossipData = GossipManager.GetGossipData(this.Type);

			foreach (TraitNames trait in gossipData.TraitsWhichRestrict)
			{
				if (speaker.TraitManager.HasElement(trait))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Familiarity is the highest HowWellWeKnowEachOther between the listener and either
		/// subject, or 0 with no relationship. Interestingness comes from the type's data.
		/// </summary>
		public GossipScore Score(Sim speaker, Sim listener)
		{
			int howWellListenersKnowsPeopleTalkedAbout = 0;

			if (Arg1 != null)
			{
				Relationship r1 = Relationship.Get(listener.SimDescription, Arg1, false);
				if (r1 != null)
				{
					LTRData d1 = LTRData.Get(r1.LTR.CurrentLTR);
					howWellListenersKnowsPeopleTalkedAbout = Math.Max(howWellListenersKnowsPeopleTalkedAbout, d1.HowWellWeKnowEachOther);
				}
			}

			if (Arg2 != null)
			{
				Relationship r2 = Relationship.Get(listener.SimDescription, Arg2, false);
				if (r2 != null)
				{
					LTRData d2 = LTRData.Get(r2.LTR.CurrentLTR);
					howWellListenersKnowsPeopleTalkedAbout = Math.Max(howWellListenersKnowsPeopleTalkedAbout, d2.HowWellWeKnowEachOther);
				}
			}
			
			GossipData gossipData = GossipManager.GetGossipData(this.Type);
			float interestingness = gossipData.Interestingness;

			foreach (TraitNames trait in gossipData.TraitsWhichEncourage)
			{
				if (speaker.TraitManager.HasElement(trait))
				{
					// Any encouraging trait on the speaker raises interestingness to
					// float.MaxValue. This item then wins any tie on familiarity.
					interestingness = Single.MaxValue;
				}
			}
			
			return new GossipScore (howWellListenersKnowsPeopleTalkedAbout, interestingness);
		}

		public String GetDebugTnsText (Sim speaker, Sim listener)
		{
			GossipScore score = Score (speaker, listener);
			// Builds a debug string holding the item's type, subject names, test result and score.
			return String.Format("Type: {0}. Arg1: {1}. Arg2: {2}.\nValid: {3}. Interestingness: {4}.\nHowWellListenerKnowTargets: {5}.\n",
					this.Type, this.Arg1 == null ? "Arg1 Null" : Arg1.FullName, this.Arg2 == null ? "Arg2 Null" : this.Arg2.FullName,
					this.Test(speaker, listener), score.Interestingness, score.HowWellListenersKnowsPeopleTalkedAbout);
		}
	}

	/// <summary>
	/// Loads per-type tuning and text from the Gossip data. It stores default texts separately from
	/// texts tied to a speaker's trait.
	/// </summary>
	public class GossipManager
	{
		static Dictionary<GossipType, GossipData> sGossipData = new Dictionary<GossipType, GossipData>();
		static Dictionary<GossipType, List<String>> sDefaultText = new Dictionary<GossipType, List<string>>();
		static Dictionary<GossipType, Dictionary<TraitNames, List<string>>> sTraitSpecificText = new Dictionary<GossipType, Dictionary<TraitNames, List<string>>>();

		static public void CreateGossipTable ()
		{
			XmlDbData instanceData = XmlDbData.ReadData("Gossip");

			ParseData(instanceData);
			ParseText(instanceData);
		}

		static public GossipData GetGossipData (GossipType type)
		{
			// Throws if the type was never loaded, so every stored gossip type needs a Data row.
			return sGossipData[type];
		}

		static public string GetGossipText(GossipElement gossip, Sim speaker, Sim listener)
		{
			string locWithObj = GetGossipTextForLocalization(gossip, speaker, listener);
			
			// The chosen text entry is appended to the localization key prefix.
			string locKey = "Gameplay/Excel/Gossip/Text:" + locWithObj;
			// Hot-spot gossip takes its text from meta-autonomy. A notification for the lot is
			// added only when text comes back, and null may be returned.
			if (gossip.Type == GossipType.HotSpotSelected)
			{
				Lot lot;
				string gossipText = Autonomy.MetaAutonomyManager.GetGossipTextAboutHotSpots(locKey, speaker, out lot);
				if (gossipText != null)
				{
					Autonomy.MetaAutonomyManager.AddNotificationForHotSpot(lot, Autonomy.HotSpotNotification.PlayerSimHeardGossip);
				}
				return gossipText;
			}
			// Arg1 must be non-null here, since it sets the grammatical gender. Both subjects are
			// passed as the string's tokens.
			return Localization.LocalizeString(gossip.Arg1.IsFemale, locKey, new object[] {
				gossip.Arg1, //Male
				gossip.Arg2 //Female	
			});
		}

		static void ParseData (XmlDbData socialData)
		{
			XmlDbTable data = socialData.Tables["Data"];

			foreach (XmlDbRow row in data.Rows)
			{
				// A name that fails to parse stays GossipType.None. A later row with the same type
				// overwrites an earlier one.
				GossipType type = GossipType.None;

				String name = row.GetString("Name");

				ParserFunctions.TryParseEnum(name, out type, GossipType.None);

				int interestingness = row.GetInt("Interestingness");
				
				List<TraitNames> encourages = new List<TraitNames>();
				ParserFunctions.TryParseCommaSeparatedList(row.GetString("TraitsWhichEncourage"), out encourages, TraitNames.Unknown);
				
				List<TraitNames> restricts = new List<TraitNames>();
				ParserFunctions.TryParseCommaSeparatedList(row.GetString("TraitsWhichRestrict"), out restricts, TraitNames.Unknown);

				GossipData d = new GossipData();

				d.Interestingness = interestingness;
				d.TraitsWhichEncourage = encourages;
				d.TraitsWhichRestrict = restricts;

				// Interestingness is read as an int and later compared as a float in GossipScore.
				sGossipData[type] = d;
			}
		}

		static void ParseText (XmlDbData socialData)
		{
			XmlDbTable text = socialData.Tables["Text"];

			foreach (XmlDbRow row in text.Rows)
			{
				GossipType type = GossipType.None; 

				ParserFunctions.TryParseEnum(row.GetString("Name"), out type, GossipType.None);

				List<TraitNames> traits = new List<TraitNames>();

				ParserFunctions.TryParseCommaSeparatedList(row.GetString("Traits"), out traits, TraitNames.Unknown);

				string gossipText = row.GetString("Text");

				// Rows without traits become default text. A row listing several traits is filed
				// once under each of them.
				if (traits.Count == 0)
				{
					if (sDefaultText.ContainsKey(type) == false)
					{
						sDefaultText[type] = new List<String>();
					}
					sDefaultText[type].Add(gossipText);
				}
				else
				{
					foreach (TraitNames trait in traits)
					{
						if (sTraitSpecificText.ContainsKey(type) == false)
						{
							sTraitSpecificText[type] = new Dictionary<TraitNames, List<string>>();
						}

						if (sTraitSpecificText[type].ContainsKey(trait) == false)
						{
							sTraitSpecificText[type][trait] = new List<string>();
						}

						sTraitSpecificText[type][trait].Add(gossipText);
					}
				}
			}
		}

		/// <summary>
		/// Walks the speaker's traits in list order, and the first trait with specific text for
		/// this type wins. That trait is then recorded in the relationship's information about the
		/// speaker.
		/// </summary>
		static string GetGossipTextForLocalization(GossipElement gossip, Sim speaker, Sim listener)
		{
			GossipType gossType = gossip.Type;

			foreach (Trait t in speaker.TraitManager.List)
			{
				TraitNames name = t.Guid;

				if (sTraitSpecificText.ContainsKey(gossType) && 
					sTraitSpecificText[gossType].ContainsKey(name))
				{
					Relationship otherPerson = Relationship.Get(speaker, listener, false);

					if (otherPerson != null)
					{
						InformationLearnedAboutSim info = otherPerson.InformationAbout(speaker);

						info.LearnTrait(name, listener.SimDescription, speaker.SimDescription);
					}
					return RandomUtil.GetRandomObjectFromList<string> (sTraitSpecificText[gossType][name]);
				}
			}

			// With no trait match, a random default line is used. This throws if the type has no
			// default rows.
			return RandomUtil.GetRandomObjectFromList<string> (sDefaultText[gossType]);
		}
	}

	/// <summary>
	/// Tuning for one gossip type: its base interestingness and the traits that force or forbid it.
	/// </summary>
	public class GossipData
	{
		public int Interestingness;
		public List<TraitNames> TraitsWhichEncourage;
		public List<TraitNames> TraitsWhichRestrict;
	}

	/// <summary>
	/// Ranks gossip by familiarity first, using interestingness only to break ties.
	/// </summary>
	public struct GossipScore
	{
		public readonly int HowWellListenersKnowsPeopleTalkedAbout;
		public readonly float Interestingness;

		public GossipScore(int howWellListenersKnowsPeopleTalkedAbout, float interestingness)
		{
			this.HowWellListenersKnowsPeopleTalkedAbout = howWellListenersKnowsPeopleTalkedAbout;
			this.Interestingness = interestingness;
		}

		/// <summary>
		/// For example, (2, 5) beats (1, 100), while (2, 7) beats (2, 5). Equal scores are not
		/// greater.
		/// </summary>
		public bool IsGreaterThan (GossipScore other)
		{
			if (this.HowWellListenersKnowsPeopleTalkedAbout > other.HowWellListenersKnowsPeopleTalkedAbout)
			{
				return true;
			}

			if (this.HowWellListenersKnowsPeopleTalkedAbout < other.HowWellListenersKnowsPeopleTalkedAbout)
			{
				return false;
			}

			return this.Interestingness > other.Interestingness;
		}

	}

	#region ForgetfullList

    /// <summary>
    /// A list capped at MaxCount that evicts its oldest entry when full. In unique mode it ignores
    /// additions already present.
    /// </summary>
    [Sims3.SimIFace.Persistable]
	public class ForgetfulList<Type> : IEnumerable<Type>
    {
        int mMaxNumEntries;
        List<Type> mMembers = new List<Type>();
        bool mbUniqueEntries;

        public ForgetfulList(int n, bool bUniqueEntries)
        {
            mMaxNumEntries = n;
            mbUniqueEntries = bUniqueEntries;
        }

        private ForgetfulList () { }

        #region IEnumerable<Type> Members

        public IEnumerator<Type> GetEnumerator()
        {
            return mMembers.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return mMembers.GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Get the maximum number of elements this list will store.
        /// </summary>
        public int MaxCount
        {
            get { return mMaxNumEntries; }
        }

        public void Add(Type x)
        {
            // In unique mode, a repeat is ignored and keeps its old position, so it is not
            // refreshed.
            if (!mbUniqueEntries || !Contains(x))
            {
                // With n = 30 and 30 entries, adding drops index 0 and then appends.
                if (mMembers.Count >= mMaxNumEntries)
                {
                    mMembers.RemoveAt(0);
                }

                mMembers.Add(x);
            }
        }

        public void Remove (Type x)
        {
            mMembers.Remove(x);
        }

        public int Count
        {
            get
            {
                return mMembers.Count;
            }
        }

        public void Clear()
        {
            mMembers.Clear();
        }

        private bool Contains(Type x)
        {
            return mMembers.Contains(x);
        }

        /// <summary>
        /// Walks from the start for each call, so indexing every element is quadratic. A negative
        /// or too-large index ends the walk and throws.
        /// </summary>
        public Type GetElement(int index)
        {
            foreach (Type o in mMembers)
            {
                if (index == 0)
                {
                    return o;
                }
                index--;
            }
            throw new IndexOutOfRangeException();
        }
    }
	#endregion
}
