/*
 * Captures the receipt of a Unity IAP product; receipt stays null when product is null.
 */
using UnityEngine.Purchasing;

namespace JalvaNor.Cobra.Core.Model
{
	public class CobraTransaction
	{
		public string receipt;
		
		public CobraTransaction(Product product)
		{
			if( product != null )
			{
				this.receipt = product.receipt;
			}
		}
	}
}
