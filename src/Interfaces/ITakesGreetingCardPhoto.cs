/*
 * Declares an object that hosts a greeting card photo session by holding a session helper and
 * naming the photo interaction, backdrop, thumbnail, product version, timeout and Sims to include.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface ITakesGreetingCardPhoto : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		GreetingCardTakePhotoHelper PhotoSession
		{
			get;
			// PhotoSession is the only settable member here, so the helper can be swapped from
			// outside.
			set;
		}

		InteractionDefinition TakePhotoInteraction
		{
			get;
		}

		float TimeOutInMinutes
		{
			get;
		}

		string BackdropName
		{
			get;
		}

		string ThumbnailName
		{
			get;
		}

		ProductVersion BackdropProductVersion
		{
			get;
		}

		List<Sim> SimsForPhoto();
	}
}
