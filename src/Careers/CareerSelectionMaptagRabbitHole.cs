/*
 * Map tag for a career rabbit hole. Name and address come from the lot the rabbit hole currently
 * stands on; the hover text is its tooltip string.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.SimIFace;
namespace Sims3.Gameplay.Careers
{
	public class CareerSelectionMaptagRabbitHole : CareerSelectionMapTag
	{
		private RabbitHole mRabbitHole;
		public GameObject Target
		{
			get
			{
				return mRabbitHole;
			}
		}
		public override string LotName
		{
			get
			{
				if (mRabbitHole != null)
				{
					return mRabbitHole.LotCurrent.Name;
				}
				return string.Empty;
			}
		}
		public override string LotAddress
		{
			get
			{
				if (mRabbitHole != null)
				{
					return mRabbitHole.LotCurrent.Address;
				}
				return string.Empty;
			}
		}
		public override string HoverText
		{
			get
			{
				if (mRabbitHole != null)
				{
					return mRabbitHole.ToTooltipString();
				}
				return string.Empty;
			}
		}
		/// <summary>
		/// Unlike the string getters, this one reads mRabbitHole directly and needs it to be
		/// non-null.
		/// </summary>
		public override ObjectGuid ObjectGuid
		{
			get
			{
				return mRabbitHole.ObjectId;
			}
		}
		public CareerSelectionMaptagRabbitHole(RabbitHole rabbithole, Sims3.UI.MapTagType type)
			: base(type)
		{
			mRabbitHole = rabbithole;
		}
	}
}
