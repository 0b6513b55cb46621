/*
 * Models a consumption-analysis peripheral whose bus readings are kept as unsigned 16-bit counters
 * and power/energy values. Cost properties multiply those readings by the per-unit prices in
 * parameters. The readings are plain stored values that callers write, while the cost properties
 * are computed on every read, so they follow the latest reading and the current parameters. Two
 * helpers swap the current culture's decimal separator with a dot when converting numbers to and
 * from text.
 */
using System;

namespace db2xml2db
{
    /// <summary>
    /// Dispositivo di analisi consumi
    /// </summary>
    public class ABEconomizer : ABDevice
    {
        public ABEcoParameters parameters;

        private ushort _counter1;
        private ushort _counter2;
        private ushort _counter3;
        private ushort _counter4;
        private ushort _reactivePower;
        private ushort _activePower;
        private ushort _activeEnergy;
        private ushort _reactiveEnergy;
        private ushort _apperantEnergy;

        /// <summary>
        /// Replaces every occurrence of the current culture's decimal separator with a dot. For
        /// example, with ',' as the separator, "12,5" becomes "12.5"; under a culture that already
        /// uses '.', the string comes back unchanged.
        /// </summary>
        public string sepToDot(string val)
        {
            string sep = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            return val.Replace(sep, ".");
        }

        /// <summary>
        /// This is the inverse of sepToDot: it turns dots into the current culture's separator so
        /// the text can be parsed with culture-aware conversions.
        /// </summary>
        public string dotToSep(string val)
        {
            string sep = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            return val.Replace(".", sep);
        }
      
        public ushort counter1 { get { return _counter1; } set { if (value != _counter1) { _counter1 = value;  } } }        

        public ushort counter2 { get { return _counter2; } set { if (value != _counter2) { _counter2 = value; } } }        

        public ushort counter3 { get { return _counter3; } set { if (value != _counter3) { _counter3 = value; } } }

        public ushort counter4 { get { return _counter4; } set { if (value != _counter4) { _counter4 = value;} } }

        public ushort reactivePower { get { return _reactivePower; } set { if (value != _reactivePower) { _reactivePower = value;} } }

        public ushort activePower { get { return _activePower; } set { if (value != _activePower) { _activePower = value;} } }       

        /// <summary>
        /// Each cost is the reading times its unit price, computed in decimal; for example,
        /// activePower 1500 with powerEuroCost 0.0002 gives 0.3000. If parameters is null, reading
        /// any cost property throws.
        /// </summary>
        public decimal powerCost { get { return ((decimal)_activePower * parameters.powerEuroCost); } }
        public decimal counter1Cost { get { return ((decimal)_counter1 * parameters.counter1EuroCost); } }
        public decimal counter2Cost { get { return ((decimal)_counter2 * parameters.counter2EuroCost); } }
        public decimal counter3Cost { get { return ((decimal)_counter3 * parameters.counter3EuroCost); } }
        public decimal counter4Cost { get { return ((decimal)_counter4 * parameters.counter4EuroCost); } } 

        public ushort activeEnergy { get { return _activeEnergy; } set { if (value != _activeEnergy) { _activeEnergy = value;} } }

        public ushort reactiveEnergy { get { return _reactiveEnergy; } set { if (value != _reactiveEnergy) {_reactiveEnergy = value; } } }

        public ushort apperantEnergy { get { return _apperantEnergy; } set { if (value != _apperantEnergy) { _apperantEnergy = value;} } }

        /// <summary>
        /// Whatever pars holds here becomes the price source for every cost property. This overload
        /// leaves _id unset, while the one below takes the database id.
        /// </summary>
        public ABEconomizer(string deviceName, byte ABAddress, ABEcoParameters pars, byte ABline, byte ABbranch, byte ABsubbranch)
        {
            parameters = pars;
            _family = ABDeviceFamily.ECONOMIZER;
            _type = ABDeviceType.PERIPHERALS;
            _address = ABAddress;
            _name = deviceName;
            _line = ABline;
            _branch = ABbranch;
            _subbranch = ABsubbranch;
        }

        public ABEconomizer(int DBId, string deviceName, byte ABAddress, ABEcoParameters pars, byte ABline, byte ABbranch, byte ABsubbranch)
        {
            parameters = pars;
            _id = DBId;
            _family = ABDeviceFamily.ECONOMIZER;
            _type = ABDeviceType.PERIPHERALS;
            _address = ABAddress;
            _name = deviceName;
            _line = ABline;
            _branch = ABbranch;
            _subbranch = ABsubbranch;
        }
    }
}
