/*
 * Supplies display helpers for analysis results. TemplateSelector picks a cell template for an
 * AnalyzeCollectionModel from its collection state, status, a comparison of expected and actual
 * values, its error code and its category. CollectionToBooleanConverter reports whether every item
 * in a grouped collection is checked or not needed. LevelToIndentConverter turns a tree depth into
 * a left margin.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Windows.Data;
using System.Globalization;
using GarsaNex.Model;
using OSOT.CollectorMechanism;

namespace GarsaNex.View.Configuration
{
    /// <summary>
    /// This class select the template based conditions
    /// </summary>
    public class TemplateSelector : DataTemplateSelector
    {

        private DataTemplate _lblTemplate;

        public DataTemplate LblTemplate
        {
            get { return _lblTemplate; }
            set { _lblTemplate = value; }
        }

        private DataTemplate _hyperlinkTemplate;

        public DataTemplate HyperlinkTemplate
        {
            get { return _hyperlinkTemplate; }
            set { _hyperlinkTemplate = value; }
        }

        private DataTemplate _defaultTemplate;

        public DataTemplate DefaultTemplate
        {
            get { return _defaultTemplate; }
            set { _defaultTemplate = value; }
        }

        private DataTemplate _mandatoryTemplate;

        public DataTemplate MandatoryTemplate
        {
            get { return _mandatoryTemplate; }
            set { _mandatoryTemplate = value; }
        }

        private DataTemplate _optionalTemplate;

        public DataTemplate OptionalTemplate
        {
            get { return _optionalTemplate; }
            set { _optionalTemplate = value; }
        }

        private DataTemplate _errorTemplate;

        public DataTemplate ErrorTemplate
        {
            get { return _errorTemplate; }
            set { _errorTemplate = value; }
        }

        private DataTemplate _recommendedTemplate;

        public DataTemplate RecommendedTemplate
        {
            get { return _recommendedTemplate; }
            set { _recommendedTemplate = value; }
        }

        private string _propertyToEvaluate;

        public string PropertyToEvaluate
        {
            get { return _propertyToEvaluate; }
            set { _propertyToEvaluate = value; }
        }

        private string _propertyValueToAlter;

        public string PropertyValueToAlter
        {
            get { return _propertyValueToAlter; }
            set { _propertyValueToAlter = value; }
        }

        /// <summary>
        /// The checks run in a fixed order: a non-model item, then not collected, then Status, then
        /// the value comparison. The first check that applies decides the template.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            AnalyzeCollectionModel analyzeCollectionModelInstance = item as AnalyzeCollectionModel;

            // Items that are not an AnalyzeCollectionModel get DefaultTemplate.
            if (analyzeCollectionModelInstance == null)
                return DefaultTemplate;

            // An uncollected item gets an empty DataTemplate, which renders nothing.
            if (analyzeCollectionModelInstance.IsCollected == false)
                return new DataTemplate();

            // Status true gives DefaultTemplate whatever the values are.
            if (analyzeCollectionModelInstance.Status == true)
                return DefaultTemplate;

            // Values match when they are equal ignoring case, or when a non-empty expected value
            // occurs in the actual one. Expected "on" with actual "Enabled: ON" matches, but an
            // empty expected value matches only an empty actual value. Both values must be
            // non-null, since ToLower is called on each.
            if ((analyzeCollectionModelInstance._expectedValue.ToLower().Equals(analyzeCollectionModelInstance._actualValue.ToLower())) || ((!string.IsNullOrEmpty(analyzeCollectionModelInstance._expectedValue)) && ((analyzeCollectionModelInstance._actualValue.ToLower().Contains(analyzeCollectionModelInstance._expectedValue.ToLower())))))
            {
                // For matching values, any error code other than COLLECTION_FAIL gives
                // DefaultTemplate; only a failed collection goes on to the category switch.
                if (Convert.ToInt32(CollectionErrorCodes.COLLECTION_FAIL) != analyzeCollectionModelInstance.Errorcode)
                    return DefaultTemplate;

                // An unlisted category falls through to the empty template at the end.
                switch (analyzeCollectionModelInstance.Category.ToLower())
                {
                    case "mandatory":
                        return MandatoryTemplate;
                    case "recommended":
                        return RecommendedTemplate;
                    case "optional":
                        return OptionalTemplate;
                    case "error":
                        return ErrorTemplate;
                }
            }
            else
            {
                // When the values differ, the category decides; only this branch accepts
                // "default".
                switch (analyzeCollectionModelInstance.Category.ToLower())
                {
                    case "mandatory":
                        return MandatoryTemplate;
                    case "recommended":
                        return RecommendedTemplate;
                    case "optional":
                        return OptionalTemplate;
                    case "error":
                        return ErrorTemplate;
                    case "default":
                        return DefaultTemplate;
                }
            }
            // An empty template, so the cell shows nothing.
            return new DataTemplate();
        }
    }

    public class CollectionToBooleanConverter : IValueConverter
    {
        /// <summary>
        /// This function converts collection into boolean value
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value,
         Type targetType, object parameter, CultureInfo culture)
        {
            // A CollectionViewGroup exposes its Items as ReadOnlyObservableCollection<object>; any
            // other value gives false.
            ReadOnlyObservableCollection<object> readonlyValueCollection = value as ReadOnlyObservableCollection<object>;

            if (readonlyValueCollection == null)
                return false;

            foreach (object model in readonlyValueCollection)
            {
                AnalyzeCollectionModel valueCollection = model as AnalyzeCollectionModel;

                // Returns false at the first item that is not a model, or that should be optimized
                // but is not checked. Items that need no optimizing count as satisfied, and an
                // empty group gives true.
                if (valueCollection == null || (valueCollection.ValueChildIsChecked == false && valueCollection.IsShouldOptimize == true))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// This function converts boolean value to collection
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value,
         Type targetType, object parameter, CultureInfo culture)
        {
            // The converter is one-way; converting back throws.
            throw new NotSupportedException();
        }
    }

    public class LevelToIndentConverter : IValueConverter
    {
        /// <summary>
        /// Each tree level is indented by 19 device-independent units.
        /// </summary>
        private const double c_IndentSize = 19.0;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed int, or the cast throws. Level 2 gives a left margin of 2
            // × 19 = 38.
            return new Thickness((int)value * c_IndentSize, 0, 0, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
