namespace OSOT.CloudTemplate
{
    using System;
    using System.Collections.Generic;

    // Interface working with web service.
    public interface ICloudTemplateRepository
    {
        /// <summary>
        /// CloudTemplateRepositoryImpl throws when the service returns null instead of returning
        /// null.
        /// </summary>
        List<TemplateInfo> List(ListFilter filter);
        // Return the update rows.
        int Update(TemplateInfo t);
        /* Download the template xml.
         * 
         * Input:
         * id - Template id.
         * 
         * Return:
         * returns the xml string, or null if the template does not exist.
         */
        string Download(String id);

        // Return if it found something to like.
        bool Like(String id);

        // Peer function of like.
        bool Unlike(String id);

        // Get all interested ids.
        List<string> GetLikedIds();

        /// <summary>
        /// Names of the repositories the service reports.
        /// </summary>
        List<string> GetRepositories();

        /* Return the change log of a template.
         * 
         * Input:
         * id - Template id.
         * 
         * Return:
         * string - The content of the change log node.
         *          or text under "log" node.
         *          For null, it returns string.empty.
         */
        String GetChangeLog(String id);
    };
}
