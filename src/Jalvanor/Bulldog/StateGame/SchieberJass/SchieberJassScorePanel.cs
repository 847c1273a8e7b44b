/*
 * Shows the trump, its score multiplier and both teams' totals for a Schieber Jass game. Setup
 * must run first: it keeps the game, subscribes to its trump and trump-mode events, and writes the
 * scores once, and OnDestroy unsubscribes from that same game. After Setup, the two handlers
 * change only the trump visual and the multiplier text, so the scores are written only in Setup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

using JalvaNor.Bulldog.Game.Jass.Model;

namespace JalvaNor.Bulldog.StateGame.SchieberJass
{
	public class SchieberJassScorePanel : MonoBehaviour
	{
		[SerializeField]
		private GameObject trumpVisual;
		[SerializeField]
		private Image trumpIcon;
		[SerializeField]
		private TextMeshProUGUI multiplierText;
		[SerializeField]
		private TextMeshProUGUI ourScore;
		[SerializeField]
		private TextMeshProUGUI theirScore;

		private static Dictionary<string, int> cds;

		private SchieberJassGame game;

		public SchieberJassScorePanel()
		{
		}

		public void Setup( SchieberJassGame game )
		{
			this.game = game;

			game.OnTrumpChanged += HandleOnTrumpChanged;
			game.OnTrumpModeChanged += HandleOnTrumpModeChanged;

			GamePlayer me = game.Me;

			foreach(GameTeam team in game.Teams)
			{
				int points = 0;
				int meld = 0;

				// Each team's points are read under its first player's data and split into play
				// points and meld, and the shown score is their sum; for example, 120 points and
				// 50 meld show as 170. A team containing Me fills ourScore, and any other team
				// fills theirScore.
				SchieberJassGame.SplitPointsAndMeld(GameManager.Singleton.PointManager.GetPoints(team.PlayerList[0].Data), out points, out meld);

				if(team.Contains(me))
				{
					ourScore.text = (points + meld).ToString();
				}
				else
				{
					theirScore.text = (points + meld).ToString();
				}
			}
		}

		private void OnDestroy()
		{
			// game is null when Setup never ran, so there is nothing to unsubscribe.
			if( game != null )
			{
				game.OnTrumpChanged -= HandleOnTrumpChanged;
				game.OnTrumpModeChanged -= HandleOnTrumpModeChanged;
			}
		}

		private void HandleOnTrumpChanged( SUIT trump )
		{
			if( trump != SUIT.NONE )
			{
				trumpVisual.SetActive( true );
				string icon = JassSuitHelper.toIcon(JassSuitHelper.fromSUIT(trump));
				Sprite spr = SpriteDictionary.GameIcons.Get(icon);
				trumpIcon.sprite = spr;
				SkinnableItem skinnableItem = trumpIcon.GetComponent<SkinnableItem>();

				if(skinnableItem != null)
				{
					SkinnableItem.ColorType type = SkinnableItem.ColorType.SECONDARY;
					
					if (icon != null)
					{
						// Built once and shared by all panels. Every value is 0, so any of these
						// eight icon names sets the color type to NONE, while any other name keeps
						// SECONDARY.
						if (cds == null)
						{
							cds = new Dictionary<string, int>(8)
							{
								{ "spades", 0 },
								{ "hearts", 0 },
								{ "diamonds", 0 },
								{ "clubs", 0 },
								{ "schilden", 0 },
								{ "rosen", 0 },
								{ "eickel", 0 },
								{ "schellen", 0 }
							};
						}

						int cd;
						if (cds.TryGetValue(icon, out cd) && cd == 0)
						{
							type = SkinnableItem.ColorType.NONE;
						}
					}

					skinnableItem.BaseColor = Color.white;
					skinnableItem.Type = type;
				}

				// Only clubs and spades set a multiplier here, shown as 2x.
				if( trump == SUIT.CLUBS || trump == SUIT.SPADES )
				{
					multiplierText.text = "2x";
					multiplierText.gameObject.SetActive( true );
				}
			}
		}

		private void HandleOnTrumpModeChanged( TRUMPMODE trumpMode )
		{
			if( trumpMode == TRUMPMODE.OBENABE )
			{
				trumpVisual.SetActive( true );
				trumpIcon.sprite = SpriteDictionary.GameIcons.Get( "obenabe" );
				multiplierText.text = "3x";
				multiplierText.gameObject.SetActive( true );
			}
			else if( trumpMode == TRUMPMODE.UNDENUFE )
			{
				trumpVisual.SetActive( true );
				trumpIcon.sprite = SpriteDictionary.GameIcons.Get( "undenufe" );
				multiplierText.text = "4x";
				multiplierText.gameObject.SetActive( true );
			}
		}
	}
}
