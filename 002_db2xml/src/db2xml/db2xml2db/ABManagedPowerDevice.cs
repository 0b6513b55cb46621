namespace db2xml2db
{
    /// <summary>
    /// Rappresenta l'attuatore di carichi ManagedPowerDevice
    /// </summary>
    public class ABManagedPowerDevice : ABDevice
    {
        private bool _isOn;
        /// <summary>
        /// Every instance starts at -1; neither constructor changes it.
        /// </summary>
        private short _startState = -1; //per la gestione dello startup
        private short _offPriority;

        public short startState { get { return _startState; } set { _startState = value; } }
        /// <summary>
        /// restituisce se la luce è attiva o meno
        /// </summary>
        public bool isOn { get { return _isOn; } set { if (_isOn != value) { _isOn = value; } } }

        /// <summary>
        /// Taken from the priority argument with no range check.
        /// </summary>
        public short offPriority { get { return _offPriority; } set { _offPriority = value; } }

        /// <summary>
        /// Rappresenta il dispositivo attuatore ManagedPowerDevice
        /// </summary>
        /// <param name="deviceName"></param>
        /// <param name="ABAddress"></param>
        /// <param name="priority"></param>
        public ABManagedPowerDevice(string deviceName, byte ABAddress, short priority, byte ABline, byte ABbranch, byte ABsubbranch)
        {
            _family = ABDeviceFamily.MANAGED_POWER_OUTLET;
            _type = ABDeviceType.BINARY_OUTPUT;
            _address = ABAddress;
            _name = deviceName;
            _offPriority = priority;
            _line = ABline;
            _branch = ABbranch;
            _subbranch = ABsubbranch;
        }

        /// <summary>
        /// Same as the constructor above plus the database id.
        /// </summary>
        public ABManagedPowerDevice(int DBId, string deviceName, byte ABAddress, short priority, byte ABline, byte ABbranch, byte ABsubbranch)
        {
            _id = DBId;
            _family = ABDeviceFamily.MANAGED_POWER_OUTLET;
            _type = ABDeviceType.BINARY_OUTPUT;
            _address = ABAddress;
            _name = deviceName;
            _offPriority = priority;
            _line = ABline;
            _branch = ABbranch;
            _subbranch = ABsubbranch;
        }
    }
}
