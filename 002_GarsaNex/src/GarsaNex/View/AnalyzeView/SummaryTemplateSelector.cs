using System;
using System.Windows;
using System.Windows.Controls;
using GarsaNex.ViewModel.AnalyzeViewModel;

namespace GarsaNex.View.AnalyzeView
{
    /// <summary>
    /// This class has been used to select different Templates, according to the Result of the analysis job. 
    /// </summary>
    public class SummaryTemplateSelector : DataTemplateSelector
    {
        #region Private fields
        /// <summary>
        /// Templates are assigned from XAML. One left unset makes SelectTemplate return null for
        /// its case.
        /// </summary>
        private DataTemplate tmplNone;
        private DataTemplate tmplGood;
        private DataTemplate tmplOptional;
        private DataTemplate tmplRecommended;
        private DataTemplate tmplMandatory;
        private string _propertyToEvaluate;
        #endregion

        #region Public properties
        /// <summary>
        /// Set/Get the Template to be applied when result is empty.
        /// </summary>
        public DataTemplate TemplateNone
        {
            get { return tmplNone; }
            set { tmplNone = value; }
        }
        /// <summary>
        /// Set/Get the Template to be applied when result is GOOD.
        /// </summary>
        public DataTemplate TemplateGood
        {
            get { return tmplGood; }
            set { tmplGood = value; }
        }
        /// <summary>
        /// Set/Get the Template to be applied when result is Optional.
        /// </summary>
        public DataTemplate TemplateOptional
        {
            get { return tmplOptional; }
            set { tmplOptional = value; }
        }
        /// <summary>
        /// Set/Get the Template to be applied when result is Recommended.
        /// </summary>
        public DataTemplate TemplateRecommended
        {
            get { return tmplRecommended; }
            set { tmplRecommended = value; }
        }
        /// <summary>
        /// Set/Get the Template to be applied when result is Mandatory.
        /// </summary>
        public DataTemplate TemplateMandatory
        {
            get { return tmplMandatory; }
            set { tmplMandatory = value; }
        }
        /// <summary>
        /// Get/Set the value to store property on which Template selection should be done.
        /// </summary>
        public string PropertyToEvaluate
        {
            get
            {
                return _propertyToEvaluate;
            }

            set
            {
                _propertyToEvaluate = value;
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Selects the appropriate template based on item
        /// </summary>
        /// <param name="item">Specifies the content being displayed.</param>
        /// <param name="container">Specifies the element to which the template will be applied.</param>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Anything that is not an AnalysisJobViewModel, including a null item, gets
            // TemplateNone.
            AnalysisJobViewModel summary = item as AnalysisJobViewModel;

            if (summary == null)
                return TemplateNone;
            // Only an exact empty string selects TemplateNone. GOOD, Optional and Recommended select
            // their own templates; a null Result and any other Result reach TemplateMandatory.
            if (summary.Result == string.Empty)
                return TemplateNone;
            if (string.Equals(summary.Result, "GOOD", StringComparison.OrdinalIgnoreCase))
                return TemplateGood;
            if (string.Equals(summary.Result, "Optional", StringComparison.OrdinalIgnoreCase))
                return TemplateOptional;
            if (string.Equals(summary.Result, "Recommended", StringComparison.OrdinalIgnoreCase))
                return TemplateRecommended;
            return TemplateMandatory;
        }
        #endregion
    }
}
