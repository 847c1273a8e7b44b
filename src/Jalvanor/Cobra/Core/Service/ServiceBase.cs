/*
 * Base class for the feature services. It keeps the shared Services object, reaches the invoker
 * through it and builds the default request arguments from its keys. It also offers static
 * argument checks that throw InvalidParamServiceException, and byteArrayToXml, which turns a reply
 * body into an XmlDocument for parsing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using JalvaNor.Cobra.Core.Service.Impl;

namespace JalvaNor.Cobra.Core.Service
{
	public class ServiceBase  {
		protected Services services = null;
		
		public ServiceBase() {
		}
	
		public ServiceBase(Services services) {
			this.services = services;
		}
		
		/// <summary>
		/// Needs the constructor that takes Services, because with the parameterless one services
		/// is null and reading this throws NullReferenceException. Services overrides it to return
		/// its own invoker.
		/// </summary>
		public virtual ServiceInvoker Invoker {
			get {
				return services.Invoker;
			}
		}
		
		protected Dictionary<string, string> GetDefaultArgs(){
			Dictionary<string, string> args = new Dictionary<string, string>();
			args.Add("application-key",services.applicationKey);
			args.Add("application-version",services.applicationVersion);
			args.Add("installation-key",services.installationKey);
			// The local offset in minutes as text, read at call time; for example "60" for UTC+1
			// or "-300" for UTC-5.
			args.Add("utc-offset", System.TimeZone.CurrentTimeZone.GetUtcOffset(System.DateTime.Now).TotalMinutes + string.Empty);
			return args;
		}
		
		public static void checkHandlerNotNull(string field, object handler) {
			if (handler == null) {
				ServiceBase.handleNullParam(field);
			}
		}
		
		public static void checkParamNotNull(string field, string value) {
			ServiceBase.checkParam(field, value, -1, false);
		}
		
		public static void checkParamLength(string field, string value, int maxLength) {
			ServiceBase.checkParam(field, value, maxLength, true);
		}
		
		/// <summary>
		/// A maxLength of -1 turns off the length check, and canBeNull true lets null through. For
		/// example, checkParamLength("locale", "en-GB-oxford", 10) throws because 12 &gt; 10, while
		/// a null value passes.
		/// </summary>
		public static void checkParam(string field, string value, int maxLength, bool canBeNull) {
			if(!canBeNull && value == null) {
				ServiceBase.handleNullParam(field);
			}

			if(maxLength != -1 && value != null && value.Length > maxLength) {
				ServiceBase.handleMaxLengthExceededParam(field, maxLength);
			}
		}
	
		public static void handleNullParam(string field) {
			throw new InvalidParamServiceException(field, field + " cannot be null");
		}
	
		public static void handleMaxLengthExceededParam(string field, int maxLength) {
			throw new InvalidParamServiceException(field, "max character length (" + maxLength + ") exceeded for " + field);
		}
		
		protected void addDataToDictionary(Dictionary<string, string> dataDic, Dictionary<string, string> dic) {
			if(dataDic == null || dic == null) {
				return;
			}
			
			foreach(string key in dataDic.Keys) {
				if(key != null) {
					// Keys are lower-cased and trimmed. Two keys that become equal this way, or a
					// key already in dic, make Add throw ArgumentException partway through the
					// copy.
					dic.Add(key.ToLower().Trim(), dataDic[key]);
				}
			}
		}

		
		protected static XmlDocument byteArrayToXml(byte[] bytes) {
			XmlDocument xml = new XmlDocument();
			xml.LoadXml(Encoding.UTF8.GetString(bytes, 0, bytes.Length));
			return xml;
		}
		
		public class ServiceHandlerWrapper {
			// FIELDS
			public ServiceInvoker invoker;
			public Services services;
		}
	}
}
