/*
 * Binding converter between a step's condition flag and its icon path.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace GarsaNex.ViewModel.TemplateManagementViewModel
{
    public class IsConditionStepConverter : IValueConverter
    {
        private const string step = "/Images/step.ico";
        private const string condition = "/Images/condition.png";
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                bool isCondition = (bool)value;
                // false maps to the step icon, true to the condition icon; null or any non-bool
                // throws NotSupportedException.
                return isCondition == false ? step : condition;
            }

            throw new NotSupportedException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string)
            {
                string imagePath = value as string;
                // Only the exact condition path maps back to true; every other string gives false.
                return imagePath.Equals(condition) == true ? true : false;
            }
            throw new NotSupportedException();
        }
    }
}
