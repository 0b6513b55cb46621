/*
 * Describes a door or window driven by actuators as an ABshutter, located on the bus by address,
 * line, branch and subbranch.
 */
namespace db2xml2db
{    
    /// <summary>
    /// Rappresenta un serramento ad attuatori (tipo tapparelle, oscuranti, etc)
    /// </summary>
    public class ABDoorsWindows : ABshutter
    {
        /// <summary>
        /// This runs after ABshutter's parameterless constructor, so the family and type set here
        /// are the ones the object ends up with. This overload does not set _id.
        /// </summary>
        public ABDoorsWindows(string deviceName, byte ABAddress, byte ABline, byte ABbranch, byte ABsubbranch)
        {
            _family = ABDeviceFamily.DOORS_WINDOWS;
            _type = ABDeviceType.ANALOG_OUTPUT;
            _address = ABAddress;
            _name = deviceName;
            _line = ABline;
            _branch = ABbranch;
            _subbranch = ABsubbranch;
        }

        public ABDoorsWindows(int DBId, string deviceName, byte ABAddress, byte ABline, byte ABbranch, byte ABsubbranch)
        {
            _id = DBId;
            _family = ABDeviceFamily.DOORS_WINDOWS;
            _type = ABDeviceType.ANALOG_OUTPUT;
            _address = ABAddress;
            _name = deviceName;
            _line = ABline;
            _branch = ABbranch;
            _subbranch = ABsubbranch;
        }
    }
}
