/*
 * Holds a template's edited step values. EditedOptimizationRecord keys ItemIdentity entries by
 * string and carries the template name, common options and supported operating systems.
 * ItemIdentity keeps entity, step and selection all as strings.
 */
using System.Collections.Generic;
using System.Xml.XPath;
using GarsaNex.ViewModel;
using GarsaNex.ViewModel.AnalyzeViewModel;
using System.Windows.Forms;
using System.Windows;
using GarsaNex.View.Configuration;
using System.Windows.Controls;
using GarsaNex.Model;

namespace GarsaNex.View.Configuration
{
    /// <summary>
    /// Model class to save editted values of the step file
    /// </summary>
    public class EditedOptimizationRecord
    {
        public string TemplateName { get; set; }
        /// <summary>
        /// Assigning through the indexer replaces an earlier edit under the same key, whereas Add
        /// throws ArgumentException for a duplicate key.
        /// </summary>
        public IDictionary<string, ItemIdentity> EditedItemDic;
        public CommonOptionsModel CommonOptions { get; set; }

        //This is used to identify a given template will be applicable to a given os
        public List<OSInfo> SupportedOsList { get; set; }

        /// <summary>
        /// The name, dictionary and OS list start empty; CommonOptions stays null until it is set.
        /// </summary>
        public EditedOptimizationRecord()
        {
            this.TemplateName = string.Empty;
            this.EditedItemDic = new Dictionary<string, ItemIdentity>();
            this.SupportedOsList = new List<OSInfo>();
        }
    }

    public class ItemIdentity
    {
        public string Entity { get; set; }
        public string Step { get; set; }
        /// <summary>
        /// The selection is stored as text, unlike TemplateItem, which uses a bool.
        /// </summary>
        public string IsSelected { get; set; }

        public ItemIdentity(string entity, string step, string isSelected)
        {
            this.Entity = entity;
            this.Step = step;
            this.IsSelected = isSelected;
        }

        public override string ToString()
        {
            IDictionary<string, string> objRecord = new Dictionary<string, string>();
            objRecord.Add("Entity", this.Entity);
            objRecord.Add("Step", this.Step);
            objRecord.Add("IsSelected", this.IsSelected);
            return objRecord.ToString();
        }
    }
}
