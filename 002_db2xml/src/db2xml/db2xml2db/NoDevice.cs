namespace db2xml2db
{
    /// <summary>
    /// Rappresenta un oggetto sul DB non associato a dispositivi fisici (pagine, power server, etc)
    /// </summary>
    public class NoDevice : Device
    {
        private int _referenceInt;

        public int referenceInt { get { return _referenceInt; } set { _referenceInt = value;} }

        /// <summary>
        /// Un oggetto "virtuale" che serve per aggiornare correttamente le alberature e simili
        /// </summary>
        /// <param DBId="refInt"></param>
        /// <param DBId="objectName"></param>
        /// <param DBId="fam"></param>
        public NoDevice(int refInt, string objectName, ABDeviceFamily fam)
        {
            _name = objectName;
            _referenceInt = refInt;
            _family = fam;
        }

        /// <summary>
        /// dbId and refInt are both int, so swapped arguments still compile.
        /// </summary>
        public NoDevice(int dbId, int refInt, string objectName, ABDeviceFamily fam)
        {
            _name = objectName;
            _referenceInt = refInt;
            _family = fam;
            _id = dbId;
        }
    }
}
