/*
 * Ties a list of condition groups to a list of actions under a database id and name. It can report
 * whether any of its conditions refers to a device by asking each group in turn. gtd and atd are
 * separate scratch lists that the constructor does not fill.
 */
namespace db2xml2db {
    using System.Collections.Generic;
    using System.Linq;
    
    
    public class ABLogicsRule {
        
        private List<ABLogicsConditionalsGroup> _conditionals;
        
        private List<ABLogicsAction> _actions;
        
        private int _id;
        
        private string _name;
        
        /// <summary>
        /// Lista di condizioni
        /// </summary>
        public List<ABLogicsConditionalsGroup> conditionals {
            get {
                return this._conditionals;
            }
            set {
                this._conditionals = value;
            }
        }
        
        /// <summary>
        /// Lista delle azioni
        /// </summary>
        public List<ABLogicsAction> actions {
            get {
                return this._actions;
            }
            set {
                this._actions = value;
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
        
        public string name {
            get {
                return this._name;
            }
            set {
                this._name = value;
            }
        }
        
        /// <summary>
        /// Usato solo internamente nella creazione della regola
        /// </summary>
        public List<ABLogicsConditionalsGroup> gtd = new List<ABLogicsConditionalsGroup>();
        
        /// <summary>
        /// Usato solo internamente nella creazione della regola
        /// </summary>
        public List<ABLogicsAction> atd = new List<ABLogicsAction>();
        
        /// <summary>
        /// Takes the id first and the type second, then passes them to the group method in reverse
        /// order. Returns true when any group reports a match. An empty list gives false, and a
        /// null list throws.
        /// </summary>
        public bool includesDevice(int devid, ABLogicsDeviceType devtype) {
            return (from x in this.conditionals
                    where x.includesDevice(devtype, devid)
                    select x).ToList().Count > 0;
        }

        /// <summary>
        /// Both lists are stored by reference as passed, with no null check. gtd and atd are left
        /// as their own empty lists.
        /// </summary>
        public ABLogicsRule(int dbId, string name, List<ABLogicsConditionalsGroup> cond, List<ABLogicsAction> act) {
            this._actions = act;
            this._conditionals = cond;
            this._id = dbId;
            this._name = name;
        }
    }
}
