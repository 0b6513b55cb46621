/*
 * Describes a command button placed on a map: a name and id, the ABCommand it triggers, a
 * System.Drawing.Point position, and icons for states such as on, off, up, down, running up,
 * running down, halfway and default. Every icon getter except defaultIcon replaces a missing icon
 * with a new blank ABmapIcon (id 0, no image, empty name). Callers reading those getters therefore
 * never receive null.
 */
namespace db2xml2db {
    using System.Drawing;
    
    
    /// <summary>
    /// Rappresenta il comando per una mappa.
    /// </summary>
    public class ABMapCommand {
        
        private string _name;
        
        private int _id;
        
        private ABmapIcon _onIcon;
        
        private ABmapIcon _offIcon;
        
        private ABmapIcon _upRunIcon;
        
        private ABmapIcon _downRunIcon;
        
        private ABmapIcon _upIcon;
        
        private ABmapIcon _downIcon;
        
        private ABmapIcon _defaultIcon;
        
        private ABmapIcon _halfwayIcon;
        
        private ABCommand _command;
        
        /// <summary>
        /// Public alongside the coordinates property and backed by the same value. Point is a
        /// struct, so reading the property gives a copy. Through this field, by contrast, X or Y
        /// can be changed in place.
        /// </summary>
        public Point _coordinates;
        
        public string name {
            get {
                return this._name;
            }
            set {
                this._name = value;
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
        
        /// <summary>
        /// While unset, each call builds a fresh blank icon. Two reads are then different objects,
        /// and changes made to the returned icon are lost. The same applies to every icon getter
        /// below except defaultIcon.
        /// </summary>
        public ABmapIcon onIcon {
            get {
                if ((this._onIcon != null)) {
                    return this._onIcon;
                }
                return new ABmapIcon(0, null, "");
            }
            set {
                this._onIcon = value;
            }
        }
        
        public ABmapIcon offIcon {
            get {
                if ((this._offIcon != null)) {
                    return this._offIcon;
                }
                return new ABmapIcon(0, null, "");
            }
            set {
                this._offIcon = value;
            }
        }
        
        public ABmapIcon upRunIcon {
            get {
                if ((this._upRunIcon != null)) {
                    return this._upRunIcon;
                }
                return new ABmapIcon(0, null, "");
            }
            set {
                this._upRunIcon = value;
            }
        }
        
        public ABmapIcon downRunIcon {
            get {
                if ((this._downRunIcon != null)) {
                    return this._downRunIcon;
                }
                return new ABmapIcon(0, null, "");
            }
            set {
                this._downRunIcon = value;
            }
        }
        
        public ABmapIcon upIcon {
            get {
                if ((this._upIcon != null)) {
                    return this._upIcon;
                }
                return new ABmapIcon(0, null, "");
            }
            set {
                this._upIcon = value;
            }
        }
        
        public ABmapIcon downIcon {
            get {
                if ((this._downIcon != null)) {
                    return this._downIcon;
                }
                return new ABmapIcon(0, null, "");
            }
            set {
                this._downIcon = value;
            }
        }
        
        /// <summary>
        /// No fallback here: returns null when no default icon was passed.
        /// </summary>
        public ABmapIcon defaultIcon {
            get {
                return this._defaultIcon;
            }
            set {
                this._defaultIcon = value;
            }
        }
        
        public ABmapIcon halfwayIcon {
            get {
                if ((this._halfwayIcon != null)) {
                    return this._halfwayIcon;
                }
                return new ABmapIcon(0, null, "");
            }
            set {
                this._halfwayIcon = value;
            }
        }
        
        /// <summary>
        /// No null check; the stored ABCommand may be null.
        /// </summary>
        public ABCommand command {
            get {
                return this._command;
            }
            set {
                this._command = value;
            }
        }
        
        public Point coordinates {
            get {
                return this._coordinates;
            }
            set {
                this._coordinates = value;
            }
        }

        /// <summary>
        /// Only the on, off and default icons are positional. The five other icons default to null,
        /// and their getters then return blank icons. Example: new ABMapCommand(3, n, on, off, def,
        /// cmd, new Point(10, 20)) leaves upIcon unset, and reading upIcon yields an icon with id
        /// 0.
        /// </summary>
        public ABMapCommand(int dbID, string cmdname, ABmapIcon iconON, ABmapIcon iconOFF, ABmapIcon iconDEFAULT, ABCommand cmd, Point position, ABmapIcon iconRunUP = null, ABmapIcon iconRunDOWN = null, ABmapIcon iconUP = null, ABmapIcon iconDOWN = null, ABmapIcon iconHALFWAY = null) {
            this._id = dbID;
            this._onIcon = iconON;
            this._offIcon = iconOFF;
            this._upIcon = iconUP;
            this._downIcon = iconDOWN;
            this._defaultIcon = iconDEFAULT;
            this._halfwayIcon = iconHALFWAY;
            this._upRunIcon = iconRunUP;
            this._downRunIcon = iconRunDOWN;
            this._command = cmd;
            this._coordinates = position;
            this._name = cmdname;
        }
    }
}
