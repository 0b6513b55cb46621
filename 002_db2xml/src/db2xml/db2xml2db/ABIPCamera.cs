/*
 * Describes a network camera supervised outside the bus, carrying its IP address, an external and
 * an internal port, credentials, two image URIs and two further URIs named aActUri and bActUri.
 * Unlike the bus devices, it sets no address, line, branch or subbranch. Its family is passed in
 * by the caller rather than fixed. Every property is a plain get/set over its backing field, with
 * no validation.
 */
using System.Net;

namespace db2xml2db
{
    /// <summary>
    /// dispositivo generico da supervisionare ascoltando lo stato del suo ping
    /// </summary>
    public class ABIPCamera : Device
    {
        private int _port;
        private string _username;
        private string _password;
        private string _uri;
        private string _urijpeg;
        private System.Net.IPAddress _ip;
        /// <summary>
        /// Holds free text taken from the constructor's type argument, not an ABDeviceType value.
        /// </summary>
        private string _type;
        private int _internalPort;
        #region SETTER/GETTER
        /// <summary>
        /// This is the external port the camera is reached on, while internalPort holds the port
        /// passed as IntPort; neither one is range-checked.
        /// </summary>
        public int port
        {
            get
            {
                return _port;
            }
            set
            {
                _port = value;
            }
        }
        public string username
        {
            get { return _username; }
            set { _username = value; }
        }
        public string password
        {
            get { return _password; }
            set { _password = value; }
        }
        public string uri
        {
            get { return _uri; }
            set { _uri = value; }
        }
        public string urijpeg
        {
            get { return _urijpeg; }
            set { _urijpeg = value; }
        }
        public System.Net.IPAddress ip
        {
            get { return _ip; }
            set { _ip = value; }
        }
        public int internalPort
        {
            get { return _internalPort; }
            set { _internalPort = value; }
        }
        #endregion

        public string type
        {
            get { return _type; }
            set { _type = value; }
        }

        private string _aActUri;
        private string _bActUri;

        public string aActUri
        {
            get { return _aActUri; }
            set { _aActUri = value; }
        }
        public string bActUri
        {
            get { return _bActUri; }
            set { _bActUri = value; }
        }

        /// <summary>
        /// Extport goes to port and IntPort to internalPort, and URIMJPEG fills uri while URIJPEG
        /// fills urijpeg, so the two stream addresses must be passed in that order.
        /// </summary>
        public ABIPCamera(string name, string type, System.Net.IPAddress ipadd, int Extport, int IntPort, string usern, string pass, ABDeviceFamily famiglia, string URIMJPEG, string URIJPEG, string aActivation, string bActivation)
        {
            _family = famiglia;
            _ip = ipadd;
            _internalPort = IntPort;
            _name = name;
            _type = type;
            _username = usern;
            _password = pass;
            _port = Extport;
            _uri = URIMJPEG;
            _urijpeg = URIJPEG;
            _aActUri = aActivation;
            _bActUri = bActivation;
        }

        /// <summary>
        /// Uses the same argument-to-field mapping as the other overload, and also stores the
        /// database id.
        /// </summary>
        public ABIPCamera(int dbId, string name, string type, System.Net.IPAddress ipadd, int Extport, int IntPort, string usern, string pass, ABDeviceFamily famiglia, string URIMJPEG, string URIJPEG, string aActivation, string bActivation)
        {
            _family = famiglia;
            _id = dbId;
            _ip = ipadd;
            _name = name;
            _type = type;
            _username = usern;
            _password = pass;
            _port = Extport;
            _internalPort = IntPort;
            _uri = URIMJPEG;
            _urijpeg = URIJPEG;
            _aActUri = aActivation;
            _bActUri = bActivation;
        }
    }
}
