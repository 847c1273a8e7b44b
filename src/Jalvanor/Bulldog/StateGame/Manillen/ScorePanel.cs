/*
 * A Unity panel that shows both team scores, the current trump and the raise multiplier for a
 * ManillenGame. Setup must run first. It stores the game, subscribes to OnTrumpChanged and
 * OnRaised, and fills both score texts. From then on the two handlers update the trump and
 * multiplier visuals, and OnDestroy removes the subscriptions.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using JalvaNor.Cobra.Game.Model;
using System;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace JalvaNor.Bulldog.StateGame.Manillen {
    public class ScorePanel : MonoBehaviour {

        [SerializeField]
        private GameObject trumpVisual;
        [SerializeField]
        private Image trumpIcon;
        [SerializeField]
        private TextMeshProUGUI multiplierText;
        [SerializeField]
        private GameObject multiplierVisual;
        [SerializeField]
        private TextMeshProUGUI ourScore, theirScore;

        private ManillenGame game;

        public ScorePanel () {
        }

        public void Setup (ManillenGame game) {
            this.game = game;
            game.OnTrumpChanged += HandleOnTrumpChanged;
            game.OnRaised += HandleOnRaised;

            var me = game.Players.Find (p => p.IsMe);

            foreach (var team in game.Teams) {
                // Each team's total is read from the point manager using the data of its first
                // player. The team that holds the local player fills ourScore, and any other team
                // fills theirScore.
                int points = GameManager.Singleton.PointManager.GetPoints (team.PlayerList[0].Data);
                if (team.Contains (me)) {
                    ourScore.text = points.ToString ();
                } else {
                    theirScore.text = points.ToString ();
                }
            }
        }

        private void OnDestroy () {
            // game stays null when Setup never ran, so there is nothing to unsubscribe from.
            if (game != null) {
                game.OnTrumpChanged -= HandleOnTrumpChanged;
                game.OnRaised -= HandleOnRaised;
            }
        }

        private void HandleOnTrumpChanged (SUIT trump) {
            trumpVisual.SetActive (true);

            var name = SuitHelper.NameFromSuit (trump);
            var icon = SpriteDictionary.GameIcons.Get (name);

            trumpIcon.sprite = icon;

            // Only when a SkinnableItem is present: the listed suit names get ColorType.NONE and
            // any other name gets SECONDARY, both with a white base colour.
            var skinable = trumpIcon.GetComponent<SkinnableItem> ();
            if (skinable != null) {
                var type = SkinnableItem.ColorType.SECONDARY;
                switch (name) {
                    case "grand":
                    case "spades":
                    case "hearts":
                    case "diamonds":
                    case "clubs":
                    case "batons":
                    case "sword":
                    case "cups":
                    case "coins":
                    case "schilden":
                    case "rosen":
                    case "eickel":
                    case "schellen":
                    type = SkinnableItem.ColorType.NONE;
                    break;
                }
                skinable.BaseColor = UnityEngine.Color.white;
                skinable.Type = type;
            }
        }

        void HandleOnRaised (GamePlayer player) {
            // Uses the same factor that CurrentReward applies, so RaiseCount 2 shows "4x". This
            // panel only switches the multiplier visuals on.
            int raiseValue = game.RaiseCount * 2;
            multiplierText.text = string.Format ("{0}x", raiseValue);
            multiplierText.gameObject.SetActive (true);
            multiplierVisual.SetActive(true);
        }
    }
}
