/*
 * Merges the shared Styles.xaml resources into a WPF element, but only when Launcher.UnitTestMode
 * is set.
 */
using System;
using System.Windows;

namespace GarsaNex.Common
{
    public class UnitTestHelper
    {
        /// <summary>
        /// Builds a new ResourceDictionary from the pack URI into the GarsaNex assembly on every
        /// read.
        /// </summary>
        private static ResourceDictionary XamlStyle
        {
            get
            {
                var stylesAndTemplates = new ResourceDictionary();
                stylesAndTemplates.Source = new Uri("pack://application:,,,/GarsaNex;component/View/Themes/Styles.xaml");

                return stylesAndTemplates;
            }
        }

        public static void LoadResources(FrameworkElement ui)
        {            
            // Outside unit-test mode nothing is merged; in test mode each call adds another copy.
            if (Launcher.UnitTestMode)
            {
                ui.Resources.MergedDictionaries.Add(XamlStyle);                
            }
        }
    }
}
