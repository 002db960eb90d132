/*
 * Defines the saved data for triggers and activated behaviors. WorldBuilderSaveInfo maps each
 * Trigger to a TriggerInfo and each ActivatedBehavior to an ActivatedBehaviorInfo. A TriggerInfo
 * lists the behaviors its trigger links to. An ActivatedBehaviorInfo holds a runtime callback plus
 * notification text and an effects flag.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.WorldBuilderUtil;
using Sims3.SimIFace;
using Sims3.UI;
namespace Sims3.Gameplay.ObjectComponents
{
	internal class TombObjectComponent
	{
		[Persistable]
		internal class WorldBuilderSaveInfo : IWorldBuilderData
		{
			public Dictionary<Trigger, TriggerInfo> Triggers = new Dictionary<Trigger, TriggerInfo>();

			public Dictionary<ActivatedBehavior, ActivatedBehaviorInfo> ActivatedBehaviors = new Dictionary<ActivatedBehavior, ActivatedBehaviorInfo>();

			public WorldBuilderSaveInfo()
			{
			}

			public WorldBuilderSaveInfo(Dictionary<Trigger, TriggerInfo> triggersLinkedToActivatedBehaviors, Dictionary<ActivatedBehavior, ActivatedBehaviorInfo> activatedBehaviors)
			{
				// The dictionaries are copied, so later adds or removes on the caller's
				// dictionaries leave this save info unchanged, though the TriggerInfo and
				// ActivatedBehaviorInfo objects stay shared.
				Triggers = new Dictionary<Trigger, TriggerInfo>(triggersLinkedToActivatedBehaviors);
				ActivatedBehaviors = new Dictionary<ActivatedBehavior, ActivatedBehaviorInfo>(activatedBehaviors);
			}
		}

		[Persistable]
		internal class TriggerInfo
		{
			public string TNSText;

			/// <summary>
			/// Each entry pairs an ObjectGuid with an ActivatedBehavior, and one trigger may hold
			/// several; the list starts empty.
			/// </summary>
			public List<KeyValuePair<ObjectGuid, ActivatedBehavior>> LinksToActivatedBehaviors = new List<KeyValuePair<ObjectGuid, ActivatedBehavior>>();
		}

		[Persistable]
		internal class ActivatedBehaviorInfo
		{
			/// <summary>
			/// Excluded from persistence, so the delegate is not stored with TNSText and
			/// PlayCauseEffectFX.
			/// </summary>
			[Persistable(false)]
			public ActivatedBehaviorCallback ActivatedBehaviorCallback;

			public string TNSText;

			public bool PlayCauseEffectFX;
		}
	}
}
