/*
 * Defines two shutter devices on top of ABDevice, a plain one and a solar one. Their constructors
 * fill the inherited internal fields directly. Each sets the family to SHUTTER or SOLAR_SHUTTER
 * and the type to ANALOG_OUTPUT, along with name, address, line, branch and subbranch.
 */
namespace db2xml2db {
    
    
    /// <summary>
    /// Rappresenta una tapparella
    /// </summary>
    public class ABshutter : ABDevice {
        
        private ABShutterStatus _curStatus;
        
        /// <summary>
        /// Il valore di status NON deve essere modificato nel tempo, ma utilizzato internamente. Usare curstatus per ottenerne la visione attuale.
        /// </summary>
        public ABShutterStatus curStatus {
            // The setter writes only when the value differs; the result is the same as a plain
            // assignment.
            get {
                return this._curStatus;
            }
            set {
                if ((this._curStatus != value)) {
                    this._curStatus = value;
                }
            }
        }

        /// <summary>
        /// Leaves family and type at their enum defaults and every address field at 0. The
        /// ABSolarShutter constructors run this one implicitly before overwriting those fields.
        /// </summary>
        public ABshutter() {

        }

        public ABshutter(string deviceName, byte ABAddress, byte ABline, byte ABbranch, byte ABsubbranch) {
            this._family = ABDeviceFamily.SHUTTER;
            this._type = ABDeviceType.ANALOG_OUTPUT;
            this._address = ABAddress;
            this._name = deviceName;
            this._line = ABline;
            this._branch = ABbranch;
            this._subbranch = ABsubbranch;
        }

        /// <summary>
        /// Same as the constructor above, but also records the database id.
        /// </summary>
        public ABshutter(int DBId, string deviceName, byte ABAddress, byte ABline, byte ABbranch, byte ABsubbranch) {
            this._id = DBId;
            this._family = ABDeviceFamily.SHUTTER;
            this._type = ABDeviceType.ANALOG_OUTPUT;
            this._address = ABAddress;
            this._name = deviceName;
            this._line = ABline;
            this._branch = ABbranch;
            this._subbranch = ABsubbranch;
        }
    }
    
    /// <summary>
    /// Rappresenta una tapparella
    /// </summary>
    public class ABSolarShutter : ABshutter {

        /// <summary>
        /// The parameterless ABshutter constructor runs first. This body then sets the family to
        /// SOLAR_SHUTTER instead of SHUTTER.
        /// </summary>
        public ABSolarShutter(string deviceName, byte ABAddress, byte ABline, byte ABbranch, byte ABsubbranch) {
            this._family = ABDeviceFamily.SOLAR_SHUTTER;
            this._type = ABDeviceType.ANALOG_OUTPUT;
            this._address = ABAddress;
            this._name = deviceName;
            this._line = ABline;
            this._branch = ABbranch;
            this._subbranch = ABsubbranch;
        }

        public ABSolarShutter(int DBId, string deviceName, byte ABAddress, byte ABline, byte ABbranch, byte ABsubbranch) {
            this._id = DBId;
            this._family = ABDeviceFamily.SOLAR_SHUTTER;
            this._type = ABDeviceType.ANALOG_OUTPUT;
            this._address = ABAddress;
            this._name = deviceName;
            this._line = ABline;
            this._branch = ABbranch;
            this._subbranch = ABsubbranch;
        }
    }
}
