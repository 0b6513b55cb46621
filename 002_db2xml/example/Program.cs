/*
 * Command-line front end that either exports a project database to XML files in an existing
 * folder, or imports such a folder into a database file. Export loads the database into DB2XML
 * first, writes each XML section from that same loaded state, then disconnects. Import fills
 * XML2DB from the folder before saving. Exit code 0 means success, 1 a missing or unloadable
 * input, and 2 bad arguments.
 */
using System;
using System.IO;
using db2xml2db;

// The caller's part: export a project DB to the gateway's XML folder, or import such a folder into a new DB.
public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length == 3 && args[0] == "export")
        {
            if (!Directory.Exists(args[2])) { Console.WriteLine("folder not found: " + args[2]); return 1; }
            if (!File.Exists(args[1]) || !DB2XML.LoadDB(args[1])) { Console.WriteLine("cannot load project DB: " + args[1]); return 1; }
            DB2XML.saveMainXml(args[2]);
            DB2XML.saveThermostats(args[2]);
            DB2XML.saveHttpCommands(args[2]);
            DB2XML.saveModbusXml(args[2]);
            DB2XML.saveScenariosXml(args[2]);
            DB2XML.saveAbirtsXml(args[2]);
            DB2XML.saveAbanoXml(args[2]);
            DB2XML.saveEconomizerXml(args[2]);
            DB2XML.saveTasksXml(args[2]);
            DB2XML.disconnectDB();
            // Lists every file under the folder, so files that were already there are reported as
            // written too.
            foreach (string file in Directory.GetFiles(args[2], "*", SearchOption.AllDirectories))
                Console.WriteLine("wrote " + file);
            return 0;
        }
        if (args.Length == 3 && args[0] == "import")
        {
            if (!Directory.Exists(args[1])) { Console.WriteLine("folder not found: " + args[1]); return 1; }
            XML2DB.loadXmlConf(args[1]);
            XML2DB.saveDB(args[2]);
            Console.WriteLine("wrote " + args[2]);
            return 0;
        }
        Console.WriteLine("usage: export <project.db> <dir> | import <dir> <project.db>");
        return 2;
    }
}
