/*
 * Models one social contact, either the local player or a friend, loaded from a JSON dictionary.
 * It provides name formatting, a classification into type constants, profile-picture loading and
 * per-friend cooldowns for invites, gifts and requests. load fills the fields, and the getters,
 * picture loaders and action checks read them afterwards. The player's own tracking values and the
 * action timestamps are stored in TrackingStore under keys built from the action and the Facebook
 * id. The other tracking data and userData exist only in the dictionaries copied in by load.
 */
using UnityEngine;
using System.Collections.Generic;
using library.game;
using library.data;
using library.render;

namespace library.social{
	public class Friend
	{
		
		/// <summary>
		/// Each type constant is a distinct power of two. getType returns exactly one of them.
		/// </summary>
		public static int TYPE_PLAYER = 1;
		public static int TYPE_FRIEND = 2;
		public static int TYPE_VIRTUAL = 4;
		public static int TYPE_NONPLAYER = 8;
		
		//JSON
		private string uid;
		private string fbID;
		private string name = "Player Name";
		private string url = "http://profile.example/default_profile_t.jpg";
		private string gender;
		private Dictionary<string, object> tracking;
		//END JSON
		
		private bool _isMe;
		private bool _isGamer;
		private bool selected;
		private int timeInvitedVal = -1;
		private int tie;
		private Dictionary<string, object> userData;
		
		/// <summary>
		/// Created by whichever of getProfilePicture or getProfilePictureUI runs first and reused
		/// by both after that. A friend therefore gets only one loader object.
		/// </summary>
		private library.render.ExternalSprite exSprite;
		/// <summary>
		/// Used when there are only sprites...:
		/// </summary>
		private Sprite profileSprite;
		private WWW profileSpriteRequest;
		
		public Friend()
		{}
		
		
		/// <summary>
		/// Splits at the first space. For example, "Ann Lee Smith" gives the forename "Ann", and
		/// getSurName gives "Lee Smith".
		/// </summary>
		public string getForeName()
		{
			int spacePos = name.IndexOf(" ");
			if (spacePos != -1)
			{
				return library.render.TextUtils.trim(name.Substring(0, spacePos));
			}
			return name;
		}
		
		public string getSurName()
		{
			int spacePos = name.IndexOf(" ");
			if (spacePos != -1)
			{
				return library.render.TextUtils.trim(name.Substring(spacePos+1));
			}
			return string.Empty;
		}
		
		public string fullName()
		{
			return library.render.TextUtils.trim(name);
		}
		
		public string shortName()
		{
			string fname = getForeName();
			// This compares against the untrimmed name. A one-word name is therefore returned
			// whole.
			if (fname == name) // forename is full name, thus one word, short!
			{
				return fname;
			}
			
			string sname = getSurName();
			if (sname.Length > 0)
			{
				// Keeps the first letter of the surname. For example, "Ann Lee Smith" becomes "Ann
				// L".
				return fname + ' ' + sname.Substring(0, 1);
			}
			return fname;
		}
		
		public string facebookId()
		{
			return this.fbID;
		}
		
		public void markSelected()
		{
			selected = true;
		}
		
		public void clearSelected()
		{
			selected = false;
		}
		
		public bool toggleSelected()
		{
			selected = !selected;
			return selected;
		}
		
		public bool isSelected()
		{
			return selected;
		}
		
		public int getType()
		{
			// The checks run in priority order, so a player flagged as both "me" and a gamer
			// counts as TYPE_PLAYER.
			if (isMe()) return Friend.TYPE_PLAYER;
			if (isGameplayer()) return Friend.TYPE_FRIEND;
			if (isFake()) return Friend.TYPE_VIRTUAL;
			return Friend.TYPE_NONPLAYER;
		}
		
		public string zenrilioId()
		{
			return uid;
		}
		
		public string thirdpartyId()
		{
			return null;
		}
		
		public string graphicUrl(bool large = true)
		{
			return url;
		}
		
		public UnityEngine.Sprite getProfilePicture(Transform parentTrans, int width = 50, int height = 50 )
		{
			// When offline, the method returns null and creates no loader, so a later online call
			// can still create one.
			if(!SystemParameters.isOnline() )
			{
				return null;
			}
			
			if( exSprite == null )
			{
				string newUrl = url;
				// Only non-zero sizes are added to the URL. For example, width 50 and height 0
				// give "?width=50", and 0 by 0 adds nothing.
				if( width != 0 && height != 0 )
				{
					newUrl += ("?width=" + width + "&height=" + height);
				}
				else if( width != 0 ){
					newUrl += ("?width=" + width);
				}
				else if( height != 0 ){
					newUrl += ("?height=" + height);
				}	
				GameObject newObject = new GameObject ();
				newObject.transform.parent = parentTrans;
				newObject.name = name + " Image";
				exSprite = newObject.AddComponent<library.render.ExternalSprite>();
				exSprite.Width = width;
				exSprite.Height = height;
				exSprite.URL = newUrl;
				
				newObject.transform.localPosition = new Vector3( .1F, .2F, -.1F );
				newObject.transform.localScale = new Vector3( 3, 3, 3 );	
			}
			// Returns whatever the loader currently holds, so the result can differ from one call
			// to the next while loading.
			return exSprite.SpriteImage;
		}

		public Sprite getProfilePictureUI(Transform parentTrans, int width = 50, int height = 50 )
		{
			if(!SystemParameters.isOnline() ) {
				return null;
			}
			// Creates the loader child object only once, so repeated calls while the picture is
			// still loading reuse it; the parent's Image is set once the sprite has loaded.
			if( exSprite == null ) {
				string newUrl = url;
				if( width != 0 && height != 0 )
				{
					newUrl += ("?width=" + width + "&height=" + height);
				}
				else if( width != 0 ){
					newUrl += ("?width=" + width);
				}
				else if( height != 0 ){
					newUrl += ("?height=" + height);
				}	
				GameObject newObject = new GameObject ();
				newObject.transform.SetParent(parentTrans);
				newObject.name = name + " Image";
				exSprite = newObject.AddComponent<library.render.ExternalSprite>();
				exSprite.IsUI = true;
				exSprite.Image = parentTrans.gameObject.GetComponent<UnityEngine.UI.Image>();
				exSprite.Width = width;
				exSprite.Height = height;
				exSprite.URL = newUrl;
				newObject.transform.localPosition = new Vector3( .1F, .2F, -.1F );
			}
			else if( exSprite.SpriteImage != null )
			{
				UnityEngine.UI.Image dp = parentTrans.gameObject.GetComponent<UnityEngine.UI.Image>();
				if( dp != null )
				{
					dp.sprite = exSprite.SpriteImage;
				}
			}
			return exSprite.SpriteImage;
		}
		
		/// <summary>
		/// Works by polling. The first online call only starts the download and returns null. A
		/// later call after the download completes builds the sprite, then the result is cached.
		/// The width and height only size the sprite's rectangle, taken from the texture's origin,
		/// and are not sent with the request.
		/// </summary>
		public Sprite getProfileSprite(int width = 50, int height = 50 )
		{
			if( profileSprite == null && SystemParameters.isOnline() )
			{
				if( profileSpriteRequest == null )
				{
					profileSpriteRequest = new WWW( url );
				}
				else 
				{
					if( profileSpriteRequest.isDone )
					{
						profileSprite = Sprite.Create(profileSpriteRequest.texture, new Rect(0, 0, width, height), new Vector2(0, 0), 100);
					}
				}
			}
			return profileSprite;
		}

		public bool isGameplayer()
		{
			return _isGamer;
		}
		
		public bool isFake()
		{
			return false;
		}
		
		public bool isMe()
		{
			return _isMe;
		}
		
		public string getGender()
		{
			return gender;
		}
		
		public bool isOnline()
		{
			return false;
		}
		
		public int getTrackingValue(string key)
		{
			// The player's own values come from persistent TrackingStore counters. Other friends'
			// values come from the tracking dictionary loaded from JSON.
			if (isMe())
				return TrackingStore.getCounter(key, 0, false);
			
			if (tracking == null)
				return 0;
			
			if (!tracking.ContainsKey(key))
				return 0;
			
			// The value goes through a string so that any boxed number type parses. For example, a
			// stored long 5 becomes "5" and then 5.
			return int.Parse(System.Convert.ToString(tracking[key]));
			
		}
		
		public void changeTrackingValue(string key, int num = 1)
		{
			if (tracking == null)
				tracking = new Dictionary<string, object>();
			
			// Replaces the stored value rather than adding to it, so num is the new value, 1 by
			// default.
			if (isMe()) {
				TrackingStore.setCounter(key, num, false);
			} else {
				tracking[key] = num;
			}

		}
		
		public string getDataValue(string key)
		{
			// Returns null when no userData was loaded and an empty string when only the key is
			// missing. getCurrency treats both as no value.
			if (userData == null)
				return null;
			
			if (userData.ContainsKey(key))
				return System.Convert.ToString(userData[key]);
			
			return string.Empty;
		}
		
		public string getCurrency()
		{
			if (string.IsNullOrEmpty(getDataValue("currency")))
				return "USD";
			return getDataValue("currency");
		}
		
		public float getUSDExchangeRate()
		{
			if (getCurrency() == "USD")
				return 1;
			
			string rate = null;
			float normalization;
			// usd_exchange takes priority and is inverted, so "0.5" gives 2.0. Otherwise
			// currency_exchange is used with a factor of 10, so "5" gives 2.0. When neither is
			// present the rate is 1.
			if (string.IsNullOrEmpty(getDataValue("usd_exchange"))) {
				if (string.IsNullOrEmpty(getDataValue("currency_exchange")))
					return 1;
				rate = getDataValue("currency_exchange");
				normalization = 10.0f / float.Parse(rate);
			} else {
				rate = getDataValue("usd_exchange");
				normalization = 1.0f / float.Parse(rate);
			}
			return normalization;
		}
		
		public float getCreditsExchangeRate()
		{
			// Scales the USD rate by 0.1. For example, a rate of 2.0 gives 0.2.
			return getUSDExchangeRate() * 0.1f;
		}
		
		public void resetTieBreaker()
		{
			tie = 0;
		}
		
		/// <summary>
		/// The random part is 1 to 254 and is drawn once until resetTieBreaker; the type in the high
		/// bits dominates the ordering.
		/// </summary>
		public int tieBreaker()
		{
			if(tie == 0)
				tie = Random.Range(1, 255);
			
			// The type is shifted into bit 16 and above, so it outranks the random part. For
			// example, a friend (type 2) with a random part of 7 gives 131072 + 7 = 131079.
			return tie + (getType()<<16);
		}
		
		public bool canInvite (int cooldown = 86400)
		{
			// Only non-players can be invited. After that, the time since the last invite must
			// reach the cooldown.
			if (getType() != Friend.TYPE_NONPLAYER)
				return false;
			
			long past = GameHandler.getWallTime(false) - timeInvited();
			
			if (past < cooldown)
				return false;
			
			return true;
		}


		private bool inBloomFilter(string name)
		{
			return false;
		}
		
		private void addToBloomFilter(string name)
		{}
		
		/// <summary>
		/// The invite time lives only in this object. Zero means not invited in this session.
		/// </summary>
		public int timeInvited()
		{
			if (this.timeInvitedVal > 0)
				return this.timeInvitedVal;
			
			return 0;
		}
		
		public void markInvited()
		{
			// Besides the in-memory time for this friend, the method also records a single
			// persistent "last_invite" counter that all friends share.
			timeInvitedVal = (int) GameHandler.getWallTime(false);
			TrackingStore.setCounter("last_invite", (int) GameHandler.getWallTime(false), false);
		}
		
		public bool hasInvited()
		{
			return timeInvited() > 0;
		}
		
		public bool canGift(int cooldown = 86400)
		{
			return canPerformAction("gift", cooldown);
		}
		
		public int timeGifted()
		{
			return this.getActionTime("gift");
		}
		
		public void markGifted()
		{
			this.markAction("gift");
		}
		
		public bool hasGifted()
		{
			return this.hasPerformedAction("gift");
		}
		
		public bool canRequest(int cooldown = 86400)
		{
			return canPerformAction("request", cooldown);
		}
		
		public int timeRequested()
		{
			return this.getActionTime("request");
		} 
		
		public void markRequested()
		{
			this.markAction("request");
		}
		
		public bool hasRequested()
		{
			return this.hasPerformedAction("request");
		}
		
		public void markAction(string action)
		{
			// The key combines the action and the Facebook id. For example, a gift to id 123 is
			// stored under "friend_action_gift_123", so it persists even when this Friend object
			// is rebuilt.
			TrackingStore.setCounter("friend_action_" + action + '_' + this.facebookId(), (int)GameHandler.getWallTime(false), false);
			
		}
		
		public int getActionTime(string action)
		{
			return TrackingStore.getCounter("friend_action_" + action + '_' + this.facebookId(), 0, false);
		}
		
		public bool canPerformAction(string action, int cooldown = 86400)
		{
			// When the action was never performed, the stored time is 0, so the elapsed value
			// equals the full current wall time.
			return (GameHandler.getWallTime(false) - this.getActionTime(action) >= cooldown);
		}
		
		public bool hasPerformedAction(string action)
		{
			return (this.getActionTime(action) > 0);
		}
		
		/// <summary>
		/// Load Profile Data (From Serialised JSON Facebook File!).
		/// </summary>
		/// <param name='data'>
		/// Data.
		/// </param>
		public void load(Dictionary<string, object> data, bool isMe = false, bool isGamer = true)
		{		
			// The player's own tracking dictionary is never loaded here, because getTrackingValue
			// reads the player's values from TrackingStore.
			if(!isMe && data.ContainsKey("tracking"))
			{	
				tracking     = (Dictionary<string, object>)data["tracking"];				
			}	

			// Fields from the nested "message" dictionary are applied first. Top-level keys and
			// the top-level userData below then overwrite them.
			if( data.ContainsKey("message") )
			{
				var messageDict = (Dictionary<string, object>)data["message"];
				if( messageDict != null )
				{
					name         = (string)messageDict["name"];
					url          = (string)messageDict["url"];
					uid          = (string)messageDict["uid"];
					if(messageDict.ContainsKey("fbuid") )	{
						// fbuid may hold a number, so it is converted to a string, while id is
						// cast directly and must already be a string.
						fbID     = System.Convert.ToString(messageDict["fbuid"]);
					}
					else if( messageDict.ContainsKey("id") ) {
						fbID     = (string)messageDict["id"];
					}
					if( messageDict.ContainsKey("userData") )
					{
						userData = (Dictionary<string, object>)messageDict["userData"];
						// Gender is taken only when it is not already set, so the first gender
						// found is kept. A name in userData overrides the plain name.
						if( gender == null && userData.ContainsKey("gender") ){
							gender   = (string)userData["gender"];
						}
						if(userData.ContainsKey("name") ) {
							name     = (string)userData["name"];
						}
						if(fbID == null && userData.ContainsKey("fb_id") ){
							fbID     = (string)userData["fb_id"];
						}
					}
				}
			}
			
			_isGamer = isGamer;
			_isMe = isMe;
			if(data.ContainsKey("name"))
			{
				name     = (string)data["name"];
			}
			if(data.ContainsKey("url"))
			{
				url      = (string)data["url"];
			}
			if(data.ContainsKey("uid"))
			{
				uid      = (string)data["uid"];
			}
			if(data.ContainsKey("fbuid")) {
				fbID     = System.Convert.ToString(data["fbuid"]);
			}
			else if( data.ContainsKey("id") ) {
				fbID     = (string)data["id"];
			}
			if(data.ContainsKey("userData"))
			{
				userData = (Dictionary<string, object>)data["userData"];
				if(gender == null && userData.ContainsKey("gender")){
					gender   = (string)userData["gender"];
				}
				if(userData.ContainsKey("name")){
					name     = (string)userData["name"];
				}
				if(fbID == null && userData.ContainsKey("fb_id")){
					fbID     = (string)userData["fb_id"];
				}
			}
			
			// When a Facebook id is known, the picture URL is rebuilt from it and replaces any url
			// from the data.
			if( fbID != null ) {
				url = "http://graph.facebook.com/" + fbID + "/picture";
			}
			if (!isMe) {
				Debug.Log("FRIEND: " + name + ", url: " + url + ", fbID: " + fbID);
			}
		}
	}
	
}
