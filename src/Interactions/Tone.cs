/*
 * Defines an abstract persistable tone for an interaction. It supplies a name and a description,
 * gating through Test and Modifiable, and lifecycle hooks that do nothing by default. Progress
 * tones expose Progress and notify listeners through OnProgressChanged.
 */
using System;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interactions
{
	[Persistable]
	public abstract class Tone : Sims3.UI.Hud.ITone
	{
		protected const string sDescriptionKey = "Description";

		public abstract string Name();

		public abstract string Description();

		/// <summary>
		/// By default the tone is allowed and no reason is given.
		/// </summary>
		public virtual bool Test(InteractionInstance ii, out Sims3.UI.Hud.StringDelegate reason)
		{
			reason = null;
			return true;
		}

		public virtual bool Modifiable(out string reason)
		{
			reason = null;
			return true;
		}

		public virtual void Begin(InteractionInstance interactionInstance)
		{
		}

		public virtual void End(InteractionInstance interactionInstance, Tone newTone)
		{
		}

		public virtual void Update(InteractionInstance interactionInstance)
		{
		}

		public virtual void OnSelectionBegin(InteractionInstance interactionInstance)
		{
		}

		public virtual void OnSelectionEnd(InteractionInstance interactionInstance)
		{
		}

		public override string ToString()
		{
			return Name();
		}

		public virtual bool IsProgressTone => false;

		/// <summary>
		/// A value of -1 means there is no progress to report, and IsProgressTone defaults to
		/// false.
		/// </summary>
		public virtual float Progress => -1f;

		public event Sims3.UI.Hud.ToneProgressChangedDelegate ProgressChanged;

		protected virtual void OnProgressChanged(Sims3.UI.Hud.ITone tone)
		{
			if (ProgressChanged != null)
			{
				ProgressChanged(tone);
			}
		}
	}
}
