using System.Xml;
using GarsaNex.DAL;
using GarsaNex.Model;

namespace GarsaNex.BAL
{
    /// <summary>
    /// Thin pass-through to GetTemplateInfoXMLDAL; a new DAL object is made on each call.
    /// </summary>
    public class GetTemplateInfoXMLBAL
    {
        /// <summary>
        /// Function is used to initialise the object of DAL(GetTemplateInfoXMLDAL)
        /// </summary>
        /// <param name="child">Contains the section value</param>
        /// <param name="parent">Contains the table value</param>
        /// <param name="xmlDoc">XML Document object referene</param>
        /// <returns>Returns TemplateNodeInformationModel object</returns>
        public TemplateNodeInformationModel getTemplateNodeInformation(string child, string parent, XmlDocument xmlDoc)
        {
            GetTemplateInfoXMLDAL getTemplateInfoXMLDAL = new GetTemplateInfoXMLDAL();
            return getTemplateInfoXMLDAL.getTemplateNodeInformation(child, parent, xmlDoc);
        }

    }
}
