using System.Collections.Generic;
using System.Xml;
using JalvaNor.Bulldog.Game.Schafkopf;
using JalvaNor.Bulldog.Game.Skat;
using JalvaNor.Cobra.Game.Manager.Classic;
using UnityEngine;
using Xunit;

/// <summary>
/// Classic games, part 4: the self-check of Skat and the rules the games rest on.
/// </summary>
public class GamesPart4Tests
{
    const string SkatKey = "7b0692f4-d850-11e4-a65d-123139026e46";

    static XmlDocument Xml(string resource)
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(((TextAsset)Resources.Load(resource)).text);
        return doc;
    }

    /// <summary>A second card-game manager in the running game's scene, holding the game's regions
    /// and its whole deck in "deck".</summary>
    static ClassicCardGameManager LoadDeck(string layout, string deck)
    {
        JalvaNor.Cobra.Core.Manager.IResourceLoader loader = JalvaNor.Cobra.Core.Manager.CobraResourceManager.Loader;
        JalvaNor.Cobra.Core.Manager.CobraResourceManager.Loader = new BlankCardImages();
        try
        {
            GameObject container = new GameObject("self-check");
            ClassicCardGameManager manager = container.AddComponent<ClassicCardGameManager>();
            XmlDocument deckLayout = new XmlDocument();
            deckLayout.LoadXml("<deck/>");
            manager.LoadGameConfig(Xml(layout), Xml(deck), deckLayout, "CardGameEngine/Prefabs/Region", "CardGameEngine/Prefabs/ClassicCard");
            manager.LayoutGame(container, "deck", 768);
            Host.Frame();
            return manager;
        }
        finally
        {
            JalvaNor.Cobra.Core.Manager.CobraResourceManager.Loader = loader;
        }
    }

    /// <summary>The self-check reads the players of the room the practice game was started in.</summary>
    [Fact]
    public void SkatSelfCheckReportsNoFailure()
    {
        using (ClassicGameSession session = new ClassicGameSession(SkatKey, "Skat"))
        {
            ClassicCardGameManager manager = LoadDeck("GameConfig/Layout/Skat", "GameConfig/DeckData/Skat_data");
            List<string> lines = new List<string>();
            Host.LogSink = (type, text) => { if (text.StartsWith("Test ")) lines.Add(text); };
            try
            {
                new SkatUtilTest().Test(manager);
            }
            finally
            {
                Host.LogSink = null;
            }
            Assert.Equal(12, lines.Count);
            Assert.All(lines, line => Assert.Contains(" yes", line));
        }
    }

    [Fact]
    public void SchafkopfGameTypesRiseInStrength()
    {
        List<SCHAFKOPFGAMETYPE> order = new List<SCHAFKOPFGAMETYPE>();
        for (SCHAFKOPFGAMETYPE type = SCHAFKOPFGAMETYPE.ACEGAME; ; type = type.GetHigherGameType())
        {
            order.Add(type);
            if (type == SCHAFKOPFGAMETYPE.SIE) break;
        }
        Assert.Equal(new[] { SCHAFKOPFGAMETYPE.ACEGAME, SCHAFKOPFGAMETYPE.WENZ, SCHAFKOPFGAMETYPE.SUITSOLO,
            SCHAFKOPFGAMETYPE.WENZTOUT, SCHAFKOPFGAMETYPE.SUITSOLOTOUT, SCHAFKOPFGAMETYPE.SIE }, order);
        Assert.Equal(SCHAFKOPFGAMETYPE.SUITSOLOTOUT, SchafkopfGameTypeHelper.GetLowerGameType(SCHAFKOPFGAMETYPE.SIE));
        Assert.Equal("game.schafkopf.wenz", SCHAFKOPFGAMETYPE.WENZ.GetDescription());
    }
}
