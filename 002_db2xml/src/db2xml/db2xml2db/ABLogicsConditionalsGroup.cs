/*
 * Groups a list of conditions under one name, id, logical operator and negation flag, and answers
 * whether any of those conditions refers to a given device. ABLogicsRule keeps a list of these
 * groups and searches them through includesDevice.
 */
namespace db2xml2db {
    using System.Collections.Generic;
    using System.Linq;
    
    
    public class ABLogicsConditionalsGroup {
        
        private string _name;
        
        private int _id;
        
        private ABLogicalOperators _logicalOperator;
        
        private bool _not;
        
        /// <summary>
        /// Descrizione libera del gruppo renderer
        /// </summary>
        public string name {
            get {
                return this._name;
            }
            set {
                this._name = value;
            }
        }
        
        /// <summary>
        /// Id in database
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
        /// Operatore logico da "ciucciarsi" dall'esecuzione delle regole stesse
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
        /// Nega le regole booleane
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
        /// A list separate from conditionals. includesDevice searches only conditionals, never this
        /// one.
        /// </summary>
        public List<ABLogicsConditional> CTD = new List<ABLogicsConditional>();
        
        /// <summary>
        /// Lista delle conditional DA REGOLE
        /// </summary>
        public List<ABLogicsConditional> conditionals {
            get {
                return this._conditionals;
            }
            set {
                this._conditionals = value;
            }
        }

        public int ord;
        
        /// <summary>
        /// Starts as an empty list, but both constructors replace it with the caller's list. That
        /// list is kept by reference, so later changes the caller makes show through here. A null
        /// list makes includesDevice throw ArgumentNullException.
        /// </summary>
        private List<ABLogicsConditional> _conditionals = new List<ABLogicsConditional>();
        
        /// <summary>
        /// Returns true when at least one condition has both the given devId and devType, and false
        /// on an empty list. Example: a condition with devId 5 and type A matches includesDevice(A,
        /// 5) but not includesDevice(B, 5). The type comes first here, the reverse of
        /// ABLogicsRule.includesDevice.
        /// </summary>
        public bool includesDevice(ABLogicsDeviceType dtype, int id) {
            return (from x in this.conditionals
                    where ((x.devId == id) 
                                && (x.devType == dtype))
                    select x).ToList().Count > 0;
        }

        /// <summary>
        /// Sets ord from the order argument. The other constructor leaves ord at 0.
        /// </summary>
        public ABLogicsConditionalsGroup(int dbid, ABLogicalOperators op, bool negate, List<ABLogicsConditional> conditions, string nome, int order) {
            this._conditionals = conditions;
            this._id = dbid;
            this._logicalOperator = op;
            this._not = negate;
            this._name = nome;
            this.ord = order;
        }

        /// <summary>
        /// Same as the constructor above but without an order, so ord stays 0.
        /// </summary>
        public ABLogicsConditionalsGroup(int dbid, ABLogicalOperators op, bool negate, List<ABLogicsConditional> conditions, string nome) {
            this._conditionals = conditions;
            this._id = dbid;
            this._logicalOperator = op;
            this._not = negate;
            this._name = nome;
        }
    }
}
