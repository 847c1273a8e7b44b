/*
 * Base for game actions that move a list of cards into one target region. Execute only reassigns
 * each card's Region. Equality ignores card order. The action serializes to card ids plus the
 * region, and both are rebuilt through the game's lookups.
 */
using System;
using System.Collections.Generic;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Model;

namespace JalvaNor.Cobra.StateGame.General.Controller
{
	public abstract class CardAction : GameAction
	{
		/// <summary>
		/// Leaves both properties null; FromCobraObject or a subclass must set them before Execute,
		/// Equals, hashing or serialization is used.
		/// </summary>
		public CardAction ()
		{
			CardList = null;
			ToRegion = null;
		}

		public CardAction (List<Card> cardList, CardRegion region)
		{
			CardList = cardList;
			ToRegion = region;
		}
		/// <summary>
		/// Wraps the single card in a one-element list.
		/// </summary>
		public CardAction (Card card, CardRegion region) : this(new List<Card>{ card}, region){
		}

		public List<Card> CardList {
			get;
			protected set;
		}

		public CardRegion ToRegion {
			get;
			protected set;
		}


		/// <summary>
		/// Moving a card only reassigns its Region property.
		/// </summary>
		public override void Execute (GameState currentState, GamePlayer player, bool sim)
		{
			foreach (Card card in CardList) {
				card.Region = ToRegion;
			}
		}

		/// <summary>
		/// Order-insensitive: same region, same count, and every card here found in the other list.
		/// </summary>
		public override bool Equals (GameAction other)
		{
			CardAction action = other as CardAction;
			if (action == null)
				return false;

			if (!ToRegion.Equals (action.ToRegion))
				return false;

			if (CardList.Count != action.CardList.Count)
				return false;
			
			foreach (Card card in CardList) {
				if (!action.CardList.Contains (card))
					return false;
			}
			return true;
		}

		public override int GetHashCode ()
		{
			// Card hashes are multiplied so that their order does not matter, matching Equals;
			// hashes 3 and 5 give 15 either way.
			int hashCode = base.GetHashCode ();
			hashCode = (hashCode * 397) ^ ToRegion.GetHashCode ();
			int i = 1;
			foreach (Card card in CardList) {
				i *= card.GetHashCode ();
			}
			hashCode = (hashCode * 397) ^ i;
			return hashCode;
		}

		public override CobraObject ToCobraObject ()
		{
			CobraObject data = base.ToCobraObject ();
			string[] cardIdList = new string[CardList.Count];
			for (int i = 0; i < CardList.Count; i++) {
				cardIdList [i] = CardList [i].Data.Id;
			}
			data.Put ("card-list", cardIdList);
			data.Put ("region", ToRegion.ToCobraObject ());
			return data;
		}

		public override void FromCobraObject (CobraObject data, CardGame game)
		{
			base.FromCobraObject (data, game);

			// Ids are resolved through game.GetCard, so they must name cards of this game.
			string[] cardIdList = data.GetStringArray ("card-list");
			CardList = new List<Card> ();
			foreach (string cardId in cardIdList) {
				CardList.Add (game.GetCard (cardId));
			}
			ToRegion = CardRegion.FromCobraObject (data.GetObject ("region"), game);
		}

		public override string ToString ()
		{
			// One card prints the card itself; more cards print only the count, such as 3 for
			// three cards.
			if (CardList.Count == 1) {
				return string.Format ("[CardAction: {0}, {1}]", CardList [0], ToRegion);
			} else {
				return string.Format ("[CardAction: {0}, {1}]", CardList.Count, ToRegion);
			}
		}
	}
}
