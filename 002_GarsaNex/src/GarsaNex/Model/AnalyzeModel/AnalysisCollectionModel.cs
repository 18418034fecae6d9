/*
 * Plain record of one analysis run for a target and template: start and end times as DateTime,
 * with status, result and error code and text kept as strings.
 */
using System;

namespace GarsaNex.Model.AnalyzeModel
{
    public class AnalysisCollectionModel
    {
        public string Target { get; set; }
        public string Template { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string Status { get; set; }
        public string Result { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorDiscription { get; set; }
    }
}
