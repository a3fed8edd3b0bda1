using UnityEngine;
using System.Text;

namespace library.util
{
    /// <summary>
    /// Logger class.
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// The order matters: filtering compares levels with &gt;, so later members are more
        /// severe.
        /// </summary>
        public enum Level
        {
            TRACE,
            DEBUG,
            INFO,
            WARN,
            ERROR,
            FATAL
        }
        /// <summary>
        /// The log level. If a message's level is less than this log level, it
        /// will be ignored.
        /// </summary>
        private static Logger.Level logLevel = Logger.Level.DEBUG;

        /// <summary>
        /// Sets the log level.
        /// </summary>
        public static void setLogLevel(Logger.Level level)
        {
            logLevel = level;
        }

        /// <summary>
        /// Writes the message.
        /// </summary>
        /// <param name='message'>
        /// Message.
        /// </param>
        /// <param name='level'>
        /// Level.
        /// </param>
        private static void writeMessage( string message, Logger.Level level )
        {
            // TRACE, DEBUG and INFO all go to Debug.Log. FATAL uses LogError like ERROR.
            switch (level)
            {
                case Logger.Level.TRACE:
                case Logger.Level.DEBUG:
                case Logger.Level.INFO:
                    Debug.Log(message);
                    break;
                case Logger.Level.WARN:
                    Debug.LogWarning(message);
                    break;
                case Logger.Level.ERROR:
                    Debug.LogError(message);
                    break;
                case Logger.Level.FATAL:
                    Debug.LogError(message);
                    break;
            }
        }

        /// <summary>
        /// Builds the message.
        /// </summary>
        /// <returns>The message.</returns>
        /// <param name="message">Message.</param>
        private static string buildMessage( object[] message )
        {
            // Joins the items with single spaces, writes null items as "null", and adds no
            // trailing space. ("a", null, 3) gives "a null 3", and an empty array gives "". A null
            // array throws at message.Length.
            StringBuilder sb = new StringBuilder();
            for (int t = 0; t < message.Length; t++)
            {
                object obj = message[t];
                if (obj != null)
                {
                    sb.Append(obj.ToString());
                }
                else
                {
                    sb.Append("null");
                }
                if (t != message.Length - 1)
                {
                    sb.Append(' ');
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Debug the specified message
        /// </summary>
        /// <param name="message">Message.</param>
        public static void debug( object message )
        {
            // Wraps the single value in a one-element array so it is logged as one item.
            Logger.debug(new object[]
            {
                message
            });
        }
        /// <summary>
        /// Debug the specified message
        /// </summary>
        /// <param name="message">Message.</param>
        public static void debug(params object[] message)
        {
            // Skipped only when the configured level is more severe than DEBUG. With the default
            // DEBUG level it always logs.
            if (logLevel > Level.DEBUG)
            {
                return;
            }
            string line = Logger.buildMessage(message);
            Logger.writeMessage(line, Logger.Level.DEBUG);

        }
        /// <summary>
        /// Info the specified message
        /// </summary>
        /// <param name="message">Message.</param>
        public static void info( object message )
        {
            Logger.info(new object[]
            {
                message
            });
        }
        /// <summary>
        /// Info the specified message
        /// </summary>
        /// <param name="message">Message.</param>
        public static void info(params object[] message)
        {
            if (logLevel > Level.INFO)
            {
                return;
            }
            string line = Logger.buildMessage(message);
            Logger.writeMessage(line, Logger.Level.INFO);
        }
        /// <summary>
        /// Warn the specified message
        /// </summary>
        /// <param name="message">Message.</param>
        public static void warn( object message )
        {
            Logger.warn(new object[]
            {
                message
            });
        }
        /// <summary>
        /// Warn the specified message
        /// </summary>
        /// <param name="message">Message.</param>
        public static void warn(params object[] message)
        {
            if (logLevel > Level.WARN)
            {
                return;
            }
            string line = Logger.buildMessage(message);
            // Messages of 1000 characters or more are cut to their first 999 characters before
            // writing. No other level truncates.
            if (line.Length < 1000)
            {
                Logger.writeMessage(line, Logger.Level.WARN);
            }
            else
            {
                Logger.writeMessage(line.Substring(0, 999), Logger.Level.WARN);
            }
        }
        /// <summary>
        /// Error the specified message
        /// </summary>
        /// <param name="message">Message.</param>
        public static void error( object message )
        {
            Logger.error(new object[]
            {
                message
            });
        }
        /// <summary>
        /// Error the specified message
        /// </summary>
        /// <param name="message">Message.</param>
        public static void error(params object[] message)
        {
            if (logLevel > Level.ERROR)
            {
                return;
            }
            string line = Logger.buildMessage(message);
            Logger.writeMessage(line, Logger.Level.ERROR);
        }
        /// <summary>
        /// Wtf the specified message
        /// </summary>
        /// <param name="message">Message.</param>
        public static void wtf( object message )
        {
            Logger.wtf(new object[]
            {
                message
            });
        }
        /// <summary>
        /// Wtf the specified message
        /// </summary>
        /// <param name="message">Message.</param>
        public static void wtf(params object[] message)
        {
            // Never skipped, because no level is above FATAL.
            if (logLevel > Level.FATAL)
            {
                return;
            }
            string line = Logger.buildMessage(message);
            Logger.writeMessage(line, Logger.Level.FATAL);
            // Pauses the editor after the message is written, so the message is visible when play
            // stops.
            Debug.Break();
        }
    }
}
