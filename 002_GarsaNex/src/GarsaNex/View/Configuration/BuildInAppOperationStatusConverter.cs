/*
 * Converts a boolean-like binding value into a flag. The flag is true only when the value parses
 * as true and the converter parameter names an app that passes CommonOptionsUtil.IsAppExisting. If
 * the parameter holds several names separated by '|', only one of them needs to pass.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using GarsaNex.ViewModel.AnalyzeViewModel;

namespace GarsaNex.View.Configuration
{
	public class BuildInAppOperationStatusConverter : IValueConverter
	{
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var appName = parameter.ToString();
            bool valueTemp = false;
            // A value that does not parse, such as "yes", leaves valueTemp false, so the result is
            // false whatever the parameter holds.
            bool.TryParse(value.ToString(), out valueTemp);

            if (!string.IsNullOrEmpty(appName))
            {
                if (appName.Contains("|"))
                {
                    bool isExisting = false;
                    var arrayApp = appName.Split('|');
                    foreach (var item in arrayApp)
                    {
                        if (CommonOptionsUtil.IsAppExisting(item))
                        {
                            isExisting = true;
                            // Stops at the first passing name, so later names in the list are not
                            // checked.
                            break;
                        }
                    }
                    return valueTemp && isExisting;
                }
                return valueTemp && CommonOptionsUtil.IsAppExisting(appName);
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
	}
}
