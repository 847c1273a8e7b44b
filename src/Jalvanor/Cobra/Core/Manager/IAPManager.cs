/*
 * Wraps Unity IAP as a lazily created singleton that registers six consumable coin products,
 * starts store initialization and turns store callbacks into its own events. A purchase goes from
 * Purchase to the store, or straight to OnPurchaseCompleteEvent when SimulatePurchases is set.
 * From the store it passes through ProcessPurchase to Services.Product, together with the current
 * Mode. It stays pending in the store until the service's success callback confirms it and raises
 * OnPurchaseCompleteEvent, while a service error raises OnPurchaseFailedEvent without confirming.
 * Lookups by product id need the controller, so calls made before OnInitialized return null or
 * only log.
 */
using JalvaNor.Cobra.Core;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Service;
using System;
using UnityEngine;
using UnityEngine.Purchasing;

namespace JalvaNor.Cobra.Core.Manager
{
    public class IAPManager : IStoreListener
    { 
		/// <summary>
		/// The only two values the Mode setter accepts; Mode is sent to the service with every
		/// processed purchase.
		/// </summary>
		public static String MODE_TEST = "test"; 
		public static String MODE_PRODUCTION = "production"; 
		static IAPManager _instance;
		IStoreController _controller; 
		IExtensionProvider _extensions;
		/// <summary>
		/// Must be assigned before a real store purchase arrives, because ProcessPurchase calls
		/// Services.Product without a null check.
		/// </summary>
		public JalvaNor.Cobra.Core.Service.Services Services;
		/// <summary>
		/// When true, Purchase raises OnPurchaseCompleteEvent directly for an available product,
		/// and the store, ProcessPurchase and the service are never involved.
		/// </summary>
		public bool SimulatePurchases;
		String _mode = IAPManager.MODE_TEST;

		IAPManager () {}

		//--------------------------------------
		// EVENTS
		//--------------------------------------
		#region EVENTS

		public event OnInitializeCompleteDelegate OnInitializeCompleteEvent;

		public event OnInitializeFailedDelegate OnInitializedFailedEvent;

		public event OnPurchaseCompleteDelegate OnPurchaseCompleteEvent;

		public event OnPurchaseFailedDelegate OnPurchaseFailedEvent;
		#endregion
		//-- End of EVENTS ------------------------

		//--------------------------------------
		// DELEGATES
		//--------------------------------------
		#region DELEGATES

		public delegate void OnInitializeCompleteDelegate ();

		public delegate void OnInitializeFailedDelegate (InitializationFailureReason reason);
		
		public delegate void OnPurchaseCompleteDelegate (Product product);

		public delegate void OnPurchaseFailedDelegate (Product product, PurchaseFailureReason reason);

		#endregion
		//-- End of DELEGATES ----------------------

		//--------------------------------------
		// GETTERS / SETTERS
		//--------------------------------------
		#region GETTERS_SETTERS

		public static IAPManager Instance {
			// The first read builds the instance and starts store initialization at once. The
			// result comes later through OnInitialized, so handlers subscribed after this returns
			// can still receive the completion event.
			get {
				if (_instance == null) {
					_instance = new IAPManager ();
					_instance.Initialize ();
				}
				
				return _instance;
			}
		}

		public bool Initialized {
			get {
				return _controller != null && _extensions != null;
			}
		}

		public String Mode {
			get {
				return _mode;
			}
			set {
				// Any other value throws and leaves the mode unchanged.
				if (value == IAPManager.MODE_TEST || value == IAPManager.MODE_PRODUCTION) {
					_mode = value;
				} else {
					throw new Exception ("Invalid mode: " + value + ", use '" + IAPManager.MODE_TEST + "' or '" + IAPManager.MODE_PRODUCTION + "'");
				}
			}
		}
		#endregion
		//-- End of GETTERS / SETTERS -------------

		//--------------------------------------
		// PUBLIC STATICS
		//--------------------------------------
		#region PUBLIC_STATICS
		#endregion
		//-- End of PUBLIC_STATICS ---------------

		//--------------------------------------
		// PUBLIC METHODS
		//--------------------------------------
		#region PUBLIC_METHODS

		public void Initialize()
        {
            // On a repeat call after success, subscribers get the completion event again at once
            // instead of a second store initialization.
            if (Initialized)
            {
                if (OnInitializeCompleteEvent != null)
                    OnInitializeCompleteEvent();
                return;
            }

			var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
          
            builder.AddProduct("com.jalvanor.bulldog.coins1a", ProductType.Consumable);
            builder.AddProduct("com.jalvanor.bulldog.coins2a", ProductType.Consumable);
            builder.AddProduct("com.jalvanor.bulldog.coins3a", ProductType.Consumable);
            builder.AddProduct("com.jalvanor.bulldog.coins4a", ProductType.Consumable);
            builder.AddProduct("com.jalvanor.bulldog.coins5a", ProductType.Consumable);
            builder.AddProduct("com.jalvanor.bulldog.coins10a", ProductType.Consumable);

            // Asynchronous: the store later calls OnInitialized or OnInitializeFailed on this
            // object.
            UnityPurchasing.Initialize(this, builder);
        }

		public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            _controller = controller;
            _extensions = extensions;
			if (OnInitializeCompleteEvent != null)
				OnInitializeCompleteEvent();
        }

		public void OnInitializeFailed(InitializationFailureReason reason)
        {
			Debug.LogError ("IAPManager failed to initialize\n" + reason);
			if (OnInitializedFailedEvent != null)
				OnInitializedFailedEvent(reason);
        }
        
		public Product GetProduct (String productId) {
			
			if (Initialized) {
				// WithID gives null for an id the store does not know, so callers must handle null
				// both before initialization and for unknown ids.
				return _controller.products.WithID (productId);
			}
			
			return null;
		}

        public void Purchase(String productId)
        {
			if (Initialized) {
				Product product = _controller.products.WithID(productId);
	            
				if (product != null) {
					// Unavailable products are only logged; no failure event is raised here, nor
					// for missing products or an uninitialized store.
					if (product.availableToPurchase) {
						if (SimulatePurchases) {
							if (OnPurchaseCompleteEvent != null)
								OnPurchaseCompleteEvent(product);
						} else {
							_controller.InitiatePurchase(product);
						}
					} else {
						Debug.Log ("Product with id [" + productId + "] is not available to purchase.");
					}
				} else {
					Debug.LogError ("Product with id [" + productId + "] could not be found.");
				}
			} else {
				Debug.LogError ("Purchase failed. Not initialized.");
			}
        }
		#endregion
		//-- End of PUBLIC METHODS ----------------

		//--------------------------------------
		// INTERFACE IMPLEMENTATIONS
		//--------------------------------------		
		public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e) {
			Product product = e.purchasedProduct;
            
			// The product id, the store product wrapped in a CobraTransaction and the current Mode
			// go to the service; the outcome arrives in one of the two handlers below.
			Services.Product.ProcessPurchaseAsync (product.definition.id, new CobraTransaction (product), Mode, HandleProcessPurchaseSuccessHandler, HandleProcessPurchaseErrorHandler);
			
			// Pending keeps the transaction open in Unity IAP until ConfirmPendingPurchase is
			// called by the success handler.
			return PurchaseProcessingResult.Pending;
		}
		//-- End of INTERFACE IMPLEMENTATIONS -----

		//--------------------------------------
		// PRIVATE METHODS
		//--------------------------------------
		#region PRIVATE_METHODS

		void HandleProcessPurchaseSuccessHandler (Services services, string productId, CobraTransaction transaction) {
			if (Initialized) {
				Product product = _controller.products.WithID (productId);
				if (product != null) {
					// Confirmation happens before OnPurchaseCompleteEvent is raised.
					_controller.ConfirmPendingPurchase (product);
					if (OnPurchaseCompleteEvent != null)
						OnPurchaseCompleteEvent(product);
						
				} else {
					Debug.Log ("Product with id [" + productId + "] could not be found.");
				}
			} else {
				Debug.LogError ("Processing purchase failed. Not initialized.");
			}
		}

		void HandleProcessPurchaseErrorHandler(Services services, ServiceException e, string productId) {
			if (Initialized) {
				Product product = _controller.products.WithID (productId);
				if (product != null) {
					if (OnPurchaseFailedEvent != null) {
						// Service errors always map to Unknown, and the purchase is not confirmed,
						// so it stays pending in the store.
						OnPurchaseFailedEvent(product, PurchaseFailureReason.Unknown);
					}
				} else {
					Debug.LogError ("Product with id [" + productId + "] could not be found.");
				}
			} else {
				Debug.LogError ("Processing purchase failed. Not initialized.");
			}
		}
		
		#endregion
		//-- End of PRIVATE_METHODS ----------------

		//--------------------------------------
		// INTERFACE IMPLEMENTATIONS
		//--------------------------------------		
		public void OnPurchaseFailed (Product product, PurchaseFailureReason reason)
        {
			Debug.LogError (("IAPManager failed to purchase product " + product));
			if (OnPurchaseFailedEvent != null) {
				// Store-side failures pass the store's own reason on, unlike service errors.
				OnPurchaseFailedEvent(product, reason);
			}
        }
		//-- End of INTERFACE IMPLEMENTATIONS -----
	}
}
