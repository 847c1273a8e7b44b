/*
 * A store button for one coin pack: it shows the pack's price and coin count, picks an icon by
 * coin amount, and raises OnBuyClick with the product id when clicked. While enabled it listens
 * for IAPManager initialization, then replaces the price with the product's localized price and
 * enables the button only if the product can be bought.
 */
using System.Globalization;
using UnityEngine.Purchasing;
using UnityEngine; 
using UnityEngine.UI;
using Jalvanor.Thylacine.Commons.Util;
using JalvaNor.Cobra.Core.Manager;

/**
 * Item displayed in the store, when a user clicks it, the coins will be bought.
 */
[RequireComponent (typeof(Button))]
public class StoreItemView : MonoBehaviour {

    public delegate void BuyHandler(string productId, float price);
    public event BuyHandler OnBuyClick;


    float _coins;
    string _productId = string.Empty;
    string _title = string.Empty;
    string _description = string.Empty;
    string _price = string.Empty;

    /**
     * Displays the price and coin amounts.
     *
     */
    public LocalizedUIText priceText;
    public LocalizedUIText coinsText;
    public Image iconImage;

    [Header("Icon tiers")]
    public Sprite _tier1Icon;
	public Sprite _tier2Icon;
	public Sprite _tier3Icon;
	public Sprite _tier4Icon;
	public Sprite _tier5Icon;
	public Sprite _tier6Icon;
	public Sprite _tier7Icon;
	public Sprite _tier8Icon;
	public Sprite _tier9Icon;

    private void Awake ()
    {
        // Running the setters once applies the serialized defaults to the UI; with nothing set,
        // the price text gets an empty key and the coins show 0 with the lowest icon.
        Price = _price;
        Coins = _coins;
    }

    private void OnEnable ()
    {
        GetComponent<Button>().onClick.AddListener(HandleOnClick);
        // The completion handler is subscribed before Initialize is called, so a completion raised
        // during that call is not missed.
        IAPManager.Instance.OnInitializeCompleteEvent += IAPManager_Instance_OnInitializeCompleteEvent;

        IAPManager.Instance.Initialize();
    }

    private void OnDisable ()
    {
        GetComponent<Button>().onClick.RemoveListener(HandleOnClick);
        IAPManager.Instance.OnInitializeCompleteEvent -= IAPManager_Instance_OnInitializeCompleteEvent;
    }

    public void HandleOnClick()
    {
        // Clicks with an empty product id are logged and not forwarded.
        if (_productId.IsNotNullOrEmpty ())
        {
            if (OnBuyClick != null)
            {
                OnBuyClick (_productId, _coins);
            }
        }
        else
        {
            DebugConsole.LogError("In-App purchase failed :: Product ID is null or empty.");
        }
    }

    void IAPManager_Instance_OnInitializeCompleteEvent ()
    {
        Product product = IAPManager.Instance.GetProduct(ProductId);
        // An unknown product leaves the current price and button state untouched.
        if (product != null)
        {
            Price = product.metadata.localizedPriceString;
            GetComponent<Button> ().interactable = product.availableToPurchase;
        }
    }

    #region Properties

    public string ProductId
    {
        get { return _productId; }
        set
        {
            _productId= value;
        }
    }

    public string Title
    {
        get { return _title; }
        set { _title = value; }
    }

    public string Description
    {
        get { return _description; }
        set { _description = value; }
    }

    public string Price
    {
        get { return _price; }
        set
        { 
            _price = value;
            if(priceText != null)
            {
                // The price string itself is used as the text's key.
                priceText.Key = _price;
            }
        }
    }

    public float Coins
    {
        get { return _coins; }
        set 
        { 
            _coins = value;
			// Thresholds are upper bounds checked in order: 1500 coins is below 2000 and gets tier
			// 3, while exactly 2500 falls through to tier 5; iconImage must be assigned or this
			// throws.
			if(_coins < 500){
				iconImage.sprite = _tier1Icon;
			}else if(_coins < 1000){
				iconImage.sprite = _tier2Icon;
			}else if(_coins < 2000){
				iconImage.sprite = _tier3Icon;
			}else if(_coins < 2500){
				iconImage.sprite = _tier4Icon;
			}else if(_coins < 5000){
				iconImage.sprite = _tier5Icon;
			}else if(_coins < 10000){
				iconImage.sprite = _tier6Icon;
			}else if(_coins < 20000){
				iconImage.sprite = _tier7Icon;
			}else if(_coins < 50000){
				iconImage.sprite = _tier8Icon;
			}else{
				iconImage.sprite = _tier9Icon;
			}
            // Zero decimals and a space group separator turn 12500 into "12 500".
            NumberFormatInfo info = new NumberFormatInfo();
            info.NumberDecimalDigits = 0;
            info.NumberGroupSeparator = " ";
            if(coinsText != null)
            {
                coinsText.Args = new string[]{_coins.ToString("N", info)};
            }
        }
    }
    #endregion Properties
}
