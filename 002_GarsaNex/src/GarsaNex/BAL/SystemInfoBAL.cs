using GarsaNex.DAL;
using GarsaNex.Model;

namespace GarsaNex.BAL
{
    public class SystemInfoBAL : SystemInfoModel
    {
        /// <summary>
        /// method to call DAL to get template Details
        /// </summary>
        /// <returns>System Info details</returns>
        public SystemInfoModel getTemplateDetails()
        {
            // Calls the DAL on every call. OSFilterBAL instead keeps one static result.
            return SystemInfoDAL.getOperatingSystemInfo();
        }
    }
}
