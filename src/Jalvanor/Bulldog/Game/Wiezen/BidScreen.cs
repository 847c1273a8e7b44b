/*
 * Drives the Wiezen bidding panel: it shows either the bid choices (current trump suit, pass,
 * specials), the trump-suit choices, or a waiting message. Awake fills a specials picker with nine
 * localized entries and hooks two callbacks: one turns each laid-out item into a BidButton
 * carrying bid type, suit and tricks, and greys it out when the current bids rule it out; the
 * other forwards a selection to DoBid. Clicks on regular buttons go through ChooseBid, which also
 * ends in DoBid, where Game.Bids decides whether the click picks trump or places a bid.
 */
namespace JalvaNor.Bulldog.Game.Wiezen
{
    using JalvaNor.Bulldog.Game.Wiezen.Model;
    using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
    using System.Collections.Generic;
    using UnityEngine;
    using Jalvanor.Thylacine.Commons.Util;
    using Jalvanor.Thylacine.Commons.Managers;

    public class BidScreen : BaseGameScreen
    {
        [SerializeField]
        private WiezenGame Game;
        [SerializeField]
        UILegacyPickerView SpecialsPicker;

        /// <summary>
        /// Original label color, captured from the first item laid out and reused to undo the grey
        /// tint; null until then.
        /// </summary>
        private Color? specialsLabelColor;

        public BidScreen()
        {
        }

        protected void Awake()
        {
            // Entry order matters: the layout callback maps picker indexes 0 to 8 onto bids by
            // position, so reordering these keys changes which bid an entry makes.
            List<UILegacyPickerViewItemData> specialData = new List<UILegacyPickerViewItemData>();
            specialData.Add(new UILegacyPickerViewItemData("game.whist.bidtype.abondance9", string.Empty));
            specialData.Add(new UILegacyPickerViewItemData("game.whist.bidtype.abondance10", string.Empty));
            specialData.Add(new UILegacyPickerViewItemData("game.whist.bidtype.piccolo", string.Empty));
            specialData.Add(new UILegacyPickerViewItemData("game.whist.bidtype.misere", string.Empty));
            specialData.Add(new UILegacyPickerViewItemData("game.whist.bidtype.abondance11", string.Empty));
            specialData.Add(new UILegacyPickerViewItemData("game.whist.bidtype.abondance12", string.Empty));
            specialData.Add(new UILegacyPickerViewItemData("game.whist.bidtype.openmisere", string.Empty));
            specialData.Add(new UILegacyPickerViewItemData("game.whist.bidtype.solo", string.Empty));
            specialData.Add(new UILegacyPickerViewItemData("game.whist.bidtype.slam", string.Empty));

            SpecialsPicker.OnRectTransformAtIndex += delegate(UILegacyGridView uiGridView, RectTransform rt, int index)
            {
                // Reuses a BidButton already on the item and adds one only when absent, so each
                // item carries a single BidButton.
                BidButton button = rt.gameObject.GetComponent<BidButton>();
                if (button == null)
                {
                    button = rt.gameObject.AddComponent<BidButton>();
                }

                // Example: index 1 is the abondance10 entry and becomes an Abondance bid for 10
                // tricks with no suit.
                if (index == 0)
                {
                    button.BidType = Bid.Type.Abondance;
                    button.Suit = SUIT.NONE;
                    button.Tricks = 9;
                }
                else if (index == 1)
                {
                    button.BidType = Bid.Type.Abondance;
                    button.Suit = SUIT.NONE;
                    button.Tricks = 10;
                }
                else if (index == 2)
                {
                    button.BidType = Bid.Type.Piccolo;
                    button.Tricks = 1;
                }
                else if (index == 3)
                {
                    button.BidType = Bid.Type.Misere;
                }
                else if (index == 4)
                {
                    button.BidType = Bid.Type.Abondance;
                    button.Suit = SUIT.NONE;
                    button.Tricks = 11;
                }
                else if (index == 5)
                {
                    button.BidType = Bid.Type.Abondance;
                    button.Suit = SUIT.NONE;
                    button.Tricks = 12;
                }
                else if (index == 6)
                {
                    button.BidType = Bid.Type.OpenMisere;
                }
                else if (index == 7)
                {
                    button.BidType = Bid.Type.Solo;
                    button.Tricks = 13;
                }
                else if (index == 8)
                {
                    button.BidType = Bid.Type.Slam;
                    // Slam takes the suit of the game's current trump card at the moment the item
                    // is laid out.
                    button.Suit = Game.TrumpCard.Suit;
                    button.Tricks = 13;
                }

                // Items are greyed out when IsPossible fails, and restored when it passes again.
                var itemLabel = button.GetComponent<UILegacyPickerViewItem>().label.Textmesh;
                if (!specialsLabelColor.HasValue)
                {
                    specialsLabelColor = itemLabel.color;
                }
                // IsPossible is checked against the live Game.Bids; a passing item is both
                // re-enabled and given its cached color back.
                if (!button.IsPossible(Game.Bids))
                {
                    button.GetComponent<UnityEngine.UI.Toggle>().interactable = false;
                    button.GetComponent<UILegacyPickerViewItem>().label.Textmesh.color = new Color(0.4f, 0.4f, 0.4f);
                }
                else
                {
                    button.GetComponent<UnityEngine.UI.Toggle>().interactable = true;
                    itemLabel.color = specialsLabelColor.Value;
                }
            };

            SpecialsPicker.OnSelectedValueChanged += delegate(UILegacyPickerView uiPickerView, List<UnityEngine.UI.Toggle> activeToggleList)
            {
                // Only the first active toggle is used; an empty list, or a toggle without a
                // picker item, places no bid.
                if (activeToggleList.Count > 0)
                {
                    UILegacyPickerViewItem item = activeToggleList[0].GetComponent<UILegacyPickerViewItem>();
                    
                    if (item != null)
                    {
                        BidButton button = item.GetComponent<BidButton>();
                        DoBid(button);
                    }
                }
            };

            SpecialsPicker.InitDataFromList(specialData);
        }

        public override void RemoveScreens()
        {
            base.RemoveScreens();

            // Hides the specials picker alongside the base screens, so a picker left open does not
            // stay up.
            SpecialsPicker.gameObject.SetActive(false);
        }

        public void ShowChooseBid()
        {
            Interactable = true;
            
            // Hearts is the fallback when the trump card's suit is none of the four, for example
            // SUIT.NONE.
            BaseGameButton trumpButton = HeartsButton;
            switch (Game.TrumpCard.Suit)
            {
                case SUIT.HEARTS:
                    trumpButton = HeartsButton;
                    break;
                case SUIT.DIAMONDS:
                    trumpButton = DiamondsButton;
                    break;
                case SUIT.CLUBS:
                    trumpButton = ClubsButton;
                    break;
                case SUIT.SPADES:
                    trumpButton = SpadesButton;
                    break;
            }

            BaseGameButton[] screen = new BaseGameButton[]
            {
                trumpButton,
                PassButton,
                SpecialsButton
            };

            // Game.Bids changes between turns, so the picker data is refreshed before each
            // showing.
            SpecialsPicker.RefreshData();

            BaseGameButton[] buttons = ShowScreen(screen, "game.whist.choosebid");
            // Labels are set on the button ShowScreen returns in slot 0, which corresponds to the
            // first entry of screen.
            trumpButton = buttons[0];

            // With more than one open player the trump button reads accept or ask depending on
            // whether that suit's color status is Normal; with one or none left it reads solo.
            if (Game.Bids.CountOpenPlayers() > 1)
            {
                if (Game.Bids.GetColorBidStatus(Game.TrumpCard.Suit) == Bid.Color.Normal)
                {
                    trumpButton.Text.Key = "game.whist.bidbutton.display.accept";
                }
                else
                {
                    trumpButton.Text.Key = "game.whist.bidbutton.display.ask";
                }
            }
            else
            {
                trumpButton.Text.Key = "game.whist.bidbutton.display.solo";
            }

            foreach (BaseGameButton baseButton in buttons)
            {
                BidButton button = baseButton.Button.GetComponent<BidButton>();
                // Buttons without a BidButton are left enabled; the others are disabled when the
                // current bids rule them out.
                if (button != null)
                {
                    if (!button.IsPossible(Game.Bids))
                    {
                        DisableButton(baseButton);
                    }
                }
            }
        }

        public void ShowChooseTrump()
        {
            Interactable = true;

            List<BaseGameButton> screen = new List<BaseGameButton>(new BaseGameButton[]
            {
                HeartsButton,
                DiamondsButton,
                ClubsButton,
                SpadesButton
            });
            // The no-trump option is offered only when the winning bid is a Solo.
            if (Game.Bids.WinningBid.type == Bid.Type.Solo)
            {
                screen.Add(NoneButton);
            }
            
            ShowScreen(screen.ToArray(), "game.whist.choosetrump");
        }

        public void ShowWaitingForBid()
        {
            // Waiting screens pass no buttons and switch Interactable off.
            Interactable = false;
            ShowScreen(null, "game.whist.waitingforbid");
        }

        public void ShowWaitingForTrump()
        {
            Interactable = false;
            ShowScreen(null, "game.whist.waitingfortrump");
        }

        public void ChooseBid(tk2dUIItem button)
        {
            PlayButtonSound();
            BidButton suitButton = button.GetComponent<BidButton>();
            DoBid(suitButton);
        }

        public void ChooseSpecials(tk2dUIItem button)
        {
            PlayButtonSound();

            // Toggles the picker, so a second click on specials closes it.
            if (SpecialsPicker.gameObject.activeSelf)
            {
                SpecialsPicker.gameObject.SetActive(false);
            }
            else
            {
                SpecialsPicker.gameObject.SetActive(true);
            }
        }

        private void PlayButtonSound()
        {
            MonoSingleton<AudioManager>.Instance.ChannelGameInterface.Play("Sounds/game/suit_click", null);
        }

        private void DoBid(BidButton button)
        {
            // The picker is closed before acting, whether the click came from it or from a regular
            // button.
            SpecialsPicker.gameObject.SetActive(false);

            // When Game.Bids.IsWinningBid holds, the click chooses trump and only the button's
            // Suit is used; otherwise the button is turned into a bid. Both paths act for
            // Game.CGManager.Me.
            if (Game.Bids.IsWinningBid)
            {
                Game.ChooseTrump(Game.CGManager.Me, button.Suit);
            }
            else
            {
                Game.ChooseBid(Game.CGManager.Me, button.ToBid());
            }
        }
    }
}
