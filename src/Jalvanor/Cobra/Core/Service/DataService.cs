/*
 * Sends a string value with a lifetime in seconds to data/datatoken/insert to obtain a token
 * string, and looks tokens up through data/datatoken/get, each either blocking or with callbacks.
 * Public calls funnel into one private method per operation, which builds the request arguments.
 * On the sync path that method invokes the service and parses the reply; on the async path it
 * hands a per-call wrapper to InvokeServiceAsync and returns null. When the upload completes, the
 * wrapper parses the response and passes the caller's Success or Error call to
 * Loom.QueueOnMainThread. Failures on both paths go through Invoker.WrapServiceException.
 */
using System;
using System.Net;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Util;

namespace JalvaNor.Cobra.Core.Service
{
    public class DataService : ServiceBase
    {
        /// <summary>
        /// The data argument of each success handler is the object given to the Async call, passed
        /// back unchanged.
        /// </summary>
        public delegate void GetDatatokenSuccessHandler(Services services, DataToken dataToken, Object data);

        public delegate void GetDatatokenErrorHandler(Services services, ServiceException e);

        public delegate void InsertDatatokenSuccessHandler(Services services, string token, Object data);

        public delegate void InsertDatatokenErrorHandler(Services services, ServiceException e);

        public DataService(Services services) : base(services)
        {
        }

        /// <summary>
        /// Blocks on the service call and returns the token text.
        /// </summary>
        public string InsertDatatoken(string value, int lifetimeInSeconds)
        {
            return InsertDatatoken(value, lifetimeInSeconds, null, true, null, null);
        }

        public void InsertDatatokenAsync(string value, int lifetimeInSeconds, Object data,
            InsertDatatokenSuccessHandler success, InsertDatatokenErrorHandler error)
        {
            InsertDatatoken(value, lifetimeInSeconds, data, false, success, error);
        }

        /// <summary>
        /// The sync flag picks the path. Validation and argument building sit inside the try, so
        /// problems found before the request, such as a missing handler, are thrown to the caller
        /// rather than passed to error. services.CurrentUser must be set, because its Key is read
        /// unconditionally.
        /// </summary>
        private string InsertDatatoken(string value, int lifetimeInSeconds, Object data,
            bool sync, InsertDatatokenSuccessHandler success,
            InsertDatatokenErrorHandler error)
        {
            try
            {
                checkParamNotNull("value", value);
                var arguments = GetDefaultArgs();
                arguments.Add("user-key", services.CurrentUser.Key);
                arguments.Add("value", value);
                // The lifetime is sent as decimal text, so 300 becomes "300".
                arguments.Add("lifetime", lifetimeInSeconds + String.Empty);

                if (sync)
                {
                    var response = Invoker.InvokeService("data/datatoken/insert", arguments);
                    return ParseInsertTokenResult(response);
                }
                else
                {
                    checkHandlerNotNull("success", success);
                    checkHandlerNotNull("error", error);
                    var wrapper = new InsertDatatokenHandlerWrapper(data, success, error);
                    // invoker and services must be set before InvokeServiceAsync starts, because
                    // Complete reads both.
                    wrapper.invoker = Invoker;
                    wrapper.services = services;
                    Invoker.InvokeServiceAsync("data/datatoken/insert", arguments, null,
                        wrapper.Complete, null);
                    return null;
                }
            }
            catch (Exception e)
            {
                throw Invoker.WrapServiceException(e);
            }
        }

        private class InsertDatatokenHandlerWrapper : ServiceHandlerWrapper
        {
            public InsertDatatokenSuccessHandler Success;

            public InsertDatatokenErrorHandler Error;

            private Object data;

            public InsertDatatokenHandlerWrapper(Object data, InsertDatatokenSuccessHandler success,
                InsertDatatokenErrorHandler error)
            {
                Success = success;
                Error = error;
                this.data = data;
            }

            /// <summary>
            /// Runs when the upload finishes. Reading args.Result rethrows a failed or cancelled
            /// upload, and the outer catch routes that to Error. Parsing happens here, before
            /// queuing, so only the handler calls are handed to Loom.
            /// </summary>
            public void Complete(object sender, UploadValuesCompletedEventArgs args)
            {
                try
                {
                    var response = invoker.ProcessResponse((WebClient) sender, args.Result);
                    var token = ParseInsertTokenResult(response);
                    Loom.QueueOnMainThread(delegate
                        {
                            // An exception thrown by the caller's Success handler is passed to
                            // Error instead of escaping.
                            try
                            {
                                Success(services, token, data);
                            }
                            catch (Exception e)
                            {
                                Error(services, invoker.WrapServiceException(e));
                            }
                        }
                    );
                }
                catch (Exception e)
                {
                    Loom.QueueOnMainThread(() => Error(services, invoker.WrapServiceException(e)));
                }
            }
        }


        /// <summary>
        /// The token is the text content of the reply's root element.
        /// </summary>
        private static string ParseInsertTokenResult(byte[] response)
        {
            var result = byteArrayToXml(response).DocumentElement;
            return result.InnerText;
        }


        public DataToken GetDatatoken(string token)
        {
            return GetDatatoken(token, null, true, null, null);
        }

        public void GetDatatokenAsync(string token, Object data,
            GetDatatokenSuccessHandler success, GetDatatokenErrorHandler error)
        {
            GetDatatoken(token, data, false, success, error);
        }

        private DataToken GetDatatoken(string token, Object data, bool sync,
            GetDatatokenSuccessHandler success,
            GetDatatokenErrorHandler error)
        {
            try
            {
                checkParamNotNull("token", token);
                var arguments = GetDefaultArgs();

                // Unlike insert, a lookup works without a current user, and user-key is sent only
                // when one exists.
                if (services.CurrentUser != null)
                {
                    arguments.Add("user-key", services.CurrentUser.Key);
                }

                arguments.Add("datatoken-key", token);

                if (sync)
                {
                    var response = Invoker.InvokeService("data/datatoken/get", arguments);
                    return DataToken.ParseFromXml(byteArrayToXml(response));
                }
                else
                {
                    checkHandlerNotNull("success", success);
                    checkHandlerNotNull("error", error);
                    var wrapper = new GetDatatokenHandlerWrapper(data, success, error);
                    wrapper.invoker = Invoker;
                    wrapper.services = services;
                    Invoker.InvokeServiceAsync("data/datatoken/get", arguments, null,
                        wrapper.Complete, null);
                    return null;
                }
            }
            catch (Exception e)
            {
                throw Invoker.WrapServiceException(e);
            }
        }

        private class GetDatatokenHandlerWrapper : ServiceHandlerWrapper
        {
            public GetDatatokenSuccessHandler Success;

            public GetDatatokenErrorHandler Error;

            private Object data;

            public GetDatatokenHandlerWrapper(Object data, GetDatatokenSuccessHandler success,
                GetDatatokenErrorHandler error)
            {
                Success = success;
                Error = error;
                this.data = data;
            }

            public void Complete(object sender, UploadValuesCompletedEventArgs args)
            {
                try
                {
                    var response = invoker.ProcessResponse((WebClient) sender, args.Result);
                    // Uses the same XML conversion as the sync path, so both paths deliver tokens
                    // parsed the same way.
                    var token = DataToken.ParseFromXml(byteArrayToXml(response));
                    Loom.QueueOnMainThread(delegate
                        {
                            try
                            {
                                Success(services, token, data);
                            }
                            catch (Exception e)
                            {
                                Error(services, invoker.WrapServiceException(e));
                            }
                        }
                    );
                }
                catch (Exception e)
                {
                    Loom.QueueOnMainThread(() => Error(services, invoker.WrapServiceException(e)));
                }
            }
        }
    }
}
