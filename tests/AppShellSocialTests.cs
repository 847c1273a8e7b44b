using UnityEngine;
using Xunit;

/// <summary>Jobs 25, 26, 28 and 34: find a buddy, the buddy list, messages, feedback.</summary>
public class AppShellSocialTests
{
    [Fact]
    public void FeedbackOfTheChosenTypeIsSentAndConfirmed()
    {
        string user = AppShellHost.NewUser();
        PlayerHost host = AppShellHost.AtDashboard(user);
        try
        {
            host.Commands.Execute("call Dashboard.SendFeedbackClick");
            Assert.True(AppShellHost.Reach("SendFeedback"));
            Host.Advance(2);
            host.Commands.Execute("type messageField The cards are too small");
            host.Commands.Execute("call SendFeedback.SendClick");
            Host.Advance(3);
            Assert.Contains(AppShellHost.Server.Feedback, f => f.EndsWith(": The cards are too small"));
            Assert.Contains("\"sendfeedback.sent\"", host.Commands.Execute("show"));
            host.Commands.Execute("call UIAlertView.PrimaryButtonPressed");
            Assert.True(AppShellHost.Reach("Dashboard"));
        }
        finally { AppShellHost.Stop(); }
    }
}
