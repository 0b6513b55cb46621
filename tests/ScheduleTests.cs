/*
 * Unit tests for the time logic: thermostat chrono sets, forcing, scheduled tasks, time slots, the
 * task scheduler and the lookup of new-GUI background images. Day plans are arrays of 48 half-hour
 * entries. Day and month masks use one bit each: weekday bit 1 << DayOfWeek and month bit 1 <<
 * (Month - 1).
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using db2xml2db;
using Xunit;

public class ScheduleTests
{
    /// <summary>
    /// A fixed day at midnight. The chrono test builds only day index 0 and reads this day's times
    /// against it.
    /// </summary>
    static readonly DateTime Monday = new DateTime(2026, 12, 7);

    /// <summary>
    /// Returns a 48-entry day plan, one entry per half hour, with entries from through to - 1 set
    /// to set and the rest 0. For example, HalfHours(16, 20, 1) covers 08:00 to 10:00.
    /// </summary>
    static int[] HalfHours(int from, int to, int set)
    {
        int[] sets = new int[48];
        for (int i = from; i < to; i++) sets[i] = set;
        return sets;
    }

    /// <summary>
    /// Entries 0, 1 and 2 select T1, T2 and T3. Indices 16 to 19 give T2 from 08:00 until 10:00,
    /// index 40 gives T3 from 20:00 to 20:30, and an unbuilt next day falls back to T1. The next
    /// change is the start of the following block, and an empty chrono set has none.
    /// </summary>
    [Fact]
    public void ChronoSetGivesTheSetOfEachHalfHourAndTheNextChange()
    {
        ThermoChronoSet chrono = new ThermoChronoSet();
        int[] monday = HalfHours(16, 20, 1);
        monday[40] = 2;
        chrono.buildTodaySet(0, monday);

        Assert.Equal(chrono.T1, chrono.getCurrentSet(Monday.AddHours(7).AddMinutes(59)));
        Assert.Equal(chrono.T2, chrono.getCurrentSet(Monday.AddHours(8)));
        Assert.Equal(chrono.T2, chrono.getCurrentSet(Monday.AddHours(9).AddMinutes(45)));
        Assert.Equal(chrono.T1, chrono.getCurrentSet(Monday.AddHours(10)));
        Assert.Equal(chrono.T3, chrono.getCurrentSet(Monday.AddHours(20).AddMinutes(15)));
        Assert.Equal(chrono.T1, chrono.getCurrentSet(Monday.AddDays(1).AddHours(8)));
        Assert.Equal(Monday.AddHours(8), chrono.getNextChange(Monday.AddHours(7).AddMinutes(10)));
        Assert.Equal(Monday.AddHours(20), chrono.getNextChange(Monday.AddHours(10).AddMinutes(5)));
        Assert.Null(new ThermoChronoSet().getNextChange(Monday.AddHours(7)));
    }

    [Fact]
    public void ForcingFollowsTheSeasonsChronoSetAndUnforcingGoesBackToAuto()
    {
        ThermoChronoSet changing = new ThermoChronoSet();
        // Every day holds set 1 for its first 24 half hours and 0 after, so any time is within 12
        // hours of a change.
        for (int day = 0; day < 7; day++) changing.buildTodaySet(day, HalfHours(0, 24, 1));
        // Both thermostats get an empty first chrono set and the changing one second, and they
        // differ only in the argument after the tech params. The test expects the one given 1 to
        // follow the changing set.
        ABThermostat winter = new ABThermostat("T", 1, 200, new ThermoChronoSet(), changing, false, new ThermoTechParams(), 1, 0, 0, 0);
        ABThermostat summer = new ABThermostat("T", 1, 200, new ThermoChronoSet(), changing, false, new ThermoTechParams(), 0, 0, 0, 0);

        winter.setForced(230);
        summer.setForced(240);

        // Forcing is expected to last until the next chrono change, within 12 hours. The
        // thermostat whose active chrono set is empty turns manual instead.
        Assert.Equal((true, false, (short)230), (winter.isForced, winter.isManual, winter.curSet));
        Assert.InRange(winter.nextChange, DateTime.Now, DateTime.Now.AddHours(12));
        Assert.Equal((false, true, (short)240), (summer.isForced, summer.isManual, summer.curSet));
        winter.unForceToAuto();
        Assert.Equal((false, false), (winter.isForced, winter.isManual));

        // A thermostat that reports a temperature responds, even when the value is the one it sent last.
        winter.curTemp = 215;
        winter.responding = false;
        winter.curTemp = 215;
        Assert.True(winter.responding);
    }

    [Fact]
    public void TasksAndTimeSlotsRunOnTheirDaysMonthsAndHours()
    {
        DateTime now = DateTime.Now;
        byte today = (byte)(1 << (int)now.DayOfWeek);
        ushort thisMonth = (ushort)(1 << (now.Month - 1));

        Assert.True(new scheduledTask(thisMonth, 0, 0, today, 1).isExecutedToday());
        // 0x7F holds all seven day bits and 0x0FFF all twelve month bits, so clearing today's or
        // this month's bit leaves a mask that misses now.
        Assert.False(new scheduledTask(thisMonth, 0, 0, (byte)(0x7F & ~today), 1).isExecutedToday());
        Assert.False(new scheduledTask((ushort)(0x0FFF & ~thisMonth), 0, 0, today, 1).isExecutedToday());
        scheduledTask due = new scheduledTask(thisMonth, now.Hour, now.Minute, today, 1);
        // alreadyExecuted reports false the first time a due task is checked and true on the next
        // call.
        Assert.Equal((false, true), (due.alreadyExecuted(), due.alreadyExecuted()));

        Assert.True(new ABTimeSlot(1, today, thisMonth, 0, 23, 0, 59, "all day").isValidNow());
        Assert.False(new ABTimeSlot(1, (byte)(0x7F & ~today), thisMonth, 0, 23, 0, 59, "other days").isValidToday());
        // Picks an hour in the other half of the day, so the slot is valid today but not now.
        int otherHour = now.Hour < 12 ? 13 : 1;
        ABTimeSlot elsewhen = new ABTimeSlot(1, today, thisMonth, otherHour, otherHour + 1, 0, 0, "another hour");
        Assert.True(elsewhen.isValidToday());
        Assert.False(elsewhen.isValidNow());
    }

    [Fact]
    public void SchedulerFindsTasksByIdAndScenario()
    {
        // Three tasks with ids 1 to 3 at hours 7, 8 and 9, two of them for scenario 5. An unknown
        // id gives null, and the scenario lookup keeps list order.
        tasksScheduler scheduler = new tasksScheduler { tasks = new List<scheduledTask> {
            new scheduledTask(1, 0x0FFF, 7, 0, 0x7F, 5), new scheduledTask(2, 0x0FFF, 8, 0, 0x7F, 6), new scheduledTask(3, 0x0FFF, 9, 0, 0x7F, 5) } };

        Assert.Equal(8, scheduler.getTaskById(2).hour);
        Assert.Null(scheduler.getTaskById(4));
        Assert.Equal(new[] { 1, 3 }, scheduler.getTasksByScenarioId(5).ConvertAll(x => x.id));
    }

    [Fact]
    public void NewGuiBackgroundIsFoundByNamePrefixAndTheme()
    {
        Image kitchenTeal = ProjectDb.Picture(Color.Teal), kitchenGold = ProjectDb.Picture(Color.Gold), livingTeal = ProjectDb.Picture(Color.Teal);
        DB2XML.setNewGuiBackgroundsBlob(new List<DB2XML.NameImageBound> {
            new DB2XML.NameImageBound { virtualFileNameTeal = "living_teal.png", virtualFileNameGold = "living_gold.png", tealImage = livingTeal, goldImage = null },
            new DB2XML.NameImageBound { virtualFileNameTeal = "kitchen_teal.png", virtualFileNameGold = "kitchen_gold.png", tealImage = kitchenTeal, goldImage = kitchenGold } });

        // The test expects the image of the entry whose file name starts with the leading part of
        // the requested name, in the given theme. Unknown names or themes give null.
        Assert.Same(kitchenTeal, DB2XML.getNewGUIBackgroundImage("kitchen_3", "teal"));
        Assert.Same(kitchenGold, DB2XML.getNewGUIBackgroundImage("kitchen_3_small", "gold"));
        Assert.Same(livingTeal, DB2XML.getNewGUIBackgroundImage("living_1_small", "teal"));
        Assert.Null(DB2XML.getNewGUIBackgroundImage("garage_1", "teal"));
        Assert.Null(DB2XML.getNewGUIBackgroundImage("kitchen_3", "silver"));
    }
}
