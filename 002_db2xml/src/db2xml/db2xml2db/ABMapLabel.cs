/*
 * Holds a text label drawn on a map: database id, colour and font size as integers, position, text
 * and bold flag. ABMap keeps a list of these.
 */
namespace db2xml2db {
    using System.Drawing;
    
    
    public class ABMapLabel {
        
        private int _id;
        
        private int _color;
        
        private int _size;
        
        private string _text;
        
        /// <summary>
        /// Public alongside the coordinates property. Point is a struct, so only this field allows
        /// changing X or Y in place; the property returns a copy.
        /// </summary>
        public Point _coordinates;
        
        private bool _bold;
        
        public int id {
            get {
                return this._id;
            }
            set {
                this._id = value;
            }
        }
        
        public int color {
            get {
                return this._color;
            }
            set {
                this._color = value;
            }
        }
        
        public int size {
            get {
                return this._size;
            }
            set {
                this._size = value;
            }
        }
        
        public string text {
            get {
                return this._text;
            }
            set {
                this._text = value;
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
        /// Leaves every field at its default: id, color and size 0, text null, position (0,0), bold
        /// false.
        /// </summary>
        public ABMapLabel() {

        }

        /// <summary>
        /// The arguments follow this order: id, color, size, position, text, bold. The bold flag
        /// comes last even though its property is declared after the constructors.
        /// </summary>
        public ABMapLabel(int dbId, int fontcolor, int fontsize, Point labelcoordinates, string textvalue, bool boldFont) {
            this._id = dbId;
            this._color = fontcolor;
            this._size = fontsize;
            this._coordinates = labelcoordinates;
            this._text = textvalue;
            this._bold = boldFont;
        }
        
        public bool bold {
            get {
                return this._bold;
            }
            set {
                this._bold = value;
            }
        }
    }
}
