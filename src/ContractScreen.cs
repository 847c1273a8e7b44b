/*
 * Shows a non-interactive screen for the current contract: each CONTRACT value picks a key string
 * that ShowScreen receives along with no buttons, and any value not listed only produces a log
 * message.
 */
using JalvaNor.Bulldog.Game.Kingen;
using UnityEngine;
using UnityEngine.UI;

public class ContractScreen : JalvaNor.Bulldog.Game.BaseGameScreen
{
    public void ShowCurrentContract(CONTRACT contract)
    {     
        // Cleared before the switch, so the screen also stays non-interactive on the default
        // branch, where nothing is shown.
        Interactable = false;

        switch(contract)
        {
            case CONTRACT.LOWTRICKCOUNT:
                ShowScreen(null, "game.kingen.lowtrickcontract");
                break;
            case CONTRACT.LOWHEARTSCOUNT:
                ShowScreen(null, "game.kingen.lowheartscontract");
                break;
            case CONTRACT.LOWKINGANDJACKCOUNT:
                ShowScreen(null, "game.kingen.lowkingandjackcontract");
                break;
            case CONTRACT.LOWQUEENCOUNT:
                ShowScreen(null, "game.kingen.lowqueencontract");
                break;
            case CONTRACT.NOKINGOFHEARTS:
                ShowScreen(null, "game.kingen.nokingofheartscontract");
                break;
            case CONTRACT.NOSPECIFICTRICK:
                // The room's player count is appended to the key, so four players give
                // game.kingen.nospecifictrickcontract4, and each room size needs its own key.
                ShowScreen(null, "game.kingen.nospecifictrickcontract" + GameManager.Singleton.CurrentRoom.Players.Count);
                break;
            case CONTRACT.TRUMP:
                ShowScreen(null, "game.kingen.trumpcontract");
                break;
            default:
                DebugConsole.Log("Can't show screen: Unknown contract");
                break;
        }
    }
}
