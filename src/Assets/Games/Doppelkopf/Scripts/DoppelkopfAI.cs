/*
 * Keeps a per-player Doppelkopf AI that records, for each player ID, which cards that player
 * surely holds and surely does not hold, and picks the cards to hand over in a poverty exchange.
 * SetDeck must run before CheckOwnHands, because CheckOwnHands marks every card in the stored deck
 * as not held. Playing, bidding and the teammate choice return fixed answers: null, NORMAL and
 * true. ResetAI clears every record, the deck and the played cards.
 */
using System.Collections.Generic;
using JalvaNor.Bulldog.Game;
using JalvaNor.Bulldog.Game.Doppelkopf;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.AI;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;

namespace Assets.Games.Doppelkopf.Scripts{
	public class DoppelkopfAI:IAIBehaviour{
		/// <summary>
		/// Filled lazily by GetDoppelkopfCobraPlayerByID, with one entry per player ID.
		/// </summary>
		private List<PlayerAIData> players = new List<PlayerAIData>();
		private BaseGame game;
		protected List<IRegionObject> deck = new List<IRegionObject>();
		private List<IRegionObject> playedCards = new List<IRegionObject>();

		public DoppelkopfAI(BaseGame game){
			this.game = game;
		}

		public void CardThrownByPlayer(IRegionObject card, CobraPlayer player, IRegion region){
		}

		public IRegionObject GetCardToPlay(CobraPlayer player, IRegion region){
			return null;
		}

		public void ResetAI(){
			this.players.Clear();
			this.deck.Clear();
			this.playedCards.Clear();
		}

		public void CheckOwnHands(CobraPlayer p){
			ClassicCardGameManager ccgManager = (ClassicCardGameManager)game.CGManager;
			// Only creates a record for each player in the room; the returned value is not used.
			foreach(var j in GameManager.Singleton.CurrentRoom.Players){
				GetDoppelkopfCobraPlayerByID (j.Id ());
			}
			foreach (IRegionObject co in ccgManager.GetRegion (p, "hand").GetRegionObjectList()) {
				PlayerAIData ai = GetDoppelkopfCobraPlayerByID (p.Id());
				// A card already in either set is skipped, so repeated calls add no duplicates.
				if (!ai.CertainCards.Contains((ClassicCard)co.GetData()) && !ai.CertainNotCards.Contains((ClassicCard)co.GetData())) {
					ai.CertainCards.Add((ClassicCard)co.GetData());
				}
			}
			// Hand cards were added to CertainCards first, so a card that is both in the hand and
			// in the deck stays recorded as held and is not also marked as not held.
			foreach (IRegionObject co in this.deck) {
				PlayerAIData ai = GetDoppelkopfCobraPlayerByID (p.Id());
				if (!ai.CertainNotCards.Contains((ClassicCard)co.GetData()) && !ai.CertainCards.Contains((ClassicCard)co.GetData())) {
					ai.CertainNotCards.Add((ClassicCard)co.GetData());
				}
			}
		}

		/// <summary>
		/// Takes the first three diamonds; otherwise fills the list from the end of the hand with
		/// cards not already chosen until it holds three cards.
		/// </summary>
		public List<IRegionObject> ChoosePovertyCards(List<IRegionObject> handCards){
			List<IRegionObject> diamondCards = new List<IRegionObject> ();
			foreach (IRegionObject o in handCards) {
				if (((ClassicCard)o.GetData()).Suit == SUIT.DIAMONDS) {
					diamondCards.Add (o);
					if (diamondCards.Count == 3) {
						return diamondCards;
					}
				}
			}
			if (diamondCards.Count == 3) {
				return diamondCards;
			}
			// Relies on the hand holding at least three cards. Example: a ten-card hand with one
			// diamond at index 2 gives the diamond, then index 9, then index 8.
			int offset = handCards.Count - 1;
			do {
				if (!diamondCards.Contains (handCards [offset])) {
					diamondCards.Add (handCards [offset]);
				}
				offset--;
			} while (diamondCards.Count < 3);
			return diamondCards;
		}

		/// <summary>
		/// Fills from index 0 with cards not already chosen when short of diamonds.
		/// </summary>
		public List<IRegionObject> ChoosePovertyCardsForTeammate(List<IRegionObject> handCards){
			List<IRegionObject> diamondCards = new List<IRegionObject> ();
			foreach (IRegionObject o in handCards)
			{
				if(((ClassicCard)o.GetData()).Suit==SUIT.DIAMONDS)
					diamondCards.Add(o);
				if(diamondCards.Count.Equals(3))
					return diamondCards;
			}
			// Example: diamonds at indexes 0 and 5. Index 0 is already chosen, so index 1 is
			// added, giving indexes 0, 5 and 1.
			int offset = 0;
			do {
				if (!diamondCards.Contains(handCards [offset]))
					diamondCards.Add(handCards [offset]);
				offset++;              
			} while (!diamondCards.Count.Equals(3));
			return diamondCards;
		}

		public bool ChooseIfWantToBeTeammate(List<IRegionObject> handCards){
			return true;
		}

		public DoppelkopfGame.BID ChooseBid(List<IRegionObject> pCards){
			return DoppelkopfGame.BID.NORMAL;
		}

		/// <summary>
		/// Linear search by ID. On a miss it creates and stores a new record, so it never returns
		/// null.
		/// </summary>
		protected PlayerAIData GetDoppelkopfCobraPlayerByID(int id){
			PlayerAIData dp = this.players.Find(delegate(PlayerAIData value) {
				return value.ID == id;
			});
			if (dp == null) {
				dp = new PlayerAIData (id);
				players.Add (dp);
			}
			return dp;
		}

		/// <summary>
		/// Builds a new list, so later adds or removes on the caller's list do not change the deck.
		/// </summary>
		public void SetDeck(List<IRegionObject> d){
			this.deck = new List<IRegionObject>();
			foreach (IRegionObject co in d) {
				this.deck.Add(co);
			}
		}
	}
}
