/*
 * Lays out the four seats of the bidding compass and shows each player's bids beside their seat.
 * AssignPlayerToCompassObject binds each BridgeCompassObject in Directions to a player and a
 * label. Later calls find the seat by player id and ask it to place a copy of a bid, the pass
 * template or the stop template. RotateCompassField swaps every label to its opposite, and
 * EmptyBidSelectionContainers clears the placed copies.
 */
using UnityEngine;
using System.Collections.Generic;
using JalvaNor.Cobra.Core.Model;

namespace JalvaNor.Bulldog.Game.Bridge.View
{
    public class BridgeCompassContainer : MonoBehaviour
    {
        public List<BridgeCompassObject> Directions;

		public GameObject CompassField;

        public GameObject EmptyPass;

        public GameObject EmptyStop;

        Dictionary<int, string> idTextDict;

        public BridgeCompassContainer() {}

        /// <summary>
        /// Shows the compass, then binds the player and label to each direction whose Id matches.
        /// idTextDict is created on first use, and Dictionary.Add throws if the same id is assigned
        /// twice.
        /// </summary>
        public void AssignPlayerToCompassObject(CobraPlayer player, int id, string textKey)
        {
            CompassField.SetActive(true);

            if (idTextDict == null)
            {
                idTextDict = new Dictionary<int, string>();
            }

            foreach (BridgeCompassObject dir in Directions)
            {
                if (dir.Id == id)
                {
                    dir.Player = player;
                    dir.SetLocatlizedTextMeshProText(textKey);
                    idTextDict.Add(id, textKey);
                }
            }
        }

        /// <summary>
        /// Swaps the player in every direction holding the old id and leaves its label and placed
        /// bids unchanged.
        /// </summary>
        public void ReplacePlayer(int oldPId, CobraPlayer newP)
        {
            foreach (BridgeCompassObject dir in Directions)
            {
                if (dir.Player.Id() == oldPId)
                {
                    dir.ChangePlayer(newP);
                }
            }
        }
        
        /// <summary>
        /// If several directions match, the last one wins. If none match, cObj stays null and the
        /// pass and bid branches place nothing.
        /// </summary>
        public void PlaceBidSelectionToSelectionBoxForPlayer(CobraPlayer player, IBridgeBid bid, 
                GameObject bidBox, bool stopSymbol = false)
        {
            BridgeCompassObject cObj = null;

            foreach (BridgeCompassObject dObj in Directions)
            {
                if (dObj.Player.Id() == player.Id())
                {
                    cObj = dObj;
                }
            }

            // The stop copy is placed before the bid, so it takes the earlier slot in that seat's
            // row.
            if (stopSymbol)
            {
                cObj.PositionRotateAndScaleBid(EmptyStop.transform);
            }

            // These are exact type checks, so a subclass of a bid type would not match.
            if (bid.GetType().Equals(typeof(BridgePass)))
            {
                if (cObj != null)
                {
                    DebugConsole.Log("BridgeCompassContainer :: PlaceBidSelectionToSelectionBoxForPlayer : "+player+" bco player : "+cObj.Player.Id());
                    cObj.PositionRotateAndScaleBid(EmptyPass.transform);
                }
            }

            else
            {
                int count = 0;
                
                // The bid is found by reference among each bidBox child's components, and the
                // child that holds it is the one copied.
                foreach (Transform selectionCopy in bidBox.transform)
                {
                    MonoBehaviour[] components = selectionCopy.GetComponents<MonoBehaviour>();
                    
                    foreach (MonoBehaviour beh in components)
                    {
                        if (beh.Equals(bid))
                        {
                            if (bid.GetType().Equals(typeof(BridgeBid)) || bid.GetType().Equals(typeof(BridgeDouble))
                                || bid.GetType().Equals(typeof(BridgeRedoubled)))
                            {
                                if (cObj != null)
                                {
                                    DebugConsole.Log("BridgeCompassContainer :: PlaceBidSelectionToSelectionBoxForPlayer : "+player+" bco player : "+cObj.Player.Id());
                                    cObj.PositionRotateAndScaleBid(selectionCopy);
                                    count++;
                                }
                            }

                            // Stops scanning this child's components once the bid is found; the
                            // remaining children are still checked.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each label flips to its opposite, so NORTH shows SOUTH, and a second call restores it.
        /// The players bound to each object do not move.
        /// </summary>
        public void RotateCompassField()
        {
            foreach(BridgeCompassObject cObj in Directions)
            {
                string oppositeText = GetOppositeCompassDirectionText(cObj.TextKey);
                cObj.SetLocatlizedTextMeshProText(oppositeText);
            }
        }

        public void EmptyBidSelectionContainers()
        {
            foreach(BridgeCompassObject cObj in Directions)
            {
                cObj.EmptyContainer();
            }
        }

        /// <summary>
        /// Pairs NORTH with SOUTH and EAST with WEST; any other key yields an empty string.
        /// </summary>
        string GetOppositeCompassDirectionText(string textKey)
        {
            string output = string.Empty;

            if (textKey.Equals(BridgeUtil.NORTH))
            {
                output = BridgeUtil.SOUTH;
            }

            else if (textKey.Equals(BridgeUtil.SOUTH))
            {
                output = BridgeUtil.NORTH;
            }

            else if (textKey.Equals(BridgeUtil.EAST))
            {
                output = BridgeUtil.WEST;
            }

            else if (textKey.Equals(BridgeUtil.WEST))
            {
                output = BridgeUtil.EAST;
            }

            return output;
        }
    }
}
