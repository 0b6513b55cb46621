/*
 * Holds one condition of a logic rule: a referenced device (type plus id), a condition type with a
 * reference value, a logical operator and a negation flag. ABLogicsConditionalsGroup collects
 * these and matches them by devId and devType. The class only stores data; nothing here evaluates
 * the condition.
 */
namespace db2xml2db {
    
    
    public class ABLogicsConditional {
        
        private int _id;
        
        private ABLogicsDeviceType _devType;
        
        private int _devId;
        
        private ABLogicsConditionalType _type;
        
        private short _val;
        
        private ABLogicalOperators _logicalOperator;
        
        private bool _not;
        
        /// <summary>
        /// Id in Database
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
        /// Together with devId, this is the pair that ABLogicsConditionalsGroup.includesDevice
        /// matches on. A condition counts for a device only when both values agree.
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
        /// Id del dipositivo di riferimento inpiegato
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
        /// Tipo di condizione di riferimento
        /// </summary>
        public ABLogicsConditionalType type {
            get {
                return this._type;
            }
            set {
                this._type = value;
            }
        }
        
        /// <summary>
        /// Valore di riferimento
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
        /// Operatori logici applicati alle condizioni
        /// </summary>
        public ABLogicalOperators logicalOperator {
            get {
                return this._logicalOperator;
            }
            set {
                this._logicalOperator = value;
            }
        }
        
        /// <summary>
        /// Esegui NOT dell'espressione
        /// </summary>
        public bool not {
            get {
                return this._not;
            }
            set {
                this._not = value;
            }
        }

        /// <summary>
        /// Set only by the constructor that takes an order. The constructor with a database id
        /// leaves it at 0 unless it is assigned afterwards.
        /// </summary>
        public int ord;

        /// <summary>
        /// For a condition not yet tied to a database row. _id stays 0 and ord takes the given
        /// order.
        /// </summary>
        public ABLogicsConditional(ABLogicsDeviceType devicetype, int deviceId, ABLogicsConditionalType condtype, short valore, ABLogicalOperators op, bool negate, int order) {
            this._devId = deviceId;
            this._devType = devicetype;
            this._logicalOperator = op;
            this._not = negate;
            this._type = condtype;
            this._val = valore;
            this.ord = order;
        }

        /// <summary>
        /// For a condition loaded with its database id. ord is not set here, so it stays 0.
        /// </summary>
        public ABLogicsConditional(int dbId, ABLogicsDeviceType devicetype, int deviceId, ABLogicsConditionalType condtype, short valore, ABLogicalOperators op, bool negate) {
            this._devId = deviceId;
            this._devType = devicetype;
            this._id = dbId;
            this._logicalOperator = op;
            this._not = negate;
            this._type = condtype;
            this._val = valore;
        }
    }
}
