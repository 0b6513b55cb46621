/*
 * Wraps an icon image with its file name and optional database id. ABMapCommand builds blank icons
 * (id 0, null image, empty name) as fallbacks.
 */
namespace db2xml2db {
    using System.Drawing;
    
    public class ABmapIcon {
        
        private Image _icon;
        
        private int _id;
        
        private string _name;
        
        public Image icon {
            get {
                return this._icon;
            }
            set {
                this._icon = value;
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

        public ABmapIcon(int DBid, Image iconfile, string filename) {
            this._id = DBid;
            this._icon = iconfile;
            this._name = filename;
        }

        /// <summary>
        /// Without a database id, so id stays 0 until set.
        /// </summary>
        public ABmapIcon(Image iconfile, string filename) {
            this._icon = iconfile;
            this._name = filename;
        }
        
        /// <summary>
        /// Unlike ABmapBackground.name, there is no fallback, so this may return null.
        /// </summary>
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
