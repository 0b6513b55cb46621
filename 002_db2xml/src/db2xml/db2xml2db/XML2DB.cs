/*
 * Reads a set of XML configuration files from one directory into the static Plant model, and
 * writes that model into a new database copied from an embedded empty template. loadXmlConf builds
 * devices first, then commands, icons, maps, parameters, modbus settings, tasks, audio zones, time
 * slots and logic rules, and each step looks up objects built by earlier ones. saveDB inserts
 * everything through DBInterface in a fixed order. Devices, labels and time slots receive their
 * database ids as they are inserted, so saveDB gathers the references to each one before its
 * insertion and rewrites them afterwards. Small helpers find XML records by the text of one of
 * their child elements.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Drawing;
using db2xml;
using System.Linq;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace db2xml2db
{
    /// <summary>
    /// All state lives in Plant and in the private section fields below. loadXmlConf fills those
    /// fields before its device switch reads them, while saveDB reads only Plant.
    /// </summary>
    public static class XML2DB
    {

        /// <summary>
        /// Holds the audio zones and sources section. The audio loop in loadXmlConf enumerates it
        /// directly, so a null value makes that loop throw.
        /// </summary>
        private static XmlElement audioZoneSources;

        /// <summary>
        /// These sections are resolved in loadXmlConf before any device is built. Each is null when
        /// its file or element cannot be found, and a lookup that then dereferences it throws a
        /// NullReferenceException.
        /// </summary>
        private static XmlElement IPCameras;
        private static XmlElement ABIrts;
        private static XmlElement ABANs;
        private static XmlElement logicsActions;
        private static XmlElement logicsConditionals;
        private static XmlElement logicsConditionalsGroups;
        private static XmlElement managedPowerOutlets;
        private static XmlElement scenarioVirtualCommands;
        private static XmlElement scenarioCommands;
        private static XmlElement tasks;
        private static XmlElement thermostatsStatuses;
        private static XmlElement economizer;
        private static XmlElement thermostatsChronoSets; 
        private static XmlElement thermostatsParameters; 
        private static XmlElement httpCommandsParameters; 

        /// <summary>
        /// Parses fileName, takes the DPConfig root element and returns its first direct child
        /// named nodeName. Null means the child is absent, and also that the file is missing,
        /// unreadable or malformed or has no DPConfig root, because every exception is caught. Each
        /// call parses the whole file again.
        /// </summary>
        private static XmlElement loadNode(string fileName, string nodeName)
        {
            try{
                XmlDocument xmln = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by the file are not
                // fetched during Load.
                xmln.XmlResolver = null;
                xmln.Load(fileName); //Load XML file
                XmlNode systemNode = null;


                foreach (XmlNode n in xmln.ChildNodes)
                {
                    if (n.Name == "DPConfig")
                    {

                        systemNode = n;
                        
                    }
                }
              

                // Throwing here reaches the catch below, so a document without DPConfig yields
                // null like any other failure.
                if (systemNode == null)
                {
                    throw new Exception();
                }
                foreach (XmlNode n in systemNode.ChildNodes)
                {
                    if (n.Name == nodeName)
                    {
                        // The cast relies on a matching child being an element. Text and comment
                        // nodes never match because their Name values begin with '#'.
                        return (XmlElement)n;
                    }
                }

                return null; //Can't find the node
            } catch {
                return null;
            }
        }

        /// <summary>
        /// Walks each record (a direct child of fathersList) and returns the first one that has a
        /// child named childName whose text equals ChildValue exactly, compared ordinally and
        /// case-sensitively. Example: for childName "deviceId" and value "12", the record
        /// containing &lt;deviceId&gt;12&lt;/deviceId&gt; is returned. Null means no record
        /// matches; fathersList itself must not be null.
        /// </summary>
        private static XmlNode getNodeByContainedChild(string childName, string ChildValue, XmlNode fathersList)
        {

            foreach (XmlNode x in fathersList.ChildNodes)
            {
                foreach (XmlNode y in x)
                {
                    if ((y.Name == childName) && (y.InnerText == ChildValue)) return x;

                }

           
            }
            return null;
        }

        /// <summary>
        /// Works like getNodeByContainedChild but returns every matching record, in document order,
        /// or an empty list when none match. Inside a record only the first child named childName
        /// is compared, because the inner loop stops there whether or not it matched.
        /// </summary>
        private static List<XmlNode> getNodeListByContainedChild(string childName, string ChildValue, XmlNode fathersList)
        {
            List<XmlNode> returnedNodes = new List<XmlNode>();

            foreach (XmlNode x in fathersList.ChildNodes)
            {
                foreach (XmlNode y in x.ChildNodes)
                {
                    if ((y.Name == childName) && (y.InnerText == ChildValue))
                    {
                        returnedNodes.Add(x);
                    }

                    // Stopping here means a later child with the same name in the same record is
                    // never examined. A record whose first such child differs but whose second
                    // matches is therefore excluded.
                    if (y.Name == childName)//Optimization
                    {
                        break;
                    }

                }


            }
            return returnedNodes;

        }

        /// <summary>
        /// Returns the inner text of the first direct child named name, or null when there is none;
        /// nodo must not be null. A caller that passes the result straight to a Parse method gets
        /// an ArgumentNullException for a missing element.
        /// </summary>
        private static string getSubNodeValueByName(string name, XmlNode nodo)
        {
            foreach (XmlNode n in nodo.ChildNodes)
            {
                if (n.Name == name)
                {
                    return n.InnerText;
                }
            }
            return null;
        }

        /// <summary>
        /// Same lookup, but a missing child yields nullValue instead of null, which gives optional
        /// elements a default: "" for the camera activation URIs and "0" and "2000" for the modbus
        /// start addresses. An element that is present but empty still returns its empty text.
        /// </summary>
        private static string getSubNodeValueByName(string name, XmlNode nodo, string nullValue)
        {
            foreach (XmlNode n in nodo.ChildNodes)
            {
                if (n.Name == name)
                {
                    return n.InnerText;
                }
            }
            return nullValue;
        }

        /// <summary>
        /// Returns the named attribute of the first child named nodeName. Null covers a missing
        /// child, and also a missing attribute or a null nodo, because the resulting exception is
        /// caught.
        /// </summary>
        private static string getSubNodeAttributeValueByName(string nodeName, string attributeName, XmlNode nodo)
        {
            try
            {
                foreach (XmlNode n in nodo.ChildNodes)
                {
                    if (n.Name == nodeName)
                    {
                        return n.Attributes[attributeName].Value;
                    }
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Picks the first record whose season text equals the given number (0 or 1 as called) and
        /// builds a chrono set from it: seven arrays of three values read from mon1 through sun3,
        /// plus T1, T2 and T3. Null means no record matched or the list was empty. A matching
        /// record with a missing or unparsable value, or a null list, yields a fresh default
        /// ThermoChronoSet instead, because the catch covers all of the parsing.
        /// </summary>
        private static ThermoChronoSet getChronoset(List<XmlNode> nodes, short season)
        {
                try
                {

                    foreach (XmlNode x in nodes)
                    {

                        if (getSubNodeValueByName("season", x) == season.ToString())
                        {
                            //We found the relevant season chronoset
                            List<uint[]> setTemp;
                            setTemp = new List<uint[]>();
                            // UInt32.Parse throws for a missing element, a negative number or
                            // non-numeric text, and the catch below turns any of these into a
                            // default set.
                            uint[] mon = { UInt32.Parse(getSubNodeValueByName("mon1", x)), UInt32.Parse(getSubNodeValueByName("mon2", x)), UInt32.Parse(getSubNodeValueByName("mon3", x)) };
                            uint[] tue = { UInt32.Parse(getSubNodeValueByName("tue1", x)), UInt32.Parse(getSubNodeValueByName("tue2", x)), UInt32.Parse(getSubNodeValueByName("tue3", x)) };
                            uint[] wed = { UInt32.Parse(getSubNodeValueByName("wed1", x)), UInt32.Parse(getSubNodeValueByName("wed2", x)), UInt32.Parse(getSubNodeValueByName("wed3", x)) };
                            uint[] thu = { UInt32.Parse(getSubNodeValueByName("thu1", x)), UInt32.Parse(getSubNodeValueByName("thu2", x)), UInt32.Parse(getSubNodeValueByName("thu3", x)) };
                            uint[] fri = { UInt32.Parse(getSubNodeValueByName("fri1", x)), UInt32.Parse(getSubNodeValueByName("fri2", x)), UInt32.Parse(getSubNodeValueByName("fri3", x)) };
                            uint[] sat = { UInt32.Parse(getSubNodeValueByName("sat1", x)), UInt32.Parse(getSubNodeValueByName("sat2", x)), UInt32.Parse(getSubNodeValueByName("sat3", x)) };
                            uint[] sun = { UInt32.Parse(getSubNodeValueByName("sun1", x)), UInt32.Parse(getSubNodeValueByName("sun2", x)), UInt32.Parse(getSubNodeValueByName("sun3", x)) };
                            // The list order is fixed: index 0 is mon and index 6 is sun, and each
                            // array holds the values of that day's elements 1, 2 and 3 in that
                            // order.
                            setTemp.AddRange(new uint[][] { mon, tue, wed, thu, fri, sat, sun });
                            ThermoChronoSet returnedSet = new ThermoChronoSet();
                            returnedSet.T1 = Int16.Parse(getSubNodeValueByName("T1", x));
                            returnedSet.T2 = Int16.Parse(getSubNodeValueByName("T2", x));
                            returnedSet.T3 = Int16.Parse(getSubNodeValueByName("T3", x));
                            returnedSet.setTemp = setTemp;



                            return returnedSet;
                        }
                    }
                }
                catch
                {

                    return new ThermoChronoSet();
                }

                return null;
    
        }

        /// <summary>
        /// Replaces every '.' with the current culture's decimal separator, so decimal.Parse, which
        /// uses the current culture, reads values written with a dot. Example: under a culture
        /// whose separator is ',', "0.25" becomes "0,25" and parses as 0.25. Under a dot culture
        /// the text is unchanged. A null val throws a NullReferenceException.
        /// </summary>
        private static String dotToSep(String val)
        {
            String decimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            return val.Replace(".", decimalSeparator);
        }

        /// <summary>
        /// Reads the first child record of the economizer section. Costs and multipliers pass
        /// through dotToSep and decimal.Parse, while maxEnergy and minWarningEnergy pass through
        /// int.Parse, so a fractional value in those two throws. A section with no children returns
        /// a default ABEcoParameters. A null node or any missing value throws, since nothing is
        /// caught here.
        /// </summary>
        private static ABEcoParameters getEcoParameters(XmlNode node)
        {
            if (node.ChildNodes.Count > 0)
            {
                XmlNode x = node.ChildNodes[0];

                ABEcoParameters parameters = new ABEcoParameters
                {
                    counter1EuroCost = decimal.Parse(dotToSep(getSubNodeValueByName("counter1Cost", x))),
                    counter2EuroCost = decimal.Parse(dotToSep(getSubNodeValueByName("counter2Cost", x))),
                    counter3EuroCost = decimal.Parse(dotToSep(getSubNodeValueByName("counter3Cost", x))),
                    counter4EuroCost = decimal.Parse(dotToSep(getSubNodeValueByName("counter4Cost", x))),
                    powerEuroCost = decimal.Parse(dotToSep(getSubNodeValueByName("powerCost", x))),

                    counter1Mult = decimal.Parse(dotToSep(getSubNodeValueByName("counter1Multiplier", x))),
                    counter2Mult = decimal.Parse(dotToSep(getSubNodeValueByName("counter2Multiplier", x))),
                    counter3Mult = decimal.Parse(dotToSep(getSubNodeValueByName("counter3Multiplier", x))),
                    counter4Mult = decimal.Parse(dotToSep(getSubNodeValueByName("counter4Multiplier", x))),
                    energyMult = decimal.Parse(dotToSep(getSubNodeValueByName("energyMultiplier", x))),
                    powerMult = decimal.Parse(dotToSep(getSubNodeValueByName("powerMultiplier", x))),

                    scaleMax = int.Parse(dotToSep(getSubNodeValueByName("maxEnergy", x))),
                    scaleMinWarning = int.Parse(dotToSep(getSubNodeValueByName("minWarningEnergy", x)))
                };
                return parameters;
            }
            return new ABEcoParameters();//We return the default economizer setting
        }

        /// <summary>
        /// Collects the records whose first scenarioNumber child equals idscenario and turns each
        /// one into a scenarioCommand. A record that fails to parse is reported on the console and
        /// skipped, so one bad record drops only itself. The result keeps document order; the order
        /// value is stored but not used for sorting.
        /// </summary>
        private static List<scenarioCommand> getCommands(XmlNode nodo, int idscenario)
        {

            List<scenarioCommand> returnList = new List<scenarioCommand>();
            List<XmlNode> commandsList = getNodeListByContainedChild("scenarioNumber", idscenario.ToString(), nodo);
            foreach (XmlNode x in commandsList)
            {
                try
                {
                    // All five values are required. One that is missing or non-numeric makes
                    // int.Parse throw, and the whole record is dropped by the catch below.
                    scenarioCommand comm = new scenarioCommand { commandFunction = int.Parse(getSubNodeValueByName("scenarioCommandFunction", x)), deviceId = int.Parse(getSubNodeValueByName("deviceItemId", x)), order = int.Parse(getSubNodeValueByName("order", x)), refvalue = int.Parse(getSubNodeValueByName("referenceValue", x)), timeDelay = int.Parse(getSubNodeValueByName("timeDelay", x)) };
                    returnList.Add(comm);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Errore nel database degli scenari. " + e.Message);
                }
            }
            return returnList;
        }

        /// <summary>
        /// Builds the saved memory slots of one IR transmitter from the records keyed by deviceid.
        /// Unlike getCommands, a parse failure is not caught and aborts loading, and a null nodo
        /// throws as well. description is null when its element is absent.
        /// </summary>
        private static List<SimpleMemorySlot> getSlots(XmlNode nodo, int idDevice)
        {
            List<SimpleMemorySlot> returnList = new List<SimpleMemorySlot>();
            List<XmlNode> slotList = getNodeListByContainedChild("deviceid", idDevice.ToString(), nodo);
            foreach (XmlNode x in slotList)
            {
                SimpleMemorySlot sl = new SimpleMemorySlot { description = getSubNodeValueByName("description", x), slot = int.Parse(getSubNodeValueByName("slot", x)), zone = int.Parse(getSubNodeValueByName("zone", x)) };
                returnList.Add(sl);

            }
            return returnList;
        }

        /// <summary>
        /// Splits a combined command type into two bytes: the thousands, and the remainder below
        /// 1000. Example: 12034 gives 12 and 34, and 1005 gives 1 and 5. loadXmlConf uses this for
        /// command types of 1000 and above. A part above 255 keeps only its low eight bits under
        /// unchecked conversion, so 300005 gives 44 and 5.
        /// </summary>
        public static byte[] convertFromAbirtCommandCode(int val)
        {

            int val2 = val / 1000;
            int val3 = val - val2 * 1000;


            return new byte[] { (byte)val2, (byte)val3 };

        }

        /// <summary>
        /// Maps an icon id from the XML to a loaded icon object. Id 0 means no icon and yields
        /// null. Any other id must exist in Plant.icons, since First throws an
        /// InvalidOperationException otherwise; this is why loadXmlConf loads icons before maps.
        /// </summary>
        private static ABmapIcon getIconById(int id)
        {

            if (id == 0)
            {
                return null;
            }
            
            return Plant.icons.Where(x => (x.id == id)).First();
        }
        #region Mappe
        /// <summary>
        /// Builds the labels of one map from the records keyed by mapId. The font size is
        /// multiplied by 1.428 and truncated toward zero, so 14 becomes 19 (from 19.992) and 10
        /// becomes 14 (from 14.28). Each label keeps its XML id attribute; saveDB later replaces it
        /// with the id returned on insertion.
        /// </summary>
        private static List<ABMapLabel> getMapLabels(XmlNode nodo, int idmappa)
        {
            List<ABMapLabel> returnList = new List<ABMapLabel>();
            List<XmlNode> labelList = getNodeListByContainedChild("mapId", idmappa.ToString(), nodo);
            foreach (XmlNode x in labelList)
            {

                returnList.Add(new ABMapLabel(int.Parse(x.Attributes["id"].Value), int.Parse(getSubNodeValueByName("fontColor", x)), (int)(int.Parse(getSubNodeValueByName("fontSize", x)) * 1.428) , new Point(int.Parse(getSubNodeValueByName("coordinateX", x)), int.Parse(getSubNodeValueByName("coordinateY", x))), getSubNodeValueByName("labelText", x), bool.Parse(getSubNodeValueByName("bold", x))));

            }
            return returnList;
        }
        /// <summary>
        /// Builds the commands placed on one map. Every icon id passes through getIconById, and
        /// commandId must match a command in Plant.commands, so both lists must already be loaded;
        /// a missing command makes First throw. The elements read here are coordinatesX and
        /// coordinatesY, not the coordinateX and coordinateY read for labels.
        /// </summary>
        private static List<ABMapCommand> getMapCommands(XmlNode nodo, int idmappa)
        {
            List<ABMapCommand> returnList = new List<ABMapCommand>();
            List<XmlNode> commandList = getNodeListByContainedChild("mapId", idmappa.ToString(), nodo);
            foreach (XmlNode x in commandList)
            {
                returnList.Add(new ABMapCommand(int.Parse(x.Attributes["id"].Value),
                getSubNodeValueByName("name", x),
                getIconById(int.Parse(getSubNodeValueByName("onIcon", x))),
                getIconById(int.Parse(getSubNodeValueByName("offIcon", x))),
                getIconById(int.Parse(getSubNodeValueByName("defaultIcon", x))),
                Plant.commands.Where(y => (y.id == int.Parse(getSubNodeValueByName("commandId", x)))).First(),
                new Point(int.Parse(getSubNodeValueByName("coordinatesX", x)), int.Parse(getSubNodeValueByName("coordinatesY", x))),
                getIconById(int.Parse(getSubNodeValueByName("upRunIcon", x))),
                getIconById(int.Parse(getSubNodeValueByName("downRunIcon", x))),
                getIconById(int.Parse(getSubNodeValueByName("upIcon", x))),
                getIconById(int.Parse(getSubNodeValueByName("downIcon", x))),
                getIconById(int.Parse(getSubNodeValueByName("halfwayIcon", x)))));
            }
            return returnList;
        }
        #endregion
        /// <summary>
        /// Builds generalParameters from records that pair a name child with a val child; each
        /// setting is the val of the first record whose name equals its key. A missing record makes
        /// the read throw even for string settings, because getSubNodeValueByName is then called on
        /// null. That sends control to the fallback in the outer catch. The nested try blocks let
        /// the email list and the audio details fail on their own without losing the rest.
        /// </summary>
        private static generalParameters getParameters(XmlNode nodo)
        {

            

            try
            {
                String a = "";
                String b = "";
                String c = "";
                try
                {
                    // The emails value holds up to three addresses joined by '|'. Extras beyond
                    // the third are ignored and absent ones stay empty: "x|y" fills a and b and
                    // leaves c as "". A missing emails record leaves all three empty, because its
                    // exception is swallowed here.
                    string parametro;
                    parametro = getSubNodeValueByName("val", getNodeByContainedChild("name", "emails", nodo));
                    string[] splittedEmails = parametro.Split('|');
                    for (int i = 0; i < Math.Min(3, splittedEmails.Length); i++)
                    {
                        if (i == 0) a = splittedEmails[0];
                        if (i == 1) b = splittedEmails[1];
                        if (i == 2) c = splittedEmails[2];
                    }
                }
                catch (Exception)
                {
                }
                // useAudio may be a boolean word or a number. True, False, true and false go
                // through bool.Parse; anything else must be an integer and counts as enabled when
                // non-zero, so "3" gives true and "0" gives false. enableCallingSystem and
                // astroWatchEnabled count as enabled only when their value is exactly 1.
                generalParameters returnedValue = new generalParameters { AFIPAddress = getSubNodeValueByName("val", getNodeByContainedChild("name", "antiTheftIP", nodo)), AFPassword = getSubNodeValueByName("val", getNodeByContainedChild("name", "antiTheftPWD", nodo)), AntiTheftPort = getSubNodeValueByName("val", getNodeByContainedChild("name", "antiTheftPort", nodo)), centralIp = getSubNodeValueByName("val", getNodeByContainedChild("name", "audioIP", nodo)), centralPort = Int32.Parse(getSubNodeValueByName("val", getNodeByContainedChild("name", "audioPort", nodo))), centralType = (TTCentralType)Byte.Parse(getSubNodeValueByName("val", getNodeByContainedChild("name", "audioType", nodo))), comPortName = getSubNodeValueByName("val", getNodeByContainedChild("name", "comport", nodo)), expNum = Int16.Parse(getSubNodeValueByName("val", getNodeByContainedChild("name", "expNum", nodo))), projectName = getSubNodeValueByName("val", getNodeByContainedChild("name", "projectName", nodo)), useTutondo = (getSubNodeValueByName("val", getNodeByContainedChild("name", "useAudio", nodo)) == "True" || getSubNodeValueByName("val", getNodeByContainedChild("name", "useAudio", nodo)) == "False" || getSubNodeValueByName("val", getNodeByContainedChild("name", "useAudio", nodo)) == "true" || getSubNodeValueByName("val", getNodeByContainedChild("name", "useAudio", nodo)) == "false") ? bool.Parse(getSubNodeValueByName("val", getNodeByContainedChild("name", "useAudio", nodo))) : (Int32.Parse(getSubNodeValueByName("val", getNodeByContainedChild("name", "useAudio", nodo))) != 0), useAntiTheft = Int16.Parse(getSubNodeValueByName("val", getNodeByContainedChild("name", "useAntiTheft", nodo))), useCallingSystem = Int16.Parse(getSubNodeValueByName("val", getNodeByContainedChild("name", "enableCallingSystem", nodo))) == 1, callingSystemGeneralAlarmAddress = Int16.Parse(getSubNodeValueByName("val", getNodeByContainedChild("name", "callingSystemGeneralAlarmAddress", nodo))), callingSystemTSAlarmAddress = Int16.Parse(getSubNodeValueByName("val", getNodeByContainedChild("name", "callingSystemTSAlarmAddress", nodo))), emailAddress1 = a, emailAddress2 = b, emailAddress3 = c, latitude = Int32.Parse(getSubNodeValueByName("val", getNodeByContainedChild("name", "latitude", nodo))), longitude = Int32.Parse(getSubNodeValueByName("val", getNodeByContainedChild("name", "longitude", nodo))), astroWatchEnabled = Int32.Parse(getSubNodeValueByName("val", getNodeByContainedChild("name", "astroWatchEnabled", nodo))) == 1 };

                try
                {
                    if (returnedValue.useTutondo)
                    {
                        // When audio is on, the numeric form of useAudio is also kept as
                        // tipoCentraleAudio. TryParse stores 0 there for the words True and true.
                        // A failure in this block, such as a missing audioAreas value, is only
                        // logged and leaves zoneNum unset.
                        Int32.TryParse(getSubNodeValueByName("val", getNodeByContainedChild("name", "useAudio", nodo)), out returnedValue.tipoCentraleAudio);
                        returnedValue.zoneNum = Int16.Parse(getSubNodeValueByName("val", getNodeByContainedChild("name", "audioAreas", nodo)));
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }






                return returnedValue;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());

                // Fallback after any failure in the main initializer. It rereads only the core
                // values, reads audioAreas whether or not audio is on, sets latitude and longitude
                // to the same numbers saveDB inserts as defaults, and turns astro watch off. The
                // emails and calling-system settings are left unset. An exception while building
                // this object propagates to loadXmlConf.
                return new generalParameters { AFIPAddress = getSubNodeValueByName("val", getNodeByContainedChild("name", "antiTheftIP", nodo)), AFPassword = getSubNodeValueByName("val", getNodeByContainedChild("name", "antiTheftPWD", nodo)), AntiTheftPort = getSubNodeValueByName("val", getNodeByContainedChild("name", "antiTheftPort", nodo)), centralIp = getSubNodeValueByName("val", getNodeByContainedChild("name", "audioIP", nodo)), centralPort = Int32.Parse(getSubNodeValueByName("val", getNodeByContainedChild("name", "audioPort", nodo))), centralType = (TTCentralType)Byte.Parse(getSubNodeValueByName("val", getNodeByContainedChild("name", "audioType", nodo))), comPortName = getSubNodeValueByName("val", getNodeByContainedChild("name", "comport", nodo)), expNum = Int16.Parse(getSubNodeValueByName("val", getNodeByContainedChild("name", "expNum", nodo))), projectName = getSubNodeValueByName("val", getNodeByContainedChild("name", "projectName", nodo)), useTutondo = (getSubNodeValueByName("val", getNodeByContainedChild("name", "useAudio", nodo)) == "True" || getSubNodeValueByName("val", getNodeByContainedChild("name", "useAudio", nodo)) == "False" || getSubNodeValueByName("val", getNodeByContainedChild("name", "useAudio", nodo)) == "true" || getSubNodeValueByName("val", getNodeByContainedChild("name", "useAudio", nodo)) == "false") ? bool.Parse(getSubNodeValueByName("val", getNodeByContainedChild("name", "useAudio", nodo))) : (Int32.Parse(getSubNodeValueByName("val", getNodeByContainedChild("name", "useAudio", nodo))) != 0), useAntiTheft = Int16.Parse(getSubNodeValueByName("val", getNodeByContainedChild("name", "useAntiTheft", nodo))), zoneNum = Int16.Parse(getSubNodeValueByName("val", getNodeByContainedChild("name", "audioAreas", nodo))), latitude = 455133, longitude = 102993, astroWatchEnabled = false };
            }
        }
        /// <summary>
        /// Loads the whole configuration from dir into Plant. A section that cannot be found
        /// arrives as null rather than as an exception. The sections walked directly (devices,
        /// commands, mapIcons, maps, parameters, schedulerTasks, audioZonesSources, timeSlots and
        /// logicsRules) must therefore be present, or the code reading them throws. The build order
        /// matters: commands look up devices, map commands look up icons and commands, and the
        /// modbus step writes into the Plant.parameters built just before it.
        /// </summary>
        public static void loadXmlConf(string dir)
        {
            XmlElement devices = loadNode(dir + "/configuration.xml", "devices");

            XmlElement commands = loadNode(dir + "/configuration.xml", "commands");

            XmlElement icons = loadNode(dir + "/configuration.xml", "mapIcons");

            XmlElement maps = loadNode(dir + "/configuration.xml", "maps");

            XmlElement mapCommands = loadNode(dir + "/configuration.xml", "mapCommands");

            XmlElement mapLabels = loadNode(dir + "/configuration.xml", "mapLabels");

            XmlElement parameters = loadNode(dir + "/configuration.xml", "parameters");

            XmlElement timeSlots = loadNode(dir + "/configuration.xml", "timeSlots");

            XmlElement logicsRules = loadNode(dir + "/configuration.xml", "logicsRules");

            XmlElement modbusParameters = null;

            // loadNode catches its own exceptions and returns null, so a missing modbus.xml leaves
            // modbusParameters null. The modbus step below then falls back to its defaults.
            try
            {

                modbusParameters = loadNode(dir + "/modbus.xml", "modbusParameters");
            }

            catch(Exception e)
            {
                Console.WriteLine(e.ToString());
            }

            // These sections go into the static fields because the device switch below reads them
            // through the helpers. All of them are resolved before the first device is built.
            IPCameras = loadNode(dir + "/configuration.xml", "IPCameras");

            ABIrts = loadNode(dir + "/abirts.xml", "abirts");

            ABANs = loadNode(dir + "/analogInputs.xml", "analogInputs");

            audioZoneSources = loadNode(dir + "/configuration.xml", "audioZonesSources");

            logicsActions = loadNode(dir + "/configuration.xml", "logicsActions");

            logicsConditionals = loadNode(dir + "/configuration.xml", "logicsConditionals");

            logicsConditionalsGroups = loadNode(dir + "/configuration.xml", "logicsConditionalsGroups");

            managedPowerOutlets = loadNode(dir + "/configuration.xml", "managedPowerOutlets");

            scenarioVirtualCommands = loadNode(dir + "/configuration.xml", "scenarioVirtualCommands");

            scenarioCommands = loadNode(dir + "/scenarios.xml", "scenarios");

            thermostatsChronoSets = loadNode(dir + "/thermostats.xml", "chronoSets");

            thermostatsStatuses = loadNode(dir + "/thermostats.xml", "thermostatStatus");

            thermostatsParameters = loadNode(dir + "/thermostats.xml", "thermoTechParameters"); 

            httpCommandsParameters = loadNode(dir + "/httpcommands.xml", "HttpCommandsDetails");

            economizer = loadNode(dir + "/economizer.xml", "economizerParameters");

            tasks = loadNode(dir + "/tasks.xml", "schedulerTasks");


            // The list is replaced rather than appended to, so a second call to loadXmlConf starts
            // from an empty device list.
            Plant.devices = new List<Device>();

            foreach (XmlNode node in devices.ChildNodes)
            {
                Device currentDevice = null;
                // The family element is parsed as a byte and cast to ABDeviceFamily. A family with
                // no case below leaves currentDevice null, and the record is dropped without any
                // message.
                ABDeviceFamily devFamily = (ABDeviceFamily)(Byte.Parse(getSubNodeValueByName("family", node)));
                switch (devFamily)
                {
                    // Map links, the three P3000 families and audio areas become NoDevice
                    // placeholders built only from id, address, name and family.
                    case ABDeviceFamily.MAP_LINK:
                    case ABDeviceFamily.P3000_CENTRAL:
                    case ABDeviceFamily.P3000_AREA:
                    case ABDeviceFamily.P3000_SENSOR:
                    case ABDeviceFamily.AUDIO_AREA:
                        currentDevice = new NoDevice(
                    Int32.Parse(node.Attributes["id"].Value), Int32.Parse(getSubNodeValueByName("address", node)), getSubNodeValueByName("name", node), devFamily);
                        break;
                    case ABDeviceFamily.IP_CAMERA:
                        // A camera's connection details live in a separate IPCameras record keyed
                        // by deviceId. A device without one throws, because the reads are then
                        // made on null. The two activation URIs are optional and default to "".
                        XmlNode camnode = getNodeByContainedChild("deviceId", node.Attributes["id"].Value, IPCameras);
                        currentDevice = new ABIPCamera(Int32.Parse(node.Attributes["id"].Value), getSubNodeValueByName("name", node), getSubNodeValueByName("type", camnode), System.Net.IPAddress.Parse(getSubNodeValueByName("IPAddress", camnode)), Int32.Parse(getSubNodeValueByName("externalPort", camnode)), Int32.Parse(getSubNodeValueByName("internalPort", camnode)), getSubNodeValueByName("username", camnode), getSubNodeValueByName("password", camnode), devFamily, getSubNodeValueByName("URI", camnode), getSubNodeValueByName("URIJpeg", camnode),getSubNodeValueByName("aActivationUri", camnode, ""), getSubNodeValueByName("bActivationUri", camnode, ""));
                        break;
                    case ABDeviceFamily.IR_TRANSMITTER:
                        // The saved slots come from abirts.xml by deviceid. If that section is
                        // null, getSlots throws.
                        currentDevice = new ABIRT(Int32.Parse(node.Attributes["id"].Value), getSubNodeValueByName("name", node), Byte.Parse(getSubNodeValueByName("address", node)), Byte.Parse(getSubNodeValueByName("line", node)), Byte.Parse(getSubNodeValueByName("branch", node)), Byte.Parse(getSubNodeValueByName("subbranch", node)));
                        ((ABIRT)currentDevice).savedslots = getSlots(ABIrts, Int32.Parse(node.Attributes["id"].Value));
                        break;
                    case ABDeviceFamily.ANALOG_MULTI_INPUT:
                        // Unit, range and lux settings come from the analogInputs.xml record with
                        // the same deviceid, and every numeric value there is required.
                        XmlNode analnode = getNodeByContainedChild("deviceid", node.Attributes["id"].Value, ABANs);
                        currentDevice = new ABAnalogInput(Int32.Parse(node.Attributes["id"].Value), getSubNodeValueByName("name", node), Byte.Parse(getSubNodeValueByName("address", node)), Byte.Parse(getSubNodeValueByName("line", node)), Byte.Parse(getSubNodeValueByName("branch", node)), Byte.Parse(getSubNodeValueByName("subbranch", node)), getSubNodeValueByName("unit", analnode), Int32.Parse(getSubNodeValueByName("min", analnode)), Int32.Parse(getSubNodeValueByName("max", analnode)), Int32.Parse(getSubNodeValueByName("lux", analnode)), Int32.Parse(getSubNodeValueByName("luxactuatorid", analnode)), Int32.Parse(getSubNodeValueByName("luxsetpoint", analnode)), Int32.Parse(getSubNodeValueByName("luxhy", analnode)));
                        break;
                    case ABDeviceFamily.DIMMERED_LIGHT:
                        currentDevice = new ABdimmeredLightingDevice(Int32.Parse(node.Attributes["id"].Value), getSubNodeValueByName("name", node), Byte.Parse(getSubNodeValueByName("address", node)), Byte.Parse(getSubNodeValueByName("line", node)), Byte.Parse(getSubNodeValueByName("branch", node)), Byte.Parse(getSubNodeValueByName("subbranch", node)));
                        break;
                    case ABDeviceFamily.RGB_DIMMERED_LIGHT:
                        currentDevice = new ABrgbDimmeredLightingDevice(Int32.Parse(node.Attributes["id"].Value), getSubNodeValueByName("name", node), Byte.Parse(getSubNodeValueByName("address", node)), Byte.Parse(getSubNodeValueByName("line", node)), Byte.Parse(getSubNodeValueByName("branch", node)), Byte.Parse(getSubNodeValueByName("subbranch", node)));
                        break;
                    case ABDeviceFamily.ECONOMIZER:
                        // Every economizer parses its parameters from the first record of
                        // economizer.xml, so several economizers all receive equal values.
                        currentDevice = new ABEconomizer(Int32.Parse(node.Attributes["id"].Value), getSubNodeValueByName("name", node), Byte.Parse(getSubNodeValueByName("address", node)), getEcoParameters(economizer), Byte.Parse(getSubNodeValueByName("line", node)), Byte.Parse(getSubNodeValueByName("branch", node)), Byte.Parse(getSubNodeValueByName("subbranch", node)));
                        break;
                    case ABDeviceFamily.LIGHT:
                        currentDevice = new ABsimpleLightingDevice(Int32.Parse(node.Attributes["id"].Value), getSubNodeValueByName("name", node), Byte.Parse(getSubNodeValueByName("address", node)), Byte.Parse(getSubNodeValueByName("line", node)), Byte.Parse(getSubNodeValueByName("branch", node)), Byte.Parse(getSubNodeValueByName("subbranch", node)));
                        break;
                    case ABDeviceFamily.MANAGED_POWER_OUTLET:
                        // The priority comes from the managedPowerOutlets record for this
                        // deviceId. Convert.ToInt16 turns a missing priority element (null) into
                        // 0, but a missing record throws.
                        Int16 priority = Convert.ToInt16(getSubNodeValueByName("priority", getNodeByContainedChild("deviceId", node.Attributes["id"].Value, managedPowerOutlets)));
                        currentDevice = new ABManagedPowerDevice(Int32.Parse(node.Attributes["id"].Value), getSubNodeValueByName("name", node), Byte.Parse(getSubNodeValueByName("address", node)), priority, Byte.Parse(getSubNodeValueByName("line", node)), Byte.Parse(getSubNodeValueByName("branch", node)), Byte.Parse(getSubNodeValueByName("subbranch", node)));
                        break;
                    case ABDeviceFamily.SCENARIO:
                        // When a scenarioVirtualCommands record exists, its address, line, branch
                        // and subBranch (capital B) are passed to the scenario. Otherwise zeros
                        // are passed, and lightSubBranch is set from the device record's own
                        // subbranch. In both cases the commands are gathered from scenarios.xml by
                        // scenarioNumber.
                        XmlNode scenarioTriggers = getNodeByContainedChild("scenarioId", node.Attributes["id"].Value, scenarioVirtualCommands);
                        if (scenarioTriggers != null)
                        {
                            currentDevice = new ABScenario(Int32.Parse(node.Attributes["id"].Value), getSubNodeValueByName("name", node), getCommands(scenarioCommands, Int32.Parse(node.Attributes["id"].Value)), Byte.Parse(getSubNodeValueByName("address", scenarioTriggers)), Byte.Parse(getSubNodeValueByName("line", scenarioTriggers)), Byte.Parse(getSubNodeValueByName("branch", scenarioTriggers)), Byte.Parse(getSubNodeValueByName("subBranch", scenarioTriggers)));
                        }
                        else
                        {
                            currentDevice = new ABScenario(Int32.Parse(node.Attributes["id"].Value), getSubNodeValueByName("name", node), getCommands(scenarioCommands, Int32.Parse(node.Attributes["id"].Value)), 0, 0, 0, 0);
                            ((ABScenario)currentDevice).lightSubBranch = Byte.Parse(getSubNodeValueByName("subbranch", node));
                        }
                        break;
                    case ABDeviceFamily.SHUTTER:
                        currentDevice = new ABshutter(Int32.Parse(node.Attributes["id"].Value), getSubNodeValueByName("name", node), Byte.Parse(getSubNodeValueByName("address", node)), Byte.Parse(getSubNodeValueByName("line", node)), Byte.Parse(getSubNodeValueByName("branch", node)), Byte.Parse(getSubNodeValueByName("subbranch", node)));
                        break;
                    case ABDeviceFamily.SOLAR_SHUTTER:
                        currentDevice = new ABSolarShutter(Int32.Parse(node.Attributes["id"].Value), getSubNodeValueByName("name", node), Byte.Parse(getSubNodeValueByName("address", node)), Byte.Parse(getSubNodeValueByName("line", node)), Byte.Parse(getSubNodeValueByName("branch", node)), Byte.Parse(getSubNodeValueByName("subbranch", node)));
                        break;
                    case ABDeviceFamily.DOORS_WINDOWS:
                        currentDevice = new ABDoorsWindows(Int32.Parse(node.Attributes["id"].Value), getSubNodeValueByName("name", node), Byte.Parse(getSubNodeValueByName("address", node)), Byte.Parse(getSubNodeValueByName("line", node)), Byte.Parse(getSubNodeValueByName("branch", node)), Byte.Parse(getSubNodeValueByName("subbranch", node)));
                        break;
                    case ABDeviceFamily.TECH_ALARM:
                        // callingsystem is optional. A missing or non-boolean value is logged and
                        // treated as false; Boolean.Parse accepts true or false in any letter
                        // case.
                        Boolean callingsystem = false;
                        try
                        {
                            callingsystem = Boolean.Parse(getSubNodeValueByName("callingsystem", node));
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.ToString());
                            callingsystem = false;
                        }
                        currentDevice = new ABTechAlarm(Int32.Parse(node.Attributes["id"].Value), getSubNodeValueByName("name", node), Byte.Parse(getSubNodeValueByName("address", node)), Byte.Parse(getSubNodeValueByName("line", node)), Byte.Parse(getSubNodeValueByName("branch", node)), Byte.Parse(getSubNodeValueByName("subbranch", node)),callingsystem);
                        break;
                    case ABDeviceFamily.FAN_CONTROL_SYSTEM:
                        currentDevice = new ABFanControl(Int32.Parse(node.Attributes["id"].Value), getSubNodeValueByName("name", node), Byte.Parse(getSubNodeValueByName("address", node)), Byte.Parse(getSubNodeValueByName("line", node)), Byte.Parse(getSubNodeValueByName("branch", node)), Byte.Parse(getSubNodeValueByName("subbranch", node)));
                        break;
                    case ABDeviceFamily.THERMOSTAT:
                        // A thermostat needs a status record and a parameters record keyed by
                        // thermostatId, and a missing one of either throws. Its chrono records are
                        // split by season, with season 0 passed first and season 1 second. A
                        // missing season gives null and a bad value gives a default set, as
                        // getChronoset decides.
                        XmlNode thermoStatuses = getNodeByContainedChild("thermostatId", node.Attributes["id"].Value, thermostatsStatuses);
                        List<XmlNode> thermoChrono = getNodeListByContainedChild("thermostatId", node.Attributes["id"].Value, thermostatsChronoSets);
                        XmlNode thermoParams = getNodeByContainedChild("thermostatId", node.Attributes["id"].Value, thermostatsParameters);

                        currentDevice = new ABThermostat(Int32.Parse(node.Attributes["id"].Value),
                            getSubNodeValueByName("name", node), Byte.Parse(getSubNodeValueByName("address", node)),
                            Int16.Parse(getSubNodeValueByName("setPoint", thermoStatuses)),
                            getChronoset(thermoChrono, 0),
                            getChronoset(thermoChrono, 1),
                            Boolean.Parse(getSubNodeValueByName("manual", thermoStatuses)),
                            getThermoTechParams(thermoParams),
                            Int16.Parse(getSubNodeValueByName("season", thermoStatuses)),
                            Byte.Parse(getSubNodeValueByName("line", node)), Byte.Parse(getSubNodeValueByName("branch", node)), Byte.Parse(getSubNodeValueByName("subbranch", node)));
                        break;
                    case ABDeviceFamily.HTTP_COMMAND:
                        // HTTP commands take uri, credentials and openonbrowser from the
                        // httpcommands.xml record keyed by httpcommandid, and the id is set after
                        // construction. openonbrowser counts as true only for 1; a missing element
                        // converts to 0.
                        XmlNode httpParams = getNodeByContainedChild("httpcommandid", node.Attributes["id"].Value, httpCommandsParameters);
                        currentDevice = new HTTPCommand(getSubNodeValueByName("name", node),getSubNodeValueByName("uri", httpParams), getSubNodeValueByName("username", httpParams),getSubNodeValueByName("password",httpParams));
                        currentDevice.id = Int32.Parse(node.Attributes["id"].Value);
                        ((HTTPCommand)currentDevice).openOnBrowser = Convert.ToInt16(getSubNodeValueByName("openonbrowser", httpParams)) == 1;
                        break;
                }

                if (currentDevice != null)
                {
                    Plant.devices.Add(currentDevice);
                }
            }
     

            // Each command is tied to the first device whose id equals its deviceId, so devices
            // must already be loaded; First throws when no device matches.
            Plant.commands = new List<ABCommand>();


            foreach (XmlNode node in commands.ChildNodes)
            {
                // Types below 1000 are plain commands whose type must fit a byte, so 256 to 999
                // make Byte.Parse throw an OverflowException. Types of 1000 and above carry two
                // bytes for an IR command, split by convertFromAbirtCommandCode: type 2017 gives
                // an ABIRTCommand with 2 and 17.
                if (Int32.Parse(getSubNodeValueByName("type", node)) < 1000)
                {
                    Plant.commands.Add(new ABCommand(Plant.devices.Where(x => (x.id == Int32.Parse(getSubNodeValueByName("deviceId", node)))).First(), Int32.Parse(node.Attributes["id"].Value), (ABCommandType)(Byte.Parse(getSubNodeValueByName("type", node)))));
                }
                else
                {
                    byte[] abirtcode = convertFromAbirtCommandCode(Int32.Parse(getSubNodeValueByName("type", node)));

                    ABIRTCommand x = new ABIRTCommand(Plant.devices.Where(y => (y.id == Int32.Parse(getSubNodeValueByName("deviceId", node)))).First(), Int32.Parse(node.Attributes["id"].Value), abirtcode[0], abirtcode[1]);

                    Plant.commands.Add(x);
                }
            }
            Plant.icons = new List<ABmapIcon>();


            foreach (XmlNode node in icons.ChildNodes)
            {

                Bitmap aBitmap;
                // Each icon is read from icons/i<id>.png and copied into a new Bitmap before the
                // file-backed image is disposed. GDI+ keeps a file-based Bitmap's file open until
                // disposal, and the copy does not.
                using (Image temp = new Bitmap(dir + "/icons/i" + node.Attributes["id"].Value + ".png"))
                {
                    aBitmap = new Bitmap(temp);
                }


                Plant.icons.Add(new ABmapIcon(Int32.Parse(node.Attributes["id"].Value), aBitmap, getSubNodeValueByName("filename", node)));
                System.GC.Collect();
            }
            Plant.maps = new List<ABMap>();


            foreach (XmlNode node in maps.ChildNodes)
            {
                Bitmap bm;
                // Map backgrounds come from images/b<id>.png with the same copy-then-dispose step.
                // Each map collects its commands and labels by its own id, which requires
                // Plant.icons and Plant.commands to be loaded already.
                using (Image temp = new Bitmap(dir + "/images/b" + node.Attributes["id"].Value + ".png"))
                {
                    bm = new Bitmap(temp);
                }

                ABmapBackground back = new ABmapBackground(bm, getSubNodeValueByName("backgroundName", node));
                Plant.maps.Add(new ABMap(Int32.Parse(node.Attributes["id"].Value), Int32.Parse(getSubNodeValueByName("viewOrder", node)), getSubNodeValueByName("name", node), back, getMapCommands(mapCommands, Int32.Parse(node.Attributes["id"].Value)), getMapLabels(mapLabels, Int32.Parse(node.Attributes["id"].Value))));
                System.GC.Collect();
            }


            // This must run before the modbus block, which stores its settings inside
            // Plant.parameters.
            Plant.parameters = getParameters(parameters);

            try
            {
                Int16 modbusVersion = 0;
                // usemodbus may be numeric or a word. Convert.ToInt16 throws for "True" or "true",
                // so the version becomes 0 and the word is matched separately below. A null
                // modbusParameters also ends up here with version 0.
                try
                {
                    modbusVersion = Convert.ToInt16(getSubNodeValueByName("usemodbus", modbusParameters));
                }
                catch (Exception)
                {
                    modbusVersion = 0;
                }


                // Any version of 1 or more enables modbus, and so does the word True or true; 0
                // and negative numbers leave it off. With modbusParameters null this line throws
                // and the outer catch applies the defaults.
                Plant.parameters.modbusHVAC.useModbus = (modbusVersion == 1) || (modbusVersion == 2) ||(modbusVersion >= 3)|| getSubNodeValueByName("usemodbus", modbusParameters) == "True"|| getSubNodeValueByName("usemodbus", modbusParameters) == "true";
                Plant.parameters.modbusHVAC.modbusIP = getSubNodeValueByName("modbusip", modbusParameters);
                Plant.parameters.modbusHVAC.port = Int32.Parse(getSubNodeValueByName("modbusport", modbusParameters));
                // Versions above 100 mark the bidirectional mode: 100 is subtracted from the
                // version and 100000 is added to the stored port. Example: usemodbus 102,
                // modbusport 502 and modbusseasons 1 give bidirectional mode, version 2, port
                // 100502, and seasons 1 + (2 - 1) * 10 = 11 on the next step.
                if (modbusVersion > 100)
                {
                    modbusVersion -= 100; //BIDIRECTIONAL
                    Plant.parameters.modbusHVAC.bIsBidirectional = true;
                    Plant.parameters.modbusHVAC.port += 100000;//Hack for portnumber...
                }
                // A version of 1 or less adds nothing to modbusseasons, and each version step
                // above 1 adds 10, so version 3 with modbusseasons 2 stores 22. The sum is cast to
                // byte.
                Plant.parameters.modbusHVAC.seasons = (byte)(Byte.Parse(getSubNodeValueByName("modbusseasons", modbusParameters)) + Math.Max(modbusVersion - 1, 0) * 10);
                Plant.parameters.modbusHVAC.slaveAddress = Int32.Parse(getSubNodeValueByName("slaveaddress", modbusParameters));
                // The start addresses are optional and default to 0 for reading and 2000 for
                // writing.
                Plant.parameters.modbusHVAC.startReadAddress = Int32.Parse(getSubNodeValueByName("modbusstartreadaddress", modbusParameters, "0"));
                Plant.parameters.modbusHVAC.startWriteAddress = Int32.Parse(getSubNodeValueByName("modbusstartwriteaddress", modbusParameters, "2000"));
            }
            catch (Exception e)
            {
                // Fallback when any modbus value is missing or invalid: modbus off, port 502,
                // seasons 0 and slave address 1. bIsBidirectional and the start addresses keep
                // whatever was set before the failure.
                Console.WriteLine(e.ToString());
                //Configure the modbus to be default configuration
                Plant.parameters.modbusHVAC.useModbus = false;
                Plant.parameters.modbusHVAC.modbusIP = "192.168.1.100";
                Plant.parameters.modbusHVAC.port = 502;
                Plant.parameters.modbusHVAC.seasons = 0;
                Plant.parameters.modbusHVAC.slaveAddress = 1;
            }


            // Tasks hold the months and days bitmaps, hour, minute and a scenario id. saveDB
            // writes a task only while saving the scenario with that id.
            Plant.scheduler = new tasksScheduler();
            Plant.scheduler.tasks = new List<scheduledTask>();

            foreach (XmlNode node in tasks.ChildNodes)
            {
                Plant.scheduler.tasks.Add(new scheduledTask(UInt16.Parse(getSubNodeValueByName("monthsBmp", node)), Int32.Parse(getSubNodeValueByName("hour", node)), Int32.Parse(getSubNodeValueByName("minute",node)), Byte.Parse(getSubNodeValueByName("daysBmp",node)), Int32.Parse(getSubNodeValueByName("scenarioId",node))));

            }



            Plant.zones = new List<ttZone>();
            Plant.sources = new List<ttObject>();


            // Enumerating the element walks its child records. A record is a zone when its type is
            // Z and a source when it is S; any other type is ignored.
            foreach (XmlNode node in audioZoneSources)
            {
                if (getSubNodeValueByName("type", node) == "Z")
                {
                    Plant.zones.Add(new ttZone { enabled = Boolean.Parse(getSubNodeValueByName("enabled", node)), name = getSubNodeValueByName("name", node), progNumber = Int16.Parse(getSubNodeValueByName("progNumber", node)) });
                }
                else if (getSubNodeValueByName("type", node) == "S")
                {
                    Plant.sources.Add(new ttObject { name = getSubNodeValueByName("name", node), progNumber = Int16.Parse(getSubNodeValueByName("progNumber", node)) });

                }
            }


            Plant.timeSlots = new List<ABTimeSlot>();
            // The loop casts every child of timeSlots to XmlElement, so the section must contain
            // only elements; a comment inside it would throw an InvalidCastException.
            foreach (XmlElement node in timeSlots)
            {
                Plant.timeSlots.Add(new ABTimeSlot(Int32.Parse(node.Attributes["id"].Value), Byte.Parse(getSubNodeValueByName("weekBitmap", node)), UInt16.Parse(getSubNodeValueByName("yearBitmap", node)), Int32.Parse(getSubNodeValueByName("startHour", node)), Int32.Parse(getSubNodeValueByName("endHour", node)), Int32.Parse(getSubNodeValueByName("startMinute", node)), Int32.Parse(getSubNodeValueByName("endMinute", node)), getSubNodeValueByName("name", node)));
            }

            Plant.rules = new List<ABLogicsRule>();
            // Each rule gathers its conditional groups and its actions by ruleId, and each group
            // gathers its conditionals by groupId. Each record is matched on the first such child
            // it has, as getNodeListByContainedChild does.
            foreach (XmlElement node in logicsRules.ChildNodes)
            {

              
                List<XmlNode> conditionalGroups = getNodeListByContainedChild("ruleId", node.Attributes["id"].Value, logicsConditionalsGroups);
               
                List<ABLogicsConditionalsGroup> returnedConditionalsGroup = new List<ABLogicsConditionalsGroup>();
                
                foreach (XmlNode group in conditionalGroups)
                {
                 
                    List<XmlNode> conditionals = getNodeListByContainedChild("groupId", group.Attributes["id"].Value, logicsConditionals);
                  

                    List<ABLogicsConditional> returnedConditionals = new List<ABLogicsConditional>();
                    foreach (XmlNode conditional in conditionals)
                    {
                        returnedConditionals.Add(new ABLogicsConditional((ABLogicsDeviceType)Byte.Parse(getSubNodeValueByName("deviceType", conditional)), Int32.Parse(getSubNodeValueByName("deviceId", conditional)),
                            (ABLogicsConditionalType)Byte.Parse(getSubNodeValueByName("conditionType", conditional)), Int16.Parse(getSubNodeValueByName("conditionValue", conditional)),
                            (ABLogicalOperators)Byte.Parse(getSubNodeValueByName("operator", conditional)),Boolean.Parse(getSubNodeValueByName("negate", conditional)),Int32.Parse(getSubNodeValueByName("evaluationOrder", conditional))));
                    }
                    // LINQ's OrderBy is stable, so conditionals with equal ord keep their order in
                    // the file; the same holds for the groups and actions sorted below.
                    returnedConditionals = returnedConditionals.OrderBy(x => x.ord).ToList();

                    returnedConditionalsGroup.Add(new ABLogicsConditionalsGroup(Int32.Parse(group.Attributes["id"].Value), (ABLogicalOperators)Byte.Parse(getSubNodeValueByName("operator", group)), Boolean.Parse(getSubNodeValueByName("negate", group)), returnedConditionals, getSubNodeValueByName("name", group), Int32.Parse(getSubNodeValueByName("evaluationOrder", group))));
                }
                returnedConditionalsGroup = returnedConditionalsGroup.OrderBy(x => x.ord).ToList();


                List<XmlNode> actions = getNodeListByContainedChild("ruleId", node.Attributes["id"].Value, logicsActions);
                List<ABLogicsAction> returnedActions = new List<ABLogicsAction>();
                foreach (XmlNode action in actions)
                {
                    returnedActions.Add(new ABLogicsAction((ABLogicsDeviceType)Byte.Parse(getSubNodeValueByName("deviceType", action)), Int32.Parse(getSubNodeValueByName("deviceId", action)), (ABLogicsActionType)Byte.Parse(getSubNodeValueByName("actionType", action)), Int16.Parse(getSubNodeValueByName("actionValue", action)),Int32.Parse(getSubNodeValueByName("executionOrder", action))));
                }
                returnedActions = returnedActions.OrderBy(x => x.ord).ToList();

                Plant.rules.Add(new ABLogicsRule(Int32.Parse(node.Attributes["id"].Value), getSubNodeValueByName("name", node), returnedConditionalsGroup, returnedActions));
            }

        }
        
        
        
        /// <summary>
        /// Copies the embedded resource db2xml.emptyDB to FileToExtractTo, creating or overwriting
        /// the file. The buffer has one spare byte: Length bytes are read into it and exactly
        /// Length bytes are written out. A missing resource leaves s null, and the s.Length access
        /// throws.
        /// </summary>
        public static void SaveEmptyDBToDisk(String FileToExtractTo)
        {
            Assembly current_assembly = Assembly.GetAssembly(typeof(XML2DB));
            using Stream s = current_assembly.GetManifestResourceStream("db2xml.emptyDB");
            using (FileStream fs = new FileStream(FileToExtractTo, FileMode.Create))
            {
                byte[] b = new byte[s.Length + 1];
                s.Read(b, 0, Convert.ToInt32(s.Length));
                fs.Write(b, 0, Convert.ToInt32(b.Length-1));
            
                fs.Flush();
                fs.Close();
            }
        }



        /// <summary>
        /// Builds a new database file from the loaded Plant model. The file is replaced by the
        /// empty template, and everything is then inserted through one DBInterface that is disposed
        /// when the using block ends. Devices are written before commands, maps, scenario commands,
        /// time slots and rules. Those later items refer to devices by id, and their ids are
        /// rewritten to match each device after it is inserted.
        /// </summary>
        public static void saveDB(string filename)
        {
            // These counters tally the gathered conditions that were checked, that no longer
            // matched the device id after insertion, that were rewritten, and that were left alone
            // because of their type.
            int conditionsCount = 0;
            int differentIdsCount = 0;
            int reassignedCount = 0;
            int skippedCount = 0;

            // Any file already at filename is deleted before the template is written.
            if (File.Exists(filename)) File.Delete(filename);
            SaveEmptyDBToDisk(filename);

            using (DBInterface interfaccia = Plant.interfaccia = new DBInterface(filename))
            {


                // The HttpCommandParameters table is created here, before any HTTP command is
                // inserted, when checkIfTableExists returns a non-zero value.
                if (interfaccia.checkIfTableExists("HttpCommandParameters") != 0)
                {
                    interfaccia.createTable("CREATE TABLE [HttpCommandParameters] ([id] INTEGER , [uri] NVARCHAR(256), [username] NVARCHAR(32), [password] NVARCHAR(256), [openonbrowser] INTEGER DEFAULT 0);");
                }

                    #region Save Icons
                // The id returned by insertMapIcon replaces each icon's id. The map commands built
                // by loadXmlConf hold references to these same icon objects, so they carry the new
                // ids when the maps are saved later.
                foreach (ABmapIcon icon in Plant.icons)
                {
                    icon.id = interfaccia.insertMapIcon(icon);
                }

                #endregion

                #region Save Audio

                foreach (ttZone zone in Plant.zones)
                {
                    interfaccia.insertAudioZone(zone);
                }
                foreach (ttObject source in Plant.sources)
                {
                    interfaccia.insertAudioSource(source);
                }




                // Only the first economizer found is passed to updateMultipliers; loadXmlConf gave
                // every economizer equal values.
                if ((Plant.devices.Where(x => x.family == ABDeviceFamily.ECONOMIZER).ToList()).Count > 0)
                {
                    ABEconomizer theEconomizer = (ABEconomizer)Plant.devices.Where(x => x.family == ABDeviceFamily.ECONOMIZER).First();
                    interfaccia.updateMultipliers(theEconomizer.parameters);

                }



                #endregion

                #region Read Labels
                //Procedura per la lettura delle etichette speciali..
                List<SpecialMapLabel_DeviceID_Association> specialLabels = new List<SpecialMapLabel_DeviceID_Association>();
                // repointedLabels records the associations whose label id has already been
                // replaced in the map pass, so each one is moved at most once.
                List<SpecialMapLabel_DeviceID_Association> repointedLabels = new List<SpecialMapLabel_DeviceID_Association>();

                foreach (ABMap currMap in Plant.maps)
                {
                    foreach (ABMapLabel label in currMap.labels)
                    {
                        // A label whose text starts with 0000 is bound to a device, whose id sits
                        // between the prefix plus one separator and the last underscore. Example:
                        // "0000_37_5" gives start 5 and end 7, so the id is "37". The first device
                        // with that id that is not a NoDevice placeholder is used. The association
                        // stores its address, line, branch and subbranch because the id itself
                        // changes when the device is inserted.
                        if (label.text.StartsWith("0000") && !label.text.StartsWith("0001"))
                        {
                            int start = label.text.IndexOf("0000") + "0000".Length + 1;
                            int end = label.text.LastIndexOf("_");
                            string id = label.text.Substring(start, end - start);

                            int idNum = Convert.ToInt32(id);
                            ABDevice device = null;
                            for (int i = 0; i < Plant.devices.Count; i++)
                            {
                                if (Plant.devices.ElementAt(i).id == idNum)
                                {
                                    if (Plant.devices.ElementAt(i).GetType() != typeof(NoDevice))
                                    {
                                        device = (ABDevice)Plant.devices.ElementAt(i);
                                        break;
                                    }
                                }
                            }


                            
                            if (device != null)
                            {
                                specialLabels.Add(new SpecialMapLabel_DeviceID_Association(label.id, device.address, device.line, device.branch, device.subbranch));
                                // Thermostats and analog inputs also record their family. The map
                                // pass below rebinds a label only to a device of one of these two
                                // families whose family equals the stored value.
                                if (device.family == ABDeviceFamily.THERMOSTAT || device.family == ABDeviceFamily.ANALOG_MULTI_INPUT)
                                {
                                    specialLabels.ElementAt(specialLabels.Count - 1).deviceType = (Byte)device.family;
                                }
                            }
                        }
                    }
                }
                #endregion

                //What is already moved to a new id is not gathered again by a later device whose old id is that one
                HashSet<object> remapped = new HashSet<object>();
                // Walks the devices in list order. For each device it first collects every
                // reference that still holds the device's current id: conditions and actions
                // outside time slots, scenario commands, and analog inputs using the device as lux
                // actuator. It then inserts the device and sets those references to dev.id.
                // Example: if a device goes from id 5 to 3, its references enter remapped, so a
                // later device whose id was 3 does not collect them.
                foreach (Device dev in Plant.devices)
                {
                    
                    List<ABLogicsConditional> allConditions = new List<ABLogicsConditional>();
                    List<ABLogicsAction> allActions = new List<ABLogicsAction>();
                    List<scenarioCommand> allcommands = new List<scenarioCommand>();
                    List<ABAnalogInput> luxInputs = Plant.devices.OfType<ABAnalogInput>().Where(x => x.luxActuatorId == dev.id && !remapped.Contains(x)).ToList();

                    List<Device> scenarios = Plant.devices.Where(x => x._family == ABDeviceFamily.SCENARIO).ToList();
                    foreach (Device dx in scenarios)
                    {
                        ABScenario scen = ((ABScenario)dx);
                        // This check only skips the filtered copy for scenarios that have no
                        // command for this device. Skipping commands that were already remapped
                        // happens in the inner filter.
                        if ((scen.commands.Where(x => (x.deviceId == dev.id)).ToList()).Count > 0)
                        {
                            allcommands.AddRange(scen.commands.Where(x => (x.deviceId == dev.id && !remapped.Contains(x))).ToList());
                        }
                    }



                    foreach (ABLogicsRule rule in Plant.rules)
                    {

                        //Attenzione ai timeslot, hanno un sistema diverso
                        List<ABLogicsAction> buf = rule.actions.Where(x => (x.devType != ABLogicsDeviceType.TIMESLOT && x.devId == dev.id && !remapped.Contains(x))).ToList();

                        // Conditions and actions of type TIMESLOT are left out here because their
                        // devId is a time slot id; the time slot pass further down rewrites them.
                        List<ABLogicsConditional> innerbuf = new List<ABLogicsConditional>();
                        foreach (ABLogicsConditionalsGroup group in rule.conditionals)
                        {
                            List<ABLogicsConditional> innerinnerBuf = group.conditionals.Where(x => (x.devType != ABLogicsDeviceType.TIMESLOT && x.devId == dev.id && !remapped.Contains(x))).ToList();
                            foreach (ABLogicsConditional condit in innerinnerBuf)
                            {
                                innerbuf.Add(condit);
                            }
                        }
                        allConditions.AddRange(innerbuf);
                        allActions.AddRange(buf);
                    }

                    // The numbers passed to insertDevice differ by family. Most devices pass their
                    // address and subbranch. Lights and power outlets add their startState, tech
                    // alarms their calling-system flag as 0 or 1, and placeholders their
                    // referenceInt; -1 fills the last argument otherwise. MAP_LINK devices are not
                    // inserted here; the map pass inserts them using the position of their map.
                    switch (dev.family)
                    {
                        case ABDeviceFamily.AUDIO_AREA:
                            interfaccia.insertDevice(dev, ((NoDevice)dev).referenceInt, 0, 0, 0, -1);
                            break;
                        case ABDeviceFamily.DIMMERED_LIGHT:
                            interfaccia.insertDevice(dev, ((ABDevice)dev).address, 0, 0, ((ABDevice)dev).subbranch,((ABdimmeredLightingDevice)dev).startState);
                            
                            break;
                        case ABDeviceFamily.RGB_DIMMERED_LIGHT:
                            interfaccia.insertDevice(dev, ((ABDevice)dev).address, 0, 0, ((ABDevice)dev).subbranch, ((ABrgbDimmeredLightingDevice)dev).startState);
                            break;
                        case ABDeviceFamily.ECONOMIZER:
                            interfaccia.insertDevice(dev, ((ABDevice)dev).address, 0, 0, ((ABDevice)dev).subbranch, -1);
                            break;
                        case ABDeviceFamily.IP_CAMERA:
                            interfaccia.insertDevice(dev, 0, 0, 0, 0, -1);
                            interfaccia.insertIPCamera((ABIPCamera)dev);
                            break;
                        case ABDeviceFamily.LIGHT:
                            interfaccia.insertDevice(dev, ((ABDevice)dev).address, 0, 0, ((ABDevice)dev).subbranch, ((ABsimpleLightingDevice)dev).startState);

                            break;
                        case ABDeviceFamily.MANAGED_POWER_OUTLET:
                            interfaccia.insertDevice(dev, ((ABDevice)dev).address, 0, 0, ((ABDevice)dev).subbranch, ((ABManagedPowerDevice)dev).startState);
                            interfaccia.insertPowerOutlet((ABManagedPowerDevice)dev);
                            break;
                        case ABDeviceFamily.P3000_AREA:
                            interfaccia.insertDevice(dev, ((NoDevice)dev).referenceInt, 0, 0, 0, -1);
                            break;
                        case ABDeviceFamily.P3000_CENTRAL:
                            interfaccia.insertDevice(dev, 0, 0, 0, 0, -1);
                            break;
                        case ABDeviceFamily.P3000_SENSOR:
                            interfaccia.insertDevice(dev, ((NoDevice)dev).referenceInt, 0, 0, 0, -1);
                            break;
                        case ABDeviceFamily.IR_TRANSMITTER:
                            interfaccia.insertDevice(dev, ((ABDevice)dev).address, 0, 0, ((ABDevice)dev).subbranch, -1);
                            ABIRT curIRT = (ABIRT)dev;
                            foreach (SimpleMemorySlot x in curIRT.savedslots)
                            {
                                interfaccia.insertABIRTSlot(x, dev.id);
                            }
                            break;
                        case ABDeviceFamily.ANALOG_MULTI_INPUT:
                            interfaccia.insertDevice(dev, ((ABDevice)dev).address, 0, 0, ((ABDevice)dev).subbranch, -1);
                            break;
                        case ABDeviceFamily.SCENARIO:{
                            // Scheduled tasks are written only here, while their scenario is
                            // saved. Those still holding the scenario's id are collected before
                            // insertion, set to dev.id after it, and marked as remapped. A task
                            // whose scenarioId matches no scenario is never written.
                            List<scheduledTask> myTasks = Plant.scheduler.tasks.Where(x => (x.scenarioId == dev.id && !remapped.Contains(x))).ToList();
                            interfaccia.insertDevice(dev, 0, 0, 0, ((ABScenario)dev).lightSubBranch,-1);
                            interfaccia.insertScenarioCommandAddress(dev.id, ((ABScenario)dev).lightCommand, 0, 0, ((ABScenario)dev).lightSubBranch);

                            foreach (scheduledTask task in myTasks)
                            {
                                task.scenarioId = dev.id;

                                interfaccia.insertScheduledTask(task);
                            }
                            remapped.UnionWith(myTasks);
                            break;
                        }
                        case ABDeviceFamily.SHUTTER:
                            interfaccia.insertDevice(dev, ((ABDevice)dev).address, 0, 0, ((ABDevice)dev).subbranch, -1);
                            break;
                        case ABDeviceFamily.SOLAR_SHUTTER:
                            interfaccia.insertDevice(dev, ((ABDevice)dev).address, 0, 0, ((ABDevice)dev).subbranch, -1);
                            break;
                        case ABDeviceFamily.DOORS_WINDOWS:
                            interfaccia.insertDevice(dev, ((ABDevice)dev).address, 0, 0, ((ABDevice)dev).subbranch, -1);
                            break;
                        case ABDeviceFamily.FAN_CONTROL_SYSTEM:
                            interfaccia.insertDevice(dev, ((ABDevice)dev).address, 0, 0, ((ABDevice)dev).subbranch, -1);
                            break;
                        case ABDeviceFamily.TECH_ALARM:
                            ABTechAlarm tech = (ABTechAlarm)dev;
                            // Convert.ToInt16 of a Boolean gives 1 for true and 0 for false.
                            Int16 boolval = Convert.ToInt16(tech._bSistemaChiamata);
                            interfaccia.insertDevice(dev, ((ABDevice)dev).address, 0, 0, ((ABDevice)dev).subbranch, boolval);
                            break;
                        case ABDeviceFamily.THERMOSTAT:
                            interfaccia.insertDevice(dev, ((ABDevice)dev).address, 0, 0, ((ABDevice)dev).subbranch, -1);
                            // Season 0 is written from chronoSetSummer and season 1 from
                            // chronoSetWinter.
                            interfaccia.insertChronoSet(dev.id, ((ABThermostat)dev).chronoSetSummer, 0);
                            interfaccia.insertChronoSet(dev.id, ((ABThermostat)dev).chronoSetWinter, 1);
                            interfaccia.insertThermostatParameters(dev.id, ((ABThermostat)dev).parameters);
                            interfaccia.insertThermostatStatus(dev.id, ((ABThermostat)dev).curSeason, ((ABThermostat)dev).isManual, ((ABThermostat)dev).curSet);
                            break;
                        case ABDeviceFamily.HTTP_COMMAND:
                            HTTPCommand http = (HTTPCommand)dev;
                            interfaccia.insertDevice(dev, 0, 0, 0, 0, 0);
                            interfaccia.insertHttpCommandParameters(http.id, http.uri, http.username, http.password, http.openOnBrowser);
                            break;
                    }



                    //Qui le regole logiche per questo dispositivo. Prima delle regole, ri-assciamo i dispositivi.
                    foreach (ABLogicsConditional cond in allConditions)
                    {
                        // Conditions on burglar areas, burglar sensors and audio areas keep their
                        // devId; every other condition takes the device's id. The console line and
                        // differentIdsCount report gathered conditions whose id no longer equals
                        // dev.id after insertion.
                        conditionsCount++;
                        if (cond.devId != dev.id)
                        {
                            Console.WriteLine("Different IDs");
                            differentIdsCount++;
                        }
                        if (cond.devType != ABLogicsDeviceType.BURGLAR_AREA && cond.devType != ABLogicsDeviceType.BURGLAR_SENSOR && cond.devType != ABLogicsDeviceType.AUDIO_AREA)
                        {
                            cond.devId = dev.id;
                            reassignedCount++;
                        }
                        else
                        {
                            skippedCount++;
                        }
                    }
                    foreach (ABLogicsAction act in allActions)
                    {
                        // Actions follow the same type rule as conditions: burglar areas, burglar
                        // sensors and audio areas keep their devId.
                        if (act.devType != ABLogicsDeviceType.BURGLAR_AREA && act.devType != ABLogicsDeviceType.BURGLAR_SENSOR && act.devType != ABLogicsDeviceType.AUDIO_AREA)
                        {
                            act.devId = dev.id;
                        }
                    }

                    // Scenario commands and lux actuator links are rewritten whatever their type.
                    foreach (scenarioCommand command in allcommands)
                    {

                        command.deviceId = dev.id;
                    }
                    foreach (ABAnalogInput input in luxInputs)
                    {
                        input.luxActuatorId = dev.id;
                    }
                    remapped.UnionWith(allConditions);
                    remapped.UnionWith(allActions);
                    remapped.UnionWith(allcommands);
                    remapped.UnionWith(luxInputs);
                }
                // Analog inputs are written only after the device loop. Their luxActuatorId may
                // point at any device and is final only once every device has been inserted.
                foreach (ABAnalogInput aAN in Plant.devices.OfType<ABAnalogInput>())
                {
                    interfaccia.insertABAn(aAN);
                }
                #region Save Commands and Map info
                // Commands are inserted after the device loop, so every device they reference has
                // already been inserted.
                foreach (ABCommand comm in Plant.commands)
                {
                    interfaccia.insertCommand(comm);
                }

                // mapInsertionIndexer is the 1-based position of the current map in Plant.maps.
                // mapCommandIndexer counts map commands across all maps and is not reset between
                // maps.
                int mapInsertionIndexer = 0, mapCommandIndexer = 0;
                List<Device> mapLinks = Plant.devices.Where(x => x.family == ABDeviceFamily.MAP_LINK).ToList();
                foreach (ABMap m in Plant.maps)
                {
                    mapInsertionIndexer++;

                    //Setup link icon
                    foreach (Device mlink in mapLinks)
                    {
                        // A map link is inserted when its referenceInt equals this map's id, with
                        // the map's position as its address argument. Its commands, inserted
                        // earlier, are then updated. Example: if the third map has id 42, a link
                        // with referenceInt 42 is inserted with 3.
                        if (m.id == ((NoDevice)mlink).referenceInt)
                        {
                            interfaccia.insertDevice(mlink, mapInsertionIndexer, 0, 0, 0, -1);
                            List<ABCommand> cmds = Plant.commands.Where(x => (x.device == mlink)).ToList();
                            foreach (ABCommand cmd in cmds)
                            {
                                interfaccia.updateCommand(cmd);
                            }
                        }
                    }




                    interfaccia.insertMap(m);
                    foreach (ABMapLabel mlabel in m.labels)
                    {
                        // Labels prefixed 0001 name a map command and are inserted in the command
                        // pass below. Every other label is inserted now and takes the returned id.
                        if (!mlabel.text.StartsWith("0001"))
                        {
                            int labelIdentifier = interfaccia.insertMapLabelWithoutAlteringOriginalObject(mlabel, m.id, 1, 1);
                            //The label keeps its new row id and its special association follows it (one already moved may hold the old id as its new one)
                            foreach (SpecialMapLabel_DeviceID_Association special in specialLabels.Where(x => x.mapLabelID == mlabel.id && !repointedLabels.Contains(x)).ToList())
                            {
                                special.mapLabelID = labelIdentifier;
                                repointedLabels.Add(special);
                            }
                            mlabel.id = labelIdentifier;
                        }
                    }

                    foreach (ABMapCommand mapCommand in m.commands)
                    {
                        mapCommandIndexer++;

                        foreach (ABMapLabel mapLabel in m.labels)
                        {
                            // A label of the form 0001_<command id>_<text> that belongs to this
                            // command is written as FFFF_<running command position>_<text>, and
                            // only the first such label is used for each command. Example:
                            // "0001_12_Hall" on the fifth command overall, whose id is 12, becomes
                            // "FFFF_5_Hall". Only the third piece of the split is kept, so any
                            // text after a further underscore is dropped.
                            if (mapLabel.text.StartsWith("0001"))//This is a regards a mapcommand name..
                            {
                                String[] splittedLabel = mapLabel.text.Split('_');
                                // A 0001 label with fewer than three pieces is skipped here, and
                                // the earlier pass excluded it, so it is never inserted.
                                if (splittedLabel.Length > 2)
                                {
                                    int mapcommandIDFromLabel = Convert.ToInt32(splittedLabel[1]);
                                    if (mapCommand.id == mapcommandIDFromLabel)
                                    {
                                        mapLabel.text = "FFFF_" + mapCommandIndexer.ToString() + "_" + splittedLabel[2];
                                        interfaccia.insertMapLabel(mapLabel, m.id, 1, 1);
                                        break;
                                    }

                                }
                            }
                        }
                        interfaccia.insertMapCommand(mapCommand, m.id, 1, 1);
                    }

                    //Seconda passata
                    foreach (ABMapLabel mapLabel in m.labels)
                    {

                        // Second pass: FFFF labels are turned back into 0001_<position>_<text> and
                        // updated. The saved label then names its command by position rather than
                        // by XML id.
                        if (mapLabel.text.StartsWith("FFFF"))
                        {

                            String[] splittedLabel = mapLabel.text.Split('_');

                            mapLabel.text = "0001_" + splittedLabel[1] + "_" + splittedLabel[2];
                            interfaccia.updateMapLabel(mapLabel, m.id, 1, 1);
                        }
                        else if (mapLabel.text.StartsWith("0000"))
                        {
                            // For a 0000 label, the association already repointed to this label's
                            // id gives the address, line, branch and subbranch of the bound
                            // device. The device found at that location, with the same thermostat
                            // or analog-input family, supplies the new id. Example: "0000_37_5"
                            // whose device now has id 8 becomes "0000_8_5". Without such a device
                            // the label keeps its old text.
                            for (int ww = 0; ww < specialLabels.Count; ww++)    //Cicliamo sulle abbinamenti corrispondenti a label particolari
                            {
                                SpecialMapLabel_DeviceID_Association aSpecialLabel = specialLabels.ElementAt(ww);
                                if (aSpecialLabel.mapLabelID == mapLabel.id && repointedLabels.Contains(aSpecialLabel))
                                {
                                    String deviceMapID = mapLabel.text.Substring(mapLabel.text.LastIndexOf("_") + 1);
                                    ABDevice dev = null;
                                    //We found the correct aSpecialLabel, now, let's see which new device do we have to point to:
                                   
                                    for (int q = 0; q < Plant.devices.Count; q++)
                                    {
                                        // The family filter leaves out placeholders, scenarios,
                                        // cameras, map links and HTTP commands before the cast to
                                        // ABDevice.
                                        if (Plant.devices.ElementAt(q).family != ABDeviceFamily.IP_CAMERA && Plant.devices.ElementAt(q).family != ABDeviceFamily.AUDIO_AREA && Plant.devices.ElementAt(q).family != ABDeviceFamily.P3000_SENSOR && Plant.devices.ElementAt(q).family != ABDeviceFamily.P3000_AREA && Plant.devices.ElementAt(q).family != ABDeviceFamily.P3000_CENTRAL && Plant.devices.ElementAt(q).family != ABDeviceFamily.SCENARIO && Plant.devices.ElementAt(q).family != ABDeviceFamily.MAP_LINK && Plant.devices.ElementAt(q).family != ABDeviceFamily.HTTP_COMMAND)
                                        {
                                            ABDevice checkDevice = (ABDevice)Plant.devices.ElementAt(q);
                                            if (checkDevice != null)
                                            {
                                                if (checkDevice.address == aSpecialLabel.deviceElretraAddress && checkDevice.line == aSpecialLabel.deviceLine && checkDevice.branch == aSpecialLabel.deviceBranch && checkDevice.subbranch == aSpecialLabel.deviceSubbranch)
                                                {
                                                    //Verifichiamo anche che il tipo sia corretto
                                                    if (checkDevice.family == ABDeviceFamily.THERMOSTAT || checkDevice.family == ABDeviceFamily.ANALOG_MULTI_INPUT)
                                                    {
                                                        if ((byte)checkDevice.family == aSpecialLabel.deviceType)
                                                        {
                                                            dev = checkDevice;
                                                            break;
                                                        }
                                                    }

                                                }
                                            }
                                        }
                                    }

                                    if (dev != null)
                                    {
                                        mapLabel.text = "0000_" + dev.id + "_" + deviceMapID;
                                        interfaccia.updateMapLabel(mapLabel, m.id, 1, 1);
                                    }
                                }
                            }
                        }
                    }
                }

                #endregion

                #region Save Scenario Commands
                // Scenario commands are written after the device loop has set their deviceId
                // values to the new ids.
                foreach (Device di in Plant.devices.Where(x => x.family == ABDeviceFamily.SCENARIO).ToList())
                {
                    foreach (scenarioCommand comm in ((ABScenario)di).commands)
                    {
                        interfaccia.InsertScenarioCommand(comm, di.id);
                    }

                }
                #endregion

                #region Save Time Slots

                // Time slots follow the same pattern as devices: conditions of type TIMESLOT that
                // hold the slot's id are gathered before insertTimeSlot and set to slot.id
                // afterwards.
                foreach (ABTimeSlot slot in Plant.timeSlots)
                {

                    //Aggiorniamo il dispositivo:
                    List<ABLogicsConditional> allConditionals = new List<ABLogicsConditional>();
                    foreach (ABLogicsRule rule in Plant.rules)
                    {

                        //Attenzione ora cerchiamo solo in timeslots

                        List<ABLogicsConditional> innerBuf = new List<ABLogicsConditional>();
                        foreach (ABLogicsConditionalsGroup group in rule.conditionals)
                        {
                            List<ABLogicsConditional> innerinnerBuf = group.conditionals.Where(x => (x.devType == ABLogicsDeviceType.TIMESLOT && x.devId == slot.id)).ToList();
                            foreach (ABLogicsConditional innerinner in innerinnerBuf)
                            {
                                innerBuf.Add(innerinner);
                            }
                        }
                        allConditionals.AddRange(innerBuf);
                    }
                    interfaccia.insertTimeSlot(slot);
                    foreach (ABLogicsConditional cond in allConditionals)
                    {
                        cond.devId = slot.id;
                    }
                }


                #endregion

                #region Save Other parameters
                //Parametri generali
                interfaccia.updateParameter("comport", Plant.parameters.comPortName);
                interfaccia.updateParameter("useAntiTheft", Plant.parameters.useAntiTheft.ToString());
                interfaccia.updateParameter("antiTheftPort", Plant.parameters.AntiTheftPort);
                interfaccia.updateParameter("projectName", Plant.parameters.projectName);
                // useAudio is first written as 0, 1 or 2 by boolTo1or0. When audio is on and
                // tipoCentraleAudio is between 3 and 5, that number replaces it, so 4 stores "4"
                // while 1 stores "1".
                interfaccia.updateParameter("useAudio",boolTo1or0(Plant.parameters.useTutondo));


                if (Plant.parameters.useTutondo)
                {
                    if(Plant.parameters.tipoCentraleAudio >= 3 && Plant.parameters.tipoCentraleAudio <= 5)//Correction for 1v2
                    interfaccia.updateParameter("useAudio", Plant.parameters.tipoCentraleAudio.ToString());
                }

                interfaccia.updateParameter("audioIP", Plant.parameters.centralIp);
                interfaccia.updateParameter("audioAreas", Plant.parameters.zoneNum.ToString());
                interfaccia.updateParameter("audioPort", Plant.parameters.centralPort.ToString());
                interfaccia.updateParameter("audioType", ((Byte)Plant.parameters.centralType).ToString());
                interfaccia.updateParameter("expNum", Plant.parameters.expNum.ToString());
                interfaccia.updateParameter("antiTheftIP", Plant.parameters.AFIPAddress);
                interfaccia.updateParameter("antiTheftPWD", Plant.parameters.AFPassword);
                interfaccia.updateParameter("enableCallingSystem", ((Plant.parameters.useCallingSystem) ? 1 : 0).ToString());
                interfaccia.updateParameter("callingSystemGeneralAlarmAddress", Plant.parameters.callingSystemGeneralAlarmAddress.ToString());
                interfaccia.updateParameter("callingSystemTSAlarmAddress", Plant.parameters.callingSystemTSAlarmAddress.ToString());
                // The addresses are joined with '|', the form getParameters splits. Empty
                // addresses leave adjacent separators, as in "x||".
                interfaccia.updateParameter("emails", Plant.parameters.emailAddress1 + "|" + Plant.parameters.emailAddress2 + "|" + Plant.parameters.emailAddress3);

                // Each modbus row is inserted with a default when getParameter returns null, then
                // overwritten below with the loaded value.
                if (interfaccia.getParameter("modbusIp") == null) interfaccia.insertParameter("modbusIp", "192.168.1.100");
                if (interfaccia.getParameter("modbusPort") == null) interfaccia.insertParameter("modbusPort", "502");
                if (interfaccia.getParameter("slaveaddress") == null) interfaccia.insertParameter("slaveaddress", "1");
                if (interfaccia.getParameter("modbusSeasons") == null) interfaccia.insertParameter("modbusSeasons", "0");
                if (interfaccia.getParameter("modbusReadAddress") == null) interfaccia.insertParameter("modbusReadAddress", "0");
                if (interfaccia.getParameter("modbusWriteAddress") == null) interfaccia.insertParameter("modbusWriteAddress", "2000");
                if (interfaccia.getParameter("useModbus") == null) interfaccia.insertParameter("useModbus", "false");

                interfaccia.updateParameter("useModbus", Plant.parameters.modbusHVAC.useModbus.ToString());
                interfaccia.updateParameter("modbusIp", Plant.parameters.modbusHVAC.modbusIP);
                interfaccia.updateParameter("modbusPort", Plant.parameters.modbusHVAC.port.ToString());
                interfaccia.updateParameter("modbusSeasons", Plant.parameters.modbusHVAC.seasons.ToString());
                interfaccia.updateParameter("slaveaddress", Plant.parameters.modbusHVAC.slaveAddress.ToString());
                interfaccia.updateParameter("modbusReadAddress", Plant.parameters.modbusHVAC.startReadAddress.ToString());
                interfaccia.updateParameter("modbusWriteAddress", Plant.parameters.modbusHVAC.startWriteAddress.ToString());

                // The location and astro-watch rows get the same treatment: a default is inserted
                // when the row is absent, and the loaded value is written over it.
                if (interfaccia.getParameter("latitude") == null) interfaccia.insertParameter("latitude", "455133");
                if (interfaccia.getParameter("longitude") == null) interfaccia.insertParameter("longitude", "102993");
                if (interfaccia.getParameter("astroWatchEnabled") == null) interfaccia.insertParameter("astroWatchEnabled", "0");

                interfaccia.updateParameter("latitude", Plant.parameters.latitude.ToString());
                interfaccia.updateParameter("longitude", Plant.parameters.longitude.ToString());
                interfaccia.updateParameter("astroWatchEnabled", Plant.parameters.astroWatchEnabled ? "1" : "0");



                    //REGOLE LOGICHE.
                    #endregion

                foreach (ABLogicsRule aRule in Plant.rules)
                {

                    // Rules are inserted last, after every device and time slot reference in their
                    // conditions and actions has been rewritten.
                    interfaccia.insertLogicRule(aRule);

                }
                }

        }

        /// <summary>
        /// Returns "0" for false. For true it returns "2" when tipoCentraleAudio is 2 and "1"
        /// otherwise.
        /// </summary>
        private static String boolTo1or0(Boolean val)
        {
            if (val)
            {
                if (Plant.parameters.tipoCentraleAudio == 2) return "2";
                else return ("1");
            }
            else
            {
                return ("0");
            }
        }


        /// <summary>
        /// The abirt, modbus and managedseasons values are optional and become 0 when absent or
        /// invalid. antifrost, delta and hysteresis are required. A failure parsing any of them, or
        /// a null nodo, propagates to loadXmlConf.
        /// </summary>
        private static ThermoTechParams getThermoTechParams(XmlNode nodo)
        {
            byte boundabirt = 0;
            byte boundmodbus = 0;
            byte managedSeasons = 0;
            try
            {
                boundabirt = Byte.Parse(getSubNodeValueByName("abirt", nodo));
            }
            catch
            {
                boundabirt = 0;
            }
            try
            {
                boundmodbus = Byte.Parse(getSubNodeValueByName("modbus", nodo));
            }
            catch
            {
                boundmodbus = 0;
            }
            try
            {
                managedSeasons = Byte.Parse(getSubNodeValueByName("managedseasons", nodo));
            }
            catch
            {
                managedSeasons = 0;
            }
            return new ThermoTechParams { antifrost = Int16.Parse(getSubNodeValueByName("antifrost", nodo)), delta = Int16.Parse(getSubNodeValueByName("delta", nodo)), hysteresis = Int16.Parse(getSubNodeValueByName("hysteresis", nodo)), boundabirt = boundabirt ,boundmodbus = boundmodbus, managedSeasons = managedSeasons};
        }
    }
}
