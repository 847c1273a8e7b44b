using System.Collections.Generic;
using System.Xml;
using JalvaNor.Cobra.Game.Manager.Classic;
using UnityEngine;
using Xunit;

/// <summary>
/// Classic games, part 3: the Rummy self-check, the rules the games rest on, and a round of each game.
/// </summary>
public class GamesPart3Tests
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
        manager.AddLayout("rummy_layout", typeof(RummyLayout));
        XmlDocument deckLayout = new XmlDocument();
        deckLayout.LoadXml("<deck/>");
        manager.LoadGameConfig(Xml(layout), Xml(deck), deckLayout, "CardGameEngine/Prefabs/Region", "CardGameEngine/Prefabs/ClassicCard");
        manager.LayoutGame(container, "deck", 768);
        Host.Frame();
        return manager;
    }

    [Fact]
    public void RummySelfCheckReportsNoFailure()
    {
        ClassicCardGameManager manager = LoadGame("GameConfig/Layout/rummy", "GameConfig/DeckData/rummy_data");
        List<string> lines = new List<string>();
        Host.LogSink = (type, text) => { if (text.Contains("Test ")) lines.Add(text); };
        try
        {
            new RummyUtilTest(manager, "Rummy").RunTests();
        }
        finally
        {
            Host.LogSink = null;
        }
        Assert.Equal(26, lines.Count);
        Assert.All(lines, line => Assert.Contains("OK", line));
    }
}
