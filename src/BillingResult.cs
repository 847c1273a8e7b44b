/*
 * Holds a billing call's outcome: response code, message and an optional purchase, left null by
 * the two-argument constructor.
 */
using UnityEngine;

public class BillingResult {

	private int _response;
	private string _message;
	private GooglePurchaseTemplate _purchase;

	public BillingResult(int code, string msg, GooglePurchaseTemplate p) : this(code, msg) {

		_purchase = p;
	}

	public BillingResult(int code, string msg) {

		_response = code;
		_message = msg;
	}
	
	public GooglePurchaseTemplate purchase
   {
		get {
				return _purchase;
		}
	}

	public int response
	{
		get {
			return _response;
		}
	}

	public string message
	{
		get {
			return _message;
		}
	}

	public bool isSuccess
	{
		get {
			// Only code 0 is success; every other value, negative included, is failure.
			return _response == 0;
		}
	}
	
	public bool isFailure
	{
		get {
			return !isSuccess;
		}
	}
}
