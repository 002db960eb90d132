/*
 * Represents a conversation topic as a type key into ActiveTopicData, optional parameter and
 * active SimDescriptions, and a Recency time stamp in sim hours. Static helpers build topics and
 * either hand them to sims' social components or add them to conversation candidate lists. When a
 * topic is added to a list that already holds an equal one, the existing entry's recency is
 * refreshed instead. Equality looks only at type and parameter. CompareTo sorts the most recent
 * and then the highest-priority topics first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI.Controller;

namespace Sims3.Gameplay.Socializing
{
	[Persistable]
	public class ActiveTopic : IComparable<ActiveTopic>
	{
		private string mType;

		private SimDescription mParameter;

		private SimDescription mActive;

		public string mActiveGenderPossessivePronoun;

		/// <summary>
		/// Elapsed sim hours at creation or at the last UpdateRecency call. PassesTestFunction
		/// measures expiry from this value, and CompareTo truncates it to whole hours.
		/// </summary>
		public float Recency;

		public float StaticPriority => Data.StaticPriority;

		public bool CheckRecency => Data.CheckRecency;

		public string Type => mType;

		public SimDescription Parameter => mParameter;

		public SimDescription Active => mActive;

		/// <summary>
		/// Looked up by type on every access; StaticPriority and CheckRecency both read through
		/// this lookup.
		/// </summary>
		public ActiveTopicData Data => ActiveTopicData.Get(mType);

		public ActiveTopic()
		{
		}

		/// <summary>
		/// This overload skips the add when the sim has no social component. The sim's own
		/// description is used as both the parameter and the active sim.
		/// </summary>
		public static void AddToSim(Sim sim, string type)
		{
			if (sim.SocialComponent != null)
			{
				ActiveTopic topic = new ActiveTopic(type, sim.SimDescription, sim.SimDescription);
				sim.SocialComponent.AddEventTopic(topic);
			}
		}

		public static void AddToSim(Sim sim, string type, SimDescription parameter)
		{
			ActiveTopic topic = new ActiveTopic(type, parameter, sim.SimDescription);
			sim.SocialComponent.AddEventTopic(topic);
		}

		public static void AddToSim(Sim sim, string type, SimDescription parameter, SimDescription active)
		{
			ActiveTopic topic = new ActiveTopic(type, parameter, active);
			sim.SocialComponent.AddEventTopic(topic);
		}

		public static void AddToSim(Sim sim, string type, Sim parameter, Sim active)
		{
			ActiveTopic topic = new ActiveTopic(type, parameter.SimDescription, active.SimDescription);
			sim.SocialComponent.AddEventTopic(topic);
		}

		public static void AddToAllSimsInRoom(Lot lot, int roomId, string type, SimDescription parameter, Sim active)
		{
			// A single topic instance is shared by every sim in the room. A null active sim
			// produces a null active description.
			ActiveTopic topic = new ActiveTopic(type, parameter, active?.SimDescription);
			foreach (Sim sim in lot.GetSims())
			{
				if (sim.RoomId == roomId)
				{
					sim.SocialComponent.AddEventTopic(topic);
				}
			}
		}

		public static void AddToAllSimsOnLot(Lot lot, string type, SimDescription parameter, Sim active)
		{
			// Unlike the room variant, this adds the same shared instance to every sim on the lot,
			// whatever room they are in.
			ActiveTopic topic = new ActiveTopic(type, parameter, active?.SimDescription);
			foreach (Sim sim in lot.GetSims())
			{
				sim.SocialComponent.AddEventTopic(topic);
			}
		}

		/// <summary>
		/// Adds the topic only when PassesTestFunction succeeds. Through AddToList, an equal topic
		/// already in the list has its recency refreshed and is not added again.
		/// </summary>
		public static void AddToListIfPassesTests(Conversation c, List<ActiveTopic> d, ActiveTopic topic, bool inGroupTalk)
		{
			if (topic.PassesTestFunction())
			{
				AddToList(d, topic);
			}
		}

		public static void AddToListIfPassesTests(Conversation c, List<ActiveTopic> d, string type, SimDescription parameter, Sim active, bool inGroupTalk)
		{
			AddToListIfPassesTests(c, d, type, parameter, active.SimDescription, inGroupTalk);
		}

		public static void AddToListIfPassesTests(Conversation c, List<ActiveTopic> d, string type, SimDescription parameter, SimDescription active, bool inGroupTalk)
		{
			ActiveTopic topic = new ActiveTopic(type, parameter, active);
			AddToListIfPassesTests(c, d, topic, inGroupTalk);
		}

		public static void IncreaseTopic(Conversation c, string type, SimDescription parameter, SimDescription active)
		{
			ActiveTopic topic = new ActiveTopic(type, parameter, active);
			c.IncreaseTopic(topic);
		}

		public static bool HasTopic(Sim s, string topic)
		{
			if (s != null && s.SocialComponent != null)
			{
				IEnumerable<ActiveTopic> activeTopics = s.SocialComponent.ActiveTopics;
				foreach (ActiveTopic item in activeTopics)
				{
					// Matches on the ActiveTopic string from the topic's data, not on its type
					// field.
					if (topic == item.Data.ActiveTopic)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// The break stops after the first match, so at most one topic is removed.
		/// </summary>
		public static void RemoveTopicFromSim(Sim s, string topic)
		{
			if (s != null && s.SocialComponent != null)
			{
				IEnumerable<ActiveTopic> activeTopics = s.SocialComponent.ActiveTopics;
				foreach (ActiveTopic item in activeTopics)
				{
					if (topic == item.Data.ActiveTopic)
					{
						s.SocialComponent.RemoveEventTopic(item);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Equals compares type and parameter only, so a topic that differs only in its active sim
		/// counts as a duplicate. The existing entry keeps its own active sim and just has its
		/// recency refreshed.
		/// </summary>
		private static void AddToList(List<ActiveTopic> list, ActiveTopic newTopic)
		{
			foreach (ActiveTopic item in list)
			{
				if (item.Equals(newTopic))
				{
					item.UpdateRecency();
					return;
				}
			}
			list.Add(newTopic);
		}

		public ActiveTopic(string type)
		{
			mType = type;
			UpdateRecency();
		}

		public ActiveTopic(string type, SimDescription parameter, SimDescription active)
		{
			mType = type;
			mParameter = parameter;
			mActive = active;
			UpdateRecency();
		}

		public void UpdateParameter(SimDescription parameter)
		{
			mParameter = parameter;
		}

		public bool PassesTestFunction()
		{
			ActiveTopicData data = Data;
			float duration = data.Duration;
			// A Duration of 0 means the topic never expires. For example, with Duration 4, Recency
			// 10 and a current time of 14.5, the gap 4.5 exceeds 4, so the test fails.
			if (duration != 0f)
			{
				float num = SimClock.ElapsedTime(TimeUnit.Hours);
				if (num - Recency > duration)
				{
					return false;
				}
			}
			if (data.TestFunction != null)
			{
				// The test function is invoked as a static method with (parameter, active) as
				// arguments, and its result is cast to bool.
				object[] args = new object[2] { mParameter, mActive };
				bool flag = (bool)data.TestFunction.Invoke(null, args);
				return flag;
			}
			return true;
		}

		public void UpdateRecency()
		{
			Recency = SimClock.ElapsedTime(TimeUnit.Hours);
		}

		public List<SocialInteractionCandidate> GetInteractions(Sim sim, Sim target, LongTermRelationshipTypes group, bool isAutonomous)
		{
			bool initiating = false;
			// The sim counts as initiating when it is the topic's active sim, or when the topic
			// has no active sim.
			if ((sim != null && sim.SimDescription == mActive) || mActive==null)
			{
				initiating = true;
			}
			return ActionAvailabilityData.Get(sim, target, mType, group, initiating, this, isAutonomous);
		}

		public override int GetHashCode()
		{
			// Hashes the type only, which stays consistent with Equals because equal topics always
			// share a type.
			return mType.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if (obj == null || obj.GetType() != GetType())
			{
				return false;
			}
			ActiveTopic activeTopic = (ActiveTopic)obj;
			return Identical(activeTopic.Type, activeTopic.Parameter);
		}

		public bool Identical(string type, SimDescription parameter)
		{
			return Type == type && parameter == Parameter;
		}

		public int CompareTo(ActiveTopic other)
		{
			// Recency is truncated to whole hours, so 10.9 and 10.1 both become 10 and the tie
			// falls through to static priority. A return of 1 puts the other topic first, so
			// List.Sort orders more recent topics, then higher-priority ones, first. If either
			// topic has CheckRecency off, only priority decides the order.
			int num = (int)Recency;
			int num2 = (int)other.Recency;
			if (CheckRecency && other.CheckRecency)
			{
				if (num2 > num)
				{
					return 1;
				}
				if (num > num2)
				{
					return -1;
				}
			}
			if (other.StaticPriority > StaticPriority)
			{
				return 1;
			}
			if (StaticPriority > other.StaticPriority)
			{
				return -1;
			}
			return 0;
		}

		public override string ToString()
		{
			return Type;
		}
	}
}
