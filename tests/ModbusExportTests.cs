/*
 * Checks that DB2XML.saveModbusXml, run twice on one folder, writes 3 for seasons 23 and for
 * usemodbus, and leaves Plant.modbusConf.seasons at 23. The assembly attribute turns off parallel
 * runs for the whole test project, so tests sharing static Plant and DB2XML state run one at a
 * time.
 */
using System.IO;
using System.Xml;
using db2xml2db;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ModbusExportTests
{
    [Fact]
    public void SaveModbusXmlLeavesPlantSeasonsAndWritesTheDigit()
    {
        string dir = Directory.CreateTempSubdirectory().FullName;
        Plant.modbusConf = new ABModbusInterfaceConfig { useModbus = true, seasons = 23 };

        DB2XML.saveModbusXml(dir);
        DB2XML.saveModbusXml(dir);

        Assert.Equal(23, Plant.modbusConf.seasons);
        XmlDocument doc = new XmlDocument();
        doc.Load(Path.Combine(dir, "modbus.xml"));
        Assert.Equal("3", doc.SelectSingleNode("//modbusseasons").InnerText);
        Assert.Equal("3", doc.SelectSingleNode("//usemodbus").InnerText);
    }
}
