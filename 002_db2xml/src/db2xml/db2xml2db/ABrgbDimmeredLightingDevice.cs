/*
 * Represents an RGB dimmable light as an ANALOG_OUTPUT of family RGB_DIMMERED_LIGHT. Its state has
 * the same shape as the plain dimmer's, an on flag plus one intensity byte, with no separate
 * colour channels in this class.
 */
namespace db2xml2db
{    
    /// <summary>
    /// Sono dispositivi che transitano in tutti gli stati (spento, acceso, intensità 0-255)
    /// </summary>
    public class ABrgbDimmeredLightingDevice : ABDevice
    {
        private bool _isOn;
        /// <summary>
        /// Holds a single 0-255 level. Setting it through curLevel never touches _isOn, so callers
        /// must keep the on state and the level in step.
        /// </summary>
        private byte _curLevel;
        /// <summary>
        /// Starts at -1 and changes only through the startState setter, with no range check.
        /// </summary>
        private short _startState = -1;
        public short startState { get { return _startState; } set { _startState = value; } }

        /// <summary>
        /// indica se il dispositivo è acceso
        /// </summary>
        public bool isOn { get { return _isOn; } set { if (_isOn != value) { _isOn = value; } } }

        /// <summary>
        /// indica il livello di intensità corrente
        /// </summary>
        public byte curLevel { get { return _curLevel; } set { if (_curLevel != value) { _curLevel = value; } } }

        /// <summary>
        /// This overload stores the database id, while the one below leaves _id unset.
        /// </summary>
        public ABrgbDimmeredLightingDevice(int DBId, string deviceName, byte ABAddress, byte ABline, byte ABbranch, byte ABsubbranch)
        {
            _id = DBId;
            _family = ABDeviceFamily.RGB_DIMMERED_LIGHT;
            _type = ABDeviceType.ANALOG_OUTPUT;
            _address = ABAddress;
            _name = deviceName;
            _line = ABline;
            _branch = ABbranch;
            _subbranch = ABsubbranch;
        }

        public ABrgbDimmeredLightingDevice(string deviceName, byte ABAddress, byte ABline, byte ABbranch, byte ABsubbranch)
        {
            _family = ABDeviceFamily.RGB_DIMMERED_LIGHT;
            _type = ABDeviceType.ANALOG_OUTPUT;
            _address = ABAddress;
            _name = deviceName;
            _line = ABline;
            _branch = ABbranch;
            _subbranch = ABsubbranch;
        }
    }
}
