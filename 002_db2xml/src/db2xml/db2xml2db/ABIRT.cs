/*
 * Represents an infrared transmitter peripheral that stores and sends IR signals, positioned on
 * the bus like the other ABDevice types.
 */
using System.Collections.Generic;

namespace db2xml2db
{
    /// <summary>
    /// dispositivo IRT per la memorizzazione e l'invio di segnali infrarossi
    /// </summary>
    public class ABIRT : ABDevice
    {       
        /// <summary>
        /// Neither constructor creates this list, so it stays null until a caller assigns one, and
        /// code reading it must handle that case.
        /// </summary>
        public List<SimpleMemorySlot> savedslots;

        public ABIRT(string deviceName, byte ABAddress, byte ABline, byte ABbranch, byte ABsubbranch)
        {
            _family = ABDeviceFamily.IR_TRANSMITTER;
            _type = ABDeviceType.PERIPHERALS;
            _address = ABAddress;
            _name = deviceName;
            _line = ABline;
            _branch = ABbranch;
            _subbranch = ABsubbranch;
        }

        /// <summary>
        /// Only this overload sets _id from the database; the other leaves it as the base class has
        /// it.
        /// </summary>
        public ABIRT(int DBId, string deviceName, byte ABAddress, byte ABline, byte ABbranch, byte ABsubbranch)
        {
            _id = DBId;
            _family = ABDeviceFamily.IR_TRANSMITTER;
            _type = ABDeviceType.PERIPHERALS;
            _address = ABAddress;
            _name = deviceName;
            _line = ABline;
            _branch = ABbranch;
            _subbranch = ABsubbranch;
        }
    }
}
