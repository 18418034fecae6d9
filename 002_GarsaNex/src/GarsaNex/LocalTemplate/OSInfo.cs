/*
 * Plain holder that pairs an OS id with its display name, filled through the properties or the
 * two-argument constructor.
 */
namespace GarsaNex.LocalTemplate
{
    /// <summary>
    /// OSInfo
    /// </summary>
    public class OSInfo
    {
        private string osId;

        private string osName;   

        
        /// <summary>
        /// OS ID
        /// </summary>        
        public string OSId
        {
            get { return this.osId; }
            set { this.osId = value; }
        }

        /// <summary>
        /// OS Name
        /// </summary>
        public string OsName
        {
            get { return this.osName; }
            set { this.osName = value; }
        }       
        
        public OSInfo()
        {
        }

        /// <summary>
        /// Both values are stored as given, with no null or format checks.
        /// </summary>
        public OSInfo(string osId, string osName)
        {
            this.osId = osId;
            this.osName = osName;           
        }
    }
}
