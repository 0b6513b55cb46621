namespace db2xml2db {
    
    
    /// <summary>
    /// Azioni previste come conseguenza del verificarsi di una regola.
    /// </summary>
    public class ABLogicsAction {
        
        private int _id;
        
        private ABLogicsDeviceType _devType;
        
        private int _devId;
        
        private ABLogicsActionType _type;
        
        private short _val;
        
        /// <summary>
        /// Id nel database centrale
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
        /// Tipo di dispositivo di riferimento
        /// </summary>
        public ABLogicsDeviceType devType {
            get {
                return this._devType;
            }
            set {
                this._devType = value;
            }
        }
        
        /// <summary>
        /// ID del dispositivo di riferimento
        /// </summary>
        public int devId {
            get {
                return this._devId;
            }
            set {
                this._devId = value;
            }
        }
        
        /// <summary>
        /// Azione da intraprendere
        /// </summary>
        public ABLogicsActionType type {
            get {
                return this._type;
            }
            set {
                this._type = value;
            }
        }
        
        /// <summary>
        /// Valore fisso da settare (-1 se non previsto)
        /// </summary>
        public short val {
            get {
                return this._val;
            }
            set {
                this._val = value;
            }
        }
        
        /// <summary>
        /// Position of the action inside its rule; only the second constructor sets it.
        /// </summary>
        public int ord;

        /// <summary>
        /// Constructor for an action read back from the database: the id is set and ord stays 0.
        /// </summary>
        public ABLogicsAction(int dbid, ABLogicsDeviceType devicetype, int deviceid, ABLogicsActionType actionType, short actionvalue) {
            this._id = dbid;
            this._devId = deviceid;
            this._devType = devicetype;
            this._type = actionType;
            this._val = actionvalue;
        }

        /// <summary>
        /// Constructor for a new action: id stays 0 until assigned, and ord records its position in
        /// the rule.
        /// </summary>
        public ABLogicsAction(ABLogicsDeviceType devicetype, int deviceid, ABLogicsActionType actionType, short actionvalue, int order) {
            this._devId = deviceid;
            this._devType = devicetype;
            this._type = actionType;
            this._val = actionvalue;
            this.ord = order;
        }
    }
}
