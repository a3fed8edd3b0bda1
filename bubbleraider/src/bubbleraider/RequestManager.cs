/*
 * Sends game requests, gifts and invites through FacebookConnect and turns the incoming app
 * requests into a list of RequestItem objects. A send stores the request, its title and a
 * comma-joined list of Facebook ids in fields, and showRequestWindow then opens the dialog with
 * handleResponse as its callback. handleResponse reads those fields, marks the matching friends,
 * and reports through the invite callback. Received requests come back into playerRequests, which
 * rebuilds giftList and hands it to the gift-list callback. Both callbacks must be registered
 * before a send or fetch, since neither is checked for null.
 */
using UnityEngine;

namespace bubbleraider
{

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using library.social;

    /// <summary>
    /// Lives on a GameObject that Start renames and keeps across scene loads, so one instance holds
    /// the friend list and the in-flight request state for the whole session.
    /// </summary>
    public class RequestManager : MonoBehaviour
    {

        /// <summary>
        /// Receives the rebuilt giftList from playerRequests; set through setGiftListCallback.
        /// </summary>
        private requestCallbackFctn requestCallback;
        /// <summary>
        /// Called from handleResponse with (true, number of recipient ids) on a send, or (false, 0)
        /// on a cancel.
        /// </summary>
        private sentInvCallbackFctn sentInvCallback;

        /// <summary>
        /// Set false when a dialog opens and true only when a response lists recipients; a null
        /// response leaves it false.
        /// </summary>
        private bool requestSentComplete = false;

        /// <summary>
        /// The lookup table for getFriendByFBId; AddFriendsToList replaces it with the caller's
        /// list reference.
        /// </summary>
        private List<Friend> friends = new List<Friend>();

        //cached data
        private List<Friend> lastUserRequests;

        public delegate void requestCallbackFctn(List<RequestItem> items);

        public delegate void sentInvCallbackFctn(bool sent, int amount);

        //list of current gifts
        private List<RequestItem> giftList;

        /// <summary>
        /// Copied from the last sendRequest call; markingFriends marks nobody while it is false.
        /// </summary>
        private bool markOnComplete = false;

        //used on SENDING a request
        private string currentRecipients;

        /// <summary>
        /// The request whose dialog is open; markingFriends reads it to choose between gifted and
        /// requested.
        /// </summary>
        private RequestItem currentRequest;

        private string currentTitle;

        /// <summary>
        /// The previous currentRequest kept by clearCurrentRequest, used by markingFriends when no
        /// current request remains.
        /// </summary>
        private RequestItem lastRequest;

        private int MAX_REQUEST_WINDOW = 50;

        /// <summary>
        /// Built by fakeRequests and fed to playerRequests by HandleFakeRequest; until fakeRequests
        /// runs it is null, which playerRequests logs and treats as empty.
        /// </summary>
        private Dictionary<string, object> fakeRequestObj;

        // Use this for initialization
        public void Start()
        {

            //init some vars
            this.gameObject.name = "RequestManager";
            DontDestroyOnLoad(this.gameObject);


        }

        public void AddFriendsToList(List<Friend> friends)
        {

            this.friends = friends;
        }

        public bool requestSent()
        {
            return this.requestSentComplete;
        }

        public void setGiftListCallback(requestCallbackFctn requestCallbackFctn)
        {
            this.requestCallback = requestCallbackFctn;
        }

        public void setInvCallback(sentInvCallbackFctn callback)
        {
            this.sentInvCallback = callback;
        }

        public Dictionary<string, object> createFakeRequest()
        {

            return new Dictionary<string, object>();

        }

        /// <summary>
        /// Builds a response map shaped like the one playerRequests parses, keyed "0", "1", ...
        /// with one entry per item: 10 entries by default, or requests.Count when a list is given,
        /// so an empty list yields an empty map. Only the count of the list is used, and each entry
        /// carries the same gift payload.
        /// </summary>
        public void fakeRequests(List<RequestItem> requests = null, int delay = 2000)
        {

            this.fakeRequestObj = new Dictionary<string, object>();
            var requestCount = 10;

            if (requests != null)
            {
                requestCount = requests.Count;
            }
            for (var i = 0; i < requestCount; i++)
            {

                var newItem = new Dictionary<string, object>();
                // UnityEngine.Random.Range with ints excludes the maximum, so ids fall in 4369 to
                // 65534.
                newItem["id"] = UnityEngine.Random.Range(4369, 65535);

                //from
                Dictionary<string, object> from = new Dictionary<string, object>();
                from.Add("id", i);
                from.Add("name", "Fakey Fakington");
                newItem["from"] = from;

                //type and data fields
                var requestItem = new RequestItem();
                requestItem.setType(RequestItem.TYPE_GIFT);
                requestItem.setObjectId(12);
                requestItem.setObjectQuantity(2);
                requestItem.setMessage("Here is a test request!");

                newItem["type"] = requestItem.getTypeName();
                newItem["data"] = requestItem.getEncodedData();
                newItem["message"] = requestItem.getMessage();
                this.fakeRequestObj.Add(Convert.ToString(i), newItem);                
            }
        }

        public void HandleFakeRequest()
        {
            this.playerRequests(this.fakeRequestObj);
        }

        /// <summary>
        /// Replaces giftList with a fresh list each call, parses every value of the map into a
        /// RequestItem in enumeration order, and passes the list to requestCallback. Each value
        /// must be a Dictionary&lt;string, object&gt;; the catch only handles UnityException, so
        /// other exceptions such as a failed cast reach the caller and the callback is not invoked.
        /// </summary>
        private void playerRequests(Dictionary<string, object> contents)
        {

            try
            {
                giftList = new List<RequestItem>();

                if (contents is null)
                {
                    Debug.LogError("gift list had null contents");
                    contents = new Dictionary<string, object>();
                }

                // Null contents reach this foreach as an empty map, so the callback gets an empty list.
                foreach (var recItem in contents)
                {
                    Dictionary<string, object> item = (Dictionary<string, object>)contents[recItem.Key];
                    RequestItem giftItem = new RequestItem();

                    giftItem.parseRequestResponse(item);
                    giftList.Add(giftItem);
                }

                this.requestCallback(giftList);

            }
            catch (UnityException ex)
            {
                Debug.LogError("error on processing request list");
                Debug.LogError(ex);
            }
        }

        public List<RequestItem> getRecievedRequests()
        {
            return this.giftList;
        }


        public void deleteRequest(RequestItem item)
        {
            var list = new List<RequestItem>();
            list.Add(item);
            this.deleteRequests(list);
        }

        /// <summary>
        /// Removes each non-null item from giftList when it is present, tallies items per type name
        /// in deleteDict (two gifts give that type name a count of 2), and asks FacebookConnect to
        /// delete each item by id, one call per item. A null or empty list returns before any work.
        /// </summary>
        public void deleteRequests(List<RequestItem> items)
        {

            Debug.Log("deleting requests");

            try
            {
                Debug.Log("********************* ITEMS TO DELETE COUNT: " + (items != null ? items.Count : 0) + "****************");
                if (items == null || items.Count == 0)
                {
                    return;
                }


                Dictionary<string, object> deleteDict = new Dictionary<string, object>();

                for (var i = 0; i < items.Count; i++)
                {

                    var item = items[i];
                    if (item != null)
                    {

                        if (this.giftList != null && this.giftList.IndexOf(item) != -1)
                        {
                            this.giftList.Remove(item);
                        }

                        if (deleteDict.ContainsKey(item.getTypeName()) == false)
                        {
                            deleteDict[item.getTypeName()] = 1;
                        }
                        else
                        {
                            deleteDict[item.getTypeName()] = Int32.Parse(Convert.ToString(deleteDict[item.getTypeName()])) + 1;
                        }
                        Debug.Log("********************** Delete: " + item.getId() + "**************************************");
                        FacebookConnect.getInstance().deleteFacebookRequest(item.getId());
                    }
                }
            }
            catch (UnityException ex)
            {
                Debug.LogWarning(ex);
            }
        }


        /// <summary>
        /// A response with a "to" entry counts as sent: its value is split on commas, e.g. "11,22"
        /// gives two ids, the friends are marked, and the invite callback gets (true, 2).
        /// currentRequest is not cleared on that path, so markingFriends can still read it. A null
        /// response only clears the request and calls no callback. lastUserRequests is dropped in
        /// every case.
        /// </summary>
        public void handleResponse(IDictionary<string, object> responseData)
        {

            if (responseData != null)
            {
                if (responseData.ContainsKey("to"))
                {

                    requestSentComplete = true;
                    Debug.Log("request response" + responseData["to"]);


                    //mark:
                    string[] users = responseData["to"].ToString().Split(',');
                    this.markingFriends(users);
                    this.sentInvCallback(true, (users != null) ? users.Length : 0);
                }
                else
                {
                    // A cancel never counts as sent.
                    this.requestSentComplete = false;

                    this.clearCurrentRequest();
                    this.sentInvCallback(false, 0);
                    Debug.Log("request response cancelled" + responseData);
                }
                Debug.Log("******************************************************************");

            }
            else
            {
                Debug.LogWarning("request response was null");
                this.clearCurrentRequest();
            }
            Debug.Log("LastUsers: " + lastUserRequests + " MarkOnComplete: " + markOnComplete + " LastRequest: " + lastRequest);

            lastUserRequests = null;
        }

        /// <summary>
        /// For each id, looks in friends first and then in lastUserRequests, which is why
        /// handleResponse calls this before it nulls that cache. Non-players are marked invited;
        /// players are marked by the request type, gift giving gifted and request giving requested,
        /// while other types such as invites mark nothing. With no current or last request a player
        /// is marked gifted.
        /// </summary>
        protected void markingFriends(string[] users)
        {
            Debug.Log("FRIENDS IDS TO MARK: " + users);
            if (markOnComplete && users != null)
            {
                foreach (var user in users)
                {

                    var friend = this.getFriendByFBId(user);

                    if (friend == null && lastUserRequests != null)
                    {
                        //get recipients from cache
                        for (var j = 0; j < lastUserRequests.Count; j++)
                        {
                            if (lastUserRequests[j].facebookId() == user)
                            {
                                friend = lastUserRequests[j];
                                break;
                            }
                        }
                    }

                    if (friend != null)
                    {

                        if (friend.getType() == Friend.TYPE_NONPLAYER)
                        {
                            Debug.Log("marking " + friend.fullName() + " as invited");
                            friend.markInvited();
                        }
                        else
                        {

                            var request = currentRequest;

                            if (request == null)
                            {
                                request = lastRequest;
                            }

                            if (request != null)
                            {
                                if (request.getType() == RequestItem.TYPE_GIFT)
                                {
                                    Debug.Log("marking " + friend.fullName() + " as gifted");
                                    friend.markGifted();
                                }
                                else if (request.getType() == RequestItem.TYPE_REQUEST)
                                {
                                    Debug.Log("marking " + friend.fullName() + " as requested");
                                    friend.markRequested();
                                }
                            }
                            else
                            {
                                Debug.Log("marking " + friend.fullName() + " as gifted");
                                friend.markGifted();
                            }

                        }

                    }
                }
            }
        }

        /// <summary>
        /// Fetches the pending app requests; FacebookConnect passes the result to playerRequests,
        /// which ends in requestCallback.
        /// </summary>
        public void requestRequests()
        {
            FacebookConnect.getInstance().getAppRequest(this.playerRequests);
        }

        private string escapeString(string input)
        {
            return input.Replace("/(['\\])/g", "\\$1");
        }

        /// <summary>
        /// Joins facebookId values with commas and no trailing separator, e.g. three friends give
        /// "1,2,3"; null or empty input gives an empty string.
        /// </summary>
        private String getUserIdString(List<Friend> users)
        {
            if (users == null || users.Count == 0)
            {
                return string.Empty;
            }

            var idString = string.Empty;
            for (var i = 0; i < users.Count; i++)
            {
                idString += users[i].facebookId();
                if (i != users.Count - 1)
                {
                    idString += ',';
                }
            }

            return idString;
        }

        /// <summary>
        /// The factory builds the request from key and _params; when it returns null nothing is
        /// sent, lastUserRequests stays as it was, and false is returned.
        /// </summary>
        public bool sendRequestItem(string key, List<Friend> users, Dictionary<string, object> _params = null, bool markOnComplete = true)
        {
            var item = GraphObjectFactory.getInstance().getRequest(key, _params);

            if (item == null)
            {
                return false;
            }


            //to keep track of the users 
            this.lastUserRequests = users;

            //create user id lists:
            var userIds = this.getUserIdString(users);

            return this.sendRequest(item, item.getWindowTitle(), userIds, markOnComplete);
        }

        public bool sendUserRequest(RequestItem request, List<Friend> users, bool markOnComplete = true)
        {

            //to keep track of the users 
            this.lastUserRequests = users;

            //create user id lists:
            var userIds = this.getUserIdString(users);

            return this.sendRequest(request, request.getWindowTitle(), userIds, markOnComplete);
        }

        public bool sendUserInvite(string windowTitle, string text, List<Friend> users, bool markOnComplete = true)
        {
            //to keep track of the users 
            this.lastUserRequests = users;

            //create user id lists:
            var userIds = this.getUserIdString(users);

            return this.sendInvite(windowTitle, text, userIds, markOnComplete);

        }

        /// <summary>
        /// Moves a non-null currentRequest into lastRequest before clearing, so a null
        /// currentRequest keeps the older lastRequest available to markingFriends.
        /// </summary>
        private void clearCurrentRequest()
        {
            if (this.currentRequest != null)
            {
                this.lastRequest = this.currentRequest;
            }
            this.currentRecipients = null;
            this.currentRequest = null;
            this.currentTitle = null;
        }

        /// <summary>
        /// Keeps only recipient ids found in friends whose canRequest(86400) is true; when none
        /// pass, validRecipients stays null and the dialog opens without preset recipients. An
        /// empty recipient string splits to one empty id, which only matches a friend whose id is
        /// empty. The dialog opens regardless and the method always returns true.
        /// </summary>
        private bool showRequestWindow()
        {

            //copy data to local vars
            var request = this.currentRequest;
            var title = this.currentTitle;
            // Copied before the null replacement below, so the log shows the recipients as given.
            var userIds = currentRecipients;

            if (currentRecipients == null)
                currentRecipients = string.Empty;

            var recipients = currentRecipients.Split(',');

            //check if friends can be requested

            string[] validRecipients = null;
            if (recipients.Length > 0)
            {
                var validUsers = new List<string>();
                for (var i = 0; i < recipients.Length; i++)
                {
                    var friend = this.getFriendByFBId(recipients[i]);

                    if (friend != null && friend.canRequest(86400))
                    {
                        validUsers.Add(recipients[i]);
                    }
                }

                if (validUsers.Count > 0)
                {
                    validRecipients = validUsers.ToArray();
                }

                // Friends are marked by handleResponse once the dialog reports them sent, so a
                // cancelled dialog leaves them unmarked.

            }

            try
            {

                this.requestSentComplete = false;

                Debug.Log("--- creating new gift ---");
                Debug.Log("window title: " + title);
                Debug.Log("--------------------------");
                Debug.Log("* Message: " + request.getMessage());
                Debug.Log("* Title: " + title);
                Debug.Log("* User: " + userIds);
                Debug.Log("* Data: " + request.getEncodedData());
                Debug.Log("* WindowTitle: " + title);
                Debug.Log("* OpenGraphId: " + request.getOpenGrapId());

                FacebookConnect.getInstance().appRequest(request.getMessage(), request.getOpenGrapId(), validRecipients, request.getEncodedData(), title, request.getAction(), this.handleResponse);
            }
            catch (UnityException ex)
            {
                Debug.LogWarning(ex);
            }

            return true;
        }

        /// <summary>
        /// Overwrites the in-flight state, so a second call before handleResponse runs replaces the
        /// first request that markingFriends will see.
        /// </summary>
        public bool sendRequest(RequestItem request, string windowTitle, string user = "", bool markOnComplete = true)
        {

            this.markOnComplete = markOnComplete;

            this.currentTitle = windowTitle;
            this.currentRequest = request;
            this.currentRecipients = user;

            return this.showRequestWindow();
        }

        //invite user to the app
        public bool sendInvite(string windowTitle, string text, string user = "", bool markOnComplete = true)
        {
            // Invites go through the same dialog as a TYPE_INVITE request, so markingFriends marks
            // player recipients of an invite with nothing.
            var request = new RequestItem();
            request.setType(RequestItem.TYPE_INVITE);
            request.setMessage(text);
            request.setWindowTitle(windowTitle);
            return this.sendRequest(request, windowTitle, user, markOnComplete);

        }

        /// <summary>
        /// Linear scan that returns the first friend whose facebookId equals id, or null for a null
        /// or unknown id.
        /// </summary>
        public Friend getFriendByFBId(string id)
        {

            if (id is null)
            {
                return null;
            }

            for (var i = 0;i < friends.Count;i++)
            {
                var item = friends[i];

                if (item.facebookId() == id)
                {
                    return item;
                }
            }

            return null;
        }


    }
}
