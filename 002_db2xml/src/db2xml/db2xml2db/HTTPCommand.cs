namespace db2xml2db
{
    /// <summary>
    /// Rappresenta un comando esterno HTTP con parametri
    /// </summary>
    public class HTTPCommand : Device
    {
        public string uri;
        public string username;
        public string password;
        /// <summary>
        /// No constructor sets this, so it stays false until assigned.
        /// </summary>
        public bool openOnBrowser;

        /// <summary>
        /// Rappresenta un comando esterno HTTP con parametri
        /// </summary>
        /// <param DBId="uri">l'url completa da invocare</param>
        /// <param DBId="username">nome utente se richiesto</param>
        /// <param DBId="password">password se richiesta</param>
        public HTTPCommand(string deviceName, string uri, string username, string password)
        {
            _name = deviceName;
            _family = ABDeviceFamily.HTTP_COMMAND;
            this.uri = uri;
            this.username = username;
            this.password = password;
        }
    }
}
