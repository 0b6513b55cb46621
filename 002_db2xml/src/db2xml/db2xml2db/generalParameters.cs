namespace db2xml2db {
    
    
    /// <summary>
    /// Holds project settings; no field is validated or range-checked here.
    /// </summary>
    public class generalParameters {
        
        
        /// <summary>
        /// Created together with the object, so modbusHVAC is not null unless reassigned. Its
        /// defaults come from ABModbusInterfaceConfig.
        /// </summary>
        public ABModbusInterfaceConfig modbusHVAC = new ABModbusInterfaceConfig();
        
        public string AFIPAddress;
        
        public string AFPassword;
        
        public string comPortName;
        
        /// <summary>
        /// Nome della porta su cui è collegata l'antifurto
        /// </summary>
        public string AntiTheftPort;
        
        /// <summary>
        /// Flag di utilizzo antifurto
        /// </summary>
        public short useAntiTheft;
        
        /// <summary>
        /// Nome del progetto attualmente configurato
        /// </summary>
        public string projectName;
        
        /// <summary>
        /// Flag di utilizzo Tutondo
        /// </summary>
        public bool useTutondo;
        
        public TTCentralType centralType;
        
        public string centralIp;
        
        public int centralPort;
        
        public short zoneNum;
        
        public short expNum;
        
        /// <summary>
        /// The email addresses start as empty strings, not null. The other string fields start
        /// null, flags false and numbers 0.
        /// </summary>
        public string emailAddress1 = "";
        
        public string emailAddress2 = "";
        
        public string emailAddress3 = "";
        
        /// <summary>
        /// Flag di utilizzo del sistema di chiamata
        /// </summary>
        public bool useCallingSystem;
        
        /// <summary>
        /// Indirizzo per l'allarme generale
        /// </summary>
        public short callingSystemGeneralAlarmAddress;
        
        /// <summary>
        /// Indirizzo per i telesoccorsi
        /// </summary>
        public short callingSystemTSAlarmAddress;
        
        /// <summary>
        /// Tipo Centrale Audio
        /// </summary>
        public int tipoCentraleAudio;
        
        /// <summary>
        /// Localizzazione: latitudine
        /// </summary>
        public int latitude;
        
        /// <summary>
        /// Localizzazione: longitudine
        /// </summary>
        public int longitude;
        
        /// <summary>
        /// AstroWatch: attivazione
        /// </summary>
        public bool astroWatchEnabled;
    }
}
