/*
 * Represents a scenario made of individual scenarioCommand entries, plus a light command byte with
 * a line, branch and subbranch that tie it to a bus position.
 */
using System.Collections.Generic;

namespace db2xml2db
{
    /// <summary>
    /// rappresenta uno scenario composto da comandi di attivazione singoli
    /// </summary>
    public class ABScenario : Device
    {
        private byte _lightCommand;
        private byte _lightLine;
        private byte _lightBranch;
        private byte _lightSubBranch;

        public byte lightCommand { get { return _lightCommand; } set { _lightCommand = value; } }
        /// <summary>
        /// lightLine and lightBranch have no setter, so only the full constructor can give them
        /// values, whereas lightCommand and lightSubBranch can also be changed afterwards.
        /// </summary>
        public byte lightLine { get { return _lightLine; } }
        public byte lightBranch { get { return _lightBranch; } }
        public byte lightSubBranch { get { return _lightSubBranch; } set { _lightSubBranch = value; } }

        public List<scenarioCommand> commands = new List<scenarioCommand>();

        /// <summary>
        /// Scenario
        /// </summary>
        /// <param DBId="scenarioname"></param>
        public ABScenario(string scenarioname)
        {
            // With this constructor the light bytes stay 0 and commands is the empty list from the
            // field initializer.
            _name = scenarioname;
            _family = ABDeviceFamily.SCENARIO;
        }

        public ABScenario(int dbId, string scenarioname, List<scenarioCommand> scenarioCommands, byte com, byte comLine, byte comBranch, byte comSubBranch)
        {
            _id = dbId;
            _name = scenarioname;
            // Replaces the empty list from the field initializer with the caller's list, so the
            // scenario and the caller share the same list instance.
            commands = scenarioCommands;
            _family = ABDeviceFamily.SCENARIO;
            _lightCommand = com;
            _lightLine = comLine;
            _lightBranch = comBranch;
            _lightSubBranch = comSubBranch;
        }
    }
}
