-- The empty project database that XML2DB.SaveEmptyDBToDisk extracts (embedded as db2xml.emptyDB).
-- Remake the binary from this file: rm -f emptyDB && sqlite3 emptyDB < emptyDB.sql
CREATE TABLE devices (id INTEGER PRIMARY KEY AUTOINCREMENT, name TEXT, address INTEGER, family INTEGER, line INTEGER, branch INTEGER, subBranch INTEGER, startingValue INTEGER);
CREATE TABLE commands (id INTEGER PRIMARY KEY AUTOINCREMENT, deviceId INTEGER, type INTEGER);
CREATE TABLE mapIcons (id INTEGER PRIMARY KEY AUTOINCREMENT, filename TEXT, image BLOB);
CREATE TABLE maps (id INTEGER PRIMARY KEY AUTOINCREMENT, name TEXT, backgroundImage BLOB, backgroundName TEXT, viewOrder INTEGER);
CREATE TABLE mapCommands (id INTEGER PRIMARY KEY AUTOINCREMENT, onIcon INTEGER, offIcon INTEGER, defaultIcon INTEGER, upRunIcon INTEGER, downRunIcon INTEGER, upIcon INTEGER, downIcon INTEGER, halfwayIcon INTEGER, commandId INTEGER, coordinatesX INTEGER, coordinatesY INTEGER, name TEXT, mapId INTEGER);
CREATE TABLE mapLabels (id INTEGER PRIMARY KEY AUTOINCREMENT, fontColor INTEGER, fontSize INTEGER, coordinateX INTEGER, coordinateY INTEGER, bold INTEGER, labelText TEXT, mapId INTEGER);
CREATE TABLE parameters (name TEXT, val TEXT);
CREATE TABLE timeSlots (id INTEGER PRIMARY KEY AUTOINCREMENT, weekBitmap INTEGER, yearBitmap INTEGER, startHour INTEGER, startMinute INTEGER, endHour INTEGER, endMinute INTEGER, name TEXT);
CREATE TABLE schedulerTasks (id INTEGER PRIMARY KEY AUTOINCREMENT, monthsBmp INTEGER, daysBmp INTEGER, hour INTEGER, minute INTEGER, scenarioId INTEGER);
CREATE TABLE scenarios (id INTEGER PRIMARY KEY AUTOINCREMENT, scenarioNumber INTEGER, deviceItemId INTEGER, scenarioCommandFunction INTEGER, timeDelay INTEGER, referenceValue INTEGER, [order] INTEGER);
CREATE TABLE scenarioVirtualCommands (id INTEGER PRIMARY KEY AUTOINCREMENT, scenarioId INTEGER, address INTEGER, line INTEGER, branch INTEGER, subBranch INTEGER);
CREATE TABLE ABIRTs (id INTEGER PRIMARY KEY AUTOINCREMENT, deviceId INTEGER, zone INTEGER, slot INTEGER, description TEXT);
CREATE TABLE analogInputs (id INTEGER PRIMARY KEY AUTOINCREMENT, deviceId INTEGER, unit TEXT, [min] INTEGER, [max] INTEGER, lux INTEGER, luxactuatorid INTEGER, luxsetpoint INTEGER, luxhy INTEGER);
CREATE TABLE IPCameras (id INTEGER PRIMARY KEY AUTOINCREMENT, deviceId INTEGER, type TEXT, IPAddress TEXT, username TEXT, password TEXT, externalPort INTEGER, internalPort INTEGER, URI TEXT, URIJpeg TEXT, aActivationUri TEXT, bActivationUri TEXT);
CREATE TABLE managedPowerOutlets (id INTEGER PRIMARY KEY AUTOINCREMENT, deviceId INTEGER, priority INTEGER);
CREATE TABLE economizerParameters (id INTEGER PRIMARY KEY AUTOINCREMENT, counter1Multiplier INTEGER, counter2Multiplier INTEGER, counter3Multiplier INTEGER, counter4Multiplier INTEGER, energyMultiplier INTEGER, powerMultiplier INTEGER, counter1Cost INTEGER, counter2Cost INTEGER, counter3Cost INTEGER, counter4Cost INTEGER, powerCost INTEGER, maxEnergy INTEGER, minWarningEnergy INTEGER);
CREATE TABLE chronoSets (thermostatId INTEGER, season INTEGER, T1 INTEGER, T2 INTEGER, T3 INTEGER, mon1 INTEGER, mon2 INTEGER, mon3 INTEGER, tue1 INTEGER, tue2 INTEGER, tue3 INTEGER, wed1 INTEGER, wed2 INTEGER, wed3 INTEGER, thu1 INTEGER, thu2 INTEGER, thu3 INTEGER, fri1 INTEGER, fri2 INTEGER, fri3 INTEGER, sat1 INTEGER, sat2 INTEGER, sat3 INTEGER, sun1 INTEGER, sun2 INTEGER, sun3 INTEGER);
CREATE TABLE thermostatStatus (thermostatId INTEGER, season INTEGER, manual INTEGER, setPoint INTEGER);
CREATE TABLE thermoTechParameters (thermostatId INTEGER, hysteresis INTEGER, delta INTEGER, antifrost INTEGER, boundabirt INTEGER, boundmodbus INTEGER, managedseasons INTEGER);
CREATE TABLE [HttpCommandParameters] ([id] INTEGER , [uri] NVARCHAR(256), [username] NVARCHAR(32), [password] NVARCHAR(256), [openonbrowser] INTEGER DEFAULT 0);
CREATE TABLE audioZonesSources (id INTEGER PRIMARY KEY AUTOINCREMENT, type TEXT, progNumber INTEGER, name TEXT, enabled INTEGER);
CREATE TABLE logicsRules (id INTEGER PRIMARY KEY AUTOINCREMENT, name TEXT);
CREATE TABLE logicsConditionalsGroups (id INTEGER PRIMARY KEY AUTOINCREMENT, ruleId INTEGER, operator INTEGER, negate INTEGER, evaluationOrder INTEGER, name TEXT);
CREATE TABLE logicsConditionals (id INTEGER PRIMARY KEY AUTOINCREMENT, groupId INTEGER, deviceType INTEGER, deviceId INTEGER, conditionType INTEGER, conditionValue INTEGER, operator INTEGER, negate INTEGER, evaluationOrder INTEGER);
CREATE TABLE logicsActions (id INTEGER PRIMARY KEY AUTOINCREMENT, ruleId INTEGER, deviceType INTEGER, deviceId INTEGER, actionType INTEGER, actionValue INTEGER, executionOrder INTEGER);

-- ABEcoParameters defaults in the units of updateMultipliers/getEcoParameters (x10, powerMultiplier x100).
INSERT INTO economizerParameters (counter1Multiplier, counter2Multiplier, counter3Multiplier, counter4Multiplier, energyMultiplier, powerMultiplier, counter1Cost, counter2Cost, counter3Cost, counter4Cost, powerCost, maxEnergy, minWarningEnergy) VALUES (1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 5, 4);

INSERT INTO parameters (name, val) VALUES
 ('comport', ''), ('useAntiTheft', '0'), ('antiTheftPort', ''), ('projectName', ''),
 ('useAudio', '0'), ('audioIP', ''), ('audioPort', '0'), ('audioType', '0'), ('audioAreas', '0'), ('expNum', '0'),
 ('antiTheftIP', ''), ('antiTheftPWD', ''),
 ('enableCallingSystem', '0'), ('callingSystemGeneralAlarmAddress', '0'), ('callingSystemTSAlarmAddress', '0'),
 ('emails', '||'),
 ('modbusIp', '192.168.1.100'), ('modbusPort', '502'), ('modbusSeasons', '0'), ('modbusReadAddress', '0'), ('modbusWriteAddress', '2000'),
 ('useModbus', 'False'), ('slaveaddress', '1'),
 ('latitude', '455133'), ('longitude', '102993'), ('astroWatchEnabled', '0');
