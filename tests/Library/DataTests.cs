/*
 * Tests the library.data layer against the engine test host. It covers the encoded player-data
 * file and its save counter, the JSON serialiser, the CSV parser, SystemParameters properties and
 * build info, A/B test segments in TestHandler, TrackingStore counters, EventManager fan-out and
 * the Google Analytics tracker. The code under test keeps its state in statics such as
 * DataStorer.SaveCounter, TrackingStore and EngineHost.Reachable, so some tests read or reset
 * private static fields by reflection. Input files are written to the resources folder or the
 * persistent data path before the code reads them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using library.data;
using UnityEngine;
using Xunit;

public class DataTests : EngineTest
{
    /// <summary>
    /// DataStorer reads and writes the player file here; tests delete or overwrite it to control
    /// what a load sees.
    /// </summary>
    private static readonly string PlayerFile = Path.Combine(Application.persistentDataPath, "playerInfo.dat");

    [Fact]
    public void PlayerDataFileRoundTripsWithSaveCounter()
    {
        // With no file present, the load returns an empty map rather than throwing.
        File.Delete(PlayerFile);
        Assert.Empty(DataStorer.LoadEncodedXML());

        // The counter is set to 4 before saving so that the value seen after loading can be traced
        // back to the file.
        DataStorer.SaveCounter = 4;
        Assert.True(DataStorer.SaveEncodedXML(new Dictionary<string, object> { { "coins", 12 }, { "name", "Ann" } }));
        // The stored text must not contain the plain name, so the file holds an encoded payload,
        // not readable XML values.
        Assert.DoesNotContain("Ann", File.ReadAllText(PlayerFile));

        // Resetting to 0 before the load means the later 5 can only come from the file, one more
        // than the 4 that was set before saving.
        DataStorer.SaveCounter = 0;
        Dictionary<string, object> loaded = DataStorer.LoadEncodedXML();
        // Integers come back as long, so comparing with 12 as an int would fail.
        Assert.Equal(12L, loaded["coins"]);
        Assert.Equal("Ann", loaded["name"]);
        Assert.Equal(5, DataStorer.SaveCounter);
    }

    [Fact]
    public void BrokenPlayerDataFileGivesEmptyMapAndException()
    {
        // The wrapper elements are present but their content cannot be decoded.
        File.WriteAllText(PlayerFile, "<EncodedPlayerData><encodedData>%%%</encodedData></EncodedPlayerData>");
        // A failed decode gives an empty map, and the exception is kept for getLastException
        // instead of being thrown.
        Assert.Empty(DataStorer.LoadEncodedXML());
        Assert.IsType<FormatException>(DataStorer.getLastException());
        // The broken file is removed so later loads start without player data.
        File.Delete(PlayerFile);
    }

    [Fact]
    public void JsonRoundTripsThroughTextAndBytes()
    {
        JsonSerialiser json = new JsonSerialiser();
        var data = new Dictionary<string, object> { { "n", 3 }, { "s", "é" }, { "l", new List<object> { 1, true } } };

        // Numbers come back as long, and nested lists come back as List<object> whose elements are
        // converted in the same way.
        Dictionary<string, object> back = json.deserialise(json.serialise(data));
        Assert.Equal(3L, back["n"]);
        Assert.Equal(new List<object> { 1L, true }, back["l"]);

        byte[] bytes = json.serialiseToBytes(data);
        // The byte form starts directly with '{', so no byte-order mark is written in front of the
        // JSON.
        Assert.Equal((byte)'{', bytes[0]);
        // A non-ASCII character survives the trip through bytes.
        Assert.Equal("é", json.deserialiseBytes(bytes)["s"]);
    }

    [Fact]
    public void NonObjectTopLevelGivesNull()
    {
        JsonSerialiser json = new JsonSerialiser();
        // Only a JSON object at top level yields a map. Arrays, scalars, bare strings and
        // malformed text all give null instead of an exception.
        Assert.Null(json.deserialise("[1,2]"));
        Assert.Null(json.deserialise("7"));
        Assert.Null(json.deserialise("{broken"));
        Assert.Null(json.deserialiseBytes(Encoding.UTF8.GetBytes("\"text\"")));
    }

    [Fact]
    public void CsvRowsAreKeyedByTrimmedHeader()
    {
        // The header cell is double-quoted. In the single-quoted cell '~' stands for an
        // apostrophe, and in the double-quoted cell '^' stands for a comma. Lines end in both CRLF
        // and LF, and the trailing newline must not produce an extra row.
        byte[] csv = Encoding.UTF8.GetBytes("\"id\",name\r\n1,'Bob~s'\r\n2,\"a^b\"\n");
        List<Dictionary<string, object>> rows = new CSVParser().parseNew(csv);

        Assert.Equal(2, rows.Count);
        // Cell values stay strings. The header quotes are stripped, so the key is plain id.
        Assert.Equal("1", rows[0]["id"]);
        Assert.Equal("Bob's", rows[0]["name"]);
        Assert.Equal("a,b", rows[1]["name"]);
    }

    [Fact]
    public void CsvBlankShortLongRowsAndTrimEdges()
    {
        CSVParser parser = new CSVParser();
        // After the header come four data rows: two empty cells, two quoted empty cells, a
        // one-cell row and a three-cell row.
        byte[] csv = Encoding.UTF8.GetBytes("a,b\n,\n\"\",''\n5\n6,7,8");

        List<Dictionary<string, object>> kept = parser.parseNew(csv);
        // With default filtering only two of the four data rows are kept.
        Assert.Equal(2, kept.Count);
        Assert.Equal("", kept[0]["b"]);
        // The three-cell row keeps only the two header columns; the extra cell is dropped.
        Assert.Equal(2, kept[1].Count);
        Assert.Equal("7", kept[1]["b"]);

        // Passing false turns filtering off, so all four data rows come back.
        Assert.Equal(4, parser.parseNew(csv, false).Count);

        // trim passes null through. A lone quote, or a pair of quotes that do not match, is
        // returned unchanged.
        Assert.Null(parser.trim(null));
        Assert.Equal("\"", parser.trim("\""));
        Assert.Equal("\"x'", parser.trim("\"x'"));
        // '~' becomes an apostrophe even without surrounding quotes.
        Assert.Equal("'", parser.trim("~"));
    }

    [Fact]
    public void SettingsIdsOnlineAndBuildInfo()
    {
        // The build info resource holds three comma-separated fields with spaces around them; the
        // later assertions show they are trimmed and looked up by name.
        WriteResource("buildinfo.txt", "20240101 , r42 , /builds/main");
        SystemParameters.setProperty("game_id", "7");
        SystemParameters.setProperty("param_key", "one");
        // Setting a key twice keeps the last value.
        SystemParameters.setProperty("param_key", "two");
        SystemParameters.setPropertyArray("param_arr", new[] { "x" });
        // Arrays are replaced whole, not merged, so only y and z remain.
        SystemParameters.setPropertyArray("param_arr", new[] { "y", "z" });

        Assert.Equal("two", SystemParameters.getProperty("param_key"));
        Assert.Equal("dflt", SystemParameters.getProperty("param_none", "dflt"));
        Assert.Equal(new[] { "y", "z" }, SystemParameters.getPropertyArray("param_arr"));
        Assert.Null(SystemParameters.getPropertyArray("param_none"));
        // The game id is stored as a string property and parsed to an int.
        Assert.Equal(7, SystemParameters.getGameId());
        Assert.Equal("test" + SystemInfo.deviceUniqueIdentifier, SystemParameters.getSessionId());
        // In this host the install id and the device id are the same value.
        Assert.Equal(SystemParameters.getInstallId(), SystemParameters.getDeviceId());
        Assert.True(SystemParameters.isOnline());
        // isOnline follows the host's reachability flag.
        EngineHost.Reachable = false;
        Assert.False(SystemParameters.isOnline());

        Assert.Equal("20240101", SystemParameters.getBuildInfo("timestamp"));
        Assert.Equal("r42", SystemParameters.getBuildInfo("revision"));
        Assert.Equal("/builds/main", SystemParameters.getBuildInfo("path"));
        // An unknown field name gives an empty string.
        Assert.Equal("", SystemParameters.getBuildInfo("other"));
    }

    [Fact]
    public void BuildInfoMissingOrShortIsLoggedAndEmpty()
    {
        // Without the resource, the lookup hits a NullReferenceException that is logged, and an
        // empty string is returned.
        Assert.Equal("", SystemParameters.getBuildInfo("timestamp"));
        Assert.Contains(EngineHost.Log, l => l.StartsWith("Error: error: System.NullReferenceException"));

        // A single field leaves no revision entry, so the index error is logged and an empty
        // string is returned.
        WriteResource("buildinfo.txt", "20240101");
        Assert.Equal("", SystemParameters.getBuildInfo("revision"));
        Assert.Contains(EngineHost.Log, l => l.Contains("IndexOutOfRange"));
    }

    /// <summary>
    /// Builds a test definition with a description and control 0, then applies name/value pairs.
    /// The pairs must come in even numbers, or pairs[i + 1] runs past the end.
    /// </summary>
    private static Dictionary<string, object> AbTest(params object[] pairs)
    {
        var test = new Dictionary<string, object> { { "description", "d" }, { "control", 0L } };
        for (int i = 0; i < pairs.Length; i += 2) test[(string)pairs[i]] = pairs[i + 1];
        return test;
    }

    [Fact]
    public void GettersServeTheSegmentsValue()
    {
        // Each data field is a list indexed by segment, so segment 1 serves the second entry of
        // each list.
        var data = new Dictionary<string, object> { { "price", new List<object> { 10L, 20L } }, { "name", new List<object> { "a", "b" } },
            { "on", new List<object> { false, true } }, { "rows", new List<object> { new List<object>(), new List<object> { 1L } } } };
        TestHandler.init(100, new Dictionary<string, object> { { "ab_shop", AbTest("segment", 1L, "data", data) } });

        Assert.True(TestHandler.testPresent("ab_shop"));
        // Segment 1 picks 20 from the price list.
        Assert.Equal(20, TestHandler.getInt("ab_shop", "price"));
        Assert.Equal("b", TestHandler.getString("ab_shop", "name"));
        Assert.True(TestHandler.getBoolean("ab_shop", "on"));
        Assert.Equal(new List<object> { 1L }, TestHandler.getList("ab_shop", "rows"));
        Assert.Equal(new object[] { 1L }, TestHandler.getArray("ab_shop", "rows"));
        Assert.False(TestHandler.hasField("ab_shop", "none"));
        // A missing field gives 0 for getInt and null for getString on an unknown test.
        Assert.Equal(0, TestHandler.getInt("ab_shop", "none"));
        Assert.Null(TestHandler.getString("ab_other", "name"));
    }

    /// <summary>
    /// Reads the private static tests map and then the active field of the stored entry by
    /// reflection. Renaming either field breaks this helper.
    /// </summary>
    private static bool Active(string name)
    {
        object test = ((System.Collections.IDictionary)typeof(TestHandler).GetField("tests", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))[name];
        return (bool)test.GetType().GetField("active").GetValue(test);
    }

    [Fact]
    public void ExcludeDatesAndPlatformRules()
    {
        // Segment 0 of v is "control" and segment 1 is "test". An excluded test is expected to
        // serve the control entry.
        var seg = new Dictionary<string, object> { { "v", new List<object> { "control", "test" } } };
        var tests = new Dictionary<string, object>
        {
            { "ab_auto", AbTest("segment", 1L, "data", seg, "after", "1970-01-02", "exclude", "auto") },
            { "ab_time", AbTest("segment", 1L, "data", seg, "exclude", "1970-01-01 12:00") },
            { "ab_late", AbTest("segment", 1L, "data", seg, "exclude", "1970-01-03") },
            { "ab_web", AbTest("platform", "web") },
            { "ab_mobile", AbTest("platform", "mobile") },
            { "ab_after", AbTest("after", "1970-01-01 12:00") },
            { "ab_new", AbTest("after", "1970-01-02") },
            { "ab_bad", AbTest("after", "soon") },
            { "ab_all", AbTest("groups", new List<object> { 0L, 1L, 2L, 3L, 4L, 5L, 6L, 7L, 8L, 9L }) },
            { "ab_none", AbTest("groups", new List<object>()) },
        };
        // The first argument is compared with the date strings in the definitions as seconds.
        // 86399 is one second short of a full day.
        TestHandler.init(86399, tests);
        // At 86399 an after time that has passed is active, one that lies ahead is not, and an
        // unparsable after value leaves the test active. Listing all ten groups keeps the test
        // active, while an empty group list turns it off.
        Assert.Equal(new[] { true, false, true, true, false }, new[] { "ab_after", "ab_new", "ab_bad", "ab_all", "ab_none" }.Select(Active));
        // With exclude set to auto, the test stays excluded until its own after time, which has
        // not come at 86399.
        Assert.Equal("control", TestHandler.getString("ab_auto", "v"));
        // An exclude time that has already passed no longer holds the test back, so segment 1 is
        // served. An exclude time still ahead keeps control.
        Assert.Equal("test", TestHandler.getString("ab_time", "v"));
        Assert.Equal("control", TestHandler.getString("ab_late", "v"));
        // Of the two platform rules, only mobile matches in this host.
        Assert.False(TestHandler.testPresent("ab_web"));
        Assert.True(TestHandler.testPresent("ab_mobile"));

        TestHandler.init(86400, tests);
        // One second later, at 86400, the after time of the auto exclusion is reached and the test
        // segment is served.
        Assert.Equal("test", TestHandler.getString("ab_auto", "v"));

        // Re-initialising with an empty map drops every earlier test.
        TestHandler.init(0, new Dictionary<string, object>());
        Assert.False(TestHandler.testPresent("ab_mobile"));
    }

    [Fact]
    public void CountersAndBoolsLoadAndSave()
    {
        // Counters load from string and long values alike.
        TrackingStore.load(new Dictionary<string, object> { { "count_a", "3" }, { "count_b", 5L } });
        Assert.Equal(3, TrackingStore.getCounter("count_a"));
        // incrementCounter returns the new value, 5 + 1.
        Assert.Equal(6, TrackingStore.incrementCounter("count_b"));
        TrackingStore.setBool("count_flag", true);
        Assert.True(TrackingStore.getBool("count_flag"));
        Assert.False(TrackingStore.getBoolean("count_none"));
        // A plain default is returned but not stored, so count_d is missing from the save below.
        // With true as the third argument, count_s is stored.
        Assert.Equal(9, TrackingStore.getCounter("count_d", 9));
        Assert.Equal(8, TrackingStore.getCounter("count_s", 8, true));

        Dictionary<string, object> saved = TrackingStore.save(true);
        Assert.Equal(new[] { "count_a", "count_b", "count_flag", "count_s" }, saved.Keys.OrderBy(k => k));
        // Saved counters come back as int.
        Assert.Equal(6, saved["count_b"]);

        // Loading null leaves nothing to save.
        TrackingStore.load(null);
        Assert.Empty(TrackingStore.save(false));
    }

    [Fact]
    public void PurchasesBeforeLoadAreKeptAndRestored()
    {
        // Nulls the private tracking map and clears loaded, to simulate the state before any load.
        typeof(TrackingStore).GetField("tracking", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        TrackingStore.loaded = false;

        // Before a load, a counter set with true is held back rather than applied. getCounter then
        // gives 0, not the default 4, and nothing is saved.
        TrackingStore.setCounter("count_gems", 50, true);
        TrackingStore.setCounter("count_plain", 1);
        Assert.Equal(0, TrackingStore.getCounter("count_gems", 4));
        Assert.Empty(TrackingStore.save(false));

        // The load brings in 2. restorePurchaseData then puts back the held 50, while the plain
        // counter set before the load is not kept.
        TrackingStore.load(new Dictionary<string, object> { { "count_gems", 2 } });
        Assert.Equal(2, TrackingStore.getCounter("count_gems"));
        TrackingStore.restorePurchaseData();
        Assert.Equal(50, TrackingStore.getCounter("count_gems"));
        Assert.Equal(0, TrackingStore.getCounter("count_plain"));

        // Once restored, the held value is not applied again, so a second restore leaves 1.
        TrackingStore.setCounter("count_gems", 1);
        TrackingStore.restorePurchaseData();
        Assert.Equal(1, TrackingStore.getCounter("count_gems"));
    }

    /// <summary>
    /// Records each event as one slash-joined string. The value is formatted as a double, so 2
    /// appears as "2".
    /// </summary>
    private class Recorder : IEventLogger
    {
        public readonly List<string> Events = new List<string>();

        public void logEvent(string category, string action, string label = null, double value = 0)
        {
            Events.Add(category + "/" + action + "/" + label + "/" + value);
        }
    }

    [Fact]
    public void EventsReachEveryLoggerOnlyWhenOnline()
    {
        Recorder first = new Recorder(), second = new Recorder();
        EventManager.Instance.addEventLogger(first);
        // A null logger is accepted without stopping delivery to the loggers added after it.
        EventManager.Instance.addEventLogger(null);
        EventManager.Instance.addEventLogger(second);

        EventManager.Instance.logEvent("shop", "buy", "gem", 2);
        Assert.Equal(new[] { "shop/buy/gem/2" }, first.Events);
        Assert.Equal(first.Events, second.Events);

        // Once the host is unreachable, events are dropped, so neither logger records the second
        // one.
        EngineHost.Reachable = false;
        EventManager.Instance.logEvent("shop", "sell");
        Assert.Single(second.Events);
    }

    [Fact]
    public void GoogleAnalyticsSendsEscapedHitsFromUpdate()
    {
        // Points the analytics host at the resources folder so the hit request can complete
        // locally.
        EngineHost.Redirect("https://www.google-analytics.com/", ResourcesFolder + "/");
        // The tracker type is looked up by name and called by reflection.
        Type ga = typeof(TestHandler).Assembly.GetType("library.data.GoogleAnalytics");
        object tracker = ga.GetMethod("getInstance").Invoke(null, null);
        ga.GetMethod("trackEvent").Invoke(tracker, new object[] { "shop & co", "buy", "gem 2", 3.0 });
        // The hit is sent during an update, so one engine step must run before the private www
        // field is set.
        EngineHost.Step();
        WWW hit = (WWW)ga.GetField("www", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tracker);
        Assert.NotNull(hit);
        // Values are form-escaped: a space becomes '+', '&' becomes %26, and 3.0 is written as 3.
        Assert.Contains("&t=tracking&ec=shop+%26+co&ea=buy&el=gem+2&ev=3&z=", hit.url);
    }
}
