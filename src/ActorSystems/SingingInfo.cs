/*
 * Tracks which singing compositions a Sim knows, and defines the social and solo interactions that
 * teach, sing and perform them. ParseSongData fills a static catalog of regular and romantic songs
 * from the SingingSongs data. Each Sim's SingingInfo holds lists that point into that catalog. The
 * lists grow through CompositionLearned, or automatically when the Sim has a song's TraitToKnow,
 * and they persist as name keys through ExportContent and ImportContent. The interaction
 * definitions read those lists to offer one menu entry per song. Each running interaction settles
 * on a song, then builds voice clip names from the song's romance flag, the Sim's age and
 * GetCountryCode's letter as animation events arrive. Import and every trait check depend on the
 * catalog having been parsed first.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.PetSystems;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.Controller;
using System;
using System.Collections.Generic;

namespace Sims3.Gameplay.ActorSystems
{
	/// <summary>
	/// Per-Sim record of known songs, kept in two lists split by IsRomanticTrack. A SimDescription
	/// must be attached, through the constructor or SetSimDesctiption, before either known-song
	/// property is read, because CheckCulture reads its age and traits.
	/// </summary>
	[Persistable]
	public class SingingInfo : Sims3.SimIFace.CustomContent.IExportableContent
	{
		public SingingInfo()
		{
		}

		public SingingInfo(SimDescription simDesc)
		{
			mSimDesc = simDesc;
		}

		/// <summary>
		/// Each read first runs CheckCulture, so the list can grow on a read. The live backing list
		/// is returned, so changes callers make to it persist.
		/// </summary>
		public List<SingingInfo.SingingComposition> KnownCompositions
		{
			get
			{
				CheckCulture();
				return mKnownCompositions;
			}
		}

		public List<SingingInfo.SingingComposition> KnownRomanticCompositions
		{
			get
			{
				CheckCulture();
				return mKnownRomanticCompositions;
			}
		}

		/// <summary>
		/// Builds a new list on every call, with regular songs first and then romantic ones. Adding
		/// to it stores nothing, and the two property reads run the trait scan twice per call.
		/// </summary>
		public List<SingingInfo.SingingComposition> AllKnownCompositions
		{
			get
			{
				List<SingingInfo.SingingComposition> list = new List<SingingInfo.SingingComposition>();
				list.AddRange(KnownCompositions);
				list.AddRange(KnownRomanticCompositions);
				return list;
			}
		}

		/// <summary>
		/// Adds every catalog song whose TraitToKnow the Sim has: regular songs from child age,
		/// romantic songs from teen age. A child with a romantic song's trait does not gain that
		/// song until the Sim is a teen and the list is read again.
		/// </summary>
		private void CheckCulture()
		{
			if (mSimDesc.ChildOrAbove)
			{
				foreach (SingingInfo.SingingComposition singingComposition in SingingInfo.SingingCompositions)
				{
					if (mSimDesc.TraitManager.HasElement(singingComposition.TraitToKnow) && !mKnownCompositions.Contains(singingComposition))
					{
						CompositionLearned(singingComposition);
					}
				}
			}
			if (mSimDesc.TeenOrAbove)
			{
				foreach (SingingInfo.SingingComposition singingComposition2 in SingingInfo.SingingRomanticCompositions)
				{
					if (mSimDesc.TraitManager.HasElement(singingComposition2.TraitToKnow) && !mKnownRomanticCompositions.Contains(singingComposition2))
					{
						CompositionLearned(singingComposition2);
					}
				}
			}
		}

		/// <summary>
		/// Looks the key up in both catalogs; an unknown key is silently ignored.
		/// </summary>
		public void CompositionLearned(string nameKey)
		{
			SingingInfo.SingingComposition composition = GetComposition(nameKey);
			if (composition != null)
			{
				CompositionLearned(composition);
			}
		}

		/// <summary>
		/// Sends the song to the list that matches its romance flag and skips it if it is already
		/// there. The presence check uses SingingComposition.Equals, so a different object with the
		/// same NameKey counts as a duplicate.
		/// </summary>
		public void CompositionLearned(SingingInfo.SingingComposition comp)
		{
			if (comp.IsRomanticTrack)
			{
				if (!mKnownRomanticCompositions.Contains(comp))
				{
					mKnownRomanticCompositions.Add(comp);
				}
			}
			else if (!mKnownCompositions.Contains(comp))
			{
				mKnownCompositions.Add(comp);
			}
		}

		/// <summary>
		/// Takes the imported object's list references instead of copying entries. After the call,
		/// both SingingInfo objects share the same two lists, and a song learned through either one
		/// shows in both.
		/// </summary>
		public void MergeSingingInfo(SingingInfo importedInfo)
		{
			mKnownCompositions = importedInfo.mKnownCompositions;
			mKnownRomanticCompositions = importedInfo.mKnownRomanticCompositions;
		}

		public void SetSimDesctiption(SimDescription simDescription)
		{
			mSimDesc = simDescription;
		}

		/// <summary>
		/// Linear search of the regular catalog, then the romantic one. It returns the catalog
		/// instance itself, or null when no entry has that key.
		/// </summary>
		public static SingingInfo.SingingComposition GetComposition(string nameKey)
		{
			using (List<SingingInfo.SingingComposition>.Enumerator enumerator = SingingInfo.SingingCompositions.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					SingingInfo.SingingComposition current = enumerator.Current;
					if (current.NameKey == nameKey)
					{
						return current;
					}
				}
			}
			using (List<SingingInfo.SingingComposition>.Enumerator enumerator2 = SingingInfo.SingingRomanticCompositions.GetEnumerator())
			{
				while (enumerator2.MoveNext())
				{
					SingingInfo.SingingComposition current2 = enumerator2.Current;
					if (current2.NameKey == nameKey)
					{
						return current2;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Each row of every table becomes one song, placed by its IsRomantic column; an
		/// AutoLearnTrait that fails to parse becomes TraitNames.Unknown. Rows are appended without
		/// clearing, so each call adds every row again. When no data set is found, the catalogs are
		/// left untouched.
		/// </summary>
		public static void ParseSongData()
		{
			XmlDbData xmlDbData = XmlDbData.ReadData("SingingSongs");
			if (xmlDbData == null)
			{
				return;
			}
			foreach (XmlDbTable xmlDbTable in xmlDbData.Tables.Values)
			{
				foreach (XmlDbRow xmlDbRow in xmlDbTable.Rows)
				{
					TraitNames result;
					ParserFunctions.TryParseEnum<TraitNames>(xmlDbRow["AutoLearnTrait"], out result, TraitNames.Unknown);
					SingingInfo.SingingComposition singingComposition = new SingingInfo.SingingComposition(xmlDbRow["CompositionName"], ParserFunctions.ParseBool(xmlDbRow["IsRomantic"]), result);
					if (singingComposition.IsRomanticTrack)
					{
						SingingInfo.SingingRomanticCompositions.Add(singingComposition);
					}
					else
					{
						SingingInfo.SingingCompositions.Add(singingComposition);
					}
				}
			}
		}

		/// <summary>
		/// Maps a culture trait to the letter spliced into voice clip names. China gives c and
		/// France gives f; Egypt and every other trait give e, so a song with no culture trait uses
		/// the e clips.
		/// </summary>
		protected static string GetCountryCode(TraitNames trait)
		{
			string result = "e";
			TraitNames traitNames = trait;
			if (traitNames != TraitNames.CultureChina)
			{
				if (traitNames != TraitNames.CultureEgypt)
				{
					if (traitNames == TraitNames.CultureFrance)
					{
						result = "f";
					}
				}
				else
				{
					result = "e";
				}
			}
			else
			{
				result = "c";
			}
			return result;
		}

		/// <summary>
		/// Writes each list as an array of name keys under its own id, so import can tell regular
		/// songs from romantic ones.
		/// </summary>
		public bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			ExportCompositions(writer, mKnownCompositions, 145650414u);
			ExportCompositions(writer, mKnownRomanticCompositions, 145650423u);
			return true;
		}

		/// <summary>
		/// Replaces both lists with new empty ones before filling them, so songs known before the
		/// import are dropped, not merged.
		/// </summary>
		public bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			List<SingingInfo.SingingComposition> list = new List<SingingInfo.SingingComposition>();
			mKnownCompositions = list;
			ImportCompositions(reader, list, 145650414u);
			List<SingingInfo.SingingComposition> list2 = new List<SingingInfo.SingingComposition>();
			mKnownRomanticCompositions = list2;
			ImportCompositions(reader, list2, 145650423u);
			return true;
		}

		/// <summary>
		/// A null list writes nothing and still reports success; otherwise the keys are written in
		/// list order.
		/// </summary>
		private bool ExportCompositions(IPropertyStreamWriter writer, List<SingingInfo.SingingComposition> compositions, uint hashVal)
		{
			if (compositions == null)
			{
				return true;
			}
			string[] array = new string[compositions.Count];
			int num = 0;
			foreach (SingingInfo.SingingComposition singingComposition in compositions)
			{
				array[num] = singingComposition.NameKey;
				num++;
			}
			writer.WriteString(hashVal, array);
			return true;
		}

		/// <summary>
		/// Each stored name key is resolved against the static song tables through GetComposition,
		/// so ParseSongData must already have filled those tables when this runs. A key with no
		/// matching song resolves to null and is skipped.
		/// </summary>
		private bool ImportCompositions(IPropertyStreamReader reader, List<SingingInfo.SingingComposition> compositions, uint hashVal)
		{
			string[] array;
			reader.ReadString(hashVal, out array);
			for (int i = 0; i < array.Length; i++)
			{
				SingingInfo.SingingComposition composition = GetComposition(array[i]);
				if (composition != null)
				{
					compositions.Add(composition);
				}
			}
			return true;
		}

		/// <summary>
		/// Shared catalogs filled by ParseSongData; every SingingInfo's known lists hold references
		/// to these entries.
		/// </summary>
		public static List<SingingInfo.SingingComposition> SingingCompositions = new List<SingingInfo.SingingComposition>();

		public static List<SingingInfo.SingingComposition> SingingRomanticCompositions = new List<SingingInfo.SingingComposition>();

		private SimDescription mSimDesc;

		private List<SingingInfo.SingingComposition> mKnownCompositions = new List<SingingInfo.SingingComposition>();

		private List<SingingInfo.SingingComposition> mKnownRomanticCompositions = new List<SingingInfo.SingingComposition>();

		/// <summary>
		/// Stream ids for the two known-song arrays. ExportContent and ImportContent pass the same
		/// literal values, so the two must stay in step.
		/// </summary>
		private const uint kHashKnownCompositionsClips = 145650414u;

		private const uint kHashKnownRomanticCompositionsClips = 145650423u;

		/// <summary>
		/// A catalog song. NameKey drives localization, equality and persistence. IsRomanticTrack
		/// picks its list and clip family. TraitToKnow both grants the song automatically and
		/// selects its country code.
		/// </summary>
		[Persistable]
		public class SingingComposition
		{
			public string Name
			{
				get
				{
					// The display name is looked up on every read, by appending NameKey to the
					// song table's localization prefix.
					return Localization.LocalizeString("Gameplay/Excel/SingingSongs/SingingSongs:" + NameKey, new object[0]);
				}
			}

			/// <summary>
			/// Equality and the hash code both use only NameKey, so Contains checks agree across
			/// the known lists and the catalog.
			/// </summary>
			public override bool Equals(object obj)
			{
				SingingInfo.SingingComposition singingComposition = obj as SingingInfo.SingingComposition;
				return singingComposition != null && singingComposition.NameKey == NameKey;
			}

			public override int GetHashCode()
			{
				return NameKey.GetHashCode();
			}

			/// <summary>
			/// Romantic songs always use the romer A clip. Other songs use frnder, ending in A for
			/// teens and older and in C for younger Sims. For example, a France-trait romantic song
			/// gives vo_sing_romer_f_frndlyA.
			/// </summary>
			internal string GetAudioString(Sim actor)
			{
				string countryCode = GetCountryCode(TraitToKnow);
				if (IsRomanticTrack)
				{
					return "vo_sing_romer_" + countryCode + "_frndlyA";
				}
				if (actor.SimDescription.TeenOrAbove)
				{
					return "vo_sing_frnder_" + countryCode + "_frndlyA";
				}
				return "vo_sing_frnder_" + countryCode + "_frndlyC";
			}

			private SingingComposition()
			{
			}

			public SingingComposition(string nameKey, bool isRomanticTrack, TraitNames trait)
			{
				NameKey = nameKey;
				IsRomanticTrack = isRomanticTrack;
				TraitToKnow = trait;
			}

			public string NameKey;

			public bool IsRomanticTrack;

			public TraitNames TraitToKnow;
		}

		/// <summary>
		/// Base for the song socials. Each instance carries one song and a one-element menu path,
		/// and its menu label is the song's localized name.
		/// </summary>
		public class SingingSocialDefinition : SocialInteractionA.Definition
		{
			public SingingSocialDefinition()
			{
			}

			public SingingSocialDefinition(string text, string path, SingingInfo.SingingComposition song) : base(text, new string[]
			{
				path
			}, null, false)
			{
				PickedSong = song;
			}

			protected override string GetInteractionName(Sim s, Sim target, InteractionObjectPair interaction)
			{
				return PickedSong.Name;
			}

			public SingingInfo.SingingComposition PickedSong;
		}

		public class TeachSongInteraction : SocialInteractionA
		{
			/// <summary>
			/// A definition with no song, such as Singleton, gets a random song from everything the
			/// actor knows, regular or romantic.
			/// </summary>
			public override void ConfigureInteraction()
			{
				base.ConfigureInteraction();
				SingingInfo.TeachSongInteraction.Definition definition = InteractionDefinition as SingingInfo.TeachSongInteraction.Definition;
				PickedSong = definition.PickedSong;
				if (PickedSong == null)
				{
					PickedSong = RandomUtil.GetRandomObjectFromList(Actor.SimDescription.Singing.AllKnownCompositions);
				}
				mIsLearn = definition.IsLearn;
				PostGetStateMachineCallback = StateMachineEventListenerSetup;
			}

			/// <summary>
			/// The handler stays attached for the whole social because StartSound has to count
			/// every loop event. The Target's meter starts at zero.
			/// </summary>
			private void StateMachineEventListenerSetup(SocialInteractionA ii)
			{
				ii.mCurrentStateMachine.AddPersistentSacsEventHandler(0U, StartSound);
				ProgressMeter.ShowProgressMeter(Target, 0f, ProgressMeter.GlowType.None);
			}

			/// <summary>
			/// The two Sims alternate. While mActorSinging is true the actor sings and the flag
			/// turns false; otherwise the Target answers and it turns back. Events 1005, 1011 and
			/// 1013 pick an A clip, and 1008 and 1012 pick a C clip. Any other id plays nothing and
			/// counts no loop.
			/// </summary>
			private void StartSound(StateMachineClient sender, IEvent evt)
			{
				string countryCode = SingingInfo.GetCountryCode(PickedSong.TraitToKnow);
				string text = "vo_sing_learn";
				// Only A clips carry the romantic marker; C clips are the same for both kinds of
				// song.
				string str = "";
				if (PickedSong.IsRomanticTrack)
				{
					str = "_rom";
				}
				if (mActorSinging)
				{
					uint eventId = evt.EventId;
					if (eventId != 1005U && eventId != 1011U && eventId != 1013U)
					{
						if (eventId == 1008U || eventId == 1012U)
						{
							text = text + countryCode + "C";
							mActorSinging = false;
							numLoops++;
						}
					}
					else
					{
						text = text + countryCode + str + "A";
						mActorSinging = false;
						numLoops++;
					}
					if (!mActorSinging)
					{
						Audio.StartObjectSound(Actor.ObjectId, text, false);
					}
				}
				else
				{
					string arg = "";
					// The Target's clip gets _bad whenever the loop count at this event differs
					// from MinNumLoops. For example, with MinNumLoops 3 and numLoops 1 after the
					// actor's first line, the Target's reply to event 1008 for a China song is
					// vo_sing_learnc_badC.
					if (ActionData.MinNumLoops != numLoops)
					{
						arg = "_bad";
					}
					uint eventId = evt.EventId;
					if (eventId != 1005U && eventId != 1011U && eventId != 1013U)
					{
						if (eventId == 1008U || eventId == 1012U)
						{
							text = text + countryCode + arg + "C";
							mActorSinging = true;
							numLoops++;
						}
					}
					else
					{
						text = string.Concat(new object[]
						{
							text,
							countryCode,
							str,
							arg,
							"A"
						});
						mActorSinging = true;
						numLoops++;
					}
					if (mActorSinging)
					{
						Audio.StartObjectSound(Target.ObjectId, text, false);
					}
				}
				// The first counted event only starts the exchange, so progress is (numLoops - 1)
				// / MinNumLoops. With MinNumLoops 4 and numLoops 3, the meter shows 0.5.
				if (numLoops != 0 && numLoops != 1)
				{
					ProgressMeter.UpdateProgressMeter(Target, (numLoops - 1) / (float)ActionData.MinNumLoops, ProgressMeter.GlowType.Weak);
				}
			}

			/// <summary>
			/// The learn variant does not run the social itself. Its commodity updates start and
			/// end at once. A teach variant for the same song is then pushed onto the Target's
			/// queue, so the other Sim leads. The method returns whether that was queued, and true
			/// if no instance was created.
			/// </summary>
			protected override bool Run()
			{
				if (mIsLearn)
				{
					BeginCommodityUpdates();
					EndCommodityUpdates(false);
					SingingInfo.TeachSongInteraction teachSongInteraction = new SingingInfo.TeachSongInteraction.Definition((InteractionDefinition as SingingInfo.SingingSocialDefinition).ActionKey, "", PickedSong, false).CreateInstance(Actor, Target, new InteractionPriority(InteractionPriorityLevel.High), Autonomous, true) as SingingInfo.TeachSongInteraction;
					if (teachSongInteraction != null)
					{
						return Target.InteractionQueue.AddNextIfPossible(teachSongInteraction);
					}
				}
				else
				{
					return base.Run();
				}
				return true;
			}

			/// <summary>
			/// A meter exists only once an event has been counted. It hides as a success only when
			/// the count equals MinNumLoops exactly.
			/// </summary>
			public override void Cleanup()
			{
				if (numLoops > 0)
				{
					ProgressMeter.HideProgressMeter(Target, numLoops == ActionData.MinNumLoops);
				}
				base.Cleanup();
			}

			private static string LocalizeString(string name, params object[] parameters)
			{
				return Localization.LocalizeString("Gameplay/ActorSystems/SingingInfo/TeachSongInteraction:" + name, parameters);
			}

			/// <summary>
			/// The menu text follows the direction: LearnSong when the actor asks to learn, Teach
			/// otherwise.
			/// </summary>
			public override string GetInteractionName()
			{
				if (mIsLearn)
				{
					return SingingInfo.TeachSongInteraction.LocalizeString("LearnSong", new object[0]);
				}
				return SingingInfo.TeachSongInteraction.LocalizeString("Teach", new object[0]);
			}

			/// <summary>
			/// Songless default; ConfigureInteraction picks a song at random.
			/// </summary>
			public static InteractionDefinition Singleton = new SingingInfo.TeachSongInteraction.Definition("Teach Song", string.Empty, null, false);

			/// <summary>
			/// Starts true, so the actor sings the first line.
			/// </summary>
			private bool mActorSinging = true;

			public SingingInfo.SingingComposition PickedSong;

			private bool mIsLearn;

			private int numLoops;

			private const string sLocalizationKey = "Gameplay/ActorSystems/SingingInfo/TeachSongInteraction";

			public new class Definition : SingingInfo.SingingSocialDefinition
			{
				public bool IsLearn;

				public Definition()
				{
				}

				public Definition(string text, string path, SingingInfo.SingingComposition song, bool isLearn) : base(text, path, song)
				{
					IsLearn = isLearn;
				}

				/// <summary>
				/// Ghosts can neither teach nor learn. The song must be new to whichever Sim is
				/// learning, and the teaching Sim must know at least one song.
				/// </summary>
				protected override bool Test(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (actor.SimDescription.IsGhost || target.SimDescription.IsGhost)
					{
						return false;
					}
					if (IsLearn)
					{
						if (actor.SimDescription.Singing.AllKnownCompositions.Contains(PickedSong))
						{
							return false;
						}
					}
					else if (target.SimDescription.Singing.AllKnownCompositions.Contains(PickedSong))
					{
						return false;
					}
					return actor.Posture.AllowsNormalSocials() && target.Posture.AllowsNormalSocials() && !actor.NeedsToBeGreeted(target) && ((!IsLearn && actor.SimDescription.Singing.AllKnownCompositions.Count > 0) || (IsLearn && target.SimDescription.Singing.AllKnownCompositions.Count > 0)) && base.Test(actor, target, isAutonomous, ref greyedOutTooltipCallback);
				}

				protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
				{
					SocialInteractionA socialInteractionA = new SingingInfo.TeachSongInteraction();
					socialInteractionA.Init(ref parameters);
					return socialInteractionA;
				}

				/// <summary>
				/// Offers one teach entry for each actor song the target lacks, and one learn entry
				/// for each target song the actor lacks. Regular songs need both Sims to be
				/// children or older; romantic songs need both to be teens or older. For a teen
				/// actor and a child target, only regular songs appear, in either direction.
				/// </summary>
				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results)
				{
					SingingInfo singing = actor.SimDescription.Singing;
					SingingInfo singing2 = target.SimDescription.Singing;
					string path = SingingInfo.TeachSongInteraction.LocalizeString("TeachPath", new object[0]);
					if (target.SimDescription.ChildOrAbove && actor.SimDescription.ChildOrAbove)
					{
						foreach (SingingInfo.SingingComposition singingComposition in singing.KnownCompositions)
						{
							if (!singing2.KnownCompositions.Contains(singingComposition))
							{
								results.Add(new InteractionObjectPair(new SingingInfo.TeachSongInteraction.Definition("Teach Song", path, singingComposition, false), iop.Target));
							}
						}
					}
					if (actor.SimDescription.TeenOrAbove && target.SimDescription.TeenOrAbove)
					{
						foreach (SingingInfo.SingingComposition singingComposition2 in singing.KnownRomanticCompositions)
						{
							if (!singing2.KnownRomanticCompositions.Contains(singingComposition2))
							{
								results.Add(new InteractionObjectPair(new SingingInfo.TeachSongInteraction.Definition("Teach Song Romantic", path, singingComposition2, false), iop.Target));
							}
						}
					}
					// The same scan with the roles swapped, marked IsLearn so that Run hands the
					// teaching to the target.
					path = SingingInfo.TeachSongInteraction.LocalizeString("LearnPath", new object[0]);
					if (target.SimDescription.ChildOrAbove && actor.SimDescription.ChildOrAbove)
					{
						foreach (SingingInfo.SingingComposition singingComposition3 in singing2.KnownCompositions)
						{
							if (!singing.KnownCompositions.Contains(singingComposition3))
							{
								results.Add(new InteractionObjectPair(new SingingInfo.TeachSongInteraction.Definition("Teach Song", path, singingComposition3, true), iop.Target));
							}
						}
					}
					if (actor.SimDescription.TeenOrAbove && target.SimDescription.TeenOrAbove)
					{
						foreach (SingingInfo.SingingComposition singingComposition4 in singing2.KnownRomanticCompositions)
						{
							if (!singing.KnownRomanticCompositions.Contains(singingComposition4))
							{
								results.Add(new InteractionObjectPair(new SingingInfo.TeachSongInteraction.Definition("Teach Song Romantic", path, singingComposition4, true), iop.Target));
							}
						}
					}
				}
			}
		}

		public class SingSongInteraction : SocialInteractionA
		{
			/// <summary>
			/// A songless definition sings a random regular song; romantic songs are never picked
			/// here.
			/// </summary>
			public override void ConfigureInteraction()
			{
				base.ConfigureInteraction();
				SingingInfo.SingSongInteraction.Definition definition = InteractionDefinition as SingingInfo.SingSongInteraction.Definition;
				PickedSong = definition.PickedSong;
				if (PickedSong == null)
				{
					PickedSong = RandomUtil.GetRandomObjectFromList(Actor.SimDescription.Singing.KnownCompositions);
				}
				PostGetStateMachineCallback = StateMachineEventListenerSetup;
			}

			/// <summary>
			/// The handler is registered as one-shot, not kept for later events the way
			/// TeachSongInteraction's persistent handler is.
			/// </summary>
			private void StateMachineEventListenerSetup(SocialInteractionA ii)
			{
				ii.mCurrentStateMachine.AddOneShotScriptEventHandler(0U, StartPlayingSound);
			}

			/// <summary>
			/// Events 1003 and 1007 select friendly clips, and 1004 and 1006 select bored ones,
			/// with A or C endings. Any other id leaves the text empty, and nothing plays.
			/// </summary>
			private void StartPlayingSound(StateMachineClient sender, IEvent evt)
			{
				string countryCode = SingingInfo.GetCountryCode(PickedSong.TraitToKnow);
				string text = "";
				switch (evt.EventId)
				{
				case 1003U:
					text = "vo_sing_frnder_" + countryCode + "_frndlyA";
					break;
				case 1004U:
					text = "vo_sing_frnder_" + countryCode + "_borA";
					break;
				case 1006U:
					text = "vo_sing_frnder_" + countryCode + "_borC";
					break;
				case 1007U:
					text = "vo_sing_frnder_" + countryCode + "_frndlyC";
					break;
				}
				if (!string.IsNullOrEmpty(text))
				{
					Audio.StartObjectSound(Actor.ObjectId, text, false);
				}
			}

			private static string LocalizeString(string name, params object[] parameters)
			{
				return Localization.LocalizeString("Gameplay/ActorSystems/SingingInfo/SingSongInteraction:" + name, parameters);
			}

			public static InteractionDefinition Singleton = new SingingInfo.SingSongInteraction.Definition("Sing Song", "", null);

			public SingingInfo.SingingComposition PickedSong;

			private const string sLocalizationKey = "Gameplay/ActorSystems/SingingInfo/SingSongInteraction";

			public new class Definition : SingingInfo.SingingSocialDefinition
			{
				public Definition()
				{
				}

				public Definition(string text, string path, SingingInfo.SingingComposition song) : base(text, path, song)
				{
				}

				protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
				{
					SocialInteractionA socialInteractionA = new SingingInfo.SingSongInteraction();
					socialInteractionA.Init(ref parameters);
					return socialInteractionA;
				}

				/// <summary>
				/// One entry per regular song the actor knows, whatever the target knows and
				/// whatever either Sim's age.
				/// </summary>
				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results)
				{
					SingingInfo singing = actor.SimDescription.Singing;
					string path = SingingInfo.SingSongInteraction.LocalizeString("SingPath", new object[0]);
					foreach (SingingInfo.SingingComposition singingComposition in singing.KnownCompositions)
					{
						results.Add(new InteractionObjectPair(new SingingInfo.SingSongInteraction.Definition("Sing Song", path, singingComposition), iop.Target));
					}
				}

				/// <summary>
				/// Only the actor's ghost state is checked here, unlike the teach test, which
				/// rejects either Sim. The actor needs at least one regular song.
				/// </summary>
				protected override bool Test(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return !actor.SimDescription.IsGhost && actor.Posture.AllowsNormalSocials() && target.Posture.AllowsNormalSocials() && !actor.NeedsToBeGreeted(target) && actor.SimDescription.Singing.KnownCompositions.Count > 0 && base.Test(actor, target, isAutonomous, ref greyedOutTooltipCallback);
				}
			}
		}

		public class SingSongRomanticInteraction : SocialInteractionA
		{
			public override void ConfigureInteraction()
			{
				base.ConfigureInteraction();
				SingingInfo.SingSongRomanticInteraction.Definition definition = InteractionDefinition as SingingInfo.SingSongRomanticInteraction.Definition;
				PickedSong = definition.PickedSong;
				// A songless definition falls back to a random romantic song.
				if (PickedSong == null)
				{
					PickedSong = RandomUtil.GetRandomObjectFromList(Actor.SimDescription.Singing.KnownRomanticCompositions);
				}
				PostGetStateMachineCallback = StateMachineEventListenerSetup;
			}

			private void StateMachineEventListenerSetup(SocialInteractionA ii)
			{
				ii.mCurrentStateMachine.AddOneShotScriptEventHandler(0U, StartPlayingSound);
			}

			/// <summary>
			/// Events 1001 and 1009 play the friendly romer clip, and 1002 and 1010 the bored one,
			/// all with A endings. Other ids play nothing.
			/// </summary>
			private void StartPlayingSound(StateMachineClient sender, IEvent evt)
			{
				string countryCode = SingingInfo.GetCountryCode(PickedSong.TraitToKnow);
				string text = "";
				uint eventId = evt.EventId;
				if (eventId != 1001U)
				{
					if (eventId != 1002U)
					{
						if (eventId != 1009U)
						{
							if (eventId == 1010U)
							{
								text = "vo_sing_romer_" + countryCode + "_borA";
							}
						}
						else
						{
							text = "vo_sing_romer_" + countryCode + "_frndlyA";
						}
					}
					else
					{
						text = "vo_sing_romer_" + countryCode + "_borA";
					}
				}
				else
				{
					text = "vo_sing_romer_" + countryCode + "_frndlyA";
				}
				if (!string.IsNullOrEmpty(text))
				{
					Audio.StartObjectSound(Actor.ObjectId, text, false);
				}
			}

			private static string LocalizeString(string name, params object[] parameters)
			{
				return Localization.LocalizeString("Gameplay/ActorSystems/SingingInfo/SingSongRomanticInteraction:" + name, parameters);
			}

			public static InteractionDefinition Singleton = new SingingInfo.SingSongRomanticInteraction.Definition("Sing Song", "", null);

			public SingingInfo.SingingComposition PickedSong;

			private const string sLocalizationKey = "Gameplay/ActorSystems/SingingInfo/SingSongRomanticInteraction";

			public new class Definition : SingingInfo.SingingSocialDefinition
			{
				public Definition()
				{
				}

				public Definition(string text, string path, SingingInfo.SingingComposition song) : base(text, path, song)
				{
				}

				protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
				{
					SocialInteractionA socialInteractionA = new SingingInfo.SingSongRomanticInteraction();
					socialInteractionA.Init(ref parameters);
					return socialInteractionA;
				}

				/// <summary>
				/// Entries appear only when the target can have romance with the actor, one for
				/// each romantic song the actor knows.
				/// </summary>
				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results)
				{
					SingingInfo singing = actor.SimDescription.Singing;
					string path = SingingInfo.SingSongRomanticInteraction.LocalizeString("SingPath", new object[0]);
					if (target.CanHaveRomanceWith(actor))
					{
						foreach (SingingInfo.SingingComposition singingComposition in singing.KnownRomanticCompositions)
						{
							results.Add(new InteractionObjectPair(new SingingInfo.SingSongRomanticInteraction.Definition("Sing Song Romantic", path, singingComposition), iop.Target));
						}
					}
				}

				/// <summary>
				/// Beyond romance eligibility and posture, the actor must know a romantic song and
				/// must not feel betrayed by the target.
				/// </summary>
				protected override bool Test(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (actor.SimDescription.IsGhost)
					{
						return false;
					}
					BuffBetrayed.BuffInstanceBetrayed buffInstanceBetrayed;
					return target.CanHaveRomanceWith(actor) && actor.Posture.AllowsNormalSocials() && target.Posture.AllowsNormalSocials() && !actor.NeedsToBeGreeted(target) && actor.SimDescription.Singing.KnownRomanticCompositions.Count > 0 && !BuffBetrayed.DoesSimFeelBetrayed(actor, target.SimDescription, out buffInstanceBetrayed) && base.Test(actor, target, isAutonomous, ref greyedOutTooltipCallback);
				}
			}
		}

		public class PerformSing : InteractionInstance<Sim, Sim>
		{
			/// <summary>
			/// No base ConfigureInteraction is called here. A songless definition picks from
			/// regular and romantic songs alike.
			/// </summary>
			public override void ConfigureInteraction()
			{
				SingingInfo.PerformSing.Definition definition = InteractionDefinition as SingingInfo.PerformSing.Definition;
				PickedSong = definition.PickedSong;
				if (PickedSong == null)
				{
					PickedSong = RandomUtil.GetRandomObjectFromList(Actor.SimDescription.Singing.AllKnownCompositions);
				}
			}

			/// <summary>
			/// Age is checked first: a child always gets the frnder C clip, even for a romantic
			/// song. Teens and older get the romer or frnder A clip, by the song's flag.
			/// </summary>
			private void StartPlayingSound(StateMachineClient sender, IEvent evt)
			{
				string countryCode = SingingInfo.GetCountryCode(PickedSong.TraitToKnow);
				string text = "";
				if (Actor.SimDescription.TeenOrAbove)
				{
					if (PickedSong.IsRomanticTrack)
					{
						text = "vo_sing_romer_" + countryCode + "_frndlyA";
					}
					else
					{
						text = "vo_sing_frnder_" + countryCode + "_frndlyA";
					}
				}
				else
				{
					text = "vo_sing_frnder_" + countryCode + "_frndlyC";
				}
				if (!string.IsNullOrEmpty(text))
				{
					Audio.StartObjectSound(Actor.ObjectId, text, false);
				}
			}

			/// <summary>
			/// The broadcaster is created before the animation, so nearby Sims reach
			/// OnSingEnterCallback while the song plays. The animation is chosen by the song's
			/// flag. The sound handler is added before Play Animation so it can catch that
			/// animation's events, and the broadcaster is disposed after Exit.
			/// </summary>
			protected override bool Run()
			{
				mBroadcaster = new ReactionBroadcaster(Actor, PerformSing.kSingPerformBroadcast, OnSingEnterCallback);
				BeginCommodityUpdates();
				EnterStateMachine("solo_generic", "Enter", "x");
				if (PickedSong.IsRomanticTrack)
				{
					SetParameter("AnimationName", "a2a_soc_neutral_learnSong_romantic_neutral_neutral_x");
				}
				else
				{
					SetParameter("AnimationName", "a2a_soc_neutral_singFriendly_friendly_neutral_x");
				}
				AddOneShotScriptEventHandler(0U, StartPlayingSound);
				AnimateSim("Play Animation");
				AnimateSim("Exit");
				EndCommodityUpdates(true);
				mBroadcaster.Dispose();
				return true;
			}

			public override string GetInteractionName()
			{
				return PickedSong.Name;
			}

			/// <summary>
			/// Disposes the broadcaster whenever one was created, which also covers an interaction
			/// that stops before Run reaches its own dispose call.
			/// </summary>
			public override void Cleanup()
			{
				if (mBroadcaster != null)
				{
					mBroadcaster.Dispose();
				}
				base.Cleanup();
			}

			/// <summary>
			/// Reactions are tried in order, and the first match wins: fan traits or buffs cheer, a
			/// party animal or the Blizzard buff gives a party reaction, a Sim without any
			/// disliking trait watches, and the rest boo. A Sim who is both Friendly and Grumpy
			/// therefore cheers. Pets get a queued neutral pet reaction instead.
			/// </summary>
			private void OnSingEnterCallback(Sim s, ReactionBroadcaster broadcaster)
			{
				if (!s.IsPet)
				{
					if (s.TraitManager.HasAnyElement(new TraitNames[]
					{
						TraitNames.Virtuoso,
						TraitNames.Friendly,
						TraitNames.Excitable,
						TraitNames.Artistic,
						TraitNames.EasilyImpressed,
						TraitNames.Good,
						TraitNames.HopelessRomantic,
						TraitNames.FamilyOriented
					}) || s.BuffManager.HasAnyElement(new BuffNames[]
					{
						BuffNames.GleefulGrape,
						BuffNames.RaspberryRomance
					}))
					{
						s.PlayReaction(ReactionTypes.Cheer, broadcaster.BroadcastingObject as GameObject, ReactionSpeed.Immediate);
						// When no relationship is returned, the reaction still plays, with no
						// liking change.
						Relationship relationship = Relationship.Get(s, broadcaster.BroadcastingObject as Sim, false);
						if (relationship != null)
						{
							relationship.LTR.UpdateLiking(PerformSing.kSingingPositiveReactBoost);
							return;
						}
					}
					else if (s.HasTrait(TraitNames.PartyAnimal) || s.BuffManager.HasElement(BuffNames.Blizzard))
					{
						s.PlayReaction(ReactionTypes.TraitPartyAnimal, broadcaster.BroadcastingObject as GameObject, ReactionSpeed.Immediate);
						Relationship relationship2 = Relationship.Get(s, broadcaster.BroadcastingObject as Sim, false);
						if (relationship2 != null)
						{
							relationship2.LTR.UpdateLiking(PerformSing.kSingingPositiveReactBoost);
							return;
						}
					}
					else if (!s.TraitManager.HasAnyElement(new TraitNames[]
					{
						TraitNames.NoSenseOfHumor,
						TraitNames.MeanSpirited,
						TraitNames.HotHeaded,
						TraitNames.DislikesChildren,
						TraitNames.Grumpy,
						TraitNames.Evil,
						TraitNames.CantStandArt
					}))
					{
						s.PlayReaction(ReactionTypes.Watch, broadcaster.BroadcastingObject as GameObject, ReactionSpeed.Immediate);
						Relationship relationship3 = Relationship.Get(s, broadcaster.BroadcastingObject as Sim, false);
						if (relationship3 != null)
						{
							relationship3.LTR.UpdateLiking(PerformSing.kSingingNeutralReactBoost);
							return;
						}
					}
					else
					{
						// Booing changes no liking.
						s.PlayReaction(ReactionTypes.Boo, broadcaster.BroadcastingObject as GameObject, ReactionSpeed.Immediate);
						return;
					}
				}
				else
				{
					s.InteractionQueue.Add(PetReactions.ReactNeutralPet.Singleton.CreateInstance(broadcaster.BroadcastingObject as GameObject, s, new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior), true, false));
				}
			}

			[Tunable]
			[TunableComment("Params for the reactioin broadcaster")]
			private static ReactionBroadcasterParams kSingPerformBroadcast = new ReactionBroadcasterParams();

			/// <summary>
			/// The default positive boost is 5 and the neutral one is 2, so cheering or a party
			/// reaction raises liking more than watching does.
			/// </summary>
			[Tunable]
			[TunableComment("LTR boost for seeing a sim singing and reacting positively")]
			private static float kSingingPositiveReactBoost = 5f;

			[Tunable]
			[TunableComment("LTR boost for seeing a sim singing and reacting neutrally")]
			private static float kSingingNeutralReactBoost = 2f;

			public static readonly ISoloInteractionDefinition Singleton = new SingingInfo.PerformSing.Definition();

			private SingingInfo.SingingComposition PickedSong;

			private ReactionBroadcaster mBroadcaster;

			/// <summary>
			/// Self-targeted definition that carries one song and a prebuilt menu path.
			/// </summary>
			private sealed class Definition : SoloSimInteractionDefinition<SingingInfo.PerformSing>
			{
				public SingingInfo.SingingComposition PickedSong;

				public string[] mPath;

				public Definition()
				{
				}

				public Definition(string[] path, SingingInfo.SingingComposition song)
				{
					PickedSong = song;
					mPath = path;
				}

				public override string[] GetPath(bool isFemale)
				{
					return mPath;
				}

				protected override string GetInteractionName(Sim s, Sim target, InteractionObjectPair interaction)
				{
					return PickedSong.Name;
				}

				/// <summary>
				/// Offered only when actor and target are the same Sim, the actor is not a ghost,
				/// and the actor knows at least one song.
				/// </summary>
				protected override bool Test(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return !actor.SimDescription.IsGhost && actor == target && actor.SimDescription.Singing.AllKnownCompositions.Count > 0;
				}

				/// <summary>
				/// Builds the one-element menu path once, the localized PerformSing name plus an
				/// ellipsis. That same array is shared by one entry per known song, regular and
				/// romantic.
				/// </summary>
				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results)
				{
					SingingInfo singing = actor.SimDescription.Singing;
					string[] array = new string[1];
					int num = 0;
					string str = Localization.LocalizeString("Gameplay/Abstracts/ScriptObject/PerformSing:InteractionName", new object[0]);
					string str2 = Localization.Ellipsis;
					array[num] = str + str2;
					foreach (SingingInfo.SingingComposition singingComposition in singing.AllKnownCompositions)
					{
						results.Add(new InteractionObjectPair(new SingingInfo.PerformSing.Definition(array, singingComposition), iop.Target));
					}
				}

				protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
				{
					SingingInfo.PerformSing performSing = new SingingInfo.PerformSing();
					performSing.Init(ref parameters);
					return performSing;
				}
			}
		}
	}
}
