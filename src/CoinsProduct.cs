using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Serializable product entry tying a product id and coin count to an optional tile view.
/// </summary>
[Serializable]
public class CoinsProduct
{
    [SerializeField]
    private string productId;
    [SerializeField]
    private StoreItemView view;
    [SerializeField]
    private int coins;

    public string Price = string.Empty;

    public CoinsProduct(string productId, StoreItemView view, int coins)
    {
        this.productId = productId;
        this.view = view;
        this.coins = coins;

        // Pushes the initial values to the view at once; with a null view this does nothing.
        Update();
    }

    /// <summary>
    /// Copies id, price text and coins to the view; call again after changing Price, since the
    /// setters do not update the view.
    /// </summary>
    public void Update()
    {
        if (view != null)
        {
            view.ProductId = ProductId;
            view.Price = Price;
            view.Coins = Coins;
        }
    }

    /// <summary>
    /// Gets or sets the product identifier.
    /// </summary>
    /// <value>The product identifier.</value>
    public string ProductId
    {
        get
        {
            return productId;
        }
        set
        {
            productId = value;
        }
    }

    /// <summary>
    /// Gets the view.
    /// </summary>
    /// <value>The view.</value>
    public StoreItemView View
    {
        get
        {
            return view;
        }
    }

    /// <summary>
    /// Gets or sets the coins.
    /// </summary>
    /// <value>The coins.</value>
    public int Coins
    {
        get
        {
            return coins;
        }
        set
        {
            coins = value;
        }
    }

}
