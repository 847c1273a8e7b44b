using System;
using System.Collections.Generic;

using UnityEngine;
using TMPro;

using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.View;

using JalvaNor.Bulldog.Game.Jass.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace JalvaNor.Bulldog.StateGame.SchieberJass
{
	public class SchieberJassInteractionPanel : DefaultInteractionPanel
	{
		#region constructors

		/// <summary>
		/// Four buttons per row, 64 units apart.
		/// </summary>
		public SchieberJassInteractionPanel( InteractionPanel iaPanel ) : base( iaPanel )
		{
			SetMaxColumns(4);
			SetHorizontalSpacing(64f);
		}
		#endregion

		#region public functions

		public override void Show( GameState currentState, GamePlayer player, params GameAction[] actions )
		{
			// A null action is inserted as a gap so the buttons fall into the intended rows of
			// four.
			if( currentState is BiddingState )
			{
				var newActions = new List<GameAction>(actions);
				
				// In shove mode the gap goes after the sixth action; in trump mode with no trump
				// chosen yet, after the fourth. Fewer actions than that index makes Insert throw.
				if( ((SchieberJassGame)currentState.GameData).TrumpMode == TRUMPMODE.SHOVE )
					newActions.Insert(6, null);
				else if( ((SchieberJassGame)currentState.GameData).TrumpMode == TRUMPMODE.TRUMP && ((SchieberJassGame)currentState.GameData).Trump == SUIT.NONE )
					newActions.Insert(4, null);

				actions = newActions.ToArray();
			}

			base.Show( currentState, player, actions );
		}

		/// <summary>
		/// Returns the <see cref="ActionButtonInfo"/> needed to build a ActionButton
		/// </summary>
		/// <returns>The <see cref="ActionButtonInfo"/>.</returns>
		/// <param name="act"> The action that the ActionButton represents</param>
		/// <param name="currentState"> The current <see cref="GameState"/>, not needed in this panel implementation</param>
		/// <param name="player"> The player using this panel, only used in the error message</param>
		public override ActionButtonInfo GetButtonInfo( GameAction act, GameState currentState, GamePlayer player )
		{
			if ( act is TrumpAction )
			{
				TrumpAction trumpAction = ( TrumpAction )act;
				// A trump action with SUIT.NONE is the shove button.
				if(trumpAction.TrumpSuit == SUIT.NONE)
					return new ActionButtonInfo("game.button.shove", SpriteDictionary.GameIcons.Get("continue"), true);
				else
					return new ActionButtonInfo("game.button." + JassSuitHelper.NameFromSuit(JassSuitHelper.fromSUIT(trumpAction.TrumpSuit)), SpriteDictionary.GameIcons.Get(JassSuitHelper.toIcon(JassSuitHelper.fromSUIT(trumpAction.TrumpSuit))), false);
			}
			else if ( act is ObenabeAction )
			{
				return new ActionButtonInfo("game.button.obenabe", SpriteDictionary.GameIcons.Get("obenabe"));
			}
			else if ( act is UndenufeAction )
			{
				return new ActionButtonInfo("game.button.undenufe", SpriteDictionary.GameIcons.Get("undenufe"));
			}
			else if ( act is AnnounceWeisAction )
			{
				AnnounceWeisAction weisAction = ( AnnounceWeisAction )act;

				if ( weisAction.Weis != null )
					return new ActionButtonInfo("game.button." + SchieberJassWeis.ToName(weisAction.Weis.Weis), SpriteDictionary.GameIcons.Get(SchieberJassWeis.ToName(weisAction.Weis.Weis)), false);
				else
					return new ActionButtonInfo("game.button.none", SpriteDictionary.GameIcons.Get("none"));
			}
			else if ( act is ScoreWeisAction )
			{
				ScoreWeisAction weisAction = ( ScoreWeisAction )act;

				if ( weisAction.Weis != null )
					return new ActionButtonInfo("game.button." + SchieberJassWeis.ToName(weisAction.Weis.Weis), SpriteDictionary.GameIcons.Get(SchieberJassWeis.ToName(weisAction.Weis.Weis)), false);
				else
					return new ActionButtonInfo("game.button.none", SpriteDictionary.GameIcons.Get("none"));
			}

			// Any other action type has no button here.
			throw new Exception("ActionButtonInfo not found for action : " + act + "\nplayer : " + player);
		}
		
		/// <summary>
		/// Returns the text to used in a topic to inform the player what to do in the current state
		/// </summary>
		/// <returns>The <see cref="System.String"/> to display on screen.</returns>
		/// <param name="currentState">The current <see cref="GameState"/></param>
		public override string GetStateInfo( GameState currentState )
		{
			SchieberJassGame game = (SchieberJassGame)currentState.GameData;

			if( currentState is BiddingState )
			{
				if( game.TrumpMode == TRUMPMODE.SHOVE )
					return "game.schieberjass.chooseTrump";
				else
					return "game.schieberjass.partnerChooseTrump";
			}
			else if( currentState is PlayState )
				return "game.schieberjass.announceWeis";
			else if( currentState is SelectedScoreWeisPlayerState )
				return "game.schieberjass.scoreWeis";

			// States not listed show no hint.
			return string.Empty;
		}
		#endregion
	}
}
