/*
 * Represents an on/off light as a BINARY_OUTPUT of family LIGHT, with isOn as its switching state
 * and startState as a separate value.
 */
namespace db2xml2db
{   
    /// <summary>
    /// dispositivi di accensione luci semplici
    /// </summary>
    public class ABsimpleLightingDevice : ABDevice
    {
        private bool _isOn;
        /// <summary>
        /// Defaults to -1 until assigned through startState, and no assigned value is validated.
        /// </summary>
        private short _startState = -1;
        public short startState { get { return _startState; } set { _startState = value; } }

        /// <summary>
        /// restituisce se la luce è attiva o meno
        /// </summary>
        public bool isOn { get { return _isOn; } set { if (_isOn != value) { _isOn = value; } } }

        /// <summary>
        /// This overload has no database id; use the other one when the record already has an id,
        /// since this one does not set _id.
        /// </summary>
        public ABsimpleLightingDevice(string deviceName, byte ABAddress, byte ABline, byte ABbranch, byte ABsubbranch)
        {
            _family = ABDeviceFamily.LIGHT;
            _type = ABDeviceType.BINARY_OUTPUT;
            _address = ABAddress;
            _name = deviceName;
            _line = ABline;
            _branch = ABbranch;
            _subbranch = ABsubbranch;
        }

        public ABsimpleLightingDevice(int DBId, string deviceName, byte ABAddress, byte ABline, byte ABbranch, byte ABsubbranch)
        {
            _id = DBId;
            _family = ABDeviceFamily.LIGHT;
            _type = ABDeviceType.BINARY_OUTPUT;
            _address = ABAddress;
            _name = deviceName;
            _line = ABline;
            _branch = ABbranch;
            _subbranch = ABsubbranch;
        }
    }
}
