using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Abstracts;


namespace Sims3.Gameplay.Core
{
	/// <summary>
	/// <para>A Jig is an object that the user cannot pick up, used by a social to place its participants.
	/// It has no thought balloon thumbnail and is never exported or imported as content.</para>
	/// </summary>
	public class Jig : GameObject
	{
		// Fields
		public static readonly string ScriptClass = "Sims3.Gameplay.Core.Jig";

		// Constructors
		public Jig()
		{
		}

		// Methods
		public override ThumbnailKey GetThoughtBalloonThumbnailKey()
		{
			// An invalid key means no thumbnail is shown when a Sim thinks about this object.
			return ThumbnailKey.kInvalidThumbnailKey;
		}

		public override bool HandToolAllowUserPickup()
		{
			// Returning false keeps the hand tool from ever picking the jig up.
			return false;
		}

		public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			// Returning false keeps the jig out of exported content; importing is refused the same
			// way below.
			return false;
		}

		public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			return false;
		}
	}
}
