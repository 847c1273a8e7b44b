/*
 * Builds the coin store scene. Start subscribes to the in-app purchase manager's events, sets it
 * to production mode with the app's services and simulation flag, creates one item view per
 * purchase entry of the active theme, and loads the user's coin total. A buy click starts one
 * purchase at a time, and the completed or failed callback clears the guard. After a completed
 * purchase it credits coins itself when purchases are simulated, refreshes the total, and then may
 * follow a pending invitation or the return target stored in the static field.
 */
using JalvaNor.Cobra.Core.Service;
using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.Util;
using UnityEngine;

public class StoreView : BaseScene
{
    /// <summary>
    /// Static, so other code can set it before the store opens: "previous" returns to the prior
    /// scene and any other non-null value is loaded as a scene name; it is cleared once used.
    /// </summary>
    public static string ReturnToSceneAfterPurchase;

    /// <summary>
    /// Holds the clicked item's price cast to int, and in simulated mode that amount is credited as
    /// coins; it is -1 until the first buy click.
    /// </summary>
    public static int SimulateCoinsAmount = -1;

    [Header("Store fields")]
    public StoreItemView _iapViewPrefab;
    public RectTransform _iapGrid;
    public UIPriceView totalCoins;

    private bool _isBuying;

    public System.Collections.Generic.List<CoinsProduct> productList = new System.Collections.Generic.List<CoinsProduct>();
    private System.Collections.Generic.List<StoreItemView> _storeItemViews = new System.Collections.Generic.List<StoreItemView>();

    protected override void Start()
    {
        base.Start();

        JalvaNor.Cobra.Core.Manager.IAPManager.Instance.OnInitializeCompleteEvent += IAPManager_Instance_OnInitializeCompleteEvent;
        JalvaNor.Cobra.Core.Manager.IAPManager.Instance.OnInitializedFailedEvent += IAPManager_Instance_OnInitializedFailedEvent;
        JalvaNor.Cobra.Core.Manager.IAPManager.Instance.OnPurchaseCompleteEvent += IAPManager_Instance_OnPurchaseCompleteEvent;
        JalvaNor.Cobra.Core.Manager.IAPManager.Instance.OnPurchaseFailedEvent += IAPManager_Instance_OnPurchaseFailedEvent;

        System.Collections.Generic.List<BulldogPurchase> productIdList = new System.Collections.Generic.List<BulldogPurchase>();
        // The newly created list is replaced by the theme's purchase list, so views appear in the
        // theme's order.
        productIdList = ThemeManager.Singleton.ActiveTheme.AndroidPurchases;
        
        JalvaNor.Cobra.Core.Manager.IAPManager.Instance.Mode = JalvaNor.Cobra.Core.Manager.IAPManager.MODE_PRODUCTION;
        JalvaNor.Cobra.Core.Manager.IAPManager.Instance.Services = BulldogAppManager.Singleton.Service.Services;
        JalvaNor.Cobra.Core.Manager.IAPManager.Instance.SimulatePurchases = BulldogAppManager.SimulatePurchases;
        
        foreach (BulldogPurchase productId in productIdList)
        {          
            StoreItemView iapView = Instantiate<StoreItemView>(_iapViewPrefab);
            // SetParent keeps the world transform, so position and scale are reset to sit at the
            // grid's origin with unit scale.
            iapView.transform.SetParent(_iapGrid);
            iapView.transform.localPosition = Vector3.zero;
            iapView.transform.localScale = Vector3.one;
            iapView.ProductId = productId.ProductId;
            iapView.Coins = productId.Coins;
            // Only the product id and coin count come from the entry; title and description stay
            // blank.
            iapView.Title = string.Empty;
            iapView.Description = string.Empty;

            iapView.OnBuyClick += HandleOnBuyClick;

            iapView.gameObject.SetActive(true);

            _storeItemViews.Add(iapView);
        }

        GetTotal();
    }

    private void GetTotal()
    {
        // Resetting to 0 first hides any old total while the request runs, and on error the label
        // stays at 0.
        totalCoins.Price = 0;

        BulldogAppManager.Singleton.GetCoins(delegate (Services services, int value)
        {
            totalCoins.Price = value;
            return;
        }, delegate (Services services, ServiceException e)
        {
            return;
        });
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        
        // Only the purchase events are detached here; the initialize handlers detach themselves
        // when they fire.
        JalvaNor.Cobra.Core.Manager.IAPManager.Instance.OnPurchaseCompleteEvent -= IAPManager_Instance_OnPurchaseCompleteEvent;
        JalvaNor.Cobra.Core.Manager.IAPManager.Instance.OnPurchaseFailedEvent -= IAPManager_Instance_OnPurchaseFailedEvent;

        foreach (StoreItemView iapView in _storeItemViews)
        {
            iapView.OnBuyClick -= HandleOnBuyClick;
        }
    }

    private void IAPManager_Instance_OnInitializeCompleteEvent()
    {
        // One-shot handler: it removes itself on the first completion.
        JalvaNor.Cobra.Core.Manager.IAPManager.Instance.OnInitializeCompleteEvent -= IAPManager_Instance_OnInitializeCompleteEvent;
    }

    private void IAPManager_Instance_OnInitializedFailedEvent(UnityEngine.Purchasing.InitializationFailureReason reason)
    {
        //Unity IAP Initiliazation Failed. 
        JalvaNor.Cobra.Core.Manager.IAPManager.Instance.OnInitializedFailedEvent -= IAPManager_Instance_OnInitializedFailedEvent;

        DebugConsole.LogError("STORE INIT FAILED :: " + reason);
    }

    private void HandleOnBuyClick(string productId, float price)
    {
        // Clicks are ignored while a purchase is pending, so a second click cannot start a
        // parallel purchase.
        if (_isBuying == true)
        {
            return;
        }

        _isBuying = true;

        MonoSingleton<AudioManager>.Instance.ChannelInterface.Play("Sounds/general/button_click");

        // The cast drops the fraction, so a price of 4.99 becomes 4.
        SimulateCoinsAmount = (int)price;
        JalvaNor.Cobra.Core.Manager.IAPManager.Instance.Purchase(productId);
    }

    #region Purchase Callback listeners

    private void IAPManager_Instance_OnPurchaseCompleteEvent(UnityEngine.Purchasing.Product product)
    {
        Debug.Log("StoreView::HandleOnPurchaseComplete");

        _isBuying = false;

        if (JalvaNor.Cobra.Core.Manager.IAPManager.Instance.SimulatePurchases == true)
        {
            StartCoroutine(PlaySoundDelayed());

            // In simulated mode no real coins arrive, so the "coins" user value is changed by the
            // stored amount, and the coin sound plays 0.7 seconds later.
            BulldogAppManager.Singleton.Service.Services.User.ModifyUservalueAsync("coins", SimulateCoinsAmount, "simulate purchase", string.Empty, 
                delegate (Services services) 
                {
                    UIAlertView.Singleton.ShowSimple("Purchased " + SimulateCoinsAmount + " coins.");
                }, 
                delegate (Services services, ServiceException e)
                    {
                        Debug.LogException(e);
                    }
            );
        }

        GetTotal();

        //Check if it's a purchase due to a multiplayer invitation
        if (GameManager.Singleton.DidAcceptInviteButNeedsCoinsFirst == true)
        {
            // The flag is cleared first, so the invitation is handled only once even when it
            // belongs to another user.
            GameManager.Singleton.DidAcceptInviteButNeedsCoinsFirst = false;

            // Joining happens only when the current user is the invitee.
            if (BulldogAppManager.Singleton.Service.Services.CurrentUser.Key == GameManager.Singleton.Invitation.InviteeKey)
            {
                MoveOutAndInvoke("InvitationAcceptedTweenComplete");
            }
            else
            {
                DebugConsole.LogWarning("Invitation wasn't meant for this user.");
            }
        }

        if (ReturnToSceneAfterPurchase != null)
        {
            MoveOutAndInvoke("GoToReturnSceenTweenComplete");
        }
    }

    private void IAPManager_Instance_OnPurchaseFailedEvent(UnityEngine.Purchasing.Product product, UnityEngine.Purchasing.PurchaseFailureReason reason)
    {
        _isBuying = false;

        DebugConsole.LogError("STORE PURCHASE FAILED :: " + reason);
    }

    #endregion Purchase Callback listeners

    private System.Collections.IEnumerator PlaySoundDelayed()
    {
        yield return new WaitForSeconds(0.7f);
        MonoSingleton<AudioManager>.Instance.ChannelInterface.Play("Sounds/general/add_coins");
    }

    private void InvitationAcceptedTweenComplete()
    {
        GameManager.Singleton.JoinOnInvitation();
    }

    private void GoToReturnSceenTweenComplete()
    {
        // Copying and then clearing the target means later back clicks fall back to the default
        // behaviour.
        var sceneToGoTo = ReturnToSceneAfterPurchase;
        ReturnToSceneAfterPurchase = null;

        if (sceneToGoTo == "previous")
        {
            BulldogAppManager.Singleton.LoadPreviousScene();
        }
        else
        {
            BulldogAppManager.Singleton.LoadScene(sceneToGoTo);
        }
    }


    public override void BackClick()
    {
        // With a return target set, Back goes there through the same tween path as a finished
        // purchase.
        if (ReturnToSceneAfterPurchase == null)
        {
            base.BackClick();
        }
        else
        {
            MoveOutAndInvoke("GoToReturnSceenTweenComplete");
        }
    }
}
