using UnityEngine;
using JalvaNor.Bulldog.Game.Wiezen.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace JalvaNor.Bulldog.Game.Wiezen {
	/// <summary>
	/// Shows a player's current bid as the icon of their avatar.
	/// </summary>
	public class BidVisual : MonoBehaviour {
		public BulldogAvatarView AvatarView;

		public void SetVisual(SUIT suit) {
			SetVisual(SuitHelper.NameFromSuit(suit));
		}

		public void SetVisual(string spriteName) {
			AvatarView.SetIcon(spriteName);
			AvatarView.ShowIcon = true;
		}

		/// <summary>
		/// A disabled component leaves the icon as it was; no bid or an unknown one hides it.
		/// </summary>
		public void UpdateVisual(Bid bid) {
			if (!this.enabled) return;
			if (bid == null || bid.type == Bid.Type.Unknown) {
				gameObject.SetActive(false);
				return;
			}
			gameObject.SetActive(true);
			switch (bid.type) {
			case Bid.Type.Pass:
				SetVisual("pass");
				break;
			case Bid.Type.Piccolo:
			case Bid.Type.Misere:
			case Bid.Type.OpenMisere:
				SetVisual("options");
				break;
			case Bid.Type.Troel:
				SetVisual("troel");
				break;
			default:
				// Ask/accept, alone, abondance, solo and slam show their trump suit.
				SetVisual(bid.suit);
				break;
			}
		}
	}
}
