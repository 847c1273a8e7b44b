/*
 * Shows a player's bid as an icon on an avatar view: null or Unknown bids hide the object, and
 * other bids show it with a named or suit sprite.
 */
using UnityEngine;
using JalvaNor.Bulldog.Game.Kleurenwiezen.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace JalvaNor.Bulldog.Game.Kleurenwiezen {
	[RequireComponent(typeof(tk2dSprite))]
	public class BidVisual : MonoBehaviour {
		public BulldogAvatarView AvatarView;

		public void SetVisual(SUIT suit) {
			AvatarView.SetIcon(SuitHelper.NameFromSuit(suit));
			AvatarView.ShowIcon = true;
		}
		
		public void SetVisual(string spriteName) {
			AvatarView.SetIcon(spriteName);
			AvatarView.ShowIcon = true;
		}
		
		public void UpdateVisual(Bid bid) {
			// A disabled component leaves the object and icon untouched.
			if (!this.enabled) return;
			if (bid == null) {
				gameObject.SetActive(false);
				return;
			}
			switch (bid.type) {
			case Bid.Type.Unknown:
				gameObject.SetActive(false);
				break;
			default:
				gameObject.SetActive(true);
				break;
			}
			// Types not listed here stay shown with whichever icon was set before.
			switch (bid.type) {
			case Bid.Type.Wait:
				SetVisual("wait");
				break;
			case Bid.Type.Pass:
				SetVisual("pass");
				break;
			case Bid.Type.Piccolo:
			case Bid.Type.SmallMisere:
			case Bid.Type.GrandMisere:
			case Bid.Type.OpenMisere:
				SetVisual("options");
				break;
			case Bid.Type.AskAccept:
			case Bid.Type.Solo:
			case Bid.Type.Abondance:
			case Bid.Type.SmallSlam:
			case Bid.Type.GrandSlam:
				SetVisual(bid.suit);
				break;
			case Bid.Type.Troel:
				SetVisual("troel");
				break;
			}
		}
	}
}
