/*
 * Sends named service calls to one host as HTTP POSTs and turns the replies into bytes or service
 * errors. SetupServiceUrl builds every URL from the protocol, the host, a fixed protocol version
 * and the service name. Form calls go through MyWebClient and stream uploads go through
 * WebRequestUtils.PostFile. Synchronous replies then pass through ProcessResponse, which unwraps a
 * versioned XML envelope. WrapServiceException turns failures into ServiceException.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Text;
using System.Xml;
using System.Diagnostics;

namespace JalvaNor.Cobra.Core.Service.Impl
{
    // Inside the namespace, so Log is the services' own log and not the global one.
    using JalvaNor.Cobra.Core.Util;

    public class ServiceInvoker
    {
        /// <summary>
        /// Format pattern whose {0} is filled with PROTOCOL_VERSION; a reply root must be in
        /// exactly this namespace for its envelope to be unwrapped.
        /// </summary>
        private const string XML_NAMESPACE = "http://www.vendor.example/ns/cobra/service-response/{0}";

        private const string PROTOCOL_VERSION = "1.0";		

        private string hostName;
        private string protocol;
        public ServiceInvoker(string hostName, string protocol)
        {
            this.hostName = hostName;
            this.protocol = protocol;
        }

        /// <summary>
        /// Creates a complete url. I.e. : http://host:8080/1.0/file/upload
        /// </summary>
        /// <param name="service"> The service you want to call, but without the first parts. e.g.: /file/upload</param>
        /// <returns> a full url of your service</returns>
        public string SetupServiceUrl(string service)
        {
            return string.Format("{0}://{1}/{2}/{3}", protocol, hostName, PROTOCOL_VERSION, service);
        }

        /// <summary>
        /// Posts args as URL-encoded form values and returns the processed reply, leaving out
        /// entries whose value is null. Any failure, including a ServiceException from
        /// ProcessResponse, is logged and rethrown through WrapServiceException.
        /// </summary>
        public virtual byte[] InvokeService(string name, Dictionary<string, string> args)
        {
            try
            {
                StringBuilder sb = null;
                if (Log.Debug)
                {
                    sb = new StringBuilder();
                }

                NameValueCollection anv = new NameValueCollection();
                foreach (string key in args.Keys)
                {
                    if (args[key] != null)
                    {
                        anv.Add(key, args[key]);
                        if (Log.Debug)
                        {
                            sb.Append("&");
                            sb.Append(key);
                            sb.Append("=");
                            sb.Append(args[key]);
                        }
                    }
                }

				MyWebClient c = new MyWebClient();
				c.Encoding = Encoding.UTF8;
				// Uses the system default proxy with the current user's credentials, and sends the
				// same user's credentials to the target server.
				if (WebRequest.DefaultWebProxy != null)
				{
					c.Proxy = WebRequest.DefaultWebProxy;
					c.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
					c.Credentials = CredentialCache.DefaultCredentials;
				}
                if (Log.Debug)
                {
                    // Each arg starts with "&", so the leading "l=l" pair makes the log read as a
                    // query string: args {a=1} log as ".../1.0/name?l=l&a=1", capped at 10000
                    // characters.
                    string msg = SetupServiceUrl(name) + "?l=l" + sb;
                    Log.Info("SEND: " + msg.Substring(0, System.Math.Min(10000, msg.Length)));
                }
				// Blocks until the reply arrives or MyWebClient's timeout elapses.
				byte[] response = c.UploadValues(SetupServiceUrl(name), "POST", anv);

                return ProcessResponse(c, response);
            }
            catch (Exception e)
            {
                Log.Exception(e);
                throw WrapServiceException(e);
            }
        }

		/// <summary>
		/// Starts the same form POST without waiting and returns the client. Unlike the synchronous
		/// overload, it also adds null values. The reply is not passed through ProcessResponse
		/// here; completion and upload errors reach the caller through uvc. Only failures during
		/// setup are wrapped.
		/// </summary>
		public virtual WebClient InvokeServiceAsync(string name, Dictionary<string, string> args,
            UploadProgressChangedEventHandler upc, UploadValuesCompletedEventHandler uvc, object usertoken = null)
		{
			try
			{
				StringBuilder sb = null;
				if (Log.Debug)
				{
					sb = new StringBuilder();
				}
				NameValueCollection anv = new NameValueCollection();
				foreach (String key in args.Keys)
				{
					anv.Add(key, args[key]);
					if (Log.Debug)
					{
						sb.Append("&");
						sb.Append(key);
						sb.Append("=");
						sb.Append(args[key]);
					}
				}
				MyWebClient c = new MyWebClient();
				c.Encoding = Encoding.UTF8;
				if (WebRequest.DefaultWebProxy != null)
				{
					c.Proxy = WebRequest.DefaultWebProxy;
					c.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
					c.Credentials = CredentialCache.DefaultCredentials;
				}
                if (upc != null)
                {
                    c.UploadProgressChanged += upc;
                }
                if (uvc != null)
                {
                    c.UploadValuesCompleted += uvc;
                }
				if (Log.Debug)
				{
					String msg = SetupServiceUrl(name) + "?l=l" + sb;
					Log.Info("SEND: " + msg.Substring(0, System.Math.Min(10000, msg.Length)));
				}
				c.UploadValuesAsync(new Uri(SetupServiceUrl(name)), "POST", anv, usertoken);
				return c;
			}
			catch (Exception e)
			{
				throw WrapServiceException(e);
			}
		}

		/// <summary>
		/// The base invoker has no connectivity check to alert, so the flag is not used here.
		/// </summary>
		public virtual WebClient InvokeServiceAsync(string name, Dictionary<string, string> args,
            UploadProgressChangedEventHandler upc, UploadValuesCompletedEventHandler uvc, object usertoken, bool alertForConnectivityCheck)
		{
			return InvokeServiceAsync(name, args, upc, uvc, usertoken);
		}

        /// <summary>
        /// Uploads the stream as one multipart file part named "data-stream", with the data fields
        /// as parts alongside it, then unwraps the reply like a form call.
        /// </summary>
        public virtual byte[] InvokeService(string name, Dictionary<string, string> data, Stream stream)
        {
            try
            {
                NameValueCollection anv = new NameValueCollection();
                foreach (String key in data.Keys)
                {
                    anv.Add(key, data[key]);
                }
                WebResponse response = WebRequestUtils.PostFile(SetupServiceUrl(name), anv, stream, "data-stream.dat", "application/octet-stream", "data-stream", null, null);
                return ProcessResponse(response, 256);
            }
            catch (Exception e)
            {
                throw WrapServiceException(e);
            }
        }

        /// <summary>
        /// Buffers the whole body in memory in chunks of size bytes, then passes the bytes and the
        /// response's content type to the envelope parser.
        /// </summary>
        private byte[] ProcessResponse(WebResponse response, int size)
        {
            using(Stream stream = response.GetResponseStream())
            {
                using(MemoryStream os = new MemoryStream())
                {
                    int read;
                    byte[] buffer = new byte[size];
                    while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        os.Write(buffer, 0, read);
                    }
                    return ProcessResponse(response.ContentType, os.ToArray());
                }
            }
        }

        /// <summary>
        /// The content type is read from the client's response headers, so call this only after
        /// that client's request has completed.
        /// </summary>
        public byte[] ProcessResponse(WebClient client, byte[] response)
        {
            if (response == null)
            {
                throw (new System.Exception("ServiceInvoker:ProcessResponse : response was null / empty! "));
            }
            string type = client.ResponseHeaders["Content-Type"];

            return ProcessResponse(type, response);
        }

        /// <summary>
        /// Unwraps a reply only when its type starts with "text/xml" and its root is
        /// service-response in the versioned namespace; any other reply is returned unchanged. An
        /// exception element becomes a ServiceException with the error found by its code and with
        /// its message. Otherwise the result text is returned as UTF-8 bytes, or null when there is
        /// no result element.
        /// </summary>
        private byte[] ProcessResponse(string type, byte[] response) 
		{
            ServiceError err = ServiceError.SUCCESS;
			string message = null;
			try 
			{
				if(type != null && type.StartsWith("text/xml"))
				{
                    string data = Encoding.UTF8.GetString(response);
                    if (Log.Debug)
                    {
						Log.Info("RECV : " + data.Substring(0, System.Math.Min(10000, data.Length)));
					}
                    XmlDocument xd = new XmlDocument();
                    // Stops the parser from resolving external resources such as DTDs while
                    // loading.
                    xd.XmlResolver = null;
                    xd.LoadXml(data);

					// Get Response
					if(xd.DocumentElement.Name == "service-response" && xd.DocumentElement.NamespaceURI == string.Format(XML_NAMESPACE, PROTOCOL_VERSION))
					{                        
                        XmlNamespaceManager nsmgr = new XmlNamespaceManager(xd.NameTable);
						nsmgr.AddNamespace("x", string.Format(XML_NAMESPACE, PROTOCOL_VERSION));
						XmlNode ex = xd.SelectSingleNode("x:service-response/x:exception", nsmgr);
						if(ex != null)
						{
                            string code = ex.SelectSingleNode("x:code", nsmgr).InnerText;

                            err = ServiceError.ByCode(code);
							message = ex.SelectSingleNode("x:message", nsmgr).InnerText;
						}
						else
						{
							XmlNode res = xd.SelectSingleNode("x:service-response/x:result", nsmgr);
                            if (res == null)
                            {
                                response = null;
                            }
                            else
                            {
                                response = Encoding.UTF8.GetBytes(res.InnerText);
                            }
						}
					}					
				}
			}
			catch(Exception e)
			{
                // Any parse or lookup failure, such as a missing code or message node, is reported
                // as INTERNAL_ERROR.
                throw new ServiceException(ServiceError.INTERNAL_ERROR, e);
			}

			// Thrown outside the try, so the server's own error code is not rewrapped as
			// INTERNAL_ERROR.
			if(err != ServiceError.SUCCESS) 
			{
                throw new ServiceException(err, message);
			}
			return response;
		}

        /// <summary>
        /// A ServiceException passes through unchanged, a WebException becomes SERVICE_FAILED, and
        /// anything else becomes INTERNAL_ERROR.
        /// </summary>
        public ServiceException WrapServiceException(Exception e)
        {
            if (e is ServiceException)
            {
                return (ServiceException) e;
            } else if (e is WebException)
            {
                return new ServiceException(ServiceError.SERVICE_FAILED, e);
            }
            return new ServiceException(ServiceError.INTERNAL_ERROR, e);
        }
    }

	/// <summary>
	/// WebClient that sets Timeout, in milliseconds, on every request it creates. The parameterless
	/// constructor uses 30000, which is 30 seconds.
	/// </summary>
	public class MyWebClient : WebClient
	{
		public MyWebClient() : this(30000)
		{
		}
		public MyWebClient(int timeout){
			Timeout = timeout;
		}
		public int Timeout { get; set; }
		protected override WebRequest GetWebRequest(Uri uri)
		{
			WebRequest lWebRequest = base.GetWebRequest(uri);
			lWebRequest.Timeout = Timeout;
			return lWebRequest;
		}
	}
}
