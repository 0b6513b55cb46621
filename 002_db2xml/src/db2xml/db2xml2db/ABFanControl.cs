/*
 * Represents a fan control unit on the bus, identified by address, line, branch and subbranch,
 * with its current status held in curStatus.
 */
namespace db2xml2db
{
    /// <summary>
    /// Rappresenta un controllo ventilatore
    /// </summary>
    public class ABFanControl : ABDevice
    {
        private ABFanControlStatus _curStatus;
        
        public ABFanControlStatus curStatus { get { return _curStatus; } set { if (_curStatus != value) { _curStatus = value; } } }

        /// <summary>
        /// This is the only constructor and it requires a database id; curStatus keeps its default
        /// until a caller assigns it.
        /// </summary>
        public ABFanControl(int DBId, string deviceName, byte ABAddress, byte ABLine, byte ABBranch, byte ABSubbranch)
        {
            _id = DBId;
            _family = ABDeviceFamily.FAN_CONTROL_SYSTEM;
            _type = ABDeviceType.ANALOG_OUTPUT;
            _address = ABAddress;
            _name = deviceName;
            _line = ABLine;
            _branch = ABBranch;
            _subbranch = ABSubbranch;
        }
    }
}
