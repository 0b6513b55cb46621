namespace db2xml2db {
    
    /// <summary>
    /// Base for bus devices. Line, branch and type have no public setter, so subclass constructors
    /// fill the internal fields directly; subbranch and address can still be changed later.
    /// isOnline stays false until something sets it.
    /// </summary>
    public abstract class ABDevice : Device {
        
        internal byte _line;
        
        internal byte _branch;
        
        internal byte _subbranch;

        internal ABDeviceType _type;

        internal byte _address;
        
        /// <summary>
        /// TRUE se ABDevice è stato letto come attivo in AutomationLib
        /// </summary>
        public bool isOnline;
        
        /// <summary>
        /// Linea del dispositivo nella rete RS485
        /// </summary>
        public byte line {
            get {
                return this._line;
            }
        }
        
        /// <summary>
        /// Branch del dispositivo nella rete RS485
        /// </summary>
        public byte branch {
            get {
                return this._branch;
            }
        }
        
        /// <summary>
        /// SubBranch del dispositivo nella rete RS485
        /// </summary>
        public byte subbranch {
            get {
                return this._subbranch;
            }
            set {
                this._subbranch = value;
            }
        }
        
        public ABDeviceType type {
            get {
                return this._type;
            }
        }
        
        /// <summary>
        /// Indirizzo AutomationLib del dispositivo
        /// </summary>
        public byte address {
            get {
                return this._address;
            }
            set {
                this._address = value;
            }
        }
    }
}
