/*
 * Provides a WebClient whose requests give up after a caller-chosen number of milliseconds, by
 * setting the timeout on each request the base class creates. Also holds a plain record that pairs
 * a map label ID with a device's address, line, branch and subbranch numbers.
 */
using System.Net;
using System;
using System.Data.SQLite;

namespace db2xml2db
{
    /* 
     * Because the default time for the WebClient is too long, this overrides GetWebRequest()
     * to make a WebClientWithTimeout() a custom, short-waiting version.
     * 
     */

    public class WebClientWithTimeout : WebClient
    {
        /// <summary>
        /// The only constructor overwrites this starting value, so each instance uses the caller's
        /// timeout.
        /// </summary>
        private int timeout = 5000;

        public WebClientWithTimeout(int timeoutMilliseconds)
        {
            timeout = timeoutMilliseconds;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var result = base.GetWebRequest(address);
            // For example, 2000 makes a synchronous download with no reply fail with a
            // WebException after two seconds.
            result.Timeout = timeout;
            return result;
        }
    }

    public class SpecialMapLabel_DeviceID_Association
    {
        public int mapLabelID;
        public int deviceElretraAddress;
        public int deviceType;
        public int deviceLine;
        public int deviceBranch;
        public int deviceSubbranch;

        public SpecialMapLabel_DeviceID_Association(int mapLabelID, int deviceElretraAddress, int deviceLine, int deviceBranch, int deviceSubbranch)
        {
            this.mapLabelID = mapLabelID;
            this.deviceElretraAddress = deviceElretraAddress;
            this.deviceLine = deviceLine;
            this.deviceBranch = deviceBranch;
            this.deviceSubbranch = deviceSubbranch;
        }
    }
}
