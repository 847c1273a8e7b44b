/*
 * Supplies the label key and icon for each action button in the Romme interaction panel, on top of
 * the default panel. Show passes straight to the base. GetButtonInfo chooses the button by action
 * type, and for meld confirmation it also changes the panel layout.
 */
using System;
using UnityEngine;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.View;
using JalvaNor.Cobra.StateGame.General.Controller;

namespace JalvaNor.Bulldog.StateGame.Romme 
{
	public class RommeInteractionPanel : DefaultInteractionPanel
	{
		public RommeInteractionPanel(InteractionPanel iaPanel) : base(iaPanel) { }

		public override void Show(GameState currentState, GamePlayer player, params GameAction[] actions)
		{
			base.Show(currentState, player, actions);
		}

		public override ActionButtonInfo GetButtonInfo(GameAction act, GameState currentState, GamePlayer player)
		{
			if (act is PassAction)
			{
				return new ActionButtonInfo("game.button.pass", SpriteDictionary.GameIcons.Get("pass"));
			}
			else if (act is MeldCardsAction)

			{
				// This is a side effect of looking up the button: the panel hides its title and
				// background, and buttons align to the lower right.
				InteractionPanel.HideTitleAndBackground();
				InteractionPanel.SetButtonAlignment(TextAnchor.LowerRight);
				return new ActionButtonInfo("game.button.confirm", SpriteDictionary.GameIcons.Get("continue"));
			}
			else if (act is LayOffFrontCardsAction)

			{
				// This is tested before LayOffCardsAction, so an action that passes both type
				// checks gets the front label.
				return new ActionButtonInfo("game.romme.button.addfront", SpriteDictionary.GameIcons.Get("romme_front"));
			}
			else if (act is LayOffCardsAction)

			{
				return new ActionButtonInfo("game.romme.button.addback", SpriteDictionary.GameIcons.Get("romme_back"));
			}
			else if (act is SwitchJoker)

			{
				return new ActionButtonInfo("game.romme.button.takejoker", SpriteDictionary.GameIcons.Get("romme_switch"));
			}

			// Any other action type is an error.
			throw new Exception("ActionButtonInfo not found for action: " + act);
		}

		public override string GetStateInfo(GameState state)
		{
			// No state text is shown for any state.
			return string.Empty;
		}
	}
}
