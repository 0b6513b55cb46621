using System;

namespace db2xml2db
{
    /// <summary>
    /// Rappresenta un termostato
    /// </summary>
    public class ABThermostat : ABDevice
    {
        private bool _isOn;

        /// <summary>
        /// memorizza l'ultima volta che il termostato ha chiesto un aggiornamento della temperatura
        /// </summary>
        public DateTime lastTempUpdate = new DateTime(1800, 1, 1, 0, 0, 0);

        /// <summary>
        /// quando avverrà il prossimo cambio regime/setpoint
        /// </summary>
        public DateTime nextChange = new DateTime(1800, 1, 1, 0, 0, 0);
       
        public ThermoTechParams parameters;

        public ThermoChronoSet chronoSetSummer;

        public ThermoChronoSet chronoSetWinter;

        private bool _responding;

        /// <summary>
        /// indica se il termostato comunica o no su BUS
        /// </summary>
        public bool responding { get { return _responding; } set { if (_responding != value) { _responding = value; } } }

        /// <summary>
        /// indica se il sistema dovrebbe pilotare l'impianto secondo un regime di temperatura
        /// </summary>
        public bool isOn { get { return _isOn; } set { if (_isOn != value) { _isOn = value; } } }
        
        private byte _curLevel;

        /// <summary>
        /// indica la potenza attiva
        /// </summary>
        public byte curLevel { get { return _curLevel; } set { if (_curLevel != value) { _curLevel = value; if(value > 0) { isOn = true; }} } }
        
        private bool _antiFrost;

        /// <summary>
        /// indica se l'impinato è spento per gelo
        /// </summary>
        public bool antiFrost { get { return _antiFrost; } set { if (_antiFrost != value) { _antiFrost = value; } } }

        private short _offset;

        /// <summary>
        /// riporta l' offset, il comfort, lo standby, il precomfort di stato
        /// </summary>
        public short offset { get { return _offset; } set { if (_offset != value) { _offset = value; } } }

        private short _curSeason;

        /// <summary>
        /// riporta la stagione impostata per l'impianto: 0=estate, 1=inverno
        /// </summary>
        public short curSeason { get { return _curSeason; } set { if (_curSeason != value) { _curSeason = value; } } }

        private short _curTemp;

        /// <summary>
        /// riporta la temperatura attuale
        /// </summary>
        public short curTemp { get { return _curTemp; } set { lastTempUpdate = DateTime.Now; responding = true; if (_curTemp != value) { _curTemp = value; }  } }

        private bool _isManual;
        private short _curSet;
        private bool _isForced;

        /// <summary>
        /// indica il temostato sta lavorando sulla set manuale
        /// 
        /// porrà ad false isForced
        /// </summary>
        public bool isManual { get { return _isManual; } set { if (_isManual != value) { _isForced = false; _isManual = value; } } }

        /// <summary>
        /// indica la setpoint impostata per il termostato
        /// </summary>
        public short curSet { get { return _curSet; } set { if (_curSet != value) { _curSet = value; } } }

        /// <summary>
        /// Indica se il thermostato è in allarme per forcing temperatura (dopo una chiamata manuale va messo a FALSE)
        /// </summary>
        public bool isForced { get { return _isForced; } }

        /// <summary>
        /// azzera il parametro di forzatura
        /// </summary>
        public void unForceToAuto()
        {
            _isManual = true; //forza un cambio di stato del termo
            isManual = false; //disinnesca il bit di forzatura
        }

        /// <summary>
        /// imposta il termostato in modalità manuale, ma prende in considerazione il successivo cambio regime in termini di set.
        /// </summary>
        /// <param name="forceTemp">la set che verrà impostata</param>
        public void setForced(short forceTemp)
        {
            ThermoChronoSet c;
            if (_curSeason == 1) { c = chronoSetWinter; } else { c = chronoSetSummer; }
            DateTime? x = c.getNextChange(DateTime.Now);
            if (x == null) { isManual = true; curSet = forceTemp; }
            else
            { 
                nextChange = (DateTime)x;
                _isForced = true;
                curSet = forceTemp;
            }

        }


        /// <summary>
        /// responding, isOn and curTemp are not set here. responding stays false until the first
        /// temperature write.
        /// </summary>
        public ABThermostat(string deviceName, byte ABAddress, short currentSet, ThermoChronoSet chronoSummer, ThermoChronoSet chronoWinter, bool manual, ThermoTechParams pars, short season, byte ABline, byte ABbranch, byte ABsubbranch)
        {
            _family = ABDeviceFamily.THERMOSTAT;
            _type = ABDeviceType.REGULATION_APPARATUS;
            _address = ABAddress;
            _name = deviceName;
            _curSeason = season;
            _curSet = currentSet;
            chronoSetSummer = chronoSummer;
            chronoSetWinter = chronoWinter;
            _isManual = manual;
            parameters = pars;
            _line = ABline;
            _branch = ABbranch;
            _subbranch = ABsubbranch;
        }

        public ABThermostat(int DBId, string deviceName, byte ABAddress, short currentSet, ThermoChronoSet chronoSummer, ThermoChronoSet chronoWinter, bool manual, ThermoTechParams pars, short season, byte ABline, byte ABbranch, byte ABsubbranch)
        {
            _id = DBId;
            _family = ABDeviceFamily.THERMOSTAT;
            _type = ABDeviceType.REGULATION_APPARATUS;
            _address = ABAddress;
            _name = deviceName;
            _curSeason = season;
            _curSet = currentSet;
            chronoSetSummer = chronoSummer;
            chronoSetWinter = chronoWinter;
            _isManual = manual;
            parameters = pars;
            _line = ABline;
            _branch = ABbranch;
            _subbranch = ABsubbranch;
        }
    }
}
