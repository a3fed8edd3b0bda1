/*
 * Exercises the sys and game classes against the test engine host: notifications, the game
 * handler's state, clock and callbacks, purchase item parsing, and the ad manager singleton. Most
 * checks read the lines written to EngineHost.Log. Private state is read by reflection where no
 * accessor exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using library.game;
using library.io;
using library.sys;
using library.util;
using UnityEngine;
using Xunit;

public class SysTests : EngineTest
{
    class AppHandler : GameHandler
    {
        /// <summary>
        /// Exposes appState and oldState read-only so the state test can check both after two
        /// setState calls.
        /// </summary>
        public int State { get { return appState; } }
        public int Previous { get { return oldState; } }
    }

    /// <summary>
    /// Turns a JSON literal into the field dictionary that PurchaseItem.load takes.
    /// </summary>
    static Dictionary<string, object> Item(string json)
    {
        return new library.data.JsonSerialiser().deserialise(json);
    }

    [Fact]
    public void NotificationsKeepTheFirstOfEachId()
    {
        AppNotifications notes = AppNotifications.Instance;
        notes.init();
        notes.createNotification("Lives full", "Come back", 90, 7);
        notes.createNotification("Chest ready", "Open it", 30, 7);
        notes.createNotification(new UniversalNotification("Bonus", PDTime.calculateRemainingTime(5000), "Spin", 8));

        // localNotifications has no accessor, so it is read by reflection. Only ids 7 and 8 are
        // keys, and id 7 keeps the first title, because the second id-7 notification did not
        // replace it.
        var stored = (Dictionary<int, UniversalNotification>)typeof(AppNotifications)
            .GetField("localNotifications", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(notes);
        Assert.Equal(new[] { 7, 8 }, stored.Keys.OrderBy(k => k));
        Assert.Equal("Lives full", stored[7].Title);
        Assert.Contains("Log: Clearing Notifications", EngineHost.Log);

        // A second init empties the stored notifications.
        notes.init();
        Assert.Empty((Dictionary<int, UniversalNotification>)typeof(AppNotifications)
            .GetField("localNotifications", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(notes));
    }

    [Fact]
    public void NativeCallbackReachesEventHandler()
    {
        GameHandler handler = new GameObject("game").AddComponent<GameHandler>();
        handler.nativeCallback("purchase_done");
        Assert.Contains("Log: Native callback: purchase_done", EngineHost.Log);
    }

    [Fact]
    public void GameHandlerStateTimeOffersAndAlerts()
    {
        AppHandler handler = new GameObject("game").AddComponent<AppHandler>();
        handler.setState(3);
        handler.setState(5);
        Assert.Equal(5, handler.State);
        Assert.Equal(3, handler.Previous);

        // 5000 ms of load time plus 2 stepped seconds gives a wall time of 7 s, or 7000 ms by
        // default. Passing false takes the load time in seconds, so 9 plus 2 gives 11.
        GameHandler.setLoadTime(5000);
        EngineHost.Step(2);
        Assert.Equal(7u, GameHandler.getWallTime(false));
        Assert.Equal(7000u, GameHandler.getWallTime());
        GameHandler.setLoadTime(9, false);
        Assert.Equal(11u, GameHandler.getWallTime(false));

        // With no offer response yet, currency cannot be collected and collectOfferCurrency
        // returns -1.
        Assert.False(handler.canCollectCurrency());
        Assert.Equal(-1, handler.collectOfferCurrency());
        handler.OnSPBrandEngageResponseReceived(true);
        Assert.True(handler.isBrandEngageAvailable());

        // The exception alert carries the title Oops!, while the MBE result alert has an empty
        // title, as the two expected log lines show.
        handler.OnNativeExceptionReceivedFromSDK("no network");
        handler.OnMBEResultReceived("video done");
        Assert.Contains("Log: Alert: Oops! - no network [Ok]", EngineHost.Log);
        Assert.Contains("Log: Alert:  - video done [Ok]", EngineHost.Log);
        Assert.False(handler.inOffer());
    }

    [Fact]
    public void PurchaseItemLoadsAndPrints()
    {
        PurchaseItem item = new PurchaseItem();
        item.load(Item("{\"id\":3,\"sku\":\"gems_10\",\"game_object_id\":\"12\",\"price_USD\":\"0.99\",\"quantity\":10,"
            + "\"currency\":\"USD\",\"category\":\"gems\",\"base_quantity\":8,\"title\":\"Gems\",\"description\":\"A bag\"}"));
        item.print();
        // Name repeats the title, and Ref Id and Player Exchange Rate print 0 and 1 though the
        // JSON sets neither.
        Assert.Equal("Log: ID: 3, SKU: gems_10, Title: Gems, Description: A bag, Name: Gems, Object Id: 12, Price: 0.99, Quantity: 10, "
            + "Ref Id: 0, Base Quantity: 8, Currency: USD, Category: gems, Player Currency: USD, Player Exchange Rate: 1", EngineHost.Log.Last());
    }

    [Fact]
    public void PurchaseItemDefaultsAndMissingFields()
    {
        string fields = "\"id\":4,\"sku\":\"lives_5\",\"game_object_id\":1,\"price_USD\":\"1.99\",\"quantity\":5,\"currency\":\"USD\"";
        PurchaseItem item = new PurchaseItem();
        item.load(Item("{" + fields + ",\"title\":\"Lives\",\"description\":\"Five\"}"));
        // Without category or base_quantity in the JSON, category falls back to base and base
        // quantity to the quantity, 5.
        Assert.Equal("base", item.Category);
        Assert.Equal(5, item.BaseQuantity);

        // title is required: leaving it out makes load throw KeyNotFoundException.
        Assert.Throws<KeyNotFoundException>(() => new PurchaseItem().load(Item("{" + fields + ",\"description\":\"Five\"}")));
    }

    [Fact]
    public void AdManagerIsOnePersistentObjectWithNoAds()
    {
        AdProviderManager ads = AdProviderManager.getInstance();
        ads.init("pub-1", (ok, message, payload) => { });
        // After a scene load the manager is still the same instance, found on a GameObject named
        // AdManager, and no ad type reports as available.
        EngineHost.LoadScene();

        Assert.Same(ads, AdProviderManager.getInstance());
        Assert.Same(ads, GameObject.Find("AdManager").GetComponent<AdProviderManager>());
        foreach (AdProviderManager.AdType type in Enum.GetValues(typeof(AdProviderManager.AdType)))
            Assert.False(ads.isAdAvailable(type));
    }
}
