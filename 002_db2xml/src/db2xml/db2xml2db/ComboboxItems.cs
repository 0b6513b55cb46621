/*
 * Three display items that pair a text with a byte, int or string value. ToString returns the
 * text, so a control that displays items through ToString shows it, while id gives back the value.
 * The value is fixed at construction, but the text can change.
 */
namespace db2xml2db {
    
    
    public class ByteComboItem {
        
        protected string m_Name;
        
        protected byte m_Value;
        
        /// <summary>
        /// No setter, so the value passed to the constructor cannot change.
        /// </summary>
        public byte id {
            get {
                return this.m_Value;
            }
        }
        
        public string text {
            get {
                return this.m_Name;
            }
            set {
                this.m_Name = value;
            }
        }
        
        public ByteComboItem(string name, byte in_value) {
            this.m_Name = name;
            this.m_Value = in_value;
        }
        
        /// <summary>
        /// Returns the text as stored, which is null if the constructor received null.
        /// </summary>
        public override string ToString() {
            return this.m_Name;
        }
    }

    public class IntComboItem {
        
        protected string m_Name;
        
        protected int m_Value;
        
        public int id {
            get {
                return this.m_Value;
            }
        }
        
        public string text {
            get {
                return this.m_Name;
            }
            set {
                this.m_Name = value;
            }
        }
        
        public IntComboItem(string name, int in_value) {
            this.m_Name = name;
            this.m_Value = in_value;
        }
        
        public override string ToString() {
            return this.m_Name;
        }
    }

    public class StrComboItem {
        
        protected string m_Name;
        
        protected string m_Value;
        
        public string id {
            get {
                return this.m_Value;
            }
        }
        
        public string text {
            get {
                return this.m_Name;
            }
            set {
                this.m_Name = value;
            }
        }
        
        public StrComboItem(string name, string in_value) {
            this.m_Name = name;
            this.m_Value = in_value;
        }
        
        public override string ToString() {
            return this.m_Name;
        }
    }
}
