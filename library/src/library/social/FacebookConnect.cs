/*
 * Wraps the Facebook Unity SDK for login, app requests, feed sharing, Graph API calls, invites and
 * a browser payment call, and also keeps a queue of JSON messages for a separate web endpoint.
 * Most of the user callbacks sit in static fields, so every instance shares them, and getInstance
 * hands out one lazily created shared instance. init must run first: FB.Init calls SetInit back,
 * and SetInit or LoginCallback then calls the stored login handler. Request results come in
 * through appRequestCallback, requestResponse or the ajax coroutine. Each of these reshapes the
 * data and passes it to the matching stored delegate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace library.social
{
	public class FacebookConnect
	{
		[SerializeField]
		public static string versionNumber = "v2.3";
		
		private enum AjaxTypes
		{
			/// <summary>
			/// These integer values are written as the "type" field of the ajax JSON built by
			/// buildAjaxRequest.
			/// </summary>
			APPREQUEST = 22,
			DELETEREQUESTS = 23
		}

		public enum FacebookPermissions 
		{ 
			ProfileEnabled, 
			PublishActions, 
			UserFriends 
		}
		
		public enum FBAPP_EVENTNAME
		{
			ACHIEVEDLEVEL,
			ACTIVATEDAPP,
			INITIATEDCHECKOUT,
			PURCHASED
		}
		
		// Events
		public delegate void handleLogginFtn();
		public delegate void handleRequestsFtn( IDictionary<string, object> requestData );
		public delegate void playerRequestFtn( Dictionary<string, object> contents );
		public delegate void PurchaseCompleteCallbackFctn( string responseText );

		/// <summary>
		/// Stored only by setCallback, which ignores null, so a handler set once cannot be cleared
		/// through it.
		/// </summary>
		protected static PurchaseCompleteCallbackFctn     purchaseCompleteCallback;
		/// <summary>
		/// The MonoBehaviour that runs the ajax coroutines. It must be set through Surrogate before
		/// buildAjaxRequest is called, because StartCoroutine is called on it.
		/// </summary>
		protected         MonoBehaviour                   surrogate;

		static FacebookConnect instance = null;
	
		private List<string>                      perms                        = new List<string> () { "public_profile", "email", "user_friends" };
		private string                            _FBID                        = string.Empty;
		private string                            _ACCESSTOKEN                 = string.Empty;
		private static playerRequestFtn           playerRequestCallback;
		private static handleLogginFtn            handleLogInCallback;
		private static FacebookDelegate<IAppInviteResult>      appInvCallback;
		private static handleRequestsFtn          handleRequestsCallback;
		/// <summary>
		/// The three permission flags start at -1, which hasFacebookPermission reads as not granted
		/// until setFacebookPermissions supplies values.
		/// </summary>
		private static int                        permissionPublicProfileEnabled = -1;
		private static int                        permissionPublishActions = -1;
		private static int                        permissionUserFriends = -1;
		protected UnityEngine.WWW                 lastWWW = null;
		protected string                          ajaxUrl = string.Empty;		
		/// <summary>
		/// Serialised JSON strings waiting to be sent. They are sent oldest first, because
		/// sendAjaxCall always takes index 0.
		/// </summary>
		private IList<string>                     messageQueue = new List<string>();
		private string                            sid;
		private string                            uid;
		
		public MonoBehaviour Surrogate
		{
			set
			{
				surrogate =value;
			}
		}
		
		public FacebookConnect ()
		{
			Debug.Log("Permission Test: " + perms);
			Debug.Log("FBID AND ACCESS TOKEN NULL: " + _FBID 
			                                          + " , " 
			                                          + _ACCESSTOKEN 
			                                          + ", " 
			                                          + "THIS IS OK.");
		}
		
		public void configAjax( string newSid, string newUid, string url )
		{
			sid     = newSid;
			ajaxUrl = url;
			uid     = newUid;
		}
		/// <summary>
		/// Creates the shared instance on the first call and returns the same object on every later
		/// call.
		/// </summary>
		public static FacebookConnect getInstance()
		{
			if( instance == null ) 
			{
				instance = new FacebookConnect();
			}		
			return instance;
		}

		public void LogIn(string fbID = "", string assToken = "")
		{
			Debug.Log ("###### Try and LogIn..... ######");
			// Starts a read-permission login only when no session exists. The result arrives later
			// in LoginCallback.
			if (!FB.IsLoggedIn)
			{
				Debug.Log("###### LogIn NOW!..... ######");
					FB.LogInWithReadPermissions(perms, LoginCallback);
			}
			
			else { Debug.Log("######   Already Logged IN   #####");}
		}//end LogIn Function
		
		public void LogOut()
		{
			if (FB.IsLoggedIn)
			{
				FB.LogOut();
			}
		}//end LogOut Function

		public bool isLoggedIn() 
		{
			return FB.IsLoggedIn;
		}
		
		public string getUserId()
		{
			// Prefers the user id from the live SDK token and falls back to the uid given to
			// configAjax when there is no token.
			if(AccessToken.CurrentAccessToken != null)		{
				return AccessToken.CurrentAccessToken.UserId;
			} else { return uid; }
		}
		public string getAccessToken()
		{
			return AccessToken.CurrentAccessToken.TokenString;
		}
		
		/// <summary>
		/// The login handler is stored even when the SDK is already initialised. LoginCallback can
		/// then still reach it after a later LogIn.
		/// </summary>
		public void init(handleLogginFtn callback)
		{
			//Init FacebookSDK, then call FBInit to log user in once loaded
			if (!FB.IsInitialized)	{
				Debug.Log("initialising FB.Init");
				// SetInit runs when initialisation finishes. OnHideUnity runs whenever the SDK
				// reports that the game has been hidden or shown.
				FB.Init(() => SetInit(), isGameShown => OnHideUnity(isGameShown));
				Debug.Log("initialised FB.Init");
			}
			handleLogInCallback = callback;
		}
		
		public void setRequestCallback( handleRequestsFtn requestCallback )
		{
			handleRequestsCallback = requestCallback;
		}
		
		public void setAppInvCallback(FacebookDelegate<IAppInviteResult> callback)
		{
			appInvCallback = callback;
		}

		/// <summary>
		/// Keeps the earlier handler when callback is null, so a handler registered once stays in
		/// place for later fetches.
		/// </summary>
		public void getAppRequest(playerRequestFtn callback)
		{
			if (callback != null)
			{
				playerRequestCallback = callback;
			}
			
			string tempFBID = _FBID;
			// When no Facebook id has been stored, the Graph path uses "me", the logged-in user.
			if(string.IsNullOrEmpty(_FBID))	{
				tempFBID = "me";
			}

			FB.API(tempFBID + "/apprequests", HttpMethod.GET, appRequestCallback ); 
		}

		public void appRequest( string message, string openGraphId, string[] recipients, string encodedData, string windowTitle,
		                        OGActionType action, handleRequestsFtn callback = null) 
		{
			FB.AppRequest(
				message, 
				recipients, 
				null,
				null,
				null,
				encodedData,
				windowTitle,
				requestResponse
				);
			
			// The handler is swapped in only when one is passed. Otherwise the response goes to
			// whatever handler was registered before.
			if( callback != null )
			{
				handleRequestsCallback = callback;
			}
		}

		public void postFeed( string linkCaptionText, string linkTitle)
		{
			Debug.Log("Access Token : " + AccessToken.CurrentAccessToken);
			// The permission result is only written to the log here. ShareLink is called whether
			// or not it is true.
			bool hasPermission = hasFacebookPermission(FacebookPermissions.PublishActions);
			
			
			string linkPath = "http://apps.facebook.com/";
			linkPath += "evilisland/";
			
			Debug.Log("FEEDPOST LINK: " + linkPath + ", HasPermission: " + hasPermission);
			
			Dictionary<string, string> data = new Dictionary<string, string>();
			data.Add("linkCaption", "FEEDPOST: " + linkCaptionText);
			data.Add("linkName", linkTitle);
			data.Add("link", linkPath);

			UriBuilder contentURI = new UriBuilder(linkPath); 

			string caption = "FEEDPOST: " + linkCaptionText;
			FB.ShareLink(contentURI.Uri, 
			             linkTitle,
			             caption,
			             null, null);
		}
		
		
		/// <summary>
		/// callString is appended directly after the version segment, so it needs its own leading
		/// slash. For example, "/me/feed" becomes "/v2.3/me/feed". When nobody is logged in, the
		/// method does nothing and no callback runs.
		/// </summary>
		public void facebookAPICall(string callString, Dictionary<string, string> parameters = null)
		{
			if (FB.IsLoggedIn)
			{
				Debug.Log(HttpMethod.POST.ToString() + "CALL: " + callString);
				FB.API (  "/" + versionNumber + callString, HttpMethod.POST, 
				        OpenGraphCallback, parameters);	
			}
		}
		
		protected void OpenGraphCallback(IResult result)
		{
			if (result.Error != null)
			{
				Debug.Log("Error: " + (result.Error.Length > 0 ? result.Error : "NONE"));
			}
			
			if (result.RawResult != null)
			{
				Debug.Log("Result: " + result.RawResult);			
			}
		}		

		public void deleteFacebookRequest( string itemId )
		{
			// The deletion is sent as a GET with a method=delete query parameter, not as an HTTP
			// DELETE.
			FB.API("/" + itemId + "?method=delete", HttpMethod.GET, DeletedRequestsCallback );
		}

		void appRequestCallback(IGraphResult result)
		{
			if(result != null) 
			{
				// A result without a dictionary leaves resultDictionary null, and the ContainsKey
				// call throws.
				IDictionary<string, object> resultDictionary = result.ResultDictionary;			
				if(resultDictionary.ContainsKey("data"))
				{
					// Serialise the Result into a Friends Dictionary!
					var dataObject = (List<object>)resultDictionary["data"];
					Dictionary<string, object> dataDict = new Dictionary<string, object>();
					
					// Each request object is stored under a numbered key. For example, three
					// requests become "data0", "data1" and "data2", in the order of the response
					// list.
					for(int i=0; i<dataObject.Count; i++ )
					{
						dataDict.Add( "data" + i.ToString(), dataObject[i] );
					}
					if( playerRequestCallback != null )
					{
						playerRequestCallback(dataDict);
					}
				}
			}
		}
		
		
		void DeletedRequestsCallback( IGraphResult fbresult )
		{
			Debug.Log("ERROR: " + fbresult.Error);
			Debug.Log( "Deleted Requests" );
		}
		
		
		protected void SetInit()
		{
			Debug.Log("SetInit");
			// The login handler runs here only when the SDK starts with a session already in
			// place. Otherwise it waits for LoginCallback after LogIn.
			if (FB.IsLoggedIn)
			{
				Debug.Log("Already logged in");
				if( handleLogInCallback != null )
				{
					handleLogInCallback();
				}
			}
		}
		
		protected void OnHideUnity(bool isGameShown)
		{
			Debug.Log("OnHideUnity");
			// Sets the time scale to zero while the SDK overlay hides the game, which stops
			// time-scaled updates, and sets it back to 1 when the game is shown again.
			if (!isGameShown)
			{
				Time.timeScale = 0;
			}
			else
			{
				Time.timeScale = 1;
			}
		}
		
		public void LoginCallback(IResult result)
		{
			Debug.Log("LoginCallback");
			Debug.Log("INFO: " + (string.IsNullOrEmpty(result.Error) ? "OK" : result.Error));

			// The handler runs on both success and failure. Callers must check isLoggedIn
			// themselves to tell which it was.
			if( handleLogInCallback != null )	{
				handleLogInCallback();
			}
		}
		public void requestResponse (IResult response)  
		{
			if( response != null )
			{
				Debug.Log("******************************************************************");
				Debug.Log("request response" + response);
				
				// On an error the method returns without calling the handler. A null response, by
				// contrast, does call the handler, with null.
				if( response.Error != null )
				{
					Debug.Log("ERROR: " + response.Error);
					return;
				}
				
				Debug.Log("Response: " + response.RawResult);
				
				var miniDictionary = response.ResultDictionary;
				
				if( handleRequestsCallback != null )
				{
					handleRequestsCallback( miniDictionary );
				}
			}
			else
			{
				Debug.LogWarning("request response was null" + response);
				
				if( handleRequestsCallback != null )
				{
					handleRequestsCallback( null );
				}
			}
		}

		public void appInviteMobile(string mobileAppURL, string message = "")
		{
			FB.Mobile.AppInvite(new Uri(mobileAppURL), null, appInvCallback);
		}

		public static void logEventToFacebook( FBAPP_EVENTNAME eventName, float eventAmount )
		{
		}
		public static void logPurchaseToFacebook( float amount, string currencyCode )
		{
		}
		
		/// <summary>
		/// The first assignment acts as the fallback, so any value without a case below becomes the
		/// achieved-level name.
		/// </summary>
		protected static string convertEnumEventNameToString( FBAPP_EVENTNAME name )
		{
			string nameOut = "FBAppEventNameAchievedLevel";
			switch( name )
			{
			case FBAPP_EVENTNAME.ACHIEVEDLEVEL:
				nameOut = "FBAppEventNameAchievedLevel";
				break;
			case FBAPP_EVENTNAME.ACTIVATEDAPP:
				nameOut = "FBAppEventNameActivatedApp";
				break;
			case FBAPP_EVENTNAME.INITIATEDCHECKOUT:
				nameOut = "FBAppEventNameInitiatedCheckout";
				break;
			case FBAPP_EVENTNAME.PURCHASED:
				nameOut = "FBAppEventNamePurchased";
				break;
			}
			return nameOut;
		}
		
		public void setFacebookPermissions( int publicProfileEnabled, int publishActions, int userFriends )
		{
			permissionPublicProfileEnabled = publicProfileEnabled;
			permissionPublishActions = publishActions;
			permissionUserFriends = userFriends;
			
			Debug.Log("Facebook Permissions: " + permissionPublicProfileEnabled + ", " + permissionPublishActions + ", " + permissionUserFriends);
		}
		
		protected static bool hasFacebookPermission( FacebookPermissions permission )
		{
			int checkPermission = -1;
			switch( permission )
			{
			case FacebookPermissions.ProfileEnabled:
				checkPermission = permissionPublicProfileEnabled;
				break;	
			case FacebookPermissions.PublishActions:
				checkPermission = permissionPublishActions;
				break;
			case FacebookPermissions.UserFriends:
				checkPermission = permissionUserFriends;
				break;
			}
			// Only strictly positive values count as granted. For example, 1 returns true, while 0
			// and the initial -1 both return false.
			return ( checkPermission > 0 );
		}

		private void buildAjaxRequest( AjaxTypes type, string deleteRequests = null )
		{
			Dictionary<string, object> jsonMessage = new Dictionary<string, object>();
			jsonMessage.Add("type", ((int)type).ToString());
			jsonMessage.Add("access_token", getAccessToken());
			jsonMessage.Add("fbid", getUserId());
			jsonMessage.Add("sid", sid);
			// uid is added only when it has a value. The fbid field, on the other hand, already
			// falls back to uid when there is no token.
			if( !string.IsNullOrEmpty(uid) )	{
				jsonMessage.Add("uid", uid);
			}
			if( deleteRequests != null )
			{
				jsonMessage.Add("deleteIds", deleteRequests);
			}
			library.data.JsonSerialiser serialiser = new library.data.JsonSerialiser();
			string jsonString = serialiser.serialise( jsonMessage );
			
			messageQueue.Add( jsonString );
			surrogate.StartCoroutine( sendAjaxCall() );
		}
		
		/// <summary>
		/// Each run sends the oldest queued message, waits for the web response and passes the
		/// deserialised text to playerRequestCallback when the text is not empty. If messages
		/// remain, it then starts another run.
		/// </summary>
		private IEnumerator sendAjaxCall()
		{
			// When the previous request has not finished, this waits one frame before going on.
			if( lastWWW != null && lastWWW.isDone == false )
			{
				yield return null;
			}
			
			if( messageQueue.Count > 0 )
			{
				string ajaxJson   = messageQueue[0];
				messageQueue.RemoveAt(0);
				Debug.Log("SEND AJAX REQUEST");
				// The JSON is URL-escaped and appended to ajaxUrl as-is, so ajaxUrl must end where
				// the payload is expected.
				ajaxJson = UnityEngine.WWW.EscapeURL( ajaxJson );	
				lastWWW = new UnityEngine.WWW( ajaxUrl + ajaxJson );
				yield return lastWWW;
				if( lastWWW.text != null && lastWWW.text != string.Empty )
				{
					library.data.JsonSerialiser js = new library.data.JsonSerialiser();
					playerRequestCallback(js.deserialise(lastWWW.text));
				}
			}
			if( messageQueue.Count > 0 )
			{
				surrogate.StartCoroutine( sendAjaxCall() );
			}
		}
		
		public void setCallback( PurchaseCompleteCallbackFctn completeCallback )
		{
			if( completeCallback != null )
			{
				purchaseCompleteCallback = completeCallback;
			}
		}
		
		public void Purchase(string sku, string requestId)
		{
			string lang = library.render.TextUtils.getLocale(false, SystemLanguage.Unknown);
			string ver = library.data.SystemParameters.getBuildInfo("version");
			// An empty build version falls back to "1". The quantity is always 1.
			if (string.IsNullOrEmpty(ver)) {
				ver = "1";
			}
			int quantity = 1;
			string reqId = requestId;
			
			Debug.Log("Facebook JS - PAY!");
			string callbackUrl = "Config.hostUrl + 'opengraph?" +
				"pid=" + sku + "&" +
					"lang=" + lang + "&" +
					"ver=" + ver + "'";
			
			string callback = "FB.ui({" +
				"method: 'pay'," +
					"action: 'purchaseitem'," +
					"product: " + callbackUrl + "," +
					"quantity: " + quantity + "," +
					"request_id: '" + reqId + "'" +
					"}, function(response) { " +
					"\"parseFacebookPurchase\"," +
					"JSON.stringify(response)); })";
			// The JavaScript text is run by the hosting web page.
			Application.ExternalCall(callback);
		}
	}
}
