using UnityEngine;
using JalvaNor.Bulldog.Game.Wiezen.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace JalvaNor.Bulldog.Game.Wiezen {
	/// <summary>
	/// The bid a button of the bid screen places. The trump-suit button asks; it accepts when an
	/// ask in its suit is open, and goes alone when no second player is left to accept.
	/// </summary>
	public class BidButton : MonoBehaviour {
		public Bid.Type _bidType = Bid.Type.Unknown;
		public SUIT _suit;
		public int _tricks;
		public bool _isPartner;

		Bid _startBid;

		public Bid.Type BidType {
			get { return _bidType; }
			set { _bidType = value; _startBid = null; }
		}

		public SUIT Suit {
			get { return _suit; }
			set { _suit = value; _startBid = null; }
		}

		public int Tricks {
			get { return _tricks; }
			set { _tricks = value; _startBid = null; }
		}

		/// <summary>
		/// The first call keeps the configured bid; later calls restore it, undoing what IsPossible
		/// changed.
		/// </summary>
		void Reset() {
			if (_startBid == null) {
				_startBid = ToBid();
			} else {
				_bidType = _startBid.type;
				_suit = _startBid.suit;
				_tricks = _startBid.tricks;
				_isPartner = _startBid.isPartner;
			}
		}

		/// <summary>
		/// Turns the button into the bid the local player can make with it and tells whether that
		/// bid is allowed; while bidding, a refused bid is raised a trick at a time up to 13.
		/// </summary>
		public bool IsPossible(BidWrapper bids) {
			Reset();
			if (_bidType == Bid.Type.AskAccept) {
				Bid myBid = bids.GetBid(bids.Game.CGManager.Me);
				bool ownAsk = myBid != null && myBid.type == Bid.Type.AskAccept && !myBid.isPartner;
				if (bids.GetColorBidStatus(_suit) == Bid.Color.Normal && !ownAsk) {
					_isPartner = true;
				} else if (bids.CountOpenPlayers() < 2) {
					_bidType = Bid.Type.Alone;
					_tricks = 5;
				}
			}
			Bid bid = ToBid();
			bool isPossible = bids.IsBidPossible(bids.Game.CGManager.Me, bid);
			if (!bids.IsWinningBid && (_bidType == Bid.Type.AskAccept || _bidType == Bid.Type.Alone)) {
				while (!isPossible && _tricks < WiezenGame.MAX_TRICKS) {
					++_tricks;
					isPossible = bids.IsBidPossible(bids.Game.CGManager.Me, ToBid());
				}
			}
			return isPossible;
		}

		public Bid ToBid() {
			return new Bid(_bidType, _suit, _tricks, _isPartner);
		}
	}
}
