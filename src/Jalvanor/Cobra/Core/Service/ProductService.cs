/*
 * Sends product requests to a remote service and returns the parsed results: catalogs, purchases,
 * tokens, campaigns and themes. Most operations have a blocking method and an Async variant, and
 * both forward to one private method that takes a sync flag. That method starts from
 * GetDefaultArgs, adds its call-specific keys, and then either calls Invoker.InvokeService and
 * parses the returned bytes as XML, or starts Invoker.InvokeServiceAsync with the Complete method
 * of a nested wrapper. Complete parses the reply and queues the caller's success or error delegate
 * through Loom.QueueOnMainThread. Exceptions raised while setting up a request are rethrown
 * through Invoker.WrapServiceException.
 */
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Service;
using JalvaNor.Cobra.Core.Util;
using System;
using System.Collections.Generic;
using System.Net;

namespace JalvaNor.Cobra.Core.Service
{
    /// <summary>
    /// Inherits Invoker, services, GetDefaultArgs, byteArrayToXml and the argument checks from
    /// ServiceBase. The class keeps no state of its own, so each call builds a fresh argument
    /// dictionary and, in async mode, a fresh wrapper.
    /// </summary>
    public class ProductService : ServiceBase
    {
        /// <summary>
        /// Delegates come in pairs: a success delegate that receives the parsed result, and an
        /// error delegate that receives a wrapped ServiceException. Both also receive the shared
        /// Services instance that the wrapper captured when the request started.
        /// </summary>
        public delegate void GetCatalogsSuccessHandler(Services services, List<CobraCatalog> catalog);
        public delegate void GetCatalogsErrorHandler(Services services, ServiceException e);
        public delegate void GetCatalogSuccessHandler(Services services, CobraCatalog catalog);
        public delegate void GetCatalogErrorHandler(Services services, ServiceException e);

        /// <summary>
        /// The purchase error delegate also receives productId, so a caller with several purchases
        /// in flight can tell which one failed.
        /// </summary>
        public delegate void ProcessPurchaseSuccessHandler(Services services, string productId, CobraTransaction transaction);
        public delegate void ProcessPurchaseErrorHandler(Services services, ServiceException e, string productId);

        public delegate void GetTokenSuccessHandler(Services services, CobraToken token);
        public delegate void GetTokenErrorHandler(Services services, ServiceException e);

        /// <summary>
        /// Activation success carries no payload. The reply body is not parsed, so success only
        /// means that response processing raised no exception.
        /// </summary>
        public delegate void ActivateTokenSuccessHandler(Services services);
        public delegate void ActivateTokenErrorHandler(Services services, ServiceException e);

        public delegate void GetCampaignsSuccessHandler(Services services, List<CobraCampaign> campaignList);
        public delegate void GetCampaignsErrorHandler(Services services, ServiceException e);
        public delegate void GetCampaignSuccessHandler(Services services, CobraCampaign campaign);
        public delegate void GetCampaignErrorHandler(Services services, ServiceException e);
        public delegate void GetThemesSuccessHandler(Services services, List<CobraTheme> themelist);
        public delegate void GetThemesErrorHandler(Services services, ServiceException e);
        public delegate void UnlockCampaignSuccessHandler(Services services);
        public delegate void UnlockCampaignErrorHandler(Services services, ServiceException e);
        public delegate void UnlockThemeSuccessHandler(Services services);
        public delegate void UnlockThemeErrorHandler(Services services, ServiceException e);

        /// <summary>
        /// Passes the shared Services object to ServiceBase, which later gives this class its
        /// invoker and current user.
        /// </summary>
        public ProductService(Services services)
            : base(services)
        {
        }

        /// <summary>
        /// Blocks until the reply arrives and returns the parsed catalog list. Any failure arrives
        /// as the exception produced by Invoker.WrapServiceException.
        /// </summary>
        public List<CobraCatalog> GetCatalogs()
        {
            return GetCatalogs(true, null, null);
        }

        /// <summary>
        /// Returns as soon as the request is started. Results reach success or error later through
        /// the queued callback. A null handler makes the argument check fail, and that failure is
        /// rethrown synchronously from this call.
        /// </summary>
        public void GetCatalogsAsync(GetCatalogsSuccessHandler success, GetCatalogsErrorHandler error)
        {
            GetCatalogs(false, success, error);
        }

        #region Private Methods

        /// <summary>
        /// Shared body of both GetCatalogs forms. The sync flag decides whether the reply is parsed
        /// here and returned, or handed to a wrapper and null is returned at once.
        /// </summary>
        private List<CobraCatalog> GetCatalogs(bool sync, GetCatalogsSuccessHandler success, GetCatalogsErrorHandler error)
        {
            try
            {
                Dictionary<string, string> args = GetDefaultArgs();
                // The user key is sent only when someone is signed in. With no current user, the
                // request goes out with just the default arguments.
                if (services.CurrentUser != null)
                {
                    args.Add("user-key", services.CurrentUser.Key);
                }
                // The sync path runs on the calling thread and returns directly from inside the
                // try, so parse errors are also wrapped by the catch below.
                if (sync)
                {
                    byte[] response = Invoker.InvokeService("product/catalog/get", args);
                    return CobraCatalog.ParseListFromXML(byteArrayToXml(response));
                }
                else
                {
                    // Both handlers are checked before the wrapper is built and before any request
                    // is sent, so a missing handler stops the call without network traffic.
                    checkHandlerNotNull("success", success);
                    checkHandlerNotNull("error", error);
                    // The wrapper gets the same Invoker and services as this instance. Complete
                    // uses them to process the reply and to hand Services back to the delegates.
                    GetCatalogsHandlerWrapper handler = new GetCatalogsHandlerWrapper(success, error);
                    handler.invoker = Invoker;
                    handler.services = services;
                    // Complete is registered as the completion callback. It runs when the upload
                    // finishes, not on this call's stack, so its exceptions never reach the catch
                    // here.
                    Invoker.InvokeServiceAsync("product/catalog/get", args, null, handler.Complete, null);
                }
            }
            catch (Exception e)
            {
                // Rethrows every setup or sync-path exception through
                // Invoker.WrapServiceException, so callers see one exception shape whether the
                // fault came from arguments, transport or parsing.
                throw Invoker.WrapServiceException(e);
            }
            // Reached only on the async path, where the result comes later through the success
            // delegate.
            return null;
        }

        /// <summary>
        /// Returns the one catalog matching catalogKey. If the reply holds zero or several
        /// catalogs, it returns null instead of throwing.
        /// </summary>
        public CobraCatalog GetCatalog(String catalogKey)
        {
            return GetCatalog(catalogKey, true, null, null);
        }

        public void GetCatalogAsync(String catalogKey, GetCatalogSuccessHandler success, GetCatalogErrorHandler error)
        {
            GetCatalog(catalogKey, false, success, error);
        }

        /// <summary>
        /// Uses the same endpoint as GetCatalogs and narrows the result with a catalog-key
        /// argument. A null key is simply left out, which makes the request the same as the list
        /// call.
        /// </summary>
        private CobraCatalog GetCatalog(String catalogKey, bool sync, GetCatalogSuccessHandler success, GetCatalogErrorHandler error)
        {
            try
            {
                Dictionary<string, string> args = GetDefaultArgs();

                // Keys are added only when present. Dictionary.Add throws on a duplicate key, so a
                // key already set by GetDefaultArgs would end up in the catch.
                if (catalogKey != null)
                {
                    args.Add("catalog-key", catalogKey);
                }
                if (services.CurrentUser != null)
                {
                    args.Add("user-key", services.CurrentUser.Key);
                }
                if (sync)
                {
                    byte[] response = Invoker.InvokeService("product/catalog/get", args);
                    List<CobraCatalog> catalogs = CobraCatalog.ParseListFromXML(byteArrayToXml(response));
                    // Accepts only a one-element list. For example, a reply with two catalogs
                    // skips the return and falls through to the final return null.
                    if (catalogs.Count == 1)
                    {
                        return catalogs[0];
                    }
                }
                else
                {
                    checkHandlerNotNull("success", success);
                    checkHandlerNotNull("error", error);
                    GetCatalogHandlerWrapper handler = new GetCatalogHandlerWrapper(success, error);
                    handler.invoker = Invoker;
                    handler.services = services;
                    Invoker.InvokeServiceAsync("product/catalog/get", args, null, handler.Complete, null);
                }
            }
            catch (Exception e)
            {
                throw Invoker.WrapServiceException(e);
            }
            // Shared fallback: the async path lands here after dispatch, and so does a sync reply
            // whose list length is not exactly one.
            return null;
        }

        /// <summary>
        /// The only public entry point for purchases, so purchases always run asynchronously.
        /// </summary>
        public void ProcessPurchaseAsync(string productId, CobraTransaction transaction, string mode, ProcessPurchaseSuccessHandler success, ProcessPurchaseErrorHandler error)
        {
            ProcessPurchase(productId, transaction, mode, false, success, error);
        }

        /// <summary>
        /// Sends productId, the transaction receipt and mode. The wrapper keeps productId and the
        /// transaction object so success can pass the same instances back to the caller.
        /// </summary>
        private void ProcessPurchase(string productId, CobraTransaction transaction, string mode, bool sync, ProcessPurchaseSuccessHandler success, ProcessPurchaseErrorHandler error)
        {
            try
            {
                Dictionary<String, String> args = GetDefaultArgs();
                // Reads CurrentUser without a null check, so a purchase without a signed-in user
                // fails here with a NullReferenceException. The catch wraps that exception and
                // throws it to the caller.
                args.Add("user-key", services.CurrentUser.Key);
                args.Add("data-string-product-id", productId);
                // transaction must be non-null. Its receipt value is passed as is, and a null
                // receipt is allowed because the dictionary accepts null values.
                args.Add("data-string-receipt", transaction.receipt);
                args.Add("data-string-mode", mode);

                if (sync)
                {
                    throw new NotImplementedException("Sync process purchasses not implemented yet");
                }
                else
                {
                    checkHandlerNotNull("success", success);
                    checkHandlerNotNull("error", error);
                    // The product id and transaction go into the wrapper's constructor. The reply
                    // body is not parsed, so the caller's own transaction object is what success
                    // receives.
                    ProcessPurchaseHandlerWrapper handler = new ProcessPurchaseHandlerWrapper(productId, transaction, success, error);
                    handler.invoker = Invoker;
                    handler.services = services;
                    Invoker.InvokeServiceAsync("product/purchase/process", args, null, handler.Complete, null);
                }
            }
            catch (Exception e)
            {
                throw Invoker.WrapServiceException(e);
            }
        }

        /// <summary>
        /// Looks up a token by its code and returns the CobraToken parsed from the reply.
        /// </summary>
        public CobraToken GetToken(string token)
        {
            return GetToken(token, true, null, null);
        }

        public void GetTokenAsync(string token, GetTokenSuccessHandler success, GetTokenErrorHandler error)
        {
            GetToken(token, false, success, error);
        }

        /// <summary>
        /// The token string is sent as "code". The user key is added only when someone is signed
        /// in, as in the catalog calls.
        /// </summary>
        private CobraToken GetToken(string token, bool sync, GetTokenSuccessHandler success, GetTokenErrorHandler error)
        {
            try
            {
                Dictionary<string, string> args = GetDefaultArgs();

                // The code is always added, even when null, because Dictionary allows null values.
                // What the server does with a missing code is up to the service.
                args.Add("code", token);

                if (services.CurrentUser != null)
                {
                    args.Add("user-key", services.CurrentUser.Key);
                }
                if (sync)
                {
                    byte[] response = Invoker.InvokeService("product/token/get", args);
                    return CobraToken.ParseFromXML(byteArrayToXml(response));
                }
                else
                {
                    checkHandlerNotNull("success", success);
                    checkHandlerNotNull("error", error);
                    GetTokenHandlerWrapper handler = new GetTokenHandlerWrapper(success, error);
                    handler.invoker = Invoker;
                    handler.services = services;
                    Invoker.InvokeServiceAsync("product/token/get", args, null, handler.Complete, null);
                }
            }
            catch (Exception e)
            {
                throw Invoker.WrapServiceException(e);
            }
            return null;
        }

        /// <summary>
        /// The user is passed in explicitly and not taken from services.CurrentUser, so a token can
        /// be activated for an account other than the signed-in one.
        /// </summary>
        public void ActivateToken(string token, CobraUser user)
        {
            ActivateToken(token, user, true, null, null);
        }

        public void ActivateTokenAsync(string token, CobraUser user, ActivateTokenSuccessHandler success, ActivateTokenErrorHandler error)
        {
            ActivateToken(token, user, false, success, error);
        }

        /// <summary>
        /// The sync path sends the request and treats a normal return as success. The public
        /// wrappers ignore this method's return value.
        /// </summary>
        private CobraToken ActivateToken(string token, CobraUser user, bool sync, ActivateTokenSuccessHandler success, ActivateTokenErrorHandler error)
        {
            try
            {
                Dictionary<string, string> args = GetDefaultArgs();

                // user is dereferenced without a check, so a null user ends up as a wrapped
                // NullReferenceException thrown to the caller. In the async form this happens
                // before any handler runs.
                args.Add("user-key", user.Key);
                args.Add("code", token);

                if (sync)
                {
                    // The response bytes are discarded. Only an exception from InvokeService marks
                    // failure.
                    Invoker.InvokeService("product/token/activate", args);
                }
                else
                {
                    checkHandlerNotNull("success", success);
                    checkHandlerNotNull("error", error);
                    ActivateTokenHandlerWrapper handler = new ActivateTokenHandlerWrapper(success, error);
                    handler.invoker = Invoker;
                    handler.services = services;
                    Invoker.InvokeServiceAsync("product/token/activate", args, null, handler.Complete, null);
                }
            }
            catch (Exception e)
            {
                throw Invoker.WrapServiceException(e);
            }
            return null;
        }

        /// <summary>
        /// Overload without filters. It passes null for user, locale, language and extra, so only
        /// the default arguments are sent.
        /// </summary>
        public List<CobraCampaign> GetCampaigns()
        {
            return GetCampaigns(null, null, null, null, true, null, null);
        }

        public void GetCampaignsAsync(GetCampaignsSuccessHandler success, GetCampaignsErrorHandler error)
        {
            GetCampaigns(null, null, null, null, false, success, error);
        }

        /// <summary>
        /// Takes the user as a parameter instead of reading services.CurrentUser. Any null argument
        /// is left out of the request rather than sent empty.
        /// </summary>
        public List<CobraCampaign> GetCampaigns(CobraUser user, string locale, string language, string extra)
        {
            return GetCampaigns(user, locale, language, extra, true, null, null);
        }

        public void GetCampaignsAsync(CobraUser user, string locale, string language, string extra, GetCampaignsSuccessHandler success, GetCampaignsErrorHandler error)
        {
            GetCampaigns(user, locale, language, extra, false, success, error);
        }

        /// <summary>
        /// Shared body for all four campaign-list overloads. Each filter is added under its own key
        /// only when non-null.
        /// </summary>
        private List<CobraCampaign> GetCampaigns(CobraUser user, string locale, string language, string extra, bool sync, GetCampaignsSuccessHandler success, GetCampaignsErrorHandler error)
        {
            try
            {
                Dictionary<string, string> args = GetDefaultArgs();

                // Unlike GetCatalogs, this method never falls back to services.CurrentUser. With
                // user null, no user-key is sent even when someone is signed in.
                if (user != null)
                {
                    args.Add("user-key", user.Key);
                }
                if (locale != null)
                {
                    args.Add("locale", locale);
                }
                if (language != null)
                {
                    args.Add("language", language);
                }
                if (extra != null)
                {
                    args.Add("extra", extra);
                }
                if (sync)
                {
                    byte[] response = Invoker.InvokeService("product/campaign/list", args);
                    return CobraCampaign.ParseListFromXml(byteArrayToXml(response));
                }
                else
                {
                    checkHandlerNotNull("success", success);
                    checkHandlerNotNull("error", error);
                    GetCampaignsHandlerWrapper handler = new GetCampaignsHandlerWrapper(success, error);
                    handler.invoker = Invoker;
                    handler.services = services;
                    Invoker.InvokeServiceAsync("product/campaign/list", args, null, handler.Complete, null);
                }
            }
            catch (Exception e)
            {
                throw Invoker.WrapServiceException(e);
            }
            return null;
        }

        /// <summary>
        /// Returns the single campaign for campaignKey, or null when the reply does not hold
        /// exactly one.
        /// </summary>
        public CobraCampaign GetCampaign(string campaignKey)
        {
            return GetCampaign(campaignKey, true, null, null);
        }

        public void GetCampaignAsync(string campaignKey, GetCampaignSuccessHandler success, GetCampaignErrorHandler error)
        {
            GetCampaign(campaignKey, false, success, error);
        }

        /// <summary>
        /// Sends to the campaign/get endpoint and parses a list, then applies the same exactly-one
        /// rule as GetCatalog.
        /// </summary>
        private CobraCampaign GetCampaign(string campaignKey, bool sync, GetCampaignSuccessHandler success, GetCampaignErrorHandler error)
        {
            try
            {
                Dictionary<string, string> args = GetDefaultArgs();
                // Reads CurrentUser without a null check, so this call requires a signed-in user.
                // Without one, the NullReferenceException is wrapped and thrown, and in async mode
                // that happens before any handler is checked.
                args.Add("user-key", services.CurrentUser.Key);
                args.Add("campaign-key", campaignKey);

                if (sync)
                {
                    byte[] response = Invoker.InvokeService("product/campaign/get", args);
                    List<CobraCampaign> campaignList = CobraCampaign.ParseListFromXml(byteArrayToXml(response));
                    // For example, an empty reply list yields null, and a single entry is returned
                    // as it is.
                    if (campaignList.Count == 1)
                    {
                        return campaignList[0];
                    }
                }
                else
                {
                    checkHandlerNotNull("success", success);
                    checkHandlerNotNull("error", error);
                    GetCampaignHandlerWrapper handler = new GetCampaignHandlerWrapper(success, error);
                    handler.invoker = Invoker;
                    handler.services = services;
                    Invoker.InvokeServiceAsync("product/campaign/get", args, null, handler.Complete, null);
                }
            }
            catch (Exception e)
            {
                throw Invoker.WrapServiceException(e);
            }
            return null;
        }

        /// <summary>
        /// Takes the user as a raw key string, unlike the campaign methods, which take a CobraUser.
        /// </summary>
        public List<CobraTheme> GetThemes(string userKey, string locale, string language, string extra, string campaign)
        {
            return GetThemes(userKey, locale, language, extra, campaign, true, null, null);
        }

        public void GetThemesAsync(string userKey, string locale, string language, string extra, string campaign, GetThemesSuccessHandler success, GetThemesErrorHandler error)
        {
            GetThemes(userKey, locale, language, extra, campaign, false, success, error);
        }

        /// <summary>
        /// Checks each optional text filter against a length limit before adding it. The limits are
        /// 10 for locale and language, 50 for extra and 40 for the campaign key.
        /// </summary>
        private List<CobraTheme> GetThemes(string userKey, string locale, string language, string extra, string campaign, bool sync, GetThemesSuccessHandler success, GetThemesErrorHandler error)
        {
            try
            {
                Dictionary<string, string> args = GetDefaultArgs();
                // A null userKey leaves out user-key; it is not replaced by the current user.
                if (userKey != null)
                {
                    args.Add("user-key", userKey);
                }
                if (locale != null)
                {
                    // The length check runs before Add. For example, an 11-character locale
                    // reaches checkParamLength with limit 10 before anything is added or sent, and
                    // whatever that check raises passes through the catch.
                    checkParamLength("locale", locale, 10);
                    args.Add("locale", locale);
                }
                if (language != null)
                {
                    checkParamLength("language", language, 10);
                    args.Add("language", language);
                }
                if (extra != null)
                {
                    checkParamLength("extra", extra, 50);
                    args.Add("extra", extra);
                }
                if (campaign != null)
                {
                    // The parameter named campaign is sent under the key "campaign-key", the same
                    // key the campaign calls use.
                    checkParamLength("campaign", campaign, 40);
                    args.Add("campaign-key", campaign);
                }
                if (sync)
                {
                    byte[] response = Invoker.InvokeService("product/theme/list", args);
                    return CobraTheme.ParseListFromXml(byteArrayToXml(response));
                }
                else
                {
                    checkHandlerNotNull("success", success);
                    checkHandlerNotNull("error", error);
                    GetThemesHandlerWrapper handler = new GetThemesHandlerWrapper(success, error);
                    handler.invoker = Invoker;
                    handler.services = services;
                    Invoker.InvokeServiceAsync("product/theme/list", args, null, handler.Complete, null);
                }
            }
            catch (Exception e)
            {
                throw Invoker.WrapServiceException(e);
            }
            return null;
        }

        /// <summary>
        /// Sends an unlock for a campaign at the given cost. The type argument is accepted but not
        /// added to the request.
        /// </summary>
        public void UnlockCampaign(string campaignKey, CobraUser user, string type, int cost)
        {
            UnlockCampaign(campaignKey, user, type, cost, true, null, null);
        }

        public void UnlockCampaignAsync(string campaignKey, CobraUser user, string type, int cost, UnlockCampaignSuccessHandler success, UnlockCampaignErrorHandler error)
        {
            UnlockCampaign(campaignKey, user, type, cost, false, success, error);
        }

        /// <summary>
        /// Only user-key, campaign-key and cost are sent. As with activation, success is the
        /// absence of an exception, and the reply is not parsed.
        /// </summary>
        private CobraToken UnlockCampaign(string campaignKey, CobraUser user, string type, int cost, bool sync, UnlockCampaignSuccessHandler success, UnlockCampaignErrorHandler error)
        {
            try
            {
                Dictionary<string, string> args = GetDefaultArgs();

                args.Add("user-key", user.Key);
                args.Add("campaign-key", campaignKey);
                // Concatenating with string.Empty turns the int into its decimal text. For
                // example, cost 250 becomes "250" and -5 becomes "-5".
                args.Add("cost", cost + string.Empty);

                if (sync)
                {
                    Invoker.InvokeService("product/campaign/unlock", args);
                }
                else
                {
                    checkHandlerNotNull("success", success);
                    checkHandlerNotNull("error", error);
                    UnlockCampaignHandlerWrapper handler = new UnlockCampaignHandlerWrapper(success, error);
                    handler.invoker = Invoker;
                    handler.services = services;
                    Invoker.InvokeServiceAsync("product/campaign/unlock", args, null, handler.Complete, null);
                }
            }
            catch (Exception e)
            {
                throw Invoker.WrapServiceException(e);
            }
            return null;
        }

        /// <summary>
        /// Sends an unlock for a theme within a campaign at the given cost. user must be non-null.
        /// </summary>
        public void UnlockTheme(string themeKey, string campaignKey, CobraUser user, int cost)
        {
            UnlockTheme(themeKey, campaignKey, user, cost, true, null, null);
        }

        public void UnlockThemeAsync(string themeKey, string campaignKey, CobraUser user, int cost, UnlockThemeSuccessHandler success, UnlockThemeErrorHandler error)
        {
            UnlockTheme(themeKey, campaignKey, user, cost, false, success, error);
        }

        /// <summary>
        /// Sends user-key, theme-key, campaign-key and cost. A null themeKey or campaignKey is
        /// still added, with a null value.
        /// </summary>
        private CobraToken UnlockTheme(string themeKey, string campaignKey, CobraUser user, int cost, bool sync, UnlockThemeSuccessHandler success, UnlockThemeErrorHandler error)
        {
            try
            {
                Dictionary<string, string> args = GetDefaultArgs();
                args.Add("user-key", user.Key);
                args.Add("theme-key", themeKey);
                args.Add("campaign-key", campaignKey);
                // Uses the same int-to-text conversion as the campaign unlock: 0 is sent as "0".
                args.Add("cost", cost + string.Empty);
                if (sync)
                {
                    Invoker.InvokeService("product/theme/unlock", args);
                }
                else
                {
                    checkHandlerNotNull("success", success);
                    checkHandlerNotNull("error", error);
                    UnlockThemeHandlerWrapper handler = new UnlockThemeHandlerWrapper(success, error);
                    handler.invoker = Invoker;
                    handler.services = services;
                    Invoker.InvokeServiceAsync("product/theme/unlock", args, null, handler.Complete, null);
                }
            }
            catch (Exception e)
            {
                throw Invoker.WrapServiceException(e);
            }
            return null;
        }
        #endregion

        #region Handlers Wrapper
        /// <summary>
        /// Holds the caller's delegates for one catalog-list request. invoker and services are set
        /// by the caller after construction and must be in place before Complete runs.
        /// </summary>
        private class GetCatalogsHandlerWrapper : ServiceHandlerWrapper
        {
            public GetCatalogsSuccessHandler Success;
            public GetCatalogsErrorHandler Error;
            public GetCatalogsHandlerWrapper(GetCatalogsSuccessHandler success, GetCatalogsErrorHandler error) { Success = success; Error = error; }
            /// <summary>
            /// Completion callback for the upload. It processes and parses the reply on the
            /// callback's thread, then queues the delegate call.
            /// </summary>
            public void Complete(object sender, UploadValuesCompletedEventArgs args)
            {
                try
                {
                    // Reading args.Result rethrows the transfer error when the upload failed or
                    // was cancelled, so network failures land in the outer catch along with
                    // ProcessResponse errors.
                    byte[] response = invoker.ProcessResponse((WebClient)sender, args.Result);
                    List<CobraCatalog> catalog = CobraCatalog.ParseListFromXML(byteArrayToXml(response));
                    // Parsing finishes before the lambda is queued, and the lambda captures the
                    // finished list. A malformed reply therefore never reaches success.
                    Loom.QueueOnMainThread(() =>
                    {
                        try
                        {
                            Success(services, catalog);
                        }
                        catch (Exception e)
                        {
                            Error(services, invoker.WrapServiceException(e));
                        }
                    });
                }
                catch (Exception e)
                {
                    Loom.QueueOnMainThread(() =>
                    {
                        Error(services, invoker.WrapServiceException(e));
                    });
                }
            }
        }

        /// <summary>
        /// Single-catalog counterpart of the list wrapper. It applies the exactly-one rule inside
        /// the queued lambda.
        /// </summary>
        private class GetCatalogHandlerWrapper : ServiceHandlerWrapper
        {
            public GetCatalogSuccessHandler Success;
            public GetCatalogErrorHandler Error;
            public GetCatalogHandlerWrapper(GetCatalogSuccessHandler success, GetCatalogErrorHandler error) { Success = success; Error = error; }
            public void Complete(object sender, UploadValuesCompletedEventArgs args)
            {
                try
                {
                    byte[] response = invoker.ProcessResponse((WebClient)sender, args.Result);
                    List<CobraCatalog> catalogs = CobraCatalog.ParseListFromXML(byteArrayToXml(response));
                    Loom.QueueOnMainThread(() =>
                    {
                        try
                        {
                            CobraCatalog catalog = null;
                            // Unlike the sync GetCatalog, success still runs when the list length
                            // is not one, and it receives null. For example, an empty reply calls
                            // success with a null catalog.
                            if (catalogs.Count == 1)
                            {
                                catalog = catalogs[0];
                            }
                            Success(services, catalog);
                        }
                        catch (Exception e)
                        {
                            Error(services, invoker.WrapServiceException(e));
                        }
                    });
                }
                catch (Exception e)
                {
                    Loom.QueueOnMainThread(() =>
                    {
                        Error(services, invoker.WrapServiceException(e));
                    });
                }
            }
        }

        /// <summary>
        /// Keeps the product id and transaction given at request time, so the callbacks can report
        /// them back without parsing anything from the reply.
        /// </summary>
        private class ProcessPurchaseHandlerWrapper : ServiceHandlerWrapper
        {
            public ProcessPurchaseSuccessHandler Success;
            public ProcessPurchaseErrorHandler Error;
            /// <summary>
            /// productId is passed to error in both catch paths. This holds even when processing
            /// the reply itself failed.
            /// </summary>
            private String productId;
            private CobraTransaction transaction;
            public ProcessPurchaseHandlerWrapper(string productId, CobraTransaction transaction, ProcessPurchaseSuccessHandler success, ProcessPurchaseErrorHandler error)
            {
                Success = success;
                Error = error;
                this.productId = productId;
                this.transaction = transaction;
            }
            public void Complete(object sender, UploadValuesCompletedEventArgs args)
            {
                try
                {
                    // The processed reply is discarded. Reaching the next line without an
                    // exception is what counts as a successful purchase.
                    invoker.ProcessResponse((WebClient)sender, args.Result);
                    Loom.QueueOnMainThread(() =>
                    {
                        try
                        {
                            Success(services, productId, transaction);
                        }
                        catch (Exception e)
                        {
                            Error(services, invoker.WrapServiceException(e), productId);
                        }
                    });

                }
                catch (Exception e)
                {
                    Loom.QueueOnMainThread(() =>
                    {
                        Error(services, invoker.WrapServiceException(e), productId);
                    });
                }
            }
        }

        /// <summary>
        /// Wrapper for token lookups. It parses one CobraToken, not a list.
        /// </summary>
        private class GetTokenHandlerWrapper : ServiceHandlerWrapper
        {
            public GetTokenSuccessHandler Success;
            public GetTokenErrorHandler Error;
            public GetTokenHandlerWrapper(GetTokenSuccessHandler success, GetTokenErrorHandler error)
            {
                Success = success;
                Error = error;
            }
            public void Complete(object sender, UploadValuesCompletedEventArgs args)
            {
                try
                {
                    byte[] response = invoker.ProcessResponse((WebClient)sender, args.Result);
                    // Parsing happens before queueing, so a reply that CobraToken.ParseFromXML
                    // rejects goes to the outer catch and then to error.
                    CobraToken reward = CobraToken.ParseFromXML(byteArrayToXml(response));
                    Loom.QueueOnMainThread(() =>
                    {
                        try
                        {
                            Success(services, reward);
                        }
                        catch (Exception e)
                        {
                            Error(services, invoker.WrapServiceException(e));
                        }
                    });
                }
                catch (Exception e)
                {
                    Loom.QueueOnMainThread(() =>
                    {
                        Error(services, invoker.WrapServiceException(e));
                    });
                }
            }
        }

        /// <summary>
        /// Wrapper for token activation. It has no payload to parse, so only response processing
        /// can fail before success is queued.
        /// </summary>
        private class ActivateTokenHandlerWrapper : ServiceHandlerWrapper
        {
            public ActivateTokenSuccessHandler Success;
            public ActivateTokenErrorHandler Error;
            public ActivateTokenHandlerWrapper(ActivateTokenSuccessHandler success, ActivateTokenErrorHandler error)
            {
                Success = success;
                Error = error;
            }
            public void Complete(object sender, UploadValuesCompletedEventArgs args)
            {
                try
                {
                    // The return value is ignored. ProcessResponse is still called, because any
                    // failure it raises is what routes the outcome to error instead of success.
                    invoker.ProcessResponse((WebClient)sender, args.Result);
                    Loom.QueueOnMainThread(() =>
                    {
                        try
                        {
                            Success(services);
                        }
                        catch (Exception e)
                        {
                            Error(services, invoker.WrapServiceException(e));
                        }
                    });

                }
                catch (Exception e)
                {
                    Loom.QueueOnMainThread(() =>
                    {
                        Error(services, invoker.WrapServiceException(e));
                    });
                }
            }
        }

        /// <summary>
        /// Wrapper for campaign lists. The parsed list, which may be empty, goes to success
        /// unchanged.
        /// </summary>
        private class GetCampaignsHandlerWrapper : ServiceHandlerWrapper
        {
            public GetCampaignsSuccessHandler Success;
            public GetCampaignsErrorHandler Error;
            public GetCampaignsHandlerWrapper(GetCampaignsSuccessHandler success, GetCampaignsErrorHandler error) { Success = success; Error = error; }
            public void Complete(object sender, UploadValuesCompletedEventArgs args)
            {
                try
                {
                    byte[] response = invoker.ProcessResponse((WebClient)sender, args.Result);
                    List<CobraCampaign> campaigns = CobraCampaign.ParseListFromXml(byteArrayToXml(response));
                    Loom.QueueOnMainThread(() =>
                    {
                        try
                        {
                            Success(services, campaigns);
                        }
                        catch (Exception e)
                        {
                            Error(services, invoker.WrapServiceException(e));
                        }
                    });
                }
                catch (Exception e)
                {
                    Loom.QueueOnMainThread(() =>
                    {
                        Error(services, invoker.WrapServiceException(e));
                    });
                }
            }
        }

        /// <summary>
        /// Wrapper for single-campaign requests. It parses a list and picks one entry on the queued
        /// side.
        /// </summary>
        private class GetCampaignHandlerWrapper : ServiceHandlerWrapper
        {
            public GetCampaignSuccessHandler Success;
            public GetCampaignErrorHandler Error;
            public GetCampaignHandlerWrapper(GetCampaignSuccessHandler success, GetCampaignErrorHandler error) { Success = success; Error = error; }
            public void Complete(object sender, UploadValuesCompletedEventArgs args)
            {
                try
                {
                    byte[] response = invoker.ProcessResponse((WebClient)sender, args.Result);
                    List<CobraCampaign> campaignList = CobraCampaign.ParseListFromXml(byteArrayToXml(response));
                    Loom.QueueOnMainThread(() =>
                    {
                        try
                        {
                            CobraCampaign campaign = null;
                            // Any count other than one leaves campaign null, and success is still
                            // called. For example, a two-entry reply gives success a null
                            // campaign.
                            if (campaignList.Count == 1)
                            {
                                campaign = campaignList[0];
                            }
                            Success(services, campaign);
                        }
                        catch (Exception e)
                        {
                            Error(services, invoker.WrapServiceException(e));
                        }
                    });
                }
                catch (Exception e)
                {
                    Loom.QueueOnMainThread(() =>
                    {
                        Error(services, invoker.WrapServiceException(e));
                    });
                }
            }
        }

        /// <summary>
        /// Wrapper for theme lists. It parses with CobraTheme.ParseListFromXml and passes the list
        /// straight to success.
        /// </summary>
        private class GetThemesHandlerWrapper : ServiceHandlerWrapper
        {
            public GetThemesSuccessHandler Success;
            public GetThemesErrorHandler Error;
            public GetThemesHandlerWrapper(GetThemesSuccessHandler success, GetThemesErrorHandler error) { Success = success; Error = error; }
            public void Complete(object sender, UploadValuesCompletedEventArgs args)
            {
                try
                {
                    byte[] response = invoker.ProcessResponse((WebClient)sender, args.Result);
                    List<CobraTheme> themes = CobraTheme.ParseListFromXml(byteArrayToXml(response));
                    Loom.QueueOnMainThread(() =>
                    {
                        try
                        {
                            Success(services, themes);
                        }
                        catch (Exception e)
                        {
                            Error(services, invoker.WrapServiceException(e));
                        }
                    });
                }
                catch (Exception e)
                {
                    Loom.QueueOnMainThread(() =>
                    {
                        Error(services, invoker.WrapServiceException(e));
                    });
                }
            }
        }

        /// <summary>
        /// Wrapper for campaign unlocks. Success receives only Services, so a caller that needs to
        /// know which campaign was unlocked must track that itself.
        /// </summary>
        private class UnlockCampaignHandlerWrapper : ServiceHandlerWrapper
        {
            public UnlockCampaignSuccessHandler Success;
            public UnlockCampaignErrorHandler Error;
            public UnlockCampaignHandlerWrapper(UnlockCampaignSuccessHandler success, UnlockCampaignErrorHandler error)
            {
                Success = success;
                Error = error;
            }
            public void Complete(object sender, UploadValuesCompletedEventArgs args)
            {
                try
                {
                    invoker.ProcessResponse((WebClient)sender, args.Result);
                    Loom.QueueOnMainThread(() =>
                    {
                        try
                        {
                            Success(services);
                        }
                        catch (Exception e)
                        {
                            Error(services, invoker.WrapServiceException(e));
                        }
                    });
                }
                catch (Exception e)
                {
                    Loom.QueueOnMainThread(() =>
                    {
                        Error(services, invoker.WrapServiceException(e));
                    });
                }
            }
        }

        /// <summary>
        /// Wrapper for theme unlocks. It has the same shape as the campaign-unlock wrapper:
        /// response processing failure, or an exception from success, leads to the error delegate.
        /// </summary>
        private class UnlockThemeHandlerWrapper : ServiceHandlerWrapper
        {
            public UnlockThemeSuccessHandler Success;
            public UnlockThemeErrorHandler Error;
            public UnlockThemeHandlerWrapper(UnlockThemeSuccessHandler success, UnlockThemeErrorHandler error) { Success = success; Error = error; }
            public void Complete(object sender, UploadValuesCompletedEventArgs args)
            {
                try
                {
                    invoker.ProcessResponse((WebClient)sender, args.Result);
                    Loom.QueueOnMainThread(() =>
                    {
                        try
                        {
                            Success(services);
                        }
                        catch (Exception e)
                        {
                            Error(services, invoker.WrapServiceException(e));
                        }
                    });
                }
                catch (Exception e)
                {
                    Loom.QueueOnMainThread(() =>
                    {
                        Error(services, invoker.WrapServiceException(e));
                    });
                }
            }

        }
        #endregion
    }
}
