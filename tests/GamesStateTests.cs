using System.IO;
using System.Linq;
using JalvaNor.Bulldog.StateGame;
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
                session.WaitFor(() => Application.loadedLevelName != "StateGame" || ((controller = Object.FindObjectOfType<BaseController>()) != null && controller.CurrentState != null
                    && controller.Game.ActivePlayers.Contains(controller.Me) && (Button() != null || Card(controller) != null)), 120);
                if (Application.loadedLevelName != "StateGame" || controller == null) break;
                Button button = Button();
                log.WriteLine("turn " + controller.CurrentState + " " + (button != null ? "button" : Card(controller).name));
                if (button != null) button.Press();
                else if (Card(controller) != null) session.Run("click " + Card(controller).name);
                session.WaitFor(() => false, 1);
            }
            return Application.loadedLevelName;
        }
    }

    /// <summary>A button of the interaction panel the person can press.</summary>
    static Button Button()
    {
        return Object.FindObjectsOfType<ActionButton>().Select(b => b.GetComponent<Button>())
            .FirstOrDefault(b => b.IsInteractable() && b.gameObject.activeInHierarchy && b.transform.parent.name == "contentPanel");
    }

    /// <summary>A card in the person's hand that the game lets them play.</summary>
    static CardView Card(BaseController controller)
    {
        return Object.FindObjectsOfType<CardView>().FirstOrDefault(v => v.IsEnabled && v.Model != null && v.Model.Region != null
            && v.Model.Region.Owner == controller.Me && v.Model.Region.Name == "hand");
    }

    [Theory]
    [InlineData("a5881077-acb4-4877-8b47-0fed8cb01e18")] // Doppelkopf
    [InlineData("5dd1d0c2-e2cc-4424-b5a8-79832bd067a5")] // Manillen
    [InlineData("aa000b47-2292-4519-95ab-484c62f0130d")] // Old Maid
    [InlineData("0c16e9a2-e265-45ec-a986-f395487007ce")] // President
    [InlineData("5c90dda4-550e-4c4b-a858-1ae2a8187a0f")] // Color Whist
    [InlineData("01e4a5ac-e9ef-4744-8697-95b4730be94b")] // Skat
    [InlineData("65e797b1-38ba-4610-9801-a97475bbebc3")] // Schieber Jass
    [InlineData("3bfd9787-541b-4ea5-be1b-b7d9129a024d")] // Rummy
    [InlineData("ae57cca6-2a03-4282-97c8-d7cfce7d3718")] // Romme
    [InlineData("9167db12-bbac-11e6-9f94-22000a7fadb4")] // Mau Mau
    public void PracticeGamePlaysToTheScores(string key)
    {
        StringWriter log = new StringWriter();
        string scene = PlayPractice(key, log);
        Assert.True(scene == "Game_Score", "ended in " + scene + ":\n" + log);
    }
}
