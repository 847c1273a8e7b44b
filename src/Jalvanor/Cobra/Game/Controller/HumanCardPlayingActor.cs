/*
 * Lets a human pick a card action by moving cards in the view layer. When actions are offered, an
 * automated action is returned at once. Card actions become droppable target and source regions,
 * enabled cards and tap handlers, and the remaining actions go to the base actor. Each card
 * entering a target region is checked against the offered actions: all cards must go to the first
 * played card's region, and wrong moves are sent back. A single full match is returned as the
 * chosen action. Cancelling detaches every handler and puts played cards back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.View;
using JalvaNor.Cobra.StateGame.General.Controller;

namespace JalvaNor.Cobra.Game.Controller
{
	public class HumanCardPlayingActor : HumanActor
	{
		private IViewInfoSupplier viewSupplier;
		
		private GameState currentState;
		protected List<Card> playedCards = new List<Card>();
		/// <summary>
		/// Region each played card left, recorded when it is played so a cancel can put it back.
		/// </summary>
		private Dictionary<Card, CardRegion> playedCardsPreviousRegions = new Dictionary<Card, CardRegion>();
		protected List<CardAction> currentActions = new List<CardAction>();
		private List<CardRegion> fromRegions = new List<CardRegion>();
		private List<CardRegion> toRegions = new List<CardRegion>();
		private List<GameAction> remainingActions = new List<GameAction>();
		protected List<CardAction> filteredActions = new List<CardAction>();
		/// <summary>
		/// Card whose next entry event is ignored once; it is set when a card is sent back, so the
		/// move this causes is not taken as a new play or return.
		/// </summary>
		private Card returnedCard;
		private List<CardView> clickableViews = new List<CardView>();

		public HumanCardPlayingActor(GamePlayer player, GameActor actor, CardGame game, IViewInfoSupplier viewSupplier, IHumanInteraction hi)
			: base(player, actor, hi)
		{
			this.viewSupplier = viewSupplier;
			// A delayed actor can cancel on its own, so its cancel event runs the same cleanup as
			// CancelGetAction but does not call the base.
			if (actor is DelayedActor)
				((DelayedActor )actor).OnDelayedCancelGetAction += DelayedCancelGetAction;
		}

		protected override void VisualizeActions(GameState state, List<GameAction> actions)
		{
			currentState = state;
			playedCards.Clear();
			playedCardsPreviousRegions.Clear();
			currentActions.Clear();
			fromRegions.Clear();
			toRegions.Clear();
			remainingActions.Clear();

			foreach (GameAction action in actions)
			{
				// An automated action ends the offer at once and is returned without waiting for
				// the player; the lists are already cleared at this point, so nothing is wired for
				// this offer.
				if (action is AutomatedAction)
				{
					ReturnAction(action);
					return;
				}
				else if (action is CardAction)
				{
					CardAction ca = (action as CardAction);
					currentActions.Add(ca);

					foreach (Card card in ca.CardList)
					{
						if (!fromRegions.Contains(card.Region))
							fromRegions.Add(card.Region);
					}

					if (!toRegions.Contains(ca.ToRegion))
						toRegions.Add(ca.ToRegion);
				}
				else
					remainingActions.Add(action);
			}

			foreach (CardRegion r in toRegions)
			{
				r.OnCardEnter += HandleCardPlayed;
				viewSupplier.GetView(r).CanDropCards = true;
			}

			foreach (CardRegion r in fromRegions)
			{
				CardRegionView crv = viewSupplier.GetView(r);
				crv.CanDropCards = true;
				// Source regions accept drops so a played card can be taken back, but the request
				// handler lets only cards that were already played enter them.
				crv.OnRequestCardEnter += HandleOnRequestCardEnter;
				r.OnCardEnter += HandleCardReturned;
			}

			UpdateEnabledCards(currentActions);

			foreach (CardRegion r in fromRegions)
			{
				foreach (Card c in r.Cards)
				{
					CardView view = viewSupplier.GetView(c);
					view.OnClicked += HandleCardClicked;
					clickableViews.Add(view);
				}
			}

			// Only the non-card actions reach the base; card actions are chosen by moving cards
			// between the regions wired above.
			base.VisualizeActions(state, remainingActions);
		}

		private void DelayedCancelGetAction()
		{
			HandleCancelGetAction();
		}

		private void HandleCancelGetAction()
		{
			currentState = null;
			foreach (CardView view in clickableViews)
			{
				view.OnClicked -= HandleCardClicked;
			}
			clickableViews.Clear();
			foreach (CardRegion r in toRegions)
			{
				r.OnCardEnter -= HandleCardPlayed;
				viewSupplier.GetView(r).CanDropCards = false;
			}

			foreach (CardRegion r in fromRegions)
			{
				CardRegionView crv = viewSupplier.GetView(r);
				crv.CanDropCards = false;
				crv.OnRequestCardEnter -= HandleOnRequestCardEnter;
				r.OnCardEnter -= HandleCardReturned;

				foreach (Card c in r.Cards)
				{
					crv.EnterRegion(r, c);
				}
			}

			foreach (Card c in playedCards)
			{
				// Each played card is given back the region it had before it was played.
				CardRegion previousRegion = playedCardsPreviousRegions[c];
				CardRegionView crv = viewSupplier.GetView(c.Region);
				CardRegionView previousCrv = viewSupplier.GetView(previousRegion);
				c.Region = previousRegion;
				crv.AddToLayout(c);
				previousCrv.RemoveFromLayout(c);
			}

			playedCards.Clear();
			playedCardsPreviousRegions.Clear();
			remainingActions.Clear();
			currentActions.Clear();
			fromRegions.Clear();
			toRegions.Clear();
		}

		public override void CancelGetAction()
		{
			HandleCancelGetAction();
			base.CancelGetAction();
		}

		protected override void ReturnAction(GameAction action)
		{
			CardAction ca = action as CardAction;
			if (ca != null) {
				// Orders the action's cards by the order in which they were played; a card that
				// was never played gets index -1 and sorts first. For example, played [B, A] turns
				// the list [A, B] into [B, A].
				ca.CardList.Sort(delegate(Card x, Card y) {
					return playedCards.IndexOf(x).CompareTo(playedCards.IndexOf(y));
				});
			}
			
			base.ReturnAction(action);
		}

		private void HandleCardPlayed(CardRegion region, Card card)
		{
			// An entry caused by sending a card back is skipped once.
			if (returnedCard == card) {
				returnedCard = null;
				return;
			}

			if (!playedCards.Contains(card))
			{
				playedCards.Add(card);
				playedCardsPreviousRegions.Add(card, card.PreviousRegion);
			}

			Card firstCard = playedCards.FirstOrDefault();

			// A card dropped on a region other than the first played card's, or the first card
			// dropped again while other cards are played, goes back where it came from; in the
			// second case its next entry is flagged to be ignored.
			if ((firstCard != null && firstCard.Region != region) || (firstCard == card && playedCards.Count > 1)) {
				if (firstCard == card && playedCards.Count > 1)
					returnedCard = card;

				//Card.Region is set too to PreviousRegion to avoid wrong undo actions due to wrong MoveActions
				card.Region = card.PreviousRegion;
				return;
			}

			List<CardAction> fullMatchActions = FilterActionsByPlayedCards(region);

			UpdateEnabledCards(filteredActions);

			// No action holds all the played cards, so the card goes back; if its previous region
			// is not a source region, no return handler is hooked there, so the return is handled
			// directly.
			if (filteredActions.Count == 0) {
				card.Region = card.PreviousRegion;
				if (!fromRegions.Contains(card.Region))
					HandleCardReturned(card.Region, card);
			}
			else if (fullMatchActions.Count > 0)
			{
				// Example: played [A, B] with actions X = [A, B] and Y = [A, B, C], both to R,
				// gives two filtered actions and one full match, so X is offered through the base
				// rather than returned, leaving room to add C.
				if (filteredActions.Count == 1 && fullMatchActions.Count == 1)
					ReturnAction(fullMatchActions[0]);
				else {
					List<GameAction> gameActions = new List<GameAction>();
					foreach (CardAction ca in fullMatchActions) {
						gameActions.Add(ca);
					}
					base.VisualizeActions(currentState, gameActions);
				}
			}
			else {
				// The played cards only partly fill every matching action, so the base is given no
				// action to offer.
				base.VisualizeActions(currentState, new List<GameAction>());
			}
		}

		/// <summary>
		/// A tap on a card that an offered action holds plays it as a drag would: the card is put
		/// over that action's region, where the end of the touch drops it.
		/// </summary>
		private void HandleCardClicked(CardView view)
		{
			// Once cards are played, only the actions that still match them are tried, and an
			// action whose target is the card's current region is skipped.
			IList<CardAction> actions = playedCards.Count > 0 ? filteredActions : currentActions;
			CardAction ca = actions.FirstOrDefault(a => a.CardList.Contains(view.Model) && a.ToRegion != view.Model.Region);
			if (ca != null)
			{
				UnityEngine.Vector3 target = viewSupplier.GetView(ca.ToRegion).transform.position;
				view.transform.position = new UnityEngine.Vector3(target.x, target.y, view.transform.position.z);
			}
		}

		private bool HandleOnRequestCardEnter(CardRegion region, Card card)
		{
			return playedCards.Contains(card);
		}

		private void HandleCardReturned(CardRegion region, Card card)
		{
			// A card that was not played entering a source region is a move this offer does not
			// allow, so it is sent back and its resulting entry is ignored.
			if (!playedCards.Contains(card)) {
				returnedCard = card;
				card.Region = card.PreviousRegion;
				return;
			}

			playedCards.Remove(card);
			playedCardsPreviousRegions.Remove(card);
			// Passing null makes the filter use the first remaining played card's region, or every
			// region when no card is left.
			FilterActionsByPlayedCards(null);
			UpdateEnabledCards(filteredActions);

			// With every card taken back, the non-card actions are offered again.
			if (playedCards.Count == 0)
				base.VisualizeActions(currentState, remainingActions);
		}

		/// <summary>
		/// Keeps the offered actions that target actToRegion and hold every played card; those
		/// whose card count equals the played count are also full matches. A null actToRegion falls
		/// back to the first played card's region, and with no cards played every action matches.
		/// </summary>
		protected virtual List<CardAction> FilterActionsByPlayedCards(CardRegion actToRegion)
		{
			filteredActions.Clear();
			List<CardAction> fullMatchActions = new List<CardAction>();

			if (actToRegion == null && playedCards.Count > 0)
				actToRegion = playedCards[0].Region;
			
			foreach (CardAction ca in currentActions)
			{
				if (actToRegion == null || ca.ToRegion == actToRegion)
				{
					bool match = true;
					foreach (Card card in playedCards)
					{
						if (!ca.CardList.Contains(card))
						{
							match = false;
							break;
						}
					}

					if (match)
					{
						if (ca.CardList.Count == playedCards.Count)
							fullMatchActions.Add(ca);
						
						filteredActions.Add(ca);
					}
				}
			}
			
			return fullMatchActions;
		}

		private void UpdateEnabledCards(IList<CardAction> actions)
		{
			// Every card in the source regions is disabled first, then only cards in the given
			// actions are enabled again, so the list passed in decides what the player can still
			// move.
			foreach (CardRegion r in fromRegions)
			{
				foreach (Card c in r.Cards)
				{
					viewSupplier.GetView(c).IsEnabled = false;
				}
			}

			foreach (CardAction a in actions)
			{
				foreach (Card c in a.CardList)
				{
					viewSupplier.GetView(c).IsEnabled = true;
				}
			}
		}
	}
}
