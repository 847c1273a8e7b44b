// The stand-in for the scene files: scene name (src/Scenes.cs) to the project's components that
// the scene holds, one root object each, in build order, or the Resources path of a prefab whose
// instance the scene holds. A class not in the build is skipped with a warning.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class SceneTable
{
    public static readonly List<KeyValuePair<string, string[]>> Scenes = new List<KeyValuePair<string, string[]>>
    {
        Scene("Init", "Init", "GoogleAnalyticsV3"),
        Scene("Preloader", "Preloader"),
        Scene("Preloader_Status", "PreloaderStatus"),
        Scene("First_Run", "Scenes/FirstRun"),
        Scene("EULA", "Eula"),
        Scene("StandardPrivatePolicyChanged", "StandardPrivacyPolicyChanged"),
        Scene("Register", "Scenes/Register"),
        Scene("Login", "Scenes/Login"),
        Scene("DailyBonus", "Scenes/DailyBonus"),
        Scene("Change_Password", "Scenes/ChangePassword"),
        Scene("Forgot_Password", "ForgotPassword"),
        Scene("Edit_Profile", "Scenes/EditProfile", "Scenes/Logo"),
        Scene("Profile_Not_Validated", "Scenes/ProfileNotValidated"),
        Scene("Store", "Scenes/Store"),
        Scene("Dashboard", "Scenes/Dashboard"),
        Scene("Kiosk_Dashboard", "KioskDashboard"),
        Scene("Game_Dashboard", "Scenes/GameDashboard"),
        Scene("Game_Lobby", "Scenes/GameLobby"),
        Scene("Game_Score", "Scenes/GameScore"),
        Scene("FullCatalog", "Scenes/FullCatalog"),
        Scene("How_To_Play", "Scenes/HowToPlay"),
        Scene("Achievements", "Scenes/Achievements"),
        Scene("Reward", "Scenes/Reward"),
        Scene("Themes", "Scenes/Themes"),
        Scene("Messages", "Scenes/Messages"),
        Scene("Settings", "Settings"),
        Scene("Tournaments", "Scenes/Tournaments"),
        Scene("InvitePlayers", "Scenes/InvitePlayers"),
        Scene("Buddies", "Scenes/Buddies"),
        Scene("FindBuddy", "Scenes/FindBuddy"),
        Scene("JoinTournament", "JoinTournament"),
        Scene("Ranking", "Scenes/Ranking"),
        Scene("SendFeedback", "Scenes/SendFeedback"),
        Scene("StateGame", "StateGame/GameScriptFactory", "Canvas", "StateGame/InteractionPanel", "CardInputManager"),
        Scene("Sample", "SampleGame"),
        Scene("Manillen", "Scenes/Manillen"),
        Scene("Kleurenwiezen", "Scenes/Kleurenwiezen"),
        Scene("Presidenten", "PresidentenGame"),
        Scene("Piekezot", "Scenes/Piekezot"),
        Scene("GinRummy", "Scenes/GinRummy"),
        Scene("Wiezen", "Scenes/Wiezen"),
        Scene("Klaverjassen", "KlaverjassenGame"),
        Scene("Hearts", "Scenes/Hearts"),
        Scene("BigTwo", "BigTwoGame"),
        Scene("Bridge", "Scenes/Bridge"),
        Scene("Cribbage", "Scenes/Cribbage"),
        Scene("Skat", "Scenes/Skat"),
        Scene("Jass", "JassGame"),
        Scene("Blackjack", "BlackjackGame"),
        Scene("Botifarra", "Scenes/Botifarra"),
        Scene("Kingen", "Scenes/Kingen"),
        Scene("Michigan", "MichiganGame"),
        Scene("Belote", "Scenes/Belote"),
        Scene("FrenchTarot", "FrenchTarotGame"),
        Scene("WizardGame", "Scenes/WizardGame"),
        Scene("SixNimmt", "SixNimmtGame"),
        Scene("Rage", "Scenes/Rage"),
        Scene("Rummy", "JalvaNor.Bulldog.Game.Rummy.RummyGame"),
        Scene("Schafkopf", "Scenes/Schafkopf"),
        Scene("Schatzmeister", "Scenes/Schatzmeister"),
        Scene("Doppelkopf", "Scenes/Doppelkopf"),
    };

    static KeyValuePair<string, string[]> Scene(string name, params string[] components)
    {
        return new KeyValuePair<string, string[]>(name, components);
    }

    /// <summary>The camera every scene file holds: an orthographic camera of half-height 1 with the
    /// 2D toolkit's camera and an anchor object at each of its nine anchor points.</summary>
    public static void CameraRig()
    {
        GameObject go = new GameObject("Main Camera") { tag = "MainCamera" };
        // Ten units in front of the table, where the card input looks from.
        go.transform.position = new Vector3(0f, 0f, -10f);
        go.AddComponent<Camera>().orthographicSize = 1f;
        go.AddComponent<tk2dCamera>();
        go.AddComponent<tk2dUICamera>();
        foreach (tk2dBaseSprite.Anchor point in Enum.GetValues(typeof(tk2dBaseSprite.Anchor)))
        {
            GameObject anchor = new GameObject("Anchor (" + point + ")");
            anchor.transform.SetParent(go.transform, false);
            anchor.AddComponent<tk2dCameraAnchor>().AnchorPoint = point;
        }
    }

    public static string[] Get(string name)
    {
        foreach (KeyValuePair<string, string[]> scene in Scenes)
        {
            if (scene.Key == name) return scene.Value;
        }
        return null;
    }
}
