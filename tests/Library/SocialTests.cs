/*
 * Tests library.social through the engine host's Facebook layer. It covers login, app requests
 * sent, read and deleted, feed posts, Graph API calls, invites and purchases. It also covers
 * Friend parsing, friend cooldowns kept in TrackingStore, profile pictures loaded through
 * ExternalSprite, request building in GraphObjectFactory from opengraph JSON and a weights CSV,
 * and RequestItem payload encoding. Facebook calls finish in later frames, so the tests run engine
 * frames before checking callbacks or the host log. Assets keeps a static instance, which is
 * cleared after each test so resources are read afresh.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Facebook.Unity;
using library.data;
using library.game;
using library.render;
using library.social;
using library.sys;
using library.util;
using UnityEngine;
using Xunit;

public class SocialTests : EngineTest
{
    /// <summary>
    /// The user id the host reports after login.
    /// </summary>
    const string Me = "100000000000001";

    /// <summary>
    /// Exposes Assets' static instance so it can be nulled; the next getInstance then builds a new
    /// one.
    /// </summary>
    class FreshAssets : Assets
    {
        public static void Clear() { instance = null; }
    }

    public override void Dispose()
    {
        FreshAssets.Clear();
        base.Dispose();
    }

    /// <summary>
    /// Logs out first so that LogIn always starts a new session, then runs one frame for the login
    /// to finish.
    /// </summary>
    static FacebookConnect SignIn()
    {
        FacebookConnect fb = FacebookConnect.getInstance();
        fb.LogOut();
        fb.LogIn();
        EngineHost.RunFrames(1);
        return fb;
    }

    static Friend LoadFriend(string json, bool isMe = false, bool isGamer = true)
    {
        Friend friend = new Friend();
        friend.load(new JsonSerialiser().deserialise(json), isMe, isGamer);
        return friend;
    }

    /// <summary>
    /// The callback gives a map keyed data0, data1 and so on in order. The assertion checks that
    /// shape before the values are returned as a list.
    /// </summary>
    static List<Dictionary<string, object>> Inbox(FacebookConnect fb)
    {
        Dictionary<string, object> got = null;
        fb.getAppRequest(c => got = c);
        EngineHost.RunFrames(1);
        Assert.Equal(Enumerable.Range(0, got.Count).Select(i => "data" + i), got.Keys);
        return got.Values.Cast<Dictionary<string, object>>().ToList();
    }

    [Fact]
    public void LogInGivesUserIdAndToken()
    {
        FacebookConnect fb = FacebookConnect.getInstance();
        fb.LogOut();
        int calls = 0;
        fb.init(() => calls++);
        fb.LogIn();
        // Login does not finish at once; the init callback fires exactly once after two frames.
        Assert.False(fb.isLoggedIn());
        EngineHost.RunFrames(2);

        Assert.True(fb.isLoggedIn());
        Assert.Equal(1, calls);
        Assert.Equal(Me, fb.getUserId());
        Assert.StartsWith("standin-", fb.getAccessToken());
    }

    [Fact]
    public void AppRequestIsSentReadBackAndDeleted()
    {
        FacebookConnect fb = SignIn();
        string data = Guid.NewGuid().ToString("N");
        IDictionary<string, object> answer = null;
        fb.appRequest("A life for you", "og1", new[] { Me }, data, "Gift", OGActionType.SEND, r => answer = r);
        // The answer only arrives on a later frame.
        Assert.Null(answer);
        EngineHost.RunFrames(1);
        Assert.Equal(Me, answer["to"]);

        Dictionary<string, object> sent = Inbox(fb).Single(r => (string)r["data"] == data);
        Assert.Equal("A life for you", sent["message"]);
        // A stored request's id is the request id and the recipient id joined by an underscore.
        Assert.Equal(answer["request"] + "_" + Me, sent["id"]);

        fb.deleteFacebookRequest((string)sent["id"]);
        EngineHost.RunFrames(1);
        // After deletion the request no longer appears in the inbox, and a confirmation is logged.
        Assert.DoesNotContain(Inbox(fb), r => (string)r["data"] == data);
        Assert.Contains("Log: Deleted Requests", EngineHost.Log);
    }

    [Fact]
    public void RequestCancelsAndErrorsReachNoFurther()
    {
        FacebookConnect fb = SignIn();
        IDictionary<string, object> answer = null;
        // With no recipients, the request comes back marked cancelled.
        fb.appRequest("Hi", "og1", new string[0], "", "Ask", OGActionType.ASKFOR, r => answer = r);
        EngineHost.RunFrames(1);
        Assert.Equal(true, answer["cancelled"]);

        // Deleting an unknown id logs the error instead of throwing.
        fb.deleteFacebookRequest("nope");
        EngineHost.RunFrames(1);
        Assert.Contains("Log: ERROR: (#100) Unknown request nope", EngineHost.Log);
        // Logging in while already logged in only writes a log line.
        fb.LogIn();
        Assert.Contains("Log: ######   Already Logged IN   #####", EngineHost.Log);

        // configAjax sets a user id that stays in place after LogOut.
        fb.configAjax("sid", "uid7", "");
        fb.LogOut();
        Assert.False(fb.isLoggedIn());
        Assert.Equal("uid7", fb.getUserId());
        answer = null;
        Dictionary<string, object> inbox = null;
        // While logged out, requests, inbox reads and API calls never call back, and no post is
        // made; only an error is logged.
        fb.appRequest("Hi", "og1", new[] { "5" }, "", "Ask", OGActionType.ASKFOR, r => answer = r);
        fb.getAppRequest(c => inbox = c);
        fb.facebookAPICall("/me/scores/", new Dictionary<string, string> { { "score", "1" } });
        EngineHost.RunFrames(2);
        Assert.Null(answer);
        Assert.Null(inbox);
        Assert.Contains("Log: ERROR: The user is not logged in.", EngineHost.Log);
        Assert.DoesNotContain(EngineHost.Log, l => l.Contains("POSTCALL"));
    }

    [Fact]
    public void FeedPostApiCallInviteAndPurchase()
    {
        FacebookConnect fb = SignIn();
        // With (0,1,0) the post is logged as permitted and goes through ShareLink. With (1,0,1) it
        // is logged as not permitted.
        fb.setFacebookPermissions(0, 1, 0);
        fb.postFeed("Level 3 done", "Raid on");
        fb.setFacebookPermissions(1, 0, 1);
        fb.postFeed("again", "Raid on");
        Assert.Contains("Log: FEEDPOST LINK: http://apps.facebook.com/evilisland/, HasPermission: True", EngineHost.Log);
        Assert.Contains("Log: FEEDPOST LINK: http://apps.facebook.com/evilisland/, HasPermission: False", EngineHost.Log);
        Assert.Contains("Log: FB.ShareLink: http://apps.facebook.com/evilisland/ Raid on FEEDPOST: Level 3 done", EngineHost.Log);

        // The API call's parameters are posted and logged back as JSON.
        fb.facebookAPICall("/me/scores/", new Dictionary<string, string> { { "score", "5" } });
        IAppInviteResult invite = null;
        fb.setAppInvCallback(r => invite = r);
        fb.appInviteMobile("http://app.example/invite");
        EngineHost.RunFrames(1);
        Assert.Contains("Log: POSTCALL: /me/scores/", EngineHost.Log);
        Assert.Contains("Log: Result: {\"score\":\"5\"}", EngineHost.Log);
        Assert.Equal(true, invite.ResultDictionary["didComplete"]);

        // A purchase goes out as an external FB.ui call. Its opengraph URL carries the product id,
        // language and version, and the request id is passed along.
        fb.Purchase("gems_10", "req9");
        string call = EngineHost.Log.Single(l => l.StartsWith("Log: ExternalCall: FB.ui"));
        Assert.Contains("opengraph?pid=gems_10&lang=en-US&ver=1'", call);
        Assert.Contains("request_id: 'req9'", call);
    }

    [Fact]
    public void FriendLoadsFromJson()
    {
        // Fields are read from the message wrapper. The two spaces in the name still split into
        // forename and surname.
        Friend friend = LoadFriend("{\"message\":{\"name\":\"Jane  Smith\",\"url\":\"http://x/p.jpg\",\"uid\":\"u1\",\"fbuid\":1234,\"userData\":{\"gender\":\"female\"}}}");

        Assert.Equal("Jane", friend.getForeName());
        Assert.Equal("Smith", friend.getSurName());
        // The short name is the forename plus the surname's initial.
        Assert.Equal("Jane S", friend.shortName());
        Assert.Equal("1234", friend.facebookId());
        Assert.Equal("u1", friend.zenrilioId());
        Assert.Equal("female", friend.getGender());
        // The numeric fbuid becomes a string, and the picture URL is built from it, not from the
        // given url.
        Assert.Equal("http://graph.facebook.com/1234/picture", friend.graphicUrl());
        Assert.Equal(Friend.TYPE_FRIEND, friend.getType());
    }

    [Fact]
    public void FriendFieldsTypesAndRates()
    {
        // Top-level name and url take precedence over those in message. isGamer false makes the
        // friend a non-player.
        Friend friend = LoadFriend("{\"name\":\"Top\",\"url\":\"http://x/t.jpg\",\"tracking\":{\"level\":12},"
            + "\"message\":{\"name\":\"Inner\",\"url\":\"u\",\"uid\":\"u2\"},\"userData\":{\"currency\":\"EUR\",\"usd_exchange\":\"0.8\"}}", false, false);
        Assert.Equal("Top", friend.fullName());
        Assert.Equal("Top", friend.shortName());
        Assert.Equal("http://x/t.jpg", friend.graphicUrl());
        Assert.Equal(Friend.TYPE_NONPLAYER, friend.getType());
        // tieBreaker keeps the friend type above bit 16.
        Assert.Equal(Friend.TYPE_NONPLAYER, friend.tieBreaker() >> 16);
        // Tracking values come from the friend's own tracking map, with 0 for a missing key.
        Assert.Equal(12, friend.getTrackingValue("level"));
        Assert.Equal(0, friend.getTrackingValue("stars"));
        // usd_exchange 0.8 gives a USD rate of 1/0.8 = 1.25 and a credits rate one tenth of that,
        // 0.125.
        Assert.Equal(1.25f, friend.getUSDExchangeRate(), 4);
        Assert.Equal(0.125f, friend.getCreditsExchangeRate(), 4);
        Assert.Equal(1f, LoadFriend("{\"name\":\"A\"}").getUSDExchangeRate());
        // With only currency_exchange 20, the USD rate is 0.5. Without exchange data the rate is 1
        // and the currency is USD.
        Assert.Equal(0.5f, LoadFriend("{\"userData\":{\"currency\":\"EUR\",\"currency_exchange\":\"20\"}}").getUSDExchangeRate());
        Assert.Equal("USD", LoadFriend("{\"userData\":{\"gender\":\"male\"}}").getCurrency());

        TrackingStore.load(new Dictionary<string, object> { { "level", 30 } });
        // For the player, tracking values come from TrackingStore (30), not from the JSON (2), and
        // changes are written back there.
        Friend me = LoadFriend("{\"tracking\":{\"level\":2}}", true);
        Assert.Equal(Friend.TYPE_PLAYER, me.getType());
        Assert.Equal(30, me.getTrackingValue("level"));
        me.changeTrackingValue("level", 31);
        Assert.Equal(31, TrackingStore.getCounter("level"));
    }

    [Fact]
    public void FriendCooldownsAreKeptInTrackingStore()
    {
        TrackingStore.load(new Dictionary<string, object>());
        // Sets the wall time that cooldowns are measured from.
        GameHandler.setLoadTime(100000, false);
        // Friends are keyed by id. A friend who is a gamer, the default, cannot be invited.
        Friend friend = LoadFriend("{\"id\":\"77\",\"name\":\"Bo\"}", false, false);
        Assert.True(friend.canGift() && friend.canRequest() && friend.canInvite());
        Assert.False(LoadFriend("{\"id\":\"78\"}").canInvite());

        friend.markGifted();
        friend.markInvited();
        // markGifted stores the current wall time as a counter named after the action and the
        // friend's id.
        Assert.Equal((int)GameHandler.getWallTime(false), TrackingStore.getCounter("friend_action_gift_77"));
        Assert.True(friend.hasGifted() && friend.hasInvited());
        Assert.False(friend.hasRequested());
        Assert.False(friend.canGift());
        Assert.False(friend.canInvite());
        Assert.True(friend.canRequest());
        // Because cooldowns live in TrackingStore, a new Friend with the same id is blocked too.
        Assert.False(LoadFriend("{\"id\":\"77\"}").canGift());
        GameHandler.setLoadTime(100100, false); // the next session, 100 seconds on
        Assert.False(friend.canGift());

        // After a further day has passed, gifting and inviting are allowed again.
        EngineHost.Step(86400);
        Assert.True(friend.canGift() && friend.canInvite());
    }

    [Fact]
    public void ProfilePictureLoadsThroughExternalSprite()
    {
        // Points the graph host at a temp folder that holds a picture file for id 55.
        string web = EngineHost.NewTempFolder("graph");
        Directory.CreateDirectory(Path.Combine(web, "55"));
        File.WriteAllBytes(Path.Combine(web, "55", "picture"),
            new byte[] { 0x89, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82, 0, 0, 0, 64, 0, 0, 0, 32 });
        EngineHost.Redirect("http://graph.facebook.com/", web + "/");
        Friend friend = LoadFriend("{\"id\":\"55\",\"name\":\"Cy\"}");
        GameObject holder = new GameObject("holder");

        // The first call returns null and adds a child ExternalSprite that requests width 40 and
        // is named after the friend.
        Assert.Null(friend.getProfilePicture(holder.transform, 40, 0));
        ExternalSprite loader = holder.GetComponentInChildren<ExternalSprite>();
        Assert.Equal("http://graph.facebook.com/55/picture?width=40", loader.URL);
        Assert.Equal("Cy Image", loader.gameObject.name);
        Assert.True(EngineHost.RunUntil(() => loader.SpriteImage != null));
        // Once the loader is done, a second call returns the loaded sprite, which is also set on
        // the loader's renderer.
        Sprite picture = friend.getProfilePicture(holder.transform);
        Assert.Equal(new Rect(0, 0, 40, 32), picture.rect);
        Assert.Same(picture, loader.GetComponent<SpriteRenderer>().sprite);

        GameObject panel = new GameObject("panel");
        UnityEngine.UI.Image image = panel.AddComponent<UnityEngine.UI.Image>();
        Friend other = LoadFriend("{\"id\":\"55\",\"name\":\"Cy\"}");
        other.getProfilePictureUI(panel.transform);
        // Asking twice for the UI picture creates only one loader. Without a given width, 50 is
        // requested.
        other.getProfilePictureUI(panel.transform);
        Assert.True(EngineHost.RunUntil(() => image.sprite != null));
        Assert.Single(panel.GetComponentsInChildren<ExternalSprite>());
        Assert.Equal(new Rect(0, 0, 50, 32), image.sprite.rect);

        Friend missing = LoadFriend("{\"id\":\"56\"}");
        missing.getProfilePicture(holder.transform);
        // A missing picture logs a warning with width and height 50, and later calls still give
        // null.
        Assert.True(EngineHost.RunUntil(() => EngineHost.Log.Any(l => l.StartsWith("Warning: Could not load picture http://graph.facebook.com/56/picture?width=50&height=50"))));
        Assert.Null(missing.getProfilePicture(holder.transform));

        // While offline, no loader is created at all.
        EngineHost.Reachable = false;
        GameObject offline = new GameObject("offline");
        Assert.Null(LoadFriend("{\"id\":\"55\"}").getProfilePicture(offline.transform));
        Assert.Null(offline.GetComponentInChildren<ExternalSprite>());
        Directory.Delete(web, true);
    }

    [Fact]
    public void GetRequestBuildsItemFromContent()
    {
        FreshAssets.Clear();
        WriteResource("opengraph.json", "{\"gift_life\":{\"type\":\"request\",\"segments\":1,\"title\":\"Lives\","
            + "\"description\":\"A life for you\",\"subtype\":\"gift\",\"game_object_id\":\"7\",\"quantity\":\"3\"}}");
        // The constructor loads opengraph.json, and getInstance then returns this factory.
        new GraphObjectFactory();

        // The gift subtype maps to TYPE_GIFT, and the string object id and quantity are parsed to
        // ints.
        RequestItem item = GraphObjectFactory.getInstance().getRequest("gift_life");

        Assert.Equal("A life for you", item.getMessage());
        Assert.Equal("Lives", item.getWindowTitle());
        Assert.Equal(RequestItem.TYPE_GIFT, item.getType());
        Assert.Equal(7, item.getObjectId());
        Assert.Equal(3, item.getObjectQuantity());
        Assert.Equal("gift_life", item.getOpenGraphKey());
    }

    [Fact]
    public void GetRequestUsesWeightedGroupAndRejectsBadContent()
    {
        FreshAssets.Clear();
        string letters = string.Join(",", Enumerable.Range('A', 26).Select(c => (char)c));
        // Among the first two group columns, A has weight 0 and B weight 4, so B is always picked
        // for a two-segment object.
        WriteResource("weights.csv", "object," + letters + "\ninvite_b,0,4," + string.Join(",", Enumerable.Repeat("1", 24)));
        string common = "\"type\":\"request\",\"segments\":2,\"game_object_id\":\"1\",\"quantity\":\"1\"";
        GraphObjectFactory factory = new GraphObjectFactory();
        factory.load(new JsonSerialiser().deserialise("{"
            + "\"invite_b\":{" + common + ",\"title\":\"Join\",\"title_B\":\"Join us\",\"description\":\"d\",\"description_en_B\":\"Come B\",\"subtype\":\"invite\"},"
            + "\"no_title\":{" + common + ",\"description\":\"d\",\"subtype\":\"gift\"},"
            + "\"odd_sub\":{" + common + ",\"title\":\"t\",\"description\":\"d\",\"subtype\":\"trade\"}}"));

        RequestItem item = factory.getRequest("invite_b");
        // Group B uses the title_B and description_en_B variants.
        Assert.Equal("Join us", item.getWindowTitle());
        Assert.Equal("Come B", item.getMessage());
        Assert.Equal("B", item.getTestGroup());
        Assert.Equal(RequestItem.TYPE_INVITE, item.getType());

        // A missing title or an unknown subtype gives null plus a warning.
        Assert.Null(factory.getRequest("no_title"));
        Assert.Contains("Warning: no_title object field titleis null, cant create object", EngineHost.Log);
        Assert.Null(factory.getRequest("odd_sub"));
        Assert.Contains("Warning: request subtype trade is not valid, returning", EngineHost.Log);

        FreshAssets.Clear();
        // The cached weights asset is destroyed so that the rewritten CSV is read. C is then the
        // only group with weight among the first two columns.
        UnityEngine.Object.Destroy(Resources.Load<TextAsset>("weights"));
        WriteResource("weights.csv", "object,A,C\ninvite_b,,3");
        Assert.Equal("C", factory.getRequest("invite_b").getTestGroup());
    }

    [Fact]
    public void PublishSendsStoryActionsAndScores()
    {
        SignIn();
        // The score, the story action and the two known object publishes each post once, giving
        // four results in all.
        GameActions.getInstance().publishScore(120);
        GameActions.getInstance().publishAction("campaign_3", "complete", new Dictionary<string, string> { { "message", "won" } });
        GraphObjectFactory.getInstance().publish("cave_2", "open");
        GraphObjectFactory.getInstance().publish("ball_red", "pop");
        GraphObjectFactory.getInstance().publish("xyz", "pop");
        EngineHost.RunFrames(1);

        // Object URLs are sent percent-escaped as the parameter value.
        string host = "http%3A%2F%2Fminigame-dev.gamehost.example%2Fevilisland%2Fopengraph%3Fid%3D";
        Assert.Contains("Log: POSTCALL: /me/scores/", EngineHost.Log);
        Assert.Contains("Log: Result: {\"score\":\"120\"}", EngineHost.Log);
        Assert.Contains("Log: POSTCALL: /me/evilisland:complete?level=" + host + "campaign_3", EngineHost.Log);
        Assert.Contains("Log: Result: {\"message\":\"won\"}", EngineHost.Log);
        // The parameter name follows the object key's prefix, zone for cave and ball for ball. An
        // unknown prefix only warns.
        Assert.Contains("Log: POSTCALL: /me/evilisland:open?zone=" + host + "cave_2", EngineHost.Log);
        Assert.Contains("Log: POSTCALL: /me/evilisland:pop?ball=" + host + "ball_red", EngineHost.Log);
        Assert.Contains("Warning: Couldnt find object type", EngineHost.Log);
        Assert.Equal(4, EngineHost.Log.Count(l => l.StartsWith("Log: Result:")));
    }

    [Fact]
    public void RequestItemRoundTripsThroughItsPayload()
    {
        RequestItem sent = new RequestItem();
        sent.setType(RequestItem.TYPE_GIFT);
        sent.setObjectId(70000);
        sent.setObjectQuantity(3);
        sent.setTestGroup("B");
        sent.setOpenGraphKey("gift_life");
        // The payload carries type, object id, quantity, test group and opengraph key, and
        // re-encoding after parsing gives the same string.
        string payload = sent.getEncodedData();

        RequestItem got = new RequestItem();
        got.parseRequestResponse(new Dictionary<string, object> {
            { "id", "5_1" }, { "from", new Dictionary<string, object> { { "id", "42" }, { "name", "Ann" } } },
            { "message", "hi" }, { "data", payload } });

        Assert.Equal("5_1", got.getId());
        Assert.Equal("42", got.getSenderFbId());
        Assert.Equal("Ann", got.getSenderName());
        Assert.Equal("gift", got.getTypeName());
        Assert.Equal(70000, got.getObjectId());
        Assert.Equal(3, got.getObjectQuantity());
        Assert.Equal("B", got.getTestGroup());
        Assert.Equal("gift_life", got.getOpenGraphKey());
        Assert.Equal(payload, got.getEncodedData());
    }

    [Fact]
    public void RequestItemParsesServerShapesAndOddPayloads()
    {
        RequestItem asked = new RequestItem();
        asked.setType(RequestItem.TYPE_REQUEST);
        asked.setObjectId(9);
        string payload = asked.getEncodedData();
        // The payload contains '+'. The server shape below replaces it with spaces, and parsing
        // must still recover the id.
        Assert.Contains("+", payload);

        RequestItem got = new RequestItem();
        got.parseResponse(new Dictionary<string, object> {
            { "request_id", 8 }, { "from_fbid", "42" }, { "from_uid", "u42" }, { "from_name", "Ann" },
            { "from_photo_url", "p" }, { "type", "0" }, { "message", "m" }, { "data", payload.Replace('+', ' ') } });
        // The numeric request_id is turned into a string. Unset group and key come back null.
        Assert.Equal("8", got.getId());
        Assert.Equal("u42", got.getSenderId());
        Assert.Equal(RequestItem.TYPE_REQUEST, got.getType());
        Assert.Equal(9, got.getObjectId());
        Assert.Null(got.getTestGroup());
        Assert.Null(got.getOpenGraphKey());

        RequestItem older = new RequestItem();
        older.parseRequestResponse(new Dictionary<string, object> { { "id", "1" },
            { "data", Convert.ToBase64String(new byte[] { 0xFF, 0xEE, 1, 0, 3, 0, 0, 0, 5, 0, 0, 0, 6, 1, 65 }) } });
        Assert.Equal("response", older.getTypeName());
        Assert.Equal(5, older.getObjectId());
        Assert.Equal(6, older.getObjectQuantity());
        Assert.Null(older.getTestGroup());
        Assert.Equal("", older.getMessage());

        RequestItem oldLayout = new RequestItem();
        oldLayout.parseRequestResponse(new Dictionary<string, object> { { "id", "3" },
            { "data", Convert.ToBase64String(new byte[] { 1, 0, 0, 0, 5, 0, 0, 0, 6 }) } });
        Assert.Equal(RequestItem.TYPE_GIFT, oldLayout.getType());
        Assert.Equal(6, oldLayout.getObjectQuantity());

        RequestItem junk = new RequestItem();
        // An undecodable payload logs a warning, and the type stays at invite.
        junk.parseRequestResponse(new Dictionary<string, object> { { "id", "2" }, { "data", "AAAA" } });
        Assert.Equal(RequestItem.TYPE_INVITE, junk.getType());
        Assert.Contains(EngineHost.Log, l => l.StartsWith("Warning: data format not recognised!"));

        RequestItem broken = new RequestItem();
        // A response with no id is caught and logged instead of thrown.
        broken.parseRequestResponse(new Dictionary<string, object> { { "message", "no id" } });
        Assert.Contains(EngineHost.Log, l => l.StartsWith("Log: Invaild Response, Error: System.Collections.Generic.KeyNotFoundException"));
    }

    [Fact]
    public void ActionTypeFollowsTypeOnceStoryIdIsSet()
    {
        RequestItem item = new RequestItem();
        item.setType(RequestItem.TYPE_GIFT);
        // Until an opengraph id is set, the action is ASKFOR. After it is set, gifts and responses
        // send, while requests and invites ask.
        Assert.Equal(OGActionType.ASKFOR, item.getAction());
        item.setOpenGraphId("og5");
        Assert.Equal(OGActionType.SEND, item.getAction());
        item.setType(RequestItem.TYPE_RESPONSE);
        Assert.Equal(OGActionType.SEND, item.getAction());
        item.setType(RequestItem.TYPE_REQUEST);
        Assert.Equal(OGActionType.ASKFOR, item.getAction());
        item.setType(RequestItem.TYPE_INVITE);
        Assert.Equal(OGActionType.ASKFOR, item.getAction());
        item.setType(RequestItem.TYPE_APP);
        Assert.Equal("app", item.getTypeName());
        // A type outside the known values is named unknown.
        item.setType(9);
        Assert.Equal("unknown", item.getTypeName());
    }
}
