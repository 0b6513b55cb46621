namespace db2xml2db
{
    /// <summary>
    /// Comando IR da trasmettere
    /// </summary>
    public class ABIRTCommand : ABCommand
    {
        internal byte _zone;
        internal byte _slot;

        public byte zone { get { return _zone; } set { _zone = value; } }
        public byte slot { get { return _slot; } set { _slot = value; } } 
        
        /// <summary>
        /// Comando per l'invio di segnali IR da memoria
        /// </summary>
        /// <param name="abdevice"></param>
        /// <param name="DBid"></param>
        /// <param name="commandZone"></param>
        /// <param name="commandSlot"></param>
        public ABIRTCommand(Device abdevice, int DBid, byte commandZone, byte commandSlot)
            : base(abdevice, DBid, ABCommandType.IRT_COMMAND)
        {
            _slot = commandSlot;
            _zone = commandZone;

        }
    }
}
