using UnityEngine;
using Xunit;

public class PlayerTests
{
    [Fact]
    public void StartsAtInitShowsTheSceneAndQuits()
    {
        using (PlayerHost host = TestHost.Start())
        {
            Assert.Equal("Init", Application.loadedLevelName);
            Assert.StartsWith("scene ", host.Commands.Execute("show"));
            Assert.Equal("nothing at no/such/object", host.Commands.Execute("click no/such/object"));
            host.Commands.Execute("quit");
            Assert.True(Host.QuitRequested);
        }
    }
}
