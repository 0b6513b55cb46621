/*
 * Holds the whole project in memory as static fields shared by the entire process: parameters,
 * Modbus configuration, icons, maps, commands, devices, rules, zones, sources, the scheduler and
 * the database interface. Every list except timeSlots starts null and must be assigned before use.
 */
using System.Collections.Generic;
using System.Data.SQLite;

namespace db2xml2db
{
    /// <summary>
    /// controller centrale del sistema: contiene i dati di progetto
    /// </summary>
    public static class Plant
    {
        public static generalParameters parameters;
        public static ABModbusInterfaceConfig modbusConf;
        public static List<ABmapIcon> icons;
        public static List<ABMap> maps;
        public static List<ABCommand> commands;
        public static List<Device> devices;
        public static tasksScheduler scheduler;

        /// <summary>
        /// Builds a new list on each read by walking maps in order and appending each map's
        /// commands. It throws if maps is null, and adding to the returned list does not change any
        /// map.
        /// </summary>
        public static List<ABMapCommand> mapcommands
        {
            get
            {
                List<ABMapCommand> c = new List<ABMapCommand>();
                foreach (ABMap x in maps)
                {
                    foreach (ABMapCommand d in x.commands)
                    {
                        c.Add(d);
                    }
                }
                return c;
            }
        }

        public static List<ABLogicsRule> rules;
        public static List<ttZone> zones;
        public static List<ttObject> sources;

        public static DBInterface interfaccia;

        //Set che contiene le date e le fasce orarie calendario pianificatore
        public static List<ABTimeSlot> timeSlots = new List<ABTimeSlot>();
    }
}
