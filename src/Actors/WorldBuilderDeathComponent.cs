/*
 * Stores death data in two read-only holders. A dynamic object component records a grave guid and
 * a death type passed in at construction. A separate persistable record describes a chance to
 * grant a buff for some hours from a given origin, optionally gated on a trait and optionally
 * listing excluded buffs. Both types only keep the values they are built with and expose them
 * through getters; nothing here applies them.
 */
using System;
using Sims3.SimIFace;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ActorSystems;

namespace Sims3.Gameplay.Actors
{
	public class WorldBuilderDeathComponent : DynamicObjectComponent
	{


		/// <summary>
		/// Starts as InvalidObjectGuid, which is what ClaimedGrave returns when the parameterless
		/// constructor was used.
		/// </summary>
		ObjectGuid mUrnstoneID = ObjectGuid.InvalidObjectGuid;

		SimDescription.DeathType mDeathStyle;


		public override Type BaseType
		{
			get { return typeof(WorldBuilderDeathComponent); }
		}

		public ObjectGuid ClaimedGrave
		{
			get { return mUrnstoneID; }
		}

		public SimDescription.DeathType CauseOfDeath
		{
			get { return mDeathStyle; }
		}

		/// <summary>
		/// Leaves the grave guid invalid and the death type at the enum's default value.
		/// </summary>
		public WorldBuilderDeathComponent()
		{ }
		public WorldBuilderDeathComponent(GameObject o, ObjectGuid urnstoneID, SimDescription.DeathType deathStyle)
			: base(o)
		{
			mUrnstoneID = urnstoneID;
			mDeathStyle = deathStyle;
		}
	}

		
		#region GrantBuffChance
		[Persistable]
		public class GrantBuffChance
		{
			#region Variables
			
			/// <summary>
			/// Tells whether mRequiredTrait means anything; without a trait requirement it holds
			/// TraitNames.Unknown.
			/// </summary>
			bool mHasRequiredTrait;
			TraitNames mRequiredTrait;
			BuffNames mBuffToGrant;
			Origin mBuffOrigin;
			float mHoursToGrant;
			float mChanceToGrant;
			/// <summary>
			/// Null unless the constructor taking excluded buffs was used, so readers of
			/// ExcludedBuffs must handle null.
			/// </summary>
			BuffNames[] mExcludedBuffs;
			#endregion

			#region Constructors
			
			/// <summary>
			/// Leaves every field at its default: no trait requirement, enum fields at zero and a
			/// null exclusion list.
			/// </summary>
			protected GrantBuffChance()
			{
			}

			/// <summary>
			/// No trait requirement and no excluded buffs.
			/// </summary>
			public GrantBuffChance(BuffNames buffToGrant, Origin buffOrigin, float hoursToGrant, float chanceToGrant)
			{
				mHasRequiredTrait = false;
				mRequiredTrait = TraitNames.Unknown;
				mBuffToGrant = buffToGrant;
				mBuffOrigin = buffOrigin;
				mHoursToGrant = hoursToGrant;
				mChanceToGrant = chanceToGrant;
				mExcludedBuffs = null;
			}

			/// <summary>
			/// Stores the caller's array reference itself, so later changes to that array show
			/// through ExcludedBuffs.
			/// </summary>
			public GrantBuffChance(BuffNames buffToGrant, Origin buffOrigin, float hoursToGrant, float chanceToGrant, BuffNames[] excludedBuffs)
			{
				mHasRequiredTrait = false;
				mRequiredTrait = TraitNames.Unknown;
				mBuffToGrant = buffToGrant;
				mBuffOrigin = buffOrigin;
				mHoursToGrant = hoursToGrant;
				mChanceToGrant = chanceToGrant;
				mExcludedBuffs = excludedBuffs;
			}

			/// <summary>
			/// Only this constructor sets a required trait, and it cannot also take excluded buffs.
			/// </summary>
			public GrantBuffChance(TraitNames requiredTrait, BuffNames buffToGrant, Origin buffOrigin, float hoursToGrant, float chanceToGrant)
			{
				mHasRequiredTrait = true;
				mRequiredTrait = requiredTrait;
				mBuffToGrant = buffToGrant;
				mBuffOrigin = buffOrigin;
				mHoursToGrant = hoursToGrant;
				mChanceToGrant = chanceToGrant;
				mExcludedBuffs = null;
			}

			#endregion

			#region Methods

			#endregion
			
			#region Properties
			public bool HasRequiredTrait
			{
				get { return mHasRequiredTrait; }
			}


			public TraitNames RequiredTrait
			{
				get { return mRequiredTrait; }
			}


			public BuffNames BuffToGrant
			{
				get { return mBuffToGrant; }
			}


			public Origin BuffToGrantOrigin
			{
				get { return mBuffOrigin; }
			}


			public float HoursToGrant
			{
				get { return mHoursToGrant; }
			}


			/// <summary>
			/// Returned as stored with no range check, so its scale is whatever the reading code
			/// expects.
			/// </summary>
			public float ChanceToGrant
			{
				get { return mChanceToGrant; }
			}


			public BuffNames[] ExcludedBuffs
			{
				get { return mExcludedBuffs; }
			}
			#endregion
		}
		#endregion
}
