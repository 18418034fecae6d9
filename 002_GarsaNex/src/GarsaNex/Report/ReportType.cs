/*
 * Lists the three report kinds; REPORTANALYSIS is fixed at 0, so the others take 1 and 2.
 */
#region USING NAMESPACES

using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using OSOT.Common;

#endregion

namespace GarsaNex.Report
{
    public enum ReportType
    {
        REPORTANALYSIS = 0,
        REPORTTEMPLATE,
        OPTIMIZATION_RESULT
    };
}
