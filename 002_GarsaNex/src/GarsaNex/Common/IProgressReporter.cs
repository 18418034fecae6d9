/*
 * Lets long-running work report progress as a percentage, a percentage with extra state, or a text
 * message.
 */
#region USING NAMESPACES

using System;

#endregion

namespace GarsaNex.Common
{
    public interface IProgressReporter
    {
        #region PUBLIC METHODS
        void ReportProgress(int percentProgress);
        void ReportProgress(int percentProgress, Object userState);
        void ReportProgress(String message);
        #endregion
    }        
}
