using System;
using System.Diagnostics;
using System.Threading;
using System.Text.RegularExpressions;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Service;
using UnityEngine;
using Xunit;

/// <summary>The project's services started the way the app starts them, against the backend
/// stand-in on a free loopback port; replies come back through Loom on the next frames.</summary>
sealed class BackendSession : IDisposable
{
    public readonly BackendServer Server;
    public readonly Services Services;

    public BackendSession()
    {
        Server = BackendServer.Start();
        Host.Reset();
        TestHost.RenewTimer();
        Services = NewServices();
    }

    /// <summary>Another installation of the app on the same backend (a second player).</summary>
    public Services NewServices()
    {
        Services services = new Services(true);
        services.Init(Server.Host + "/services", "http", "bulldog-tests", "1.0", Guid.NewGuid().ToString(), null, "en_GB", "en", null);
        return services;
    }

    /// <summary>Runs frames until the handler has answered, for at most 30 seconds of wall clock
    /// (the request may not have left yet when the first frames run).</summary>
    public static void Wait(Func<bool> answered)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!answered() && clock.Elapsed.TotalSeconds < 30)
        {
            Host.Frame();
            Thread.Sleep(1);
        }
        Assert.True(answered(), "no answer from the backend");
    }

    /// <summary>A verified account on the stand-in, logged in through the user service.</summary>
    public CobraUser LogIn(string username, string password = "secret", Services services = null)
    {
        services = services ?? Services;
        Server.AddUser(username, password, new System.Collections.Generic.Dictionary<string, string> { { "display-name", username } });
        CobraUser user = null;
        ServiceException error = null;
        services.User.LoginUserWithCredentialsAsync(username, password, (s, u) => user = u, (s, e) => error = e);
        Wait(() => user != null || error != null);
        Assert.Null(error);
        return user;
    }

    /// <summary>The code in the last mail the stand-in sent the user (the end of its text or of its
    /// link).</summary>
    public string CodeFromMail(string username)
    {
        return Regex.Match(Server.LastMail(username), @"([^\s=]+)$").Groups[1].Value;
    }

    public void Dispose()
    {
        Host.Reset();
        Server.Dispose();
    }
}
