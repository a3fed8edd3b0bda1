/*
 * Tests for the util helpers: tweens driven frame by frame through the engine host, countdown and
 * duration texts, number and locale formatting, easing equations, logger filtering and JSON
 * parsing. The culture and locale tests change process-wide settings and set them back at the end.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using library.render;
using library.util;
using UnityEngine;
using Xunit;
using Logger = library.util.Logger;

public class UtilTests : EngineTest
{
    [Fact]
    public void TweenMovesToTargetAndCallsBack()
    {
        GameObject ball = new GameObject("ball");
        Tween tween = new GameObject("tweens").AddComponent<Tween>();
        int done = 0;
        // The callback runs on arrival, and the extra frames after it show that it fires only
        // once.
        tween.TweenTo(ball, new Vector3(3, 4, 0), 10, 0, () => done++);

        Assert.True(EngineHost.RunUntil(() => done > 0));
        Assert.Equal(new Vector3(3, 4, 0), ball.transform.position);
        EngineHost.RunFrames(3);
        Assert.Equal(1, done);
    }

    [Fact]
    public void TweenDownWaitsForItsDelayBesideOtherTweens()
    {
        GameObject ball = new GameObject("ball");
        GameObject bag = new GameObject("bag");
        ball.transform.position = new Vector3(1, 5, 0);
        Tween tween = new GameObject("tweens").AddComponent<Tween>();
        int done = 0;
        // The ball gets a drop of 2 with a 0.5 delay and a tween to where it already stands, while
        // the bag moves on its own.
        tween.TweenDown(ball, 2, 10, 0.5f, () => done++);
        tween.TweenTo(bag, new Vector3(0, 1, 0), 10);
        tween.TweenTo(ball, new Vector3(1, 5, 0), 10, 0, () => done++);

        // After 24 frames the ball has not moved, so the delayed drop has not started. Once both
        // callbacks run, the ball sits 2 lower at y 3 and the bag has reached its target.
        EngineHost.RunFrames(24);
        Assert.Equal(new Vector3(1, 5, 0), ball.transform.position);
        Assert.True(EngineHost.RunUntil(() => done == 2));
        Assert.Equal(new Vector3(1, 3, 0), ball.transform.position);
        Assert.Equal(new Vector3(0, 1, 0), bag.transform.position);
    }

    [Fact]
    public void TimeTextsForEveryRange()
    {
        // 3725 s is 1 h 2 min 5 s. Passing false drops the hours field, and negative input prints
        // as zeros.
        Assert.Equal("01:02:05", TextUtils.secondsToCountdownTime(3725));
        Assert.Equal("02:05", TextUtils.secondsToCountdownTime(3725, false));
        Assert.Equal("00:00:00", TextUtils.secondsToCountdownTime(-1));
        Assert.Equal("00:00", TextUtils.secondsToCountdownTime(-1, false));
        Assert.Equal("02:05", TextUtils.shortSecondsToCountdownTime(3725));
        Assert.Equal("1:05", TextUtils.shortSecondsToCountdownTime(65, true));
        Assert.Equal("0:00", TextUtils.shortSecondsToCountdownTime(-3, true));
        // 61005 ms splits into 1 min, 1 s and 5 ms, with the milliseconds padded to three digits.
        Assert.Equal("01:01:005", TextUtils.millisecondsToCountdownTime(61005));
        Assert.Equal("00:00:000", TextUtils.millisecondsToCountdownTime(-1));

        // 90 s and 3900 s show two units, while 150 s, 3 h 1 min and 5 d 2 h show only the largest
        // unit, and 30 days prints A long time.
        Assert.Equal("under 1 second", TextUtils.secondsToNiceText(0));
        Assert.Equal("1 second", TextUtils.secondsToNiceText(1));
        Assert.Equal("45 seconds", TextUtils.secondsToNiceText(45));
        Assert.Equal("1 minute, 30 seconds", TextUtils.secondsToNiceText(90));
        Assert.Equal("2 minutes", TextUtils.secondsToNiceText(150));
        Assert.Equal("1 hour, 5 minutes", TextUtils.secondsToNiceText(3900));
        Assert.Equal("3 hours", TextUtils.secondsToNiceText(3 * 3600 + 60));
        Assert.Equal("1 day, 2 hours", TextUtils.secondsToNiceText(26 * 3600));
        Assert.Equal("5 days", TextUtils.secondsToNiceText(5 * 86400 + 7200));
        Assert.Equal("A long time", TextUtils.secondsToNiceText(30 * 86400));
        Assert.Equal("1m 30s", TextUtils.secondsToNiceText(90, true));

        // 90061000 ms is 1 d 1 h 1 min 1 s. By default two units print; with 5 and true, all five
        // print comma-separated, including the week.
        Assert.Equal("1d 1h", PDTime.formatTime(90061000));
        Assert.Equal("1w, 1d, 1h, 1m, 1s", PDTime.formatTime(PDTime.weekMillis + 90061000, 5, true));
        Assert.Equal("", PDTime.formatTime(0));
        Assert.Equal("01h:01m:01s", PDTime.formatCountdown(3661000));
        Assert.Equal("1d-01h-01m-01s", PDTime.formatCountdown(90061000, "-", true, false, true));
        Assert.Equal("01.01.01.01", PDTime.formatCountdown(90061000, ".", false, false, true));
        // Two weeks plus 90061000 ms splits into 2 weeks, 1 day, 1 hour, 1 minute and 1 second.
        PDTime.UnityTime split = PDTime.calculateRemainingTime(2 * PDTime.weekMillis + 90061000);
        Assert.Equal(new float[] { 2, 1, 1, 1, 1 }, new[] { split.Weeks, split.Days, split.Hours, split.Minutes, split.Seconds });

        // Stepping the host clock by half a second gives 500 ms, or 0.5/3600 hours.
        EngineHost.Step(0.5f);
        Assert.Equal(500f, PDTime.getTime(PDTime.TIME_MILLISECONDS));
        Assert.Equal(0.5 / 3600, PDTime.getTime(PDTime.TIME_HOURS), 6);
        Assert.InRange(PDTime.getUnixTime() - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), -1000, 1000);
        CultureInfo culture = CultureInfo.CurrentCulture;
        // 33 days and 3900 s after the Unix epoch is 3 February at 01:05. The default puts the
        // month first and false puts the day first. The German culture changes neither this nor
        // formatNumber's dot.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Assert.Equal("02/03 01:05", PDTime.displayTimeDate(33 * 86400 + 3900));
        Assert.Equal("03/02 01:05", PDTime.displayTimeDate(33 * 86400 + 3900, false));
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        Assert.Equal("02/03 01:05", PDTime.displayTimeDate(33 * 86400 + 3900));
        Assert.Equal("1234.50", TextUtils.formatNumber(1234.5));
        CultureInfo.CurrentCulture = culture;
    }

    [Fact]
    public void NumberAndLocaleTexts()
    {
        // formatNumber cuts extra digits instead of rounding, so 1.239 gives 1.23 and 2.75 with 0
        // places gives 2.
        Assert.Equal("1234.50", TextUtils.formatNumber(1234.5));
        Assert.Equal("7.00", TextUtils.formatNumber(7));
        Assert.Equal("1.23", TextUtils.formatNumber(1.239));
        Assert.Equal("-2.500", TextUtils.formatNumber(-2.5, 3));
        Assert.Equal("2", TextUtils.formatNumber(2.75, 0));
        // The minus sign counts toward the pad width, and numbers wider than the width stay whole.
        Assert.Equal("-05", TextUtils.padNumber(-5, 3));
        Assert.Equal("1234", TextUtils.padNumber(1234, 2));
        Assert.Equal("1pm", TextUtils.hourToString(13));
        Assert.Equal("9am", TextUtils.hourToString(9));
        Assert.Equal("12am", TextUtils.hourToString(0));
        Assert.Equal("12pm", TextUtils.hourToString(12));
        Assert.Equal("ab", TextUtils.trim(" \tab \t"));
        Assert.Equal("123", TextUtils.getFbIdFromUrl("https://graph.facebook.com/123/picture"));
        Assert.Equal("0AFF", TextUtils.byteArrayToHexString(TextUtils.hexStringToByteArray("0aff")));

        Assert.Equal("-1,234,567", TextUtils.formatInt(-1234567));
        Assert.Equal("999", TextUtils.formatInt(999));
        // The locale is set back to en_US before the assert, so a failure does not leave the
        // French grouping with spaces for later tests.
        TextUtils.updateLocale("fr_FR");
        string french = TextUtils.formatInt(1234567);
        TextUtils.updateLocale("en_US");
        Assert.Equal("1 234 567", french);

        Assert.Equal("£", TextUtils.getCurrencySymbol("GBP"));
        Assert.Equal("€", TextUtils.getCurrencySymbol("EUR"));
        Assert.Equal("¥", TextUtils.getCurrencySymbol("JPY"));
        // An unknown currency code falls back to $ and an unknown locale to USD. Underscore and
        // hyphen locale forms both work.
        Assert.Equal("$", TextUtils.getCurrencySymbol("XYZ"));
        Assert.Equal("GBP", TextUtils.getCurrencyCodeWithLocale("en_GB"));
        Assert.Equal("EUR", TextUtils.getCurrencyCodeWithLocale("fr-FR"));
        Assert.Equal("USD", TextUtils.getCurrencyCodeWithLocale("ja-JA"));
        Assert.Equal("fr-FR", TextUtils.getLocale(true, SystemLanguage.French));
        Assert.Equal("", TextUtils.getLocale(true, SystemLanguage.Arabic));
        Assert.Equal("en-US", TextUtils.getLocale(true, SystemLanguage.Chinese));
        Assert.Equal("en", TextUtils.getLanguage());
        Assert.Equal("en-US", TextUtils.getDefaultLocale("en"));
        Assert.Equal("de-DE", TextUtils.getDefaultLocale("de"));
    }

    [Fact]
    public void EasingCurvesRunFromStartToEnd()
    {
        // Every public static equation with four parameters runs with start 2, change 10 and
        // duration 4, so it must begin near 2 and end near 12. At t 2, symmetric curves pass 7,
        // ease-in curves stay below it and the rest stay above.
        foreach (MethodInfo ease in typeof(Equations).GetMethods(BindingFlags.Public | BindingFlags.Static)
                     .Where(m => m.GetParameters().Length == 4))
        {
            Func<float, float> at = t => (float)ease.Invoke(null, new object[] { t, 2f, 10f, 4f });
            Assert.True(Math.Abs(at(0) - 2) < 0.02, ease.Name + " start " + at(0));
            Assert.True(Math.Abs(at(4) - 12) < 0.02, ease.Name + " end " + at(4));
            float mid = at(2);
            if (ease.Name.Contains("InOut") || ease.Name.Contains("OutIn") || ease.Name == "easeNone")
                Assert.True(Math.Abs(mid - 7) < 0.02, ease.Name + " middle " + mid);
            else if (ease.Name.StartsWith("easeIn"))
                Assert.True(mid < 7, ease.Name + " middle " + mid);
            else
                Assert.True(mid > 7, ease.Name + " middle " + mid);
        }
        // easeInQuad at t 1 of 2 is 10 × (1/2)² = 2.5. The back curves overshoot below 0 and above
        // 10, yet still end at 10.
        Assert.Equal(2.5f, Equations.easeInQuad(1, 0, 10, 2));
        Assert.True(Equations.easeInBack(1, 0, 10, 4, 1.70158f) < 0);
        Assert.True(Equations.easeOutBack(3, 0, 10, 4, 1.70158f) > 10);
        Assert.Equal(10f, Equations.easeInBack(4, 0, 10, 4, 1.70158f), 4);
    }

    [Fact]
    public void LoggerFiltersByLevel()
    {
        // At WARN, debug and info lines are dropped. warn joins its arguments with spaces,
        // printing null as null, and cuts a long message to 999 characters. wtf logs an error
        // followed by Debug.Break.
        Logger.setLogLevel(Logger.Level.WARN);
        Logger.debug("hidden");
        Logger.info("hidden", 1);
        Logger.warn("a", null, 3);
        Logger.warn(new string('x', 1200));
        Logger.error("bad");
        Logger.wtf("worse");
        Logger.setLogLevel(Logger.Level.DEBUG);
        Logger.debug("shown");

        Assert.Equal(new[] { "Warning: a null 3", "Warning: " + new string('x', 999), "Error: bad", "Error: worse", "Log: Debug.Break", "Log: shown" },
            EngineHost.Log);
    }

    [Fact]
    public void SimpleJsonParsesNestedValues()
    {
        SimpleJSON.JSONNode node = SimpleJSON.JSON.Parse("{\"relic\":{\"name\":\"Idol\",\"bonus\":3}}");
        // Values come back as strings, and a chain of missing keys yields an empty string. Text
        // that is not JSON parses to null.
        Assert.Equal("Idol", node["relic"]["name"].Value);
        Assert.Equal("3", node["relic"]["bonus"].Value);
        Assert.Equal("", node["none"]["name"].Value);
        Assert.Null(SimpleJSON.JSON.Parse("not json"));
    }
}
