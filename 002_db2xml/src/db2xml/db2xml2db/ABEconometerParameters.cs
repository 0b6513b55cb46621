namespace db2xml2db {
    
    
    /// <summary>
    /// The ranges stated on scaleMax and scaleMinWarning are not enforced here; values are kept as
    /// assigned. Each decimal(1, 0, 0, false, 1) default is 1 with scale 1, i.e. 0.1, for every
    /// cost and multiplier except powerMult. powerMult uses scale 2, so it defaults to 0.01, ten
    /// times smaller than the others.
    /// </summary>
    public class ABEcoParameters {
        
        /// <summary>
        /// Id nel DB
        /// </summary>
        public int id;
        
        /// <summary>
        /// scala eventi min se GENERA anche WARN,  max 8, default 5
        /// </summary>
        public int scaleMax = 5;

        /// <summary>
        /// eventi oltre questa scala possono essere anche WARN, min 1, default 4
        /// </summary>
        public int scaleMinWarning = 4;
        
        /// <summary>
        /// COSTO EURO POTENZA
        /// </summary>
        public decimal powerEuroCost = new decimal(1, 0, 0, false, ((byte)(1)));
        
        /// <summary>
        /// COSTO EURO CONSUMO 1
        /// </summary>
        public decimal counter1EuroCost = new decimal(1, 0, 0, false, ((byte)(1)));
        
        /// <summary>
        /// COSTO EURO CONSUMO 2
        /// </summary>
        public decimal counter2EuroCost = new decimal(1, 0, 0, false, ((byte)(1)));
        
        /// <summary>
        /// COSTO EURO CONSUMO 3
        /// </summary>
        public decimal counter3EuroCost = new decimal(1, 0, 0, false, ((byte)(1)));
        
        /// <summary>
        /// COSTO EURO CONSUMO 4
        /// </summary>
        public decimal counter4EuroCost = new decimal(1, 0, 0, false, ((byte)(1)));
        
        /// <summary>
        /// MOLTIPLICATORE ENERGIA
        /// </summary>
        public decimal energyMult = new decimal(1, 0, 0, false, ((byte)(1)));
        
        /// <summary>
        /// MOLTIPLICATORE POTENZA
        /// </summary>
        public decimal powerMult = new decimal(1, 0, 0, false, ((byte)(2)));
        
        /// <summary>
        /// MOLTIPLICATORE CONSUMO 1
        /// </summary>
        public decimal counter1Mult = new decimal(1, 0, 0, false, ((byte)(1)));
        
        /// <summary>
        /// MOLTIPLICATORE CONSUMO 2
        /// </summary>
        public decimal counter2Mult = new decimal(1, 0, 0, false, ((byte)(1)));
        
        /// <summary>
        /// MOLTIPLICATORE CONSUMO 3
        /// </summary>
        public decimal counter3Mult = new decimal(1, 0, 0, false, ((byte)(1)));
        
        /// <summary>
        /// MOLTIPLICATORE CONSUMO 4
        /// </summary>
        public decimal counter4Mult = new decimal(1, 0, 0, false, ((byte)(1)));
    }
}
