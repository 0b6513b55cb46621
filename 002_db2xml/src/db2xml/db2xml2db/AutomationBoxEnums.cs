/*
 * Byte codes for commands, device families and types, logic actions, conditions, statuses and
 * steps, plus an int-backed list of central types. The enums only map names to numbers. Casting a
 * number to one of these types does not check it, so a code with no member passes through as a
 * plain number.
 */
namespace db2xml2db
{
    /// <summary>
    /// No member is zero, so default(ABAnalogStep) and a zero-initialized field hold an unnamed
    /// value. Read as unsigned bytes, the two members are 248 and 8.
    /// </summary>
    public enum ABAnalogStep : byte
    {
        DOWN = 0xF8,
        UP = 0x08
    }
    /// <summary>
    /// NONE is zero, so default(ABCommandType) and any field left unset read as NONE.
    /// </summary>
    public enum ABCommandType : byte
    {
        NONE = 0x00,
        DIMMER = 0x01,
        DIMMER_CHANGESTATE = 0x02,
        DIMMER_ON = 0x03,
        DIMMER_OFF = 0x04,
        DIMMER_LIGHTUP = 0x05,
        DIMMER_LIGHTDOWN = 0x06,
        SHUTTER = 0x07,
        SHUTTER_MOVEUP = 0x08,
        SHUTTER_MOVEDOWN = 0x09,
        SIMPLE_CHANGESTATE = 0x0A,
        SIMPLE_ON = 0x0B,
        SIMPLE_OFF = 0x0C,
        ALARM_KEYBOARD = 0x0D,
        THERMOSTAT = 0x0E,
        MAP_LINK = 0x0F,
        MANAGED_POWER_OUTLET = 0x10,
        SCENARIO = 0x11,
        IP_CAMERA = 0x12,
        SIMPLE_ON_OFF = 0x13,
        AUDIO_AREA_MANAGEMENT = 0x14,
        IRT_COMMAND = 0x15
    }
    /// <summary>
    /// Codes run from 0x01 to 0x16 with no gaps. A zero byte cast to this type matches no member,
    /// so Enum.IsDefined returns false and ToString returns "0".
    /// </summary>
    public enum ABDeviceFamily : byte
    {
        LIGHT = 0x01,
        DIMMERED_LIGHT = 0x02,
        SHUTTER = 0x03,
        THERMOSTAT = 0x04,
        ECONOMIZER = 0x05,
        SCENARIO = 0x06,
        TECH_ALARM = 0x07,
        IP_CAMERA = 0x08,
        MANAGED_POWER_OUTLET = 0x09,
        MAP_LINK = 0x0A,
        P3000_CENTRAL = 0x0B,
        P3000_AREA = 0x0C,
        P3000_SENSOR = 0x0D,
        AUDIO_AREA = 0x0E,
        FAN_CONTROL_SYSTEM = 0x0F,
        SOLAR_SHUTTER = 0x10,
        ANALOG_MULTI_INPUT = 0x11,
        IR_TRANSMITTER = 0x12,
        DOORS_WINDOWS = 0x13,
        ABIR = 0x14,
        HTTP_COMMAND = 0x15,
        RGB_DIMMERED_LIGHT = 0x16
    }
    /// <summary>
    /// 0x09 and 0x0B have no member. Casting either one gives an unnamed value whose ToString is
    /// just the number.
    /// </summary>
    public enum ABDeviceType : byte
    {
        CENTRAL_UNIT = 0x00,
        PHONE_TRASMITTER = 0x01,
        TEST_EQUIPMENT = 0x02,
        COMPLEX_APPLICATIONS = 0x03,
        BINARY_OUTPUT = 0x04,
        BINARY_INPUT = 0x05,
        ANALOG_INPUT = 0x06,
        ANALOG_OUTPUT = 0x07,
        PERIPHERALS = 0x08,
        SHARED_RESOURCES = 0x0A,
        REGULATION_APPARATUS = 0x0C,
        REGULATION_ACTUATORS = 0x0D,
        MANUAL_COMMANDS = 0x0E,
        BROADCAST = 0x0F
    }
    public enum ABFanControlStatus : byte
    {
        OFF = 0x00,
        S1 = 0x01,
        S2 = 0x02,
        S3 = 0x03,
        S4 = 0x04
    }
    /// <summary>
    /// Members are listed out of numeric order, with OFF as 3 and CHANGE_STATE as 2. Casts and
    /// comparisons use only the assigned values, never the listing order.
    /// </summary>
    public enum ABLightStatusCommand : byte
    {
        NO_CHANGE = 0,
        ON = 1,
        OFF = 3,
        CHANGE_STATE = 2
    }
    public enum ABLogicalOperators : byte
    {
        AND = 0x00,
        OR = 0x01
    }
    /// <summary>
    /// ON is zero, so an action field that was never set reads as ON, not as an absent action.
    /// </summary>
    public enum ABLogicsActionType : byte
    {
        ON = 0x00,
        OFF = 0x01,
        SET_LEVEL = 0x02,
        MOVE_UP = 0x03,
        MOVE_DOWN = 0x04,
        STOP_MOVING = 0x05,
        SET_SEASON = 0x06,
        SET_MODE = 0x07,
        EXECUTE = 0x08,
        ABORT = 0x09,
        ENGAGE = 0x0A
    }
    public enum ABLogicsConditionalType : byte
    {
        ON = 0x00,
        LEVEL_EQUAL = 0x01,
        LEVEL_GREATER = 0x02,
        LEVEL_LESSER = 0x03,
        POSITION_UP = 0x04,
        POSITION_DOWN = 0x05,
        POSITION_HALFWAY = 0x06,
        MOVING_UP = 0x07,
        MOVING_DOWN = 0x08,
        SEASON = 0x09,
        MODE = 0x0A,
        SCENARIO_EXECUTING = 0x0B,
        IN_TIME_SLOT = 0x0C,
        ENGAGED = 0x0D,
        TEMPERATURE_EQUAL = 0x0E,
        TEMPERATURE_GREATER = 0x0F,
        TEMPERATURE_LESSER = 0x10,
        FREE = 0x11,
        FAN_SPEED_EQUAL = 0x12
    }
    public enum ABLogicsDeviceType : byte
    {
        LIGHT = 0x00,
        DIMMER = 0x01,
        SHUTTER = 0x02,
        THERMOSTAT = 0x03,
        SCENARIO = 0x04,
        POWER_OUTLET = 0x05,
        BURGLAR_UNIT = 0x06,
        BURGLAR_AREA = 0x07,
        BURGLAR_SENSOR = 0x08,
        TECH_ALARM = 0x09,
        AUDIO_AREA = 0x0A,
        TIMESLOT = 0x0B,
        SOLAR_SHUTTER = 0x0C,
        IR_TRANSMITTER = 0x0D,
        FAN = 0x0E,
        ANALOG_MULTI_INPUT = 0x0F,
        DOORS_WINDOWS = 0x10,
        RGB_DIMMER = 0x11,
        VIDEO_ENTRY = 0x12
    }
    /// <summary>
    /// There is no zero member, so the default value is unnamed and fails Enum.IsDefined.
    /// </summary>
    public enum ABShutterStatus : byte
    {
        UP_STOP = 0x01,
        UP_RUNNING = 0x02,
        DOWN_STOP = 0x03,
        DOWN_RUNNING = 0x04,
        HALFWAY = 0x05
    }


    /// <summary>
    /// This enum has no explicit base type, so it uses int, unlike the byte enums above. MONDOT is
    /// zero and is therefore its default.
    /// </summary>
    public enum TTCentralType
    {
        MONDOT = 0,
        MR6005_9005 = 1,
        RD561 = 2
    }
}
