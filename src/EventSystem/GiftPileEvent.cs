using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.EventSystem
{
	/// <summary>
	/// Raised as kOpenGiftPileGift when a Sim opens a gift, with the gift as target and a good-gift
	/// flag.
	/// </summary>
	public class GiftPileEvent : Event
	{
		public bool IsGoodGift;
		private GiftPileEvent()
		{
			return;
		}
		public GiftPileEvent(Sim actor, IGameObject gift, bool isGoodGift) : base(EventTypeId.kOpenGiftPileGift, actor, gift)
		{
			this.IsGoodGift = isGoodGift;
		}
	}
}
