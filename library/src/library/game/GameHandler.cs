/*
 * Holds shared game state for a Unity component: a state machine, input bit flags, focus tracking,
 * wall-clock helpers and handlers for offer-wall and brand-engagement results sent back from
 * native code. setState drives the state machine and calls the transition hook before the new
 * state is stored. Offer results arrive through the On... handlers, which update flags and the
 * earned-currency value that callers poll with canCollectCurrency and collectOfferCurrency.
 * nativeCallback forwards raw native messages to the shared event handler.
 */
using System;

using UnityEngine;

using library.render;
using library.sys;
using library.util;

namespace library.game
{
	// Class: GameHandler
	// A monobehavior containing game state information
	public class GameHandler : MonoBehaviour
	{
		protected int focusRate = 30;
		protected int lostFocusRate = 5;

		protected int FRAMERATE = 60;
		protected int TICKRATE = 10;
		
		private int tickUnits = 1;
		private int totalTicks = 1;
		
		public uint keyCode;
		public bool over;
    	public bool mouseClicked;
		
		/// <summary>
		/// Key flags are distinct powers of two so they combine in keyCode; LEFT plus FIRE_A is 17,
		/// and keyCode &amp; K_FIRE_A tests a single key.
		/// </summary>
		public const uint K_LEFT = 1;
    	public const uint K_RIGHT = 2;
    	public const uint K_UP = 4;
    	public const uint K_DOWN = 8;
    	public const uint K_FIRE_A = 16;
    	public const uint K_FIRE_B = 32;
		
    	public const uint K_WHEEL_UP = 64;
    	public const uint K_WHEEL_DOWN = 128;	

		public static bool mouseDown = false;

		public static bool mouseInWindow = false;
		public static GameHandler instance;
		
		protected int appState;
		protected int oldState;
		protected int tickCount;
		protected int stateTick;
		protected int qual;

		static bool isDebugFlag = false;
		static bool debugChecked = false;

		public Assets assets;		//Assets class instance
		
		public static bool inFocus;
		
		protected bool FRAMESKIP = false;
		
		private String appId = "APP_ID_PLACEHOLDER";
		private String securityToken = "SECURITY_TOKEN_PLACEHOLDER";
		private String customCurrencyName = "Coins";
		
		private bool brandEngageAvailable;
		private bool offerWallStarted;
		/// <summary>
		/// -1 means nothing to collect; any value of zero or more is pending currency.
		/// </summary>
		private int offerCurrencyEarned = -1;
		
		protected float tickRounding;
		
		private int counter = 0;
		
		public static String errorLocation;
		
		static uint loadTime = 0;

		/// <summary>
		/// transitionState runs first so it still sees the outgoing state in appState; stateTick
		/// restarts at 0 for the new state and oldState keeps the previous one.
		/// </summary>
		public void setState(int state)
		{
			//set states
			transitionState(appState, state);
			stateTick = 0;
			oldState = appState;
			appState = state;
		}

		protected void transitionState(int stateFrom, int stateTo)
		{
			//Currently left blank, this function is called whenever state is updated, usefull for init/dispose in state switching
		}

		// Function: decodeKey
		protected uint decodeKey(uint keyCode, uint charCode) 
		{
			return 0;
		}

		public static bool isDebugBuild()
		{
			isDebugFlag = true;
			return isDebugFlag;
		}
		
		public static bool isDebug()
		{
			// Reads Unity's Debug.isDebugBuild, which is true in development builds and in the
			// editor.
			return Debug.isDebugBuild;
		}
		
		protected void setSponsorpayDetails(String appid, String appToken, String currencyName, String userId)
        {
		}
		
		public void launchOfferWall()
		{
		}
		
		public void launchBrandEngage()
		{
		}
		
		public bool inOffer()
		{
			return offerWallStarted;
		}
		
		public bool canCollectCurrency()
		{
			return (offerCurrencyEarned > -1);
		}
		
		/// <summary>
		/// Returns the pending amount and resets it to -1, so a second call without a new result
		/// returns -1.
		/// </summary>
		public int collectOfferCurrency()
		{
			int result = offerCurrencyEarned;
			offerCurrencyEarned = -1;
			return result;
		}
		
		public void OnNativeExceptionReceivedFromSDK(String message)
		{
   			Alert alert = new Alert("Oops!", message, "Ok", null);
       		alert.show();
		}
   
	   	public void OnOFWResultReceived(String message)
	   	{
	  		requestCurrencyEarned();
	   	}
   
	   	public void OnMBEResultReceived(String message)
	   	{
   			// Clears the started flag before showing the result message, so inOffer reports false
   			// from here on.
   			offerWallStarted = false;
   
   			Alert alert = new Alert(String.Empty, message, "Ok", null);
       		alert.show();
	   	}
   
	   	private void requestCurrencyEarned()
	   	{
	   	}
	  
   		private void showVCSNotification(bool shownNotification)
   		{
   		}
   
   		private void reportActionCompletion(String actionId)
   		{
   		}
   
   		public void OnSPDeltaOfCoinsReceived(double deltaOfCoins, String lastTransactionId)
   		{
   		}
   
   		private void requestMBEOffers(bool query)
   		{
   		}
   	   
	   	private void showMBERewardNotification(bool showRewardNotification)
	   	{
	   	}
		
		//SPBrandEngageAdDelegate
   		public void startBrandEngage()
   		{
   		}
   		
		public bool isBrandEngageAvailable()
		{
			return brandEngageAvailable;
		}
		
		public void OnSPBrandEngageResponseReceived(bool offersAvailable)
		{
			brandEngageAvailable = offersAvailable;
		}
   	
   		public void OnSPBrandEngageErrorReceived(String message)
   		{
   		}
   		//SPBrandEngageAdDelegate
		
		
		
		//***GAME TIME RELATED FUNCTIONS***
		
		public static void setLoadTime(int val, bool asMillis = true)
		{
			// Milliseconds are reduced to whole seconds by integer division, so 12345 stores 12
			// and the remainder is lost.
			if (asMillis)
				loadTime = (uint)(val / 1000);
			else
				loadTime = (uint) val;
		}
		
		public static uint getWallTime(bool asMillis = true)
		{
			// In milliseconds the result is load seconds times 1000 plus PDTime milliseconds; the
			// uint cast wraps on overflow.
			if (asMillis)
				return (uint)(loadTime * 1000 + library.util.PDTime.getTime(PDTime.TIME_MILLISECONDS));
			
			// In seconds the result is the stored load seconds plus the seconds value from PDTime.
			return (uint)(loadTime + library.util.PDTime.getTime(PDTime.TIME_SECONDS));
		}
		
		public static uint getNormalTime()
		{
			return (uint) library.util.PDTime.getTimeStamp();
		}
		
		
		
		//***UNITY3D FUNCTIONS***
		
		public static bool isReleaseBuild()
		{
			return !(isDebugBuild());
		}

		public void gainedFocus(Event e)
		{
			Debug.Log("gained focus");
			// inFocus is static, so every handler instance and every other class sees the same
			// focus state.
			inFocus = true;
		}

		public void lostFocus(Event e)
		{
			Debug.Log("lost focus");
			inFocus = false;
		}

		public void init()
		{
		}

		public void tick()
		{
		}

		public void paint()
		{
		}
		
		public void pause()
		{
		
		}
		
		public void resume()
		{
			
		}


		
		public void resizeGame(Event e)
		{
		}

		public void nativeCallback(String message)
		{
			library.sys.EventHandler.getInstance().callback(message);
		}
	}
}
