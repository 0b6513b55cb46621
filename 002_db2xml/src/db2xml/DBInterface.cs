/*
 * Moves a home-automation configuration between SQLite tables and in-memory objects. Read methods
 * open or reuse one shared connection, run a parameterized query and build objects row by row.
 * Write methods bind an object's fields to an INSERT, UPDATE or DELETE. Each method that runs SQL
 * calls connect() first, so callers need not open the connection, and it stays open across calls
 * until disconnect() or Dispose(). Several readers call other readers while their own data reader
 * is still open, so nested queries share the connection: rules load their groups, and each group
 * loads its conditionals. Most methods report failure through return values: reads give null,
 * inserts give the new row id or -1, and updates and deletes give 0 or -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SQLite;
using System.Xml.Linq;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using System.Net;

namespace db2xml2db
{
    /// <summary>
    /// Holds one SQLiteConnection, built on first use by connect() and used by every query in the
    /// class. The path field is static, so every instance sees whatever path the last constructor
    /// stored. The connection string itself is kept per instance in connstring.
    /// </summary>
    public class DBInterface : IDisposable
    {
        /// <summary>
        /// The connection every command here runs on. It is null until connect() or reconnect()
        /// first builds it, and connect() swaps in a new object whenever isopen() reports the
        /// current one as not open.
        /// </summary>
        SQLiteConnection conn;
        /// <summary>
        /// Closes the connection through disconnect(), then disposes it. Every exception is
        /// swallowed, including the one raised when conn is still null because nothing was ever
        /// opened, so Dispose itself never throws.
        /// </summary>
        public void Dispose()
        {
            try
            {
                disconnect();
                conn.Dispose();
            }
            catch { }
        }


        /// <summary>
        /// Default points at a file in the working directory. The constructor replaces it, and
        /// connect() later appends MultipleActiveResultSets=True to whatever value it holds at that
        /// moment.
        /// </summary>
        public string connstring = "Data Source=belrelin.db;Version=3;";
        /// <summary>
        /// Static, so it is shared by all instances and overwritten by each constructor call.
        /// Connections are built from the per-instance connstring, never read back from this field.
        /// </summary>
        static string dbpath = "";
        /// <summary>
        /// Only stores the path and builds the connection string; no file is touched until
        /// connect() runs. Example: path home.db gives Data Source=home.db;Version=3;.
        /// </summary>
        public DBInterface(string path)
        {
            dbpath = path;
            connstring = "Data Source=" + dbpath + ";Version=3;";
            
        }
        /// <summary>
        /// True only when a connection object exists and reports ConnectionState.Open. A closed or
        /// broken connection counts as not open, which leads connect() to build a fresh one.
        /// </summary>
        public bool isopen()
        {
            if (conn != null && conn.State == System.Data.ConnectionState.Open)
                return true;
            return false;
        }
        /// <summary>
        /// Returns 0 when a usable connection exists and 1 on failure, unlike the data methods,
        /// which use -1. Every caller in this class only compares the result with 0.
        /// </summary>
        public int connect()
        {
            // connstring is public and can be set to null from outside. That case is reported as
            // failure without attempting to open anything.
            if (connstring == null)
                return 1;
            // An already open connection is reused as is, so nested readers calling connect()
            // again get the same connection and their commands share it.
            if (conn != null && isopen())
                return 0;
            try
            {
                // Adds the flag once and stores it back into connstring, so later calls and
                // reconnect() both use the extended string. Example: Data Source=a.db;Version=3;
                // becomes Data Source=a.db;Version=3;MultipleActiveResultSets=True;.
                if(!connstring.Contains("MultipleActiveResultSets=True")) {
                    if (connstring.EndsWith(";")) connstring += "MultipleActiveResultSets=True;";
                    else connstring += ";MultipleActiveResultSets=True;";
                }
                // Any earlier connection object that is not open is replaced by this new one.
                conn = new SQLiteConnection(connstring);
                conn.Open();
                return 0;
            }
            catch
            {
                // Any exception from building or opening the connection is swallowed; only the
                // return value 1 tells the caller.
                return 1;
            }
        }
        /// <summary>
        /// Unlike connect(), this always drops the current connection and opens a new one, even
        /// when the old one was working. It does not add the MultipleActiveResultSets flag itself;
        /// it uses connstring as it currently stands. Returns 0 on success and 1 on failure.
        /// </summary>
        public int reconnect()
        {
            // Only an open connection is closed before the field is replaced by the new object.
            if (isopen()) conn.Close();
            conn = new SQLiteConnection(connstring);
            try
            {

                conn.Open();
                return 0;
            }
            catch
            {
                return 1;
            }
        }
        /// <summary>
        /// Returns 0 without touching anything when the connection is not open. After a successful
        /// close the object is disposed, so the next connect() sees isopen() false and builds a new
        /// connection.
        /// </summary>
        public int disconnect()
        {
            if (!isopen())
                return 0;
            try
            {
                conn.Close();
                conn.Dispose();
                return 0;
            }
            catch
            {
                return 1;
            }
        }
        string getnameByDayNumber(int num){
            string s="";
            switch (num)
            {
                case 0:
                    s = "mon";
                    break;
                case 1:
                    s = "tue";
                    break;
                case 2:
                    s = "wed";
                    break;
                case 3:
                    s = "thu";
                    break;
                case 4:
                    s = "fri";
                    break;
                case 5:
                    s = "sat";
                    break;
                case 6:
                    s = "sun";
                    break;
            }
            return s;
        }

        /// <summary>
        /// Makes a table or column name fit for SQL text, where parameters cannot stand in for
        /// identifiers. It wraps the name in backticks and doubles any backtick inside, and null
        /// becomes an empty quoted name. Example: my`table becomes `my``table`.
        /// </summary>
        private static string quoteIdentifier(string name)
        {
            return "`" + (name ?? "").Replace("`", "``") + "`";
        }

        #region set

        #region ABirt
        /// <summary>
        /// Reads every saved memory slot of one IR transmitter device. Returns null both on
        /// connection or query errors and when the device has no rows. getAbirt handles the no-rows
        /// case differently and returns an empty list.
        /// </summary>
        public List<SimpleMemorySlot> getABirtSlots(int devid){
            if(connect()==0){
                SQLiteCommand comm = new SQLiteCommand("Select ABIRTs.* from ABIRTs where ABIRTs.deviceId=@id",conn);
                comm.Parameters.Add(new SQLiteParameter("@id", devid));
                try
                {
                    SQLiteDataReader dr = comm.ExecuteReader();
                    if (dr != null && !dr.IsClosed && dr.HasRows)
                    {
                        List<SimpleMemorySlot> commands = new List<SimpleMemorySlot>();
                        while (dr.Read())
                        {
                            SimpleMemorySlot com = new SimpleMemorySlot();
                            // zone and slot are narrowed with Convert.ToByte, so a stored value
                            // outside 0..255 throws, and the catch turns the whole call into null.
                            com.zone =Convert.ToByte( dr["zone"]);
                            com.slot= Convert.ToByte(dr["slot"]);
                            com.description = Convert.ToString(dr["description"]);
                            
                            commands.Add(com);
                        }
                        return commands;
                    }
                    else
                    {
                        if (!dr.IsClosed) dr.Close();
                        return null;
                    }
                }
                catch
                {
                    return null;
                }
            }
            else return null;
        }
        #endregion

        #region scheduler
        /// <summary>
        /// Loads every scheduler task. An empty table gives an empty list and errors give null. The
        /// constructor takes the columns in the order id, monthsBmp, hour, minute, daysBmp,
        /// scenarioId, which differs from the column order in insertScheduledTask; keep both sides
        /// in step when either changes.
        /// </summary>
        public List<scheduledTask> getScheduledTasksList()
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Select * from schedulerTasks", conn);
                try
                {
                    SQLiteDataReader dr = comm.ExecuteReader();
                    if (dr != null && !dr.IsClosed && dr.HasRows)
                    {
                        List<scheduledTask> Tasks = new List<scheduledTask>();
                        while (dr.Read())
                        {
                            // monthsBmp is read as UInt16 and daysBmp as a byte. A stored bitmap
                            // wider than those types throws, and the catch returns null for the
                            // whole list.
                            scheduledTask tas = new scheduledTask(Convert.ToInt32(dr["id"]), Convert.ToUInt16(dr["monthsBmp"]), Convert.ToInt32(dr["hour"]), Convert.ToInt32(dr["minute"]), Convert.ToByte(dr["daysBmp"]), Convert.ToInt32(dr["scenarioId"]));
                            
                            Tasks.Add(tas);
                        }
                        return Tasks;

                    }
                    else
                    {
                        if (!dr.IsClosed) dr.Close();
                        return new List<scheduledTask>();
                    }
                }
                catch
                {
                    return null;
                }
            }
            else return null;
        }
        #endregion

        #region scenarios
        /// <summary>
        /// Removes every scenario step that targets the given device, across all scenarios, matched
        /// on deviceItemId rather than on the step id.
        /// </summary>
        public int deleteScenarioCommandByDevId(int id)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("delete from scenarios where deviceItemId=@id;", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", id));
                try
                {
                    // The affected-row count from ExecuteNonQuery is discarded, here and in every
                    // other update and delete, so 0 means only that the statement ran, even if no
                    // row matched.
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }
        /// <summary>
        /// Deletes one scheduler task by its own id. deleteScheduledTasksByScenarioId instead
        /// removes all tasks that start a given scenario.
        /// </summary>
        public int deleteScheduledTask(int id)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("delete from schedulerTasks where id=@id;", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", id));
                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }
        /// <summary>
        /// Deletes one scenario step by its row id. deleteScenarioCommands and deleteScenario
        /// instead clear every step of a scenario number.
        /// </summary>
        public int deleteScenarioCommand(int id)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("delete from scenarios where id=@id;", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", id));
                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }
        #endregion

        #region timeslots
        /// <summary>
        /// Deletes one time slot by id. Returns -1 only when connecting or executing fails.
        /// </summary>
        public int deleteTimeSlot(int id)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("delete from timeSlots where id=@id;", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", id));
                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }
        #endregion

        #region chrono
        public int insertChronoSet(int idTermos, ThermoChronoSet set, short season)
        {
            if (connect() == 0)
            {
                // Columns T1..T3 take set.T1..T3 directly; the 21 day columns are bound in the
                // loop below.
                SQLiteCommand comm = new SQLiteCommand("insert into chronoSets (T1, T2, T3, mon1, mon2, mon3, tue1, tue2, tue3, wed1, wed2, wed3, thu1, thu2, thu3, fri1, fri2, fri3, sat1, sat2, sat3, sun1, sun2, sun3, thermostatId, season) Values(@T1, @T2, @T3, @mon1, @mon2, @mon3, @tue1, @tue2, @tue3, @wed1, @wed2, @wed3, @thu1, @thu2, @thu3, @fri1, @fri2, @fri3, @sat1, @sat2, @sat3, @sun1, @sun2, @sun3, @id, @season);", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", idTermos));
                comm.Parameters.Add(new SQLiteParameter("@season", season));
                comm.Parameters.Add(new SQLiteParameter("@T1", set.T1));
                comm.Parameters.Add(new SQLiteParameter("@T2", set.T2));
                comm.Parameters.Add(new SQLiteParameter("@T3", set.T3));
                // set.setTemp must hold at least seven arrays of at least three elements each. A
                // shorter list or array throws here, before the try, so the exception reaches the
                // caller instead of becoming -1.
                for (int x = 0; x < 7; x++)
                {
                    // Each uint is reinterpreted bit for bit as an int through its bytes, so
                    // values above int.MaxValue land in the column as negatives. Example:
                    // 0xFFFFFFFF is stored as -1, and getThermosChronoSettings turns it back into
                    // 4294967295.
                    comm.Parameters.Add(new SQLiteParameter("@"+getnameByDayNumber(x) + "1", BitConverter.ToInt32(BitConverter.GetBytes(set.setTemp[x][0]), 0)));
                    comm.Parameters.Add(new SQLiteParameter("@" + getnameByDayNumber(x) + "2", BitConverter.ToInt32(BitConverter.GetBytes(set.setTemp[x][1]), 0)));
                    comm.Parameters.Add(new SQLiteParameter("@" + getnameByDayNumber(x) + "3", BitConverter.ToInt32(BitConverter.GetBytes(set.setTemp[x][2]), 0)));

                }
                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }
        /// <summary>
        /// Overwrites the program for one thermostat and season using the same encoding as
        /// insertChronoSet. If no row exists for that pair, nothing changes and 0 is still
        /// returned, so the row has to be inserted first.
        /// </summary>
        public int updateChronoSet(int idTermos, ThermoChronoSet set, short season)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("update chronoSets SET T1=@T1, T2=@T2, T3=@T3, mon1=@mon1, mon2=@mon2, mon3=@mon3, tue1=@tue1, tue2=@tue2, tue3=@tue3, wed1=@wed1, wed2=@wed2, wed3=@wed3, thu1=@thu1, thu2=@thu2, thu3=@thu3, fri1=@fri1, fri2=@fri2, fri3=@fri3, sat1=@sat1, sat2=@sat2, sat3=@sat3, sun1=@sun1, sun2=@sun2, sun3=@sun3 where thermostatId=@id AND season=@season;", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", idTermos));
                comm.Parameters.Add(new SQLiteParameter("@season", season));
                comm.Parameters.Add(new SQLiteParameter("@T1", set.T1));
                comm.Parameters.Add(new SQLiteParameter("@T2", set.T2));
                comm.Parameters.Add(new SQLiteParameter("@T3", set.T3));
                // Same seven-day loop and bit reinterpretation as insertChronoSet. It also runs
                // before the try, so a malformed setTemp throws to the caller.
                for (int x = 0; x < 7; x++)
                {
                    comm.Parameters.Add(new SQLiteParameter("@" + getnameByDayNumber(x) + "1", BitConverter.ToInt32(BitConverter.GetBytes(set.setTemp[x][0]), 0)));
                    comm.Parameters.Add(new SQLiteParameter("@" + getnameByDayNumber(x) + "2", BitConverter.ToInt32(BitConverter.GetBytes(set.setTemp[x][1]), 0)));
                    comm.Parameters.Add(new SQLiteParameter("@" + getnameByDayNumber(x) + "3", BitConverter.ToInt32(BitConverter.GetBytes(set.setTemp[x][2]), 0)));

                }
                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }
        #endregion

        #region cameras
        /// <summary>
        /// Rewrites every stored camera field on the row whose deviceId equals camera.id. A
        /// camera's id is its device id, not an IPCameras row id.
        /// </summary>
        public int updateIPCamera(ABIPCamera camera)
        {

            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("update IPCameras set type=@type, IPAddress=@IPAddress, username=@username, password=@password, externalPort=@externalPort, internalPort=@internalPort, URI=@URI, URIJpeg=@URIJpeg, aActivationUri=@aActivationUri, bActivationUri=@bActivationUri where deviceId=@deviceId;", conn);
                comm.Parameters.Add(new SQLiteParameter("@type", camera.type));
                // The address is stored as text from IPAddress.ToString(), and the readers parse
                // it back with IPAddress.Parse. Because this runs before the try, a null camera.ip
                // throws to the caller.
                comm.Parameters.Add(new SQLiteParameter("@IPAddress", camera.ip.ToString()));
                comm.Parameters.Add(new SQLiteParameter("@deviceId", camera.id));
                comm.Parameters.Add(new SQLiteParameter("@username", camera.username));
                comm.Parameters.Add(new SQLiteParameter("@password", camera.password));
                comm.Parameters.Add(new SQLiteParameter("@externalPort", camera.port));
                comm.Parameters.Add(new SQLiteParameter("@internalPort", camera.internalPort));
                comm.Parameters.Add(new SQLiteParameter("@URI", camera.uri));
                comm.Parameters.Add(new SQLiteParameter("@URIJpeg", camera.urijpeg));
                comm.Parameters.Add(new SQLiteParameter("@aActivationUri", camera.aActUri));
                comm.Parameters.Add(new SQLiteParameter("@bActivationUri", camera.bActUri));

                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }
        /// <summary>
        /// Adds the camera row and, in the same command text, selects last_insert_rowid(). That
        /// value is the IPCameras row id, not the device id, and it is returned without being
        /// written into camera.
        /// </summary>
        public int insertIPCamera(ABIPCamera camera)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Insert into IPCameras (type, IPAddress, deviceId, username, password, externalPort, internalPort, URI, URIJpeg, aActivationUri, bActivationUri) VALUES (@type, @IPAddress, @deviceId, @username, @password, @externalPort, @internalPort,  @URI, @URIJpeg, @aActivationUri, @bActivationUri); Select last_insert_rowid();", conn);
                comm.Parameters.Add(new SQLiteParameter("@type", camera.type));
                comm.Parameters.Add(new SQLiteParameter("@IPAddress", camera.ip.ToString()));
                comm.Parameters.Add(new SQLiteParameter("@deviceId", camera.id));
                comm.Parameters.Add(new SQLiteParameter("@username", camera.username));
                comm.Parameters.Add(new SQLiteParameter("@password", camera.password));
                comm.Parameters.Add(new SQLiteParameter("@externalPort", camera.port));
                comm.Parameters.Add(new SQLiteParameter("@internalPort", camera.internalPort));
                comm.Parameters.Add(new SQLiteParameter("@URI", camera.uri));
                comm.Parameters.Add(new SQLiteParameter("@URIJpeg", camera.urijpeg));
                comm.Parameters.Add(new SQLiteParameter("@aActivationUri", camera.aActUri));
                comm.Parameters.Add(new SQLiteParameter("@bActivationUri", camera.bActUri));

                try
                {
                    // ExecuteScalar yields the value of the trailing SELECT last_insert_rowid(),
                    // converted to int. The same pattern backs every insert here that returns an
                    // id.
                    int res = (Convert.ToInt32(comm.ExecuteScalar()));
                    return res;
                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }
        #endregion

        #region power
        /// <summary>
        /// Changes only an outlet's priority, matched by device id. The device's offPriority field
        /// maps to the priority column.
        /// </summary>
        public int updatePowerOutlet(ABManagedPowerDevice dev)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("update managedPowerOutlets set priority=@priority where deviceId=@deviceId;", conn);
                comm.Parameters.Add(new SQLiteParameter("@priority", dev.offPriority));
                comm.Parameters.Add(new SQLiteParameter("@deviceId", dev.id));

                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }
        /// <summary>
        /// Creates the priority row that getOutletPriority reads when getDevicesList builds a
        /// managed outlet. Returns the new row id or -1.
        /// </summary>
        public int insertPowerOutlet(ABManagedPowerDevice dev)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Insert into managedPowerOutlets (priority, deviceId) VALUES (@priority, @deviceId); Select last_insert_rowid();", conn);
                comm.Parameters.Add(new SQLiteParameter("@priority", dev.offPriority));
                comm.Parameters.Add(new SQLiteParameter("@deviceId", dev.id));

                try
                {
                    int res = (Convert.ToInt32(comm.ExecuteScalar()));
                    return res;
                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }
        #endregion

        #region scenarios
        /// <summary>
        /// Adds one step to the scenario given by scenarioId, which is stored in scenarioNumber.
        /// The new row id is written back into cmd.id so a later updateScenarioCommad can target
        /// it. The order column is bracketed because ORDER is an SQL keyword.
        /// </summary>
        public int InsertScenarioCommand(scenarioCommand cmd, int scenarioId)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Insert into scenarios (scenarioNumber, deviceItemId, scenarioCommandFunction, timeDelay, referenceValue, [order]) VALUES (@scenarioNumber, @deviceItemId, @scenarioCommandFunction, @timeDelay, @referenceValue, @order); Select last_insert_rowid();", conn);
                comm.Parameters.Add(new SQLiteParameter("@scenarioNumber", scenarioId));
                comm.Parameters.Add(new SQLiteParameter("@deviceItemId", cmd.deviceId));
                comm.Parameters.Add(new SQLiteParameter("@scenarioCommandFunction", cmd.commandFunction));
                comm.Parameters.Add(new SQLiteParameter("@timeDelay", cmd.timeDelay));
                comm.Parameters.Add(new SQLiteParameter("@referenceValue", cmd.refvalue));
                comm.Parameters.Add(new SQLiteParameter("@order", cmd.order));

                try
                {
                    int res = (Convert.ToInt32(comm.ExecuteScalar()));
                    // cmd.id changes only on success; on failure it keeps its previous value.
                    cmd.id = res;
                    return res;
                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }
        /// <summary>
        /// Removes every step of one scenario number. It runs the same statement as deleteScenario.
        /// </summary>
        public int deleteScenarioCommands(int idScenario)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("delete from scenarios where scenarioNumber=@id;", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", idScenario));
                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }
        #endregion

        #region Economizer
        /// <summary>
        /// Saves economizer multipliers and costs as scaled integers: most values are multiplied by
        /// 10 and powerMult by 100, then truncated by the int cast. Example: counter1Mult 2.35
        /// becomes 23 and reads back through getEcoParameters as 2.3. The UPDATE has no WHERE
        /// clause, so it rewrites every row of economizerParameters. It never inserts, so an empty
        /// table stays empty.
        /// </summary>
        public int updateMultipliers(ABEcoParameters parms)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("update economizerParameters set counter1Multiplier=@counter1Multiplier, counter2Multiplier=@counter2Multiplier, counter3Multiplier=@counter3Multiplier, counter4Multiplier=@counter4Multiplier, energyMultiplier=@energyMultiplier, powerMultiplier=@powerMultiplier, counter1Cost=@counter1Cost, counter2Cost=@counter2Cost, counter3Cost=@counter3Cost, counter4Cost=@counter4Cost, powerCost=@powerCost, maxEnergy=@maxEnergy, minWarningEnergy=@minWarningEnergy;", conn);
                comm.Parameters.Add(new SQLiteParameter("@counter1Multiplier", (int)(parms.counter1Mult * 10)));
                comm.Parameters.Add(new SQLiteParameter("@counter2Multiplier", (int)(parms.counter2Mult * 10)));
                comm.Parameters.Add(new SQLiteParameter("@counter3Multiplier", (int)(parms.counter3Mult * 10)));
                comm.Parameters.Add(new SQLiteParameter("@counter4Multiplier", (int)(parms.counter4Mult * 10)));
                comm.Parameters.Add(new SQLiteParameter("@counter1Cost", (int)(parms.counter1EuroCost * 10)));
                comm.Parameters.Add(new SQLiteParameter("@counter2Cost", (int)(parms.counter2EuroCost * 10)));
                comm.Parameters.Add(new SQLiteParameter("@counter3Cost", (int)(parms.counter3EuroCost * 10)));
                comm.Parameters.Add(new SQLiteParameter("@counter4Cost", (int)(parms.counter4EuroCost * 10)));
                comm.Parameters.Add(new SQLiteParameter("@powerCost", (int)(parms.powerEuroCost * 10)));
                comm.Parameters.Add(new SQLiteParameter("@energyMultiplier", (int)(parms.energyMult * 10)));
                // The power multiplier keeps two decimals: 1.25 becomes 125, and getEcoParameters
                // divides by 100 to give 1.25 again.
                comm.Parameters.Add(new SQLiteParameter("@powerMultiplier", (int)(parms.powerMult * 100)));
                // scaleMax and scaleMinWarning are stored unscaled, as plain integers.
                comm.Parameters.Add(new SQLiteParameter("@maxEnergy", parms.scaleMax));
                comm.Parameters.Add(new SQLiteParameter("@minWarningEnergy", parms.scaleMinWarning));

                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }
        #endregion

        #region ThermoStatus
        /// <summary>
        /// Removes one thermostat's status row, matched on thermostatId. Chrono programs and
        /// technical parameters live in other tables and have their own delete methods.
        /// </summary>
        public int deleteThermoStatus(int deviceId)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("delete from thermostatStatus where thermostatId=@id;", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", deviceId));
                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }
        /// <summary>
        /// Removes the technical parameters row that getThermosParameters reads for this
        /// thermostat.
        /// </summary>
        public int deleteThermoTechParameters(int deviceId)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("delete from thermoTechParameters where thermostatId=@id;", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", deviceId));
                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }

        /// <summary>
        /// Creates a thermostat's technical parameters row. It reports only 0 or -1 and does not
        /// return the new row id.
        /// </summary>
        public int insertThermostatParameters(int idTermos, ThermoTechParams set)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("insert into thermoTechParameters (hysteresis, delta, antifrost, boundabirt, boundmodbus, managedseasons, thermostatId) VALUES (@hysteresis, @delta, @antifrost, @boundabirt, @boundmodbus, @managedseasons, @id);", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", idTermos));
                comm.Parameters.Add(new SQLiteParameter("@hysteresis", set.hysteresis));
                comm.Parameters.Add(new SQLiteParameter("@delta", set.delta));
                comm.Parameters.Add(new SQLiteParameter("@antifrost", set.antifrost));
                comm.Parameters.Add(new SQLiteParameter("@boundabirt", set.boundabirt));
                comm.Parameters.Add(new SQLiteParameter("@boundmodbus", set.boundmodbus));
                comm.Parameters.Add(new SQLiteParameter("@managedseasons", set.managedSeasons));

                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }

        /// <summary>
        /// Writes the same fields as insertThermostatParameters, matched on thermostatId. On
        /// failure it also prints the exception to the console before returning -1.
        /// </summary>
        public int updateThermostatParameters(int idTermos, ThermoTechParams set)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("update thermoTechParameters SET delta=@delta, hysteresis=@hysteresis, antifrost=@antifrost, boundabirt=@boundabirt, boundmodbus=@boundmodbus, managedseasons=@managedseasons where thermostatId=@id;", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", idTermos));
                comm.Parameters.Add(new SQLiteParameter("@hysteresis", set.hysteresis));
                comm.Parameters.Add(new SQLiteParameter("@delta", set.delta));
                comm.Parameters.Add(new SQLiteParameter("@antifrost", set.antifrost));
                comm.Parameters.Add(new SQLiteParameter("@boundabirt", set.boundabirt));
                comm.Parameters.Add(new SQLiteParameter("@boundmodbus", set.boundmodbus));
                comm.Parameters.Add(new SQLiteParameter("@managedseasons", set.managedSeasons));
               
                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch (Exception E)
                {
                    Console.WriteLine(E);
                    return -1;
                }
            }
            else return -1;
        }

        /// <summary>
        /// Stores an HTTP command's settings under the same id as its devices row, since
        /// getHttpCommandData joins devices.id to HttpCommandParameters.id. The flag is written
        /// explicitly as 1 or 0, and the reader treats only 1 as true.
        /// </summary>
        public int insertHttpCommandParameters(int HttpCommandId, string uri, string username, string password, bool openOnBrowser)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("insert into HttpCommandParameters (id, uri, username, password, openonbrowser) VALUES (@HttpCommandId, @uri, @username, @password, @openonbrowser);", conn);
                comm.Parameters.Add(new SQLiteParameter("@HttpCommandId", HttpCommandId));
                comm.Parameters.Add(new SQLiteParameter("@uri", uri));
                comm.Parameters.Add(new SQLiteParameter("@username", username));
                comm.Parameters.Add(new SQLiteParameter("@password", password));
                comm.Parameters.Add(new SQLiteParameter("@openonbrowser",openOnBrowser ? 1 : 0 ));

                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch(Exception E)
                {
                    Console.WriteLine(E);
                    return -1;
                }
            }
            else return -1;
        }

        /// <summary>
        /// Updates the address and credentials of an HTTP command. openonbrowser keeps its stored
        /// value because it is not in the SET list.
        /// </summary>
        public int updateHttpCommandParameters(int idHttpCommand, string uri, string username, string password)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("update HttpCommandParameters SET uri=@uri, username=@username, password=@password where id=@id", conn);
                comm.Parameters.Add(new SQLiteParameter("@uri", uri));
                comm.Parameters.Add(new SQLiteParameter("@username", username));
                comm.Parameters.Add(new SQLiteParameter("@password", password));
                comm.Parameters.Add(new SQLiteParameter("@id", idHttpCommand));

                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch (Exception E)
                {
                    Console.WriteLine(E);
                    return -1;
                }
            }
            else return -1;
        }

        /// <summary>
        /// Creates the status row that getThermosData joins on. Without it the inner join finds
        /// nothing and that thermostat is read back as null.
        /// </summary>
        public int insertThermostatStatus(int idTermos, short season, bool ismanual, short setpoint)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("insert into thermostatStatus (season, manual, setPoint, thermostatId) VALUES (@season, @manual, @setpoint, @id);", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", idTermos));
                comm.Parameters.Add(new SQLiteParameter("@season", season));
                comm.Parameters.Add(new SQLiteParameter("@manual", ismanual));
                comm.Parameters.Add(new SQLiteParameter("@setpoint", setpoint));
                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }
        /// <summary>
        /// Updates season, manual mode and setpoint together, matched on thermostatId.
        /// </summary>
        public int updateThermostatStatus(int idTermos, short season, bool ismanual, short setpoint)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("update thermostatStatus SET season=@season, manual=@manual, setPoint=@setpoint where thermostatId=@id;", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", idTermos));
                comm.Parameters.Add(new SQLiteParameter("@season", season));
                comm.Parameters.Add(new SQLiteParameter("@manual", ismanual));
                comm.Parameters.Add(new SQLiteParameter("@setpoint", setpoint));
						
                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }
        /// <summary>
        /// Overload that leaves setPoint as stored and changes only season and manual mode.
        /// </summary>
        public int updateThermostatStatus(int idTermos, short season, bool ismanual)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("update thermostatStatus SET season=@season, manual=@manual where thermostatId=@id;", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", idTermos));
                comm.Parameters.Add(new SQLiteParameter("@season", season));
                comm.Parameters.Add(new SQLiteParameter("@manual", ismanual));
                
                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }
        #endregion

        #region Common

        /// <summary>
        /// Looks up a named setting and returns the val column of the first matching row as text.
        /// It returns null when the name is missing, the connection fails or the query throws.
        /// getModbusConf parses these strings directly.
        /// </summary>
        public string getParameter(string name) {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Select * from parameters where name=@name", conn);
                comm.Parameters.Add(new SQLiteParameter("@name", name));
                try
                {
                    using SQLiteDataReader dr = comm.ExecuteReader();
                    if (dr != null && !dr.IsClosed && dr.HasRows)
                    {
                        dr.Read();
                        return dr["val"].ToString();
                    }
                    else
                    {
                        if (!dr.IsClosed) dr.Close();
                        return null;
                    }
                }
                catch
                {
                    return null;
                }
            }
            else return null;
        }
        /// <summary>
        /// Reads a BLOB column in 2 KB chunks: each call asks the reader for bytes starting at
        /// fieldOffset, and the loop stops when a call returns 0. Example: a 5000-byte image takes
        /// reads of 2048, 2048 and 904 bytes, then one returning 0, and the stream ends up holding
        /// all 5000 bytes.
        /// </summary>
        private static byte[] GetBytes(SQLiteDataReader reader, int index)
        {
            const int CHUNK_SIZE = 2 * 1024;
            byte[] buffer = new byte[CHUNK_SIZE];
            long bytesRead;
            long fieldOffset = 0;
            using (MemoryStream stream = new MemoryStream())
            {
                while ((bytesRead = reader.GetBytes(index, fieldOffset, buffer, 0, buffer.Length)) > 0)
                {
                    // Copies only the bytes read this round, so a short final chunk writes none of
                    // the data left in buffer from the previous round.
                    byte[] actual = new byte[bytesRead];
                    Buffer.BlockCopy(buffer, 0, actual, 0, (int)bytesRead);
                    stream.Write(actual, 0, actual.Length);
                    fieldOffset += bytesRead;
                }
                return stream.ToArray();
            }
        }

        /// <summary>
        /// The MemoryStream is not disposed, because Image.FromStream needs its stream alive for as
        /// long as the image is used. Invalid image bytes throw, and inside the list readers that
        /// exception turns the result into null.
        /// </summary>
        public Image byteArrayToImage(byte[] byteArrayIn)
        {
            MemoryStream ms = new MemoryStream(byteArrayIn);
            Image returnImage = Image.FromStream(ms);
            return returnImage;
        }

        /// <summary>
        /// Encodes the image into the requested format in memory. The callers here pass PNG for map
        /// icons and JPEG for map backgrounds.
        /// </summary>
        public byte[] imageToByteArray(Image imageIn, ImageFormat format)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                imageIn.Save(ms, format);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Loads every map icon and decodes its stored image. GetBytes reads column ordinal 2 of
        /// Select *, so the image must remain the third column of mapIcons. A single image that
        /// fails to decode makes the whole list null through the catch.
        /// </summary>
        public List<ABmapIcon> getMapIconsList()
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Select * from mapIcons", conn);
                try
                {
                    SQLiteDataReader dr = comm.ExecuteReader();
                    if (dr != null && !dr.IsClosed && dr.HasRows)
                    {
                        List<ABmapIcon> icons = new List<ABmapIcon>();
                        while (dr.Read())
                        {
                            byte[] imageData = GetBytes(dr, 2);
                            ABmapIcon icon = new ABmapIcon(Convert.ToInt32(dr["id"]), byteArrayToImage(imageData), dr["filename"].ToString());
                            icons.Add(icon);
                        }
                        return icons;

                    }
                    else
                    {
                        if (!dr.IsClosed) dr.Close();
                        return new List<ABmapIcon>();
                    }
                }
                catch
                {
                    return null;
                }
            }
            else return null;
        }

        /// <summary>
        /// Rebuilds one thermostat's weekly program for a season, reversing the encoding of
        /// insertChronoSet. setTemp gets seven entries, Monday first, each holding the three stored
        /// day values turned back from signed int into uint. No matching row gives null.
        /// </summary>
        private ThermoChronoSet getThermosChronoSettings(int thermostatid, short season)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Select * from chronoSets where season=@season and thermostatid=@id", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", thermostatid));
                comm.Parameters.Add(new SQLiteParameter("@season", season));
                try
                {
                    using SQLiteDataReader dr = comm.ExecuteReader();
                    if (dr != null && !dr.IsClosed && dr.HasRows)
                    {
                        dr.Read();
                        ThermoChronoSet set = new ThermoChronoSet();
                        set.T1 = Convert.ToInt16(dr["T1"]);
                        set.T2 = Convert.ToInt16(dr["T2"]);
                        set.T3 = Convert.ToInt16(dr["T3"]);
                        set.setTemp = new List<uint[]>();
                        // Each value goes from int to bytes to uint, so a stored -1 comes back as
                        // 4294967295 and a stored 2150 stays 2150.
                        set.setTemp.Add(new uint[] {BitConverter.ToUInt32(BitConverter.GetBytes(Convert.ToInt32(dr["mon1"])),0),
                                                    BitConverter.ToUInt32(BitConverter.GetBytes(Convert.ToInt32(dr["mon2"])),0),
                                                    BitConverter.ToUInt32(BitConverter.GetBytes(Convert.ToInt32(dr["mon3"])),0)});
                        set.setTemp.Add(new uint[] {BitConverter.ToUInt32(BitConverter.GetBytes(Convert.ToInt32(dr["tue1"])),0),
                                                    BitConverter.ToUInt32(BitConverter.GetBytes(Convert.ToInt32(dr["tue2"])),0),
                                                    BitConverter.ToUInt32(BitConverter.GetBytes(Convert.ToInt32(dr["tue3"])),0)});
                        set.setTemp.Add(new uint[] {BitConverter.ToUInt32(BitConverter.GetBytes(Convert.ToInt32(dr["wed1"])),0),
                                                    BitConverter.ToUInt32(BitConverter.GetBytes(Convert.ToInt32(dr["wed2"])),0),
                                                    BitConverter.ToUInt32(BitConverter.GetBytes(Convert.ToInt32(dr["wed3"])),0)});
                        set.setTemp.Add(new uint[] {BitConverter.ToUInt32(BitConverter.GetBytes(Convert.ToInt32(dr["thu1"])),0),
                                                    BitConverter.ToUInt32(BitConverter.GetBytes(Convert.ToInt32(dr["thu2"])),0),
                                                    BitConverter.ToUInt32(BitConverter.GetBytes(Convert.ToInt32(dr["thu3"])),0)});
                        set.setTemp.Add(new uint[] {BitConverter.ToUInt32(BitConverter.GetBytes(Convert.ToInt32(dr["fri1"])),0),
                                                    BitConverter.ToUInt32(BitConverter.GetBytes(Convert.ToInt32(dr["fri2"])),0),
                                                    BitConverter.ToUInt32(BitConverter.GetBytes(Convert.ToInt32(dr["fri3"])),0)});
                        set.setTemp.Add(new uint[] {BitConverter.ToUInt32(BitConverter.GetBytes(Convert.ToInt32(dr["sat1"])),0),
                                                    BitConverter.ToUInt32(BitConverter.GetBytes(Convert.ToInt32(dr["sat2"])),0),
                                                    BitConverter.ToUInt32(BitConverter.GetBytes(Convert.ToInt32(dr["sat3"])),0)});
                        set.setTemp.Add(new uint[] {BitConverter.ToUInt32(BitConverter.GetBytes(Convert.ToInt32(dr["sun1"])),0),
                                                    BitConverter.ToUInt32(BitConverter.GetBytes(Convert.ToInt32(dr["sun2"])),0),
                                                    BitConverter.ToUInt32(BitConverter.GetBytes(Convert.ToInt32(dr["sun3"])),0)});
                        return set;
                    }
                    return null;
                }
                catch
                {
                    return null;
                }
            }
            else return null;
        }

        /// <summary>
        /// Builds the Modbus settings from the parameters table. Nothing here is caught: a missing
        /// key makes getParameter return null, and the Parse that follows throws to the caller.
        /// </summary>
        public ABModbusInterfaceConfig getModbusConf()
        {
            ABModbusInterfaceConfig c = new ABModbusInterfaceConfig();
            // useModbus is parsed with bool.Parse, which accepts True or False in any letter case;
            // the other values must be integer text.
            c.modbusIP=getParameter("modbusIp");
            c.port=int.Parse(getParameter("modbusPort"));
            c.seasons=byte.Parse(getParameter("modbusSeasons"));
            c.startReadAddress = int.Parse(getParameter("modbusReadAddress"));
            c.startWriteAddress = int.Parse(getParameter("modbusWriteAddress"));
            c.useModbus = bool.Parse(getParameter("useModbus"));
            c.slaveAddress = int.Parse(getParameter("slaveaddress"));
            // A port stored above 100000 also carries a bidirectional flag: 100000 is subtracted
            // and bIsBidirectional is set. Example: 100502 gives port 502 with the flag set, while
            // 502 gives port 502 with the flag left as the constructor set it.
            if (c.port > 100000){ c.port-=100000; c.bIsBidirectional = true; }
            return c;
        }

        //returns null if connection error
        private ThermoTechParams getThermosParameters(int thermostatid)
        {
            // A missing row also yields null, not only a connection error. Narrowing to short and
            // byte throws on out-of-range values, and the catch returns null for those too.
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Select * from thermoTechParameters where thermostatid=@id", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", thermostatid));
                try
                {
                    using SQLiteDataReader dr = comm.ExecuteReader();
                    if (dr != null && !dr.IsClosed && dr.HasRows)
                    {
                        dr.Read();

                        ThermoTechParams set = new ThermoTechParams();
                        set.antifrost = Convert.ToInt16(dr["antifrost"]);
                        set.delta = Convert.ToInt16(dr["delta"]);
                        set.hysteresis = Convert.ToInt16(dr["hysteresis"]);
                        set.boundabirt = Convert.ToByte(dr["boundabirt"]);
                        set.boundmodbus = Convert.ToByte(dr["boundmodbus"]);
                        set.managedSeasons = Convert.ToByte(dr["managedseasons"]);
                        return set;
                    }
                    return null;
                }
                catch
                {
                    return null;
                }
            }
            else return null;
        }

        /// <summary>
        /// Joins cameras with devices to get each display name, so a camera without a devices row
        /// is dropped by the inner join. An unparsable IPAddress, or a NULL in a numeric column,
        /// throws and makes the whole list null.
        /// </summary>
        public List<ABIPCamera> getIpCamerasList()
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Select IPCameras.*, devices.name from IPCameras inner join devices on IPCameras.deviceId=devices.id", conn);
                try
                {
                    SQLiteDataReader dr = comm.ExecuteReader();
                    if (dr != null && !dr.IsClosed && dr.HasRows)
                    {
                        List<ABIPCamera> ipcams = new List<ABIPCamera>();
                        while (dr.Read())
                        {
                            // The camera's id is the device id. Its family is set to IP_CAMERA
                            // here rather than read from devices.
                            ABIPCamera cam = new ABIPCamera(Convert.ToInt32(dr["deviceId"]), dr["name"].ToString(), dr["type"].ToString(), IPAddress.Parse(dr["IPAddress"].ToString()), Convert.ToInt32(dr["externalPort"]), Convert.ToInt32(dr["internalPort"]), dr["username"].ToString(), dr["password"].ToString(), ABDeviceFamily.IP_CAMERA, dr["URI"].ToString(), dr["URIJpeg"].ToString(), dr["aActivationUri"].ToString(), dr["bActivationUri"].ToString());
                            ipcams.Add(cam);
                        }
                        return ipcams;

                    }
                    else
                    {
                        if (!dr.IsClosed) dr.Close();
                        return new List<ABIPCamera>();
                    }
                }
                catch
                {
                    return null;
                }
            }
            else return null;
        }

        /*** LOGICHE ***/

        public List<ABLogicsRule> getLogicsRules()
        {
            // Builds every rule with its conditionals groups and actions. For each row it calls
            // getConditionalsGroupsList and getActionsList while this reader is still open, so
            // each rule costs at least three queries on the shared connection. If a child call
            // fails, its null is passed into the rule instead of failing the whole list.
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Select * from logicsRules;", conn);
                try
                {
                    SQLiteDataReader dr = comm.ExecuteReader();
                    if (dr != null && !dr.IsClosed && dr.HasRows)
                    {
                        List<ABLogicsRule> logics = new List<ABLogicsRule>();
                        while (dr.Read())
                        {
                            // The row id is converted three times: once for the rule itself and
                            // once for each child query keyed by it.
                            logics.Add(new ABLogicsRule(Convert.ToInt32(dr["id"]), dr["name"].ToString(), getConditionalsGroupsList(Convert.ToInt32(dr["id"])), getActionsList(Convert.ToInt32(dr["id"]))));
                        }
                        return logics;

                    }
                    else
                    {
                        if (!dr.IsClosed) dr.Close();
                        return new List<ABLogicsRule>();
                    }
                }
                catch
                {
                    return null;
                }
            }
            else return null;
        }
        /// <summary>
        /// Single-rule version of getLogicsRules, with the same child loading. A missing id gives
        /// null.
        /// </summary>
        public ABLogicsRule getLogicsRule(int id)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Select * from logicsRules where id = @id;", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", id));
                try
                {
                    using SQLiteDataReader dr = comm.ExecuteReader();
                    if (dr != null && !dr.IsClosed && dr.HasRows)
                    {
                        dr.Read();
                        return new ABLogicsRule(Convert.ToInt32(dr["id"]), dr["name"].ToString(), getConditionalsGroupsList(Convert.ToInt32(dr["id"])), getActionsList(Convert.ToInt32(dr["id"])));
                    }
                    else
                    {
                        if (!dr.IsClosed) dr.Close();
                        return null;
                    }
                }
                catch
                {
                    return null;
                }
            }
            else return null;
        }

        /// <summary>
        /// Loads every time slot. weekBitmap is narrowed to byte and yearBitmap to UInt16;
        /// insertTimeSlot writes them from weekbmp and monthsBmp. The constructor takes startHour,
        /// endHour, startMinute, endMinute in that order.
        /// </summary>
        public List<ABTimeSlot> getTimeSlotsList()
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Select * from timeSlots", conn);
                try
                {
                    SQLiteDataReader dr = comm.ExecuteReader();
                    if (dr != null && !dr.IsClosed && dr.HasRows)
                    {
                        List<ABTimeSlot> logics = new List<ABTimeSlot>();
                        while (dr.Read())
                        {
                            logics.Add(new ABTimeSlot(Convert.ToInt32(dr["id"]), Convert.ToByte(dr["weekBitmap"]), Convert.ToUInt16(dr["yearBitmap"]),Convert.ToInt32(dr["startHour"]), Convert.ToInt32(dr["endHour"]), Convert.ToInt32(dr["startMinute"]), Convert.ToInt32(dr["endMinute"]), dr["name"].ToString()));
                        }
                        return logics;

                    }
                    else
                    {
                        if (!dr.IsClosed) dr.Close();
                        return new List<ABTimeSlot>();
                    }
                }
                catch
                {
                    return null;
                }
            }
            else return null;
        }
        /// <summary>
        /// Returns one rule's groups sorted by evaluationOrder, the list index that the insert and
        /// update methods store, so groups come back in saved order. Each group loads its own
        /// conditionals through getConditionalsList.
        /// </summary>
        public List<ABLogicsConditionalsGroup> getConditionalsGroupsList(int ruleId)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Select * from logicsConditionalsGroups where ruleId=@id order by evaluationOrder;", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", ruleId));
                try
                {
                    SQLiteDataReader dr = comm.ExecuteReader();
                    if (dr != null && !dr.IsClosed && dr.HasRows)
                    {
                        List<ABLogicsConditionalsGroup> logics = new List<ABLogicsConditionalsGroup>();
                        while (dr.Read())
                        {
                            // operator is stored as a byte and cast to ABLogicalOperators; an enum
                            // cast accepts any byte, including values with no named member. negate
                            // is read with Convert.ToBoolean, so 0 is false and any other number
                            // is true.
                            logics.Add(new ABLogicsConditionalsGroup(Convert.ToInt32(dr["id"]), (ABLogicalOperators)Convert.ToByte(dr["operator"]), Convert.ToBoolean(dr["negate"]), getConditionalsList(Convert.ToInt32(dr["id"])),dr["name"].ToString()));
                        }
                        return logics;

                    }
                    else
                    {
                        if (!dr.IsClosed) dr.Close();
                        return new List<ABLogicsConditionalsGroup>();
                    }
                }
                catch
                {
                    return null;
                }
            }
            else return null;
        }
        /// <summary>
        /// Fetches one group by its id, together with its conditionals. A missing id gives null.
        /// </summary>
        public ABLogicsConditionalsGroup getConditionalsGroupById(int id)
        {

            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Select * from logicsConditionalsGroups where id=@id;", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", id));

                try
                {
                    using SQLiteDataReader dr = comm.ExecuteReader();
                    if (dr != null && !dr.IsClosed && dr.HasRows)
                    {
                        dr.Read();
                        return new ABLogicsConditionalsGroup(Convert.ToInt32(dr["id"]), (ABLogicalOperators)Convert.ToByte(dr["operator"]), Convert.ToBoolean(dr["negate"]), getConditionalsList(Convert.ToInt32(dr["id"])), dr["name"].ToString());
                    }
                    else
                    {
                        return null;
                    }
                }
                catch
                {
                    return null;
                }

            }
            else return null;

        }
        /// <summary>
        /// Returns one rule's actions sorted by executionOrder, the list index used when they were
        /// inserted or updated. actionValue is narrowed to short, so a stored value outside
        /// -32768..32767 throws and the result is null.
        /// </summary>
        public List<ABLogicsAction> getActionsList(int ruleId)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Select * from logicsActions where ruleId=@id order by executionOrder;", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", ruleId));
                try
                {
                    SQLiteDataReader dr = comm.ExecuteReader();
                    if (dr != null && !dr.IsClosed && dr.HasRows)
                    {
                        List<ABLogicsAction> logics = new List<ABLogicsAction>();
                        while (dr.Read())
                        {
                            ABLogicsAction azione = new ABLogicsAction(Convert.ToInt32(dr["id"]), (ABLogicsDeviceType)Convert.ToByte(dr["deviceType"]), Convert.ToInt32(dr["deviceId"]), (ABLogicsActionType)Convert.ToByte(dr["actionType"]), Convert.ToInt16(dr["actionValue"]));
                            logics.Add(azione);
                        }
                        return logics;

                    }
                    else
                    {
                        if (!dr.IsClosed) dr.Close();
                        return new List<ABLogicsAction>();
                    }
                }
                catch
                {
                    return null;
                }
            }
            else return null;
        }
        /// <summary>
        /// Returns one group's conditionals sorted by evaluationOrder. Each row carries its own
        /// operator and negate flag, separate from the group's.
        /// </summary>
        public List<ABLogicsConditional> getConditionalsList(int groupId)
        {

            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Select * from logicsConditionals where groupId=@id order by evaluationOrder;", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", groupId));
                try
                {
                    SQLiteDataReader dr = comm.ExecuteReader();
                    if (dr != null && !dr.IsClosed && dr.HasRows)
                    {
                        List<ABLogicsConditional> logics = new List<ABLogicsConditional>();
                        while (dr.Read())
                        {
                            ABLogicsConditional cond = new ABLogicsConditional(Convert.ToInt32(dr["id"]), (ABLogicsDeviceType)Convert.ToByte(dr["deviceType"]), Convert.ToInt32(dr["deviceId"]), (ABLogicsConditionalType)Convert.ToByte(dr["conditionType"]), Convert.ToInt16(dr["conditionValue"]), (ABLogicalOperators)Convert.ToByte(dr["operator"]), Convert.ToBoolean(dr["negate"]));
                            logics.Add(cond);
                        }
                        return logics;

                    }
                    else
                    {
                        if (!dr.IsClosed) dr.Close();
                        return new List<ABLogicsConditional>();
                    }
                }
                catch
                {
                    return null;
                }
            }
            else return null;

        }

        /*** OGGETTI ***/

        public ABIPCamera getIpCamera(int cameraId)
        {
            // Single-camera version of getIpCamerasList, keyed by device id. The cameraId argument
            // becomes the camera's id instead of being read back from the row.
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Select IPCameras.*, devices.name from IPCameras inner join devices on IPCameras.deviceId=devices.id where IPCameras.deviceId=@id", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", cameraId));
                try
                {
                    using SQLiteDataReader dr = comm.ExecuteReader();
                    if (dr != null && !dr.IsClosed && dr.HasRows)
                    {
                        dr.Read();
                        return new ABIPCamera(cameraId, dr["name"].ToString(), dr["type"].ToString(), IPAddress.Parse(dr["IPAddress"].ToString()), Convert.ToInt32(dr["externalPort"]), Convert.ToInt32(dr["internalPort"]), dr["username"].ToString(), dr["password"].ToString(), ABDeviceFamily.IP_CAMERA, dr["URI"].ToString(), dr["URIJpeg"].ToString(), dr["aActivationUri"].ToString(), dr["bActivationUri"].ToString());
                    }
                    else
                    {
                        if (!dr.IsClosed) dr.Close();
                        return null;
                    }
                }
                catch
                {
                    return null;
                }
            }
            else return null;
        }

        /// <summary>
        /// Loads the labels of one map. Unlike the other list readers, a query or conversion error
        /// returns an empty list here, not null; only a connection failure gives null.
        /// </summary>
        public List<ABMapLabel> getMapLabelsList(int MapId)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Select * from mapLabels where mapId=@id", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", MapId));
                try
                {
                    SQLiteDataReader dr = comm.ExecuteReader();
                    if (dr != null && !dr.IsClosed && dr.HasRows)
                    {
                        List<ABMapLabel> list = new List<ABMapLabel>();
                        while (dr.Read())
                        {
                            // fontColor stays a plain int, and coordinateX and coordinateY become
                            // a Point. bold goes through Convert.ToBoolean, so any non-zero value
                            // is true.
                            ABMapLabel lab = new ABMapLabel(Convert.ToInt32(dr["id"]), Convert.ToInt32(dr["fontColor"]), Convert.ToInt32(dr["fontSize"]), new Point(Convert.ToInt32(dr["coordinateX"]), Convert.ToInt32(dr["coordinateY"])), dr["labelText"].ToString(), Convert.ToBoolean(dr["bold"]));
                            list.Add(lab);
                        }
                        return list;
                    }
                    else
                    {
                        if (!dr.IsClosed) dr.Close();
                        return new List<ABMapLabel>();
                    }
                }
                catch
                {
                    return new List<ABMapLabel>();
                }
            }
            else return null;
        }
        /// <summary>
        /// Loads every map with its background image, commands and labels. The background comes
        /// from column ordinal 2 through GetBytes, so the image must stay the third column of maps.
        /// Commands and labels are fetched by nested queries while this reader is still open.
        /// </summary>
        public List<ABMap> getMapsList()
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Select * from maps", conn);
                try
                {
                    SQLiteDataReader dr = comm.ExecuteReader();
                    if (dr != null && !dr.IsClosed && dr.HasRows)
                    {
                        List<ABMap> maps = new List<ABMap>();
                        while (dr.Read())
                        {
                            byte[] imageData = GetBytes(dr, 2);
                            // ABmapBackground is given the map's own id, plus the backgroundName
                            // column as its name.
                            maps.Add(new ABMap(Convert.ToInt32(dr["id"]), Convert.ToInt32(dr["viewOrder"]), dr["name"].ToString(), new ABmapBackground(Convert.ToInt32(dr["id"]), byteArrayToImage(imageData), dr["backgroundName"].ToString()), getMapCommandsList(Convert.ToInt32(dr["id"])), getMapLabelsList(Convert.ToInt32(dr["id"]))));
                        }
                        return maps;

                    }
                    else
                    {
                        if (!dr.IsClosed) dr.Close();
                        return new List<ABMap>();
                    }
                }
                catch
                {
                    return null;
                }
            }
            else return null;
        }
        /// <summary>
        /// Loads one map's commands. Each of the eight icon ids and the command id is passed to a
        /// DB2XML lookup by id rather than queried here, and the two coordinates become a Point.
        /// </summary>
        public List<ABMapCommand> getMapCommandsList(int MapId)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Select * from mapCommands where mapId=@id", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", MapId));
                try
                {
                    SQLiteDataReader dr = comm.ExecuteReader();
                    if (dr != null && !dr.IsClosed && dr.HasRows)
                    {
                        List<ABMapCommand> list = new List<ABMapCommand>();
                        while (dr.Read())
                        {
                            // All nine ids are read with Convert.ToInt32, so a NULL in any icon or
                            // command column throws and the list becomes null.
                            ABMapCommand com = new ABMapCommand(Convert.ToInt32(dr["id"]), dr["name"].ToString(), DB2XML.getMapIconById(Convert.ToInt32(dr["onIcon"])), DB2XML.getMapIconById(Convert.ToInt32(dr["offIcon"])), DB2XML.getMapIconById(Convert.ToInt32(dr["defaultIcon"])), DB2XML.getCommandById(Convert.ToInt32(dr["commandId"])), new Point(Convert.ToInt32(dr["coordinatesX"]), Convert.ToInt32(dr["coordinatesY"])),DB2XML.getMapIconById(Convert.ToInt32(dr["upRunIcon"])), DB2XML.getMapIconById(Convert.ToInt32(dr["downRunIcon"])), DB2XML.getMapIconById(Convert.ToInt32(dr["upIcon"])), DB2XML.getMapIconById(Convert.ToInt32(dr["downIcon"])), DB2XML.getMapIconById(Convert.ToInt32(dr["halfwayIcon"])));
                            list.Add(com);
                        }
                        return list;

                    }
                    else
                    {
                        if (!dr.IsClosed) dr.Close();
                        return new List<ABMapCommand>();
                    }
                }
                catch
                {
                    return null;
                }
            }
            else return null;
        }

        /// <summary>
        /// Splits a packed IR code into zone (the thousands) and slot (the remainder), the inverse
        /// of convertToAbirtCommandCode. Example: 3012 gives zone 3 and slot 12.
        /// </summary>
        public byte[] convertFromAbirtCommandCode(int val)
        { 
            byte zone =0, slot=0;
            zone = (byte)(val / 1000);
            // Subtracts the thousands instead of using %, which gives the same result for
            // non-negative codes. Example: 3012 - 3 * 1000 = 12.
            slot = (byte)(val - zone * 1000);
            return new byte[] { zone, slot };
        }

        /// <summary>
        /// Loads every command. The type column holds either a plain ABCommandType value or a
        /// packed IR zone/slot code, and the threshold below tells them apart. Devices are resolved
        /// through DB2XML.getDevById.
        /// </summary>
        public List<ABCommand> getCommandsList()
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Select * from commands", conn);
                try
                {
                    SQLiteDataReader dr = comm.ExecuteReader();
                    if (dr != null && !dr.IsClosed && dr.HasRows)
                    {
                        List<ABCommand> commands = new List<ABCommand>();
                        while (dr.Read())
                        {
                            ABCommand com;
                            // Values above 256 are decoded as IR codes. Example: 2007 gives an
                            // ABIRTCommand for zone 2, slot 7. An IR code for zone 0 is at most
                            // 255, so it is read back as a plain command type, as is any value of
                            // 256 or less.
                            if (Convert.ToInt32(dr["type"]) > 256)
                            {
                                byte[] slotzone = convertFromAbirtCommandCode(Convert.ToInt32(dr["type"]));
                                com = new ABIRTCommand(DB2XML.getDevById(Convert.ToInt32(dr["deviceid"])), Convert.ToInt32(dr["id"]), slotzone[0], slotzone[1]);
                            }
                            else
                                com = new ABCommand(DB2XML.getDevById(Convert.ToInt32(dr["deviceid"])), Convert.ToInt32(dr["id"]), (ABCommandType)Convert.ToByte(dr["type"]));
                            commands.Add(com);
                        }
                        return commands;

                    }
                    else
                    {
                        if (!dr.IsClosed) dr.Close();
                        return new List<ABCommand>();
                    }
                }
                catch
                {
                    return null;
                }
            }
            else return null;
        }

        #region device data
        /// <summary>
        /// Joins the device name with its HTTP parameters, which share the device id. A missing
        /// parameters row gives null.
        /// </summary>
        public HTTPCommand getHttpCommandData(int id){
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Select devices.name, HttpCommandParameters.* from devices inner join HttpCommandParameters on devices.id=HttpCommandParameters.id where devices.id=@id", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", id));
                try
                {
                    using SQLiteDataReader dr = comm.ExecuteReader();
                    if (dr != null && !dr.IsClosed && dr.HasRows)
                    {
                        dr.Read();
                        // The flag is converted from its text form, so a stored 1 gives true and
                        // other numbers give false. A NULL becomes empty text, which throws, and
                        // the method then returns null.
                        return new HTTPCommand(dr["name"].ToString(), dr["uri"].ToString(), dr["username"].ToString(), dr["password"].ToString())
                        { openOnBrowser = Convert.ToInt16(dr["openOnBrowser"].ToString()) == 1, id=id };
                    }
                    else
                    {
                        return null;
                    }
                }
                catch
                {
                    return null;
                }
            }
            else return null;
        }

        /// <summary>
        /// Builds a thermostat from its devices row and its thermostatStatus row. It then loads the
        /// chrono programs for season 0 and season 1 and the technical parameters, each by its own
        /// query. Without a status row the inner join returns nothing and the method gives null.
        /// </summary>
        private ABThermostat getThermosData(int id)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Select devices.name, devices.address, devices.branch, devices.subbranch, devices.line, thermostatStatus.* from devices inner join thermostatStatus on devices.id=thermostatStatus.thermostatid where devices.id=@id", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", id));
                try
                {
                    using SQLiteDataReader dr = comm.ExecuteReader();
                    if (dr != null && !dr.IsClosed && dr.HasRows)
                    {
                        dr.Read();
                        // The season 0 and season 1 programs are fetched separately, and either
                        // can be null if its chronoSets row is missing.
                        return new ABThermostat(id, dr["name"].ToString(), Convert.ToByte(dr["address"]), Convert.ToInt16(dr["setPoint"]), getThermosChronoSettings(id, 0),
                            getThermosChronoSettings(id, 1), Convert.ToBoolean(dr["manual"]), getThermosParameters(id), Convert.ToInt16(dr["season"]),
                            Convert.ToByte(dr["line"]), Convert.ToByte(dr["branch"]), Convert.ToByte(dr["subBranch"]));
                    }
                    else
                    {
                        return null;
                    }
                }
                catch
                {
                    return null;
                }
            }
            else return null;
        }

        /// <summary>
        /// Reads the line of a scenario's virtual command. Returns 0 when there is no such row or
        /// on any error, so 0 also stands for "not set".
        /// </summary>
        private byte getScenarioCommandLine(int scenarioId)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Select line from scenarioVirtualCommands where scenarioId=@id", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", scenarioId));
                
                try
                {
                    using SQLiteDataReader dr = comm.ExecuteReader();
                    if (dr != null && !dr.IsClosed && dr.HasRows)
                    {
                        dr.Read();
                        return Convert.ToByte(dr["line"]);
                    }
                    else
                    {
                        if (!dr.IsClosed) dr.Close();
                        return 0;
                    }
                }
                catch
                {
                    return 0;
                }
            }
            else return 0;
        }
        /// <summary>
        /// Same lookup as getScenarioCommandLine for the branch column, with 0 for missing or
        /// failed.
        /// </summary>
        private byte getScenarioCommandBranch(int scenarioId)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Select branch from scenarioVirtualCommands where scenarioId=@id", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", scenarioId));

                try
                {
                    using SQLiteDataReader dr = comm.ExecuteReader();
                    if (dr != null && !dr.IsClosed && dr.HasRows)
                    {
                        dr.Read();
                        return Convert.ToByte(dr["branch"]);
                    }
                    else
                    {
                        if (!dr.IsClosed) dr.Close();
                        return 0;
                    }
                }
                catch
                {
                    return 0;
                }
            }
            else return 0;
        }
        /// <summary>
        /// Same lookup for subBranch. getDevicesList may then merge this value with the devices
        /// row's high four bits.
        /// </summary>
        private byte getScenarioCommandSubBranch(int scenarioId)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Select subBranch from scenarioVirtualCommands where scenarioId=@id", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", scenarioId));

                try
                {
                    using SQLiteDataReader dr = comm.ExecuteReader();
                    if (dr != null && !dr.IsClosed && dr.HasRows)
                    {
                        dr.Read();
                        return Convert.ToByte(dr["subBranch"]);
                    }
                    else
                    {
                        if (!dr.IsClosed) dr.Close();
                        return 0;
                    }
                }
                catch
                {
                    return 0;
                }
            }
            else return 0;
        }
        #region ABIRT
        /// <summary>
        /// Builds an IR transmitter with its saved slots. Name, address and bus coordinates come
        /// from the arguments, not from the joined devices columns. A device with no slot rows
        /// still gets an ABIRT with an empty savedslots list; only errors give null.
        /// </summary>
        public ABIRT getAbirt(int devid, string name, byte address, byte line, byte branch, byte subbranch)
        {
            
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Select ABIRTs.*, devices.name, devices.address, devices.line, devices.branch, devices.subBranch from ABIRTs inner join devices on ABIRTs.deviceId=devices.id where ABIRTs.deviceId=@id", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", devid));
                try
                {
                    SQLiteDataReader dr = comm.ExecuteReader();
                    if (dr != null && !dr.IsClosed && dr.HasRows)
                    {
                        List<SimpleMemorySlot> commands= new List<SimpleMemorySlot>();
                        while (dr.Read())
                        {
                            SimpleMemorySlot c = new SimpleMemorySlot();
                            c.zone = Convert.ToByte(dr["zone"]);
                            c.slot = Convert.ToByte(dr["slot"]);
                            c.description = Convert.ToString(dr["description"]);
                            commands.Add(c);
                        }
                        // The object initializer sets savedslots after the constructor runs, so
                        // this list replaces whatever the constructor put there.
                        return new ABIRT(devid, name, address, line, branch, subbranch)
                        {
                            savedslots = commands
                        };
                        
                    }
                    else
                    {
                        if (!dr.IsClosed) dr.Close();
                        return new ABIRT(devid, name, address, line, branch, subbranch) { savedslots = new List<SimpleMemorySlot>() };
                    }
                }
                catch
                {
                    return null;
                }
            }
            else return null;
        }
        /// <summary>
        /// Builds an analog input from its devices row and its analogInputs row, joined on
        /// deviceId. A missing analogInputs row empties the join and the method returns null.
        /// </summary>
        public ABAnalogInput getAbAn(int id)
        {

            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Select analoginputs.*, devices.name, devices.address, devices.branch, devices.subbranch, devices.line from analogInputs inner join devices on analogInputs.deviceId=devices.id where analogInputs.deviceId=@id", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", id));
                try
                {
                    using SQLiteDataReader dr = comm.ExecuteReader();
                    if (dr != null && !dr.IsClosed && dr.HasRows)
                    {
                        dr.Read();
                        // Limits and lux settings are all read as int, so a NULL in any of them
                        // throws and the method returns null.
                        return new ABAnalogInput(id, dr["name"].ToString(), Convert.ToByte(dr["address"]), Convert.ToByte(dr["line"]), Convert.ToByte(dr["branch"]), Convert.ToByte(dr["subbranch"]), dr["unit"].ToString(), Convert.ToInt32(dr["min"]), Convert.ToInt32(dr["max"]), Convert.ToInt32(dr["lux"]), Convert.ToInt32(dr["luxactuatorid"]), Convert.ToInt32(dr["luxsetpoint"]), Convert.ToInt32(dr["luxhy"]));
                    }
                    else
                    {
                        if (!dr.IsClosed) dr.Close();
                        return null;
                    }
                }
                catch
                {
                    return null;
                }
            }
            else return null;
        }
        /// <summary>
        /// Stores analog input details keyed by input.id, which is the device id. Returns the new
        /// analogInputs row id without writing it into input.
        /// </summary>
        public int insertABAn(ABAnalogInput input)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Insert into analogInputs (unit, [min], [max], lux, luxactuatorid, luxsetpoint, luxhy, deviceId) VALUES (@unit, @min, @max, @lux, @luxactuatorid, @luxsetpoint, @luxhy, @deviceId); Select last_insert_rowid();", conn);
                comm.Parameters.Add(new SQLiteParameter("@unit", input.unit));
                comm.Parameters.Add(new SQLiteParameter("@min", input.min));
                comm.Parameters.Add(new SQLiteParameter("@max", input.max));
                comm.Parameters.Add(new SQLiteParameter("@lux", input.lux));
                comm.Parameters.Add(new SQLiteParameter("@luxactuatorid", input.luxActuatorId));
                comm.Parameters.Add(new SQLiteParameter("@luxsetpoint", input.luxSetPoint));
                comm.Parameters.Add(new SQLiteParameter("@luxhy", input.luxHysteresis));
                comm.Parameters.Add(new SQLiteParameter("@deviceId", input.id));

                try
                {
                    int res = (Convert.ToInt32(comm.ExecuteScalar()));
                    return res;
                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }
        /// <summary>
        /// Stores one saved slot of an IR transmitter. getAbirt and getABirtSlots read these rows
        /// back by deviceId.
        /// </summary>
        public int insertABIRTSlot(SimpleMemorySlot slot, int devId)
        {

            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Insert into ABIRTs (deviceid, zone, slot, description) VALUES (@deviceid, @zone, @slot, @description); Select last_insert_rowid();", conn);
                comm.Parameters.Add(new SQLiteParameter("@deviceid", devId));
                comm.Parameters.Add(new SQLiteParameter("@zone", slot.zone));
                comm.Parameters.Add(new SQLiteParameter("@slot", slot.slot));
                comm.Parameters.Add(new SQLiteParameter("@description", slot.description));
                

                try
                {
                    int res = (Convert.ToInt32(comm.ExecuteScalar()));
                    return res;
                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }
        #endregion

        /// <summary>
        /// returns the list of devices OR NULL IF ERROR
        /// </summary>
        public List<Device> getDevicesList()
        {
            // Reads every device row and builds the concrete type that its family column selects.
            // Families that need extra tables call a helper that runs its own query on the same
            // open connection. If a helper returns null, for example getThermosData with no status
            // row, that null is added to the list. Families with no case below are skipped.
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Select * from devices", conn);
                try
                {
                    SQLiteDataReader dr = comm.ExecuteReader();
                    if (dr != null && !dr.IsClosed && dr.HasRows)
                    {
                        List<Device> devlist = new List<Device>();
                        while (dr.Read())
                        {
                            
                            // The family byte is cast straight to ABDeviceFamily. The case it
                            // matches decides which table, if any, supplies more data.
                            switch ((ABDeviceFamily)Convert.ToByte(dr["family"]))
                            {
                                case ABDeviceFamily.HTTP_COMMAND:
                                    // HTTP commands come entirely from getHttpCommandData, which
                                    // joins devices with HttpCommandParameters.
                                    devlist.Add(getHttpCommandData(Convert.ToInt32(dr["id"])));
                                    break;
                                case ABDeviceFamily.LIGHT:
                                    // Plain families are built from the devices row alone: id,
                                    // name, address, line, branch and subBranch.
                                    ABsimpleLightingDevice ldev = new ABsimpleLightingDevice(Convert.ToInt32(dr["id"]), dr["name"].ToString(),  Convert.ToByte(dr["address"]), Convert.ToByte(dr["line"]),Convert.ToByte(dr["branch"]), Convert.ToByte(dr["subBranch"]));   
                                    devlist.Add(ldev);
                                    break;
                                case ABDeviceFamily.DIMMERED_LIGHT:
                                    ABdimmeredLightingDevice ddev = new ABdimmeredLightingDevice(Convert.ToInt32(dr["id"]), dr["name"].ToString(), Convert.ToByte(dr["address"]), Convert.ToByte(dr["line"]), Convert.ToByte(dr["branch"]), Convert.ToByte(dr["subBranch"]));
                                    devlist.Add(ddev);
                                    break;
                                case ABDeviceFamily.RGB_DIMMERED_LIGHT:
                                    ABrgbDimmeredLightingDevice rgbdData = new ABrgbDimmeredLightingDevice(Convert.ToInt32(dr["id"]), dr["name"].ToString(), Convert.ToByte(dr["address"]), Convert.ToByte(dr["line"]), Convert.ToByte(dr["branch"]), Convert.ToByte(dr["subBranch"]));
                                    devlist.Add(rgbdData);
                                    break;
                                case ABDeviceFamily.SOLAR_SHUTTER:
                                    ABSolarShutter slData = new ABSolarShutter(Convert.ToInt32(dr["id"]), dr["name"].ToString(), Convert.ToByte(dr["address"]), Convert.ToByte(dr["line"]), Convert.ToByte(dr["branch"]), Convert.ToByte(dr["subBranch"]));
                                    devlist.Add(slData);
                                    break;
                                case ABDeviceFamily.DOORS_WINDOWS:
                                    ABDoorsWindows dwData = new ABDoorsWindows(Convert.ToInt32(dr["id"]), dr["name"].ToString(), Convert.ToByte(dr["address"]), Convert.ToByte(dr["line"]), Convert.ToByte(dr["branch"]), Convert.ToByte(dr["subBranch"]));
                                    devlist.Add(dwData);
                                    break;
                                case ABDeviceFamily.IR_TRANSMITTER:
                                    // IR transmitters pass this row's fields to getAbirt, which
                                    // adds only the saved slots.
                                    ABIRT abirtData = getAbirt(Convert.ToInt32(dr["id"]), dr["name"].ToString(), Convert.ToByte(dr["address"]), Convert.ToByte(dr["line"]), Convert.ToByte(dr["branch"]), Convert.ToByte(dr["subBranch"]));
                                    devlist.Add(abirtData);
									break;
                                case ABDeviceFamily.ANALOG_MULTI_INPUT:
                                    // Analog inputs are reloaded in full by getAbAn from the
                                    // device id.
                                    ABAnalogInput abanData = getAbAn(Convert.ToInt32(dr["id"]));
                                    devlist.Add(abanData);
                                    break;
                                case ABDeviceFamily.SHUTTER:
                                    ABshutter sData = new ABshutter(Convert.ToInt32(dr["id"]), dr["name"].ToString(), Convert.ToByte(dr["address"]), Convert.ToByte(dr["line"]), Convert.ToByte(dr["branch"]), Convert.ToByte(dr["subBranch"]));
                                    devlist.Add(sData);
                                                           
                                    break;
                                case ABDeviceFamily.FAN_CONTROL_SYSTEM:
                                    devlist.Add(new ABFanControl(Convert.ToInt32(dr["id"]), dr["name"].ToString(), Convert.ToByte(dr["address"]), Convert.ToByte(dr["line"]), Convert.ToByte(dr["branch"]), Convert.ToByte(dr["subBranch"])));
                                    break;
                                case ABDeviceFamily.THERMOSTAT:
                                    // Thermostats are assembled by getThermosData from status, two
                                    // chrono programs and technical parameters.
                                    devlist.Add(getThermosData(Convert.ToInt32(dr["id"])));
                                    break;
                                case ABDeviceFamily.ECONOMIZER:
                                    // Every economizer receives the result of getEcoParameters,
                                    // which reads the first row of economizerParameters without
                                    // selecting it by device.
                                    devlist.Add(new ABEconomizer(Convert.ToInt32(dr["id"]),dr["name"].ToString(), Convert.ToByte(dr["address"]), getEcoParameters(), Convert.ToByte(dr["line"]), Convert.ToByte(dr["branch"]), Convert.ToByte(dr["subBranch"])));
                                    break;
                                case ABDeviceFamily.MANAGED_POWER_OUTLET:
                                    // The outlet priority comes from managedPowerOutlets; -1 means
                                    // there is no row or the lookup failed.
                                    devlist.Add(new ABManagedPowerDevice(Convert.ToInt32(dr["id"]),dr["name"].ToString(),Convert.ToByte(dr["address"]), getOutletPriority(Convert.ToInt32(dr["id"])), Convert.ToByte(dr["line"]), Convert.ToByte(dr["branch"]), Convert.ToByte(dr["subBranch"])));
                                    break;
                                case ABDeviceFamily.IP_CAMERA:
                                    devlist.Add(getIpCamera(Convert.ToInt32(dr["id"])));
                                    break;
                                case ABDeviceFamily.MAP_LINK:
                                    // Map links, and below them the P3000 and audio families,
                                    // become NoDevice entries that carry only id, address as int,
                                    // name and family.
                                    devlist.Add(new NoDevice(Convert.ToInt32(dr["id"]), Convert.ToInt32(dr["address"]), dr["name"].ToString(), ABDeviceFamily.MAP_LINK));
                                    break;
                                case ABDeviceFamily.SCENARIO:
                                    // A scenario's address, line, branch and subBranch come from
                                    // scenarioVirtualCommands, each through a separate query, and
                                    // its steps come from getScenarioCommandList.
                                    ABScenario scen = new ABScenario(Convert.ToInt32(dr["id"]), dr["name"].ToString(), getScenarioCommandList(Convert.ToInt32(dr["id"])), getScenarioCommandAddress(Convert.ToInt32(dr["id"])), getScenarioCommandLine(Convert.ToInt32(dr["id"])), getScenarioCommandBranch(Convert.ToInt32(dr["id"])), getScenarioCommandSubBranch(Convert.ToInt32(dr["id"])));
                                    // When the devices row has a subBranch of 16 or more, its high
                                    // four bits replace those of the scenario's lightSubBranch and
                                    // the low four bits are kept. Example: row subBranch 0x35 with
                                    // lightSubBranch 0x07 gives 0x30 | 0x07 = 0x37.
                                    if (Convert.ToByte(dr["subBranch"]) >= 16)
                                    {
                                        byte newsubbranch = (byte)((Convert.ToByte(dr["subBranch"])) & 0xF0);
                                        scen.lightSubBranch = (byte)(newsubbranch | ((scen.lightSubBranch) % 16));

                                    }
                                    devlist.Add(scen);
                                    break;
                                case ABDeviceFamily.TECH_ALARM:
                                    // startingValue is narrowed to short, and only the value 1
                                    // makes the alarm's flag true.
                                    short stval = (short)Convert.ToInt32(dr["startingValue"]);
                                    devlist.Add(new ABTechAlarm(Convert.ToInt32(dr["id"]), dr["name"].ToString(), (byte)Convert.ToInt32(dr["address"]), Convert.ToByte(dr["line"]), Convert.ToByte(dr["branch"]), Convert.ToByte(dr["subBranch"]), stval == 1));
                                    break;
                                case ABDeviceFamily.P3000_CENTRAL:
                                    devlist.Add(new NoDevice(Convert.ToInt32(dr["id"]), Convert.ToInt32(dr["address"]), dr["name"].ToString(), ABDeviceFamily.P3000_CENTRAL));
                                    break;
                                case ABDeviceFamily.P3000_AREA:
                                    devlist.Add(new NoDevice(Convert.ToInt32(dr["id"]), Convert.ToInt32(dr["address"]), dr["name"].ToString(), ABDeviceFamily.P3000_AREA));
                                    break;
                                case ABDeviceFamily.AUDIO_AREA:
                                    devlist.Add(new NoDevice(Convert.ToInt32(dr["id"]), Convert.ToInt32(dr["address"]), dr["name"].ToString(), ABDeviceFamily.AUDIO_AREA));
                                    break;
                                case ABDeviceFamily.P3000_SENSOR:
                                    devlist.Add(new NoDevice(Convert.ToInt32(dr["id"]), Convert.ToInt32(dr["address"]), dr["name"].ToString(), ABDeviceFamily.P3000_SENSOR));
                                    break;
                            }
                        }
                        return devlist;
                    
                    }
                    else
                    {
                        if (!dr.IsClosed) dr.Close();
                        return new List<Device>();
                    }
                }
                catch
                {
                    return null;
                }
            }
            else return null;
        }

        /// <summary>
        /// Loads the steps of one scenario, matched on scenarioNumber. The query has no ORDER BY,
        /// so rows come in table order; each step's order column is read into com.order.
        /// </summary>
        private List<scenarioCommand> getScenarioCommandList(int scenarioId)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Select * from scenarios where scenarioNumber=@id", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", scenarioId));
                try
                {
                    SQLiteDataReader dr = comm.ExecuteReader();
                    if (dr != null && !dr.IsClosed && dr.HasRows)
                    {
                        List<scenarioCommand> commands = new List<scenarioCommand>();
                        while (dr.Read())
                        {
                            scenarioCommand com = new scenarioCommand();
                            com.id = Convert.ToInt32(dr["id"]);
                            com.commandFunction = Convert.ToInt32(dr["scenarioCommandFunction"]);
                            com.deviceId = Convert.ToInt32(dr["deviceItemId"]);
                            com.order = Convert.ToInt32(dr["order"]);
                            com.refvalue=Convert.ToInt32(dr["referenceValue"]);
                            com.timeDelay=Convert.ToInt32(dr["timeDelay"]);
                            commands.Add(com);
                        }
                        return commands;

                    }
                    else
                    {
                        if (!dr.IsClosed) dr.Close();
                        return new List<scenarioCommand>();
                    }
                }
                catch
                {
                    return null;
                }
            }
            else return null;
        }

        /// <summary>
        /// Reads the first row of economizerParameters and reverses the scaling of
        /// updateMultipliers. The division is done in decimal, so tenths stay exact. Example: a
        /// stored 23 gives 2.3. An empty table gives null.
        /// </summary>
        private ABEcoParameters getEcoParameters()
        {
            if (connect() == 0)
            {
                // There is no WHERE or ORDER BY, so with several rows the first one returned is
                // used.
                SQLiteCommand comm = new SQLiteCommand("Select * from economizerParameters", conn);
                try
                {
                    using SQLiteDataReader dr = comm.ExecuteReader();
                    if (dr != null && !dr.IsClosed && dr.HasRows)
                    {
                        dr.Read();
                        ABEcoParameters p = new ABEcoParameters();
                        p.id = Convert.ToInt32(dr["id"]);
                        p.counter1EuroCost = (decimal)Convert.ToInt32(dr["counter1Cost"]) / 10;
                        p.counter2EuroCost = (decimal)Convert.ToInt32(dr["counter2Cost"]) / 10;
                        p.counter3EuroCost = (decimal)Convert.ToInt32(dr["counter3Cost"]) / 10;
                        p.counter4EuroCost = (decimal)Convert.ToInt32(dr["counter4Cost"]) / 10;
                        p.powerEuroCost = (decimal)Convert.ToInt32(dr["powerCost"]) / 10;
                        p.counter1Mult = (decimal)Convert.ToInt32(dr["counter1Multiplier"]) / 10;
                        p.counter2Mult = (decimal)Convert.ToInt32(dr["counter2Multiplier"])/10;
                        p.counter3Mult = (decimal)Convert.ToInt32(dr["counter3Multiplier"]) / 10;
                        p.counter4Mult = (decimal)Convert.ToInt32(dr["counter4Multiplier"])/ 10;
                        p.energyMult = (decimal)Convert.ToInt32(dr["energyMultiplier"]) / 10;
                       // powerMultiplier is divided by 100, matching the factor of 100 in
                       // updateMultipliers.
                       p.powerMult = (decimal)Convert.ToInt32(dr["powerMultiplier"]) / 100;
                       p.scaleMax = Convert.ToInt32(dr["maxEnergy"]);
                       p.scaleMinWarning = Convert.ToInt32(dr["minWarningEnergy"]);
                        return p;
                    }
                    else
                    {
                        return null;
                    }
                }
                catch
                {
                    return null;
                }
            }
            else return null;
        }

        /// <summary>
        /// Returns an outlet's stored priority, or -1 when there is no row or anything fails, so -1
        /// is reserved for "unknown".
        /// </summary>
        private short getOutletPriority(int outletId)
        {

            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Select * from managedPowerOutlets where deviceId=@id", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", outletId));
                try
                {
                    using SQLiteDataReader dr = comm.ExecuteReader();
                    if (dr != null && !dr.IsClosed && dr.HasRows)
                    {
                        dr.Read();
                        return Convert.ToInt16(dr["priority"]);
                    }
                    else
                    {
                        return -1;
                    }
                }
                catch
                {
                    return -1;
                }
            }
            else return -1;

        }
        #endregion

        #region update

        /// <summary>
        /// Changes the value of an existing setting. A name that is not in the table matches no row
        /// and still returns 0; insertParameter is the method that creates names.
        /// </summary>
        public int updateParameter(string name, string val)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("update parameters set val=@val where name=@name;", conn);
                comm.Parameters.Add(new SQLiteParameter("@val", val));
                comm.Parameters.Add(new SQLiteParameter("@name", name));
                
                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }


            }
            else return -1;
        }

        /// <summary>
        /// Re-encodes the icon as PNG before storing it and takes the filename from icon.name.
        /// </summary>
        public int updateMapIcon(ABmapIcon icon)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("update mapIcons set filename=@filename, image=@image where id=@id;", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", icon.id));
                comm.Parameters.Add(new SQLiteParameter("@filename", icon.name));
                // Encoding runs before the try, so a null icon image throws to the caller instead
                // of returning -1.
                comm.Parameters.Add(new SQLiteParameter("@image", imageToByteArray(icon.icon, ImageFormat.Png)));


                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }


            }
            else return -1;
        }

        /// <summary>
        /// Writes a command's type and device. The cast to object lets the conditional mix an enum
        /// with an int. IR commands are stored as convertToAbirtCommandCode(zone, slot), the same
        /// encoding that getCommandsList decodes.
        /// </summary>
        public int updateCommand(ABCommand com)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("update commands set type=@type, deviceId=@deviceId where id=@id;", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", com.id));
                // For IRT_COMMAND the object must really be an ABIRTCommand, otherwise the cast
                // throws before the try. Example: zone 4, slot 21 is stored as 4021.
                comm.Parameters.Add(new SQLiteParameter("@type", com.commandType != ABCommandType.IRT_COMMAND ? (object)com.commandType : convertToAbirtCommandCode(((ABIRTCommand)com).zone, ((ABIRTCommand)com).slot)));
                comm.Parameters.Add(new SQLiteParameter("@deviceId", com.device.id));


                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }


            }
            else return -1;
        }

        /// <summary>
        /// Stores the command's current coordinates exactly as given; widthRatio and heightRatio
        /// are not applied in this method.
        /// </summary>
        public int updateMapCommandPosition(ABMapCommand com,double widthRatio, double heightRatio)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Update mapCommands set coordinatesX=@coordinatesX, coordinatesY=@coordinatesY where id=@id;", conn);
                comm.Parameters.Add(new SQLiteParameter("@coordinatesX", com.coordinates.X));
                comm.Parameters.Add(new SQLiteParameter("@coordinatesY", com.coordinates.Y));
                comm.Parameters.Add(new SQLiteParameter("@id", com.id));

                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }


            }
            else return -1;
        }

        /// <summary>
        /// Label counterpart of updateMapCommandPosition: it writes coordinateX and coordinateY
        /// unchanged, matched by label id.
        /// </summary>
        public int updateMapLabelPosition(ABMapLabel com, double widthRatio, double heightRatio)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Update mapLabels set coordinateX=@coordinateX, coordinateY=@coordinateY where id=@id;", conn);
                comm.Parameters.Add(new SQLiteParameter("@coordinateX", com.coordinates.X));
                comm.Parameters.Add(new SQLiteParameter("@coordinateY", com.coordinates.Y));
                comm.Parameters.Add(new SQLiteParameter("@id", com.id));

                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }


            }
            else return -1;
        }

        /// <summary>
        /// Rewrites every column of a map command, including moving it to mapId. Every icon and the
        /// command must be non-null, since their ids are read before the try.
        /// </summary>
        public int updateMapCommand(ABMapCommand com, int mapId, double widthRatio, double heightRatio)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Update mapCommands set onIcon=@onIcon, offIcon=@offIcon, defaultIcon=@defaultIcon, upRunIcon=@upRunIcon, downRunIcon=@downRunIcon, upIcon=@upIcon, downIcon=@downIcon, halfwayIcon=@halfwayIcon, commandId=@commandId, coordinatesX=@coordinatesX, coordinatesY=@coordinatesY, name=@name, mapId=@mapId where id=@id;", conn);
                comm.Parameters.Add(new SQLiteParameter("@onIcon", com.onIcon.id));
                comm.Parameters.Add(new SQLiteParameter("@offIcon", com.offIcon.id));
                comm.Parameters.Add(new SQLiteParameter("@defaultIcon", com.defaultIcon.id));
                comm.Parameters.Add(new SQLiteParameter("@upRunIcon", com.upRunIcon.id));
                comm.Parameters.Add(new SQLiteParameter("@downRunIcon", com.downRunIcon.id));
                comm.Parameters.Add(new SQLiteParameter("@upIcon", com.upIcon.id));
                comm.Parameters.Add(new SQLiteParameter("@downIcon", com.downIcon.id));
                comm.Parameters.Add(new SQLiteParameter("@halfwayIcon", com.halfwayIcon.id));
                comm.Parameters.Add(new SQLiteParameter("@commandId", com.command.id));
                comm.Parameters.Add(new SQLiteParameter("@coordinatesX", com.coordinates.X));
                comm.Parameters.Add(new SQLiteParameter("@coordinatesY", com.coordinates.Y));
                comm.Parameters.Add(new SQLiteParameter("@name", com.name));
                comm.Parameters.Add(new SQLiteParameter("@mapId", mapId));
                comm.Parameters.Add(new SQLiteParameter("@id", com.id));


                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }


            }
            else return -1;
        }

        /// <summary>
        /// Runs the same insert as insertMapLabel, but the new id is only returned, never written
        /// into lab, so the caller's object keeps its old id.
        /// </summary>
        public int insertMapLabelWithoutAlteringOriginalObject(ABMapLabel lab, int mapId, double widthRatio, double heightRatio)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Insert into mapLabels (fontColor, fontSize, coordinateX, coordinateY, bold, labelText, mapId) " +
                    "VALUES (@fontColor, @fontSize, @coordinateX, @coordinateY, @bold, @labelText, @mapId); Select last_insert_rowid();", conn);
                comm.Parameters.Add(new SQLiteParameter("@fontColor", lab.color));
                comm.Parameters.Add(new SQLiteParameter("@fontSize", lab.size));
                comm.Parameters.Add(new SQLiteParameter("@coordinateX", lab.coordinates.X));
                comm.Parameters.Add(new SQLiteParameter("@coordinateY", lab.coordinates.Y));
                comm.Parameters.Add(new SQLiteParameter("@bold", lab.bold));
                comm.Parameters.Add(new SQLiteParameter("@labelText", lab.text));
                
                comm.Parameters.Add(new SQLiteParameter("@mapId", mapId));


                try
                {
                    int res = (Convert.ToInt32(comm.ExecuteScalar()));
                    return res;

                }
                catch
                {
                    return -1;
                }


            }
            else return -1;
        }

        /// <summary>
        /// Changes a label's primary key from oldId to newId. It returns newId whenever the
        /// statement runs, even if no row had oldId. The label argument is not read.
        /// </summary>
        public int updateMapLabelId(ABMapLabel label, int oldId, int newId)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("update mapLabels set id=@newId where id=@oldId;", conn);
                comm.Parameters.Add(new SQLiteParameter("@newId", newId));
                comm.Parameters.Add(new SQLiteParameter("@oldId", oldId));



                try
                {
                    comm.ExecuteNonQuery();
                    return newId;
                }
                catch
                {
                    return -1;
                }


            }
            else return -1;
        }

        /// <summary>
        /// Overwrites all label fields, mapId included, matched by lab.id.
        /// </summary>
        public int updateMapLabel(ABMapLabel lab,  int mapId, double widthRatio, double heightRatio)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("update mapLabels set fontColor=@fontColor, fontSize=@fontSize, coordinateX=@coordinateX, coordinateY=@coordinateY, bold=@bold, labelText=@labelText, mapId=@mapId where id=@id;", conn);
                comm.Parameters.Add(new SQLiteParameter("@fontColor", lab.color));
                comm.Parameters.Add(new SQLiteParameter("@fontSize", lab.size));
                comm.Parameters.Add(new SQLiteParameter("@coordinateX", lab.coordinates.X));
                comm.Parameters.Add(new SQLiteParameter("@coordinateY", lab.coordinates.Y));
                comm.Parameters.Add(new SQLiteParameter("@bold", lab.bold));
                comm.Parameters.Add(new SQLiteParameter("@labelText", lab.text));
                comm.Parameters.Add(new SQLiteParameter("@mapId", mapId));
                comm.Parameters.Add(new SQLiteParameter("@id", lab.id));


                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }


            }
            else return -1;
        }

        /// <summary>
        /// Updates the name and enabled flag of a zone row chosen by its table id, not by its
        /// progNumber. audioZoneExists finds that id from a progNumber.
        /// </summary>
        public int updateAudioZone(ttZone zona, int id)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("update audioZonesSources set name=@name, enabled=@enabled where id=@id;", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", id));
                comm.Parameters.Add(new SQLiteParameter("@enabled", zona.enabled));
                comm.Parameters.Add(new SQLiteParameter("@name", zona.name));
             

                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }


            }
            else return -1;
        }
        /// <summary>
        /// Renames a source row chosen by its table id; only the name column is written.
        /// </summary>
        public int updateAudioSource(ttObject zona, int id)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("update audioZonesSources set name=@name where id=@id;", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", id));
                comm.Parameters.Add(new SQLiteParameter("@name", zona.name));


                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }


            }
            else return -1;
        }
        /// <summary>
        /// Re-encodes the background as JPEG and rewrites name, background and viewOrder. JPEG is
        /// lossy, so every save compresses the image again.
        /// </summary>
        public int updateMap(ABMap map)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("update maps set name=@name, backgroundImage=@backgroundImage, backgroundName=@backgroundName, viewOrder=@viewOrder where id=@id;", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", map.id));
                comm.Parameters.Add(new SQLiteParameter("@backgroundName", map.background.name));
                comm.Parameters.Add(new SQLiteParameter("@backgroundImage", imageToByteArray(map.background.image, ImageFormat.Jpeg)));
                comm.Parameters.Add(new SQLiteParameter("@name", map.name));
                comm.Parameters.Add(new SQLiteParameter("@viewOrder", map.viewOrder));

                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }


            }
            else return -1;
        }

        /// <summary>
        /// Returns the virtual command address of a scenario, or 0 when none is stored or on error.
        /// 0 is also the value that updateScenarioCommandAddress treats as "remove".
        /// </summary>
        public byte getScenarioCommandAddress(int idscenario)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("select address from scenarioVirtualCommands where scenarioId=@scenarioId;", conn);
                comm.Parameters.Add(new SQLiteParameter("@scenarioId", idscenario));

                try
                {
                    using SQLiteDataReader dr = comm.ExecuteReader();
                    if (dr != null && !dr.IsClosed && dr.HasRows)
                    {
                        dr.Read();
                        return Convert.ToByte(dr["address"]);
                    }
                    else return 0;
                }
                catch
                {
                    return 0;
                }
            }
            else return 0;
        }

        /// <summary>
        /// Address 0 means the scenario has no virtual command: the row is deleted. Any other
        /// address updates the existing row. If no row exists, nothing is inserted;
        /// insertScenarioCommandAddress creates new rows.
        /// </summary>
        public int updateScenarioCommandAddress(int idscenario, byte address, byte line, byte branch, byte subbranch)
        {
            if (address == 0)
            {
                // The delete's result is not passed on, so this branch always returns 0.
                deleteScenarioCommandAddress(idscenario);
                return 0;
            }
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("update scenarioVirtualCommands set address= @address, line=@line, branch=@branch, subBranch=@subBranch where scenarioId=@scenarioId;", conn);
                comm.Parameters.Add(new SQLiteParameter("@address", address));
                comm.Parameters.Add(new SQLiteParameter("@scenarioId", idscenario));
                comm.Parameters.Add(new SQLiteParameter("@line", line));
                comm.Parameters.Add(new SQLiteParameter("@branch", branch));
                comm.Parameters.Add(new SQLiteParameter("@subBranch", subbranch));
       
                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }
        /// <summary>
        /// Removes a scenario's virtual command row.
        /// </summary>
        public int deleteScenarioCommandAddress(int idscenario)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("delete from scenarioVirtualCommands where scenarioId=@scenarioId;", conn);
                comm.Parameters.Add(new SQLiteParameter("@scenarioId", idscenario));

               
                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }
        /// <summary>
        /// Returns the row id of a scenario's virtual command, or 0 when there is none or the query
        /// fails.
        /// </summary>
        public int scenarioCommandExists(int idscenario)
        {

            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("select id from scenarioVirtualCommands where scenarioId=@scenarioId;", conn);
                comm.Parameters.Add(new SQLiteParameter("@scenarioId", idscenario));

                try
                {
                    using SQLiteDataReader dr = comm.ExecuteReader();
                    if (dr != null && !dr.IsClosed && dr.HasRows)
                    {
                        dr.Read();
                        return Convert.ToInt32(dr["id"]);
                    }
                    else
                    {
                        if (!dr.IsClosed) dr.Close();
                        return 0;
                    }
                }
                catch
                {
                    return 0;
                }
            }
            else return 0;
        }
        /// <summary>
        /// Finds a zone row by its program number and returns its table id, or 0 when it is absent
        /// or on error. Zones and sources share audioZonesSources and are told apart by type 'Z' or
        /// 'S'.
        /// </summary>
        public int audioZoneExists(short progArea)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("select id from audioZonesSources where type='Z' and progNumber=@progArea;", conn);
                comm.Parameters.Add(new SQLiteParameter("@progArea", progArea));

                try
                {
                    using SQLiteDataReader dr = comm.ExecuteReader();
                    if (dr != null && !dr.IsClosed && dr.HasRows)
                    {
                        dr.Read();
                        return Convert.ToInt32(dr["id"]);
                    }
                    else
                    {
                        if (!dr.IsClosed) dr.Close();
                        return 0;
                    }
                }
                catch
                {
                    return 0;
                }
            }
            else return 0;

        }
        /// <summary>
        /// Source counterpart of audioZoneExists, filtering on type 'S'.
        /// </summary>
        public int audioSourceExists(short progSource)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("select id from audioZonesSources where type='S' and progNumber=@progSource;", conn);
                comm.Parameters.Add(new SQLiteParameter("@progSource", progSource));

                try
                {
                    using SQLiteDataReader dr = comm.ExecuteReader();
                    if (dr != null && !dr.IsClosed && dr.HasRows)
                    {
                        dr.Read();
                        return Convert.ToInt32(dr["id"]);
                    }
                    else
                    {
                        if (!dr.IsClosed) dr.Close();
                        return 0;
                    }
                }
                catch
                {
                    return 0;
                }
            }
            else return 0;

        }

        /// <summary>
        /// insert a device for a scenario
        /// </summary>
        public int insertScenarioCommandAddress(int idscenario, byte address, byte line, byte branch, byte subbranch)
        {
            // Address 0 stores nothing and returns 0 without connecting, matching the
            // delete-on-zero rule of updateScenarioCommandAddress.
            if (address == 0) return 0;
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Insert into scenarioVirtualCommands (address, scenarioId, line, branch, subBranch) VALUES (@address, @scenarioId, @line, @branch, @subBranch); Select last_insert_rowid();", conn);
                comm.Parameters.Add(new SQLiteParameter("@address", address));
                comm.Parameters.Add(new SQLiteParameter("@scenarioId", idscenario));
                comm.Parameters.Add(new SQLiteParameter("@line", line));
                comm.Parameters.Add(new SQLiteParameter("@branch", branch));
                comm.Parameters.Add(new SQLiteParameter("@subBranch", subbranch));

                try
                {
                    int res = (Convert.ToInt32(comm.ExecuteScalar()));
                    return res;

                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }
        /// <summary>
        /// Creates the base devices row for any family and writes the new id into dev.id. Family
        /// tables such as thermostat status, outlets and cameras are filled by separate calls that
        /// need that id. The address is taken as int here, while most readers narrow it to byte.
        /// </summary>
        public int insertDevice(Device dev, int address, byte line, byte branch, byte subbranch, short startingState)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Insert into devices (name, address, family, line, branch, subBranch, startingValue) VALUES (@name, @address, @family, @line, @branch, @subBranch, @startingState); Select last_insert_rowid();", conn);
                comm.Parameters.Add(new SQLiteParameter("@name", dev.name));
                comm.Parameters.Add(new SQLiteParameter("@address", address));
                comm.Parameters.Add(new SQLiteParameter("@line", line));
                comm.Parameters.Add(new SQLiteParameter("@branch", branch));
                comm.Parameters.Add(new SQLiteParameter("@subBranch", subbranch));
                comm.Parameters.Add(new SQLiteParameter("@family", (byte)dev.family));
                // startingState fills startingValue, which getDevicesList reads only for technical
                // alarms.
                comm.Parameters.Add(new SQLiteParameter("@startingState", startingState));

                try
                {
                    int res = (Convert.ToInt32(comm.ExecuteScalar()));
                    dev.id = res;
                    return res;

                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }
        /// <summary>
        /// task.weekBmp goes into the daysBmp column, and the new row id is written back into
        /// task.id.
        /// </summary>
        public int insertScheduledTask(scheduledTask task)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Insert into schedulerTasks (monthsBmp, daysBmp, hour, minute, scenarioId ) VALUES (@monthsBmp, @daysBmp, @hour, @minute, @scenarioId); Select last_insert_rowid();", conn);
                comm.Parameters.Add(new SQLiteParameter("@monthsBmp", task.monthsBmp));
                comm.Parameters.Add(new SQLiteParameter("@daysBmp", task.weekBmp));
                comm.Parameters.Add(new SQLiteParameter("@hour", task.hour));
                comm.Parameters.Add(new SQLiteParameter("@minute", task.minute));
                comm.Parameters.Add(new SQLiteParameter("@scenarioId", task.scenarioId));

                try
                {
                    int res = (Convert.ToInt32(comm.ExecuteScalar()));
                    task.id = res;
                    return res;

                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }

        /// <summary>
        /// Inserts with type fixed to 'Z' and writes the new row id into zona.id.
        /// </summary>
        public int insertAudioZone(ttZone zona) 
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Insert into audioZonesSources (type, progNumber, name, enabled) VALUES ('Z', @progNumber, @name, @enabled); Select last_insert_rowid();", conn);
                comm.Parameters.Add(new SQLiteParameter("@progNumber", zona.progNumber));
                comm.Parameters.Add(new SQLiteParameter("@name", zona.name));
                comm.Parameters.Add(new SQLiteParameter("@enabled", zona.enabled));
            
                    

                try
                {
                    int res = (Convert.ToInt32(comm.ExecuteScalar()));
                    zona.id = res;
                    return res;

                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }
        /// <summary>
        /// Inserts with type 'S' and enabled always true, and writes the new row id into source.id.
        /// </summary>
        public int insertAudioSource(ttObject source)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Insert into audioZonesSources (type, progNumber, name, enabled) VALUES ('S', @progNumber, @name, @enabled); Select last_insert_rowid();", conn);
                comm.Parameters.Add(new SQLiteParameter("@progNumber", source.progNumber));
                comm.Parameters.Add(new SQLiteParameter("@name", source.name));
                comm.Parameters.Add(new SQLiteParameter("@enabled", true));



                try
                {
                    int res = (Convert.ToInt32(comm.ExecuteScalar()));
                    source.id = res;
                    return res;

                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }
        /// <summary>
        /// Stores the background as JPEG and writes the new id into map.id. The map's commands and
        /// labels are not inserted here; insertMapCommand and insertMapLabel take the map id
        /// separately.
        /// </summary>
        public int insertMap(ABMap map)
        {
            if (connect() == 0) 
            {
                SQLiteCommand comm = new SQLiteCommand("Insert into maps (name, backgroundImage, backgroundName, viewOrder) VALUES (@name, @backgroundImage, @backgroundName, @viewOrder); Select last_insert_rowid();", conn);
                comm.Parameters.Add(new SQLiteParameter("@backgroundName", map.background.name));
                comm.Parameters.Add(new SQLiteParameter("@backgroundImage", imageToByteArray(map.background.image, ImageFormat.Jpeg)));
                comm.Parameters.Add(new SQLiteParameter("@name", map.name));
                comm.Parameters.Add(new SQLiteParameter("@viewOrder", map.viewOrder));

                try
                {
                    int res = (Convert.ToInt32(comm.ExecuteScalar()));
                    map.id = res;
                    return res;

                }
                catch
                {
                    return -1;
                }

            }
            else return -1;
        }
        /// <summary>
        /// Runs the given DDL text as is, with no quoting or parameters. Returns ExecuteNonQuery's
        /// result, or -1 on error or when connecting fails.
        /// </summary>
        public int createTable(string ddlstatement)
        {
            if (connect() == 0)
                using (SQLiteCommand comm = new SQLiteCommand(ddlstatement, conn))
                {
                    try
                    {
                        return comm.ExecuteNonQuery();
                    }
                    catch
                    {
                        return -1;
                    }
                }
            else return -1;
        }
        /// <summary>
        /// Quotes only the table name. columnDecl is inserted raw, so it can carry a type and a
        /// default. Example: columnDecl "lux INTEGER DEFAULT 0" on devices gives ALTER TABLE
        /// `devices` ADD COLUMN lux INTEGER DEFAULT 0.
        /// </summary>
        public int addColumnToTable(string columnDecl, string tablename) {
            if (connect() == 0)
                using (SQLiteCommand comm = new SQLiteCommand("ALTER TABLE " + quoteIdentifier(tablename) + " ADD COLUMN " + columnDecl, conn))
                {
                    try
                    {
                        return comm.ExecuteNonQuery();
                    }
                    catch
                    {
                        return -1;
                    }
                }
            else return -1;
        }
        /// <summary>
        /// Tests whether a table exists by selecting from it. Returns 0 when the SELECT runs, and
        /// -1 when it throws, as it does for a missing table, or when connecting fails. The reader
        /// is closed right away without reading rows.
        /// </summary>
        public int checkIfTableExists(string tablename)
        {
            if (connect() == 0)
                using (SQLiteCommand comm = new SQLiteCommand("Select * from " + quoteIdentifier(tablename), conn))
                {
                    try
                    {
                        SQLiteDataReader dr = comm.ExecuteReader();
                        // An existing but empty table still opens a reader, so the result is 0
                        // whatever the row count.
                        if (dr != null && !dr.IsClosed)
                        {
                            dr.Close();
                            return 0;
                        }
                        else
                        {
                            if (!dr.IsClosed) dr.Close();
                            return -1;
                        }
                    }
                    catch
                    {
                        return -1;
                    }
                }
            else return -1;
        }

        /// <summary>
        /// Loads zone rows with enabled flag, program number and name. The table id is not copied
        /// into the objects.
        /// </summary>
        public List<ttZone> getZonesList()
        {
            if(connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Select * from audioZonesSources where type='Z'",conn);
                try
                {
                    SQLiteDataReader dr = comm.ExecuteReader();
                    if(dr!=null && !dr.IsClosed && dr.HasRows)
                    {
                        List<ttZone> list = new List<ttZone>();
                        while (dr.Read())
                        {
                            ttZone lab = new ttZone();
                            lab.enabled = Convert.ToBoolean(dr["enabled"]);
                            lab.progNumber = Convert.ToInt16(dr["progNumber"]);
                            lab.name = dr["name"].ToString();
                            list.Add(lab);
                        }
                        return list;
                    }
                    else
                    {
                        if (!dr.IsClosed) dr.Close();
                        return new List<ttZone>();
                    }
                }
                catch
                {
                    return null;
                }
            }
            else return null;
        }
        /// <summary>
        /// Loads source rows with only program number and name.
        /// </summary>
        public List<ttObject> getSourcesList()
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Select * from audioZonesSources where type='S'", conn);
                try
                {
                    SQLiteDataReader dr = comm.ExecuteReader();
                    if (dr != null && !dr.IsClosed && dr.HasRows)
                    {
                        List<ttObject> list = new List<ttObject>();
                        while (dr.Read())
                        {
                            ttObject lab = new ttObject();
                            lab.progNumber = Convert.ToInt16(dr["progNumber"]);
                            lab.name = dr["name"].ToString();
                            list.Add(lab);
                        }
                        return list;
                    }
                    else
                    {
                        if (!dr.IsClosed) dr.Close();
                        return new List<ttObject>();
                    }
                }
                catch
                {
                    return null;
                }
            }
            else return null;
        }

        /// <summary>
        /// Same probe as checkIfTableExists, but selects only the named column, so a missing column
        /// and a missing table both give -1.
        /// </summary>
        public int checkIfColumnExists(string tablename, string fieldname)
        {
            if (connect() == 0)
                using (SQLiteCommand comm = new SQLiteCommand("Select " + quoteIdentifier(fieldname) + " from " + quoteIdentifier(tablename), conn))
                {
                    try
                    {
                        SQLiteDataReader dr = comm.ExecuteReader();
                        if (dr != null && !dr.IsClosed)
                        {
                            dr.Close();
                            return 0;
                        }
                        else
                        {
                            if (!dr.IsClosed) dr.Close();
                            return -1;
                        }
                    }
                    catch
                    {
                        return -1;
                    }
                }
            else return -1;
        }

        /// <summary>
        /// Adds a new named setting and returns its row id. It inserts without checking whether the
        /// name is already present.
        /// </summary>
        public int insertParameter(string name, string val)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Insert into parameters (name, val) VALUES (@name, @val); Select last_insert_rowid();", conn);
                comm.Parameters.Add(new SQLiteParameter("@val", val));
                comm.Parameters.Add(new SQLiteParameter("@name", name));

                try
                {
                    int res = (Convert.ToInt32(comm.ExecuteScalar()));
                    return res;

                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }

        /// <summary>
        /// Packs an IR zone and slot into one int as zone*1000+slot. Example: zone 3, slot 12 gives
        /// 3012. slot is a byte, at most 255, so it never reaches the thousands, and
        /// convertFromAbirtCommandCode can split the value back.
        /// </summary>
        public int convertToAbirtCommandCode(byte zone, byte slot)
        {
            
            // Example: zone 0, slot 200 gives 200, which getCommandsList reads back as a plain
            // type because it is not above 256.
            return zone * 1000 + slot;
        }

        /// <summary>
        /// Stores a command with the same type encoding as updateCommand and writes the new id into
        /// com.id.
        /// </summary>
        public int insertCommand(ABCommand com)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Insert into commands (deviceId, type) VALUES (@deviceId, @type); Select last_insert_rowid();", conn);
                comm.Parameters.Add(new SQLiteParameter("@deviceId", com.device.id));
                // A plain command stores its enum value. An IRT_COMMAND stores the packed
                // zone/slot code and requires com to be an ABIRTCommand.
                if(com.commandType!=ABCommandType.IRT_COMMAND)
                    comm.Parameters.Add(new SQLiteParameter("@type", com.commandType));
                else comm.Parameters.Add(new SQLiteParameter("@type", convertToAbirtCommandCode(((ABIRTCommand)com).zone, ((ABIRTCommand)com).slot)));

                try
                {
                    int res = (Convert.ToInt32(comm.ExecuteScalar()));
                    com.id = res;
                    return res;

                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }

        /// <summary>
        /// Stores a map command with all eight icon ids and its command id, then writes the new row
        /// id into com.id. Every icon and the command must be set, since their ids are read before
        /// the try.
        /// </summary>
        public int insertMapCommand(ABMapCommand com, int mapId, double widthRatio, double heightRatio)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Insert into mapCommands (onIcon, offIcon, defaultIcon, upRunIcon, downRunIcon, upIcon, downIcon, halfwayIcon, commandId, coordinatesX, coordinatesY, name, mapId) " +
                    "VALUES (@onIcon, @offIcon, @defaultIcon, @upRunIcon, @downRunIcon, @upIcon, @downIcon, @halfwayIcon, @commandId, @coordinatesX, @coordinatesY, @name, @mapId); Select last_insert_rowid();", conn);
                comm.Parameters.Add(new SQLiteParameter("@onIcon", com.onIcon.id));
                comm.Parameters.Add(new SQLiteParameter("@offIcon", com.offIcon.id));
                comm.Parameters.Add(new SQLiteParameter("@defaultIcon", com.defaultIcon.id));
                comm.Parameters.Add(new SQLiteParameter("@upRunIcon", com.upRunIcon.id));
                comm.Parameters.Add(new SQLiteParameter("@downRunIcon", com.downRunIcon.id));
                comm.Parameters.Add(new SQLiteParameter("@upIcon", com.upIcon.id));
                comm.Parameters.Add(new SQLiteParameter("@downIcon", com.downIcon.id));
                comm.Parameters.Add(new SQLiteParameter("@halfwayIcon", com.halfwayIcon.id));
                comm.Parameters.Add(new SQLiteParameter("@commandId", com.command.id));
                comm.Parameters.Add(new SQLiteParameter("@coordinatesX", com.coordinates.X));
                comm.Parameters.Add(new SQLiteParameter("@coordinatesY", com.coordinates.Y));
                comm.Parameters.Add(new SQLiteParameter("@name", com.name));
                comm.Parameters.Add(new SQLiteParameter("@mapId", mapId));

                try
                {
                    int res = (Convert.ToInt32(comm.ExecuteScalar()));
                    com.id = res;
                    return res;

                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }
        /// <summary>
        /// Stores a label on mapId and writes the new row id into lab.id.
        /// </summary>
        public int insertMapLabel(ABMapLabel lab, int mapId, double widthRatio, double heightRatio)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Insert into mapLabels (fontColor, fontSize, coordinateX, coordinateY, bold, labelText, mapId) " +
                    "VALUES (@fontColor, @fontSize, @coordinateX, @coordinateY, @bold, @labelText, @mapId); Select last_insert_rowid();", conn);
                comm.Parameters.Add(new SQLiteParameter("@fontColor", lab.color));
                comm.Parameters.Add(new SQLiteParameter("@fontSize", lab.size));
                comm.Parameters.Add(new SQLiteParameter("@coordinateX", lab.coordinates.X));
                comm.Parameters.Add(new SQLiteParameter("@coordinateY", lab.coordinates.Y));
                comm.Parameters.Add(new SQLiteParameter("@bold", lab.bold));
                comm.Parameters.Add(new SQLiteParameter("@labelText", lab.text));
                comm.Parameters.Add(new SQLiteParameter("@mapId", mapId));

                try
                {
                    int res = (Convert.ToInt32(comm.ExecuteScalar()));
                    lab.id = res;
                    return res;
                    
                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }

        /// <summary>
        /// Renames the rule only; groups and actions are saved through their own insert and update
        /// methods.
        /// </summary>
        public int updateLogicRule(ABLogicsRule regola)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("update logicsRules set name=@name where id=@id", conn);
                comm.Parameters.Add(new SQLiteParameter("@name", regola.name));
                comm.Parameters.Add(new SQLiteParameter("@id", regola.id));

                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }
        /// <summary>
        /// Inserts the rule, then each conditionals group with its conditionals, then each action.
        /// The list index is passed as the order, so reading back by evaluationOrder and
        /// executionOrder restores list order. Each child's returned id, -1 included, is stored on
        /// that child, and the rule's id is set last.
        /// </summary>
        public int insertLogicRule(ABLogicsRule regola)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Insert into logicsRules (name) VALUES (@name); Select last_insert_rowid();", conn);
                comm.Parameters.Add(new SQLiteParameter("@name", regola.name));
                
                try
                {
                    // res is the new rule id, which every child insert needs as its ruleId.
                    int res = Convert.ToInt32(comm.ExecuteScalar());
                    for (int i = 0; i < regola.conditionals.Count; i++)
                    {
                        // insertConditionalsGroup in turn inserts that group's conditionals under
                        // the new group id.
                        regola.conditionals[i].id=insertConditionalsGroup(regola.conditionals[i],res,i);
                    }
                    for (int i = 0; i < regola.actions.Count; i++)
                    {
                        regola.actions[i].id=insertAction(regola.actions[i],res,i);
                    }
                    regola.id = res;
                    return res;
                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }
        /// <summary>
        /// Rewrites a conditional by id, also moving it to groupId and setting its evaluationOrder
        /// to order. Enums are stored as bytes, matching the casts in getConditionalsList.
        /// </summary>
        public int updateConditional(ABLogicsConditional condizione, int groupId, int order)
        {

            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("UPDATE logicsConditionals SET deviceType=@deviceType, deviceId=@deviceId, conditionType=@conditionType, conditionValue=@conditionValue, operator=@operator, groupId=@groupId, negate=@negate, evaluationOrder=@evaluationOrder WHERE id=@id;", conn);
                comm.Parameters.Add(new SQLiteParameter("@deviceType", (byte)condizione.devType));
                comm.Parameters.Add(new SQLiteParameter("@deviceId", condizione.devId));
                comm.Parameters.Add(new SQLiteParameter("@conditionType", (byte)condizione.type));
                comm.Parameters.Add(new SQLiteParameter("@conditionValue", condizione.val));
                comm.Parameters.Add(new SQLiteParameter("@operator", (byte)condizione.logicalOperator));
                comm.Parameters.Add(new SQLiteParameter("@groupId", groupId));
                comm.Parameters.Add(new SQLiteParameter("@negate", condizione.not));
                comm.Parameters.Add(new SQLiteParameter("@evaluationOrder", order));
                comm.Parameters.Add(new SQLiteParameter("@id", condizione.id));

                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }

            }
            else return -1;

        }
        /// <summary>
        /// Inserts a conditional under groupId at position order and writes the new id into
        /// condizione.id.
        /// </summary>
        public int insertConditional(ABLogicsConditional condizione, int groupId, int order)
        {

            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Insert into logicsConditionals (deviceType, deviceId, conditionType, conditionValue, operator, groupId, negate, evaluationOrder) VALUES (@deviceType, @deviceId, @conditionType, @conditionValue, @operator, @groupId, @negate, @evaluationOrder); Select last_insert_rowid();", conn);
                comm.Parameters.Add(new SQLiteParameter("@deviceType", (byte)condizione.devType));
                comm.Parameters.Add(new SQLiteParameter("@deviceId", condizione.devId));
                comm.Parameters.Add(new SQLiteParameter("@conditionType", (byte)condizione.type));
                comm.Parameters.Add(new SQLiteParameter("@conditionValue", condizione.val));
                comm.Parameters.Add(new SQLiteParameter("@operator", (byte)condizione.logicalOperator));
                comm.Parameters.Add(new SQLiteParameter("@groupId", groupId));
                comm.Parameters.Add(new SQLiteParameter("@negate", condizione.not));
                comm.Parameters.Add(new SQLiteParameter("@evaluationOrder", order));

                try
                {
                    int res = (Convert.ToInt32(comm.ExecuteScalar()));
                    condizione.id = res;
                    return res;

                }
                catch
                {
                    return -1;
                }

            }
            else return -1;

        }
        /// <summary>
        /// Inserts an action under ruleId at position order and writes the new id into azione.id.
        /// </summary>
        public int insertAction(ABLogicsAction azione, int ruleId, int order)
        {

            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Insert into logicsActions (deviceType, deviceId, actionType, actionValue, ruleId, executionOrder) VALUES (@deviceType, @deviceId, @actionType, @actionValue, @ruleId, @executionOrder); Select last_insert_rowid();", conn);
                comm.Parameters.Add(new SQLiteParameter("@deviceType", (byte)azione.devType));
                comm.Parameters.Add(new SQLiteParameter("@deviceId", azione.devId));
                comm.Parameters.Add(new SQLiteParameter("@actionType", (byte)azione.type));
                comm.Parameters.Add(new SQLiteParameter("@actionValue", azione.val));
                comm.Parameters.Add(new SQLiteParameter("@ruleId", ruleId));
                comm.Parameters.Add(new SQLiteParameter("@executionOrder", order));
               
                
                try
                {
                    int res = (Convert.ToInt32(comm.ExecuteScalar()));
                    azione.id = res;
                    return res;

                }
                catch
                {
                    return -1;
                }

            }
            else return -1;
        }

        /// <summary>
        /// Updates the group row, then syncs its conditionals. An id of 0 marks a new conditional
        /// to insert; any other id is updated. Each entry in CTD is then deleted by id. Positions
        /// are renumbered from the list index.
        /// </summary>
        public int updateConditionalsGroup(ABLogicsConditionalsGroup gruppo, int ruleId, int order) 
        {

            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Update logicsConditionalsGroups SET operator=@operator, ruleId=@ruleId, negate=@negate, evaluationOrder=@evaluationOrder, name=@name where id=@id;", conn);
                comm.Parameters.Add(new SQLiteParameter("@operator", (byte)gruppo.logicalOperator));
                comm.Parameters.Add(new SQLiteParameter("@ruleId", ruleId));
                comm.Parameters.Add(new SQLiteParameter("@negate", gruppo.not));
                comm.Parameters.Add(new SQLiteParameter("@evaluationOrder", order));
                comm.Parameters.Add(new SQLiteParameter("@name", gruppo.name));
                comm.Parameters.Add(new SQLiteParameter("@id", gruppo.id));

                try
                {
                    comm.ExecuteNonQuery();
                    for (int i = 0; i < gruppo.conditionals.Count; i++)
                    {
                        // Example: conditionals with ids 0, 14 and 9 become an insert at order 0,
                        // followed by updates of 14 to order 1 and 9 to order 2.
                        if (gruppo.conditionals[i].id == 0) gruppo.conditionals[i].id = insertConditional(gruppo.conditionals[i], gruppo.id, i);
                        else updateConditional(gruppo.conditionals[i], gruppo.id, i);
                    }
                    // Conditionals listed in CTD are deleted by id after the inserts and updates;
                    // their delete results are not checked.
                    foreach (ABLogicsConditional cond in gruppo.CTD)
                    {
                        deleteConditional(cond.id);
                    }
                    return 0;
                }
                catch
                {
                    return -1;
                }

            }
            else return -1;

        }
        /// <summary>
        /// Inserts the group, then each of its conditionals under the new id with the list index as
        /// order. gruppo.id is set only after the children are inserted.
        /// </summary>
        public int insertConditionalsGroup(ABLogicsConditionalsGroup gruppo, int ruleId, int order)
        {

            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Insert into logicsConditionalsGroups (operator, ruleId, negate, evaluationOrder, name) VALUES (@operator, @ruleId, @negate, @evaluationOrder, @name); Select last_insert_rowid();", conn);
                comm.Parameters.Add(new SQLiteParameter("@operator", (byte)gruppo.logicalOperator));
                comm.Parameters.Add(new SQLiteParameter("@ruleId", ruleId));
                comm.Parameters.Add(new SQLiteParameter("@negate", gruppo.not));
                comm.Parameters.Add(new SQLiteParameter("@evaluationOrder", order));
                comm.Parameters.Add(new SQLiteParameter("@name", gruppo.name));

                try
                {
                    int res = (Convert.ToInt32(comm.ExecuteScalar()));
                    for (int i = 0; i < gruppo.conditionals.Count; i++)
                    {
                        gruppo.conditionals[i].id = insertConditional(gruppo.conditionals[i], res, i);
                    }
                    gruppo.id = res;
                    return res;

                }
                catch
                {
                    return -1;
                }

            }
            else return -1;

        }

        /// <summary>
        /// Stores the icon as PNG together with its file name and writes the new id into ico.id.
        /// </summary>
        public int insertMapIcon(ABmapIcon ico)
        { 
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Insert into mapIcons (filename, image) VALUES (@filename, @image); Select last_insert_rowid();", conn);
                comm.Parameters.Add(new SQLiteParameter("@filename", ico.name));
                
                comm.Parameters.Add(new SQLiteParameter("@image", imageToByteArray(ico.icon, ImageFormat.Png)));
                

                try
                {
                    int res = (Convert.ToInt32(comm.ExecuteScalar()));
                    ico.id = res;
                    return res;

                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }


        /// <summary>
        /// Removes one icon row; map commands that reference it by id are not changed here.
        /// </summary>
        public int deleteMapIcon(int iconId)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("delete from mapIcons where id=@id;", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", iconId));

                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }
        /// <summary>
        /// Removes one map command by its id.
        /// </summary>
        public int deleteMapCommand(int commandId)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("delete from mapCommands where id=@id;", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", commandId));

                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }
        /// <summary>
        /// Removes one map label by its id.
        /// </summary>
        public int deleteMapLabel(int commandId)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("delete from mapLabels where id=@id;", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", commandId));

                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }

        /// <summary>
        /// Sets only the viewOrder of one map.
        /// </summary>
        public int updateMapOrder(int mapid, int maporder)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("update maps set viewOrder=@order where id=@id;", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", mapid));
                comm.Parameters.Add(new SQLiteParameter("@order", maporder));

                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }

        /// <summary>
        /// Removes one command row; map commands that point to it through commandId are left as
        /// they are.
        /// </summary>
        public int deleteCommand(int commandId)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("delete from commands where id=@id;", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", commandId));

                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }

        /// <summary>
        /// Removes only the map row; its mapCommands and mapLabels rows are removed through
        /// deleteMapCommand and deleteMapLabel.
        /// </summary>
        public int deleteMap(int mapId)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("delete from maps where id=@id;", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", mapId));

                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }

        /// <summary>
        /// Removes every zone row and keeps the sources.
        /// </summary>
        public int deleteZones()
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("delete from audioZonesSources where type='Z';", conn);
               


                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }
        /// <summary>
        /// Removes every source row and keeps the zones.
        /// </summary>
        public int deleteSources()
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("delete from audioZonesSources where type='S';", conn);
               


                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }

        /// <summary>
        /// Removes zones whose progNumber is strictly above num. Example: num 4 keeps zones 1..4
        /// and removes 5 and up.
        /// </summary>
        public int deleteZonesGreaterThan(int num)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("delete from audioZonesSources where progNumber>@num AND type='Z';", conn);
                comm.Parameters.Add(new SQLiteParameter("@num", num));


                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }
        /// <summary>
        /// Source counterpart of deleteZonesGreaterThan, also keeping progNumber equal to num.
        /// </summary>
        public int deleteSourcesGreaterThan(int num)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("delete from audioZonesSources where progNumber>@num AND type='S';", conn);
                comm.Parameters.Add(new SQLiteParameter("@num", num));


                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }

        /// <summary>
        /// Rewrites the base devices row for dev.id, family included. startingValue is not in the
        /// SET list, so it keeps the value stored by insertDevice.
        /// </summary>
        public int updateDevice(Device dev, int address, byte line, byte branch, byte subbranch)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Update devices set name=@name, address=@address, family=@family, line=@line, branch=@branch, subBranch=@subBranch where id=@id", conn);
                comm.Parameters.Add(new SQLiteParameter("@name", dev.name));
                comm.Parameters.Add(new SQLiteParameter("@address", address));
                comm.Parameters.Add(new SQLiteParameter("@family", (byte)dev.family));
                comm.Parameters.Add(new SQLiteParameter("@line", line));
                comm.Parameters.Add(new SQLiteParameter("@branch", branch));
                comm.Parameters.Add(new SQLiteParameter("@subBranch", subbranch));
                comm.Parameters.Add(new SQLiteParameter("@id", dev.id));

                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }

            }
            else return -1;
        }

        /// <summary>
        /// Rewrites every field of a task by id, with weekBmp going into daysBmp as in
        /// insertScheduledTask.
        /// </summary>
        public int updateScheduledTask(scheduledTask task)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Update schedulerTasks set monthsBmp=@monthsBmp, daysBmp=@daysBmp, hour=@hour, minute=@minute, scenarioId=@scenarioId where id=@id", conn);
                comm.Parameters.Add(new SQLiteParameter("@monthsBmp", task.monthsBmp));
                comm.Parameters.Add(new SQLiteParameter("@daysBmp", task.weekBmp));
                comm.Parameters.Add(new SQLiteParameter("@hour", task.hour));
                comm.Parameters.Add(new SQLiteParameter("@minute", task.minute));
                comm.Parameters.Add(new SQLiteParameter("@scenarioId", task.scenarioId));
                comm.Parameters.Add(new SQLiteParameter("@id", task.id));

                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }

            }
            else return -1;
        }

        /// <summary>
        /// Removes a device's camera row; the devices row stays until deleteDevice runs.
        /// </summary>
        public int deleteIPCamera(int deviceId)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("delete from IPCameras where deviceid=@id;", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", deviceId));
                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }
        /// <summary>
        /// Removes both seasons' chrono programs for a thermostat.
        /// </summary>
        public int deleteChronoSets(int deviceId)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("delete from chronoSets where thermostatId=@id;", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", deviceId));
                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }
        /// <summary>
        /// Removes every conditional of a group. deleteLogicsConditionalsGroup calls it once the
        /// group row is gone.
        /// </summary>
        public int deleteLogicsConditionals(int groupId)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("delete from logicsConditionals where groupId=@id;", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", groupId));
                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }
        /// <summary>
        /// Removes every action of a rule, matched on ruleId.
        /// </summary>
        public int deleteLogicsActions(int ruleId)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("delete from logicsActions where ruleId=@id;", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", ruleId));
                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }
        /// <summary>
        /// Removes one action by id, with the same statement as deleteAction.
        /// </summary>
        public int deleteLogicsAction(int Id)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("delete from logicsActions where id=@id;", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", Id));
                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }
        /// <summary>
        /// Deletes the group row and then its conditionals. The result of the second delete is
        /// ignored, so 0 is returned once the first statement runs.
        /// </summary>
        public int deleteLogicsConditionalsGroup(int groupId)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("delete from logicsConditionalsGroups where id=@id;", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", groupId));
                try
                {
                    comm.ExecuteNonQuery();
                    deleteLogicsConditionals(groupId);
                    return 0;
                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }
        /// <summary>
        /// Deletes the rule row, then each group listed in regola.conditionals together with its
        /// conditionals, and finally all actions with this ruleId. Groups are taken from the
        /// in-memory rule, while actions are removed by ruleId.
        /// </summary>
        public int deleteLogicsRule(ABLogicsRule regola)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("delete from logicsRules where id=@id;", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", regola.id));
                try
                {
                    comm.ExecuteNonQuery();
                    foreach (ABLogicsConditionalsGroup gruppo in regola.conditionals)
                    {
                        deleteLogicsConditionalsGroup(gruppo.id);
                    }
                    deleteLogicsActions(regola.id);
                    return 0;
                }
                catch
                {
                    return -1;
                }

            }
            else return -1;
        }
        /// <summary>
        /// Removes an outlet's priority row, matched by device id.
        /// </summary>
        public int deletePowerOutlet(int deviceId)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("delete from managedPowerOutlets where deviceid=@id;", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", deviceId));
                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }
        /// <summary>
        /// Removes every step with this scenarioNumber. The scenario's devices row, virtual command
        /// and scheduler tasks each have their own delete methods.
        /// </summary>
        public int deleteScenario(int deviceId)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("delete from scenarios where scenarioNumber=@id;", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", deviceId));
                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }
        /// <summary>
        /// Removes one action by its id.
        /// </summary>
        public int deleteAction(int actionId)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("delete from logicsActions where id=@id;", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", actionId));
                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }
        /// <summary>
        /// Removes one conditional by its id.
        /// </summary>
        public int deleteConditional(int conditionalId)
        {

            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("delete from logicsConditionals where id=@id;", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", conditionalId));
                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }
        /// <summary>
        /// Removes only the group row. Its conditionals stay unless deleteConditionalsByGroup is
        /// also called, whereas deleteLogicsConditionalsGroup removes both.
        /// </summary>
        public int deleteConditionalsGroup(int conditionalGroupId)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("delete from logicsConditionalsGroups where id=@id;", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", conditionalGroupId));
                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }
        /// <summary>
        /// Removes every conditional whose groupId matches.
        /// </summary>
        public int deleteConditionalsByGroup(int conditionalGroupId)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("delete from logicsConditionals where groupId=@id;", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", conditionalGroupId));
                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }

        /// <summary>
        /// Removes only the base devices row. Family tables keyed by the same device id keep their
        /// rows until their own delete methods run.
        /// </summary>
        public int deleteDevice(int deviceId)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("delete from devices where id=@id;", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", deviceId));
                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }

        /// <summary>
        /// Rewrites a scenario step by cmd.id, including which scenario number it belongs to.
        /// </summary>
        internal int updateScenarioCommad(scenarioCommand cmd, int snum)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("update scenarios set scenarioNumber=@scenarioNumber, deviceItemId=@deviceItemId, scenarioCommandFunction=@scenarioCommandFunction, timeDelay=@timeDelay, referenceValue=@referenceValue, [order]=@order where id=@id", conn);
                comm.Parameters.Add(new SQLiteParameter("@scenarioNumber", snum));
                comm.Parameters.Add(new SQLiteParameter("@deviceItemId", cmd.deviceId));
                comm.Parameters.Add(new SQLiteParameter("@scenarioCommandFunction", cmd.commandFunction));
                comm.Parameters.Add(new SQLiteParameter("@timeDelay", cmd.timeDelay));
                comm.Parameters.Add(new SQLiteParameter("@referenceValue", cmd.refvalue));
                comm.Parameters.Add(new SQLiteParameter("@order", cmd.order));
                comm.Parameters.Add(new SQLiteParameter("@id", cmd.id));

                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }

            }
            else return -1;
        }

        /// <summary>
        /// Changes only the position of one scenario step.
        /// </summary>
        internal int updateScenarioCommandOrder(int cmdid, int cmdorder)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("update scenarios set [order]=@order where id=@id;", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", cmdid));
                comm.Parameters.Add(new SQLiteParameter("@order", cmdorder));
            
                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }

            }
            else return -1;
        }

        /// <summary>
        /// Removes every scheduler task that starts the given scenario.
        /// </summary>
        internal int deleteScheduledTasksByScenarioId(int scenarioId)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("delete from schedulerTasks where scenarioId=@id;", conn);
                comm.Parameters.Add(new SQLiteParameter("@id", scenarioId));
                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }

        /// <summary>
        /// Rewrites an action by id, also setting its ruleId and setting executionOrder to order.
        /// </summary>
        public int updateAction(ABLogicsAction azione, int ruleId, int order)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("update logicsActions set deviceType=@deviceType, deviceId=@deviceId, actionType=@actionType, actionValue=@actionValue, ruleId=@ruleId, executionOrder=@executionOrder where id =@id;", conn);
                comm.Parameters.Add(new SQLiteParameter("@deviceType", (byte)azione.devType));
                comm.Parameters.Add(new SQLiteParameter("@deviceId", azione.devId));
                comm.Parameters.Add(new SQLiteParameter("@actionType", (byte)azione.type));
                comm.Parameters.Add(new SQLiteParameter("@actionValue", azione.val));
                comm.Parameters.Add(new SQLiteParameter("@ruleId", ruleId));
                comm.Parameters.Add(new SQLiteParameter("@executionOrder", order));
                comm.Parameters.Add(new SQLiteParameter("@id", azione.id));

                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }

            }
            else return -1;
        }
        /// <summary>
        /// Stores weekbmp in weekBitmap and monthsBmp in yearBitmap, then writes the new id into
        /// slot.id.
        /// </summary>
        public int insertTimeSlot(ABTimeSlot slot)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("Insert into timeSlots (weekBitmap, yearBitmap, startHour, startMinute, endHour, endMinute, name) VALUES (@weekBitmap, @yearBitmap, @startHour, @startMinute, @endHour, @endMinute, @name); Select last_insert_rowid();", conn);
                comm.Parameters.Add(new SQLiteParameter("@weekBitmap", slot.weekbmp));
                comm.Parameters.Add(new SQLiteParameter("@yearBitmap", slot.monthsBmp));
                comm.Parameters.Add(new SQLiteParameter("@startHour", slot.startHour));
                comm.Parameters.Add(new SQLiteParameter("@startMinute", slot.startMinute));
                comm.Parameters.Add(new SQLiteParameter("@endHour", slot.endHour));
                comm.Parameters.Add(new SQLiteParameter("@endMinute", slot.endMinute));
                comm.Parameters.Add(new SQLiteParameter("@name", slot.name));
                try
                {
                    int res = (Convert.ToInt32(comm.ExecuteScalar()));
                    slot.id = res;
                    return res;

                }
                catch
                {
                    return -1;
                }
            }
            else return -1;
        }
        /// <summary>
        /// Uses the same column mapping as insertTimeSlot, updating the row with id slot.id.
        /// </summary>
        public int updateTimeSlot(ABTimeSlot slot)
        {
            if (connect() == 0)
            {
                SQLiteCommand comm = new SQLiteCommand("update timeSlots set weekBitmap=@weekBitmap, yearBitmap=@yearBitmap, startHour=@startHour, startMinute=@startMinute, endHour=@endHour, endMinute=@endMinute, name=@name where id=@id", conn);
                comm.Parameters.Add(new SQLiteParameter("@weekBitmap", slot.weekbmp));
                comm.Parameters.Add(new SQLiteParameter("@yearBitmap", slot.monthsBmp));
                comm.Parameters.Add(new SQLiteParameter("@startHour", slot.startHour));
                comm.Parameters.Add(new SQLiteParameter("@startMinute", slot.startMinute));
                comm.Parameters.Add(new SQLiteParameter("@endHour", slot.endHour));
                comm.Parameters.Add(new SQLiteParameter("@endMinute", slot.endMinute));
                comm.Parameters.Add(new SQLiteParameter("@name", slot.name));
                comm.Parameters.Add(new SQLiteParameter("@id", slot.id));

                try
                {
                    comm.ExecuteNonQuery();
                    return 0;
                }
                catch
                {
                    return -1;
                }

            }
            else return -1;
        }
        #endregion

        #endregion

        #endregion
    }
}
