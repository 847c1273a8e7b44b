/*
 * Exception that pairs a ServiceError with optional detail text or an inner exception, and shows
 * the error in its Message.
 */
using System;

namespace JalvaNor.Cobra.Core.Service
{
	public class ServiceException : Exception {
		// FIELDS
		private ServiceError error;
		
		// CONSTRUCTOR
		public ServiceException(ServiceError error) : base(string.Empty) {
			this.error = error;
		}
		public ServiceException(ServiceError error, string message) : base(message) {
			this.error = error;
		}
		public ServiceException(ServiceError error, Exception x) : base(x.Message, x) {
			this.error = error;
		}
		
		// PROPERTIES
		public override String Message {
			get {
				// For example, "[ServiceError: Code=E89827, Message=Service failed] timed out".
				// With the one-argument constructor the base text is empty, and Trim drops the
				// trailing space.
				return string.Format("[{0}] {1}", error, base.Message).Trim();
			}
		}
		
		// GETTER + SETTER
        public ServiceError Error { get { return error; } }
        public string DefaultErrorMessage { get { return error.Message; } }

	}
}
