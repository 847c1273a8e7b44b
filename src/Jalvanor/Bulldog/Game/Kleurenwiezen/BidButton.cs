/*
 * Holds one bid set in the inspector, turns it into a Bid, and adjusts it to what the round
 * allows. The first Reset snapshots the fields into _startBid and later calls restore them, so
 * each IsPossible starts from that snapshot. OnClick sends the resulting bid for the local player.
 */
using JalvaNor.Bulldog.Game.Kleurenwiezen.Control;
using JalvaNor.Bulldog.Game.Kleurenwiezen.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace JalvaNor.Bulldog.Game.Kleurenwiezen {
	public class BidButton : BaseRefObject {
		public SUIT _suit;
		public int _tricks;
		public bool _isPartner;
		public Bid.Type _bidType = Bid.Type.Unknown;
		
		/// <summary>
		/// Once set, the properties read from this snapshot and write to both it and the fields, so
		/// property writes also change what Reset restores.
		/// </summary>
		Bid _startBid;
		
		public Bid.Type BidType {
			get {
				if (_startBid != null) return _startBid.type;
				return _bidType;
			}
			set {
				if (_startBid != null) _startBid.type = value;
				_bidType = value;
			}
		}
		
		public SUIT Suit {
			get {
				if (_startBid != null) return _startBid.suit;
				return _suit;
			}
			set {
				if (_startBid != null) _startBid.suit = value;
				_suit = value;
			}
		}
		
		public int Tricks {
			get {
				if (_startBid != null) return _startBid.tricks;
				return _tricks;
			}
			set {
				if (_startBid != null) _startBid.tricks = value;
				_tricks = value;
			}
		}
		
		
		public void Reset() {
			if (_startBid == null) _startBid = ToBid();
			else {
				_bidType = _startBid.type;
				_suit = _startBid.suit;
				_tricks = _startBid.tricks;
				_isPartner = _startBid.isPartner;
			}
			
		}
		
		public bool IsPossible (BidWrapper bids) {
			Reset();
			Bid myBid = bids.GetBid(_coreObj.CGManager.Me);
			int statusColorBid = bids.GetColorBidStatus(_suit);
			switch (_bidType) {
			case Bid.Type.AskAccept:
				// An ask becomes a partner ask, or else a six-trick solo on the last ask round,
				// with under two open players, or after my own solo.
				if (statusColorBid == 1 && myBid != ToBid() || myBid != null && myBid.isPartner) {
					_isPartner = true;
				} else if (bids.IsLastAskAcceptRound || bids.CountOpenPlayers() < 2 || (myBid != null && myBid.type == Bid.Type.Solo)) {
					_bidType = Bid.Type.Solo;
					_tricks = 6;
				}
				break;
			}
			
			bool isPossible = bids.IsBidPossible(_coreObj.CGManager.Me, ToBid());
			if (!isPossible && bids.CurrentPhase == BidWrapper.Phase.Bidding) {
				// A refused bid during bidding raises tricks one at a time until accepted or
				// capped (13 for asks, 8 for solos, others unchanged); a solo at 6 tries 7, then
				// 8.
				int power = 0;
				switch (_bidType) {
				case Bid.Type.AskAccept:
					power = 13;
					break;
				case Bid.Type.Solo:
					power = 8;
					break;
				}
				while (_tricks < power && !isPossible) {
					++_tricks;
					isPossible = bids.IsBidPossible(_coreObj.CGManager.Me, ToBid());
				}
			}
			return isPossible;
		}
		
		public void UpdateVisibility (BidWrapper bids) {
		}
		
		public void OnClick() {
			_coreObj.ChooseBid(_coreObj.CGManager.Me, ToBid());
		}
		
		public Bid ToBid() {
			return new Bid(_bidType, _suit, _tricks, _isPartner);
		}
	}
}
