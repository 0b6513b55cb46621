namespace db2xml2db
{
    /// <summary>
    /// Zona abilitabile
    /// </summary>
    public class ttZone : ttObject
    {
        /// <summary>
        /// Defaults to false; the constructor does not set it.
        /// </summary>
        public bool enabled;

        public ttZone()
        {
        }
    }
}
