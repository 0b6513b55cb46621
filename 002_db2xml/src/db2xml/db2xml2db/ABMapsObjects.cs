/*
 * Gathers a map's display order, name, background, command buttons and labels, with an optional
 * database id.
 */
namespace db2xml2db {
    using System.Collections.Generic;
    
    
    public class ABMap {
        
        private List<ABMapLabel> _labels;
        
        private int _id;
        
        private List<ABMapCommand> _commands;
        
        private string _name;
        
        private ABmapBackground _background;
        
        private int _viewOrder;
        
        public List<ABMapLabel> labels {
            get {
                return this._labels;
            }
            set {
                this._labels = value;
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
        /// Getter only, so the list can be replaced only through a constructor. Its contents can
        /// still be changed through the returned reference.
        /// </summary>
        public List<ABMapCommand> commands {
            get {
                return this._commands;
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
        
        public ABmapBackground background {
            get {
                return this._background;
            }
            set {
                this._background = value;
            }
        }
        
        public int viewOrder {
            get {
                return this._viewOrder;
            }
            set {
                this._viewOrder = value;
            }
        }
        
        /// <summary>
        /// For a map without a database row; id stays 0 until set. Lists and background are stored
        /// as given, with no null checks.
        /// </summary>
        public ABMap(int order, string mapName, ABmapBackground bgImage, List<ABMapCommand> mapCommands, List<ABMapLabel> mapLabels) {
            this._viewOrder = order;
            this._name = mapName;
            this._background = bgImage;
            this._commands = mapCommands;
            this._labels = mapLabels;
        }

        /// <summary>
        /// Same as the constructor above, but also records the database id.
        /// </summary>
        public ABMap(int DBID, int order, string mapName, ABmapBackground bgImage, List<ABMapCommand> mapCommands, List<ABMapLabel> mapLabels) {
            this._id = DBID;
            this._viewOrder = order;
            this._name = mapName;
            this._background = bgImage;
            this._commands = mapCommands;
            this._labels = mapLabels;
        }
    }
}
