/*
 * Holds the configuration of one bus peripheral that reads analog channels: its bus position
 * (address, line, branch, subbranch), a unit with a min/max range, and a lux value with an
 * actuator id, setpoint and hysteresis. Both constructors fill the same fields, and only the one
 * taking DBId also sets _id.
 */
namespace db2xml2db
{
    /// <summary>
    /// Configurazione multipla di canali analogici 
    /// </summary>
    public class ABAnalogInput : ABDevice
    {
        /// <summary>
        /// These public fields are copied unchanged from the constructor arguments, and nothing
        /// checks that min is at most max or that the lux values fall inside that range.
        /// </summary>
        public string unit;
        public int min, max, lux;
        public int luxActuatorId;
        public int luxSetPoint;
        public int luxHysteresis;

        public ABAnalogInput(string deviceName, byte ABAddress, byte ABline, byte ABbranch, byte ABsubbranch, string Munit, int tMin, int tMax, int tLux, int actuatorId, int setpoint, int hysteresis)
        {
            _family = ABDeviceFamily.ANALOG_MULTI_INPUT;
            _type = ABDeviceType.PERIPHERALS;
            _address = ABAddress;
            _name = deviceName;
            _line = ABline;
            _branch = ABbranch;
            _subbranch = ABsubbranch;
            unit = Munit;
            min = tMin;
            max = tMax;
            lux = tLux;
            luxActuatorId = actuatorId;
            luxSetPoint = setpoint;
            luxHysteresis = hysteresis;
        }

        /// <summary>
        /// Use this overload when the record already has a database id, because the other one
        /// leaves _id untouched.
        /// </summary>
        public ABAnalogInput(int DBId, string deviceName, byte ABAddress, byte ABline, byte ABbranch, byte ABsubbranch, string Munit, int tMin, int tMax, int tLux, int actuatorId, int setpoint, int hysteresis)
        {
            _id = DBId;
            _family = ABDeviceFamily.ANALOG_MULTI_INPUT;
            _type = ABDeviceType.PERIPHERALS;
            _address = ABAddress;
            _name = deviceName;
            _line = ABline;
            _branch = ABbranch;
            _subbranch = ABsubbranch;
            unit = Munit;
            min = tMin;
            max = tMax;
            lux = tLux;
            luxActuatorId = actuatorId;
            luxSetPoint = setpoint;
            luxHysteresis = hysteresis;
        }
    }
}
