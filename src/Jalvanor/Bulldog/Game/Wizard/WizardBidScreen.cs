/*
 * Drives the Wizard bidding and trump-choice screens. `ShowScreen(int)` shows the higher, lower
 * and bid buttons and keeps the displayed clones of the higher and lower buttons. It sets the
 * maximum bid to the round number and starts the bid at 0. `UpdateBidValue` keeps the bid inside
 * 0..`MaxBid` and turns the higher and lower clones on or off at the limits. `ConfirmBidValue`
 * sends the current value to the game as the local player's bid. The trump screens show four suit
 * buttons, or a non-interactive waiting message.
 */
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Bulldog.Game.Wizard
{
    /// <summary>
    /// GameScreen for bidding in Wizard
    /// </summary>
    public class WizardBidScreen : BaseGameScreen
    {
        [SerializeField]
        private WizardGame game;

        [SerializeField]
        private BaseGameButton[] suitButtons;

        public BaseGameButton HigherButton;
        public BaseGameButton LowerButton;
        public BaseGameButton BidButton;
        public BaseGameButton HigherButtonClone;
        public BaseGameButton LowerButtonClone;

        /// <summary>
        /// Always within 0..`MaxBid` after `UpdateBidValue`. This is the value that
        /// `ConfirmBidValue` sends.
        /// </summary>
        public int currentBidValue;
        private int MaxBid;

        public WizardBidScreen() : base() { }

        private const string MESSAGE_BID = "game.wizard.bid";

        public void ShowScreen(int roundnumber)
        {
            MaxButtonsPerRow = 2;
            DebugConsole.Log("ShowScreen");
            BaseGameButton[] clones= ShowScreen(new BaseGameButton[] { HigherButton, LowerButton, BidButton }, MESSAGE_BID);
            // The enable and disable calls act on these clones, not on the template buttons, so
            // they must be set before `UpdateBidValue` runs.
            HigherButtonClone = clones[0];
            LowerButtonClone = clones[1];
            MaxBid = roundnumber;
            UpdateBidValue(0);
        }

        /// <summary>
        /// Returns the suit button depending on the suit value
        /// </summary>
        /// <param name="suit"></param>
        /// <returns></returns>
        public BaseGameButton GetSuitButton(string suit)
        {
            int i = 0;
            // A non-numeric string, or an index outside `suitButtons`, returns null.
            if (!Int32.TryParse(suit, out i)) return null;
            return suitButtons.ElementAtOrDefault(i);
        }

        public void ShowBidInProgress()
        {
            DebugConsole.Log("ShowBidInProgress");
            ShowScreen(null, "game.wizard.bidProgress");
        }

        public void UpdateBidValue(int bidValue)
        {
            // Example: with `MaxBid` 3, a request of 5 becomes 3 and turns off the higher button.
            // A request of -1 becomes 0 and turns off the lower button.
            currentBidValue = Mathf.Clamp(bidValue, 0, MaxBid);
            EnableButton(HigherButtonClone, (currentBidValue < MaxBid));
            EnableButton(LowerButtonClone, (currentBidValue > 0));
            UpdateMessageText(MESSAGE_BID, currentBidValue.ToString());
        }

        public void ShowChooseTrump()
        {
            MaxButtonsPerRow = 4;
            Interactable = true;
            // Sets each suit button's text key before the screen shows it.
            SpadesButton.Text.Key = WizardUtil.SuitKey(SUIT.SPADES);
            HeartsButton.Text.Key = WizardUtil.SuitKey(SUIT.HEARTS);
            ClubsButton.Text.Key = WizardUtil.SuitKey(SUIT.CLUBS);
            DiamondsButton.Text.Key = WizardUtil.SuitKey(SUIT.DIAMONDS);
            ShowScreen(new BaseGameButton[] {SpadesButton, HeartsButton, ClubsButton, DiamondsButton }, "game.manillen.choosetrumps");
        }

        public void ShowTrumpBeingChosen()
        {
            Interactable = false;
            ShowScreen(null, "game.manillen.trumpbeingchosen");
        }

        public void ConfirmBidValue()
        {
            game.SendRequestBidTricks(game.CGManager.Me, currentBidValue);
            
        }
    }
}
