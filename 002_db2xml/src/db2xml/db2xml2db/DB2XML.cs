/*
 * Serializes a plant model, loaded from a database into the static Plant holder, into several XML
 * configuration files plus PNG images, and answers a keypad-conflict query over HTTP. LoadDB must
 * run first: it opens Plant.interfaccia and fills the devices, commands, icons, maps, rules, time
 * slots, scheduler, modbus settings and parameters that the private create* builders read. Each
 * public save* method checks that the target directory exists, builds a DPConfig root, appends the
 * nodes returned by one or more builders and writes one fixed-name file. saveMainXml also empties
 * and refills the images and icons subfolders and rereads parameters first. disconnectDB closes
 * the database handle when work is done.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Globalization;
using System.Net;


namespace db2xml2db
{
    /// <summary>
    /// The class is static so that Empty can be an extension method on DirectoryInfo. All its state
    /// lives in static fields here or in Plant, so every caller shares the same loaded model, image
    /// list, supervisor address and conflict list.
    /// </summary>
    public static class DB2XML
    {
		/// <summary>
		/// Stati Keypad comunicati da SupervisorPanoramica
		/// </summary>
		public const int KEYPAD_OFF_AND_AVAILABLE = 0;
		/// <summary>
		/// These four codes are the only values checkPotentialModbusConflictSupervisorSettings
		/// returns. Two different supervisor statuses fold into each of the first two codes, and 0
		/// is also the answer whenever the check is skipped or fails.
		/// </summary>
		public const int KEYPAD_ALREADY_ON = 1;
		public const int KEYPAD_NOT_ENABLED_AND_FORBIDDEN = 2;
		public const int KEYPAD_DISCARDED_BY_SERVER = 3;


		/// <summary>
		/// Permette di svuotare la directory passata come parametro recuserivamente eliminando file a sottodirecotory
		/// </summary>
		/// <param name="directory"></param>
		public static void Empty(this DirectoryInfo directory)
        {
            // Only files directly inside the folder are deleted here; subfolders are handled by
            // the next step.
            foreach (FileInfo file in directory.GetFiles()) file.Delete();
            // Delete(true) removes each subfolder together with its whole content. The folder
            // itself is kept, so an already empty folder is left as is and the caller can write
            // into the same path at once.
            foreach (DirectoryInfo subDirectory in directory.GetDirectories()) subDirectory.Delete(true);
        }
		#region FUNZIONI DI SUPPORTO
		/// <summary>
		/// Background pairs searched by getNewGUIBackgroundImage. The field is null until
		/// setNewGuiBackgroundsBlob is called, and after that it refers to the caller's own list
		/// rather than a copy.
		/// </summary>
		public static List<NameImageBound> imagesBlobs = null;
		/// <summary>
		/// Turns a number already formatted with the current culture into one with a dot as decimal
		/// mark. Under a culture whose separator is a comma, "12,5" becomes "12.5"; under a dot
		/// culture the text comes back unchanged.
		/// </summary>
		public static string sepToDot(string val)
		{
			string localSep = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

			// Replace acts on every occurrence in the string, so the input should hold a single
			// formatted number. Group separators, if the text has any, are left as they are.
			return val.Replace(localSep, ".");
		}
		/// <summary>
		/// Linear scan of Plant.icons. If ids repeat, the first icon with a matching id wins, and
		/// null means no icon has that id. A null Plant.icons throws here, unlike in getDevById.
		/// </summary>
		public static ABmapIcon getMapIconById(int id)
        {
            foreach (ABmapIcon icon in Plant.icons) if (icon.id == id) return icon;
            return null;
        }
		/// <summary>
		/// Same linear scan over Plant.devices, but any exception, such as Plant.devices not yet
		/// being loaded, is swallowed and reported as null. Callers therefore cannot tell a failed
		/// lookup from an unknown id.
		/// </summary>
		internal static Device getDevById(int id)
        {
            try
            {
                foreach (Device dev in Plant.devices) if (dev.id == id) return dev;
                return null;
            }
            catch { return null; }
        }
        /// <summary>
        /// Linear scan of Plant.commands; the first match wins and null means no match. There is no
        /// try block, so a null list throws to the caller.
        /// </summary>
        internal static ABCommand getCommandById(int id)
        {
            foreach (ABCommand command in Plant.commands) if (command.id == id) return command;
            return null;
        }

        /// <summary>
        /// One background entry in two themed variants. getNewGUIBackgroundImage compares the
        /// requested name only with the start of virtualFileNameTeal or virtualFileNameGold,
        /// depending on the theme, and returns the Image stored next to that name.
        /// </summary>
        public struct NameImageBound
        {
            public string virtualFileNameTeal;
            public string virtualFileNameGold;
            public Image tealImage;
            public Image goldImage;
        };

        /// <summary>
        /// Stores the caller's list reference as is, so later changes to that list are seen by
        /// lookups. It has to be called before getNewGUIBackgroundImage gets a name with a usable
        /// underscore, because that method reads imagesBlobs.Count with no null check.
        /// </summary>
        public static void setNewGuiBackgroundsBlob(List<NameImageBound> passedImagesBlobs)
        {
            imagesBlobs = passedImagesBlobs;
        }

        /// <summary>
        /// Derives a prefix from the name by cutting an optional _small suffix and then everything
        /// from the last remaining underscore on. It then returns the first themed image whose
        /// stored name starts with that prefix. For example, "kitchen_01_small" and "kitchen_01"
        /// both search for "kitchen".
        /// </summary>
        public static Image getNewGUIBackgroundImage(string virtualFileName, string theme)
        {
            Image retVal = null;

            // When the name carries a _small suffix, that suffix is removed first, so the
            // underscore that is looked for next is the one before it.
            int posUnderscore = virtualFileName.LastIndexOf("_small");
            if (posUnderscore >= 0)
            {
                string subStr = virtualFileName.Substring(0, posUnderscore);
                // Trace for "kitchen_01_small": _small starts at 10, subStr is "kitchen_01", its
                // last underscore is at 7, and the prefix taken below is "kitchen".
                posUnderscore = subStr.LastIndexOf("_");
            }
            else
            {
                // Without a _small suffix, the last underscore marks the end of the prefix:
                // "kitchen_01" gives position 7 and prefix "kitchen".
                posUnderscore = virtualFileName.LastIndexOf("_");
            }

            // A name with no usable underscore, such as "kitchen" or "a_small" (whose remaining
            // part "a" has none), leaves the position at -1. The method then returns null without
            // touching imagesBlobs.
            if (posUnderscore >= 0)
            {
                string seekPrefix = virtualFileName.Substring(0, posUnderscore);

                // Entries are tested in list order and the loop stops at the first hit. With the
                // prefix "kitchen", an earlier entry named "kitchenette_02" therefore wins over a
                // later "kitchen_01".
                for(int i=0; i<imagesBlobs.Count; i++)
                {
                    NameImageBound curImgBound = imagesBlobs.ElementAt(i);
                    // The theme comparison is exact and case-sensitive. Any theme other than
                    // "teal" or "gold" matches nothing, and the result stays null.
                    if (theme.Equals("teal"))
                    {
                        // Math.Min keeps Substring in range when a stored name is shorter than the
                        // prefix. Such a shortened string can never equal the longer prefix, so
                        // short names simply do not match.
                        string actualPrefix = curImgBound.virtualFileNameTeal.Substring(0, Math.Min(seekPrefix.Length, curImgBound.virtualFileNameTeal.Length));

                        if (actualPrefix.Equals(seekPrefix))
                        {
                            retVal = curImgBound.tealImage;
                            break;
                        }
                    }
                    else if (theme.Equals("gold"))
                    {
                        // Same prefix test against the gold name, returning the gold image on the
                        // first match.
                        string actualPrefix = curImgBound.virtualFileNameGold.Substring(0, Math.Min(seekPrefix.Length, curImgBound.virtualFileNameGold.Length));

                        if (actualPrefix.Equals(seekPrefix))
                        {
                            retVal = curImgBound.goldImage;
                            break;
                        }
                    }
                }
            }

            // A null result means there was no usable underscore, no matching entry or an unknown
            // theme. createMaps skips writing the themed file in that case.
            return retVal;
        }
        #endregion

        #region FUNZIONI DI SALVATAGGIO     
        
		/// <summary>
		/// Writes thermostats.xml with three sections built from the same thermostat devices:
		/// chronoSets, thermostatStatus and thermoTechParameters, in that order. A missing
		/// directory raises FileNotFoundException with no message instead of being created. An
		/// existing file is overwritten.
		/// </summary>
		public static void saveThermostats(string destdir)
		{
			//Se la directory di destinazione non esiste eviodentemente c'è qualcosa di logicamente sbagliato quindi lanciamo
			//un eccezione
			if (!Directory.Exists(destdir))
				throw new FileNotFoundException();

			// Places an XML declaration ahead of the DPConfig root. Every save method in this
			// class builds its document the same way.
			XmlDocument doc = new XmlDocument();
			doc.AppendChild(doc.CreateNode(XmlNodeType.XmlDeclaration, "", ""));

			XmlNode DPConfig = doc.CreateElement("DPConfig");
			doc.AppendChild(DPConfig);
			
			DPConfig.AppendChild(createChronoSets(doc));
			DPConfig.AppendChild(createThermostatStatus(doc));
			DPConfig.AppendChild(createThermostatTechParameters(doc));

			// Save is the last step, so if any builder above throws, the thermostats.xml already
			// on disk keeps its old content.
			doc.Save(destdir + "/thermostats.xml");
		}
		/// <summary>
		/// Writes httpcommands.xml with a single HttpCommandsDetails section. Its builder swallows
		/// its own errors, so a bad device yields a shorter list rather than an exception here.
		/// </summary>
		public static void saveHttpCommands(string destdir)
		{
			//Se la directory di destinazione non esiste eviodentemente c'è qualcosa di logicamente sbagliato quindi lanciamo
			//un eccezione
			if (!Directory.Exists(destdir))
				throw new FileNotFoundException();

			XmlDocument doc = new XmlDocument();
			doc.AppendChild(doc.CreateNode(XmlNodeType.XmlDeclaration, "", ""));

			XmlNode DPConfig = doc.CreateElement("DPConfig");
			doc.AppendChild(DPConfig);

			DPConfig.AppendChild(createHttpCommands(doc));

			doc.Save(destdir + "/httpcommands.xml");
		}
        /// <summary>
        /// Writes modbus.xml from Plant.modbusConf alone; no device list is read for this file.
        /// </summary>
        public static void saveModbusXml(string destdir)
        {
            //Se la directory di destinazione non esiste eviodentemente c'è qualcosa di logicamente sbagliato quindi lanciamo
            //un eccezione
            if (!Directory.Exists(destdir))
                throw new FileNotFoundException();

            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateNode(XmlNodeType.XmlDeclaration, "", ""));

            XmlNode DPConfig = doc.CreateElement("DPConfig");
            doc.AppendChild(DPConfig);

            DPConfig.AppendChild(createModbus(doc));

            doc.Save(destdir + "/modbus.xml");
        }
        /// <summary>
        /// Writes scenarios.xml. createScenarios rethrows, so a SCENARIO-family device that is not
        /// an ABScenario stops the save before anything is written.
        /// </summary>
        public static void saveScenariosXml(string destdir)
        {
            //Se la directory di destinazione non esiste eviodentemente c'è qualcosa di logicamente sbagliato quindi lanciamo
            //un eccezione
            if (!Directory.Exists(destdir))
                throw new FileNotFoundException();

            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateNode(XmlNodeType.XmlDeclaration, "", ""));

            XmlNode DPConfig = doc.CreateElement("DPConfig");
            doc.AppendChild(DPConfig);

            DPConfig.AppendChild(createScenarios(doc));

            doc.Save(destdir + "/scenarios.xml");
        }
        /// <summary>
        /// Writes abirts.xml, with one entry for each saved slot of each IR transmitter device.
        /// </summary>
        public static void saveAbirtsXml(string destdir)
        {
            //Se la directory di destinazione non esiste eviodentemente c'è qualcosa di logicamente sbagliato quindi lanciamo
            //un eccezione
            if (!Directory.Exists(destdir))
                throw new FileNotFoundException();

            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateNode(XmlNodeType.XmlDeclaration, "", ""));

            XmlNode DPConfig = doc.CreateElement("DPConfig");
            doc.AppendChild(DPConfig);

            DPConfig.AppendChild(createABIRTs(doc));

            doc.Save(destdir + "/abirts.xml");
        }
        /// <summary>
        /// Writes the analog-input section. The file is named analogInputs.xml, which differs from
        /// the method name.
        /// </summary>
        public static void saveAbanoXml(string destdir)
        {
            //Se la directory di destinazione non esiste eviodentemente c'è qualcosa di logicamente sbagliato quindi lanciamo
            //un eccezione
            if (!Directory.Exists(destdir))
                throw new FileNotFoundException();

            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateNode(XmlNodeType.XmlDeclaration, "", ""));

            XmlNode DPConfig = doc.CreateElement("DPConfig");
            doc.AppendChild(DPConfig);

            DPConfig.AppendChild(createABANs(doc));

            doc.Save(destdir + "/analogInputs.xml");
        }
        /// <summary>
        /// Writes economizer.xml. It always holds exactly one economizerParameter entry, taken from
        /// the first economizer device or, if there is none, from default parameters.
        /// </summary>
        public static void saveEconomizerXml(string destdir)
        {
            //Se la directory di destinazione non esiste eviodentemente c'è qualcosa di logicamente sbagliato quindi lanciamo
            //un eccezione
            if (!Directory.Exists(destdir))
                throw new FileNotFoundException();

            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateNode(XmlNodeType.XmlDeclaration, "", ""));

            XmlNode DPConfig = doc.CreateElement("DPConfig");
            doc.AppendChild(DPConfig);

            DPConfig.AppendChild(createEconomizerParameters(doc));

            doc.Save(destdir + "/economizer.xml");
        }
        /// <summary>
        /// Writes tasks.xml from Plant.scheduler.tasks, which LoadDB creates and fills; the builder
        /// has no guard of its own.
        /// </summary>
        public static void saveTasksXml(string destdir)
        {
            //Se la directory di destinazione non esiste eviodentemente c'è qualcosa di logicamente sbagliato quindi lanciamo
            //un eccezione
            if (!Directory.Exists(destdir))
                throw new FileNotFoundException();

            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateNode(XmlNodeType.XmlDeclaration, "", ""));

            XmlNode DPConfig = doc.CreateElement("DPConfig");
            doc.AppendChild(DPConfig);
            
            DPConfig.AppendChild(createSchedulerTasks(doc));

            doc.Save(destdir + "/tasks.xml");
        }
        
		/// <summary>
		/// Salva il file principale di configurazione del gateway
		/// </summary>
		/// <param name="destdir">path completo della directory all'interno della quale deve essere salvato il file</param>
		public static void saveMainXml(string destdir)
        {
            //Se la directory di destinazione non esiste eviodentemente c'è qualcosa di logicamente sbagliato quindi lanciamo
            //un eccezione
            if (!Directory.Exists(destdir))
                throw new FileNotFoundException();

            //Svuotiamo le directory di destinazone delle immagini

            if (!Directory.Exists(destdir + "/images"))
            {
                Directory.CreateDirectory(destdir + "/images");
            }
            else
            {
                //Svuotiamo la directory di destinazione
                var imagesDir = new DirectoryInfo(destdir + "/images");
                // Empty deletes the files and subfolders but keeps the folder, so b*.png and
                // NEWGUI_* files left by a previous save disappear before new ones are written.
                imagesDir.Empty();
            }

            //lo stesso per le icone
            if (!Directory.Exists(destdir + "/icons"))
            {
                Directory.CreateDirectory(destdir + "/icons");
            }
            else
            {
                //Svuotiamo la directory di destinazione
                var iconsDir = new DirectoryInfo(destdir + "/icons");
                // Same clean-up for icons, so stale i*.png files from maps or icons that have
                // since been removed are not left behind.
                iconsDir.Empty();
            }

            //Carica i paaremtri di comunicazione seriale e antintrusione
            loadParameters();

            // loadParameters has to run before these builders. createAudioZoneSourcesNode, the
            // first child, reads the audio central type, and createParameters writes the values
            // that loadParameters has just reread. The children appear in the file in the order of
            // these calls.
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateNode(XmlNodeType.XmlDeclaration, "", ""));

            XmlNode DPConfig = doc.CreateElement("DPConfig");
            doc.AppendChild(DPConfig);

            //creazione del nodo audio zone sources
            DPConfig.AppendChild(createAudioZoneSourcesNode(doc));

            //Comandi
            DPConfig.AppendChild(createCommands(doc));            
            //Dispositivi
            DPConfig.AppendChild(createDevices(doc));
            //IP Cameras
            DPConfig.AppendChild(createIpCameras(doc));
            //Azioni su dispositivi
            DPConfig.AppendChild(createLogicsActions(doc));
            //Condizioni
            DPConfig.AppendChild(createLogicsConditionals(doc));
            //Gruppi di condizioni
            DPConfig.AppendChild(createLogicsConditionalsGroups(doc));
            //Regole
            DPConfig.AppendChild(createLogicsRules(doc));
            //Associazioni carichi-consensi
            DPConfig.AppendChild(createManagedPowerOutlets(doc));
            //Comandi su mappe
            DPConfig.AppendChild(createMapCommands(doc));
            //Icone per le mappe
            DPConfig.AppendChild(createMapIcons(doc, destdir + "/icons"));
            //Etichette sulle mappe
            DPConfig.AppendChild(createMapLabels(doc));
            //Planimetrie
            DPConfig.AppendChild(createMaps(doc, destdir + "/images"));
            //Parametri generali
            DPConfig.AppendChild(createParameters(doc));
            //Comandi virtuali dalla searta di scenari
            DPConfig.AppendChild(createScenarioVirtualCommands(doc));
            //Fasce orarie
            DPConfig.AppendChild(createTimeSlots(doc));

            //Salva il documento xml in memoria su disco fisso
            doc.Save(destdir + "/configuration.xml");
        }

        /// <summary>
        /// Refreshes Plant.parameters from the open database and overwrites the fields it reads. It
        /// writes into the existing object, so Plant.parameters must already exist. Fields it does
        /// not read, such as the calling-system settings, keep the values LoadDB or the caller gave
        /// them.
        /// </summary>
        private static void loadParameters()
        {
            // Int16.Parse throws on an empty or non-numeric value. Nothing here catches the
            // exception, so it propagates out of saveMainXml before any XML is built.
            Plant.parameters.useAntiTheft = Int16.Parse(Plant.interfaccia.getParameter("useAntiTheft"));

            // Only the texts "1" to "5" switch the audio flag on and copy the number into
            // tipoCentraleAudio; for example, "3" gives the flag true and type 3. Any other value,
            // including "0", leaves both fields untouched, so a flag that is already true is not
            // cleared here.
            if (Plant.interfaccia.getParameter("useAudio") == "1" || Plant.interfaccia.getParameter("useAudio") == "2" ||
                 Plant.interfaccia.getParameter("useAudio") == "3" || Plant.interfaccia.getParameter("useAudio") == "4" ||
                 Plant.interfaccia.getParameter("useAudio") == "5")
            {
                Plant.parameters.useTutondo = true;
                Plant.parameters.tipoCentraleAudio = Convert.ToInt32(Plant.interfaccia.getParameter("useAudio"));
            }

            Plant.parameters.centralIp              = Plant.interfaccia.getParameter("audioIP");
            Plant.parameters.centralPort            = Int32.Parse(Plant.interfaccia.getParameter("audioPort"));
            // The stored text is parsed as a byte and cast to TTCentralType, so a value outside 0
            // to 255 throws OverflowException. createParameters writes the same byte form back.
            Plant.parameters.centralType            = (TTCentralType) Byte.Parse(Plant.interfaccia.getParameter("audioType"));
            Plant.parameters.zoneNum                = Int16.Parse(Plant.interfaccia.getParameter("audioAreas"));
            Plant.parameters.expNum                 = Int16.Parse(Plant.interfaccia.getParameter("expNum"));
            Plant.parameters.AntiTheftPort          = Plant.interfaccia.getParameter("antiTheftPort");
            Plant.parameters.comPortName            = Plant.interfaccia.getParameter("comport");
            Plant.parameters.projectName            = Plant.interfaccia.getParameter("projectName");
            Plant.parameters.AFIPAddress            = Plant.interfaccia.getParameter("antiTheftIP");
            Plant.parameters.AFPassword             = Plant.interfaccia.getParameter("antiTheftPWD");

            //Parsing indirizzi email
            string emails = Plant.interfaccia.getParameter("emails");
            // The email addresses are stored as one '|'-separated string. Only the first three
            // parts are used: "a|b" fills addresses 1 and 2 and leaves address 3 as it was, and
            // "a|b|c|d" drops d. createParameters joins the three back with '|'.
            string[] list = emails.Split('|');
            for (int i = 0; i < Math.Min(3, list.Length); i++)
            {
                // The loop bound already keeps list[i] within range; the index tests only route
                // each position to its field.
                if (i == 0) Plant.parameters.emailAddress1 = list[0];
                if (i == 1) Plant.parameters.emailAddress2 = list[1];
                if (i == 2) Plant.parameters.emailAddress3 = list[2];
            }

			// Latitude and longitude are whole numbers here. Int32.Parse rejects text such as
			// "45.5" and throws.
			Plant.parameters.latitude		= Int32.Parse(Plant.interfaccia.getParameter("latitude"));
			Plant.parameters.longitude		= Int32.Parse(Plant.interfaccia.getParameter("longitude"));
			// Any non-zero value enables the astro watch here, so "2" gives true, while LoadDB
			// treats only 1 as true.
			Plant.parameters.astroWatchEnabled = Int32.Parse(Plant.interfaccia.getParameter("astroWatchEnabled")) != 0;
        }

        /// <summary>
        /// Builds one schedulerTask element per task, in list order. The week bitmap field is
        /// written under the element name daysBmp. There is no try block, so a null scheduler or
        /// task list throws to the caller.
        /// </summary>
        private static XmlNode createSchedulerTasks(XmlDocument doc)
        {
            XmlNode node = doc.CreateElement("schedulerTasks");

            foreach (scheduledTask sT in Plant.scheduler.tasks)
            {
                XmlElement schedulerTask = doc.CreateElement("schedulerTask");

                XmlElement subNode;
                schedulerTask.AppendChild(subNode = doc.CreateElement("monthsBmp"));
                subNode.InnerText = sT.monthsBmp.ToString();

                schedulerTask.AppendChild(subNode = doc.CreateElement("daysBmp"));
                subNode.InnerText = sT.weekBmp.ToString();

                schedulerTask.AppendChild(subNode = doc.CreateElement("hour"));
                subNode.InnerText = sT.hour.ToString();

                schedulerTask.AppendChild(subNode = doc.CreateElement("minute"));
                subNode.InnerText = sT.minute.ToString();

                schedulerTask.AppendChild(subNode = doc.CreateElement("scenarioId"));
                subNode.InnerText = sT.scenarioId.ToString();

                node.AppendChild(schedulerTask);
            }

            return node;
        }

        //-------------------------------------------------------------------------------------------
        private static XmlNode createScenarioVirtualCommands(XmlDocument doc)
        {
            // Emits one scenarioVirtualCommand for each scenario whose lightCommand is not zero,
            // carrying its light address, line, branch and subbranch; scenarios with lightCommand
            // 0 get no entry. Errors are swallowed, so after a failure, such as a SCENARIO-family
            // device that is not an ABScenario, the node keeps only the entries built before it.
            XmlNode node = doc.CreateElement("scenarioVirtualCommands");
            try
            {
                List<Device> scenarios = Plant.devices.Where(x => x.family == ABDeviceFamily.SCENARIO).ToList();

                foreach (Device sc in scenarios)
                {
                    ABScenario scen = (ABScenario)sc;

                    if (scen.lightCommand != 0)
                    {
                        XmlElement scenarioVirtualCommand = doc.CreateElement("scenarioVirtualCommand");

                        XmlElement subNode;
                        scenarioVirtualCommand.AppendChild(subNode = doc.CreateElement("scenarioId"));
                        subNode.InnerText = scen.id.ToString();

                        scenarioVirtualCommand.AppendChild(subNode = doc.CreateElement("address"));
                        subNode.InnerText = scen.lightCommand.ToString();

                        scenarioVirtualCommand.AppendChild(subNode = doc.CreateElement("line"));
                        subNode.InnerText = scen.lightLine.ToString();

                        scenarioVirtualCommand.AppendChild(subNode = doc.CreateElement("branch"));
                        subNode.InnerText = scen.lightBranch.ToString();

                        scenarioVirtualCommand.AppendChild(subNode = doc.CreateElement("subBranch"));
                        subNode.InnerText = scen.lightSubBranch.ToString();

                        node.AppendChild(scenarioVirtualCommand);
                    }
                }
            }
            catch { }
            return node;
        }
		
		/// <summary>
		/// Lists every HTTP_COMMAND device with its id, uri, credentials and browser flag. The
		/// empty catch returns whatever was appended before an exception, so a failing cast drops
		/// that device and every device after it.
		/// </summary>
		private static XmlNode createHttpCommands(XmlDocument doc)
		{
			XmlNode node = doc.CreateElement("HttpCommandsDetails");
			try
			{
				List<Device> http = Plant.devices.Where(x => x.family == ABDeviceFamily.HTTP_COMMAND).ToList();

				foreach (Device h in http)
				{
					HTTPCommand httpCmd = (HTTPCommand)h;

					XmlElement httpcom = doc.CreateElement("HttpCommand");

					XmlElement subNode;
					httpcom.AppendChild(subNode = doc.CreateElement("httpcommandid"));
					subNode.InnerText = httpCmd.id.ToString();

					httpcom.AppendChild(subNode = doc.CreateElement("uri"));
					subNode.InnerText = httpCmd.uri;

					httpcom.AppendChild(subNode = doc.CreateElement("username"));
					subNode.InnerText = httpCmd.username;

					httpcom.AppendChild(subNode = doc.CreateElement("password"));
					subNode.InnerText = httpCmd.password;
					
					httpcom.AppendChild(subNode = doc.CreateElement("openonbrowser"));
					// The boolean is written as "1" or "0" rather than True or False.
					subNode.InnerText = (httpCmd.openOnBrowser ? "1" : "0");

					node.AppendChild(httpcom);
				}
			}
			catch { }
			return node;
		}

        /// <summary>
        /// Emits two chronoSet elements per thermostat, winter (season 1) first and then summer
        /// (season 0), each with T1 to T3 and 21 daily values. setTemp is indexed [day][slot], with
        /// day 0 written as mon through 6 as sun and slot 0 to 2 written as 1 to 3, so
        /// setTemp[2][1] becomes wed2. Unlike most builders here, the catch rethrows, so
        /// saveThermostats fails instead of writing a partial file.
        /// </summary>
        private static XmlNode createChronoSets(XmlDocument doc)
        {
            XmlNode node = doc.CreateElement("chronoSets");
            try
            {
                List<Device> thermostats = Plant.devices.Where(x => x.family == ABDeviceFamily.THERMOSTAT).ToList();

                foreach (Device th in thermostats)
                {
                    ABThermostat thermostat = (ABThermostat)th;

                    //Cronotermostato invernale
                    XmlElement chronoSet = doc.CreateElement("chronoSet");

                        XmlElement subNode;
                        chronoSet.AppendChild(subNode = doc.CreateElement("thermostatId"));
                        subNode.InnerText = thermostat.id.ToString();

                        chronoSet.AppendChild(subNode = doc.CreateElement("season"));
                        subNode.InnerText = "1"; //in inverno

                        chronoSet.AppendChild(subNode = doc.CreateElement("T1"));
                        subNode.InnerText = thermostat.chronoSetWinter.T1.ToString();

                        chronoSet.AppendChild(subNode = doc.CreateElement("T2"));
                        subNode.InnerText = thermostat.chronoSetWinter.T2.ToString();

                        chronoSet.AppendChild(subNode = doc.CreateElement("T3"));
                        subNode.InnerText = thermostat.chronoSetWinter.T3.ToString();

                        chronoSet.AppendChild(subNode = doc.CreateElement("mon1"));
                        subNode.InnerText = thermostat.chronoSetWinter.setTemp[0][0].ToString();

                        chronoSet.AppendChild(subNode = doc.CreateElement("mon2"));
                        subNode.InnerText = thermostat.chronoSetWinter.setTemp[0][1].ToString();

                        chronoSet.AppendChild(subNode = doc.CreateElement("mon3"));
                        subNode.InnerText = thermostat.chronoSetWinter.setTemp[0][2].ToString();

                        chronoSet.AppendChild(subNode = doc.CreateElement("tue1"));
                        subNode.InnerText = thermostat.chronoSetWinter.setTemp[1][0].ToString();

                        chronoSet.AppendChild(subNode = doc.CreateElement("tue2"));
                        subNode.InnerText = thermostat.chronoSetWinter.setTemp[1][1].ToString();

                        chronoSet.AppendChild(subNode = doc.CreateElement("tue3"));
                        subNode.InnerText = thermostat.chronoSetWinter.setTemp[1][2].ToString();

                        chronoSet.AppendChild(subNode = doc.CreateElement("wed1"));
                        subNode.InnerText = thermostat.chronoSetWinter.setTemp[2][0].ToString();

                        chronoSet.AppendChild(subNode = doc.CreateElement("wed2"));
                        subNode.InnerText = thermostat.chronoSetWinter.setTemp[2][1].ToString();

                        chronoSet.AppendChild(subNode = doc.CreateElement("wed3"));
                        subNode.InnerText = thermostat.chronoSetWinter.setTemp[2][2].ToString();

                        chronoSet.AppendChild(subNode = doc.CreateElement("thu1"));
                        subNode.InnerText = thermostat.chronoSetWinter.setTemp[3][0].ToString();

                        chronoSet.AppendChild(subNode = doc.CreateElement("thu2"));
                        subNode.InnerText = thermostat.chronoSetWinter.setTemp[3][1].ToString();

                        chronoSet.AppendChild(subNode = doc.CreateElement("thu3"));
                        subNode.InnerText = thermostat.chronoSetWinter.setTemp[3][2].ToString();

                        chronoSet.AppendChild(subNode = doc.CreateElement("fri1"));
                        subNode.InnerText = thermostat.chronoSetWinter.setTemp[4][0].ToString();

                        chronoSet.AppendChild(subNode = doc.CreateElement("fri2"));
                        subNode.InnerText = thermostat.chronoSetWinter.setTemp[4][1].ToString();

                        chronoSet.AppendChild(subNode = doc.CreateElement("fri3"));
                        subNode.InnerText = thermostat.chronoSetWinter.setTemp[4][2].ToString();

                        chronoSet.AppendChild(subNode = doc.CreateElement("sat1"));
                        subNode.InnerText = thermostat.chronoSetWinter.setTemp[5][0].ToString();

                        chronoSet.AppendChild(subNode = doc.CreateElement("sat2"));
                        subNode.InnerText = thermostat.chronoSetWinter.setTemp[5][1].ToString();

                        chronoSet.AppendChild(subNode = doc.CreateElement("sat3"));
                        subNode.InnerText = thermostat.chronoSetWinter.setTemp[5][2].ToString();

                        chronoSet.AppendChild(subNode = doc.CreateElement("sun1"));
                        subNode.InnerText = thermostat.chronoSetWinter.setTemp[6][0].ToString();

                        chronoSet.AppendChild(subNode = doc.CreateElement("sun2"));
                        subNode.InnerText = thermostat.chronoSetWinter.setTemp[6][1].ToString();

                        chronoSet.AppendChild(subNode = doc.CreateElement("sun3"));
                        subNode.InnerText = thermostat.chronoSetWinter.setTemp[6][2].ToString();

                    node.AppendChild(chronoSet);

                    //Cronotermostato estivo
                    chronoSet = doc.CreateElement("chronoSet");

                        chronoSet.AppendChild(subNode = doc.CreateElement("thermostatId"));
                        subNode.InnerText = thermostat.id.ToString();

                        chronoSet.AppendChild(subNode = doc.CreateElement("season"));
                        subNode.InnerText = "0"; //in estate

                        chronoSet.AppendChild(subNode = doc.CreateElement("T1"));
                        subNode.InnerText = thermostat.chronoSetSummer.T1.ToString();

                        chronoSet.AppendChild(subNode = doc.CreateElement("T2"));
                        subNode.InnerText = thermostat.chronoSetSummer.T2.ToString();

                        chronoSet.AppendChild(subNode = doc.CreateElement("T3"));
                        subNode.InnerText = thermostat.chronoSetSummer.T3.ToString();

                        chronoSet.AppendChild(subNode = doc.CreateElement("mon1"));
                        subNode.InnerText = thermostat.chronoSetSummer.setTemp[0][0].ToString();

                        chronoSet.AppendChild(subNode = doc.CreateElement("mon2"));
                        subNode.InnerText = thermostat.chronoSetSummer.setTemp[0][1].ToString();

                        chronoSet.AppendChild(subNode = doc.CreateElement("mon3"));
                        subNode.InnerText = thermostat.chronoSetSummer.setTemp[0][2].ToString();

                        chronoSet.AppendChild(subNode = doc.CreateElement("tue1"));
                        subNode.InnerText = thermostat.chronoSetSummer.setTemp[1][0].ToString();

                        chronoSet.AppendChild(subNode = doc.CreateElement("tue2"));
                        subNode.InnerText = thermostat.chronoSetSummer.setTemp[1][1].ToString();

                        chronoSet.AppendChild(subNode = doc.CreateElement("tue3"));
                        subNode.InnerText = thermostat.chronoSetSummer.setTemp[1][2].ToString();

                        chronoSet.AppendChild(subNode = doc.CreateElement("wed1"));
                        subNode.InnerText = thermostat.chronoSetSummer.setTemp[2][0].ToString();

                        chronoSet.AppendChild(subNode = doc.CreateElement("wed2"));
                        subNode.InnerText = thermostat.chronoSetSummer.setTemp[2][1].ToString();

                        chronoSet.AppendChild(subNode = doc.CreateElement("wed3"));
                        subNode.InnerText = thermostat.chronoSetSummer.setTemp[2][2].ToString();

                        chronoSet.AppendChild(subNode = doc.CreateElement("thu1"));
                        subNode.InnerText = thermostat.chronoSetSummer.setTemp[3][0].ToString();

                        chronoSet.AppendChild(subNode = doc.CreateElement("thu2"));
                        subNode.InnerText = thermostat.chronoSetSummer.setTemp[3][1].ToString();

                        chronoSet.AppendChild(subNode = doc.CreateElement("thu3"));
                        subNode.InnerText = thermostat.chronoSetSummer.setTemp[3][2].ToString();

                        chronoSet.AppendChild(subNode = doc.CreateElement("fri1"));
                        subNode.InnerText = thermostat.chronoSetSummer.setTemp[4][0].ToString();

                        chronoSet.AppendChild(subNode = doc.CreateElement("fri2"));
                        subNode.InnerText = thermostat.chronoSetSummer.setTemp[4][1].ToString();

                        chronoSet.AppendChild(subNode = doc.CreateElement("fri3"));
                        subNode.InnerText = thermostat.chronoSetSummer.setTemp[4][2].ToString();

                        chronoSet.AppendChild(subNode = doc.CreateElement("sat1"));
                        subNode.InnerText = thermostat.chronoSetSummer.setTemp[5][0].ToString();

                        chronoSet.AppendChild(subNode = doc.CreateElement("sat2"));
                        subNode.InnerText = thermostat.chronoSetSummer.setTemp[5][1].ToString();

                        chronoSet.AppendChild(subNode = doc.CreateElement("sat3"));
                        subNode.InnerText = thermostat.chronoSetSummer.setTemp[5][2].ToString();

                        chronoSet.AppendChild(subNode = doc.CreateElement("sun1"));
                        subNode.InnerText = thermostat.chronoSetSummer.setTemp[6][0].ToString();

                        chronoSet.AppendChild(subNode = doc.CreateElement("sun2"));
                        subNode.InnerText = thermostat.chronoSetSummer.setTemp[6][1].ToString();

                        chronoSet.AppendChild(subNode = doc.CreateElement("sun3"));
                        subNode.InnerText = thermostat.chronoSetSummer.setTemp[6][2].ToString();

                    node.AppendChild(chronoSet);
                }
                
            }
            catch { throw; }
            return node;
        }

        /// <summary>
        /// Writes one status element per thermostat with its current season, manual flag and
        /// current set point, each as its own ToString text. Errors are swallowed, so a failure
        /// leaves a shorter list and saveThermostats still writes the file.
        /// </summary>
        private static XmlNode createThermostatStatus(XmlDocument doc)
        {
            XmlNode node = doc.CreateElement("thermostatStatus");
            try
            {
                List<Device> thermostats = Plant.devices.Where(x => x.family == ABDeviceFamily.THERMOSTAT).ToList();

                foreach (Device th in thermostats)
                {
                    ABThermostat thermostat = (ABThermostat)th;

                    //Stato del termostato
                    XmlElement status = doc.CreateElement("status");

                        XmlElement subNode;
                        status.AppendChild(subNode = doc.CreateElement("thermostatId"));
                        subNode.InnerText = thermostat.id.ToString();

                        status.AppendChild(subNode = doc.CreateElement("season"));
                        subNode.InnerText = thermostat.curSeason.ToString();

                        status.AppendChild(subNode = doc.CreateElement("manual"));
                        subNode.InnerText = thermostat.isManual.ToString();

                        status.AppendChild(subNode = doc.CreateElement("setPoint"));
                        subNode.InnerText = thermostat.curSet.ToString();

                    node.AppendChild(status);
                }
            }
            catch { }
            return node;
        }

        /// <summary>
        /// Writes one thermoTechParameter element per thermostat with delta, hysteresis, antifrost,
        /// the bound devices and the managed seasons. Like createThermostatStatus, it swallows
        /// errors and returns the entries built so far.
        /// </summary>
        private static XmlNode createThermostatTechParameters(XmlDocument doc)
        {
            XmlNode node = doc.CreateElement("thermoTechParameters");
            try
            {
                List<Device> thermostats = Plant.devices.Where(x => x.family == ABDeviceFamily.THERMOSTAT).ToList();

                foreach (Device th in thermostats)
                {
                    ABThermostat thermostat = (ABThermostat)th;

                    XmlElement param = doc.CreateElement("thermoTechParameter");

                        XmlElement subNode;
                        param.AppendChild(subNode = doc.CreateElement("thermostatId"));
                        subNode.InnerText = thermostat.id.ToString();

                        param.AppendChild(subNode = doc.CreateElement("delta"));
                        subNode.InnerText = thermostat.parameters.delta.ToString();

                        param.AppendChild(subNode = doc.CreateElement("hysteresis"));
                        subNode.InnerText = thermostat.parameters.hysteresis.ToString();

                        param.AppendChild(subNode = doc.CreateElement("antifrost"));
                        subNode.InnerText = thermostat.parameters.antifrost.ToString();

                        param.AppendChild(subNode = doc.CreateElement("abirt"));
                        // The element names abirt and modbus hold the boundabirt and boundmodbus
                        // values; the element names differ from the field names.
                        subNode.InnerText = thermostat.parameters.boundabirt.ToString();

                        param.AppendChild(subNode = doc.CreateElement("modbus"));
                        subNode.InnerText = thermostat.parameters.boundmodbus.ToString();

                        param.AppendChild(subNode = doc.CreateElement("managedseasons"));
                        subNode.InnerText = thermostat.parameters.managedSeasons.ToString();


                    node.AppendChild(param);
                }
            }
            catch { }
            return node;
        }

        /// <summary>
        /// Each time slot becomes an element named device, with the slot id as an attribute.
        /// weekbmp is written as weekBitmap and monthsBmp as yearBitmap. There is no try block, so
        /// a null Plant.timeSlots throws out of saveMainXml.
        /// </summary>
        private static XmlNode createTimeSlots(XmlDocument doc)
        {
            XmlNode node = doc.CreateElement("timeSlots");

            //Tutte le fasce orarie
            foreach (ABTimeSlot ts in Plant.timeSlots)
            {
                XmlElement device = doc.CreateElement("device");
                device.SetAttribute("id", ts.id.ToString());

                    XmlElement subNode;
                    device.AppendChild(subNode = doc.CreateElement("weekBitmap"));
                    subNode.InnerText = ts.weekbmp.ToString();

                    device.AppendChild(subNode = doc.CreateElement("yearBitmap"));
                    subNode.InnerText = ts.monthsBmp.ToString();

                    device.AppendChild(subNode = doc.CreateElement("startHour"));
                    subNode.InnerText = ts.startHour.ToString();

                    device.AppendChild(subNode = doc.CreateElement("startMinute"));
                    subNode.InnerText = ts.startMinute.ToString();

                    device.AppendChild(subNode = doc.CreateElement("endHour"));
                    subNode.InnerText = ts.endHour.ToString();

                    device.AppendChild(subNode = doc.CreateElement("endMinute"));
                    subNode.InnerText = ts.endMinute.ToString();

                    device.AppendChild(subNode = doc.CreateElement("name"));
                    subNode.InnerText = ts.name;

                node.AppendChild(device);
            }
            return node;
        }

        /// <summary>
        /// Writes the Modbus settings as flat child elements of modbusParameters. The seasons value
        /// is split: its tens digit and the bidirectional flag go into usemodbus, and its units
        /// digit goes into modbusseasons.
        /// </summary>
        private static XmlNode createModbus(XmlDocument doc)
        {
            XmlNode node = doc.CreateElement("modbusParameters");
            
            //uso modbus
            XmlElement param = doc.CreateElement("usemodbus");
            string valToWrite;
            // usemodbus packs three facts into one number. It is 0 when Modbus is off; otherwise
            // it is the tens digit of seasons plus one, with 100 added when bidirectional. For
            // example, seasons 23 gives "3", or "103" when bidirectional.
            if (Plant.modbusConf.useModbus) valToWrite = "1"; else valToWrite = "0";
            if (valToWrite == "1")
            {
                valToWrite = ((Plant.modbusConf.seasons / 10) + 1).ToString();
                if (Plant.modbusConf.bIsBidirectional) valToWrite = ((Plant.modbusConf.seasons / 10) + 1 + 100).ToString();
            }
            // Only the units digit of seasons is written to modbusseasons, so 23 gives 3. This
            // value is written even when Modbus is off.
            int seasonsDigit = Plant.modbusConf.seasons % 10;
            param.InnerText = valToWrite;
            node.AppendChild(param);

            //ip
            param = doc.CreateElement("modbusip");
            param.InnerText = Plant.modbusConf.modbusIP;
            node.AppendChild(param);

            //porta
            param = doc.CreateElement("modbusport");
            // The port is written as stored. LoadDB has already removed the 100000 offset that
            // marked bidirectional mode, and bidirectional mode is carried in usemodbus instead.
            param.InnerText = Plant.modbusConf.port.ToString();
            node.AppendChild(param);

            //stagioni
            param = doc.CreateElement("modbusseasons");
            param.InnerText = seasonsDigit.ToString();
            node.AppendChild(param);

            //indirizzo iniziale di lettura
            param = doc.CreateElement("modbusstartreadaddress");
            param.InnerText = Plant.modbusConf.startReadAddress.ToString();
            node.AppendChild(param);

            //indirizzo iniziale di scrittura
            param = doc.CreateElement("modbusstartwriteaddress");
            param.InnerText = Plant.modbusConf.startWriteAddress.ToString();
            node.AppendChild(param);

            //indirizzo slave
            param = doc.CreateElement("slaveaddress");
            param.InnerText = Plant.modbusConf.slaveAddress.ToString();
            node.AppendChild(param);

            return node;
        }

        /// <summary>
        /// Flattens scenarios into one scenario element per command and repeats the scenario id as
        /// scenarioNumber, so a scenario without commands produces nothing. The order value comes
        /// from the command itself, not from its position in the list. Exceptions are rethrown to
        /// saveScenariosXml.
        /// </summary>
        private static XmlNode createScenarios(XmlDocument doc)
        {
            XmlNode node = doc.CreateElement("scenarios");
            try
            {
                List<Device> scenarios = Plant.devices.Where(x => x.family == ABDeviceFamily.SCENARIO).ToList();

                foreach (Device sc in scenarios)
                {
                    ABScenario scen = (ABScenario)sc;

                    foreach (scenarioCommand scenCmd in scen.commands)
                    {

                        XmlElement Scenario = doc.CreateElement("scenario");

                        XmlElement subNode;
                        Scenario.AppendChild(subNode = doc.CreateElement("scenarioNumber"));
                        subNode.InnerText = scen.id.ToString();

                        Scenario.AppendChild(subNode = doc.CreateElement("deviceItemId"));
                        subNode.InnerText = scenCmd.deviceId.ToString();

                        Scenario.AppendChild(subNode = doc.CreateElement("scenarioCommandFunction"));
                        subNode.InnerText = scenCmd.commandFunction.ToString();

                        Scenario.AppendChild(subNode = doc.CreateElement("timeDelay"));
                        subNode.InnerText = scenCmd.timeDelay.ToString();

                        Scenario.AppendChild(subNode = doc.CreateElement("referenceValue"));
                        subNode.InnerText = scenCmd.refvalue.ToString();

                        Scenario.AppendChild(subNode = doc.CreateElement("order"));
                        subNode.InnerText = scenCmd.order.ToString();

                        node.AppendChild(Scenario);
                    }
                }
            }
            catch { throw; }
            return node;
        }
        
        /// <summary>
        /// Writes one analogInput element per ANALOG_MULTI_INPUT device with its unit, range and
        /// lux-control fields; luxHysteresis is written as luxhy. Errors are swallowed, and the
        /// entries already built are kept.
        /// </summary>
        private static XmlNode createABANs(XmlDocument doc)
        {
            XmlNode node = doc.CreateElement("analogInputs");
            try
            {
                List<Device> aban = Plant.devices.Where(x => x.family == ABDeviceFamily.ANALOG_MULTI_INPUT).ToList();

                foreach (Device ab in aban)
                {
                    ABAnalogInput iban = (ABAnalogInput)ab;

                    XmlElement Aban = doc.CreateElement("analogInput");

                    XmlElement subNode;
                    Aban.AppendChild(subNode = doc.CreateElement("deviceid"));
                    subNode.InnerText = iban.id.ToString();

                    Aban.AppendChild(subNode = doc.CreateElement("unit"));
                    subNode.InnerText = iban.unit.ToString();

                    Aban.AppendChild(subNode = doc.CreateElement("min"));
                    subNode.InnerText = iban.min.ToString();

                    Aban.AppendChild(subNode = doc.CreateElement("max"));
                    subNode.InnerText = iban.max.ToString();

                    Aban.AppendChild(subNode = doc.CreateElement("lux"));
                    subNode.InnerText = iban.lux.ToString();

                    Aban.AppendChild(subNode = doc.CreateElement("luxactuatorid"));
                    subNode.InnerText = iban.luxActuatorId.ToString();

                    Aban.AppendChild(subNode = doc.CreateElement("luxsetpoint"));
                    subNode.InnerText = iban.luxSetPoint.ToString();

                    Aban.AppendChild(subNode = doc.CreateElement("luxhy"));
                    subNode.InnerText = iban.luxHysteresis.ToString();

                    node.AppendChild(Aban);
                }
            }
            catch { }
            return node;
        }

        /// <summary>
        /// Writes one abirt element per saved slot, repeating the device id for each slot of the
        /// same transmitter. A transmitter with no saved slots produces nothing.
        /// </summary>
        private static XmlNode createABIRTs(XmlDocument doc)
        {
            XmlNode node = doc.CreateElement("abirts");
            try
            {
                List<Device> abirts = Plant.devices.Where(x => x.family == ABDeviceFamily.IR_TRANSMITTER).ToList();

                foreach (Device abi in abirts)
                {
                    ABIRT irt = (ABIRT)abi;

                    foreach (SimpleMemorySlot slot in irt.savedslots)
                    {
                        XmlElement Abirt = doc.CreateElement("abirt");

                        XmlElement subNode;
                        Abirt.AppendChild(subNode = doc.CreateElement("deviceid"));
                        subNode.InnerText = irt.id.ToString();

                        Abirt.AppendChild(subNode = doc.CreateElement("description"));
                        // ToString is called on the description, so a null description throws;
                        // with the empty catch, the list ends at that slot.
                        subNode.InnerText = slot.description.ToString();

                        Abirt.AppendChild(subNode = doc.CreateElement("zone"));
                        subNode.InnerText = slot.zone.ToString();

                        Abirt.AppendChild(subNode = doc.CreateElement("slot"));
                        subNode.InnerText = slot.slot.ToString();

                        node.AppendChild(Abirt);
                    }
                }
            }
            catch { }
            return node;
        }

        /// <summary>
        /// Writes every setting as a parameter element with name and val children. It uses the same
        /// names that LoadDB and loadParameters read back with getParameter, so the settings can be
        /// loaded again from these values. It reads only Plant.parameters and has no try block.
        /// </summary>
        private static XmlNode createParameters(XmlDocument doc)
        {
            XmlNode node = doc.CreateElement("parameters");

                //comport di usb to modbus
                XmlElement parameter = doc.CreateElement("parameter");
                XmlElement subNode;
                parameter.AppendChild(subNode = doc.CreateElement("name"));
                subNode.InnerText = "comport";
                parameter.AppendChild(subNode = doc.CreateElement("val"));
                subNode.InnerText = Plant.parameters.comPortName;
            node.AppendChild(parameter);

                //abilitazione installazione antintrusione
                parameter = doc.CreateElement("parameter");
                parameter.AppendChild(subNode = doc.CreateElement("name"));
                subNode.InnerText = "useAntiTheft";
                parameter.AppendChild(subNode = doc.CreateElement("val"));
                subNode.InnerText = Plant.parameters.useAntiTheft.ToString();
            node.AppendChild(parameter);

                //Porta Seriale Antintrusione
                parameter = doc.CreateElement("parameter");
                parameter.AppendChild(subNode = doc.CreateElement("name"));
                subNode.InnerText = "antiTheftPort";
                parameter.AppendChild(subNode = doc.CreateElement("val"));
                subNode.InnerText = Plant.parameters.AntiTheftPort;
            node.AppendChild(parameter);

                //Nome del progetto
                parameter = doc.CreateElement("parameter");
                parameter.AppendChild(subNode = doc.CreateElement("name"));
                subNode.InnerText = "projectName";
                parameter.AppendChild(subNode = doc.CreateElement("val"));
                subNode.InnerText = Plant.parameters.projectName;
            node.AppendChild(parameter);

                //abilitazione installazione tutondo
                parameter = doc.CreateElement("parameter");
                parameter.AppendChild(subNode = doc.CreateElement("name"));
                subNode.InnerText = "useAudio";
                parameter.AppendChild(subNode = doc.CreateElement("val"));
                // Writes the audio central number when audio is on and "0" otherwise, so the flag
                // true with type 4 gives "4". This matches the 1 to 5 test on the reading side.
                subNode.InnerText = (Plant.parameters.useTutondo ? Plant.parameters.tipoCentraleAudio.ToString() : "0");
            node.AppendChild(parameter);

                //IP centrale audio
                parameter = doc.CreateElement("parameter");
                parameter.AppendChild(subNode = doc.CreateElement("name"));
                subNode.InnerText = "audioIP";
                parameter.AppendChild(subNode = doc.CreateElement("val"));
                subNode.InnerText = Plant.parameters.centralIp;
            node.AppendChild(parameter);

                //Numero di zone audio
                parameter = doc.CreateElement("parameter");
                parameter.AppendChild(subNode = doc.CreateElement("name"));
                subNode.InnerText = "audioAreas";
                parameter.AppendChild(subNode = doc.CreateElement("val"));
                subNode.InnerText = Plant.parameters.zoneNum.ToString();
            node.AppendChild(parameter);

                //Porta centrale audio
                parameter = doc.CreateElement("parameter");
                parameter.AppendChild(subNode = doc.CreateElement("name"));
                subNode.InnerText = "audioPort";
                parameter.AppendChild(subNode = doc.CreateElement("val"));
                subNode.InnerText = Plant.parameters.centralPort.ToString();
            node.AppendChild(parameter);

                //Tipo centrale audio
                parameter = doc.CreateElement("parameter");
                parameter.AppendChild(subNode = doc.CreateElement("name"));
                subNode.InnerText = "audioType";
                parameter.AppendChild(subNode = doc.CreateElement("val"));
                // The enum is written as its byte value, the form that Byte.Parse expects when the
                // value is read back.
                subNode.InnerText = ((byte)Plant.parameters.centralType).ToString();
            node.AppendChild(parameter);

                //Numero di espansioni
                parameter = doc.CreateElement("parameter");
                parameter.AppendChild(subNode = doc.CreateElement("name"));
                subNode.InnerText = "expNum";
                parameter.AppendChild(subNode = doc.CreateElement("val"));
                subNode.InnerText = Plant.parameters.expNum.ToString();
            node.AppendChild(parameter);

                //IP Antintrusione
                parameter = doc.CreateElement("parameter");
                parameter.AppendChild(subNode = doc.CreateElement("name"));
                subNode.InnerText = "antiTheftIP";
                parameter.AppendChild(subNode = doc.CreateElement("val"));
                subNode.InnerText = Plant.parameters.AFIPAddress;
            node.AppendChild(parameter);

                //Password antintrusione
                parameter = doc.CreateElement("parameter");
                parameter.AppendChild(subNode = doc.CreateElement("name"));
                subNode.InnerText = "antiTheftPWD";
                parameter.AppendChild(subNode = doc.CreateElement("val"));
                subNode.InnerText = Plant.parameters.AFPassword;
            node.AppendChild(parameter);

                //Abilitazione sistema di chiamata
                parameter = doc.CreateElement("parameter");
                parameter.AppendChild(subNode = doc.CreateElement("name"));
                subNode.InnerText = "enableCallingSystem";
                parameter.AppendChild(subNode = doc.CreateElement("val"));
                // Booleans are written as "1" or "0". LoadDB reads enableCallingSystem back by
                // comparing the parsed number with 1.
                subNode.InnerText = (Plant.parameters.useCallingSystem ? "1" : "0");
            node.AppendChild(parameter);

                //Indirizzo allarme generale sistema di chiamata
                parameter = doc.CreateElement("parameter");
                parameter.AppendChild(subNode = doc.CreateElement("name"));
                subNode.InnerText = "callingSystemGeneralAlarmAddress";
                parameter.AppendChild(subNode = doc.CreateElement("val"));
                subNode.InnerText = Plant.parameters.callingSystemGeneralAlarmAddress.ToString();
            node.AppendChild(parameter);

                //Indirizzo allarme TS sistema di chiamata
                parameter = doc.CreateElement("parameter");
                parameter.AppendChild(subNode = doc.CreateElement("name"));
                subNode.InnerText = "callingSystemTSAlarmAddress";
                parameter.AppendChild(subNode = doc.CreateElement("val"));
                subNode.InnerText = Plant.parameters.callingSystemTSAlarmAddress.ToString();
            node.AppendChild(parameter);

                //Indirizzi email
                parameter = doc.CreateElement("parameter");
                parameter.AppendChild(subNode = doc.CreateElement("name"));
                subNode.InnerText = "emails";
                parameter.AppendChild(subNode = doc.CreateElement("val"));
                // Always three parts. Two addresses a and b, with the third field null or empty,
                // give "a|b|", and on reading the third part is then an empty string.
                subNode.InnerText = Plant.parameters.emailAddress1 + "|" + Plant.parameters.emailAddress2 + "|" + Plant.parameters.emailAddress3;
            node.AppendChild(parameter);

				//Parametri Latitudine e longitudine
				parameter = doc.CreateElement("parameter");
				parameter.AppendChild(subNode = doc.CreateElement("name"));
				subNode.InnerText = "latitude";
				parameter.AppendChild(subNode = doc.CreateElement("val"));
				subNode.InnerText = Plant.parameters.latitude.ToString();
			node.AppendChild(parameter);
			
				parameter = doc.CreateElement("parameter");
				parameter.AppendChild(subNode = doc.CreateElement("name"));
				subNode.InnerText = "longitude";
				parameter.AppendChild(subNode = doc.CreateElement("val"));
				subNode.InnerText = Plant.parameters.longitude.ToString();
			node.AppendChild(parameter);

				parameter = doc.CreateElement("parameter");
				parameter.AppendChild(subNode = doc.CreateElement("name"));
				subNode.InnerText = "astroWatchEnabled";
				parameter.AppendChild(subNode = doc.CreateElement("val"));
				// Written as "1" or "0"; both reading paths give true for 1 and false for 0.
				subNode.InnerText = (Plant.parameters.astroWatchEnabled ? "1" : "0");
			node.AppendChild(parameter);

            return node;
        }

        /// <summary>
        /// Walks every map and each of its commands. Each mapCommand carries the icon ids for all
        /// visual states, the linked command id, the position and the owning map id, so the command
        /// list of each map can be rebuilt from one flat list. Every icon and the command are
        /// dereferenced for .id, so all of them must be set; there is no try block.
        /// </summary>
        private static XmlNode createMapCommands(XmlDocument doc)
        {
            XmlNode node = doc.CreateElement("mapCommands");

            //Tutti i comandi su mappe
            foreach (ABMap map in Plant.maps)
            {
                foreach (ABMapCommand com in map.commands)
                {
                    XmlElement mapCommand = doc.CreateElement("mapCommand");
                    mapCommand.SetAttribute("id", com.id.ToString());

                        XmlElement subNode;
                        mapCommand.AppendChild(subNode = doc.CreateElement("onIcon"));
                        subNode.InnerText = com.onIcon.id.ToString(); //setta l'icona on del command su mappa

                        mapCommand.AppendChild(subNode = doc.CreateElement("offIcon"));
                        subNode.InnerText = com.offIcon.id.ToString(); //setta l'icona off del command su mappa

                        mapCommand.AppendChild(subNode = doc.CreateElement("defaultIcon"));
                        subNode.InnerText = com.defaultIcon.id.ToString();

                        mapCommand.AppendChild(subNode = doc.CreateElement("upRunIcon"));
                        subNode.InnerText = com.upRunIcon.id.ToString();

                        mapCommand.AppendChild(subNode = doc.CreateElement("downRunIcon"));
                        subNode.InnerText = com.downRunIcon.id.ToString();

                        mapCommand.AppendChild(subNode = doc.CreateElement("upIcon"));
                        subNode.InnerText = com.upIcon.id.ToString();

                        mapCommand.AppendChild(subNode = doc.CreateElement("downIcon"));
                        subNode.InnerText = com.downIcon.id.ToString();

                        mapCommand.AppendChild(subNode = doc.CreateElement("halfwayIcon"));
                        subNode.InnerText = com.halfwayIcon.id.ToString();

                        mapCommand.AppendChild(subNode = doc.CreateElement("commandId"));
                        subNode.InnerText = com.command.id.ToString(); //setta il riferimento al dispositivo relativo per cui viene fatto il comandoi da mappa

                        mapCommand.AppendChild(subNode = doc.CreateElement("coordinatesX"));
                        subNode.InnerText = com.coordinates.X.ToString(); //setta la posizione X del command su mappa

                        mapCommand.AppendChild(subNode = doc.CreateElement("coordinatesY"));
                        subNode.InnerText = com.coordinates.Y.ToString(); //setta la posizione Y del command su mappa

                        mapCommand.AppendChild(subNode = doc.CreateElement("name"));
                        subNode.InnerText = com.name.ToString(); //setta il nome del command su mappa

                        mapCommand.AppendChild(subNode = doc.CreateElement("mapId"));
                        subNode.InnerText = map.id.ToString(); //setta l'id della mappa su cui il command è postizionato
                        
                    node.AppendChild(mapCommand);
                }
            }
            return node;
        }

        /// <summary>
        /// Same flat layout as map commands, but for labels: color, scaled font size, position,
        /// bold flag, text and the owning map id. A null label list on any map throws out of
        /// saveMainXml.
        /// </summary>
        private static XmlNode createMapLabels(XmlDocument doc)
        {
            XmlNode node = doc.CreateElement("mapLabels");

            //Tutte le labels di ogni mappa
            foreach (ABMap map in Plant.maps)
            {
                foreach (ABMapLabel lab in map.labels)
                {
                    XmlElement mapLabel = doc.CreateElement("mapLabel");
                    mapLabel.SetAttribute("id", lab.id.ToString());

                        XmlElement subNode;
                        mapLabel.AppendChild(subNode = doc.CreateElement("fontColor"));
                        subNode.InnerText = lab.color.ToString();

                        mapLabel.AppendChild(subNode = doc.CreateElement("fontSize"));
                        // The font size is reduced by 30 percent, with the removed part truncated
                        // first. For example, 20 becomes 20 - 6 = 14, and 13 becomes 13 - 3 = 10,
                        // because 3.9 is cut to 3.
                        subNode.InnerText = (lab.size - (int)(lab.size * 0.30)).ToString();

                        mapLabel.AppendChild(subNode = doc.CreateElement("coordinateX"));
                        subNode.InnerText = lab.coordinates.X.ToString();

                        mapLabel.AppendChild(subNode = doc.CreateElement("coordinateY"));
                        subNode.InnerText = lab.coordinates.Y.ToString();

                        mapLabel.AppendChild(subNode = doc.CreateElement("bold"));
                        subNode.InnerText = lab.bold.ToString();

                        mapLabel.AppendChild(subNode = doc.CreateElement("labelText"));
                        subNode.InnerText = lab.text;

                        mapLabel.AppendChild(subNode = doc.CreateElement("mapId"));
                        subNode.InnerText = map.id.ToString();

                    node.AppendChild(mapLabel);
                }
            }
            return node;
        }

        /// <summary>
        /// Builds the single economizerParameter entry with counter and energy multipliers, costs
        /// and scale limits. Every value passes through sepToDot.
        /// </summary>
        private static XmlNode createEconomizerParameters(XmlDocument doc)
        {
            XmlNode node = doc.CreateElement("economizerParameters");

            XmlElement ecoParams = doc.CreateElement("economizerParameter");

            ABEcoParameters p;

            // Only the first ECONOMIZER device is used. With none, a fresh ABEcoParameters
            // supplies its default values, so the file always has exactly one entry.
            if (Plant.devices.Any(x => x.family == ABDeviceFamily.ECONOMIZER))
            {
                ABEconomizer eco = (ABEconomizer)Plant.devices.Where(x => x.family == ABDeviceFamily.ECONOMIZER).First();
                p = eco.parameters;
            }
            else
                p = new ABEcoParameters();

            try
            {
                
                //counter 1 multiplier
                XmlElement subNode;
                ecoParams.AppendChild(subNode = doc.CreateElement("counter1Multiplier"));
                // Each value is formatted with the current culture and then given a dot decimal
                // mark by sepToDot. Under a comma culture, 0.25 becomes "0,25" and then "0.25".
                subNode.InnerText = sepToDot(p.counter1Mult.ToString());


                //counter 2 multiplier
                ecoParams.AppendChild(subNode = doc.CreateElement("counter2Multiplier"));
                subNode.InnerText = sepToDot(p.counter2Mult.ToString());


                //counter 3 multiplier
                ecoParams.AppendChild(subNode = doc.CreateElement("counter3Multiplier"));
                subNode.InnerText = sepToDot(p.counter3Mult.ToString());


                //counter 4 multiplier
                ecoParams.AppendChild(subNode = doc.CreateElement("counter4Multiplier"));
                subNode.InnerText = sepToDot(p.counter4Mult.ToString());

                //energy multiplier
                ecoParams.AppendChild(subNode = doc.CreateElement("energyMultiplier"));
                subNode.InnerText = sepToDot(p.energyMult.ToString());

                //power multiplier
                ecoParams.AppendChild(subNode = doc.CreateElement("powerMultiplier"));
                subNode.InnerText = sepToDot(p.powerMult.ToString());

                //counter 1 euro cost
                ecoParams.AppendChild(subNode = doc.CreateElement("counter1Cost"));
                subNode.InnerText = sepToDot(p.counter1EuroCost.ToString());


                //counter 2 euro cost
                ecoParams.AppendChild(subNode = doc.CreateElement("counter2Cost"));
                subNode.InnerText = sepToDot(p.counter2EuroCost.ToString());


                //counter 3 euro cost
                ecoParams.AppendChild(subNode = doc.CreateElement("counter3Cost"));
                subNode.InnerText = sepToDot(p.counter3EuroCost.ToString());


                //counter 4 euro cost
                ecoParams.AppendChild(subNode = doc.CreateElement("counter4Cost"));
                subNode.InnerText = sepToDot(p.counter4EuroCost.ToString());

                //power euro cost
                ecoParams.AppendChild(subNode = doc.CreateElement("powerCost"));
                subNode.InnerText = sepToDot(p.powerEuroCost.ToString());
                //max energy
                ecoParams.AppendChild(subNode = doc.CreateElement("maxEnergy"));
                subNode.InnerText = sepToDot(p.scaleMax.ToString());


                //minWarning energy
                ecoParams.AppendChild(subNode = doc.CreateElement("minWarningEnergy"));
                subNode.InnerText = sepToDot(p.scaleMinWarning.ToString());

                // The entry is attached only after all its fields are built. Any exception is
                // rethrown, so a saved file never holds a half-filled element.
                node.AppendChild(ecoParams);
            }
            catch { throw; }

            return node;
        }

        /// <summary>
        /// Writes one command element per entry in Plant.commands, with its id attribute, the
        /// owning device id and a type code. com.device must be set, because a null device throws
        /// out of saveMainXml.
        /// </summary>
        private static XmlNode createCommands(XmlDocument doc)
        {
            XmlNode node = doc.CreateElement("commands");

            foreach (ABCommand com in Plant.commands)
            {
                XmlElement command = doc.CreateElement("command");
                command.SetAttribute("id", com.id.ToString());

                    XmlElement subNode;
                    command.AppendChild(subNode = doc.CreateElement("deviceId"));
                    subNode.InnerText = com.device.id.ToString();

                    command.AppendChild(subNode = doc.CreateElement("type"));
                    // IR transmitter commands encode zone and slot in the type as zone × 1000 +
                    // slot, so zone 2 with slot 15 gives 2015. The two stay separable only while
                    // slot is below 1000. All other commands write their command type as a byte.
                    if (com.commandType == ABCommandType.IRT_COMMAND)
                    {
                        ABIRTCommand ircom = (ABIRTCommand)com;
                        subNode.InnerText = ((ircom.zone * 1000) + ircom.slot).ToString();
                    }
                    else
                        subNode.InnerText = ((byte)com.commandType).ToString();

                node.AppendChild(command);
            }
            return node;
        }        

        /// <summary>
        /// Besides the XML entry, each icon image is saved as i&lt;id&gt;.png in destDir, the
        /// folder that saveMainXml has just emptied, so the file and its mapIcon element share the
        /// same id.
        /// </summary>
        private static XmlNode createMapIcons(XmlDocument doc, string destDir)
        {
            XmlNode node = doc.CreateElement("mapIcons");

            foreach (ABmapIcon ico in Plant.icons)
            {
                XmlElement icon = doc.CreateElement("mapIcon");
                icon.SetAttribute("id", ico.id.ToString());

                    XmlElement subNode;
                    icon.AppendChild(subNode = doc.CreateElement("filename"));
                    subNode.InnerText = ico.name;

                ico.icon.Save(destDir + "/i" + ico.id.ToString() + ".png");
                node.AppendChild(icon);
            }
            return node;
        }

        /// <summary>
        /// Writes the maps in display order and saves their background images. The XML viewOrder is
        /// a new 0-based position, not the stored value.
        /// </summary>
        private static XmlNode createMaps(XmlDocument doc, string destDir)
        {
            XmlNode node = doc.CreateElement("maps");

			int curMapDispOrder = 0;

			// Maps are sorted by viewOrder and renumbered from 0. OrderBy is stable, so ties keep
			// their list order. Stored values 5, 2 and 9 are written as 1, 0 and 2 for the maps
			// that hold them.
			List<ABMap> mapsOrderedByViewOrder = Plant.maps.OrderBy(x => x.viewOrder).ToList<ABMap>();

            foreach (ABMap map in mapsOrderedByViewOrder)
            {
                XmlElement xmlMap = doc.CreateElement("map");
                xmlMap.SetAttribute("id", map.id.ToString());

                    XmlElement subNode;
                    xmlMap.AppendChild(subNode = doc.CreateElement("name"));
                    subNode.InnerText = map.name;

                    xmlMap.AppendChild(subNode = doc.CreateElement("backgroundName"));
                    subNode.InnerText = map.background.name;

                    xmlMap.AppendChild(subNode = doc.CreateElement("viewOrder"));
                    subNode.InnerText = curMapDispOrder.ToString();

                // Each background is saved as b<id>.png, whatever its name.
                map.background.image.Save(destDir + "/b" + map.id.ToString() + ".png");
                // For NEWGUI_ backgrounds, the prefix is removed before the lookup, so
                // "NEWGUI_kitchen_01" searches for "kitchen". The teal image goes to a file ending
                // in _ottanio.png and the gold one to a file ending in _oro.png. A variant that is
                // not found is not written.
                if (map.background.name.StartsWith("NEWGUI_"))
                {
                    Image theImageW = getNewGUIBackgroundImage(map.background.name.Substring(("NEWGUI_").Length), "teal");
                    Image theImageG = getNewGUIBackgroundImage(map.background.name.Substring(("NEWGUI_").Length), "gold");

                    if(theImageW != null)
                        theImageW.Save(destDir + "/NEWGUI_b" + map.id.ToString() + "_ottanio.png");

                    if (theImageG != null)
                        theImageG.Save(destDir + "/NEWGUI_b" + map.id.ToString() + "_oro.png");
                }

                node.AppendChild(xmlMap);
				// Incremented after each map, so the written viewOrder values stay consecutive
				// with no gaps.
				curMapDispOrder++;
            }
            return node;
        }

        /// <summary>
        /// Flattens the actions of all rules into one list. Each action carries its ruleId and an
        /// executionOrder equal to its position in rule.actions, restarting at 0 for every rule. A
        /// rule with three actions gives 0, 1 and 2, and the next rule starts again at 0.
        /// </summary>
        private static XmlNode createLogicsActions(XmlDocument doc)
        {
            XmlNode node = doc.CreateElement("logicsActions");

            foreach (ABLogicsRule rule in Plant.rules)
            {
                int i = 0;
                foreach (ABLogicsAction action in rule.actions)
                {
                    XmlElement xmlAction = doc.CreateElement("logicsAction");

                        XmlElement subNode;
                        xmlAction.AppendChild(subNode = doc.CreateElement("deviceType"));
                        subNode.InnerText = ((byte)action.devType).ToString();

                        xmlAction.AppendChild(subNode = doc.CreateElement("deviceId"));
                        subNode.InnerText = action.devId.ToString();

                        xmlAction.AppendChild(subNode = doc.CreateElement("actionType"));
                        subNode.InnerText = ((byte)action.type).ToString();

                        xmlAction.AppendChild(subNode = doc.CreateElement("actionValue"));
                        subNode.InnerText = action.val.ToString();
                        
                        xmlAction.AppendChild(subNode = doc.CreateElement("ruleId"));
                        subNode.InnerText = rule.id.ToString();
                        
                        xmlAction.AppendChild(subNode = doc.CreateElement("executionOrder"));
                        subNode.InnerText = i.ToString();
                        i++;
                    node.AppendChild(xmlAction);
                }
            }
            return node;
        }

        /// <summary>
        /// Writes conditional groups with their id attribute, the ruleId that owns them and an
        /// evaluationOrder that restarts at 0 for each rule. The logical operator is written as a
        /// byte.
        /// </summary>
        private static XmlNode createLogicsConditionalsGroups(XmlDocument doc)
        {
            XmlNode node = doc.CreateElement("logicsConditionalsGroups");

            foreach (ABLogicsRule rule in Plant.rules)
            {
                int i = 0;
                foreach (ABLogicsConditionalsGroup group in rule.conditionals)
                {
                    XmlElement condGroup = doc.CreateElement("logicsConditionalsGroup");
                    condGroup.SetAttribute("id", group.id.ToString());

                        XmlElement subNode;
                        condGroup.AppendChild(subNode = doc.CreateElement("operator"));
                        subNode.InnerText = ((byte)group.logicalOperator).ToString();

                        condGroup.AppendChild(subNode = doc.CreateElement("ruleId"));
                        subNode.InnerText = rule.id.ToString();

                        condGroup.AppendChild(subNode = doc.CreateElement("negate"));
                        subNode.InnerText = group.not.ToString();

                        condGroup.AppendChild(subNode = doc.CreateElement("evaluationOrder"));
                        subNode.InnerText = i.ToString();
                        i++;

                        condGroup.AppendChild(subNode = doc.CreateElement("name"));
                        subNode.InnerText = group.name;

                    node.AppendChild(condGroup);
                }
            }
            return node;
        }

        /// <summary>
        /// Flattened one level deeper than the groups. Each condition points to its group by
        /// groupId, and evaluationOrder restarts at 0 for every group rather than every rule: two
        /// groups with two conditions each both give 0 and 1.
        /// </summary>
        private static XmlNode createLogicsConditionals(XmlDocument doc)
        {
            XmlNode node = doc.CreateElement("logicsConditionals");

            XmlElement subNode;
            foreach (ABLogicsRule rule in Plant.rules)
            {
                foreach (ABLogicsConditionalsGroup group in rule.conditionals)
                {
                    int i = 0;
                    foreach (ABLogicsConditional cond in group.conditionals)
                    {
                        XmlElement condi = doc.CreateElement("logicsConditional");

                            condi.AppendChild(subNode = doc.CreateElement("deviceType"));
                            subNode.InnerText = ((byte)cond.devType).ToString();

                            condi.AppendChild(subNode = doc.CreateElement("deviceId"));
                            subNode.InnerText = cond.devId.ToString();

                            condi.AppendChild(subNode = doc.CreateElement("conditionType"));
                            subNode.InnerText = ((byte)cond.type).ToString();

                            condi.AppendChild(subNode = doc.CreateElement("conditionValue"));
                            subNode.InnerText = cond.val.ToString();

                            condi.AppendChild(subNode = doc.CreateElement("operator"));
                            subNode.InnerText = ((byte)cond.logicalOperator).ToString();

                            condi.AppendChild(subNode = doc.CreateElement("groupId"));
                            subNode.InnerText = group.id.ToString();

                            condi.AppendChild(subNode = doc.CreateElement("negate"));
                            subNode.InnerText = cond.not.ToString();

                            condi.AppendChild(subNode = doc.CreateElement("evaluationOrder"));
                            subNode.InnerText = i.ToString();
                            i++;
                        node.AppendChild(condi);
                    }
                }
            }
            return node;
        }

        /// <summary>
        /// Selects cameras by runtime type rather than by family, so every device that is an
        /// ABIPCamera instance is included. It writes the connection data: type, address,
        /// credentials, both ports, stream URIs and two activation URIs.
        /// </summary>
        private static XmlNode createIpCameras(XmlDocument doc)
        {
            XmlNode node = doc.CreateElement("IPCameras");

            XmlElement subNode;
            foreach (Device dev in Plant.devices)
            {
                if (dev is ABIPCamera)
                {
                    ABIPCamera ipc = (ABIPCamera)dev;
                    
                    XmlElement xmlCamera = doc.CreateElement("IPCamera");

                        xmlCamera.AppendChild(subNode = doc.CreateElement("type"));
                        subNode.InnerText = ipc.type;

                        xmlCamera.AppendChild(subNode = doc.CreateElement("IPAddress"));
                        subNode.InnerText = ipc.ip.ToString();

                        xmlCamera.AppendChild(subNode = doc.CreateElement("deviceId"));
                        subNode.InnerText = ipc.id.ToString();

                        xmlCamera.AppendChild(subNode = doc.CreateElement("username"));
                        subNode.InnerText = ipc.username;

                        xmlCamera.AppendChild(subNode = doc.CreateElement("password"));
                        subNode.InnerText = ipc.password;

                        xmlCamera.AppendChild(subNode = doc.CreateElement("externalPort"));
                        subNode.InnerText = ipc.port.ToString();

                        xmlCamera.AppendChild(subNode = doc.CreateElement("internalPort"));
                        subNode.InnerText = ipc.internalPort.ToString();

                        xmlCamera.AppendChild(subNode = doc.CreateElement("URI"));
                        subNode.InnerText = ipc.uri;

                        xmlCamera.AppendChild(subNode = doc.CreateElement("URIJpeg"));
                        subNode.InnerText = ipc.urijpeg;

                        xmlCamera.AppendChild(subNode = doc.CreateElement("aActivationUri"));
                        subNode.InnerText = ipc.aActUri;

                        xmlCamera.AppendChild(subNode = doc.CreateElement("bActivationUri"));
                        subNode.InnerText = ipc.bActUri;

                    node.AppendChild(xmlCamera);
                }
            }
            return node;
        }

        /// <summary>
        /// Selects devices by the _family member instead of family and writes the offPriority of
        /// each. The cast to ABManagedPowerDevice runs inside the empty catch, so a device of
        /// another type ends the list at that point.
        /// </summary>
        private static XmlNode createManagedPowerOutlets(XmlDocument doc)
        {
            XmlNode node = doc.CreateElement("managedPowerOutlets");
            try
            {
                List<Device> powerDevices = Plant.devices.Where(x => x._family == ABDeviceFamily.MANAGED_POWER_OUTLET).ToList();

                foreach (Device dev in powerDevices)
                {
                    XmlElement xmlOutlet = doc.CreateElement("managedPowerOutlet");

                    XmlElement subNode;
                    xmlOutlet.AppendChild(subNode = doc.CreateElement("deviceId"));
                    subNode.InnerText = dev.id.ToString();

                    xmlOutlet.AppendChild(subNode = doc.CreateElement("priority"));
                    subNode.InnerText = ((ABManagedPowerDevice)dev).offPriority.ToString();

                    node.AppendChild(xmlOutlet);
                }
            }
            catch { }
            return node;
        }

        /// <summary>
        /// Writes only the id and name of each rule. Actions, groups and conditions are written in
        /// their own sections and linked back through ruleId and groupId.
        /// </summary>
        private static XmlNode createLogicsRules(XmlDocument doc)
        {
            XmlNode node = doc.CreateElement("logicsRules");

            XmlElement subNode;
            foreach (ABLogicsRule rule in Plant.rules)
            {
                //ogni regola
                XmlElement xmlRule = doc.CreateElement("logicsRule");
                xmlRule.SetAttribute("id", rule.id.ToString());

                    xmlRule.AppendChild(subNode = doc.CreateElement("name"));
                    subNode.InnerText = rule.name;

                node.AppendChild(xmlRule);
            }
            return node;
        }

        /// <summary>
        /// Writes every device with its name, its family as a byte and four address elements, whose
        /// source depends on the kind of device. ABTechAlarm devices also get a callingsystem
        /// element.
        /// </summary>
        private static XmlNode createDevices(XmlDocument doc)
        {
            XmlNode node = doc.CreateElement("devices");

            XmlElement subNode;

            foreach (Device dev in Plant.devices)
            {
                XmlElement xmlDev = doc.CreateElement("device");
                xmlDev.SetAttribute("id", dev.id.ToString());

                    xmlDev.AppendChild(subNode = doc.CreateElement("name"));
                    subNode.InnerText = dev.name;

                    xmlDev.AppendChild(subNode = doc.CreateElement("family"));
                    subNode.InnerText = ((byte)dev.family).ToString();


                    xmlDev.AppendChild(subNode = doc.CreateElement("address"));
                    // IP cameras and the two listed families get zeros for address, line and
                    // branch, even if they are ABDevice instances, because this test comes first.
                    // An ABScenario puts its lightSubBranch in subbranch; the others write 0.
                    if (dev is ABIPCamera || dev.family == ABDeviceFamily.P3000_CENTRAL || dev.family == ABDeviceFamily.SCENARIO)
                    {
                        subNode.InnerText = "0";

                        xmlDev.AppendChild(subNode = doc.CreateElement("line"));
                        subNode.InnerText = "0";

                        xmlDev.AppendChild(subNode = doc.CreateElement("branch"));
                        subNode.InnerText = "0";

                        xmlDev.AppendChild(subNode = doc.CreateElement("subbranch"));

                        if (dev is ABScenario)
                            subNode.InnerText = ((ABScenario)dev).lightSubBranch.ToString();
                        else
                            subNode.InnerText = "0";
                    }
                    else if (dev is ABDevice)
                    {
                        // Regular bus devices copy their own address, line, branch and subbranch.
                        subNode.InnerText = ((ABDevice)dev).address.ToString();

                        xmlDev.AppendChild(subNode = doc.CreateElement("line"));
                        subNode.InnerText = ((ABDevice)dev).line.ToString();

                        xmlDev.AppendChild(subNode = doc.CreateElement("branch"));
                        subNode.InnerText = ((ABDevice)dev).branch.ToString();

                        xmlDev.AppendChild(subNode = doc.CreateElement("subbranch"));
                        subNode.InnerText = ((ABDevice)dev).subbranch.ToString();

                        if (dev is ABTechAlarm)
                        {
                            xmlDev.AppendChild(subNode = doc.CreateElement("callingsystem"));
                            subNode.InnerText = ((ABTechAlarm)dev)._bSistemaChiamata.ToString();
                        }
                    }
                    else if (dev is NoDevice)
                    {
                        // A NoDevice puts referenceInt in address and zeros in the other three
                        // elements.
                        subNode.InnerText = ((NoDevice)dev).referenceInt.ToString();

                        xmlDev.AppendChild(subNode = doc.CreateElement("line"));
                        subNode.InnerText = "0";

                        xmlDev.AppendChild(subNode = doc.CreateElement("branch"));
                        subNode.InnerText = "0";

                        xmlDev.AppendChild(subNode = doc.CreateElement("subbranch"));
                        subNode.InnerText = "0";
                    }

                // A device that matches none of the three branches keeps an empty address element
                // and gets no line, branch or subbranch elements.
                node.AppendChild(xmlDev);
            }
            return node;
        }

        /// <summary>
        /// Fills the node only for two central types. As a side effect it reloads Plant.zones and
        /// Plant.sources from the database, so Plant.interfaccia must still be open. For any other
        /// central type the element is written empty.
        /// </summary>
        private static XmlNode createAudioZoneSourcesNode(XmlDocument doc)
        {
            XmlNode node = doc.CreateElement("audioZonesSources");

            if (Plant.parameters.centralType == TTCentralType.MR6005_9005 || Plant.parameters.centralType == TTCentralType.RD561)
            {
                Plant.zones = Plant.interfaccia.getZonesList();
                Plant.sources = Plant.interfaccia.getSourcesList();

                XmlElement audioZonesSource;
                XmlElement subNode;
                foreach (ttZone zone in Plant.zones)
                {
                    audioZonesSource = doc.CreateElement("audioZonesSource");
                    audioZonesSource.SetAttribute("id", zone.id.ToString());

                    audioZonesSource.AppendChild(subNode = doc.CreateElement("type"));
                    // Zones are tagged "Z" and keep their own enabled value. Sources follow,
                    // tagged "S", and are always written as enabled "true".
                    subNode.InnerText = "Z";

                    audioZonesSource.AppendChild(subNode = doc.CreateElement("progNumber"));
                    subNode.InnerText = zone.progNumber.ToString();

                    audioZonesSource.AppendChild(subNode = doc.CreateElement("name"));
                    subNode.InnerText = zone.name;

                    audioZonesSource.AppendChild(subNode = doc.CreateElement("enabled"));
                    subNode.InnerText = zone.enabled.ToString();

                    node.AppendChild(audioZonesSource);
                }

                foreach (ttObject source in Plant.sources)
                {
                    audioZonesSource = doc.CreateElement("audioZonesSource");
                    audioZonesSource.SetAttribute("id", source.id.ToString());

                    audioZonesSource.AppendChild(subNode = doc.CreateElement("type"));
                    subNode.InnerText = "S";

                    audioZonesSource.AppendChild(subNode = doc.CreateElement("progNumber"));
                    subNode.InnerText = source.progNumber.ToString();

                    audioZonesSource.AppendChild(subNode = doc.CreateElement("name"));
                    subNode.InnerText = source.name;

                    audioZonesSource.AppendChild(subNode = doc.CreateElement("enabled"));
                    subNode.InnerText = "true";

                    node.AppendChild(audioZonesSource);
                }
            }

            return node;
        }

        /// <summary>
        /// Store the IP of the supervisor
        /// </summary>
        public static string supervisorIP = "";
        /// <summary>
        /// Sets the host used to build the status URL. A null or blank value makes
        /// checkPotentialModbusConflictSupervisorSettings skip the HTTP request and return the
        /// default code.
        /// </summary>
        public static void setSupervisorIP(string ip)
        {
            supervisorIP = ip;
        }

        /// <summary>
        /// Imposta i codici dei brand HVAC che possono dare problemi con il keypad
        /// </summary>
        public static int[] HVACBrandsWithPossibleConflict = null; 
        /// <summary>
        /// Copies the array, so later changes to the caller's array have no effect. A null or empty
        /// argument leaves the current list as it was, so this method cannot clear it.
        /// </summary>
        public static void setHVACValuesInConflictWithKeypad(int[] valuesInConflict)
        {
            if (valuesInConflict != null && valuesInConflict.Length > 0)
            {
                HVACBrandsWithPossibleConflict = new int[valuesInConflict.Length];
                System.Array.Copy(valuesInConflict, 0, HVACBrandsWithPossibleConflict, 0, valuesInConflict.Length);
            }
        }

        public delegate void DelegateTypeShowModbusConflict(string message);
        public static DelegateTypeShowModbusConflict delegateShowModbusConflict = null;

        /// <summary>
		/// Interroga la pagina getModbusConfigurationStatus.php del supervisore per
		/// capire se si è in conflitto col supervisore per l'utilizzo del keypad
		/// </summary>
		public static int checkPotentialModbusConflictSupervisorSettings()
        {
			// The result starts at KEYPAD_OFF_AND_AVAILABLE and keeps that value unless every gate
			// passes: a non-blank supervisor IP, Modbus configured and switched on, the derived
			// type listed as conflicting, a successful download and a braced reply with a known
			// status.
			int retVal = KEYPAD_OFF_AND_AVAILABLE;

            if( (supervisorIP != null) && (supervisorIP.Trim() != "") && (Plant.modbusConf != null) && Plant.modbusConf.useModbus )
            {
                // The type uses the same tens-digit rule as usemodbus in createModbus, so seasons
                // 23 gives 3. While HVACBrandsWithPossibleConflict is still null, no type
                // conflicts and no request is made.
                int modbusType = Plant.modbusConf.seasons / 10 + 1;
                bool potentialConflict = false;
                for(int i = 0; HVACBrandsWithPossibleConflict != null && i < HVACBrandsWithPossibleConflict.Length; i++)
                {
                    if(modbusType == HVACBrandsWithPossibleConflict[i])
                    {
                        potentialConflict = true;
                        break;
                    }

                }

                if(potentialConflict)
                {
                    using WebClient client = new WebClientWithTimeout(3000);
                    Random rnd = new Random();
                    // A random number is appended, so each request URL differs from the last.
                    string getCmd = "http://" + supervisorIP + "/getModbusConfigurationStatus.php?rnd=" + rnd.Next();
                    string status = "";
                    // Any download error becomes an empty reply, and the method then returns
                    // KEYPAD_OFF_AND_AVAILABLE.
                    try
                    {
                        status = client.DownloadString(getCmd);
                    }
                    catch (Exception)
                    {
                        status = "";
                    }
                    if (status != "")
                    {
                        status = status.Trim();

                        // The reply must start with '{' and end with '}' once trimmed. Trace for {
                        // "keypadStatus":"1" }: stripping the braces leaves the pair, the text
                        // after the colon is "1" in quotes, the quotes become spaces, and trimming
                        // gives 1.
                        if (status != "" && status[0] == '{' && status.TrimEnd()[status.Length - 1] == '}')
                        {
                            // dovrebbe essere formattato in json
                            // ossia: { "keypadStatus":"1" }
                            status = status.Substring(1, status.Length - 2);
                            // Only the text after the first colon is kept, so the key name is
                            // ignored. A reply with several pairs would pass everything after the
                            // first colon on to the number parse.
                            int idxs = (status.IndexOf(":"));
                            if (idxs >= 0)
                            {
                                string supervisorModbusStatus = status.Substring(idxs + 1); // tra parentesi aggiungo +1 per saltare i due punti
                                supervisorModbusStatus = supervisorModbusStatus.Replace('"', ' ').Trim();
                                // Convert.ToInt32 throws FormatException on non-numeric text. This
                                // call is outside the try, so the exception leaves the method.
                                int theStatus = Convert.ToInt32(supervisorModbusStatus);

                                // Statuses 0 and 4 map to OFF_AND_AVAILABLE, and 1 and 5 map to
                                // ALREADY_ON; 2 and 3 have their own codes. Any other number keeps
                                // the default value 0.
                                switch (theStatus)
                                {
                                    case 0:
                                    case 4:
                                        {
                                            Console.WriteLine("KEYPAD_OFF_&_AVAILABLE");
                                            retVal = KEYPAD_OFF_AND_AVAILABLE;
                                            break;
                                        }
                                    case 1:
                                    case 5:
                                        {
                                            Console.WriteLine("KEYPAD_ALREADY_ON");
                                            retVal = KEYPAD_ALREADY_ON;
                                            break;
                                        }
                                    case 2:
                                        {
                                            Console.WriteLine("KEYPAD_NOT_ENABLED_AND_FORBIDDEN");
                                            retVal = KEYPAD_NOT_ENABLED_AND_FORBIDDEN;
                                            break;
                                        }
                                    case 3:
                                        {
                                            Console.WriteLine("KEYPAD_DISCARDED");
                                            retVal = KEYPAD_DISCARDED_BY_SERVER;
                                            break;
                                        }
                                }
                            }
                        }
                    }
                }
            }

			return retVal;
        }
        /// <summary>
        /// Reloads the whole model: it resets lists, opens a new DBInterface on dbfile and reads
        /// each table into Plant. Any exception returns false, leaving Plant partly filled and
        /// Plant.interfaccia possibly set. True requires only icons, devices, commands and maps to
        /// be non-null.
        /// </summary>
        public static bool LoadDB(string dbfile)
        {
            try
            {
                // Fresh empty lists are set first, so a failure before the getters run still
                // leaves empty collections rather than the previous data.
                Plant.devices = new List<Device>();
                Plant.commands = new List<ABCommand>();
                Plant.icons = new List<ABmapIcon>();
                Plant.interfaccia = new DBInterface(dbfile);

                Plant.timeSlots = Plant.interfaccia.getTimeSlotsList();
                Plant.rules = Plant.interfaccia.getLogicsRules();
                Plant.icons = Plant.interfaccia.getMapIconsList();
                Plant.devices = Plant.interfaccia.getDevicesList();
                Plant.commands = Plant.interfaccia.getCommandsList();
                Plant.maps = Plant.interfaccia.getMapsList();
                Plant.modbusConf = Plant.interfaccia.getModbusConf();
                // A stored port above 100000 carries a bidirectional marker: 100502 sets
                // bIsBidirectional and leaves port 502. Ports up to 100000 leave the flag as
                // getModbusConf returned it. A null modbusConf throws here and makes the method
                // return false.
                if (Plant.modbusConf.port > 100000)
                {
                    Plant.modbusConf.bIsBidirectional = true;
                    Plant.modbusConf.port -= 100000;
                }
                // A new parameters object resets every field, so the audio flag starts from its
                // default before the 1 to 5 test below.
                Plant.parameters = new generalParameters();
                Plant.parameters.useAntiTheft = Int16.Parse(Plant.interfaccia.getParameter("useAntiTheft"));

                if (Plant.interfaccia.getParameter("useAudio") == "1" || Plant.interfaccia.getParameter("useAudio") == "2" ||
                     Plant.interfaccia.getParameter("useAudio") == "3" || Plant.interfaccia.getParameter("useAudio") == "4" ||
                     Plant.interfaccia.getParameter("useAudio") == "5")
                {
                    Plant.parameters.useTutondo = true;
                    Plant.parameters.tipoCentraleAudio = Convert.ToInt32(Plant.interfaccia.getParameter("useAudio"));
                }

                Plant.parameters.centralIp = Plant.interfaccia.getParameter("audioIP");
                Plant.parameters.centralPort = Int32.Parse(Plant.interfaccia.getParameter("audioPort"));
                Plant.parameters.centralType = (TTCentralType)Byte.Parse(Plant.interfaccia.getParameter("audioType"));
                Plant.parameters.zoneNum = Int16.Parse(Plant.interfaccia.getParameter("audioAreas"));
                Plant.parameters.expNum = Int16.Parse(Plant.interfaccia.getParameter("expNum"));
                Plant.parameters.AntiTheftPort = Plant.interfaccia.getParameter("antiTheftPort");
                Plant.parameters.comPortName = Plant.interfaccia.getParameter("comport");
                Plant.parameters.projectName = Plant.interfaccia.getParameter("projectName");
                Plant.parameters.AFIPAddress = Plant.interfaccia.getParameter("antiTheftIP");
                Plant.parameters.AFPassword = Plant.interfaccia.getParameter("antiTheftPWD");
                // Only a parsed value of 1 counts as enabled for the calling system and the astro
                // watch. Any other number, including 2, gives false.
                Plant.parameters.useCallingSystem = Int16.Parse(Plant.interfaccia.getParameter("enableCallingSystem")) == 1;
                Plant.parameters.callingSystemGeneralAlarmAddress = Int16.Parse(Plant.interfaccia.getParameter("callingSystemGeneralAlarmAddress"));
                Plant.parameters.callingSystemTSAlarmAddress = Int16.Parse(Plant.interfaccia.getParameter("callingSystemTSAlarmAddress"));
                Plant.parameters.latitude = Int32.Parse(Plant.interfaccia.getParameter("latitude"));
                Plant.parameters.longitude = Int32.Parse(Plant.interfaccia.getParameter("longitude"));
                Plant.parameters.astroWatchEnabled = Convert.ToInt32(Plant.interfaccia.getParameter("astroWatchEnabled")) == 1;

                // A new scheduler is created before its tasks are loaded, so createSchedulerTasks
                // finds a non-null object after a successful load.
                Plant.scheduler = new tasksScheduler();
                Plant.scheduler.tasks = Plant.interfaccia.getScheduledTasksList();

                Plant.rules = Plant.interfaccia.getLogicsRules();

                // Time slots, rules, the scheduler and the modbus settings are not part of this
                // test.
                if (Plant.icons != null && Plant.devices != null && Plant.commands != null && Plant.maps != null) return true;
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Closes and drops the database handle. Any exception, including the one from a null
        /// Plant.interfaccia, is swallowed. If disconnect throws, Plant.interfaccia keeps its old
        /// value because the assignment is skipped.
        /// </summary>
        public static void disconnectDB()
        {
            try
            {
                Plant.interfaccia.disconnect();
                Plant.interfaccia = null;
            }
            catch { }
        }
		#endregion
    }
}
