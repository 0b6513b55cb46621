/*
 * Holds Modbus connection settings. The port defaults to 502 and the slave address to 1, while
 * useModbus starts false.
 */
namespace db2xml2db {

    public class ABModbusInterfaceConfig {

        public bool useModbus;

        public string modbusIP = "10.30.7.23";

        public int port = 502;

        public int startWriteAddress = 2000;

        public int startReadAddress;

        public int slaveAddress = 1;

        public bool bIsBidirectional;

        public byte seasons;
    }
}
