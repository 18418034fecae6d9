/*
 * Plain data holders for an optimization template. OptimizationRecord groups a template name, a
 * list of TemplateItem entries, common options and the operating systems the template applies to.
 * Each TemplateItem pairs an entity with a step and a selection flag.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using GarsaNex.Model;
using GarsaNex.ViewModel;
using GarsaNex.ViewModel.AnalyzeViewModel;
namespace GarsaNex.View.Configuration
{
    /// <summary>
    /// Optimizationrecord class for Templates handling
    /// </summary>
    public class OptimizationRecord
    {
        public string TemplateName { get; set; }
        /// <summary>
        /// This is a public field, not a property, so WPF data binding cannot bind to it by path.
        /// </summary>
        public List<TemplateItem> TemplateItemList;
        public CommonOptionsModel CommonOptions { get; set; }

        //This is used to identify a given template will be applicable to a given os
        public List<OSInfo> SupportedOsList { get; set; }

        /// <summary>
        /// The name and both lists start empty rather than null; CommonOptions is left null until
        /// it is assigned.
        /// </summary>
        public OptimizationRecord()
        {
            this.TemplateName = string.Empty;
            this.TemplateItemList = new List<TemplateItem>();
            this.SupportedOsList = new List<OSInfo>();
        }
    }

    public class TemplateItem
    {
        public string Entity { get; set; }
        public string Step { get; set; }
        public bool IsSelected { get; set; }

        /// <summary>
        /// The values are stored as given, with no checks.
        /// </summary>
        public TemplateItem(string entity, string step, bool isSelected)
        {
            this.Entity = entity;
            this.Step = step;
            this.IsSelected = isSelected;
        }

        public override string ToString()
        {
            IDictionary<string, Object> objRecord = new Dictionary<string, Object>();
            objRecord.Add("Entity", this.Entity);
            objRecord.Add("Step", this.Step);
            objRecord.Add("IsSelected", this.IsSelected);
            return objRecord.ToString();
        }
    }
}
