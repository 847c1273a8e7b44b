using System.Collections.Generic;
using System.Reflection;
using JalvaNor.Cobra.Core.Model;
using UnityEngine;
using Xunit;

/// <summary>Tournaments listed and chosen, joined for the entrance fee.</summary>
public class AppShellTournamentTests
{
    /// <summary>
    /// Runs in the order of a person's path: dashboard, tournament list, then the competition cell,
    /// with frames in between so each screen is filled.
    /// </summary>
    static PlayerHost AtChosenTournament(string user)
    {
        PlayerHost host = AppShellHost.AtDashboard(user);
        host.Commands.Execute("call Dashboard.TournamentsClick");
        AppShellHost.Reach("Tournaments");
        Host.Advance(3);
        host.Commands.Execute("call CompetitionGridCell.InternalOnClick");
        Host.Advance(2);
        return host;
    }

    [Fact]
    public void TournamentIsJoinedForItsEntranceFeeAndThenOffersPlay()
    {
        string user = AppShellHost.NewUser();
        // A rules address without a query still gets its text on JoinTournament.
        AppShellHost.Server.SetAppInfo("competition_rules_url", AppShellHost.Server.BaseUrl + "/legal/rules.txt");
        PlayerHost host = AtChosenTournament(user);
        try
        {
            Assert.Contains("\"Hearts tournament\"", host.Commands.Execute("show"));
            Assert.Contains("\"competition.button.join\"", host.Commands.Execute("show"));
            host.Commands.Execute("call Tournaments.JoinOrPlayClickHandler");
            Assert.True(AppShellHost.Reach("JoinTournament"));
            Host.Advance(2);
            // The entrance fee shown on the join screen, 100, is the amount that the coin check
            // below expects to be taken.
            Assert.Contains("\"100\"", host.Commands.Execute("show"));
            Assert.Contains("\"competition.rules.standard.agree\"", host.Commands.Execute("show"));
            int coins = AppShellHost.Server.GetUserValue(user, "coins");
            host.Commands.Execute("call JoinTournament.JoinClick");
            Assert.True(AppShellHost.Reach("Tournaments"));
            // The server balance must drop by exactly that fee: with 1000 coins before, 900 after.
            Assert.Equal(coins - 100, AppShellHost.Server.GetUserValue(user, "coins"));
            Host.Advance(3);
            // Back on the list, opening the same cell again must now offer play instead of join.
            host.Commands.Execute("call CompetitionGridCell.InternalOnClick");
            Host.Advance(2);
            Assert.Contains("\"competition.button.play\"", host.Commands.Execute("show"));
        }
        finally { AppShellHost.Server.SetAppInfo("competition_rules_url", AppShellHost.Server.BaseUrl + "/legal/rules.txt?locale=[%locale]"); AppShellHost.Stop(); }
    }

    [Fact]
    public void AJoinTheBackendRefusesGivesTheEntranceFeeBack()
    {
        string user = AppShellHost.NewUser();
        PlayerHost host = AtChosenTournament(user);
        try
        {
            host.Commands.Execute("call Tournaments.JoinOrPlayClickHandler");
            AppShellHost.Reach("JoinTournament");
            // The competition asks for a detail of the user that the app does not give.
            typeof(CobraCompetition).GetField("extraUserInfo", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(GameManager.Singleton.CurrentCompetition, new List<CobraExtraUserInfo> { new CobraExtraUserInfo("age", "int", true) });
            int coins = AppShellHost.Server.GetUserValue(user, "coins");
            host.Commands.Execute("call JoinTournament.JoinClick");
            // The competition now asks for a required "age" detail, so the join fails and the
            // privacy failure text must show within 10 seconds.
            Assert.True(Host.RunUntil(() => host.Commands.Execute("show").Contains("\"privacypolicy.failed\""), 10));
            // The server balance must come back to what it was before the join.
            Assert.True(Host.RunUntil(() => AppShellHost.Server.GetUserValue(user, "coins") == coins, 10));
            Assert.Equal("JoinTournament", Application.loadedLevelName);
        }
        finally { AppShellHost.Stop(); }
    }

    [Fact]
    public void TooFewCoinsForTheEntranceFeeAreToldNothingIsJoinedAndTheStoreOffered()
    {
        string user = AppShellHost.NewUser();
        PlayerHost host = AtChosenTournament(user);
        try
        {
            host.Commands.Execute("call Tournaments.JoinOrPlayClickHandler");
            AppShellHost.Reach("JoinTournament");
            // Set after the join screen opened, 50 coins is below the 100 fee.
            AppShellHost.Server.SetUserValue(user, "coins", 50);
            host.Commands.Execute("call JoinTournament.JoinClick");
            Host.Advance(3);
            Assert.Equal("JoinTournament", Application.loadedLevelName);
            Assert.Contains("\"joincompetition.notenoughcoins\"", host.Commands.Execute("show"));
            // The balance is untouched, so no fee was taken for the refused join.
            Assert.Equal(50, AppShellHost.Server.GetUserValue(user, "coins"));
            // The alert's primary button leads to the store.
            host.Commands.Execute("call UIAlertView.PrimaryButtonPressed");
            Assert.True(AppShellHost.Reach("Store"));
        }
        finally { AppShellHost.Stop(); }
    }
}
