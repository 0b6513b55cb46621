/*
 * Describes a named daily time window that is active only on selected weekdays and months, both
 * encoded as bitmaps. isValidNow first calls isValidToday for the day and month bits, then
 * compares the current local time with today's start and end. entered and exited are plain flags
 * that this class never reads or sets.
 */
namespace db2xml2db {
    using System;
    
    
    /// <summary>
    /// Rappresenta uno slot temporale
    /// </summary>
    public class ABTimeSlot {
        
        public bool entered;
        
        public bool exited;
        
        private string _name;
        
        private int _id;
        
        private byte _weekbmp;
        
        private UInt16 _monthsBmp;
        
        private int _startHour;
        
        private int _startMinute;
        
        private int _endHour;
        
        private int _endMinute;
        
        /// <summary>
        /// Both bounds are inclusive and built on today's date, so a window that crosses midnight
        /// (for example 22:00 to 06:00) never matches. Example: start 08:00, end 12:30, now
        /// 12:30:40 gives false, because dateEnd is 12:30:00. An hour above 23 or a minute above 59
        /// makes the DateTime constructor throw.
        /// </summary>
        public bool isValidNow() {
            if (this.isValidToday()) {
                DateTime datestart = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, this.startHour, this.startMinute, 0);
                DateTime dateEnd = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, this.endHour, this.endMinute, 0);
                if (((DateTime.Now.Ticks >= datestart.Ticks) 
                            && (DateTime.Now.Ticks <= dateEnd.Ticks))) {
                    return true;
                }
                return false;
            }
            return false;
        }
        
        /// <summary>
        /// Restituisce true se Today Corrisponde sia nel giorno attuale che nel mese dell'anno, altrimenti false.
        /// </summary>
        /// <returns>Vero o falso</returns>
        public bool isValidToday() {
            // DayOfWeek runs from 0 for Sunday to 6 for Saturday. Bit 0 of weekbmp therefore means
            // Sunday and bit 6 Saturday, and bit 7 is never read.
            int day = ((int)(DateTime.Now.DayOfWeek));
            System.Collections.BitArray bd = new System.Collections.BitArray(new byte[] { this._weekbmp });
            // On little-endian hosts, bit 0 of monthsBmp is January and bit 11 is December; bits
            // 12 to 15 are never read. Example: 0x0007 enables January through March.
            System.Collections.BitArray ed = new System.Collections.BitArray(BitConverter.GetBytes(this.monthsBmp));
            // The current month and the current weekday must both have their bits set.
            return (ed[(DateTime.Now.Month - 1)] && bd[day]);
        }

        /// <summary>
        /// The argument order is start hour, end hour, start minute, end minute, which differs from
        /// the order of the fields. Swapping them silently shifts the window.
        /// </summary>
        public ABTimeSlot(int dbId, byte daysbmp, UInt16 yearbmp, int hourstart, int hourend, int minutestart, int minuteend, string nome) {
            this._endHour = hourend;
            this._endMinute = minuteend;
            this._id = dbId;
            this._monthsBmp = yearbmp;
            this._name = nome;
            this._startHour = hourstart;
            this._startMinute = minutestart;
            this._weekbmp = daysbmp;
        }
        
        /// <summary>
        /// Read-only; it can be set only through the constructor.
        /// </summary>
        public string name {
            get {
                return this._name;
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
        /// Bitmap dei giorni della settimana in cui viene eseguito
        /// </summary>
        public byte weekbmp {
            get {
                return this._weekbmp;
            }
            set {
                this._weekbmp = value;
            }
        }
        
        /// <summary>
        /// Bitmap dei mesi dell'anno in cui viene eseguito
        /// </summary>
        public UInt16 monthsBmp {
            get {
                return this._monthsBmp;
            }
            set {
                this._monthsBmp = value;
            }
        }
        
        /// <summary>
        /// Ora di esecuzione (ore)
        /// </summary>
        public int startHour {
            get {
                return this._startHour;
            }
            set {
                this._startHour = value;
            }
        }
        
        /// <summary>
        /// Ora di esecuzione (minuti)
        /// </summary>
        public int startMinute {
            get {
                return this._startMinute;
            }
            set {
                this._startMinute = value;
            }
        }
        
        /// <summary>
        /// Ora di esecuzione (ore)
        /// </summary>
        public int endHour {
            get {
                return this._endHour;
            }
            set {
                this._endHour = value;
            }
        }
        
        /// <summary>
        /// Ora di esecuzione (minuti)
        /// </summary>
        public int endMinute {
            get {
                return this._endMinute;
            }
            set {
                this._endMinute = value;
            }
        }
    }
}
