/*
 * Calls the product service and the in-app purchase manager against the test server. A code's
 * token lists one reward, activating it adds 500 coins, and a second activation fails with
 * TOKEN_ALREADY_ACTIVATED. The one campaign's purchasable theme reads UnlockStatus 0, is unlocked
 * for its cost in coins and then reads non-zero; with 10 coins the unlock fails with
 * USER_USERVALUE_INVALID and the coins stay. A coin purchase through the store ends in the
 * failed-purchase event with the coins unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Cobra.Core.Manager;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Service;
using UnityEngine.Purchasing;
using Xunit;

public class BackendProductTests
{
    [Fact]
    public void CodeIsReadThenRedeemedOnce()
    {
        using (var b = new BackendSession())
        {
            CobraUser user = b.LogIn("max");
            CobraToken token = null;
            ServiceException error = null;
            // GetTokenAsync only reads the code; it needs no user and changes no coins.
            b.Services.Product.GetTokenAsync("WELCOME", (s, t) => token = t, (s, e) => error = e);
            BackendSession.Wait(() => token != null || error != null);
            Assert.Null(error);
            Assert.Single(token.RewardList);

            bool activated = false;
            b.Services.Product.ActivateTokenAsync("WELCOME", user, s => activated = true, (s, e) => error = e);
            BackendSession.Wait(() => activated || error != null);
            Assert.Null(error);
            // StartCoins + 500 matches the 500 coins the app shows on Reward for the same code.
            Assert.Equal(BackendServer.StartCoins + 500, b.Server.GetUserValue("max", "coins"));

            b.Services.Product.ActivateTokenAsync("WELCOME", user, s => { }, (s, e) => error = e);
            BackendSession.Wait(() => error != null);
            Assert.Same(ServiceError.TOKEN_ALREADY_ACTIVATED, error.Error);
        }
    }

    [Fact]
    public void CampaignsAndThemesAreListedAndAThemeUnlockedForCoins()
    {
        using (var b = new BackendSession())
        {
            CobraUser user = b.LogIn("nia");
            List<CobraCampaign> campaigns = null;
            ServiceException error = null;
            b.Services.Product.GetCampaignsAsync(user, user.Locale, "en", null, (s, l) => campaigns = l, (s, e) => error = e);
            BackendSession.Wait(() => campaigns != null || error != null);
            Assert.Null(error);
            CobraCampaign campaign = campaigns.Single();

            List<CobraTheme> themes = null;
            b.Services.Product.GetThemesAsync(user.Key, user.Locale, "en", null, campaign.Key, (s, l) => themes = l, (s, e) => error = e);
            BackendSession.Wait(() => themes != null || error != null);
            Assert.Null(error);
            // Single with a predicate requires exactly one purchasable theme among those listed.
            CobraTheme paid = themes.Single(t => t.Purchasable);
            Assert.Equal(0, paid.UnlockStatus);

            bool unlocked = false;
            b.Services.Product.UnlockThemeAsync(paid.Key, campaign.Key, user, paid.Cost, s => unlocked = true, (s, e) => error = e);
            BackendSession.Wait(() => unlocked || error != null);
            Assert.Null(error);
            // The theme's own Cost is taken, so a cost of 200 would leave StartCoins - 200.
            Assert.Equal(BackendServer.StartCoins - paid.Cost, b.Server.GetUserValue("nia", "coins"));

            themes = null;
            b.Services.Product.GetThemesAsync(user.Key, user.Locale, "en", null, campaign.Key, (s, l) => themes = l, (s, e) => error = e);
            BackendSession.Wait(() => themes != null || error != null);
            // Reading the themes again shows the unlock was stored on the server.
            Assert.NotEqual(0, themes.Single(t => t.Key == paid.Key).UnlockStatus);
        }
    }

    [Fact]
    public void ThemeIsNotUnlockedWithoutEnoughCoins()
    {
        using (var b = new BackendSession())
        {
            CobraUser user = b.LogIn("oli");
            // Coins are set straight on the server; the test relies on the paid theme costing more
            // than 10.
            b.Server.SetUserValue("oli", "coins", 10);
            List<CobraCampaign> campaigns = null;
            List<CobraTheme> themes = null;
            ServiceException error = null;
            b.Services.Product.GetCampaignsAsync(user, user.Locale, "en", null, (s, l) => campaigns = l, (s, e) => error = e);
            BackendSession.Wait(() => campaigns != null || error != null);
            b.Services.Product.GetThemesAsync(user.Key, user.Locale, "en", null, campaigns[0].Key, (s, l) => themes = l, (s, e) => error = e);
            BackendSession.Wait(() => themes != null || error != null);
            CobraTheme paid = themes.Single(t => t.Purchasable);

            b.Services.Product.UnlockThemeAsync(paid.Key, campaigns[0].Key, user, paid.Cost, s => { }, (s, e) => error = e);
            BackendSession.Wait(() => error != null);
            Assert.Same(ServiceError.USER_USERVALUE_INVALID, error.Error);
            // The refused unlock takes no coins.
            Assert.Equal(10, b.Server.GetUserValue("oli", "coins"));
        }
    }

    [Fact]
    public void CoinPurchaseIsAnsweredUnpaid()
    {
        using (var b = new BackendSession())
        {
            b.LogIn("pia");
            IAPManager store = IAPManager.Instance;
            // The store singleton is pointed at this session's Services before it is used.
            store.Services = b.Services;
            Assert.True(store.Initialized);
            Product failed = null;
            // The handler is kept in a variable so the finally can detach it from the shared store
            // instance and it does not fire in later tests.
            IAPManager.OnPurchaseFailedDelegate onFailed = (p, reason) => failed = p;
            store.OnPurchaseFailedEvent += onFailed;
            try
            {
                store.Purchase("com.jalvanor.bulldog.coins1a");
                BackendSession.Wait(() => failed != null);
            }
            finally
            {
                store.OnPurchaseFailedEvent -= onFailed;
            }
            Assert.Equal("com.jalvanor.bulldog.coins1a", failed.definition.id);
            // The failed purchase adds nothing, so the coins stay at StartCoins.
            Assert.Equal(BackendServer.StartCoins, b.Server.GetUserValue("pia", "coins"));
        }
    }
}
