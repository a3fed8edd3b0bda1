/*
 * Reads Unity's game and real-time clocks and the system clock, and turns millisecond durations
 * and Unix timestamps into display strings. calculateRemainingTime splits a duration into weeks,
 * days, hours, minutes and seconds in a UnityTime value, and formatTime and formatCountdown build
 * their text from that split. All methods are static; the only shared state they write is the
 * static actualTime set by getTimeStamp.
 */
using System;
using System.Globalization;
using library.render;
using UnityEngine;

namespace library.util
{
    /// <summary><c>Time</c> is a class that manages which tells the time and also 
    /// converts time in milliseconds into more palatable values.</summary>
    public class PDTime
    {
        /// <summary>Time specified in milliseconds</summary>
        public static float TIME_MILLISECONDS = 1000;
        /// <summary>Time specified in second</summary>
        public static float TIME_SECONDS = 1f;
        /// <summary>Time specified in hours</summary>        
        public static float TIME_HOURS = 1f / 3600;

        /// <summary>Number of milliseconds in a week</summary>        
        public static long weekMillis = (1000 * 60 * 60 * 24 * 7);
        /// <summary>Number of milliseconds in 24 hours</summary>        
        public static long dayMillis = (1000 * 60 * 60 * 24);
        /// <summary>Number of milliseconds in 60 minutes</summary>        
        public static long hourMillis = (1000 * 60 * 60);
        /// <summary>Number of milliseconds in 60 seconds</summary>
        public static long minMillis = (1000 * 60);
        /// <summary>Number of milliseconds in a second</summary>
        public static long secMillis = 1000;
        private int initTime;
        private static DateTime actualTime;

        public PDTime(int initTime)
        {
            this.initTime = initTime;
        }

        /// <summary>Gets the amount of time since the app started in specified units.</summary>
        /// <param name="units">The value (1 to scale the number) of the units to return. Usually specified as a number or Time.TIME_MILLISECONDS, Time.TIME_SECONDS or Time.TIME_HOURS.</param>
        /// <returns>The current time since the app started, scaled by the units.</returns>
        public static float getTime(float units)
        {
            // Time.time is scaled game time in seconds. units = 1 gives seconds, units = 1000
            // gives milliseconds and units = 1/3600 gives hours.
            return Time.time * units;
        }

        /// <summary>UTC - milliseconds</summary>
        public static double getUnixTime()
        {
            // The Unix epoch in UTC; subtracting it from DateTime.UtcNow gives elapsed
            // milliseconds, with fractions, as a double.
            DateTime epochStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return (DateTime.UtcNow - epochStart).TotalMilliseconds;
        }

        public static float getRealTime()
        {
            // Seconds since startup in real time, which unlike Time.time keeps counting when
            // Time.timeScale is 0 or changed.
            return Time.realtimeSinceStartup;
        }

        /// <summary>Gets the current seconds of the day.</summary>
        /// <returns>The time in seconds. Ranges from 0 to 86400 depending on the time of day.</returns>
       
        public static int getTimeStamp()
        {
            // Local time is kept in the static actualTime, shared by all callers, before its hour,
            // minute and second are summed, so 01:02:03 gives 3723.
            actualTime = DateTime.Now;
            return (int)(new TimeSpan(actualTime.Hour, actualTime.Minute, actualTime.Second).TotalSeconds);
        }

        public static string getTimeString(bool secondCount = false, bool milliCount = false)
        {
            // Each part reads DateTime.Now again and is padded with TextUtils.padNumber, to two
            // digits for hour, minute and second and three for milliseconds.
            string hourStr = TextUtils.padNumber(DateTime.Now.Hour, 2, "0");
            string minStr = TextUtils.padNumber(DateTime.Now.Minute, 2, "0");
            string secStr = TextUtils.padNumber(DateTime.Now.Second, 2, "0");
            string milliStr = TextUtils.padNumber(DateTime.Now.Millisecond, 3, "0");

            // milliCount only has effect when secondCount is true; otherwise only hours and
            // minutes are returned.
            if (secondCount)
            {
                if (milliCount)
                {
                    return "" + hourStr + ":" + minStr + ":" + secStr + ":" + milliStr;
                }
                else
                {
                    return "" + hourStr + ":" + minStr + ":" + secStr;
                }
            }
            else
            {
                return "" + hourStr + ":" + minStr;
            }
        }

        /// <summary>
        /// The parts of one duration as filled by calculateRemainingTime: each field holds the
        /// whole count left after the larger units are taken out, and TotalMillis holds the input.
        /// </summary>
        public struct UnityTime
        {
            public float Weeks;
            public float Days;
            public float Hours;
            public float Minutes;
            public float Seconds;
            public long TotalMillis;
        }

        /// <summary>
        /// Writes at most maxFields non-zero units, largest first, with one-letter suffixes:
        /// 90061000 ms with the default 2 fields gives "1d 1h", and 0 gives an empty string.
        /// </summary>
        public static string formatTime(long millis, int maxFields=2, bool useCommas=false)
        {
            UnityTime time = calculateRemainingTime(millis);
            float weeks = time.Weeks;
            float days = time.Days;
            float hours = time.Hours;
            float mins = time.Minutes;
            float seconds = time.Seconds;

            string[] weekSuffixes = new string[3] { "w", " Week", " Weeks" };
            string[] daySuffixes = new string[3] { "d", " Day", " Days" };
            string[] hourSuffixes = new string[3] { "h", " Hour", " Hours" };
            string[] minSuffixes = new string[3] { "m", " Minute", " Minutes" };
            string[] secSuffixes = new string[3] { "s", " Second", " Seconds" };

            string outStr = string.Empty;

            string suffix = string.Empty;

            if ((int)weeks > 0 && maxFields > 0)
            {
                suffix = weekSuffixes[0];
                outStr += (int)weeks + suffix;
                maxFields--;
                // A separator is added only if another field may follow and some smaller unit is
                // non-zero, so the text does not end in a space or comma.
                if( maxFields > 0 && days + hours + mins + seconds > 0)
                {
                    if( useCommas )
                    {
                        outStr += ", ";
                    }
                    else
                    {
                        outStr += " ";
                    }
                }
            }

            if ((int)days > 0 && maxFields > 0)
            {
                suffix = daySuffixes[0];
                outStr += (int)days + suffix;
                maxFields--;
                if( maxFields > 0  && hours + mins + seconds > 0)
                {
                    if( useCommas )
                    {
                        outStr += ", ";
                    }
                    else
                    {
                        outStr += " ";
                    }
                }
            }

            if ((int)hours > 0 && maxFields > 0)
            {
                suffix = hourSuffixes[0];
                outStr += (int)hours + suffix;
                maxFields--;

                if( maxFields > 0 && mins + seconds > 0 )
                {
                    if( useCommas )
                    {
                        outStr += ", ";
                    }
                    else
                    {
                        outStr += " ";
                    }
                }
            }

            if ((int)mins > 0 && maxFields > 0)
            {
                suffix = minSuffixes[0];
                outStr += (int)mins + suffix;
                maxFields--;

                if( maxFields > 0 && seconds > 0 )
                {
                    if( useCommas )
                    {
                        outStr += ", ";
                    }
                    else
                    {
                        outStr += " ";
                    }
                }
            }

            // Rounds a fraction of a second up to 1 so it still shows as "1s".
            if (seconds < 1 && seconds > 0)
            {
                seconds = 1;
            }

            if ((int)seconds > 0 && maxFields > 0)
            {
                suffix = secSuffixes[0];
                outStr += (int)seconds + suffix;
                maxFields--;
            }

            return string.Empty + outStr;
        }

        /// <summary>
        /// Always writes hours, minutes and seconds, zero or not, joined by delimiter; weeks and
        /// days appear only when their flags are set. Hours are the remainder within a day, so with
        /// useDays false, 90061000 ms shows 1 hour, not 25.
        /// </summary>
        public static string formatCountdown(long millis,
            string delimiter=":",
            bool useSuffixes = true,
            bool useWeeks = false,
            bool useDays = false,
            int padNumbers = 2)
        {
            UnityTime time = calculateRemainingTime(millis);
            float weeks = time.Weeks;
            float days = time.Days;
            float hours = time.Hours;
            float mins = time.Minutes;
            float seconds = time.Seconds;

            string[] weekSuffixes = new string[3] { "w", " Week", " Weeks" };
            string[] daySuffixes = new string[3] { "d", " Day", " Days" };
            string[] hourSuffixes = new string[3] { "h", " Hour", " Hours" };
            string[] minSuffixes = new string[3] { "m", " Minute", " Minutes" };
            string[] secSuffixes = new string[3] { "s", " Second", " Seconds" };

            string outStr = string.Empty;

            // weeks > 0 is tested along with useWeeks, so a zero week count is left out even when
            // useWeeks is true.
            if (weeks > 0 && useWeeks)
            {
                // Weeks get the w suffix here even when useSuffixes is false.
                outStr += TextUtils.padNumber((int)weeks, padNumbers, "0") + weekSuffixes[0];
                outStr += delimiter;
            }

            if (useSuffixes)
            {
                if (useDays)
                {
                    // In this branch days are written without padNumber; the branch without
                    // suffixes pads them.
                    outStr += (int)days + daySuffixes[0];
                    outStr += delimiter;
                }
                outStr += TextUtils.padNumber((int)hours, padNumbers,"0") + hourSuffixes[0];
                outStr += delimiter;
                outStr += TextUtils.padNumber((int)mins, padNumbers, "0") + minSuffixes[0];
                outStr += delimiter;
                outStr += TextUtils.padNumber((int)seconds, padNumbers, "0") + secSuffixes[0];
            }
            else
            {
                if (useDays)
                {
                    outStr += TextUtils.padNumber((int)days, padNumbers, "0");
                    outStr += delimiter;
                }
                outStr += TextUtils.padNumber((int)hours, padNumbers, "0");
                outStr += delimiter;
                outStr += TextUtils.padNumber((int)mins, padNumbers, "0");
                outStr += delimiter;
                outStr += TextUtils.padNumber((int)seconds, padNumbers, "0");
            }
            return outStr;
        }

        public static string displayTimeDate(double seconds, bool usFormatting=true)
        {
            // seconds counts from the Unix epoch; date stays in UTC, so both the date and the
            // short time are UTC, the time formatted by the current culture.
            DateTime date = new DateTime(1970, 1, 1, 0,0,0, DateTimeKind.Utc);
            date = date.AddSeconds( seconds);
            // The date is written month first and day second, separated by '/', whatever the
            // current culture.
            string[] datePieces = date.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture).Split('/');

            // Index 1 is the day and 0 the month, following the MM/dd/yyyy pattern; the year is
            // dropped.
            string dayNum = datePieces[1];
            string dayMonth = datePieces[0];

            int dayInt = Int32.Parse(dayNum);
            dayNum = TextUtils.padNumber(dayInt, 2, "0");

            int monthInt = Int32.Parse(dayMonth);
            dayMonth = TextUtils.padNumber(monthInt, 2, "0");

            string dateStr = string.Empty;
            // usFormatting true puts the month first, month/day; false puts the day first.
            if (usFormatting)
            {
                dateStr = dayMonth + "/" + dayNum;
            }
            else
            {
                dateStr = dayNum + "/" + dayMonth;
            }
            return dateStr + " " + date.ToShortTimeString();
        }
    

        /// <summary>
        /// Splits millis into units by cascading remainders. For 90061000 ms: weekLeft = 90061000,
        /// dayLeft = 3661000, hourLeft = 61000, minuteLeft = 1000, giving Days 1, Hours 1, Minutes
        /// 1, Seconds 1.
        /// </summary>
        public static UnityTime calculateRemainingTime( long millis )
        {
            UnityTime outTime = new UnityTime();

            // The remainders are stored as float, so each later % and / runs in float arithmetic.
            float weekLeft = millis % weekMillis;
            float dayLeft = weekLeft % dayMillis;
            float hourLeft = dayLeft % hourMillis;
            float minuteLeft = hourLeft % minMillis;

            // millis / weekMillis is integer division of two longs, so the week count is already
            // whole before FloorToInt.
            outTime.Weeks = (Mathf.FloorToInt((float)(millis / weekMillis)));
            outTime.Days = (Mathf.FloorToInt(weekLeft / dayMillis));
            outTime.Hours = (Mathf.FloorToInt(dayLeft / hourMillis));
            outTime.Minutes = (Mathf.FloorToInt(hourLeft / minMillis));
            outTime.Seconds = (Mathf.FloorToInt(minuteLeft / secMillis));
            outTime.TotalMillis = millis;

            return outTime;
        }
    }
}
