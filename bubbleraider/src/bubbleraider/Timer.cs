using System;
using System.Collections.Generic;

namespace bubbleraider
{
//this class will keep track of client time and servers time
// this should be created at the start and checked against every so often.
public class Timer
{

    /// <summary>
    /// Chooses server-based or local time in getTime.
    /// </summary>
    private bool online = false;

    private System.Collections.Generic.Dictionary<string,object> timeData = null;

    public int now = 0;

    // realtimeSinceStartup when now was stored.
    private float nowStoredAt = 0;

	// Use this for initialization	
    public Timer()
    {
		
    }
	

	public void setOnline(bool state)
	{
		online = state;
		 UnityEngine.Debug.Log("Current Timer State : " + online);
	}

    

    //  store time data from server
    //
    public void setTimeData(Dictionary<string,object> data)
    {

        this.timeData = data;

        if (timeData.ContainsKey("now"))
        {
            // Server time in whole seconds, stored when the server data holds a "now" key.
            now = System.Convert.ToInt32(timeData["now"]);
            nowStoredAt = UnityEngine.Time.realtimeSinceStartup;
        }
    }

    private int currentUnixTime()
    {
        // Seconds since the Unix epoch in UTC, cast to int.
        return  (int )DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
    }

    //  get the local, no internet needed time
    //
    private int getSystemTime()
    {
        return currentUnixTime();
    }

    //  get the server provided time for gameplay
    //
    private int getServerTime()
    {
        // Adds the whole seconds since now was stored.
        return this.now + (int)(UnityEngine.Time.realtimeSinceStartup - nowStoredAt);
    }

    public int getTime()
    {
		
		if(this.online){
				return this.getServerTime();
		}else{
			return getSystemTime();
				
		}
    }
}
}
