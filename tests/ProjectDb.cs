/*
 * Builds the project databases the tests run on, plus small helpers they share. ExtractEmpty
 * copies the library's empty database into a new temporary folder. Small fills it with one of each
 * main kind of row, and Full adds the other device families, audio, IR, analog and HTTP rows, a
 * second map, scenario and rule, and parameters around Small's rows in the same connection. Each
 * object is inserted before the rows that refer to its id. The returned ProjectDb keeps Small's
 * objects, so tests can look up exported values by id. ExportAll runs nine DB2XML save methods
 * into one folder.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml;
using db2xml2db;

// Test helper: a project DB extracted from the library's empty DB and filled through DBInterface.
public class ProjectDb
{
    /// <summary>
    /// Path is the database file. The other fields hold Small's objects after their inserts, and
    /// Full returns the same fields without its extra objects.
    /// </summary>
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

    /// <summary>
    /// Directory.CreateTempSubdirectory makes a new, uniquely named folder on each call.
    /// </summary>
    public static string NewFolder() => Directory.CreateTempSubdirectory().FullName;

    public static string ExtractEmpty()
    {
        // System.IO.Path is written out because, inside this class, Path names the instance field.
        string path = System.IO.Path.Combine(NewFolder(), "project.db");
        XML2DB.SaveEmptyDBToDisk(path);
        return path;
    }

    public static Bitmap Picture(Color color)
    {
        // 8 by 6 pixels, which differs from the 4 by 4 replacement in EditTests. The bitmap is
        // returned undisposed; only the Graphics is disposed here.
        Bitmap b = new Bitmap(8, 6);
        using (Graphics g = Graphics.FromImage(b)) g.Clear(color);
        return b;
    }

    public static ThermoChronoSet ChronoSet(short t1, uint monday)
    {
        // T2 and T3 sit 10 and 20 above T1, so 180 gives 180, 190 and 200. The casts are needed
        // because short plus int is an int.
        ThermoChronoSet set = new ThermoChronoSet { T1 = t1, T2 = (short)(t1 + 10), T3 = (short)(t1 + 20) };
        // Only the first row is set, with the monday value first. The indexing needs the
        // ThermoChronoSet constructor to have created the setTemp array already.
        set.setTemp[0] = new uint[] { monday, 5, 6 };
        return set;
    }

    public static string Xml(string dir, string file, string xpath)
    {
        XmlDocument doc = new XmlDocument();
        doc.Load(System.IO.Path.Combine(dir, file));
        // Returns the text of the first match, or null when nothing matches. ExportTests relies on
        // this null with NotNull to check that an element exists.
        return doc.SelectSingleNode(xpath)?.InnerText;
    }

    // A small project: a light, a thermostat, a scenario with a command and a task, an icon,
    // a map with a command and a label, a time slot and a rule with a group, a condition and an action.
    public static ProjectDb Small(DBInterface db, string path)
    {
        // Takes an open connection so Full can add rows before and after these. The caller
        // disposes the connection, and path is only stored.
        ProjectDb p = new ProjectDb { Path = path };
        p.Light = new ABsimpleLightingDevice("Kitchen light", 11, 1, 2, 3);
        // The light starts in state 0, while the thermostat and the scenario pass -1.
        db.insertDevice(p.Light, 11, 1, 2, 3, 0);

        // The summer set has T1 180 and first value 0x00FF00FF; the winter set has T1 200 and
        // 0xAAAA5555. They are inserted as seasons 0 and 1, and ExportTests reads season 1 back as
        // T1 200.
        p.Thermostat = new ABThermostat("Living thermostat", 21, 205, ChronoSet(180, 0x00FF00FF), ChronoSet(200, 0xAAAA5555),
            false, new ThermoTechParams { hysteresis = 4, delta = 3, antifrost = 60, boundabirt = 1, boundmodbus = 1, managedSeasons = 2 }, 1, 0, 0, 4);
        db.insertDevice(p.Thermostat, 21, 0, 0, 4, -1);
        db.insertChronoSet(p.Thermostat.id, p.Thermostat.chronoSetSummer, 0);
        db.insertChronoSet(p.Thermostat.id, p.Thermostat.chronoSetWinter, 1);
        // The technical parameters and the status set point are stored against the thermostat's
        // id. They come back in thermostats.xml as antifrost 60 and setPoint 205.
        db.insertThermostatParameters(p.Thermostat.id, p.Thermostat.parameters);
        db.insertThermostatStatus(p.Thermostat.id, 1, false, 205);

        p.Scenario = new ABScenario("Good night");
        db.insertDevice(p.Scenario, 0, 0, 0, 0, -1);
        // The scenario command refers to the light's id, so the light is inserted first. Its
        // refvalue 7 comes back as the scenario's referenceValue.
        db.InsertScenarioCommand(new scenarioCommand { deviceId = p.Light.id, commandFunction = 12, timeDelay = 5, refvalue = 7, order = 1 }, p.Scenario.id);
        // The task refers to the scenario's id, and its 30 is read back as the minute in
        // tasks.xml.
        p.Task = new scheduledTask(0x0FFF, 22, 30, 0x7F, p.Scenario.id);
        db.insertScheduledTask(p.Task);

        p.LightCommand = new ABCommand(p.Light, 0, ABCommandType.SIMPLE_CHANGESTATE);
        db.insertCommand(p.LightCommand);
        p.Icon = new ABmapIcon(Picture(Color.Red), "lamp.png");
        db.insertMapIcon(p.Icon);
        p.Map = new ABMap(1, "Ground floor", new ABmapBackground(Picture(Color.Blue), "ground.jpg"), new List<ABMapCommand>(), new List<ABMapLabel>());
        db.insertMap(p.Map);
        // The map command passes the icon for all three icon arguments, along with the light
        // command; both are inserted just above.
        db.insertMapCommand(new ABMapCommand(0, "Kitchen", p.Icon, p.Icon, p.Icon, p.LightCommand, new Point(10, 20)), p.Map.id, 1, 1);
        // The label text carries the thermostat's id, so it can only be built after the thermostat
        // insert.
        db.insertMapLabel(new ABMapLabel(0, 0x00FF00, 7, new Point(30, 40), "0000_" + p.Thermostat.id + "_1", false), p.Map.id, 1, 1);
        db.insertMapLabel(new ABMapLabel(0, 0xFF0000, 14, new Point(5, 6), "Kitchen", true), p.Map.id, 1, 1);

        // The slot is inserted before the rule because the rule's condition holds slot.id. The
        // action holds the light's id.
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
        // The using ends after Small returns, so the connection is disposed before the caller
        // opens the file again.
        using (DBInterface db = new DBInterface(path)) return Small(db, path);
    }

    // Every family that loadXmlConf and saveDB handle, around the small project. The map link comes first, so that
    // the import renumbers the devices after it; the labels are laid out so that the ground floor's "0000_" label
    // has the old id that the basement's "0001_" label takes on import.
    public static ProjectDb Full()
    {
        string path = ExtractEmpty();
        using (DBInterface db = new DBInterface(path))
        {
            // The basement is inserted first so its id exists for the link device, which passes
            // that id both to NoDevice and as the address.
            ABMap basement = new ABMap(0, "Basement", new ABmapBackground(Picture(Color.Gray), "basement.jpg"), new List<ABMapCommand>(), new List<ABMapLabel>());
            db.insertMap(basement);
            Device link = Add(db, new NoDevice(basement.id, "To basement", ABDeviceFamily.MAP_LINK), basement.id);
            // Small runs inside the same connection, so its rows follow the link's.
            ProjectDb p = Small(db, path);
            // The dimmer and the flood alarm pass starting states 5 and 1. The other Add calls
            // keep the default -1.
            Device dimmer = Add(db, new ABdimmeredLightingDevice("Hall dimmer", 12, 1, 1, 0), 12, 0, 5);
            Add(db, new ABrgbDimmeredLightingDevice("Strip", 13, 1, 1, 0), 13);
            Device shutter = Add(db, new ABshutter("Kitchen shutter", 14, 1, 1, 1), 14, 1);
            Add(db, new ABSolarShutter("Sun blind", 15, 1, 1, 1), 15, 1);
            Add(db, new ABDoorsWindows("Door", 16, 1, 1, 1), 16, 1);
            Device fan = Add(db, new ABFanControl(0, "Fan", 17, 1, 1, 2), 17, 2);
            Add(db, new ABEconomizer("Meter", 18, null, 1, 1, 0), 18);
            db.updateMultipliers(new ABEcoParameters { counter1Mult = 0.3m, counter2Mult = 0.4m, counter3Mult = 0.5m, counter4Mult = 0.6m, energyMult = 0.7m, powerMult = 0.05m,
                counter1EuroCost = 1.2m, counter2EuroCost = 1.3m, counter3EuroCost = 1.4m, counter4EuroCost = 1.5m, powerEuroCost = 2.5m, scaleMax = 7, scaleMinWarning = 3 });
            Add(db, new ABTechAlarm("Flood", 19, 1, 1, 0, true), 19, 0, 1);
            // Add returns the same object, so the camera keeps its concrete type and the id
            // insertDevice gave it for insertIPCamera.
            ABIPCamera cam = (ABIPCamera)Add(db, new ABIPCamera("Gate cam", "axis", System.Net.IPAddress.Loopback, 8081, 81, "user", "pw", ABDeviceFamily.IP_CAMERA, "/mjpg", "/jpg", "/a", "/b"), 0);
            db.insertIPCamera(cam);
            ABManagedPowerDevice washer = (ABManagedPowerDevice)Add(db, new ABManagedPowerDevice("Washer", 20, 3, 1, 1, 0), 20);
            db.insertPowerOutlet(washer);
            Add(db, new NoDevice(0, "Alarm", ABDeviceFamily.P3000_CENTRAL), 0);
            Device area = Add(db, new NoDevice(1, "Area 1", ABDeviceFamily.P3000_AREA), 1);
            Add(db, new NoDevice(5, "Window sensor", ABDeviceFamily.P3000_SENSOR), 5);
            Device audio = Add(db, new NoDevice(2, "Living audio", ABDeviceFamily.AUDIO_AREA), 2);
            // Audio zones and the source are inserted by program number, with no device id.
            db.insertAudioZone(new ttZone { progNumber = 1, name = "Living", enabled = true });
            db.insertAudioZone(new ttZone { progNumber = 2, name = "Bath", enabled = false });
            db.insertAudioSource(new ttObject { progNumber = 1, name = "Radio" });
            Device tv = Add(db, new ABIRT("TV remote", 21, 1, 1, 0), 21);
            // The IR slots are keyed by tv.id. The IR command added below uses zone 2 and slot 5,
            // the Power slot.
            db.insertABIRTSlot(new SimpleMemorySlot { zone = 2, slot = 5, description = "Power" }, tv.id);
            db.insertABIRTSlot(new SimpleMemorySlot { zone = 2, slot = 6, description = "Mute" }, tv.id);
            Add(db, new ABIRT("Spare IR", 22, 1, 1, 0), 22);
            Device porch = Add(db, new ABsimpleLightingDevice("Porch light", 24, 1, 1, 0), 24);
            // The analog input refers to the porch light's id, so the porch light is added just
            // before it.
            ABAnalogInput lux = (ABAnalogInput)Add(db, new ABAnalogInput("Lux meter", 23, 1, 1, 0, "lx", 0, 1000, 1, porch.id, 300, 20), 23);
            db.insertABAn(lux);
            // The HTTP command's address and credentials are written by a separate call keyed by
            // the id Add just set.
            HTTPCommand http = (HTTPCommand)Add(db, new HTTPCommand("Open gate", "http://gate.local/open", "admin", "secret") { openOnBrowser = true }, 0);
            db.insertHttpCommandParameters(http.id, http.uri, http.username, http.password, http.openOnBrowser);

            // Gives Small's scenario a command address, which Small itself does not insert.
            db.insertScenarioCommandAddress(p.Scenario.id, 41, 0, 0, 2);
            ABScenario leave = (ABScenario)Add(db, new ABScenario("Leave home"), 0);
            db.InsertScenarioCommand(new scenarioCommand { deviceId = shutter.id, commandFunction = 9, timeDelay = 0, refvalue = 0, order = 1 }, leave.id);
            db.InsertScenarioCommand(new scenarioCommand { deviceId = washer.id, commandFunction = 12, timeDelay = 30, refvalue = 0, order = 2 }, leave.id);
            db.insertScheduledTask(new scheduledTask(0x0AAA, 8, 0, 0x3E, leave.id));

            // fanCommand is kept in its own variable because the basement map command below needs
            // it after the loop inserts it.
            ABCommand fanCommand = new ABCommand(fan, 0, ABCommandType.SIMPLE_ON_OFF);
            // One command per remaining type, inserted in this order. The IR command uses zone 2
            // and slot 5.
            foreach (ABCommand c in new[] { new ABCommand(dimmer, 0, ABCommandType.DIMMER), new ABCommand(shutter, 0, ABCommandType.SHUTTER), fanCommand,
                new ABCommand(link, 0, ABCommandType.MAP_LINK), new ABCommand(leave, 0, ABCommandType.SCENARIO), new ABCommand(cam, 0, ABCommandType.IP_CAMERA),
                new ABCommand(washer, 0, ABCommandType.MANAGED_POWER_OUTLET), new ABCommand(p.Thermostat, 0, ABCommandType.THERMOSTAT),
                new ABCommand(audio, 0, ABCommandType.AUDIO_AREA_MANAGEMENT), new ABIRTCommand(tv, 0, 2, 5) })
                db.insertCommand(c);
            ABmapIcon fanIcon = new ABmapIcon(Picture(Color.Green), "fan.png");
            db.insertMapIcon(fanIcon);
            // The basement's map command passes three more icon arguments, one of them null.
            db.insertMapCommand(new ABMapCommand(0, "Fan", fanIcon, p.Icon, fanIcon, fanCommand, new Point(50, 60), fanIcon, null, p.Icon), basement.id, 1, 1);
            db.insertMapLabel(new ABMapLabel(0, 0x0000FF, 14, new Point(50, 70), "0001_2_Fan", false), basement.id, 1, 1);
            db.insertMapLabel(new ABMapLabel(0, 0x0000FF, 7, new Point(10, 30), "0001_1_Kitchen", true), p.Map.id, 1, 1);

            ABTimeSlot morning = new ABTimeSlot(0, 0x3E, 0x0FFF, 6, 9, 30, 0, "Morning");
            db.insertTimeSlot(morning);
            // Two groups, one joined by OR with a true flag and one by AND, carry conditions on
            // the thermostat, a burglar area, the morning slot and the fan. Three actions, ordered
            // 0 to 2, act on the washer, the leave scenario and the dimmer.
            db.insertLogicRule(new ABLogicsRule(0, "Frost",
                new List<ABLogicsConditionalsGroup> {
                    new ABLogicsConditionalsGroup(0, ABLogicalOperators.OR, true, new List<ABLogicsConditional> {
                        new ABLogicsConditional(ABLogicsDeviceType.THERMOSTAT, p.Thermostat.id, ABLogicsConditionalType.TEMPERATURE_LESSER, 50, ABLogicalOperators.AND, false, 0),
                        new ABLogicsConditional(ABLogicsDeviceType.BURGLAR_AREA, 1, ABLogicsConditionalType.ENGAGED, 0, ABLogicalOperators.OR, true, 1) }, "cold or away"),
                    new ABLogicsConditionalsGroup(0, ABLogicalOperators.AND, false, new List<ABLogicsConditional> {
                        new ABLogicsConditional(ABLogicsDeviceType.TIMESLOT, morning.id, ABLogicsConditionalType.IN_TIME_SLOT, 0, ABLogicalOperators.AND, false, 0),
                        new ABLogicsConditional(ABLogicsDeviceType.FAN, fan.id, ABLogicsConditionalType.FAN_SPEED_EQUAL, 2, ABLogicalOperators.AND, false, 1) }, "mornings") },
                new List<ABLogicsAction> {
                    new ABLogicsAction(ABLogicsDeviceType.POWER_OUTLET, washer.id, ABLogicsActionType.OFF, -1, 0),
                    new ABLogicsAction(ABLogicsDeviceType.SCENARIO, leave.id, ABLogicsActionType.EXECUTE, -1, 1),
                    new ABLogicsAction(ABLogicsDeviceType.DIMMER, dimmer.id, ABLogicsActionType.SET_LEVEL, 128, 2) }));

            // Parameters go in as name and value pairs, and updateParameter's result is not
            // checked here.
            foreach (string[] par in new[] { new[] { "comport", "COM3" }, new[] { "useAntiTheft", "1" }, new[] { "antiTheftPort", "COM4" }, new[] { "projectName", "Villa" },
                new[] { "useAudio", "1" }, new[] { "audioIP", "127.0.0.1" }, new[] { "audioPort", "5004" }, new[] { "audioType", "1" }, new[] { "audioAreas", "4" },
                new[] { "expNum", "2" }, new[] { "antiTheftIP", "127.0.0.1" }, new[] { "antiTheftPWD", "1234" }, new[] { "enableCallingSystem", "1" },
                new[] { "callingSystemGeneralAlarmAddress", "7" }, new[] { "callingSystemTSAlarmAddress", "8" }, new[] { "emails", "a@villa|b@villa|c@villa" },
                new[] { "modbusIp", "127.0.0.1" }, new[] { "modbusPort", "1502" }, new[] { "modbusSeasons", "12" }, new[] { "modbusReadAddress", "100" },
                new[] { "modbusWriteAddress", "3000" }, new[] { "useModbus", "True" }, new[] { "slaveaddress", "3" }, new[] { "latitude", "451000" },
                new[] { "longitude", "91000" }, new[] { "astroWatchEnabled", "1" } })
                db.updateParameter(par[0], par[1]);
            return p;
        }
    }

    static Device Add(DBInterface db, Device dev, int address, byte subbranch = 0, short startingState = -1)
    {
        // Line and branch are always 1 here. Returning the same object lets callers cast it back
        // and read the id the insert set.
        db.insertDevice(dev, address, 1, 1, subbranch, startingState);
        return dev;
    }

    public static void ExportAll(string dir)
    {
        // ExportTests calls this between LoadDB and disconnectDB, and each save writes its own
        // file into dir.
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
