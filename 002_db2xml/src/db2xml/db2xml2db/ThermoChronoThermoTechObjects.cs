namespace db2xml2db {
    using System;
    using System.Collections.Generic;
    
    
    public class SimpleMemorySlot {
        
        public int zone;
        
        public int slot;
        
        public string description;
    }
    
    public class ttObject {
        
        public int id;
        
        /// <summary>
        /// Numero di programma
        /// </summary>
        public short progNumber;
        
        public string name;
    }
    
    public class scenarioCommand : IComparable<scenarioCommand> {
        
        public int id;
        
        public int deviceId;
        
        public int commandFunction;
        
        public int timeDelay;
        
        public int refvalue;
        
        /// <summary>
        /// Identifica l\'ordinamento del comando internamente allo scenario. Lasciare a null per forzare l\'inserimento nella posizione successiva dell\'ultima registrata internamente allo scenario.
        /// </summary>
        public int order;
        
        /// <summary>
        /// Orders by the order field, so List.Sort puts commands in ascending order. That sort is
        /// not stable for equal orders. Throws if obj is null.
        /// </summary>
        public int CompareTo(scenarioCommand obj) {
            return this.order.CompareTo(obj.order);
        }
    }
    
    /// <summary>
    /// Contiene i parametri di sistema ThermoTech.
    /// </summary>
    public class ThermoTechParams {
        
        /// <summary>
        /// 0 Boundary Disabilitato 1 Boundary Condiviso 2 Boundary Indipendente 
        /// </summary>
        public byte boundabirt;
        
        /// <summary>
        /// 0 Boundary Modbus Condiviso 1 Boundary Modbus Indipendente 
        /// </summary>
        public byte boundmodbus;
        
        public byte managedSeasons;
        
        public short hysteresis = 5;
        
        public short delta = 2;
        
        public short antifrost = 50;
    }
    
    /// <summary>
    /// Rappresenta le impostazioni di temperatura, slot per slot
    /// </summary>
    public class ThermoChronoSet {
        
        /// <summary>
        /// 7 array con la definizione di tutti i cambi temperatura per tutti i giorni della settimana. Il primo elemento (0) rappresenta Lunedì, il sesto (6) Domenica, salvo diversamente specificato attraverso l\'utilizzo dei parametri di setup nell\'oggetto master ttFunctions.defaultWeekDayTableOffset e partendo dal quale, utilizzare ttFunctions.defaultWeekDayTableModulo per indicizzare correttamente gli elementi di setTemp.
        /// </summary>
        public List<uint[]> setTemp;
        
        /// <summary>
        /// Temp rif t1 in decimi di grado
        /// </summary>
        public short T1 = 200;
        
        /// <summary>
        /// Temp rif t2 in decimi di grado
        /// </summary>
        public short T2 = 210;
        
        /// <summary>
        /// Temp rif t3 in decimi di grado
        /// </summary>
        public short T3 = 220;
        
        /// <summary>
        /// All 7 days start as zeros, so every half hour maps to code 0 (T1) until a day is set.
        /// </summary>
        public ThermoChronoSet() {
            this.setTemp = new List<uint[]>();
            for (int i = 0; (i < 7); i++) {
                uint[] x = new uint[3];
                x[0] = 0;
                x[1] = 0;
                x[2] = 0;
                this.setTemp.Add(x);
            }
        }
        
        /// <summary>
        /// Returns the first half-hour boundary after refTime at which the set changes, or null if
        /// none is found within the coming week. Candidates keep refTime's seconds: 10:12:40 gives
        /// 10:30:40 as the first one.
        /// </summary>
        public Nullable<DateTime> getNextChange(DateTime refTime) {
            short currentSet = this.getCurrentSet(refTime);
            short nextSet = 0;
            DateTime checkTime;
            // At exactly minute 30 nothing is added, so the first candidate is refTime itself. At
            // minute 45 it is the next full hour, at minute 0 the half past.
            if ((refTime.Minute <= 30)) {
                checkTime = refTime.AddMinutes((30 - refTime.Minute));
            }
            else {
                checkTime = refTime.AddMinutes((60 - refTime.Minute));
            }
            nextSet = this.getCurrentSet(checkTime);
            // Steps 30 minutes at a time. Stops when the set differs or the candidate reaches the
            // date seven days ahead.
            while (((nextSet == currentSet) 
                        && checkTime.Date < refTime.AddDays(7).Date)) {
                checkTime = checkTime.AddMinutes(30);
                nextSet = this.getCurrentSet(checkTime);
            }
            // Reaching that date means no change was found in the week.
            if ((checkTime.Date == refTime.Date.AddDays(7))) {
                return new Nullable<DateTime>();
            }
            return new Nullable<DateTime>(checkTime);
        }
        
        /// <summary>
        /// Inserisce una serie di set di temperatura, i cambi vengono inseriti sequenzialmente in unità di 30 minuti, cioè per ogni indice viene definito il setting del semi-slot di 30 minuti di un'ora. Nell'array int[48], la posizione 0 rappresenta la mezz'ora dalle 00:00 alle 00:29. La posizione 1 la mezz'ora dalle 00:30 alle 00:59. La posizione 2 la mezz'ora dalle 01:00 alle 01:29.
        /// </summary>
        /// <param name="dayofweek">indice (0-6) rappresentante il giorno della settimana, 0 = lunedì, 6 = domenica</param>
        /// <param name="sets">Array di interi di dimensioni 48</param>
        public void buildTodaySet(int dayofweek, int[] sets) {
            // Packs 48 two-bit codes, 16 per uint: entry i goes to word i/16 at bit (i%16)*2.
            // Example: sets[17] = 2 sets bits 2-3 of the second word. sets must hold at least 48
            // entries and dayofweek must be 0-6, else an index exception is thrown.
            uint newuint1 = 0;
            uint newuint2 = 0;
            uint newuint3 = 0;
            for (int i = 0; i < 16; i++) {
                // Values are not masked, so each must be 0-3; a larger one spills into the next
                // slot's bits.
                newuint1 |= (uint)(sets[i] << (i * 2));
                newuint2 |= (uint)(sets[(i + 16)] << (i * 2));
                newuint3 |= (uint)(sets[(i + 32)] << (i * 2));
            }
            this.setTemp[dayofweek] = new uint[] {
                    newuint1,
                    newuint2,
                    newuint3};
        }
        
        /// <summary>
        /// Restituisce la temperatura del set attualmente in corso (T1, T2 o T3).
        /// </summary>
        /// <param name="refTime"></param>
        /// <returns></returns>
        public short getCurrentSet(DateTime refTime) {
            // Monday maps to index 0 and Sunday, through the default branch, to index 6.
            uint[] dayarray;
            switch (refTime.DayOfWeek) {
                case DayOfWeek.Monday:
                    dayarray = this.setTemp[0];
                    break;
                case DayOfWeek.Tuesday:
                    dayarray = this.setTemp[1];
                    break;
                case DayOfWeek.Wednesday:
                    dayarray = this.setTemp[2];
                    break;
                case DayOfWeek.Thursday:
                    dayarray = this.setTemp[3];
                    break;
                case DayOfWeek.Friday:
                    dayarray = this.setTemp[4];
                    break;
                case DayOfWeek.Saturday:
                    dayarray = this.setTemp[5];
                    break;
                default:
                    dayarray = this.setTemp[6];
                    break;
            }
            // Bit position of the half hour across the 96 bits is (hour*2 + minute/30)*2. Example:
            // 13:45 gives (26+1)*2 = 54, so word 1 at shift 22.
            int shiftcount = (((refTime.Hour * 2) 
                        + (refTime.Minute / 30)) * 2);
            uint currslot;
            if ((shiftcount < 32)) {
                currslot = ((dayarray[0] & (3u << shiftcount)) >> shiftcount);
            }
            else {
                if ((shiftcount < 64)) {
                    shiftcount = (shiftcount - 32);
                    currslot = ((dayarray[1] & (3u << shiftcount)) >> shiftcount);
                }
                else {
                    shiftcount = (shiftcount - 64);
                    currslot = ((dayarray[2] & (3u << shiftcount)) >> shiftcount);
                }
            }
            // Code 0 gives T1 and 1 gives T2; both 2 and 3 give T3.
            if ((currslot == 0)) {
                return this.T1;
            }
            if ((currslot == 1)) {
                return this.T2;
            }
            return this.T3;
        }
    }
}
