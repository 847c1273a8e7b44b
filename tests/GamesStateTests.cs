using System.Collections.Generic;
using System.IO;
using System.Linq;
using JalvaNor.Bulldog.StateGame;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.StateGame.General.Controller;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using CardView = JalvaNor.Cobra.Game.View.CardView;

/// <summary>
/// Each state game played as a person plays it: practice vs AI from its dashboard, the person's
/// playable cards tapped (through the card input and the human actor), the interaction panel's
/// buttons pressed, until Game_Score shows the scores.
/// </summary>
public class GamesStateTests
{
    /// <summary>Plays the game of the catalog key to its end; returns the scene it ended in.</summary>
    static string PlayPractice(string key, StringWriter log)
    {
        using (ClassicGameSession session = new ClassicGameSession(key, "StateGame"))
        {
            Host.LogSink = (t, m) => { if ((t == LogType.Exception || t == LogType.Error) && !m.StartsWith("AudioTrack")) lock (log) log.WriteLine(m); };
            for (int turn = 0; turn < 400 && Application.loadedLevelName == "StateGame"; turn++)
            {
                BaseController controller = null;
                Button button = null;
                CardView card = null;
                session.WaitFor(() => Application.loadedLevelName != "StateGame" || ((controller = Object.FindObjectOfType<BaseController>()) != null
                    && controller.CurrentState != null && controller.Game.ActivePlayers.Contains(controller.Me)
                    && ((button = Button()) != null || (card = Card(controller)) != null)), 120);
                if (button != null) button.Press();
                else if (card != null) session.Run("click " + card.name);
                else break;
                log.WriteLine("turn " + controller.CurrentState.GetType().Name + " " + (button != null ? "button " + string.Join("/", button.GetComponentsInChildren<LocalizedUIText>().Select(t => t.Key)) : card.name));
                session.WaitFor(() => false, 1);
            }
            return Application.loadedLevelName;
        }
    }

    /// <summary>A button of the interaction panel (or of the game's own panel) the person can press,
    /// not the panel's template of its buttons.</summary>
    static Button Button()
    {
        // In a bidding the person passes.
        List<Button> buttons = Object.FindObjectsOfType<ActionButton>().Where(b => b.name != "prefabObject").Select(b => b.GetComponent<Button>())
            .Where(b => b.IsInteractable() && b.gameObject.activeInHierarchy).ToList();
        return buttons.FirstOrDefault(b => b.GetComponentsInChildren<LocalizedUIText>().Any(t => t.Key != null && t.Key.Contains("pass"))) ?? buttons.FirstOrDefault();
    }

    /// <summary>A card the game lets the person play: one an offered card action holds, or one of
    /// their own hand that the game keeps touchable while cards of an action are being put down.</summary>
    static CardView Card(BaseController controller)
    {
        // The action with the most cards first, so melds are laid before a card is discarded.
        List<Card> offered = controller.CurrentState.GetPossibleActions(controller.Me).OfType<CardAction>()
            .OrderByDescending(a => a.CardList.Count).SelectMany(a => a.CardList).ToList();
        CardView[] views = Object.FindObjectsOfType<CardView>().Where(v => v.IsEnabled && v.Model != null && v.Model.Region != null).ToArray();
        List<CardView> offeredViews = offered.Select(c => views.FirstOrDefault(v => v.Model == c)).Where(v => v != null).ToList();
        return offeredViews.FirstOrDefault(v => v.Model.Region.Owner == controller.Me) ?? offeredViews.FirstOrDefault()
            ?? views.FirstOrDefault(v => v.Model.Region.Owner == controller.Me && v.Model.Region.Name == "hand");
    }

    [Theory]
    [InlineData("a5881077-acb4-4877-8b47-0fed8cb01e18")] // Doppelkopf
    [InlineData("5dd1d0c2-e2cc-4424-b5a8-79832bd067a5")] // Manillen
    [InlineData("aa000b47-2292-4519-95ab-484c62f0130d")] // Old Maid
    [InlineData("0c16e9a2-e265-45ec-a986-f395487007ce")] // President
    [InlineData("5c90dda4-550e-4c4b-a858-1ae2a8187a0f")] // Color Whist
    [InlineData("65e797b1-38ba-4610-9801-a97475bbebc3")] // Schieber Jass
    [InlineData("3bfd9787-541b-4ea5-be1b-b7d9129a024d")] // Rummy
    [InlineData("9167db12-bbac-11e6-9f94-22000a7fadb4")] // Mau Mau
    public void PracticeGamePlaysToTheScores(string key)
    {
        StringWriter log = new StringWriter();
        string scene = PlayPractice(key, log);
        Assert.True(scene == "Game_Score", "ended in " + scene + ":\n" + log);
    }
}
