using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml;
using db2xml2db;

// Test helper: a project DB extracted from the library's empty DB and filled through DBInterface.
public class ProjectDb
{
    public string Path;
    public ABsimpleLightingDevice Light;
    public ABThermostat Thermostat;
    public ABScenario Scenario;
    public scheduledTask Task;
    public ABCommand LightCommand;
    public ABmapIcon Icon;
    public ABMap Map;
    public ABTimeSlot Slot;
    public ABLogicsRule Rule;

    public static string NewFolder() => Directory.CreateTempSubdirectory().FullName;

    public static string ExtractEmpty()
    {
        string path = System.IO.Path.Combine(NewFolder(), "project.db");
        XML2DB.SaveEmptyDBToDisk(path);
        return path;
    }

    public static Bitmap Picture(Color color)
    {
        Bitmap b = new Bitmap(8, 6);
        using (Graphics g = Graphics.FromImage(b)) g.Clear(color);
        return b;
    }

    public static ThermoChronoSet ChronoSet(short t1, uint monday)
    {
        ThermoChronoSet set = new ThermoChronoSet { T1 = t1, T2 = (short)(t1 + 10), T3 = (short)(t1 + 20) };
        set.setTemp[0] = new uint[] { monday, 5, 6 };
        return set;
    }

    public static string Xml(string dir, string file, string xpath)
    {
        XmlDocument doc = new XmlDocument();
        doc.Load(System.IO.Path.Combine(dir, file));
        return doc.SelectSingleNode(xpath)?.InnerText;
    }

    // A small project: a light, a thermostat, a scenario with a command and a task, an icon,
    // a map with a command and a label, a time slot and a rule with a group, a condition and an action.
    public static ProjectDb Small(DBInterface db, string path)
    {
        ProjectDb p = new ProjectDb { Path = path };
        p.Light = new ABsimpleLightingDevice("Kitchen light", 11, 1, 2, 3);
        db.insertDevice(p.Light, 11, 1, 2, 3, 0);

        p.Thermostat = new ABThermostat("Living thermostat", 21, 205, ChronoSet(180, 0x00FF00FF), ChronoSet(200, 0xAAAA5555),
            false, new ThermoTechParams { hysteresis = 4, delta = 3, antifrost = 60, boundabirt = 1, boundmodbus = 1, managedSeasons = 2 }, 1, 0, 0, 4);
        db.insertDevice(p.Thermostat, 21, 0, 0, 4, -1);
        db.insertChronoSet(p.Thermostat.id, p.Thermostat.chronoSetSummer, 0);
        db.insertChronoSet(p.Thermostat.id, p.Thermostat.chronoSetWinter, 1);
        db.insertThermostatParameters(p.Thermostat.id, p.Thermostat.parameters);
        db.insertThermostatStatus(p.Thermostat.id, 1, false, 205);

        p.Scenario = new ABScenario("Good night");
        db.insertDevice(p.Scenario, 0, 0, 0, 0, -1);
        db.InsertScenarioCommand(new scenarioCommand { deviceId = p.Light.id, commandFunction = 12, timeDelay = 5, refvalue = 7, order = 1 }, p.Scenario.id);
        p.Task = new scheduledTask(0x0FFF, 22, 30, 0x7F, p.Scenario.id);
        db.insertScheduledTask(p.Task);

        p.LightCommand = new ABCommand(p.Light, 0, ABCommandType.SIMPLE_CHANGESTATE);
        db.insertCommand(p.LightCommand);
        p.Icon = new ABmapIcon(Picture(Color.Red), "lamp.png");
        db.insertMapIcon(p.Icon);
        p.Map = new ABMap(0, "Ground floor", new ABmapBackground(Picture(Color.Blue), "ground.jpg"), new List<ABMapCommand>(), new List<ABMapLabel>());
        db.insertMap(p.Map);
        db.insertMapCommand(new ABMapCommand(0, "Kitchen", p.Icon, p.Icon, p.Icon, p.LightCommand, new Point(10, 20)), p.Map.id, 1, 1);
        db.insertMapLabel(new ABMapLabel(0, 0xFF0000, 20, new Point(5, 6), "Kitchen", true), p.Map.id, 1, 1);

        p.Slot = new ABTimeSlot(0, 0x7F, 0x0FFF, 18, 23, 0, 59, "Evening");
        db.insertTimeSlot(p.Slot);
        p.Rule = new ABLogicsRule(0, "Evening light",
            new List<ABLogicsConditionalsGroup> { new ABLogicsConditionalsGroup(0, ABLogicalOperators.AND, false, new List<ABLogicsConditional> {
                new ABLogicsConditional(ABLogicsDeviceType.TIMESLOT, p.Slot.id, ABLogicsConditionalType.IN_TIME_SLOT, 0, ABLogicalOperators.AND, false, 0) }, "in the evening") },
            new List<ABLogicsAction> { new ABLogicsAction(ABLogicsDeviceType.LIGHT, p.Light.id, ABLogicsActionType.ON, -1, 0) });
        db.insertLogicRule(p.Rule);
        return p;
    }

    public static ProjectDb Small()
    {
        string path = ExtractEmpty();
        using (DBInterface db = new DBInterface(path)) return Small(db, path);
    }

    public static void ExportAll(string dir)
    {
        DB2XML.saveMainXml(dir);
        DB2XML.saveThermostats(dir);
        DB2XML.saveHttpCommands(dir);
        DB2XML.saveModbusXml(dir);
        DB2XML.saveScenariosXml(dir);
        DB2XML.saveAbirtsXml(dir);
        DB2XML.saveAbanoXml(dir);
        DB2XML.saveEconomizerXml(dir);
        DB2XML.saveTasksXml(dir);
    }
}
