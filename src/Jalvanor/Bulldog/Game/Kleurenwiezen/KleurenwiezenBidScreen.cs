/*
 * Runs the local player's bidding screen in a Kleurenwiezen game. It shows suit, wait, pass, none
 * and specials buttons, greys out bids that the shared Bids state rules out, and sends the chosen
 * Bid to Game.ChooseBid. A picker lists nine special bids, each row configured by index in Awake's
 * callback. Abondance and slam take two steps: picking one stores CurrentBidButton, disables wait,
 * specials and pass, and retypes the four suit buttons so the next suit click builds the bid.
 * ShowChooseBid must run first, because it fills currentButtons and the wait, pass and none
 * fields.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.Util;

using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Bulldog.Game.Kleurenwiezen.Control;
using JalvaNor.Bulldog.Game.Kleurenwiezen.Model;

namespace JalvaNor.Bulldog.Game.Kleurenwiezen
{
	public class KleurenwiezenBidScreen : BaseGameScreen
	{
		public KleurenwiezenGame Game;

		/// <summary>
		/// Bid state that every IsPossible call here checks, and whose HighestBid
		/// SetAbondanceButtonSuit reads.
		/// </summary>
		public BidWrapper Bids;

		public UILegacyPickerView SpecialsPicker;

		/// <summary>
		/// Pending abondance or slam row. While it holds one of those types, DoBid builds the bid
		/// from it plus the clicked suit instead of from the clicked button.
		/// </summary>
		private BidButton CurrentBidButton;

		private BaseGameButton specialsButton;
		private BaseGameButton passButton;
		private BaseGameButton noneButton;
		private BaseGameButton waitButton;

		/// <summary>
		/// Buttons in the order of ShowChooseBid's screenButtons: 0–3 are the suits that
		/// EnableSuits rewrites, and 5, 6 and 7 are wait, pass and none.
		/// </summary>
		private BaseGameButton[] currentButtons;

		/// <summary>
		/// The first row's original label colour, used to restore rows that were greyed out
		/// earlier.
		/// </summary>
		private Color enabledLabelColor;
		private bool labelColorKnown;

		protected void Awake()
		{
			// Row order must match the index chain in OnRectTransformAtIndex. The string value
			// picks the handler, so the three abondance rows share one value, as do the two slam
			// rows, and they differ only in the BidButton set up for their index.
			var data = new List<UILegacyPickerViewItemData>();

			data.Add(new UILegacyPickerViewItemData("game.kleurenwiezen.bidtype.smallmisere", "smallmiserie"));
			data.Add(new UILegacyPickerViewItemData("game.kleurenwiezen.bidtype.piccolo", "piccolo"));
			data.Add(new UILegacyPickerViewItemData("game.kleurenwiezen.bidtype.abondance9", "abondance"));
			data.Add(new UILegacyPickerViewItemData("game.kleurenwiezen.bidtype.grandmisere", "grandmisere"));
			data.Add(new UILegacyPickerViewItemData("game.kleurenwiezen.bidtype.abondance10", "abondance"));
			data.Add(new UILegacyPickerViewItemData("game.kleurenwiezen.bidtype.abondance11", "abondance"));
			data.Add(new UILegacyPickerViewItemData("game.kleurenwiezen.bidtype.openmisere", "openmisere"));
			data.Add(new UILegacyPickerViewItemData("game.kleurenwiezen.bidtype.smallslam", "slam"));
			data.Add(new UILegacyPickerViewItemData("game.kleurenwiezen.bidtype.grandslam", "slam"));

			// Runs for each row the picker lays out. The BidButton is added once and reconfigured
			// on every call, for example index 4 becomes Abondance with 10 tricks.
			SpecialsPicker.OnRectTransformAtIndex += delegate(UILegacyGridView uiGridView, RectTransform rt, int index)
			{
				var gm = rt.gameObject.GetComponent<BidButton>();
				if (gm == null)
				{
					gm = rt.gameObject.AddComponent<BidButton>();
				}

				gm.SetRef(Game);

				if (index == 0)
				{
					gm.BidType = Bid.Type.SmallMisere;
				}
				else if (index == 1)
				{
					gm.BidType = Bid.Type.Piccolo;
					gm._tricks = 1;
				}
				else if (index == 2)
				{
					gm.BidType = Bid.Type.Abondance;
					gm._tricks = 9;
					// Tricks must already be set, because SetAbondanceButtonSuit compares them
					// with the highest bid.
					SetAbondanceButtonSuit(gm);
				}
				else if (index == 3)
				{
					gm.BidType = Bid.Type.GrandMisere;
				}
				else if (index == 4)
				{
					gm.BidType = Bid.Type.Abondance;
					gm._tricks = 10;

					SetAbondanceButtonSuit(gm);
				}
				else if (index == 5)
				{
					gm.BidType = Bid.Type.Abondance;
					gm._tricks = 11;

					SetAbondanceButtonSuit(gm);
				}
				else if (index == 6)
				{
					gm.BidType = Bid.Type.OpenMisere;
				}
				else if (index == 7)
				{
					gm.BidType = Bid.Type.SmallSlam;
					gm._tricks = 12;
				}
				else if (index == 8)
				{
					gm.BidType = Bid.Type.GrandSlam;
					gm._tricks = 13;
				}

				// Captured before any greying happens in this call, so it holds the enabled
				// colour.
				if (!labelColorKnown)
				{
					enabledLabelColor = gm.GetComponent<UILegacyPickerViewItem>().label.Textmesh.color;
					labelColorKnown = true;
				}

				// Rows are greyed out when impossible and restored when possible again.
				if (!gm.IsPossible(Bids))
				{
					gm.GetComponent<Toggle>().interactable = false;
					gm.GetComponent<UILegacyPickerViewItem>().label.Textmesh.color = new Color(0.4f, 0.4f, 0.4f);
				}
				else
				{
					gm.GetComponent<Toggle>().interactable = true;
					gm.GetComponent<UILegacyPickerViewItem>().label.Textmesh.color = enabledLabelColor;
				}
			};

			SpecialsPicker.OnSelectedValueChanged += delegate(UILegacyPickerView uiPickerView, List<Toggle> activeToggleList)
			{
				// Only the first active toggle is used.
				if (activeToggleList.Count > 0)
				{ // one can be active
					var item = activeToggleList[0].GetComponent<UILegacyPickerViewItem>();

					if (item != null)
					{
						var gt = item.GetData().StringValue;
						var bb = item.GetComponent<BidButton>();

						// These four bids are sent at once; abondance and slam first wait for a
						// suit.
						if (gt == "smallmiserie")
						{
							DoBid(bb.ToBid());
						}
						else if (gt == "piccolo")
						{
							DoBid(bb.ToBid());
						}
						else if (gt == "abondance")
						{
							ChooseAbondance(bb);
						}
						else if (gt == "grandmisere")
						{
							DoBid(bb.ToBid());
						}
						else if (gt == "openmisere")
						{
							DoBid(bb.ToBid());
						}
						else if (gt == "slam")
						{
							ChooseSlam(bb);
						}
					}
				}
			};

			SpecialsPicker.InitDataFromList(data);
		}

		/// <summary>
		/// Gives the row hearts only when the highest bid is an abondance in hearts with the same
		/// tricks, so the IsPossible check that follows in the row callback sees that suit. For
		/// example, with Abondance 9 in hearts highest, the 9 row gets HEARTS and the 10 row gets
		/// NONE.
		/// </summary>
		private void SetAbondanceButtonSuit(BidButton button)
		{
			if (Bids.HighestBid != null &&
				Bids.HighestBid.type == Bid.Type.Abondance &&
				Bids.HighestBid.tricks == button.Tricks &&
				Bids.HighestBid.suit == SUIT.HEARTS)
			{
				button.Suit = SUIT.HEARTS;
			}
			else
			{
				button.Suit = SUIT.NONE;
			}
		}

		public override void RemoveScreens()
		{
			base.RemoveScreens();

			SpecialsPicker.gameObject.SetActive(false);
		}

		public void ShowChooseBid()
		{
			Interactable = true;
			// Each bid starts without a pending abondance or slam.
			CurrentBidButton = null;

			var screenButtons = new[]{
				HeartsButton, DiamondsButton, ClubsButton, SpadesButton,
				SpecialsButton, WaitButton, PassButton, NoneButton
			};

			// Refreshed before showing the screen, so the picker rows run their IsPossible checks
			// again against the current Bids.
			SpecialsPicker.RefreshData();

			var currentButtons = ShowScreen(screenButtons, "game.kleurenwiezen.askbid");

			this.currentButtons = currentButtons;

			// These fixed indices rely on the order of screenButtons above.
			waitButton = currentButtons[5];
			passButton = currentButtons[6];
			noneButton = currentButtons[7];

			// Buttons without a BidButton stay as ShowScreen left them.
			foreach (var button in currentButtons)
			{
				var bidButton = GetBidButton(button);

				if (bidButton != null)
				{
					if (!bidButton.IsPossible(Bids))
					{
						DisableButton(button);
					}
				}
			}

			// None starts disabled; only ChooseSlam enables it again.
			DisableButton(noneButton);
		}

		public void ShowWaitingForBid()
		{
			Interactable = false;

			ShowScreen(null, "game.kleurenwiezen.waitingforbid");
		}

		public void ShowDiscardOneCard()
		{
			Interactable = false;

			ShowScreen(null, "game.kleurenwiezen.discardonecard");
		}

		public void ChooseColorHearts(tk2dUIItem button)
		{
			PlayButtonSound();
			DoBid(button, SUIT.HEARTS);
		}

		public void ChooseColorDiamonds(tk2dUIItem button)
		{
			PlayButtonSound();
			DoBid(button, SUIT.DIAMONDS);
		}

		public void ChooseColorClubs(tk2dUIItem button)
		{
			PlayButtonSound();
			DoBid(button, SUIT.CLUBS);
		}

		public void ChooseColorSpades(tk2dUIItem button)
		{
			PlayButtonSound();
			DoBid(button, SUIT.SPADES);
		}

		public void ChooseColorNone(tk2dUIItem button)
		{
			PlayButtonSound();
			DoBid(button, SUIT.NONE);
		}

		public void ChooseWait(tk2dUIItem button)
		{
			PlayButtonSound();
			DoBid(button, SUIT.NONE);
		}

		public void ChoosePass(tk2dUIItem button)
		{
			// Clearing the pending row makes DoBid send the pass button's own bid, not a pending
			// abondance or slam.
			CurrentBidButton = null;
			PlayButtonSound();
			DoBid(button, SUIT.NONE);
		}

		public void ChooseSpecials(tk2dUIItem button)
		{
			PlayButtonSound();
			// Kept so that DisableSpecials can grey out this button later; each click toggles the
			// picker.
			specialsButton = button.transform.parent.gameObject.GetComponent<BaseGameButton>();
			SpecialsPicker.gameObject.SetActive(!SpecialsPicker.gameObject.activeSelf);
		}

		public void ChooseAbondance(BidButton button)
		{
			PlayButtonSound();
			CurrentBidButton = button;
			DisableSpecials("game.kleurenwiezen.chooseabondancesuit");
			EnableSuits();
		}

		public void ChooseSlam(BidButton button)
		{
			PlayButtonSound();
			CurrentBidButton = button;
			DisableSpecials("game.kleurenwiezen.chooseslamsuit");
			// Only slam may be bid without a suit, so the none button is enabled for it and not
			// for abondance.
			EnableButton(noneButton);
			EnableSuits();
		}

		/// <summary>
		/// Needs a non-null CurrentBidButton and the currentButtons set by ShowChooseBid. Each suit
		/// button copies the pending type and tricks, so IsPossible judges, for example, Abondance
		/// 10 separately in each suit.
		/// </summary>
		private void EnableSuits()
		{
			for (var i = 0; i < 4; ++i)
			{
				var button = currentButtons[i];
				var bb = GetBidButton(button);

				bb.BidType = CurrentBidButton.BidType;
				bb.Tricks = CurrentBidButton.Tricks;

				if (bb.IsPossible(Bids))
				{
					EnableButton(button);
				}
				else
				{
					DisableButton(button);
				}
			}
		}

		private void PlayButtonSound()
		{
			MonoSingleton<AudioManager>.Instance.ChannelGameInterface.Play(
				"Sounds/game/suit_click");
		}

		private void DisableSpecials(string messageKey)
		{
			UpdateMessageText(messageKey);

			DisableButton(waitButton);
			DisableButton(specialsButton);
			DisableButton(passButton);
		}

		/// <summary>
		/// The picker is always closed first. With a pending Abondance 10 and a hearts click, this
		/// sends Bid(Abondance, HEARTS, 10).
		/// </summary>
		private void DoBid(tk2dUIItem button, SUIT s)
		{
			SpecialsPicker.gameObject.SetActive(false);

			if (CurrentBidButton != null &&
				(CurrentBidButton.BidType == Bid.Type.Abondance ||
				CurrentBidButton.BidType == Bid.Type.SmallSlam ||
				CurrentBidButton.BidType == Bid.Type.GrandSlam))
			{
				var bid = CreateBidFromInternals(s);

				DoBid(bid);
			}
			else
			{
				var bb = button.GetComponent<BidButton>();

				DoBid(bb.ToBid());
			}
		}

		private void DoBid(Bid bid)
		{
			// Always sent as the local player, CGManager.Me.
			Game.ChooseBid(Game.CGManager.Me, bid);
		}

		private Bid CreateBidFromInternals(SUIT suit)
		{
			// Returns null when nothing is pending; DoBid only calls this once a pending row has
			// been checked.
			if (CurrentBidButton == null)
			{
				return null;
			}

			return new Bid(CurrentBidButton.BidType, suit, CurrentBidButton.Tricks);
		}

		protected BidButton GetBidButton(BaseGameButton button)
		{
			// SetRef runs on every lookup, so the component always points at this screen's Game.
			var bidButton = button.Button.GetComponent<BidButton>();

			if (bidButton != null)
			{
				bidButton.SetRef(Game);
			}

			return bidButton;
		}
	}
}
