/*
 * Runs the local player's Color Whist bidding screen. SetActions takes the legal actions and sorts
 * them into suit bids (AskAccept or Solo, one per suit), special bids and pass/wait, then binds
 * each to a fixed button slot with this panel as the handler. Special bids go to a picker whose
 * rows are enabled only when a legal action matches them. Picking abondance or a slam rebinds the
 * suit buttons to that row's matching actions, so the suit is chosen next. Clicks come back
 * through SelectAction, which opens the picker for the placeholder Unknown bid and otherwise
 * passes the action on to the panel stored by SetActions, so SetActions must run before any click.
 */
using System.Collections.Generic;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Bulldog.StateGame.ColorWhist
{
    public class ColorWhistBiddingPanel : MonoBehaviour, IHumanInteraction
    {
        /// <summary>
        /// Slots are fixed by index: 0 hearts, 1 diamonds, 2 clubs, 3 spades, 4 specials, 5 wait, 6
        /// pass, 7 no suit; the list needs at least eight entries or the getters below throw.
        /// </summary>
        [SerializeField] private List<ActionButton> buttons;
        [SerializeField] private UILegacyPickerView specialsPicker;
        [SerializeField] private LocalizedUIText titleText;

        /// <summary>
        /// Receives every real selection; it is replaced on each SetActions call.
        /// </summary>
        private IHumanInteraction iaPanel;
        /// <summary>
        /// Raised on each SetupSpecials call; picker handlers capture the value they were created
        /// with and do nothing once it has moved on.
        /// </summary>
        private int specialsSetupVersion;

        #region Buttons

        private ActionButton heartsButton { get
            {
                return GetButton(0);
            } }

        private ActionButton diamondsButton { get
            {
                return GetButton(1);
            } }

        private ActionButton clubsButton { get
            {
                return GetButton(2);
            } }

        private ActionButton spadesButton { get
            {
                return GetButton(3);
            } }

        private ActionButton specialsButton { get
            {
                return GetButton(4);
            } }

        private ActionButton waitButton { get
            {
                return GetButton(5);
            } }

        private ActionButton passButton { get
            {
                return GetButton(6);
            } }

        private ActionButton noneButton { get
            {
                return GetButton(7);
            } }

        private ActionButton GetButton(int index)
        {
            return buttons[index];
        }

        #endregion

        /// <summary>
        /// Rebinds the whole panel for one bidding turn; the suit and specials setups run after the
        /// loop because they need the fully sorted lists.
        /// </summary>
        public void SetActions(GameAction[] actions, IHumanInteraction iaPanel, GameState currentState, GamePlayer player)
        {
            this.iaPanel = iaPanel;

            var suits = new List<SUIT>();
            var bidsWithSuits = new List<BidAction>();
            var specialBids = new List<BidAction>();

            // Reset first so a slot bound in an earlier turn does not keep its state when this
            // turn has no such action.
            waitButton.SetEnabled(false);
            noneButton.SetEnabled(false);
            specialsButton.SetEnabled(false);

            foreach (var action in actions)
            {
                // Every action must be a BidAction; any other type throws InvalidCastException
                // here.
                var bidAction = (BidAction) action;
                var bid = bidAction.Bid;

                // Only the first action per suit is kept: if AskAccept hearts and Solo hearts are
                // both legal, the earlier one in the array takes the hearts button.
                if (bid.type == Bid.Type.AskAccept || bid.type == Bid.Type.Solo)
                {
                    if (!suits.Contains(bid.suit))
                    {
                        suits.Add(bid.suit);
                        bidsWithSuits.Add(bidAction);
                    }
                    continue;
                }

                // Each special bid rebinds the specials button to the same placeholder Unknown
                // bid, so one or seven specials give the same button; the real bid is kept for the
                // picker.
                if (bid.type == Bid.Type.Abondance || bid.type == Bid.Type.GrandMisere || bid.type == Bid.Type.GrandSlam || bid.type == Bid.Type.OpenMisere || bid.type == Bid.Type.Piccolo || bid.type == Bid.Type.SmallMisere || bid.type == Bid.Type.SmallSlam)
                {
                    specialsButton.SetAction(new BidAction(new Bid(Bid.Type.Unknown)), this, currentState, player);
                    specialBids.Add(bidAction);
                    continue;
                }

                // Types that are not listed above, such as Troel, get no button.
                if (bid.type == Bid.Type.Pass)
                    passButton.SetAction(bidAction, this, currentState, player);
                else if (bid.type == Bid.Type.Wait)
                    waitButton.SetAction(bidAction, this, currentState, player);
            }

            SetupSuits(bidsWithSuits, currentState, player);
            SetupSpecials(specialBids, currentState, player);
        }

        /// <summary>
        /// All four suit buttons are disabled before binding, so only suits present in actions stay
        /// active. An action with a suit outside the four lands on the no-suit button.
        /// </summary>
        private void SetupSuits(List<BidAction> actions, GameState currentState, GamePlayer player)
        {
            heartsButton.SetEnabled(false);
            diamondsButton.SetEnabled(false);
            clubsButton.SetEnabled(false);
            spadesButton.SetEnabled(false);
            
            foreach (var action in actions)
            {
                var button = GetButtonBySuit(action.Bid.suit);
                button.SetAction(action, this, currentState, player);
            }
        }

        /// <summary>
        /// The nine rows are created fresh on each call, in this fixed order; the picker's row
        /// index i indexes straight into this list.
        /// </summary>
        private void SetupSpecials(List<BidAction> actions, GameState currentState, GamePlayer player)
        {
            var specials = new List<UILegacyPickerViewItemData>();
            
            specials.Add(new ColorWhistPickerViewItem("game.kleurenwiezen.bidtype.smallmisere", Bid.Type.SmallMisere));
            specials.Add(new ColorWhistPickerViewItem("game.kleurenwiezen.bidtype.piccolo", Bid.Type.Piccolo));
            specials.Add(new ColorWhistPickerViewItem("game.kleurenwiezen.bidtype.abondance9", Bid.Type.Abondance, 9));
            specials.Add(new ColorWhistPickerViewItem("game.kleurenwiezen.bidtype.grandmisere", Bid.Type.GrandMisere));
            
            specials.Add(new ColorWhistPickerViewItem("game.kleurenwiezen.bidtype.abondance10", Bid.Type.Abondance, 10));
            specials.Add(new ColorWhistPickerViewItem("game.kleurenwiezen.bidtype.abondance11", Bid.Type.Abondance, 11));
            specials.Add(new ColorWhistPickerViewItem("game.kleurenwiezen.bidtype.openmisere", Bid.Type.OpenMisere));
            specials.Add(new ColorWhistPickerViewItem("game.kleurenwiezen.bidtype.smallslam", Bid.Type.SmallSlam));

            specials.Add(new ColorWhistPickerViewItem("game.kleurenwiezen.bidtype.grandslam", Bid.Type.GrandSlam));

            // Handlers are added on every call and never removed; only those from the latest
            // call act.
            var setupVersion = ++specialsSetupVersion;
            // Runs per displayed row: binds the row's data and matches it against this turn's
            // legal special bids; a row with no match is made non-interactive and greyed.
            specialsPicker.OnRectTransformAtIndex += (uiGridView, rt, i) =>
            {
                if (setupVersion != specialsSetupVersion) return;
                var item = rt.GetComponent<UILegacyPickerViewItem>();

                // Assumes the picker only asks for indices inside the nine-item list.
                var data = (ColorWhistPickerViewItem)specials[i];

                item.SetData(data);
                
                // The loop does not stop at the first match, so every fitting action is recorded,
                // e.g. abondance 9 in hearts and in spades both go into the abondance9 row.
                var matchFound = false;
                foreach (var action in actions)
                {
                    if (data.TryMatchAction(action))
                        matchFound = true;
                }

                if (!matchFound)
                {
                    rt.GetComponent<Toggle>().interactable = false;
                    item.label.Textmesh.color = new Color(.4f, .4f, .4f);
                }
                
            };

            // Acts only on the first active toggle; an empty list, such as a deselection, is
            // ignored.
            specialsPicker.OnSelectedValueChanged += (uiPickerView, activeToggleList) =>
            {
                if (setupVersion != specialsSetupVersion) return;
                if (activeToggleList.Count > 0)
                {
                    var currentPickerItem = activeToggleList[0].GetComponent<UILegacyPickerViewItem>();
                    if (currentPickerItem != null)
                    {
                        var data = (ColorWhistPickerViewItem)currentPickerItem.GetData();


                        var slam = data.Type == Bid.Type.SmallSlam || data.Type == Bid.Type.GrandSlam;
                        // These bids still need a suit. The suit buttons are rebound to only the
                        // chosen row's actions, and specials and pass are switched off, so the
                        // next click must be a suit.
                        if (data.Type == Bid.Type.Abondance || slam)
                        {
                            titleText.Key = slam ? "game.kleurenwiezen.chooseslamsuit" : "game.kleurenwiezen.chooseabondancesuit";
                            SetupSuits(data.MatchingActions, currentState, player);
                            specialsButton.SetEnabled(false);
                            passButton.SetEnabled(false);
                        }
                        else
                        {
                            // Other specials need no suit, so the row's first match is sent at
                            // once; greyed rows cannot be picked, so a selectable row has at least
                            // one match.
                            SelectAction(data.MatchingActions[0]);
                        }
                    }
                }
            };
            
            // Called after both handlers are attached so the first row callbacks already see this
            // call's version.
            specialsPicker.InitDataFromList(specials);
        }

        public event ActionSelected OnActionSelected;

        /// <summary>
        /// Entry point for all bound buttons; the placeholder Unknown bid only shows or hides the
        /// picker and never leaves this panel.
        /// </summary>
        public void SelectAction(GameAction action)
        {
            var bidAction = (BidAction)action;
            var bid = bidAction.Bid;
            
            if (bid.type == Bid.Type.Unknown)
            {
                specialsPicker.gameObject.SetActive(!specialsPicker.gameObject.activeSelf);
                return;
            }

            iaPanel.SelectAction(action);
        }

        /// <summary>
        /// Non-bid actions are answered by the stored panel. Unknown gets the specials label and
        /// options icon. Suit-carrying types get a label from the suit name, e.g. Solo hearts
        /// yields "game.button." plus the hearts name, not grey. SUIT.NONE gives the "notrump"
        /// label and a grey icon.
        /// </summary>
        public ActionButtonInfo GetButtonInfo(GameAction act, GameState currentState, GamePlayer player)
        {
            var bidAction = act as BidAction;
            if (bidAction != null)
            {
                var bid = bidAction.Bid;
                if (bid.type == Bid.Type.Unknown)
                {
                    return new ActionButtonInfo("game.button.specials", SpriteDictionary.GameIcons.Get("options"));
                }

                if (bid.type == Bid.Type.AskAccept ||
                    bid.type == Bid.Type.Solo ||
                    bid.type == Bid.Type.Abondance ||
                    bid.type == Bid.Type.SmallSlam ||
                    bid.type == Bid.Type.GrandSlam)
                {
                    var bidText = "notrump";
                    var icon = SuitHelper.NameFromSuit(bid.suit);
                    var isGray = true;
                    
                    if (bid.suit != SUIT.NONE)
                    {
                        bidText = SuitHelper.NameFromSuit(bid.suit);
                        isGray = false;
                    }
                    
                    return new ActionButtonInfo("game.button." + bidText, SpriteDictionary.GameIcons.Get(icon), isGray);
                }

                // Any other bid type, including the special types, is labelled pass unless it is
                // Wait.
                var key = "pass";
                if (bid.type == Bid.Type.Wait)
                {
                    key = "wait";
                }
                    
                return new ActionButtonInfo("game.button." + key, SpriteDictionary.GameIcons.Get(key));
            }

            return iaPanel.GetButtonInfo(act, currentState, player);
        }

        public void SetMaxColumns(int count)
        {
        }

        public void Show(string key)
        {
        }

        /// <summary>
        /// Shows nothing itself; the owning panel makes this object visible after calling
        /// SetActions.
        /// </summary>
        public void Show(GameState currentState, GamePlayer player = null, params GameAction[] actions)
        {
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public string GetStateInfo(GameState state)
        {
            return "DOESN'T MATTER AS THIS ISN'T USED, EVER";
        }

        /// <summary>
        /// SUIT.NONE and any value other than the four suits map to the no-suit button.
        /// </summary>
        private ActionButton GetButtonBySuit(SUIT s)
        {
            if (s == SUIT.HEARTS) return heartsButton;
            if (s == SUIT.DIAMONDS) return diamondsButton;
            if (s == SUIT.CLUBS) return clubsButton;
            if (s == SUIT.SPADES) return spadesButton;
            return noneButton;
        }
    }
}
