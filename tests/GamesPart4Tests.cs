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
    static XmlDocument Xml(string resource)
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(((TextAsset)Resources.Load(resource)).text);
        return doc;
    }

    /// <summary>A card-game manager holding the game's regions and its whole deck in "deck".</summary>
    static ClassicCardGameManager LoadGame(string layout, string deck)
    {
        Host.Reset();
        SceneTable.CameraRig();
        JalvaNor.Cobra.Core.Manager.CobraResourceManager.Loader = new BlankCardImages();
        GameObject container = new GameObject("game");
        ClassicCardGameManager manager = container.AddComponent<ClassicCardGameManager>();
        XmlDocument deckLayout = new XmlDocument();
        deckLayout.LoadXml("<deck/>");
        manager.LoadGameConfig(Xml(layout), Xml(deck), deckLayout, "CardGameEngine/Prefabs/Region", "CardGameEngine/Prefabs/ClassicCard");
        manager.LayoutGame(container, "deck", 768);
        Host.Frame();
        return manager;
    }

    [Fact]
    public void SkatSelfCheckReportsNoFailure()
    {
        ClassicCardGameManager manager = LoadGame("GameConfig/Layout/Skat", "GameConfig/DeckData/Skat_data");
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
