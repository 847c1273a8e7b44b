/*
 * Sets the required tk2dSprite to the image matching a bid's type. A null bid or an Unknown bid
 * shows "btn_no". Ask/accept and solo share a sprite named from the bid's suit.
 */
using UnityEngine;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace Baccarat {

[RequireComponent(typeof(tk2dSprite))]
public class BidVisual : MonoBehaviour {

	public BidVisual () {
	}

	public void UpdateVisual(Bid bid) {
		if (bid == null) {
			GetComponent<tk2dSprite>().SetSprite("btn_no");
			return;
		}

		// Each call looks the sprite up again with GetComponent. A cast type value outside the
		// named cases leaves the sprite unchanged.
		switch (bid.type) {
			case Bid.Type.Unknown:
				GetComponent<tk2dSprite>().SetSprite("btn_no");
				return;
			case Bid.Type.Wait:
				GetComponent<tk2dSprite>().SetSprite("btn_wait");
				return;
			case Bid.Type.Pass:
				GetComponent<tk2dSprite>().SetSprite("btn_pass");
				return;
			case Bid.Type.AskAccept:
			case Bid.Type.Solo:
				// The sprite name is "btn_" plus SuitHelper's suit name, so a sprite must exist
				// for every suit used by these bids.
				GetComponent<tk2dSprite>().SetSprite("btn_" + SuitHelper.NameFromSuit(bid.suit));
				return;
			case Bid.Type.SmallMisere:
				GetComponent<tk2dSprite>().SetSprite("kleineMiserie");
				return;
			case Bid.Type.Piccolo:
				GetComponent<tk2dSprite>().SetSprite("piccolo");
				return;
			case Bid.Type.Abondance:
				GetComponent<tk2dSprite>().SetSprite("abondance");
				return;
			case Bid.Type.GrandMisere:
				GetComponent<tk2dSprite>().SetSprite("groteMiserie");
				return;
			case Bid.Type.Troel:
				GetComponent<tk2dSprite>().SetSprite("troel");
				return;
			case Bid.Type.OpenMisere:
				GetComponent<tk2dSprite>().SetSprite("bloteMiserie");
				return;
			case Bid.Type.Slam:
				GetComponent<tk2dSprite>().SetSprite("soloSlim");
				return;
		}
	}
}

}
