using System.Collections.Generic;
using System.Xml;
using GarsaNex.DAL;
using GarsaNex.Model;

namespace GarsaNex.BAL
{
    public class OptimizeBAL
    {

        /// <summary>
        /// Get all optimization step from steps node
        /// </summary>
        /// <param name="objNodeListOptimize">steps node</param>
        /// <param name="OptimizeCollectionModel">collection of OptimizeModel</param>
        public void GetOptimization(XmlNodeList objNodeListOptimize, ref List<OptimizeModel> OptimizeCollectionModel)
        {
            // The DAL fills the caller's list through the ref parameter. This layer adds nothing
            // and creates a new DAL per call.
            OptimizeDAL objOptimizeDAL = new OptimizeDAL();
            objOptimizeDAL.GetOptimization(objNodeListOptimize, ref OptimizeCollectionModel);
        }
    }
}
