/*
 * Builds the Skat-specific controls for bidding, choosing a contract and making announcements,
 * layered over the default interaction panel. SkatInteractionPanel.Show sends bidding states to
 * SkatBiddingPanel and contract or announce states to SkatContractsPanel, and hands other states
 * to the base panel. Each sub-panel keeps the parent as its iaPanel, turns the offered GameActions
 * into buttons and picker rows, and forwards real choices back through SelectAction. Local
 * DummyActions only toggle a picker or confirm a pending choice. SetActions must run before a
 * sub-panel's buttons or picker are used, because it stores iaPanel and the list the picker
 * callbacks read.
 */
namespace JalvaNor.Bulldog.StateGame.Skat
{
    using System;
    using System.Collections.Generic;
    using Jalvanor.Thylacine.Commons.Managers;
    using JalvaNor.Cobra.Game.Controller;
    using JalvaNor.Cobra.Game.Model;
    using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
    using JalvaNor.Cobra.Game.View;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Panel for one bidding turn: pass and follow buttons, plus a bid button that opens a picker
    /// listing the numeric bids offered.
    /// </summary>
    public class SkatBiddingPanel : MonoBehaviour, IHumanInteraction
    {
        /// <summary>
        /// Set by SetActions; SelectAction and GetButtonInfo dereference it, so SetActions has to
        /// be called first.
        /// </summary>
        private IHumanInteraction iaPanel;
        private event ActionSelected actionSelected;
        /// <summary>
        /// Rows the picker callback reads by index; replaced on each SetActions so the callbacks,
        /// registered only once, always see the current bids.
        /// </summary>
        private List<UIPickerViewItemData> pickerSpecials;
        /// <summary>
        /// Guards the one-time subscription of the picker handlers; without it every SetActions
        /// call would add another pair, and one picked bid would be forwarded several times.
        /// </summary>
        private bool pickerHandlersAdded;

        /// <summary>
        /// Buttons come from fixed slots of the serialized list (0 bid, 1 follow, 2 pass), so the
        /// inspector order must match these indices.
        /// </summary>
        private ActionButton bidButton { get { return this.GetButton(0); } }
        private ActionButton followButton { get { return this.GetButton(1); } }
        private ActionButton passButton { get { return this.GetButton(2); } }

        [SerializeField]
        private List<ActionButton> buttons;

        [SerializeField]
        private UIPickerView specialsPicker;

        [SerializeField]
        private LocalizedUIText titleText;

        /// <summary>
        /// An index past the end of the serialized list throws ArgumentOutOfRangeException.
        /// </summary>
        private ActionButton GetButton(int index)
        {
            return this.buttons[index];
        }

        public void SetActions(GameAction[] actions, IHumanInteraction iaPanel, GameState currentState, GamePlayer player)
        {
            this.iaPanel = iaPanel;

            // The cast throws InvalidCastException unless the state's GameData is a SkatGame.
            SkatGame skatGame = (SkatGame)currentState.GameData;

            List<UIPickerViewItemData> specials = new List<UIPickerViewItemData>();

            // Follow mode means the player is senior to the current standing bidder and that bid
            // is not a pass, so the player answers the bid rather than calling a new one.
            bool follow = skatGame.IsSenior(player, skatGame.StandingBidPlayer) && skatGame.BidValue != SkatGame.BID_PASS;
            // Stays empty when nobody holds a standing bid, so the title is built without a
            // previous-bid phrase.
            string previousBid = string.Empty;
            if (skatGame.StandingBidPlayer != null)
            {
                previousBid = LanguageManager.Singleton.GetValue("game.skat.previousbid", skatGame.BidValue);
            }
            this.titleText.Key = LanguageManager.Singleton.GetValue(follow ? "game.skat.follow" : "game.skat.bid", previousBid);

            // In bid mode the follow button is hidden, even if a follow action is still assigned
            // to it below.
            this.followButton.gameObject.SetActive(follow);

            foreach (GameAction action in actions)
            {
                // Every action passed in must be a BidAction; any other type gives null here and
                // the Pass check throws.
                BidAction bidAction = action as BidAction;

                if (bidAction.Pass)
                {
                    this.passButton.SetAction(bidAction, this, currentState, player);
                }
                else if (bidAction.Follow)
                {
                    this.followButton.SetAction(bidAction, this, currentState, player);
                }
                else
                {
                    // Bids that are neither pass nor follow become picker rows labelled with their
                    // value, so a bid of 18 shows as "18".
                    specials.Add(new BidPickerViewItemData(bidAction.Value + string.Empty, bidAction));
                }
            }

            this.pickerSpecials = specials;
            if (!this.pickerHandlersAdded)
            {
                this.pickerHandlersAdded = true;

                // Reads the field rather than the local list, so after a refresh the rows show the
                // latest bids.
                specialsPicker.OnRectTransformAtIndex += (UIGridView uiGridView, RectTransform rt, int index) =>
                {
                    UIPickerViewItem item = rt.GetComponent<UIPickerViewItem>();
                    item.SetData(this.pickerSpecials[index]);
                };

                // Picking a row forwards its BidAction at once through SelectAction; bidding has
                // no separate confirm step.
                specialsPicker.OnSelectedValueChanged += (UIPickerView uiPickerView, List<Toggle> activeToggleList) =>
                {
                    if (activeToggleList.Count > 0)
                    {
                        UIPickerViewItem item = activeToggleList[0].GetComponent<UIPickerViewItem>();
                        if (item != null) // Stupid UniToggle hack, ignore toggles that aren't UIPickerViewItems
                        {
                            BidPickerViewItemData itemData = (BidPickerViewItemData)item.GetData();
                            SelectAction(itemData.Action);
                        }
                    }
                };
            }

            // The first call fills the picker; later turns refresh the existing picker with the
            // new rows.
            if (!specialsPicker.Initialized)
            {
                specialsPicker.InitDataFromList(specials);
            }
            else
            {
                specialsPicker.RefreshData(specials);
            }

            // The bid button carries a local "bid" DummyAction, which SelectAction treats as a
            // toggle for the picker.
            this.bidButton.SetAction(new DummyAction("bid"), this, currentState, player);

            // Below 12 bids the picker is sized to one 33-unit row per bid, for example 5 bids
            // give 5 rows; with 12 or more these size settings are left unchanged.
            if (specials.Count < 12)
            {
                specialsPicker.FitXRowsInVertical = specials.Count;
                specialsPicker.CellHeight = 33;
                specialsPicker.FitToContent();
            }
        }

        public event ActionSelected OnActionSelected
        {
            add { this.actionSelected += value; }
            remove { this.actionSelected -= value; }
        }

        /// <summary>
        /// The "bid" dummy only shows or hides the picker; every other action, including any other
        /// dummy type, goes to the parent panel.
        /// </summary>
        public void SelectAction(GameAction action)
        {
            if (action is DummyAction)
            {
                DummyAction dummy = action as DummyAction;
                if (dummy.Type == "bid")
                {
                    specialsPicker.gameObject.SetActive(!specialsPicker.gameObject.activeSelf);
                    return;
                }
            }
            this.iaPanel.SelectAction(action);
        }


        /// <summary>
        /// Labels this panel's buttons: a BidAction worth BID_PASS gets the pass label, any other
        /// BidAction the follow label, and a DummyAction the bid label, always with text shown;
        /// other actions are labelled by the parent.
        /// </summary>
        public ActionButtonInfo GetButtonInfo(GameAction act, GameState currentState, GamePlayer player)
        {
            if (act is BidAction || act is DummyAction)
            {
                // For a DummyAction the cast gives null, which selects the bid label below.
                BidAction bidAction = act as BidAction;

                string buttonKey = null;

                if (bidAction != null)
                {
                    if (bidAction.Value == SkatGame.BID_PASS)
                    {
                        buttonKey = "game.button.pass";
                    }
                    else
                    {
                        buttonKey = "game.skat.followButton";
                    }
                }
                else
                {
                    buttonKey = "game.skat.bidButton";
                }

                return new ActionButtonInfo(buttonKey, null, true);
            }

            return this.iaPanel.GetButtonInfo(act, currentState, player);
        }

        /// <summary>
        /// Does nothing; the parent panel activates this GameObject itself after SetActions.
        /// </summary>
        public void SetMaxColumns(int count)
        {

        }

        public void Show(string key)
        {

        }

        public void Show(GameState currentState, GamePlayer player, params GameAction[] actions)
        {

        }

        /// <summary>
        /// Hiding deactivates the whole panel, picker included, since the picker is part of it.
        /// </summary>
        public void Hide()
        {
            this.gameObject.SetActive(false);
        }

        public string GetStateInfo(GameState state)
        {
            return "DOESN'T MATTER AS THIS ISN'T USED, EVER";
        }
    }

    /// <summary>
    /// Panel for choosing a Skat contract (four suits, grand, null, null ouvert) and optionally an
    /// announcement, which is picked in a list and sent only when confirm is pressed.
    /// </summary>
    public class SkatContractsPanel : MonoBehaviour, IHumanInteraction
    {
        /// <summary>
        /// Announcement that confirm sends; starts as the "nothing" announcement and is changed by
        /// the picker.
        /// </summary>
        private AnnounceAction selectedAnnounceAction;
        /// <summary>
        /// The "nothing" announcement offered this turn, restored as the selection whenever the
        /// picker selection changes; stays null when none is offered.
        /// </summary>
        private AnnounceAction noAnnounceAction;
        private List<UIPickerViewItemData> pickerSpecials;
        private bool pickerHandlersAdded;

        /// <summary>
        /// Fixed slots of the serialized list: 0 diamonds, 1 hearts, 2 spades, 3 clubs, 4 grand, 5
        /// null, 6 null ouvert, 7 specials, 8 confirm.
        /// </summary>
        private ActionButton diamondsButton { get { return this.GetButton(0); } }
        private ActionButton heartsButton { get { return this.GetButton(1); } }
        private ActionButton spadesButton { get { return this.GetButton(2); } }
        private ActionButton clubsButton { get { return this.GetButton(3); } }
        private ActionButton grandButton { get { return this.GetButton(4); } }
        private ActionButton nullButton { get { return this.GetButton(5); } }
        private ActionButton nullOuvertButton { get { return this.GetButton(6); } }
        private ActionButton specialsButton { get { return this.GetButton(7); } }
        private ActionButton confirmButton { get { return this.GetButton(8); } }

        [SerializeField]
        private List<ActionButton> buttons;

        [SerializeField]
        private UIPickerView specialsPicker;

        [SerializeField]
        private LocalizedUIText titleText;

        private ActionButton GetButton(int index)
        {
            return this.buttons[index];
        }

        private IHumanInteraction iaPanel;
        private event ActionSelected actionSelected;

        /// <summary>
        /// Starts by disabling every button, hiding the picker and clearing both announcement
        /// fields, so nothing from an earlier turn carries over before the offered actions are
        /// assigned.
        /// </summary>
        public void SetActions(GameAction[] actions, IHumanInteraction iaPanel, GameState currentState, GamePlayer player)
        {
            this.iaPanel = iaPanel;

            List<AnnounceAction> specials = new List<AnnounceAction>();

            heartsButton.SetEnabled(false);
            diamondsButton.SetEnabled(false);
            clubsButton.SetEnabled(false);
            spadesButton.SetEnabled(false);
            grandButton.SetEnabled(false);
            nullButton.SetEnabled(false);
            nullOuvertButton.SetEnabled(false);
            specialsButton.SetEnabled(false);
            confirmButton.SetEnabled(false);
            specialsPicker.gameObject.SetActive(false);
            selectedAnnounceAction = null;
            noAnnounceAction = null;

            foreach (GameAction action in actions)
            {
                if (action is ChooseContractAction)
                {
                    ChooseContractAction chooseContractAction = action as ChooseContractAction;
                    SkatContract contract = chooseContractAction.Contract;

                    // A contract with a suit goes to that suit's button; grand, null and null
                    // ouvert are tested in that order only when the suit is NONE, and a contract
                    // matching none of them gets no button.
                    if (contract.Suit != SUIT.NONE)
                    {
                        // GetButtonBySuit returns null for any suit other than the four, and
                        // calling SetAction on it would throw.
                        this.GetButtonBySuit(contract.Suit).SetAction(chooseContractAction, this, currentState, player);
                    }
                    else if (contract.Grand)
                    {
                        this.grandButton.SetAction(chooseContractAction, this, currentState, player);
                    }
                    else if (contract.Null)
                    {
                        this.nullButton.SetAction(chooseContractAction, this, currentState, player);
                    }
                    else if (contract.NullOuvert)
                    {
                        this.nullOuvertButton.SetAction(chooseContractAction, this, currentState, player);
                    }
                }
                else if (action is AnnounceAction)
                {
                    AnnounceAction announceAction = action as AnnounceAction;

                    // The "nothing" announcement gets no picker row; it is the default that
                    // confirm sends when no row is picked.
                    if (!announceAction.Nothing)
                    {
                        specials.Add(announceAction);
                    }
                    else
                    {
                        noAnnounceAction = announceAction;
                        selectedAnnounceAction = announceAction;
                    }
                }
            }

            // With no announcements offered, the picker, specials button and confirm button stay
            // disabled, leaving only the contract buttons.
            if (specials.Count > 0)
            {
                this.SetupSpecials(specials, currentState, player);
            }
        }

        /// <summary>
        /// Turns announcements into picker rows, subscribes the picker handlers once, and arms the
        /// specials and confirm buttons with local DummyActions.
        /// </summary>
        private void SetupSpecials(List<AnnounceAction> actions, GameState currentState, GamePlayer player)
        {
            List<UIPickerViewItemData> specials = new List<UIPickerViewItemData>();

            foreach (AnnounceAction action in actions)
            {
                // Label precedence: Schwarz beats Open, which beats the default Schneider, so an
                // action with both Open and Schwarz set is shown as schwarz.
                string actionKey = "game.skat.schneider";

                if (action.Open) actionKey = "game.skat.open";
                if (action.Schwarz) actionKey = "game.skat.schwarz";

                specials.Add(new AnnouncePickerViewItemData(actionKey, action));
            }

            this.pickerSpecials = specials;
            if (!this.pickerHandlersAdded)
            {
                this.pickerHandlersAdded = true;

                specialsPicker.OnRectTransformAtIndex += (UIGridView uiGridView, RectTransform rt, int index) =>
                {
                    UIPickerViewItem item = rt.GetComponent<UIPickerViewItem>();
                    item.SetData(this.pickerSpecials[index]);
                };

                // Resetting to the "nothing" announcement first means that deselecting every row
                // falls back to no announcement; picking a row only stores it, and nothing is sent
                // until confirm.
                specialsPicker.OnSelectedValueChanged += (UIPickerView uiPickerView, List<Toggle> activeToggleList) =>
                {
                    selectedAnnounceAction = noAnnounceAction;
                    if (activeToggleList.Count > 0)
                    {
                        UIPickerViewItem item = activeToggleList[0].GetComponent<UIPickerViewItem>();
                        if (item != null) // Stupid UniToggle hack, ignore toggles that aren't UIPickerViewItems
                        {
                            AnnouncePickerViewItemData itemData = (AnnouncePickerViewItemData)item.GetData();
                            selectedAnnounceAction = itemData.Action;
                        }
                    }
                };
            }

            if (!specialsPicker.Initialized)
            {
                specialsPicker.InitDataFromList(specials);
            }
            else
            {
                specialsPicker.RefreshData(specials);
            }

            // Confirm and specials are enabled only on this path, so they stay usable only while
            // announcements are offered.
            confirmButton.SetEnabled(true);
            specialsButton.SetEnabled(true);
            specialsButton.SetAction(new DummyAction("specials"), this, currentState, player);
            confirmButton.SetAction(new DummyAction("confirm"), this, currentState, player);
        }

        public event ActionSelected OnActionSelected
        {
            add { this.actionSelected += value; }
            remove { this.actionSelected -= value; }
        }

        /// <summary>
        /// "specials" toggles the picker and "confirm" sends the stored announcement; every other
        /// action, contract choices included, goes straight to the parent.
        /// </summary>
        public void SelectAction(GameAction action)
        {
            if (action is DummyAction)
            {
                DummyAction dummy = action as DummyAction;
                if (dummy.Type == "specials")
                {
                    specialsPicker.gameObject.SetActive(!specialsPicker.gameObject.activeSelf);
                    return;
                }
                else if (dummy.Type == "confirm")
                {
                    this.iaPanel.SelectAction(selectedAnnounceAction);
                    return;
                }
            }
            this.iaPanel.SelectAction(action);
        }

        /// <summary>
        /// Contract actions get a suit, grand, null or null ouvert label; a DummyAction gets the
        /// confirm label for "confirm" and the announce label otherwise; other types are labelled
        /// by the parent.
        /// </summary>
        public ActionButtonInfo GetButtonInfo(GameAction act, GameState currentState, GamePlayer player)
        {
            if (act is ChooseContractAction || act is AnnounceAction || act is DummyAction)
            {
                ChooseContractAction chooseContractAction = act as ChooseContractAction;

                string buttonKey = null;
                bool showText = false;

                if (chooseContractAction != null && chooseContractAction.Contract != null)
                {
                    // Grand is the fallback label for a contract that is neither a suit game nor a
                    // null game.
                    buttonKey = "game.skat.grand";

                    if (chooseContractAction.Contract.IsSuitGame)
                    {
                        buttonKey = "game.button." + SuitHelper.NameFromSuit(chooseContractAction.Contract.Suit);
                    }

                    // Checked after the suit test, so a null flag overrides an earlier suit or
                    // grand key; only null labels turn on showText.
                    if (chooseContractAction.Contract.Null || chooseContractAction.Contract.NullOuvert)
                    {
                        showText = true;
                        buttonKey = "game.skat.null";

                        if (chooseContractAction.Contract.NullOuvert)
                        {
                            buttonKey = "game.skat.nullouvert";
                        }
                    }
                }
                else
                {
                    showText = true;

                    DummyAction dummyAction = (DummyAction)act;

                    buttonKey = "game.skat.announce";

                    if (dummyAction.Type == "confirm")
                    {
                        buttonKey = "game.button.confirm";
                    }
                }

                return new ActionButtonInfo(buttonKey, null, showText);
            }

            return this.iaPanel.GetButtonInfo(act, currentState, player);
        }

        public void SetMaxColumns(int count)
        {

        }

        public void Show(string key)
        {

        }

        public void Show(GameState currentState, GamePlayer player, params GameAction[] actions)
        {

        }

        public void Hide()
        {
            this.gameObject.SetActive(false);
        }

        public string GetStateInfo(GameState state)
        {
            return "DOESN'T MATTER AS THIS ISN'T USED, EVER";
        }

        /// <summary>
        /// Maps the four suits to their buttons and returns null for anything else.
        /// </summary>
        private ActionButton GetButtonBySuit(SUIT s)
        {
            if (s == SUIT.HEARTS)
            {
                return this.heartsButton;
            }
            else if (s == SUIT.DIAMONDS)
            {
                return this.diamondsButton;
            }
            else if (s == SUIT.CLUBS)
            {
                return this.clubsButton;
            }
            else if (s == SUIT.SPADES)
            {
                return this.spadesButton;
            }

            return null;
        }
    }

    /// <summary>
    /// Skat version of the default interaction panel: routes bidding and contract states to the two
    /// sub-panels, labels take-skat buttons, and supplies state texts.
    /// </summary>
    public class SkatInteractionPanel : DefaultInteractionPanel
    {
        /// <summary>
        /// Show uses these without a null check, while Hide skips whichever is unset.
        /// </summary>
        public SkatBiddingPanel BiddingPanel;
        public SkatContractsPanel ContractsPanel;

        /// <summary>
        /// Set when the take-skat or discard-skat prompt is shown; the next Hide call only clears
        /// it, so that prompt outlives exactly one hide request.
        /// </summary>
        private bool ignoreNextHide;

        public SkatInteractionPanel(InteractionPanel iaPanel) : base(iaPanel)
        {
        }

        public override void Show(string key)
        {
            // Showing either key several times before a Hide still skips only one Hide, since this
            // is a flag, not a counter.
            if (key == "game.skat.takeSkat" || key == "game.skat.discardSkat")
            {
                this.ignoreNextHide = true;
            }

            base.Show(key);
        }

        public override void Show(GameState currentState, GamePlayer player, params GameAction[] actions)
        {
            // AnnounceState shares the contracts panel with ContractState; any other state gets
            // the default panel.
            if (currentState is BidState)
            {
                // Passing this as iaPanel makes the sub-panel's forwarded selections and
                // unknown-button lookups come back to this class.
                this.BiddingPanel.SetActions(actions, this, currentState, player);
                this.BiddingPanel.gameObject.SetActive(true);
            }
            else if (currentState is ContractState || currentState is AnnounceState)
            {
                this.ContractsPanel.SetActions(actions, this, currentState, player);
                this.ContractsPanel.gameObject.SetActive(true);
            }
            else
            {
                base.Show(currentState, player, actions);
            }
        }

        public override void Hide()
        {
            // One-shot: this call is swallowed and the next Hide runs normally.
            if (this.ignoreNextHide)
            {
                this.ignoreNextHide = false;
            }
            else
            {
                // The base panel is hidden first, then both sub-panels, so a hide closes whichever
                // one was active.
                base.Hide();

                if (this.BiddingPanel != null)
                {
                    this.BiddingPanel.Hide();
                }

                if (this.ContractsPanel != null)
                {
                    this.ContractsPanel.Hide();
                }
            }
        }

        /// <summary>
        /// Only TakeSkatAction is labelled here: taking the skat gets the yes label with the "pass"
        /// icon, declining gets no with the "none" icon; any other action throws, including those a
        /// sub-panel hands up to this method.
        /// </summary>
        public override ActionButtonInfo GetButtonInfo(GameAction act, GameState currentState, GamePlayer player)
        {
            ActionButtonInfo buttonInfo = null;

            if (act is TakeSkatAction)
            {
                TakeSkatAction takeSkatAction = act as TakeSkatAction;

                if (takeSkatAction.TakeSkat)
                {
                    buttonInfo = new ActionButtonInfo("game.button.yes", SpriteDictionary.GameIcons.Get("pass"));
                }
                else
                {
                    buttonInfo = new ActionButtonInfo("game.button.no", SpriteDictionary.GameIcons.Get("none"));
                }
            }
            else
            {
                throw new System.Exception("No ActionButtonInfo found for: " + act);
            }

            return buttonInfo;
        }

        /// <summary>
        /// Bidding gets localized text with the current bid value; the skat-or-not and contract
        /// states return bare keys; every other state throws.
        /// </summary>
        public override string GetStateInfo(GameState state)
        {
            // Null when GameData is not a SkatGame; it is only dereferenced in the bidding branch.
            SkatGame skatGame = state.GameData as SkatGame;

            if (state is BidState)
            {
                return Jalvanor.Thylacine.Commons.Managers.LanguageManager.Singleton.GetValue("game.skat.bid", skatGame.BidValue);
            }
            else if (state is SkatOrNotState)
            {
                return "game.skat.chooseSkat";
            }
            else if (state is ContractState)
            {
                return "game.skat.chooseTrump";
            }

            throw new System.Exception("No StateInfo found for state: " + state);
        }
    }
}
