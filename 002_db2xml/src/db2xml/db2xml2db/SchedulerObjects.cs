namespace db2xml2db {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    
    
    public class tasksScheduler {
        
        public List<scheduledTask> tasks;
        
        /// <summary>
        /// Returns the first task with the given id, or null when none matches. The index error on
        /// an empty result is caught for that purpose, and a null task list also yields null.
        /// </summary>
        public scheduledTask getTaskById(int Id) {
            try {
                return (from x in this.tasks
                        where x.id == Id
                        select x).ToList()[0];
            }
            catch {
                return null;
            }
        }
        
        /// <summary>
        /// Returns every task for the scenario in list order, or an empty list when none matches.
        /// </summary>
        public List<scheduledTask> getTasksByScenarioId(int scenarioId) {
            return (from x in this.tasks
                    where x.scenarioId == scenarioId
                    select x).ToList();
        }
    }
    
    /// <summary>
    /// Rappresenta un'attività programmata per i vari scenari.
    /// </summary>
    public class scheduledTask {
        
        /// <summary>
        /// The early start date means the first alreadyExecuted call always finds more than a
        /// minute has passed, so it records the run and returns false.
        /// </summary>
        private DateTime _lastExecution = new DateTime(2001, 1, 1, 0, 0, 0);
        
        private int _id;
        
        /// <summary>
        /// Id dello scenario che dovrà essere eseguito.
        /// </summary>
        private int _scenarioId;
        
        /// <summary>
        /// Bitmap dei giorni della settimana in cui viene eseguito
        /// </summary>
        private byte _weekBmp;
        
        /// <summary>
        /// Bitmap dei mesi dell'anno in cui viene eseguito
        /// </summary>
        private UInt16 _monthsBmp;
        
        /// <summary>
        /// Ora di esecuzione (ore)
        /// </summary>
        private int _hour;
        
        /// <summary>
        /// Ora di esecuzione (minuti)
        /// </summary>
        private int _minute;
        
        public DateTime lastExecution {
            get {
                return this._lastExecution;
            }
        }
        
        /// <summary>
        /// ID dello scheduledTask in tabella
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
        /// Id dello scenario che dovrà essere eseguito.
        /// </summary>
        public int scenarioId {
            get {
                return this._scenarioId;
            }
            set {
                this._scenarioId = value;
            }
        }
        
        /// <summary>
        /// Bitmap dei giorni della settimana in cui viene eseguito
        /// </summary>
        public byte weekBmp {
            get {
                return this._weekBmp;
            }
            set {
                this._weekBmp = value;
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
        public int hour {
            get {
                return this._hour;
            }
            set {
                this._hour = value;
            }
        }
        
        /// <summary>
        /// Ora di esecuzione (minuti)
        /// </summary>
        public int minute {
            get {
                return this._minute;
            }
            set {
                this._minute = value;
            }
        }
        
        /// <summary>
        /// Restituisce true se Today Corrisponde sia nel giorno attuale che nel mese dell'anno, altrimenti false.
        /// </summary>
        /// <returns>Vero o falso</returns>
        public bool isExecutedToday() {
            // Bit positions follow DayOfWeek, so bit 0 of weekBmp is Sunday and bit 6 is Saturday.
            // Bit 7 is never read. Example: 0x41 selects Sunday and Saturday.
            int day = ((int)(DateTime.Now.DayOfWeek));
            System.Collections.BitArray bd = new System.Collections.BitArray(new byte[] {
                        this._weekBmp});
            // BitConverter returns the bytes in machine order. On little-endian machines bit 0 is
            // January, bit 11 is December and bits 12 to 15 are unused. Example: 0x0801 selects
            // January and December.
            System.Collections.BitArray ed = new System.Collections.BitArray(BitConverter.GetBytes(this.monthsBmp));
            return (ed[(DateTime.Now.Month - 1)] && bd[day]);
        }
        
        /// <summary>
        /// Restituisce true se l'evento è già stato eseguito nell'ultimo minuto, altrimenti registra l'esecuzione adesso e restituisce false.
        /// </summary>
        /// <returns></returns>
        public bool alreadyExecuted() {
            // A gap of exactly one minute still counts as already executed. Only a false result
            // updates the time, so repeated calls within the window never move it forward.
            if ((DateTime.Now.Subtract(this.lastExecution).TotalMinutes <= 1)) {
                return true;
            }
            this._lastExecution = DateTime.Now;
            return false;
        }
        
        /// <summary>
        /// This constructor leaves id at 0. The XML loader builds its tasks with this form.
        /// </summary>
        public scheduledTask(ushort exMonths, int exHour, int exMinute, byte daysBitmap, int scId) {
            this._hour = exHour;
            this._minute = exMinute;
            this._weekBmp = daysBitmap;
            this._monthsBmp = exMonths;
            this._scenarioId = scId;
        }
        
        public scheduledTask() {
        }
        
        public scheduledTask(int dbId, ushort exMonths, int exHour, int exMinute, byte daysBitmap, int scId) {
            this._id = dbId;
            this._hour = exHour;
            this._minute = exMinute;
            this._weekBmp = daysBitmap;
            this._monthsBmp = exMonths;
            this._scenarioId = scId;
        }
    }
}
