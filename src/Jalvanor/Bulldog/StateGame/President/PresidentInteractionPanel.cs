/*
 * Adapts the shared interaction panel for the President game. Show always forwards to the wrapped
 * panel first; outside the card-exchange state it then hides the title and background and moves
 * the buttons to the lower right. Buttons are resolved by action type, checking pass before card
 * actions, and state hints are text keys chosen by the exchange state's Scum flag.
 */
using System;
using JalvaNor.Cobra.Game.View;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.StateGame.General.Controller;
using JalvaNor.Cobra.Game.Controller;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Bulldog.StateGame.President
{
	public class PresidentInteractionPanel : DefaultInteractionPanel
	{
		public PresidentInteractionPanel(InteractionPanel iaPanel) : base(iaPanel)
		{
		}

		public override void Show(GameState currentState, GamePlayer player, params GameAction[] actions)
		{
			// The layout changes below are applied after the base panel has been shown.
			InteractionPanel.Show(currentState, player, actions);
			
			var state = currentState as ExchangeCardState;
			if (state == null)
			{
				InteractionPanel.HideTitleAndBackground();
				InteractionPanel.SetButtonAlignment(TextAnchor.LowerRight);
			}
		}

		public override ActionButtonInfo GetButtonInfo(GameAction act, GameState currentState, GamePlayer player)
		{
			if (act is PassAction)
				return new ActionButtonInfo("game.button.pass", SpriteDictionary.GameIcons.Get("pass"));

			if (act is CardAction)
				return new ActionButtonInfo("game.button.confirm", SpriteDictionary.GameIcons.Get("continue"));

			// Any action type other than pass or card has no button and fails here.
			throw new Exception("ActionButtonInfo not found for action: " + act);
		}

		public override string GetStateInfo(GameState state)
		{
			var exchangeState = state as ExchangeCardState;
			if (exchangeState != null)
			{
				// During the exchange, the Scum flag selects which side's debt message key is
				// shown.
				if (exchangeState.Scum)
				{
					return "game.presidenten.scum.pay.debt";
				}
				else
				{
					return "game.presidenten.president.pay.debt";
				}
			}
			
			// An empty string means no hint for states other than the exchange.
			return string.Empty;
		}
	}
}
