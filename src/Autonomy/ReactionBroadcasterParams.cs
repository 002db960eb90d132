/*
 * Holds the tuning for one reaction broadcaster as public fields with defaults: its range, how it
 * grows and repeats, its lifetime, and who it affects. The same settings also cover mounted horses
 * and riders. The fields can be set directly, and the class is marked for persistence. Clone gives
 * a separate copy that can be adjusted without touching the source. The copy is shallow, so the
 * two array fields still point at the same arrays as the original.
 */
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.Autonomy
{
	/// <summary>
	/// Specifies reactive triggers for a reaction broadcaster that effects a Sim
	/// </summary>
	[Persistable]
	public class ReactionBroadcasterParams
	{
		#region Attributes

        [TunableComment("The effect range of the broadcaster in meters.")]
		public float PulseRadius = 3.0f;

		[TunableComment("Specifies whether or not the broadcaster effects object through walls that define an enclosed room boundary.")]
		public bool AffectBroadcasterRoomOnly = true;

		[TunableComment("Specifies whether or not the broadcaster only effects Sims with line-of-sight to the broadcasting object.")]
		public bool ReactorLineOfSight = false;

		[TunableComment("Specifies whether or not the broadcaster only effects Sims which pass a \"could-see\" check to the broadcasting object (i.e., they are not in their frontal vision cone but there are no objects between the two actors so the reactor could hypothetically see if they turned around).")]
		public bool ReactorCouldSeeCheck = false;

		/// <summary>
		/// PulseRepeatTime is an int, while TimeToFullPulseExpansion and TimeDuration are floats,
		/// so only those two can hold fractional sim minutes.
		/// </summary>
		[TunableComment("A repeat time in sim minutes with which a Sim is pulsed with the OnEnter effects of the broadcaster as long as they reside within the broadcaster's range.  A value of -1 means the pulse never repeats.")]
		public int PulseRepeatTime = 20;

		[TunableComment("The time in sim minutes over which the broadcaster range expands from 0 meters to the PulseRadius (the broadcaster range is instantaneously set to PulseRadius if zero minutes is specified).")]
		public float TimeToFullPulseExpansion = 0;

		[TunableComment("DO NOT TUNE a value of -1 unless you speak with the GPE first.  A value of -1 means that the broadcaster pulses until manually deleted by the scripter.  Otherwise it is the lifetime in sim minutes after which the broadcaster is deleted.")]
		public float TimeDuration = -1.0f;

		[TunableComment("The AutonomyLevel at which this reaction fires")]
		public AutonomyLevel AutonomyLevelToReact = AutonomyLevel.One;

		[TunableComment("The max number of sims that PulseSims will consider in one tick (the more we do, the less efficient (but more responsive) the reaction will be)")]
		public int MaxSimsToProcessPerTick = 10;

		[TunableComment("Whether or not the Sim will react anew to the broadcaster when exiting and re-entering the radius of the broadcaster. Do NOT tune to false if you have an ExitCallback or ExitInteraction.")]
		public bool ReactOnRepeatedEntry = true;

		[TunableComment("If true, your sim will be pulsed every time the broadcaster pulses.  Set to false if you only want to be pulsed once per time entering the broadcaster.")]
		public bool ReactToMultiplePulses = true;

		[TunableComment("List of species flags that this reaction broadcaster should broadcast to.  Valid entries are Human, Horse, Cat, Dog, LittleDog or a comma separated list of several of these.")]
		public CASAgeGenderFlags[] SpeciesToEffect = new CASAgeGenderFlags[]{CASAgeGenderFlags.Human};

		[TunableComment("Setting InteractionProhibitsOverlay to true means that if the Sim chooses to use the interaction then the overlay is omitted.  I.e., either the interaction or the overlay is played but not both.")]
		public bool InteractionProhibitsOverlay = false;

		[TunableComment("The MountedReactionType played by mounted horses and riders, instead of doing the normal behavior. If both enter and exit are set to none, mounted sims will not play a mounted reaction. What reaction to play when: [Entering the broadcaster (or initial pulse), exiting the broadcaster].")]
        public MountedReactionType[] MountedReactionTypes = new MountedReactionType[] { MountedReactionType.None, MountedReactionType.None };

		[TunableComment("If true, mounted sims will attempt to do the normal non-mounted behavior for this broadcaster while mounted. If true, this will cause the sim to ignore all other mounted reaction specific params. Note: This may or may not work! Test thoroughly when setting this to true.")]
		public bool MountedSimsDoNonMountedBehavior = false;
		
        /// <summary>
        /// This defaults to false while ReactToMultiplePulses defaults to true. Under default
        /// tuning, a mounted Sim gets its OnEnter mounted reaction once per entry, while an
        /// unmounted Sim is pulsed on each pulse.
        /// </summary>
        [TunableComment("If true, your mounted sim will play the OnEnter MountedReactionType specified in MountedReactionTypes on every pulse. Set to false if you only want to be pulsed once per time entering the broadcaster.")]
		public bool MountedReactToMultiplePulses = false;

		#endregion Attributes

        #region Public methods

        /// <summary>
        /// MemberwiseClone copies each field value. The numbers, bools and enums become
        /// independent, but the two arrays stay shared. Writing an element such as
        /// clone.SpeciesToEffect[0] also changes the source, while assigning a new array to the
        /// clone does not.
        /// </summary>
        public ReactionBroadcasterParams Clone()
        {
            // MemberwiseClone returns an object of the runtime type, so this cast also succeeds
            // when the instance is a subclass.
            return (ReactionBroadcasterParams)MemberwiseClone();
        }

        #endregion
    }	
}
