/*
 * Holds a coin amount and a product id, created directly or parsed from a JSON object with "coins"
 * and "product-id" fields.
 */
using UnityEngine;
using System;

public class BulldogPurchase
{
	private string _productId = null;
	private int _coins = -1;

	public BulldogPurchase(int coins, string productId)
	{
		_coins = coins;
		_productId = productId;
	}

	public static BulldogPurchase ParseFromJSONObject(JSONObject json)
	{
		try
		{
			// The float is cast to int, dropping any fraction; any exception while reading is
			// logged and null is returned, so callers must check for null.
			int coins = (int)json.GetField("coins").f;
			string productId = json.GetField ("product-id").str;
			return new BulldogPurchase(coins, productId);
		}
		catch (Exception e)
		{
			DebugConsole.LogException (e);
		}
		
		return null;
	}

	public string ProductId
	{
		get
		{
			return _productId;
		}
	}

	public int Coins
	{
		get
		{
			return _coins;
		}
	}
}
