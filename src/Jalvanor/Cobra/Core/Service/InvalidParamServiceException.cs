/*
 * Exception for a rejected argument that records which field failed and why.
 */
using System;

namespace JalvaNor.Cobra.Core.Service
{
	public class InvalidParamServiceException : ServiceException {
		// FIELDS
		private string message;
		private string field;

		// CONSTRUCTOR
		public InvalidParamServiceException(string field, string message) : base(ServiceError.INVALID_PARAMETER) {
			this.field = field;
			this.message = message;
		}
		
		// GETTER + SETTER
        public string Field { get { return field; } }
        
		
		// PROPERTIES
		public override String Message {
			get {
				// Prefixes the base text. For example, the null check on hostname gives
				// "[ServiceError: Code=E00001, Message=Invalid parameter] (field=hostname,
				// hostname cannot be null)".
				return string.Format("{0} (field={1}, {2})", base.Message, field, message);
			}
		}
	}
}
