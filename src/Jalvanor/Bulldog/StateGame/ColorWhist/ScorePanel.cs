/*
 * Shows the current contract as an icon and a text for Color Whist. Setup subscribes to the game's
 * bid and troel events, and OnDestroy unsubscribes from them. After each bid the panel stays
 * hidden until a winning bid exists; it then shows and draws the highest bid. When a troel partner
 * is set, the text is replaced with a troel line naming the trump suit.
 */
using JalvaNor.Cobra.Game.Model;
using UnityEngine;
using UnityEngine.UI;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

using LanguageManager = Jalvanor.Thylacine.Commons.Managers.LanguageManager;

namespace JalvaNor.Bulldog.StateGame.ColorWhist
{
    public class ScorePanel : MonoBehaviour
    {
        [SerializeField] private Image bidIcon;
        [SerializeField] private Image bidBackground;
        [SerializeField] private LocalizedUIText bidText;

        /// <summary>
        /// Stored so the handlers can read the bid lists and OnDestroy can unsubscribe.
        /// </summary>
        private ColorWhistGame game;

        /// <summary>
        /// Each call adds another subscription, so calling it twice on one game makes each event
        /// run the handlers twice.
        /// </summary>
        public void Setup(ColorWhistGame game)
        {
            this.game = game;
            game.OnBidPlaced += HandleOnBidPlaced;
            game.OnTroelPartnerSet += HandleOnTroelPartnerSet;
        }

        private void OnDestroy()
        {
            if (game != null)
            {
                game.OnBidPlaced -= HandleOnBidPlaced;
                game.OnTroelPartnerSet -= HandleOnTroelPartnerSet;
            }

        }

        private void HandleOnTroelPartnerSet(GamePlayer partner, Bid bid)
        {
            // The trump suit's name is looked up in the language manager and passed in lowercase
            // as the key's parameter.
            bidText.SetKey("game.kleurenwiezen.troelwithtrump", LanguageManager.Singleton.GetValue(SuitHelper.NameFromSuit(bid.suit)).ToLower());
        }

        private void HandleOnBidPlaced(GamePlayer player, Bid bid)
        {
            // The bid passed by the event is discarded; only the game's bid lists are used.
            bid = game.Bids.WinningBid;

            // With no winning bid yet, the panel keeps whatever it showed before, or stays hidden.
            if (bid == null)
                return;

            gameObject.SetActive(true);

            // The display uses HighestBid, not the WinningBid checked above.
            var highestBid = game.Bids.HighestBid;

            UpdateVisual(highestBid);
            UpdateText(highestBid);
        }

        /// <summary>
        /// Wait and Pass have no case here, so for them the previous text stays.
        /// </summary>
        private void UpdateText(Bid bid)
        {
            switch (bid.type)
            {
                case Bid.Type.Piccolo:
                    bidText.Key = "game.kleurenwiezen.bidtype.display.piccolo";
                    break;
                case Bid.Type.SmallMisere:
                    bidText.Key = "game.kleurenwiezen.bidtype.display.smallmisere";
                    break;
                case Bid.Type.AskAccept:
                    // AskAccept, Solo and Abondance pass the trick count as a parameter, e.g. a
                    // Solo of 9 fills the key with "9".
                    bidText.SetKey("game.kleurenwiezen.bidtype.display.askaccept", bid.tricks.ToString());
                    break;
                case Bid.Type.GrandMisere:
                    bidText.Key = "game.kleurenwiezen.bidtype.display.grandmisere";
                    break;
                case Bid.Type.OpenMisere:
                    bidText.Key = "game.kleurenwiezen.bidtype.display.openmisere";
                    break;
                case Bid.Type.Troel:
                    bidText.Key = "game.kleurenwiezen.bidtype.display.troel";
                    break;
                case Bid.Type.Solo:
                    bidText.SetKey("game.kleurenwiezen.bidtype.display.solo", bid.tricks.ToString());
                    break;
                case Bid.Type.Abondance:
                    bidText.SetKey("game.kleurenwiezen.bidtype.display.abondance", bid.tricks.ToString());
                    break;
                case Bid.Type.SmallSlam:
                    bidText.Key = "game.kleurenwiezen.bidtype.display.smallslam";
                    break;
                case Bid.Type.GrandSlam:
                    bidText.Key = "game.kleurenwiezen.bidtype.display.grandslam";
                    break;
            }
        }

        /// <summary>
        /// Misère and piccolo types share the options icon. Bids with a suit use that suit's icon;
        /// those without a suit keep the skin colour.
        /// </summary>
        private void UpdateVisual(Bid bid)
        {
            switch (bid.type)
            {
                case Bid.Type.Wait:
                    SetVisual("wait");
                    break;
                case Bid.Type.Pass:
                    SetVisual("pass");
                    break;

                case Bid.Type.Piccolo:
                case Bid.Type.SmallMisere:
                case Bid.Type.GrandMisere:
                case Bid.Type.OpenMisere:
                    SetVisual("options");
                    break;
                case Bid.Type.AskAccept:
                case Bid.Type.Solo:
                case Bid.Type.Abondance:
                case Bid.Type.SmallSlam:
                case Bid.Type.GrandSlam:
                    SetVisual(SuitHelper.NameFromSuit(bid.suit), bid.suit == SUIT.NONE);
                    break;
                case Bid.Type.Troel:
                    SetVisual("troel");
                    break;
            }
        }

        private void SetVisual(string key)
        {
            SetVisual(key, true);
        }

        /// <summary>
        /// With useSkinColor false the icon's SkinnableItem is switched off and the icon is tinted
        /// white. With true, nothing beyond the sprite is touched.
        /// </summary>
        private void SetVisual(string key, bool useSkinColor)
        {
            bidIcon.sprite = SpriteDictionary.GameIcons.Get(key);

            if (!useSkinColor)
            {
                bidIcon.GetComponent<SkinnableItem>().enabled = false;
                bidIcon.color = Color.white;
            }
        }
    }
}
