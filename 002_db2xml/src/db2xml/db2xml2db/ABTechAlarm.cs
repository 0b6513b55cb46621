/*
 * Models an alarm node on the bus as a binary input of family TECH_ALARM, keeping its alarm state
 * in isOn and the node kind in a public flag.
 */
namespace db2xml2db
{
    /// <summary>
    /// dispositivo ANTIRAPINA
    /// </summary>
    public class ABTechAlarm : ABDevice
    {
        private bool _isOn;

        /// <summary>
        /// indica se l'antirapina è in allarme
        /// </summary>
        public bool isOn { get { return _isOn; } set { if (_isOn != value) { _isOn = value; } } }

        /// <summary>
        /// indica se il nodo è di tipo PREALLARME/CHIAMATA
        /// </summary>
        public bool _bSistemaChiamata;
        
        /// <summary>
        /// bSistemaChiamata is optional and defaults to false, so callers that omit it get an
        /// ordinary alarm node. The flag is stored exactly as given and this class never changes it
        /// afterwards.
        /// </summary>
        public ABTechAlarm(string deviceName, byte ABAddress, byte ABline, byte ABbranch, byte ABsubbranch, bool bSistemaChiamata = false)
        {
            _family = ABDeviceFamily.TECH_ALARM;
            _type = ABDeviceType.BINARY_INPUT;
            _address = ABAddress;
            _name = deviceName;
            _line = ABline;
            _branch = ABbranch;
            _subbranch = ABsubbranch;
            _bSistemaChiamata = bSistemaChiamata;
        }

        /// <summary>
        /// Works the same as the overload above, but also takes _id from the database record.
        /// </summary>
        public ABTechAlarm(int DBId, string deviceName, byte ABAddress, byte ABline, byte ABbranch, byte ABsubbranch, bool bSistemaChiamata = false)
        {
            _id = DBId;
            _family = ABDeviceFamily.TECH_ALARM;
            _type = ABDeviceType.BINARY_INPUT;
            _address = ABAddress;
            _name = deviceName;
            _line = ABline;
            _branch = ABbranch;
            _subbranch = ABsubbranch;
            _bSistemaChiamata = bSistemaChiamata;
        }
    }
}
