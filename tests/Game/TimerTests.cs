/*
 * Checks that Timer reports local Unix time until server time is given and online is set, and that
 * it returns to local time when set offline.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using bubbleraider;

public class TimerTests : EngineTest
{
    [Fact]
    public void server_time_after_setTimeData_and_setOnline_local_time_otherwise()
    {
        // The server's time arrives a while after the start and counts on from then.
        System.Threading.Thread.Sleep(1200);
        Timer timer = new Timer();
        int local = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        Assert.InRange(timer.getTime(), local - 1, local + 1);

        timer.setTimeData(new Dictionary<string, object> { { "now", 1700000050L } });
        Assert.InRange(timer.getTime(), local - 1, local + 1);
        timer.setOnline(true);
        // Online time is expected to start from the server's 'now'; the exact Equal relies on no
        // whole second passing since setTimeData.
        Assert.InRange(timer.getTime(), 1700000050, 1700000050 + (int)Time.realtimeSinceStartup + 1);
        Assert.Equal(1700000050, timer.getTime());
        timer.setOnline(false);
        Assert.InRange(timer.getTime(), local - 1, local + 1);
    }
}
