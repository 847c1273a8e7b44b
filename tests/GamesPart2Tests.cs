using System;
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Bulldog.Game.Jass.Manager;
using JalvaNor.Bulldog.Game.Klaverjassen.Manager;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Bulldog.Game;
using UnityEngine;
using Xunit;

/// <summary>
/// Classic games, part 2: a practice round of each game played from the dashboard as a person
/// plays it, and the self-checks of Jass, Klaverjassen and Kingen, run on the table each game lays
/// out in a practice game.
/// </summary>
public class GamesPart2Tests
{
    const string JassKey = "8faa88e7-d840-11e4-a65d-123139026e46";
    const string KlaverjassenKey = "0741ca8f-b124-11e4-960b-123139026e46";
    const string KingenKey = "50ea1feb-4203-4f9c-923f-85903e6712de";

    /// <summary>The "Test N: ..." lines the self-checks log while run.</summary>
    static List<string> SelfCheck(string key, string scene, Action<ClassicCardGameManager> run)
    {
        using (ClassicGameSession s = new ClassicGameSession(key, scene))
        {
            Assert.True(s.WaitFor(() => s.Game != null && s.Game.CGManager != null && s.Game.CGManager.GetRegion("deck") != null
                && s.Game.CGManager.ActivePlayer != null && !s.Game.CGManager.IsDealing, 60));
            List<string> lines = new List<string>();
            UnityEngine.Host.LogSink = (type, text) => { if (text.Contains("Test ") && text.Contains(": </color>")) lines.Add(text); };
            try
            {
                run((ClassicCardGameManager)s.Game.CGManager);
            }
            finally
            {
                UnityEngine.Host.LogSink = null;
            }
            return lines;
        }
    }

    /// <summary>The game's screen when it is shown and waits for the person.</summary>
    static bool Shown<T>() where T : BaseGameScreen
    {
        T screen = UnityEngine.Object.FindObjectOfType<T>();
        return screen != null && screen.gameObject.activeInHierarchy && screen.Interactable;
    }

    /// <summary>
    /// Plays one practice round: when it is the person's turn, answer (a call on the game's
    /// screens) goes first; else, where the table takes cards, a card the game refuses is dragged
    /// to it and stays in the hand, then an allowed one is played. Ends on Game_Score, which
    /// shows a view per team.
    /// </summary>
    static void PlayRound(string key, string scene, string table, Func<ClassicGameSession, bool> answer)
    {
        using (ClassicGameSession s = new ClassicGameSession(key, scene))
        {
            Func<string> hand = () => s.Game.CGManager.GetRegion(s.Game.CGManager.Me, "hand").GetData().Id;
            Assert.True(s.WaitFor(() => s.Game != null && s.Game.CGManager != null && s.Game.CGManager.Me != null
                && s.Game.CGManager.GetRegion(s.Game.CGManager.Me, "hand") != null && s.Cards(hand()).Count > 0, 60), "dealt");
            for (int step = 0; step < 400 && Application.loadedLevelName == scene; step++)
            {
                Assert.True(s.WaitFor(() => Application.loadedLevelName != scene || s.MyTurn, 600), "turn");
                if (Application.loadedLevelName != scene) break;
                if (answer(s))
                {
                    s.WaitFor(() => false, 2);
                    continue;
                }
                // A screen that closes fades out first; the game takes no card while it shows.
                s.WaitFor(() => !UnityEngine.Object.FindObjectsOfType<BaseGameScreen>().Any(g => g.gameObject.activeInHierarchy), 3);
                List<string> allowed = s.EnabledCards(hand());
                if (!s.Region(table).GetData().CanDropCards || allowed.Count == 0)
                {
                    s.WaitFor(() => false, 1);
                    continue;
                }
                string refused = s.Cards(hand()).Except(allowed).FirstOrDefault();
                if (refused != null)
                {
                    s.Drag(refused, table);
                    Assert.Contains(refused, s.Cards(hand()));
                    s.WaitFor(() => false, 1);
                }
                s.Drag(allowed[0], table);
                Assert.DoesNotContain(allowed[0], s.Cards(hand()));
            }
            Assert.Equal("Game_Score", Application.loadedLevelName);
            s.WaitFor(() => false, 1);
            Assert.True(UnityEngine.Object.FindObjectsOfType<GameScoreTeamView>().Length >= 2);
        }
    }

    [Fact]
    public void JassPracticeRoundPlaysToTheScore()
    {
        PlayRound(JassKey, "Jass", "table", s =>
        {
            if (Shown<JalvaNor.Bulldog.Game.Jass.Screens.TrumpScreen>()) return s.Run("call JassGame.ChooseTrumpHearts") != null;
            if (Shown<JalvaNor.Bulldog.Game.Jass.Screens.VoteScreen>()) return s.Run("call JassGame.PassVoteMeld") != null;
            return false;
        });
    }

    [Fact]
    public void KlaverjassenPracticeRoundPlaysToTheScore()
    {
        PlayRound(KlaverjassenKey, "Klaverjassen", "table", s =>
        {
            if (!Shown<JalvaNor.Bulldog.Game.Klaverjassen.Screens.TrumpScreen>()) return false;
            // The suit turned up is taken (its screen offers pass), else hearts is chosen.
            return s.Run(GameObject.Find("PassButton(Clone)") != null ? "call KlaverjassenGame.ChooseTakeTrump" : "call KlaverjassenGame.ChooseTrumpHearts") != null;
        });
    }

    static void NoFailure(List<string> lines, int count)
    {
        Assert.Equal(count, lines.Count);
        Assert.All(lines, line => Assert.Contains("OK", line));
    }

    [Fact]
    public void JassSelfCheckReportsNoFailure()
    {
        NoFailure(SelfCheck(JassKey, "Jass", m =>
        {
            new JalvaNor.Bulldog.Game.Jass.Tests.TestUtil((JassGameManager)m).RunTests();
            new JalvaNor.Bulldog.Game.Jass.Tests.TestAI((JassGameManager)m).RunTests();
        }), 60);
    }

    [Fact]
    public void KlaverjassenSelfCheckReportsNoFailure()
    {
        NoFailure(SelfCheck(KlaverjassenKey, "Klaverjassen", m =>
        {
            new JalvaNor.Bulldog.Game.Klaverjassen.Tests.TestUtil((KlaverjassenGameManager)m).RunTests();
            new JalvaNor.Bulldog.Game.Klaverjassen.Tests.TestAI((KlaverjassenGameManager)m).RunTests();
        }), 16);
    }

    [Fact]
    public void KingenSelfCheckReportsNoFailure()
    {
        NoFailure(SelfCheck(KingenKey, "Kingen", m =>
        {
            new JalvaNor.Bulldog.Game.KingenGame.Tests.LowTrickCountContractTest(m).RunTests();
            new JalvaNor.Bulldog.Game.KingenGame.Tests.LowHeartsCountContractTest(m).RunTests();
            new JalvaNor.Bulldog.Game.KingenGame.Tests.LowSpecificRankCountContractTest(m).RunTests();
            new JalvaNor.Bulldog.Game.KingenGame.Tests.NoKingOfHeartsContractTest(m).RunTests();
            new JalvaNor.Bulldog.Game.KingenGame.Tests.NoSpecificTrickContractTest(m).RunTests();
            new JalvaNor.Bulldog.Game.KingenGame.Tests.TrumpContractTest(m).RunTests();
        }), 85);
    }
}
