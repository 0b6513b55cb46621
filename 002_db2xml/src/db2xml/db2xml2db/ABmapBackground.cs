/*
 * Wraps a map background image with its file name and optional database id.
 */
namespace db2xml2db {
    using System.Drawing;
    
    
    public class ABmapBackground {
        
        private Image _image;
        
        private int _id;
        
        private string _name;
        
        public Image image {
            get {
                return this._image;
            }
            set {
                this._image = value;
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
        /// Without a database id, so id stays 0 until set.
        /// </summary>
        public ABmapBackground(Image imagefile, string filename) {
            this._image = imagefile;
            this._name = filename;
        }

        public ABmapBackground(int DBid, Image imagefile, string filename) {
            this._id = DBid;
            this._image = imagefile;
            this._name = filename;
        }
        
        /// <summary>
        /// Returns "empty" whenever no name is stored, so it never yields null. Assigning null
        /// brings the fallback back.
        /// </summary>
        public string name {
            get {
                if ((this._name != null)) {
                    return this._name;
                }
                return "empty";
            }
            set {
                this._name = value;
            }
        }
    }
}
