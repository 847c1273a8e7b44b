/*
 * Sends each service call as a form POST through a WebClient and keeps it in objectList until it
 * ends. Completions are queued to the main thread through Loom. A processed response goes to the
 * caller's handler unless processing throws SERVICE_TIMEOUT. Transport errors and timeouts mark
 * the call as failed and, when alerting is on, start one shared connectivity check guarded by
 * IsChecking. Its answer either drops every failed call or re-sends each one until it has been
 * sent three times, after which the caller's handler receives the last result.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Collections.Specialized;

using UnityEngine;

using JalvaNor.Cobra.Core.Util;
using JalvaNor.Cobra.Core.Service;
using JalvaNor.Cobra.Core.Service.Impl;


public class BulldogServiceInvoker : ServiceInvoker
{
	public List<ServiceInvokerObject> objectList = new List<ServiceInvokerObject>();

	public bool IsChecking = false;

	public BulldogServiceInvoker(string hostName, string protocol)
		: base(hostName, protocol)
	{
	}

	public override WebClient InvokeServiceAsync(string name, Dictionary<string, string> args, UploadProgressChangedEventHandler upc, UploadValuesCompletedEventHandler uvc, object usertoken)
	{
		// The base signature always asks for the connectivity check on failure.
		return InvokeServiceAsync(name, args, upc, uvc, usertoken, true);
	}
	
	public WebClient InvokeServiceAsync(string name, Dictionary<string,string> args, UploadProgressChangedEventHandler upc, UploadValuesCompletedEventHandler uvc, object usertoken, bool alertForConnectivityCheck)
	{
		ServiceInvokerObject serviceInvokerObject = new ServiceInvokerObject(name, args, uvc, usertoken, alertForConnectivityCheck);
		serviceInvokerObject.Invoker = this;
		// The call is listed before Upload so its completion callback can find and remove it; the
		// returned client is the one Upload just created.
		objectList.Add(serviceInvokerObject);
		serviceInvokerObject.Upload();
		return serviceInvokerObject.Client;
	}
	
	public class ServiceInvokerObject
	{
		public static bool TMP_DEBUGGING = false;

		public BulldogServiceInvoker Invoker;
		
		private WebClient _client;
		private bool _failed = false;
		
		private string _name;
		private Dictionary<string,string> _args;
		private UploadValuesCompletedEventHandler _completeHandler;
		private object _userToken;
		private bool _alertForConnectivityCheck;
		
		/// <summary>
		/// Counts only requests actually sent; once it reaches three, HasFinishedTrying is true.
		/// </summary>
		private int _tryCount = 0;
		private const int _okYouWon = 3;
		
		public ServiceInvokerObject (string name, Dictionary<string, string> args, UploadValuesCompletedEventHandler uvc, object usertoken, bool alertForConnectivityCheck)
		{
			_name = name;
			_args = args;
			_completeHandler = uvc;
			_userToken = usertoken;
			_alertForConnectivityCheck = alertForConnectivityCheck;
		}
		
		public void Upload()
		{
			try
			{
				StringBuilder DB = null;
				
				if(TMP_DEBUGGING)
				{ 
					DB = new StringBuilder();
				}


				// Each argument becomes a form field; with TMP_DEBUGGING on, the pairs are also
				// joined into a query string for logging.
				NameValueCollection postData = new NameValueCollection();
				foreach (var key in _args.Keys)
				{
					postData.Add(key, _args[key]);

					if(TMP_DEBUGGING)
					{ 
						DB.Append("&");
						DB.Append(key);
						DB.Append("=");
						DB.Append (_args[key]);
					}
				}

				// Each Upload builds a new client, so a retry replaces _client and Client returns
				// the latest one.
				_client = new MyWebClient(BulldogAppManager.Singleton.ServiceTimeout);
				
				_client.Encoding = System.Text.Encoding.UTF8;
				
				if(System.Net.WebRequest.DefaultWebProxy != null)
				{
					_client.Proxy = System.Net.WebRequest.DefaultWebProxy;
					_client.Proxy.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;
					_client.Credentials = System.Net.CredentialCache.DefaultCredentials;
				}
				
				_client.UploadValuesCompleted += (object sender, UploadValuesCompletedEventArgs e) =>
				{
					Loom.QueueOnMainThread(() => {
						
						if(e.Error == null)
						{
							bool retry = false;
							try
							{
								// ServiceExceptions other than SERVICE_TIMEOUT are caught and
								// dropped, so the caller's handler still runs.
								Invoker.ProcessResponse(sender as WebClient, e.Result);
							}
							catch(ServiceException ex)
							{
								if(ex.Error == ServiceError.SERVICE_TIMEOUT)
								{
									retry = true;
								}
							}

							if(!retry)
							{
								Invoker.objectList.Remove(this);
								if(_completeHandler != null) _completeHandler(sender, e);
								return;
							}
						}
						else
						{
							Debug.LogException(e.Error);
						}
						
						// With alerting off, a failed call leaves the list without its handler
						// ever being called.
						if(!_alertForConnectivityCheck)
						{
							Invoker.objectList.Remove(this);
							return;
						}
						
						_failed = true;
						
						// Only the first failure starts a check; later failures are just marked
						// and wait for its answer.
						if(Invoker.IsChecking) return;
						
						Invoker.IsChecking = true;
						
						BulldogAppManager.Singleton.CheckConnectivity(delegate(bool retry) {
							
							Invoker.IsChecking = false;
							
							if(!retry)
							{
								// Failed calls are dropped without their handlers running; walking
								// backwards keeps RemoveAt from shifting elements not yet visited.
								for(int i = Invoker.objectList.Count - 1; i >= 0 ; i--)
								{
									ServiceInvokerObject o = Invoker.objectList[i];

									if(o.HasFailed)
									{
										Invoker.objectList.RemoveAt(i);
									}
								}
								
							}
							else
							{
								// Only failed calls are retried here. _failed is never reset, so a
								// call that later succeeds stays marked as failed. After RemoveAt
								// the index steps back so the next element is not skipped.
								for(int i = 0; i < Invoker.objectList.Count; i++)
								{
									ServiceInvokerObject o = Invoker.objectList[i];
									if(o.HasFailed)
									{
										if(!o.HasFinishedTrying)
										{
											Debug.LogWarning("__CALL failed, retrying: " + _name + ", tryCount: " + o.TryCount);
											// Trace: the first send makes TryCount 1 and a failed
											// answer re-sends it as 2, then 3; the next failure
											// finds 3 >= 3 and removes the call, so a call is sent
											// at most three times.
											o.Upload();
										}
										else
										{
											Debug.LogWarning("__CALL failed, stop retrying: " + o._name);
											Invoker.objectList.RemoveAt(i);
											i--;
											// The log text and this handler use o's _name and
											// _completeHandler.
											if(o._completeHandler != null) o._completeHandler(sender, e);
										}
									}
								}
							}
						});
					});
				};
				
				
				if(TMP_DEBUGGING)
				{
					// The logged request is cut to at most 10000 characters.
					string temp = Invoker.SetupServiceUrl(_name) + "?l=l" + DB.ToString();
					Debug.Log ("SEND: " + temp.Substring( 0, Mathf.Min(10000, temp.Length )) );
				}

				// While forced offline nothing is sent and TryCount does not grow, so no
				// completion event follows.
				if(Jalvanor.Thylacine.Commons.Util.MonoSingleton<Jalvanor.Thylacine.Commons.Managers.ConnectivityManager>.Instance.ForcedOffline)
				{
					// Do nothing
				}
				else
				{
					_tryCount ++;
					_client.UploadValuesAsync(new Uri(Invoker.SetupServiceUrl(_name)), "POST", postData, _userToken);
				}
			}
			catch (Exception e)
			{
				// Any exception, including one from a retry inside the connectivity callback, is
				// rethrown wrapped by the invoker.
				throw Invoker.WrapServiceException(e);
			}
		}
		
		public void CancelUpload()
		{
			_client.CancelAsync();
		}
		
		
		public WebClient Client
		{
			get
			{
				return _client;
			}
		}
		
		public bool HasFailed
		{
			get
			{
				return _failed;
			}
		}
		
		public bool HasFinishedTrying
		{
			get
			{
				// Compares against the limit of three sends held in _okYouWon.
				return _tryCount >= _okYouWon;
			}
		}
		
		public int TryCount
		{
			get
			{
				return _tryCount;
			}
		}
	}
}
