using System.Collections.ObjectModel;
using System.Xml;
using GarsaNex.DAL;
using GarsaNex.Model;
using AnalyzeModel = GarsaNex.Model.AnalyzeModel;

namespace GarsaNex.BAL
{
    /// <summary>
    /// Thin pass-through to AnalyzeCollectionDAL. Each call builds a new DAL instance, so no state
    /// is kept between calls.
    /// </summary>
    public class AnalyzeCollectionBAL
    {
        /// <summary>
        /// get all templates from templates path and fill the analyze collection
        /// </summary>
        /// <param name="node">template xml node</param>
        /// <returns>collection of AnalyzeCollectionModel</returns>
        public ObservableCollection<AnalyzeCollectionModel> getAnalyzeCollection(XmlDocument node)
        {
            // The DAL parses the document, and its collection is returned as is, without
            // filtering.
            AnalyzeCollectionDAL objAnalyzeCollectionDAL = new AnalyzeCollectionDAL();

            ObservableCollection<AnalyzeCollectionModel> objAnalyze = objAnalyzeCollectionDAL.getAnalyzeCollection(node);

            return objAnalyze;
        }
        /// <summary>
        /// Method to get all optimization steps from an xml node
        /// </summary>
        /// <param name="node"></param>
        /// <returns>Collection of AnalyzeModel</returns>
        public ObservableCollection<AnalyzeModel.GroupItem> GetOptimizationCollection(XmlDocument node)
        {
            // Same pass-through for the optimization groups. The returned collection is whatever
            // the DAL builds.
            AnalyzeCollectionDAL objAnalyzeCollectionDAL = new AnalyzeCollectionDAL();

            ObservableCollection<AnalyzeModel.GroupItem> objAnalyze = objAnalyzeCollectionDAL.GetOptimizationCollection(node);

            return objAnalyze;
        }

    }
}
