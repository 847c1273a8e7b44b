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
/// buttons pressed, until Game_Score shows the scores, with no exception on the way. When the
/// person first plays a card, `show` tells the person's hand by its faces and the others' hands
/// by their backs.
/// </summary>
public class GamesStateTests
{
    /// <summary>Plays the game of the catalog key to its end; returns the scene it ended in.</summary>
    static string PlayPractice(string key, StringWriter log)
    {
        using (ClassicGameSession session = new ClassicGameSession(key, "StateGame"))
        {
            Host.LogSink = (t, m) => { if ((t == LogType.Exception || t == LogType.Error) && !m.StartsWith("AudioTrack")) lock (log) log.WriteLine(m); };
            List<Card> meld = new List<Card>();
            bool played = false;
            for (int turn = 0; turn < 400 && Application.loadedLevelName == "StateGame"; turn++)
            {
                BaseController controller = null;
                Toggle row = null;
                Button button = null;
                CardView card = null;
                session.WaitFor(() => Application.loadedLevelName != "StateGame" || ((controller = Object.FindObjectOfType<BaseController>()) != null
                    && controller.CurrentState != null && controller.Game.ActivePlayers.Contains(controller.Me)
                    && ((row = Row()) != null || (button = Button()) != null || (card = Card(controller, meld)) != null)), 120);
                if (row != null) row.Press();
                else if (button != null) button.Press();
                else if (card != null)
                {
                    // A tapped card is put over its action's region and dropped there once it settles
                    // (the farther it came, the longer that takes).
                    if (!played) HandsSeen(controller, session.Run("show"));
                    played = true;
                    Card model = card.Model;
                    CardRegion from = model.Region;
                    session.Run("click " + card.name);
                    session.WaitFor(() => model.Region != from, 15);
                }
                else break;
                log.WriteLine("turn " + controller.CurrentState.GetType().Name + " " + (row != null ? "row " + row.GetComponent<UIPickerViewItem>().label.Key
                    : button != null ? "button " + string.Join("/", button.GetComponentsInChildren<LocalizedUIText>().Select(t => t.Key)) : card.name));
                session.WaitFor(() => false, 1);
            }
            return Application.loadedLevelName;
        }
    }

    /// <summary>Checks what `show` tells of each hand's cards: the person's by their faces, the
    /// others' by their backs.</summary>
    static void HandsSeen(BaseController controller, string shown)
    {
        Dictionary<string, string> seen = ClassicGameSession.Seen(shown);
        foreach (CardRegion hand in controller.Game.Regions.Where(r => r.Name == "hand"))
            foreach (Card c in hand.Cards)
                Assert.Equal((hand.Owner == controller.Me ? c.Data.Id : "back") + ", in " + hand.Id, seen[controller.GetView(c).name].Replace(", greyed", ""));
    }

    /// <summary>A button of the interaction panel (or of the game's own panel) the person can press,
    /// not the panel's template of its buttons.</summary>
    static Button Button()
    {
        // In a bidding the person passes, but bids where the game has a bid picker (Skat, which deals
        // anew while all pass); a choice made in a picker is confirmed.
        List<Button> buttons = Object.FindObjectsOfType<ActionButton>().Where(b => b.name != "prefabObject").Select(b => b.GetComponent<Button>())
            .Where(b => b.IsInteractable() && b.gameObject.activeInHierarchy).ToList();
        return new[] { "bidButton", "pass", "confirm" }.Select(key => buttons.FirstOrDefault(b => b.GetComponentsInChildren<LocalizedUIText>().Any(t => t.Key != null && t.Key.Contains(key))))
            .FirstOrDefault(b => b != null) ?? buttons.FirstOrDefault();
    }

    /// <summary>A row of a picker that a button opened (the bids), not yet picked.</summary>
    static Toggle Row()
    {
        return Object.FindObjectsOfType<UIPickerViewItem>().Select(i => i.GetComponent<Toggle>()).FirstOrDefault(t => t.IsActive() && t.IsInteractable() && !t.isOn);
    }

    /// <summary>A card the game lets the person play: one an offered card action holds, or one of
    /// their own hand that the game keeps touchable while cards of an action are being put down.</summary>
    static CardView Card(BaseController controller, List<Card> meld)
    {
        // A card is tapped once the cards have come to rest, as a person sees where it lies.
        if (Object.FindObjectsOfType<iTween>().Any(t => t != null && t.GetComponentInParent<CardView>() != null)) return null;
        // The action with the most cards first, so melds are laid before a card is discarded.
        List<CardAction> actions = controller.CurrentState.GetPossibleActions(controller.Me).OfType<CardAction>().OrderByDescending(a => a.CardList.Count).ToList();
        List<Card> offered = actions.SelectMany(a => a.CardList).ToList();
        // A meld is put down card by card in its action's order (Romme), and cards taken are taken
        // so (Mau Mau): once its first card has left where its last still lies, its other cards
        // there go next.
        if (meld.Count > 0 && meld[0].Region != meld[meld.Count - 1].Region) offered = meld.Where(c => c.Region == meld[meld.Count - 1].Region).ToList();
        else { meld.Clear(); if (actions.Count > 0 && actions[0].CardList.Count > 1) meld.AddRange(actions[0].CardList); }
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
    [InlineData("01e4a5ac-e9ef-4744-8697-95b4730be94b")] // Skat
    [InlineData("ae57cca6-2a03-4282-97c8-d7cfce7d3718")] // Romme
    public void PracticeGamePlaysToTheScores(string key)
    {
        StringWriter log = new StringWriter();
        string scene = PlayPractice(key, log);
        Assert.True(scene == "Game_Score" && !log.ToString().Contains("Exception"), "ended in " + scene + ":\n" + log);
    }
}
