/*
 * Button component holding one candidate bid set in its fields. UpdateVisibility resets the button
 * to its first-captured values and adapts an ask/accept button to the current bidding state. It
 * then raises the trick count until the BidWrapper accepts the bid or a cap is reached, and shows
 * the button only if some variant is possible.
 */
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace Baccarat {
	
	// A button defines a possible bid
	public class BidButton : BaseRefObject
	{
		// default values
		public Bid.Type _bidType = Bid.Type.Unknown;
		public SUIT _suit;
		public int _tricks;
		public bool _isPartner;

		/// <summary>
		/// Snapshot of the fields at the first Reset; later Resets restore it.
		/// </summary>
		private Bid _startBid;

		public void Reset() {
			if (_startBid == null) {
				_startBid = ToBid();
			} else {
				_bidType = _startBid.type;
				_suit = _startBid.suit;
				_tricks = _startBid.tricks;
				_isPartner = _startBid.isPartner;
			}
		}

		public void UpdateVisibility(BidWrapper bids) {
			if (_bidType == Bid.Type.SmallMisere) {
				gameObject.SetActive(false);
			}

			Reset();

			Bid playerBid = bids.GetBid(_coreObj.CcgManager.Me);
			int status = bids.GetColorBidStatus(_suit);

			switch (_bidType) {
				case Bid.Type.AskAccept:
					// && binds before ||, so this is (status 1 and the player's bid differs) or
					// (the player already bid as partner). The comparison uses Bid's ==, which
					// ignores isPartner.
					if (status == 1 && playerBid != ToBid() || (playerBid != null && playerBid.isPartner)) {
						_isPartner = true;
					} else if (bids.IsLastAskAcceptRound
						       || bids.CountOpenPlayers() < 2 || (playerBid != null && playerBid.type == Bid.Type.Solo)) {
						// Otherwise the button turns into a 5-trick solo when asking is no longer
						// useful.
						_bidType = Bid.Type.Solo;
						_tricks = 5;
					}
					break;
			}

			bool visible = bids.IsBidPossible(_coreObj.CcgManager.Me, ToBid());
			if (!visible && bids.CurrentPhase == BidWrapper.Phase.Bidding) {
				int stopping = 0;
				switch (_bidType) {
					case Bid.Type.AskAccept:
						stopping = 13;
						break;
					case Bid.Type.Solo:
						stopping = 8;
						break;
					case Bid.Type.Abondance:
						stopping = 12;
						break;
				}
				// For example, a solo starting at 5 tries 6, 7 and 8; other types have a cap of 0,
				// so they are never raised.
				while (_tricks < stopping && !visible) {
					_tricks++;
					visible = bids.IsBidPossible(_coreObj.CcgManager.Me, ToBid());
				}
			}
			gameObject.SetActive(visible);
			return;
		}

		public void OnClick () {
		}

		public Bid ToBid() {
			return new Bid(_bidType, _suit, _tricks, _isPartner);
		}
	}
}
