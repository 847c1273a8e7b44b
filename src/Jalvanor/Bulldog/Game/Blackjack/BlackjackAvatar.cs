/*
 * Extends Avatar with scene references for a won icon, a lost icon and a round-score text.
 */
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.AI;
using TMPro;

namespace JalvaNor.Bulldog.Game.Blackjack
{
	public class BlackjackAvatar : Avatar
	{
		public UnityEngine.GameObject LostIcon;
		public UnityEngine.GameObject WonIcon;
		public TextMeshPro RoundScoreText;
	}
}
