using System;
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Bulldog.Game.Jass.Manager;
using JalvaNor.Bulldog.Game.Klaverjassen.Manager;
using JalvaNor.Cobra.Game.Manager.Classic;
using Xunit;

/// <summary>
/// Classic games, part 2: the self-checks of Jass, Klaverjassen and Kingen, run on the table
/// each game lays out in a practice game.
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
