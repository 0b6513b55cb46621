namespace db2xml2db {
    
    
    /// <summary>
    /// Rappresenta il comando agganciato ad un certo dispositivo AutomationLib.
    /// </summary>
    public class ABCommand {
        
        private Device _device;
        
        private int _id;
        
        private ABCommandType _commandType;
        
        /// <summary>
        /// Dispositivo che riceverà il comando
        /// </summary>
        public Device device {
            get {
                return this._device;
            }
        }
        
        /// <summary>
        /// ID DB relativa al DB di tabelle comandi
        /// </summary>
        public int id {
            get {
                return this._id;
            }
            set {
                this._id = value;
            }
        }
        
        /// <summary>
        /// Il tipo di comando eseguito
        /// </summary>
        public ABCommandType commandType {
            get {
                return this._commandType;
            }
        }

        /// <summary>
        /// The device and the command type can only be set here; id keeps a public setter as well.
        /// Argument order is device, database id, type, which differs from the field order.
        /// </summary>
        public ABCommand(Device abdevice, int DBid, ABCommandType type) {
            this._device = abdevice;
            this._commandType = type;
            this._id = DBid;
        }
    }
}
