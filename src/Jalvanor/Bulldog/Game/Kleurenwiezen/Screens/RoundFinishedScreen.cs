/*
 * Sets up the end-of-round score screen by linking each room player to a seat and its three point
 * labels. The seat is counted from the local player. Init does this once and then keeps the
 * mapping. Show and Hide only run the base animations as coroutines on the ScreenManager.
 */
using JalvaNor.Bulldog.Game.Kleurenwiezen.Model;
using JalvaNor.Cobra.Core.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Bulldog.Game.Kleurenwiezen.Screens
{
    public class RoundFinishedScreen : BaseScreen
    {
        // Point labels (last, diff, now) per player id.
        private Dictionary<int, List<TextMeshPro>> _pointLabels = new Dictionary<int, List<TextMeshPro>>();
        public List<TextMeshPro> _editorPointLabelsLast;
        public List<TextMeshPro> _editorPointLabelsDiff;
        public List<TextMeshPro> _editorPointLabelsNow;
        private List<CobraPlayer> _sortedPlayers;

        public override void Init(ScreenManager screens)
        {
            base.Init(screens);

            // ScreenManager calls Init each time the screen comes to the front, and this check
            // stops the players from being mapped and their labels added twice.
            if (_sortedPlayers != null)
                return;

            List<CobraPlayer> players = _coreObj.CGManager.Room.Players;

            // A missing label is only logged, and setup goes on anyway.
            if (_editorPointLabelsLast.Count < players.Count || _editorPointLabelsDiff.Count < players.Count || _editorPointLabelsNow.Count < players.Count)
                DebugConsole.LogError("Not enough point labels specified in the editor", gameObject);

            int me = players.FindIndex((CobraPlayer plyr) => {
                return plyr.IsMe ();
            });

            _sortedPlayers = new List<CobraPlayer>() { null, null, null, null };
            for (int i = 0; i < players.Count; i++)
            {
                // This is the position of the player relative to the current user.
                int pos = i - me;
                // This rotation puts the local player at seat 0. For example, with 4 players where
                // the local player is at index 2, player 3 goes to seat 1 and player 0 goes to
                // seat 2.
                if (pos < 0) pos += players.Count;

                _sortedPlayers[pos] = players[i];
                // Each list is ordered last, diff, now, matching the three editor lists at the
                // player's seat.
                _pointLabels.Add(players[i].Id(), new List<TextMeshPro>() {
                    _editorPointLabelsLast[pos],
                    _editorPointLabelsDiff[pos],
                    _editorPointLabelsNow[pos]
                });
            }
        }

        public override IEnumerator Show(ScreenManager screens)
        {
            yield return screens.StartCoroutine (base.Show (screens));
        }

        public override IEnumerator Hide(ScreenManager screens)
        {
            yield return screens.StartCoroutine (base.Hide (screens));
        }
    }
}
