/*
 * Exercises RequestManager's request flows on a logged-in session: gifts and asks sent by content
 * key, user invites, the per-day cooldown, cancelled dialogs, and fetching and deleting received
 * requests. The constructor resets tracking, fixes the load time and registers the 'gift_life' and
 * 'ask_life' contents. It then logs in, waits for the login, and routes the manager's invite
 * callback into the answer field. Each send's outcome is read back through Answer.
 */
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using UnityEngine;
using Xunit;
using bubbleraider;
using library.data;
using library.game;
using library.social;

public class RequestTests : EngineTest
{
    private readonly RequestManager manager;
    /// <summary>
    /// The last (sent, count) pair from the invite callback; null means no answer has come yet.
    /// </summary>
    private (bool sent, int count)? answer;

    public RequestTests()
    {
        TrackingStore.reset();
        // Wall time is load time (as the server gives it) plus play time; a day's cooldown needs more than a day.
        GameHandler.setLoadTime(100000, false);
        new GraphObjectFactory().load(new Dictionary<string, object> { { "gift_life", Content("gift") }, { "ask_life", Content("request") } });
        FacebookConnect.getInstance().LogIn();
        EngineHost.RunUntil(() => FacebookConnect.getInstance().isLoggedIn());
        manager = new GameObject().AddComponent<RequestManager>();
        manager.setInvCallback((sent, count) => answer = (sent, count));
    }

    private static Dictionary<string, object> Content(string subtype)
    {
        // Both contents share these fields and differ only in subtype; game_object_id 5 and
        // quantity 1 reappear in the received-gift check.
        return new Dictionary<string, object> { { "type", "request" }, { "title", "Lives" }, { "description", "A life for you" },
            { "subtype", subtype }, { "game_object_id", "5" }, { "quantity", "1" }, { "segments", "1" } };
    }

    private Friend Friend(string fbId, bool player)
    {
        Friend friend = new Friend();
        // The third argument sets whether the friend is a player; the second test sends asks to
        // players and an invite to a non-player.
        friend.load(new Dictionary<string, object> { { "fbuid", fbId }, { "name", "Friend " + fbId } }, false, player);
        return friend;
    }

    /// <summary>Waits for the dialog's answer and gives it.</summary>
    private (bool, int)? Answer()
    {
        EngineHost.RunUntil(() => answer != null);
        (bool, int)? given = answer;
        // The field is cleared so the next RunUntil waits for a fresh answer instead of returning
        // this one again.
        answer = null;
        return given;
    }

    [Fact]
    public void a_gift_sent_by_key_marks_the_friends_gifted_and_reports_the_count()
    {
        Friend ann = Friend("2001", true), bob = Friend("2002", true);
        manager.AddFriendsToList(new List<Friend> { ann, bob });

        Assert.True(manager.sendRequestItem("gift_life", new List<Friend> { ann, bob }));
        // Both recipients are counted, giving (true, 2).
        Assert.Equal((true, 2), Answer());
        Assert.True(manager.requestSent());
        Assert.True(ann.hasGifted() && bob.hasGifted());
        Assert.False(ann.hasRequested());
    }

    [Fact]
    public void Requests_mark_players_requested_invites_mark_non_players_and_no_valid_recipient_is_a_cancel()
    {
        Friend ann = Friend("2101", true), carl = Friend("2103", false), dee = Friend("2104", true);
        manager.AddFriendsToList(new List<Friend> { ann, carl, dee });

        manager.sendRequestItem("ask_life", new List<Friend> { ann });
        Assert.Equal((true, 1), Answer());
        Assert.True(ann.hasRequested());
        Assert.False(ann.hasGifted());

        manager.sendUserInvite("Join", "Come and play", new List<Friend> { carl });
        Assert.Equal((true, 1), Answer());
        Assert.True(carl.hasInvited());
        Assert.False(carl.hasGifted() || carl.hasRequested());

        // Ann was asked within the day, so the dialog gets no recipient and answers a cancel.
        manager.sendRequestItem("gift_life", new List<Friend> { ann });
        Assert.Equal((false, 0), Answer());
        Assert.False(ann.hasGifted());

        // With the fourth argument false the send is still answered as sent to one, yet the
        // recipient is not marked gifted.
        manager.sendRequestItem("gift_life", new List<Friend> { dee }, null, false);
        Assert.Equal((true, 1), Answer());
        Assert.False(dee.hasGifted());

        // Nothing is marked while the dialog is open, so cancelling it leaves Dee free to be sent one.
        manager.sendRequestItem("gift_life", new List<Friend> { dee });
        Assert.False(dee.hasGifted());
        manager.handleResponse(new Dictionary<string, object> { { "cancelled", true } });
        // canGift being true shows the cancelled send left no cooldown on that friend.
        Assert.True(dee.canGift());
    }

    [Fact]
    public void Received_requests_fill_the_gift_list_and_are_deleted_and_fake_ones_take_the_same_path()
    {
        // The gift is sent to the logged-in user's own id, and the next requestRequests is
        // expected to return exactly that one gift.
        Friend me = Friend(AccessToken.CurrentAccessToken.UserId, true);
        manager.AddFriendsToList(new List<Friend> { me });
        manager.sendRequestItem("gift_life", new List<Friend> { me });
        Assert.Equal((true, 1), Answer());
        List<RequestItem> gifts = null;
        manager.setGiftListCallback(items => gifts = items);

        manager.requestRequests();
        Assert.True(EngineHost.RunUntil(() => gifts != null));
        RequestItem gift = Assert.Single(gifts);
        // Type, object id and quantity match the 'gift_life' content registered in the
        // constructor: id 5, quantity 1.
        Assert.Equal((RequestItem.TYPE_GIFT, 5, 1), (gift.getType(), gift.getObjectId(), gift.getObjectQuantity()));
        Assert.Equal(("A life for you", "Stand-in Player", "gift_life"), (gift.getMessage(), gift.getSenderName(), gift.getOpenGraphKey()));

        manager.deleteRequest(gift);
        Assert.Empty(manager.getRecievedRequests());
        // A frame runs between deleting and fetching again, and the second fetch must come back
        // empty.
        EngineHost.RunFrames(1);
        gifts = null;
        manager.requestRequests();
        Assert.True(EngineHost.RunUntil(() => gifts != null));
        Assert.Empty(gifts);

        // The fake requests arrive through the same gift-list callback, so gifts is replaced by
        // ten fake entries.
        manager.fakeRequests();
        manager.HandleFakeRequest();
        Assert.Equal(10, gifts.Count);
        Assert.All(gifts, g => Assert.Equal((RequestItem.TYPE_GIFT, 12, 2, "Fakey Fakington"),
                                            (g.getType(), g.getObjectId(), g.getObjectQuantity(), g.getSenderName())));
    }
}
