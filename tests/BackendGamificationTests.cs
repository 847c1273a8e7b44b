/*
 * Calls the gamification service directly through a BackendSession, each test logging in its own
 * user. Every call takes a success and an error callback; the test stores whichever fires,
 * BackendSession.Wait blocks until one is set, and then the error is asserted null. Achievement
 * groups must each list achievements, the single competition is joined and its first leaderboard
 * read, and a daily bonus adds 100 coins the first time and is refused the second.
 */
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Service;
using Xunit;

public class BackendGamificationTests
{
    [Fact]
    public void AchievementGroupsAreListed()
    {
        using (var b = new BackendSession())
        {
            CobraUser user = b.LogIn("jan");
            List<CobraAchievementGroup> groups = null;
            ServiceException error = null;
            b.Services.Gamification.GetAchievementGroupsAsync(user.Key, true, (s, l) => groups = l, (s, e) => error = e);
            BackendSession.Wait(() => groups != null || error != null);
            Assert.Null(error);
            Assert.NotEmpty(groups);
            Assert.All(groups, g => Assert.NotEmpty(g.AchievementList));
        }
    }

    [Fact]
    public void CompetitionIsListedJoinedAndItsLeaderboardRead()
    {
        using (var b = new BackendSession())
        {
            CobraUser user = b.LogIn("kim");
            List<CobraCompetition> competitions = null;
            ServiceException error = null;
            b.Services.Gamification.GetCompetitionsAsync(user.Key, user.Locale, "en", null, null, null, false, (s, l) => competitions = l, (s, e) => error = e);
            BackendSession.Wait(() => competitions != null || error != null);
            Assert.Null(error);
            // Single() fails the test unless exactly one competition is listed.
            CobraCompetition competition = competitions.Single();
            Assert.Equal(CobraCompetition.UserStatus.NOT_JOINED, competition.CurrentUserStatus);

            CobraCompetition joined = null;
            b.Services.Gamification.JoinCompetitionAsync(competition, null, (s, c) => joined = c, (s, e) => error = e);
            BackendSession.Wait(() => joined != null || error != null);
            Assert.Null(error);
            Assert.Equal(competition.Key, joined.Key);
            // Right after joining, either SUBSCRIBED or ACTIVE is accepted.
            Assert.Contains(joined.CurrentUserStatus, new[] { CobraCompetition.UserStatus.SUBSCRIBED, CobraCompetition.UserStatus.ACTIVE });

            List<CobraLeaderboard> leaderboards = null;
            b.Services.Gamification.GetLeaderboardsAsync(joined, (s, l) => leaderboards = l, (s, e) => error = e);
            BackendSession.Wait(() => leaderboards != null || error != null);
            Assert.Null(error);
            CobraLeaderboard leaderboard = null;
            b.Services.Gamification.GetLeaderboardAsync(leaderboards[0].Key, 0, 0, false, (s, l) => leaderboard = l, (s, e) => error = e);
            BackendSession.Wait(() => leaderboard != null || error != null);
            Assert.Null(error);
            // The leaderboard's CompetitionKey ties it back to the joined competition.
            Assert.Equal(competition.Key, leaderboard.CompetitionKey);
        }
    }

    [Fact]
    public void DailyBonusIsGivenOnceADay()
    {
        using (var b = new BackendSession())
        {
            b.LogIn("lea");
            CobraDailyBonus bonus = null;
            ServiceException error = null;
            b.Services.Gamification.GetDailyBonusAsync((s, d) => bonus = d, (s, e) => error = e);
            BackendSession.Wait(() => bonus != null || error != null);
            Assert.Null(error);
            // A first bonus reads Counter 0 and takes the coins from StartCoins to StartCoins +
            // 100.
            Assert.Equal(0, bonus.Counter);
            Assert.Equal(BackendServer.StartCoins + 100, b.Server.GetUserValue("lea", "coins"));

            // The success callback does nothing, so only an error ends the wait; Assert.Same then
            // compares the error instance.
            b.Services.Gamification.GetDailyBonusAsync((s, d) => { }, (s, e) => error = e);
            BackendSession.Wait(() => error != null);
            Assert.Same(ServiceError.DAILY_BONUS_NOT_APPLICABLE, error.Error);
        }
    }
}
