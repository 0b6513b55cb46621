/*
 * Edits a fresh project database through DBInterface and reads the results back, either with its
 * getters or with a full DB2XML.LoadDB. The main test takes devices, commands, icons, maps,
 * labels, time slots, rules and tasks through insert, update and delete. Before each round of
 * checks it refills the static Plant lists with ReadAsLoadDBDoes, because the getters look
 * devices, commands and icons up there. Objects get their ids from the insert calls, and later
 * rows are built from those ids, so an object is inserted before anything that refers to it. The
 * smaller tests cover IR command updates, chrono sets under a 64-bit integer binding, the camera
 * list, and the column and table checks.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using db2xml2db;
using Xunit;

public class EditTests
{
    [Fact]
    public void ProjectIsEditedThroughDBInterface()
    {
        // ExtractEmpty writes a new copy of the empty database into its own temporary folder, so
        // no test sees another test's rows.
        string path = ProjectDb.ExtractEmpty();
        using DBInterface db = new DBInterface(path);
        Assert.Equal(0, db.reconnect());
        // The template stores 0 here. A second connection sets it to 1 and is disposed before the
        // read, and db is expected to return the new value, not the one it read before.
        Assert.Equal("0", db.getParameter("useAntiTheft"));
        using (DBInterface other = new DBInterface(path)) Assert.Equal(0, other.updateParameter("useAntiTheft", "1"));
        Assert.Equal("1", db.getParameter("useAntiTheft"));

        ABsimpleLightingDevice lamp = new ABsimpleLightingDevice("Lamp", 5, 0, 0, 1);
        // The last argument is the starting state, named so in ProjectDb.Add. The blind and the
        // scenario pass -1, the default there.
        db.insertDevice(lamp, 5, 0, 0, 1, 0);
        lamp.name = "Desk lamp";
        // The new address and subbranch come as arguments, not from the object, while the name
        // comes from the object. The first reload expects ("Desk lamp", 6, 2).
        db.updateDevice(lamp, 6, 0, 0, 2);
        ABshutter blind = new ABshutter("Blind", 7, 0, 0, 0);
        db.insertDevice(blind, 7, 0, 0, 0, -1);
        ABScenario scene = new ABScenario("Scene");
        db.insertDevice(scene, 0, 0, 0, 0, -1);
        // The scenario's command address is stored apart from its device row. It is read back as
        // lightCommand and lightSubBranch, expected as 42 and 3 after the update.
        db.insertScenarioCommandAddress(scene.id, 40, 0, 0, 1);
        db.updateScenarioCommandAddress(scene.id, 42, 0, 0, 3);

        ABCommand command = new ABCommand(lamp, 0, ABCommandType.SIMPLE_ON);
        db.insertCommand(command);
        // A new object carrying the inserted command's id makes updateCommand rewrite that row.
        // The reload therefore finds one command, now on the blind with type SHUTTER.
        command = new ABCommand(blind, command.id, ABCommandType.SHUTTER);
        db.updateCommand(command);

        ABmapIcon icon = new ABmapIcon(ProjectDb.Picture(Color.Red), "a.png");
        db.insertMapIcon(icon);
        icon.name = "b.png";
        // The stored picture is expected to be replaced as well: Picture makes 8 by 6 bitmaps, and
        // the reload expects a width of 4.
        icon.icon = new Bitmap(4, 4);
        db.updateMapIcon(icon);
        ABMap map = new ABMap(0, "Floor", new ABmapBackground(ProjectDb.Picture(Color.Blue), "floor.jpg"), new List<ABMapCommand>(), new List<ABMapLabel>());
        db.insertMap(map);
        map.name = "First floor";
        db.updateMap(map);
        ABMapLabel label = new ABMapLabel(0, 1, 10, new Point(1, 2), "Hello", false);
        db.insertMapLabel(label, map.id, 1, 1);
        label.text = "Bye";
        db.updateMapLabel(label, map.id, 1, 1);
        // The map command refers to the icon and command objects. After the reload, its command's
        // device and its on-icon are expected to carry the updated names "Blind" and "b.png".
        ABMapCommand mapCommand = new ABMapCommand(0, "Blind", icon, icon, icon, command, new Point(3, 4));
        db.insertMapCommand(mapCommand, map.id, 1, 1);
        mapCommand.coordinates = new Point(7, 8);
        // Only the position is written by this call, and the reload expects (7, 8).
        db.updateMapCommandPosition(mapCommand, 1, 1);

        ABTimeSlot slot = new ABTimeSlot(0, 0x7F, 0x0FFF, 8, 12, 0, 0, "Day");
        db.insertTimeSlot(slot);
        slot.endHour = 18;
        db.updateTimeSlot(slot);
        // The condition holds slot.id, which insertTimeSlot has just set, and the action holds
        // blind.id, so both inserts have to come first.
        ABLogicsConditional condition = new ABLogicsConditional(ABLogicsDeviceType.TIMESLOT, slot.id, ABLogicsConditionalType.IN_TIME_SLOT, 0, ABLogicalOperators.AND, false, 0);
        ABLogicsConditionalsGroup group = new ABLogicsConditionalsGroup(0, ABLogicalOperators.AND, false, new List<ABLogicsConditional> { condition }, "G");
        ABLogicsAction action = new ABLogicsAction(ABLogicsDeviceType.SHUTTER, blind.id, ABLogicsActionType.MOVE_UP, -1, 0);
        ABLogicsRule rule = new ABLogicsRule(0, "R", new List<ABLogicsConditionalsGroup> { group }, new List<ABLogicsAction> { action });
        db.insertLogicRule(rule);
        rule.name = "Daytime";
        db.updateLogicRule(rule);
        group.name = "by day";
        condition.not = true;
        // The group name and the condition's not flag change after updateLogicRule ran. The reload
        // sees "by day" and true only if this call writes the group together with its conditions.
        db.updateConditionalsGroup(group, rule.id, 0);
        action.type = ABLogicsActionType.MOVE_DOWN;
        db.updateAction(action, rule.id, 0);
        scheduledTask task = new scheduledTask(0x0FFF, 6, 0, 0x7F, scene.id);
        db.insertScheduledTask(task);
        task.hour = 7;
        db.updateScheduledTask(task);

        ReadAsLoadDBDoes(db);
        // Devices come back in insertion order: index 0 is the lamp and index 2 the scenario.
        Assert.Equal(("Desk lamp", 6, 2), (Plant.devices[0].name, (int)((ABDevice)Plant.devices[0]).address, (int)((ABDevice)Plant.devices[0]).subbranch));
        Assert.Equal((42, 3), ((int)((ABScenario)Plant.devices[2]).lightCommand, (int)((ABScenario)Plant.devices[2]).lightSubBranch));
        Assert.Equal(("Blind", ABCommandType.SHUTTER), (Plant.commands.Single().device.name, Plant.commands.Single().commandType));
        Assert.Equal(("b.png", 4), (Plant.icons.Single().name, Plant.icons.Single().icon.Width));
        // getMapsList returns each map with its labels and commands attached, so the label and map
        // command edits are checked through the map.
        ABMap savedMap = db.getMapsList().Single();
        Assert.Equal(("First floor", "Bye"), (savedMap.name, savedMap.labels.Single().text));
        Assert.Equal((new Point(7, 8), "Blind", "b.png"), (savedMap.commands.Single().coordinates, savedMap.commands.Single().command.device.name, savedMap.commands.Single().onIcon.name));
        Assert.Equal(18, db.getTimeSlotsList().Single().endHour);
        ABLogicsRule savedRule = db.getLogicsRule(rule.id);
        Assert.Equal(("Daytime", "by day", true, slot.id), (savedRule.name, savedRule.conditionals.Single().name, savedRule.conditionals.Single().conditionals.Single().not, savedRule.conditionals.Single().conditionals.Single().devId));
        Assert.Equal((ABLogicsActionType.MOVE_DOWN, blind.id), (savedRule.actions.Single().type, savedRule.actions.Single().devId));
        Assert.Equal((7, scene.id), (db.getScheduledTasksList().Single().hour, db.getScheduledTasksList().Single().scenarioId));

        // The deletes go from rows that refer to others (label, map command, rule) toward what
        // they refer to. The lamp goes last, after its command was moved to the blind.
        db.deleteMapLabel(label.id);
        db.deleteMapCommand(mapCommand.id);
        db.deleteMap(map.id);
        db.deleteMapIcon(icon.id);
        db.deleteCommand(command.id);
        // deleteLogicsRule takes the whole rule. The checks below expect its group, its conditions
        // and its actions to be gone as well.
        db.deleteLogicsRule(rule);
        db.deleteTimeSlot(slot.id);
        db.deleteScheduledTask(task.id);
        db.deleteDevice(lamp.id);

        ReadAsLoadDBDoes(db);
        // The lamp is the only device deleted, and the remaining two keep their insertion order.
        Assert.Equal(new[] { "Blind", "Scene" }, Plant.devices.Select(x => x.name));
        Assert.Empty(Plant.commands);
        Assert.Empty(Plant.icons);
        Assert.Empty(db.getMapsList());
        // The map's id is still held after its deletion, so its label and command lists can be
        // queried, and both are expected empty.
        Assert.Empty(db.getMapLabelsList(map.id));
        Assert.Empty(db.getMapCommandsList(map.id));
        Assert.Empty(db.getLogicsRules());
        Assert.Null(db.getConditionalsGroupById(group.id));
        Assert.Empty(db.getConditionalsList(group.id));
        Assert.Empty(db.getActionsList(rule.id));
        Assert.Empty(db.getTimeSlotsList());
        Assert.Empty(db.getScheduledTasksList());
    }

    // The getters resolve devices, commands and icons through Plant, which LoadDB fills in this order.
    static void ReadAsLoadDBDoes(DBInterface db)
    {
        Plant.icons = db.getMapIconsList();
        Plant.devices = db.getDevicesList();
        Plant.commands = db.getCommandsList();
    }

    [Fact]
    public void UpdatedIrCommandKeepsZoneAndSlot()
    {
        // Zone and slot start at 1 and 2 and are replaced by 3 and 4 through a new object with the
        // same id. The full LoadDB must then return an ABIRTCommand, not a plain ABCommand,
        // holding the new values.
        string path = ProjectDb.ExtractEmpty();
        using (DBInterface db = new DBInterface(path))
        {
            ABIRT tv = new ABIRT("TV", 9, 0, 0, 0);
            db.insertDevice(tv, 9, 0, 0, 0, -1);
            ABIRTCommand command = new ABIRTCommand(tv, 0, 1, 2);
            db.insertCommand(command);
            db.updateCommand(new ABIRTCommand(tv, command.id, 3, 4));
        }

        Assert.True(DB2XML.LoadDB(path));
        ABIRTCommand saved = Assert.IsType<ABIRTCommand>(Plant.commands.Single());
        Assert.Equal((3, 4), ((int)saved.zone, (int)saved.slot));
        // saveMainXml is also expected to complete with this IR command loaded.
        DB2XML.saveMainXml(ProjectDb.NewFolder());
        DB2XML.disconnectDB();
    }

    [Fact]
    public void UpdatedChronoSetReadsBackWhenTheProviderBindsUInt32AsInt64()
    {
        // The variable is set before any connection opens and cleared in finally, so only
        // connections created in this test get the BindUInt32AsInt64 default flag. 0xAAAA5555 is
        // 2863289685, above int.MaxValue (2147483647), so it does not fit a signed 32-bit integer.
        System.Environment.SetEnvironmentVariable("DefaultFlags_SQLiteConnection", "BindUInt32AsInt64");
        try
        {
            ProjectDb p = ProjectDb.Small();
            // Season 0 is the summer set. ProjectDb.Small stored it with T1 180 and first value
            // 0x00FF00FF, and this update writes T1 190 and 0xAAAA5555.
            using (DBInterface db = new DBInterface(p.Path))
                Assert.Equal(0, db.updateChronoSet(p.Thermostat.id, ProjectDb.ChronoSet(190, 0xAAAA5555), 0));

            Assert.True(DB2XML.LoadDB(p.Path));
            ThermoChronoSet saved = Plant.devices.OfType<ABThermostat>().Single().chronoSetSummer;
            DB2XML.disconnectDB();
            // setTemp[0][0] is the first value of the first row, which is the monday argument of
            // ProjectDb.ChronoSet.
            Assert.Equal((190, 0xAAAA5555u), ((int)saved.T1, saved.setTemp[0][0]));
        }
        finally { System.Environment.SetEnvironmentVariable("DefaultFlags_SQLiteConnection", null); }
    }

    [Fact]
    public void CameraListReadsCamerasWithTheirDevices()
    {
        using DBInterface db = new DBInterface(ProjectDb.ExtractEmpty());
        // The lamp takes the first device row, so the camera's id is not the first one. The check
        // that listed.id equals cam.id therefore shows the camera was matched with its own device.
        db.insertDevice(new ABsimpleLightingDevice("Lamp", 5, 0, 0, 0), 5, 0, 0, 0, 0);
        ABIPCamera cam = new ABIPCamera("Gate", "axis", System.Net.IPAddress.Loopback, 8081, 81, "u", "p", ABDeviceFamily.IP_CAMERA, "/m", "/j", "/a", "/b");
        db.insertDevice(cam, 0, 0, 0, 0, -1);
        // insertIPCamera comes after insertDevice, which gives the camera its id.
        db.insertIPCamera(cam);

        ABIPCamera listed = db.getIpCamerasList().Single();

        Assert.Equal((cam.id, "Gate", 8081, 81), (listed.id, listed.name, listed.port, listed.internalPort));
    }

    [Fact]
    public void ColumnCheckAnswersForEmptyTables()
    {
        using DBInterface db = new DBInterface(ProjectDb.ExtractEmpty());

        // On the empty template, a found column or table gives 0 and a missing one gives -1.
        Assert.Equal(0, db.checkIfColumnExists("devices", "name"));
        Assert.Equal(-1, db.checkIfColumnExists("devices", "colour"));
        Assert.Equal(0, db.checkIfTableExists("devices"));
        Assert.Equal(-1, db.checkIfTableExists("rooms"));
    }
}
