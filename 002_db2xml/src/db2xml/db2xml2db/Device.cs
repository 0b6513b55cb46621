/*
 * Base class for devices, holding a database id, a name and a family. family has only a getter, so
 * subclasses such as ABshutter set _family directly through internal access.
 */
namespace db2xml2db {
    
    
    public abstract class Device {
        
        internal int _id;
        
        internal string _name;
        
        internal ABDeviceFamily _family;
        
        public ABDeviceFamily family {
            get {
                return this._family;
            }
        }
        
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
    }
}
