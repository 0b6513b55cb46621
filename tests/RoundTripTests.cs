/*
 * Checks that a project database survives an export to an XML folder and an import back into a new
 * database. Describe loads a database through DB2XML, flattens the static Plant model into sorted
 * text lines and disconnects, so two databases compare as two string lists. ExportImport chains
 * LoadDB, ExportAll, disconnectDB, an optional edit of the folder, then XML2DB.loadXmlConf and
 * saveDB, and returns the new file's path. Every step works on shared static state, so each load
 * is closed with disconnectDB before the next one starts.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using db2xml2db;
using Xunit;

public class RoundTripTests
{
    /// <summary>
    /// Parameters read by name into the description, so a value the round trip changes shows up as
    /// a differing parameter line.
    /// </summary>
    static readonly string[] ParameterNames = { "comport", "useAntiTheft", "antiTheftPort", "projectName", "useAudio", "audioIP", "audioPort", "audioType",
        "audioAreas", "expNum", "antiTheftIP", "antiTheftPWD", "enableCallingSystem", "callingSystemGeneralAlarmAddress", "callingSystemTSAlarmAddress",
        "emails", "modbusIp", "modbusPort", "modbusSeasons", "modbusReadAddress", "modbusWriteAddress", "useModbus", "slaveaddress", "latitude",
        "longitude", "astroWatchEnabled" };

    // Loads a project DB and lists its content by names, leaving out what the round trip changes by design:
    // ids, line and branch (saved as 0), startingValue of lights/dimmers/outlets, map viewOrder values.
    static List<string> Describe(string path)
    {
        // LoadDB fills the static Plant collections that everything below reads, and the assertion
        // stops the test on a failed load.
        Assert.True(DB2XML.LoadDB(path));
        List<string> d = new List<string>();
        // Devices are referred to by name because ids change in the round trip. An id with no
        // device prints as #id, for example #7, so an unresolved reference still compares.
        string Name(int id) => Plant.devices.FirstOrDefault(x => x.id == id)?.name ?? "#" + id;
        string Chrono(ThermoChronoSet c) => c.T1 + "/" + c.T2 + "/" + c.T3 + ":" + string.Join(",", c.setTemp.SelectMany(x => x));
        // Map label texts of the form 0000_<device id>_<rest> or 0001_<map command id>_<rest>
        // embed ids. This swaps the id for a name, so 0000_12_x becomes 0000_Lamp_x when device 12
        // is named Lamp, and other texts stay unchanged.
        string Label(string text)
        {
            string[] t = text.Split('_');
            if (t[0] == "0000") return "0000_" + Name(int.Parse(t[1])) + "_" + t[2];
            if (t[0] == "0001") return "0001_" + Plant.mapcommands.First(x => x.id == int.Parse(t[1])).name + "_" + t[2];
            return text;
        }

        // Sorting by name makes the list independent of load order and of the newly assigned ids.
        foreach (Device dev in Plant.devices.OrderBy(x => x.name))
        {
            string s = "device " + dev.name + " " + dev.family;
            if (dev is ABDevice a) s += " address=" + a.address + " subbranch=" + a.subbranch;
            // A MAP_LINK reference is a map id, so it prints that map's name; any other reference
            // prints as a number.
            if (dev is NoDevice n) s += " ref=" + (dev.family == ABDeviceFamily.MAP_LINK ? Plant.maps.First(m => m.id == n.referenceInt).name : n.referenceInt.ToString());
            if (dev is ABThermostat t) s += " " + Chrono(t.chronoSetSummer) + " " + Chrono(t.chronoSetWinter) + " season=" + t.curSeason + " manual=" + t.isManual + " set=" + t.curSet
                + " params=" + t.parameters.hysteresis + "," + t.parameters.delta + "," + t.parameters.antifrost + "," + t.parameters.boundabirt + "," + t.parameters.boundmodbus + "," + t.parameters.managedSeasons;
            if (dev is ABIPCamera c) s += " " + string.Join(",", c.type, c.ip, c.port, c.internalPort, c.username, c.password, c.uri, c.urijpeg, c.aActUri, c.bActUri);
            if (dev is ABManagedPowerDevice o) s += " priority=" + o.offPriority;
            if (dev is ABIRT ir) s += " slots=" + string.Join(",", ir.savedslots.Select(x => x.zone + "/" + x.slot + "/" + x.description));
            if (dev is ABAnalogInput an) s += " " + string.Join(",", an.unit, an.min, an.max, an.lux, Name(an.luxActuatorId), an.luxSetPoint, an.luxHysteresis);
            if (dev is HTTPCommand h) s += " " + string.Join(",", h.uri, h.username, h.password, h.openOnBrowser);
            if (dev is ABTechAlarm ta) s += " callingsystem=" + ta._bSistemaChiamata;
            if (dev is ABEconomizer e) s += " " + string.Join(",", e.parameters.counter1Mult, e.parameters.counter2Mult, e.parameters.counter3Mult, e.parameters.counter4Mult,
                e.parameters.energyMult, e.parameters.powerMult, e.parameters.counter1EuroCost, e.parameters.counter2EuroCost, e.parameters.counter3EuroCost,
                e.parameters.counter4EuroCost, e.parameters.powerEuroCost, e.parameters.scaleMax, e.parameters.scaleMinWarning);
            // Scenario steps are ordered by their order field and name their target device, so
            // steps stored in another sequence still compare equal.
            if (dev is ABScenario sc) s += " trigger=" + sc.lightCommand + "/" + sc.lightSubBranch + " commands=" + string.Join(";", sc.commands.OrderBy(x => x.order)
                .Select(x => Name(x.deviceId) + "," + x.commandFunction + "," + x.timeDelay + "," + x.refvalue + "," + x.order));
            d.Add(s);
        }
        foreach (ABCommand com in Plant.commands.OrderBy(x => x.device.name))
            d.Add("command " + com.device.name + " " + com.commandType + (com is ABIRTCommand irc ? " " + irc.zone + "/" + irc.slot : ""));
        foreach (ABmapIcon icon in Plant.icons) d.Add("icon " + icon.name + " " + icon.icon.Width + "x" + icon.icon.Height);
        // Maps are listed by viewOrder, so their sequence counts even though the viewOrder numbers
        // themselves are left out.
        foreach (ABMap map in Plant.maps.OrderBy(x => x.viewOrder))
        {
            d.Add("map " + map.name + " " + map.background.name + " " + map.background.image.Width + "x" + map.background.image.Height);
            foreach (ABMapCommand mc in map.commands)
                d.Add("  command " + mc.name + " " + mc.command.device.name + " " + mc.command.commandType + " " + mc.coordinates + " icons="
                    + string.Join(",", new[] { mc.onIcon, mc.offIcon, mc.defaultIcon, mc.upRunIcon, mc.downRunIcon, mc.upIcon, mc.downIcon, mc.halfwayIcon }.Select(x => x?.name)));
            // Labels are sorted by their name-resolved text, so they compare whatever order they
            // are stored in.
            foreach (ABMapLabel l in map.labels.OrderBy(x => Label(x.text)))
                d.Add("  label " + Label(l.text) + " " + l.color + " " + l.size + " " + l.coordinates + " " + l.bold);
        }
        foreach (ABLogicsRule rule in Plant.rules)
        {
            d.Add("rule " + rule.name);
            foreach (ABLogicsConditionalsGroup g in rule.conditionals)
            {
                d.Add("  group " + g.name + " " + g.logicalOperator + " " + g.not);
                // A time-slot condition names its slot and a burglar-area condition keeps its raw
                // number. Any other condition names its device.
                foreach (ABLogicsConditional c in g.conditionals)
                    d.Add("    if " + c.devType + " " + (c.devType == ABLogicsDeviceType.TIMESLOT ? Plant.timeSlots.First(x => x.id == c.devId).name
                        : c.devType == ABLogicsDeviceType.BURGLAR_AREA ? c.devId.ToString() : Name(c.devId)) + " " + c.type + " " + c.val + " " + c.logicalOperator + " " + c.not);
            }
            foreach (ABLogicsAction a in rule.actions) d.Add("  do " + a.devType + " " + Name(a.devId) + " " + a.type + " " + a.val);
        }
        foreach (ABTimeSlot ts in Plant.timeSlots) d.Add("slot " + string.Join(",", ts.name, ts.weekbmp, ts.monthsBmp, ts.startHour, ts.startMinute, ts.endHour, ts.endMinute));
        foreach (scheduledTask task in Plant.scheduler.tasks.OrderBy(x => Name(x.scenarioId))) d.Add("task " + string.Join(",", Name(task.scenarioId), task.monthsBmp, task.weekBmp, task.hour, task.minute));
        foreach (ttZone z in Plant.interfaccia.getZonesList()) d.Add("zone " + z.progNumber + " " + z.name + " " + z.enabled);
        foreach (ttObject src in Plant.interfaccia.getSourcesList()) d.Add("source " + src.progNumber + " " + src.name);
        foreach (string name in ParameterNames) d.Add("parameter " + name + "=" + Plant.interfaccia.getParameter(name));
        // Disconnects before returning, so the next load in the test starts on its own.
        DB2XML.disconnectDB();
        return d;
    }

    static string ExportImport(string path, System.Action<string> edit = null)
    {
        // Each call writes to a fresh folder and a fresh back.db, so the source database is only
        // read.
        string dir = ProjectDb.NewFolder();
        Assert.True(DB2XML.LoadDB(path));
        ProjectDb.ExportAll(dir);
        DB2XML.disconnectDB();
        // The edit hook runs between export and import and changes the XML files before they are
        // read back.
        edit?.Invoke(dir);
        string back = Path.Combine(ProjectDb.NewFolder(), "back.db");
        XML2DB.loadXmlConf(dir);
        XML2DB.saveDB(back);
        return back;
    }

    /// <summary>
    /// Compares the full description before and after a round trip and checks that a scenario
    /// trigger survives by value. It then repeats the round trip with reordered XML lists and
    /// useAudio given as True, and expects the same description.
    /// </summary>
    [Fact]
    public void ExportedProjectImportsIntoAnEqualDb()
    {
        ProjectDb p = ProjectDb.Full();
        List<string> before = Describe(p.Path);

        List<string> after = Describe(ExportImport(p.Path));

        Assert.Equal(before, after);
        Assert.Contains(after, x => x.StartsWith("device Good night SCENARIO trigger=41/2 "));
        Assert.Equal(before, Describe(ExportImport(p.Path, ReverseListsAndSayAudioTrue)));
    }

    // A gateway's folder may list its devices out of id order and its rules' parts out of evaluation order,
    // and give useAudio as a boolean word.
    static void ReverseListsAndSayAudioTrue(string dir)
    {
        string file = Path.Combine(dir, "configuration.xml");
        XmlDocument doc = new XmlDocument();
        doc.Load(file);
        // ChildNodes is copied to a list first because moving nodes changes the live list.
        // Prepending each item in turn reverses the order: a,b,c becomes b,a,c, then c,b,a.
        foreach (string list in new[] { "//devices", "//logicsConditionalsGroups", "//logicsConditionals", "//logicsActions" })
            foreach (XmlNode item in doc.SelectSingleNode(list).ChildNodes.Cast<XmlNode>().ToList()) item.ParentNode.PrependChild(item);
        // Replaces the stored useAudio value with the word True. The equality assertion expects
        // the imported value to read back as in the original database.
        doc.SelectSingleNode("//parameter[name='useAudio']/val").InnerText = "True";
        doc.Save(file);
    }

    /// <summary>
    /// Writes 2 into modbusSeasons of the small database and round trips it. The test expects that
    /// digit to be kept while useModbus reads False.
    /// </summary>
    [Fact]
    public void ModbusOffKeepsTheSeasonsDigit()
    {
        ProjectDb p = ProjectDb.Small();
        // The using block disposes the DBInterface before ExportImport opens the same file.
        using (DBInterface db = new DBInterface(p.Path)) db.updateParameter("modbusSeasons", "2");

        string back = ExportImport(p.Path);

        using (DBInterface db = new DBInterface(back))
            Assert.Equal(("2", "False"), (db.getParameter("modbusSeasons"), db.getParameter("useModbus")));
    }

    /// <summary>
    /// Writes the main XML twice into one folder and expects the Kitchen label's fontSize to be 10
    /// after the second write.
    /// </summary>
    [Fact]
    public void SavingMainXmlTwiceWritesTheSameLabelSize()
    {
        ProjectDb p = ProjectDb.Small();
        string dir = ProjectDb.NewFolder();
        Assert.True(DB2XML.LoadDB(p.Path));

        DB2XML.saveMainXml(dir);
        DB2XML.saveMainXml(dir);
        DB2XML.disconnectDB();

        Assert.Equal("10", ProjectDb.Xml(dir, "configuration.xml", "//mapLabel[labelText='Kitchen']/fontSize"));
    }
}
