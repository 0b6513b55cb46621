/*
 * Loads a project database with DB2XML.LoadDB and checks the XML files and images written by the
 * DB2XML save methods against the values ProjectDb.Small stored. LoadDB fills static state that
 * the save methods read, and each test ends it with disconnectDB. The second half removes the
 * thermostat's chrono sets and expects saveThermostats to throw and leave no thermostats.xml
 * behind.
 */
using System.IO;
using db2xml2db;
using Xunit;

public class ExportTests
{
    [Fact]
    public void EmptyProjectDbLoads()
    {
        Assert.True(DB2XML.LoadDB(ProjectDb.ExtractEmpty()));
        DB2XML.disconnectDB();
    }

    [Fact]
    public void LoadedProjectIsWrittenIntoTheGatewayFolder()
    {
        ProjectDb p = ProjectDb.Small();
        string dir = ProjectDb.NewFolder();

        // The export runs while the database is loaded. Once DB2XML has disconnected, a write
        // through a fresh connection to the same file is expected to return 0.
        Assert.True(DB2XML.LoadDB(p.Path));
        ProjectDb.ExportAll(dir);
        DB2XML.disconnectDB();
        using (DBInterface other = new DBInterface(p.Path)) Assert.Equal(0, other.updateParameter("projectName", "Villa"));

        // XPath prefix for the light's child elements, found by the id attribute that insertDevice
        // gave it. The expected address, line, branch and subbranch (11, 1, 2 and 3) are the
        // values passed to insertDevice.
        string dev = "//devices/device[@id='" + p.Light.id + "']/";
        Assert.Equal(("Kitchen light", "1", "11", "1", "2", "3"), (ProjectDb.Xml(dir, "configuration.xml", dev + "name"), ProjectDb.Xml(dir, "configuration.xml", dev + "family"),
            ProjectDb.Xml(dir, "configuration.xml", dev + "address"), ProjectDb.Xml(dir, "configuration.xml", dev + "line"), ProjectDb.Xml(dir, "configuration.xml", dev + "branch"), ProjectDb.Xml(dir, "configuration.xml", dev + "subbranch")));
        Assert.Equal(p.Light.id.ToString(), ProjectDb.Xml(dir, "configuration.xml", "//commands/command[@id='" + p.LightCommand.id + "']/deviceId"));
        Assert.Equal("10", ProjectDb.Xml(dir, "configuration.xml", "//commands/command/type"));
        Assert.Equal("lamp.png", ProjectDb.Xml(dir, "configuration.xml", "//mapIcons/mapIcon[@id='" + p.Icon.id + "']/filename"));
        Assert.Equal("ground.jpg", ProjectDb.Xml(dir, "configuration.xml", "//maps/map[@id='" + p.Map.id + "']/backgroundName"));
        Assert.Equal(p.LightCommand.id.ToString(), ProjectDb.Xml(dir, "configuration.xml", "//mapCommands/mapCommand[name='Kitchen']/commandId"));
        Assert.Equal("10", ProjectDb.Xml(dir, "configuration.xml", "//mapLabels/mapLabel[labelText='Kitchen']/fontSize"));
        Assert.Equal("Evening light", ProjectDb.Xml(dir, "configuration.xml", "//logicsRules/logicsRule/name"));
        Assert.Equal("in the evening", ProjectDb.Xml(dir, "configuration.xml", "//logicsConditionalsGroups/logicsConditionalsGroup/name"));
        Assert.Equal(p.Slot.id.ToString(), ProjectDb.Xml(dir, "configuration.xml", "//logicsConditionals/logicsConditional[conditionType='12']/deviceId"));
        Assert.Equal(p.Light.id.ToString(), ProjectDb.Xml(dir, "configuration.xml", "//logicsActions/logicsAction[actionType='0']/deviceId"));
        Assert.Equal("Evening", ProjectDb.Xml(dir, "configuration.xml", "//timeSlots/device[@id='" + p.Slot.id + "']/name"));
        // Small sets no latitude, so this value comes from the empty template.
        Assert.Equal("455133", ProjectDb.Xml(dir, "configuration.xml", "//parameters/parameter[name='latitude']/val"));

        // Season 1 is the set inserted as chronoSetWinter, with T1 200 and first value 0xAAAA5555.
        // That value is written as its unsigned decimal text.
        Assert.Equal("200", ProjectDb.Xml(dir, "thermostats.xml", "//chronoSet[season='1']/T1"));
        Assert.Equal(0xAAAA5555u.ToString(), ProjectDb.Xml(dir, "thermostats.xml", "//chronoSet[season='1']/mon1"));
        Assert.Equal("205", ProjectDb.Xml(dir, "thermostats.xml", "//thermostatStatus/status/setPoint"));
        Assert.Equal("60", ProjectDb.Xml(dir, "thermostats.xml", "//thermoTechParameter/antifrost"));
        Assert.Equal("7", ProjectDb.Xml(dir, "scenarios.xml", "//scenario[scenarioNumber='" + p.Scenario.id + "']/referenceValue"));
        Assert.Equal("30", ProjectDb.Xml(dir, "tasks.xml", "//schedulerTask[scenarioId='" + p.Scenario.id + "']/minute"));
        // Small writes no Modbus or economizer parameters, so these two values are not ones it
        // inserted.
        Assert.Equal("502", ProjectDb.Xml(dir, "modbus.xml", "//modbusport"));
        Assert.Equal("0.1", ProjectDb.Xml(dir, "economizer.xml", "//counter1Multiplier"));
        // Small has no HTTP commands, IR devices or analog inputs, yet these files are expected to
        // exist with their root elements.
        Assert.NotNull(ProjectDb.Xml(dir, "httpcommands.xml", "//HttpCommandsDetails"));
        Assert.NotNull(ProjectDb.Xml(dir, "abirts.xml", "//abirts"));
        Assert.NotNull(ProjectDb.Xml(dir, "analogInputs.xml", "//analogInputs"));
        // Backgrounds and icons are saved as png files named by their ids with b and i prefixes,
        // whatever extension the stored name has (ground.jpg).
        Assert.True(File.Exists(Path.Combine(dir, "images", "b" + p.Map.id + ".png")));
        Assert.True(File.Exists(Path.Combine(dir, "icons", "i" + p.Icon.id + ".png")));

        // A thermostat without its chrono sets fails the thermostats file instead of saving it without programs.
        File.Delete(Path.Combine(dir, "thermostats.xml"));
        // The chrono sets are deleted before the reload, so the loaded thermostat has none.
        using (DBInterface db = new DBInterface(p.Path)) db.deleteChronoSets(p.Thermostat.id);
        Assert.True(DB2XML.LoadDB(p.Path));
        Assert.ThrowsAny<System.Exception>(() => DB2XML.saveThermostats(dir));
        DB2XML.disconnectDB();
        // The thermostats.xml from ExportAll was deleted just before, so its absence shows that
        // the failing save wrote no file.
        Assert.False(File.Exists(Path.Combine(dir, "thermostats.xml")));
    }
}
