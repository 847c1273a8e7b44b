/*
 * Shows the meld-voting prompt and, when a meld is given, a card image for its best card with the
 * meld values as text. The three meld-aware methods share one pattern. On null they fall back to a
 * plain screen. When the meld equals the cached _meldInfo, they reuse the current card. Otherwise
 * they fetch a card object through JassUtil, and in the callback they swap it into CardInfo, show
 * the screen and cache the meld.
 */
using JalvaNor.Bulldog.Game.Jass.Manager;
using JalvaNor.Bulldog.Game.Jass.Model;
using JalvaNor.Bulldog.Game.Klaverjassen.Model;
using UnityEngine;

namespace JalvaNor.Bulldog.Game.Jass.Screens
{
	public class VoteScreen : BaseGameScreen 
	{
		public BaseGameButton UseButton;
		public BaseGameButton ResetButton;
		public BaseGameButton CardInfo;
		public BaseGameButton Spacer;
		
		/// <summary>
		/// Holds the meld whose card is currently in CardInfo. It starts as a default MeldInfo and
		/// is replaced only inside the fetch callbacks, so a meld equal to the cached one skips the
		/// fetch.
		/// </summary>
		private MeldInfo _meldInfo = new MeldInfo();
		
		public VoteScreen() : base()
		{
		}
		
		public void ShowVote() 
		{
			this.Interactable = true;
			this.ShowScreen(new BaseGameButton[]{ UseButton, PassButton, ResetButton }, "game.jass.voteMeld");
		}
		
		public void ShowVote(MeldInfo meldInfo, JassGameManager ccgManager) 
		{
			if (meldInfo == null) 
			{
				ShowVote();
			} else if (meldInfo.Equals(_meldInfo))
			{
				DebugConsole.Log("Same meld vote");
				ShowScreenWithCard (true, new BaseGameButton[]{ UseButton, PassButton, ResetButton, Spacer, CardInfo }, "game.jass.voteBeatMeld");
			} else {
				DebugConsole.Log("New meld vote: meld:" + meldInfo.meld + ", rank: " + meldInfo.bestCardRank + ", suit: " + meldInfo.bestCardSuit);
				JassUtil.GetCardGameObjectForMeldInfo (ccgManager, meldInfo,delegate(GameObject newGameObject) {
					PrepareNewCardButton(newGameObject, meldInfo);
					ShowScreenWithCard (true, new BaseGameButton[]{ UseButton, PassButton, ResetButton, Spacer, CardInfo }, "game.jass.voteBeatMeld");
					_meldInfo = meldInfo;
				});	
			}
		}
		/// <summary>
		/// Follows the same three-way pattern as ShowVote but without action buttons. A null meld
		/// passes an empty button array rather than null.
		/// </summary>
		public void ShowVoteDone(MeldInfo meldInfo, JassGameManager ccgManager) 
		{
			this.Interactable = false; // Prevent reset to be pressed after vote
			if (meldInfo == null) 
			{
				this.ShowScreen(new BaseGameButton[]{}, "game.jass.voteMeldDone");
			} 
			else if (meldInfo.Equals(_meldInfo))
			{
				DebugConsole.Log("Same meld done");
				ShowScreenWithCard (false, new BaseGameButton[]{ CardInfo }, "game.jass.voteMeldDone");
			} 
			else {
				DebugConsole.Log("New meld done: meld:" + meldInfo.meld + ", rank: " + meldInfo.bestCardRank + ", suit: " + meldInfo.bestCardSuit);
				JassUtil.GetCardGameObjectForMeldInfo (ccgManager, meldInfo, delegate(GameObject newGameObject) {
					PrepareNewCardButton(newGameObject, meldInfo);
					ShowScreenWithCard (false, new BaseGameButton[]{ CardInfo }, "game.jass.voteMeldDone");
					_meldInfo = meldInfo;
				});	
			}
		}
		
		public void ShowBeingVoted()
		{
			this.Interactable = false;
			this.ShowScreen(null, "game.jass.waitVoteMeld");
		}
		
		public void ShowBeingVoted(MeldInfo meldInfo, JassGameManager ccgManager)
		{
			if (meldInfo == null) 
			{
				ShowBeingVoted();
			} else if (meldInfo.Equals(_meldInfo))
			{
				DebugConsole.Log("Same meld show");
				ShowScreenWithCard (false, new BaseGameButton[]{ CardInfo }, "game.jass.waitVoteMeld");
			} else {
				DebugConsole.Log("New meld show: meld:" + meldInfo.meld + ", rank: " + meldInfo.bestCardRank + ", suit: " + meldInfo.bestCardSuit);
				JassUtil.GetCardGameObjectForMeldInfo (ccgManager, meldInfo, delegate(GameObject newGameObject) {
					PrepareNewCardButton(newGameObject, meldInfo);
					ShowScreenWithCard (false, new BaseGameButton[]{ CardInfo }, "game.jass.waitVoteMeld");
					_meldInfo = meldInfo;
				});	
			}
		}
		
		/// <summary>
		/// Reads the current card sprite's scale and position before destroying that sprite,
		/// because its transform is gone afterwards. The new object's tk2dSprite then becomes
		/// CardInfo.Button, and the text arguments become the meld value and the following-card
		/// count.
		/// </summary>
		private void PrepareNewCardButton(GameObject newGameObject, MeldInfo meldInfo) 
		{
			newGameObject.transform.localScale = this.CardInfo.Button.transform.localScale;
			newGameObject.transform.position = this.CardInfo.Button.transform.position;
			newGameObject.AddComponent< SkinnableItem >().Type = SkinnableItem.ColorType.NONE;
			newGameObject.transform.SetParent(this.CardInfo.transform);
			GameObject.DestroyImmediate(this.CardInfo.Button.gameObject);
			this.CardInfo.Button = newGameObject.GetComponent< tk2dSprite >();
			this.CardInfo.Text.Args = new string[]{ meldInfo.meld.ToString() , meldInfo.followingCards.ToString() };
		}
		
		/// <summary>
		/// CardInfo is active only while ShowScreen runs and is set inactive once it returns. Every
		/// caller also lists CardInfo among the buttons it passes.
		/// </summary>
		private void ShowScreenWithCard(bool interactable, BaseGameButton[] buttons, string messageKey) 
		{
			this.Interactable = interactable;
			this.CardInfo.gameObject.SetActive(true);
			this.ShowScreen(buttons, messageKey);
			this.CardInfo.gameObject.SetActive(false);
		}
	}
}
