/*
 * Holds one method that accepts an XML template document and returns without reading or changing
 * it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using GarsaNex.Utils;
using GarsaNex.ViewModel.Configuration;
using System.Windows.Controls.Primitives;
using GarsaNex.View.Customization;
using System.Management;



namespace GarsaNex.View.Configuration
{
    public class UsecaseOptionCLIControl
    {

        public void VisualEffectControl(XmlDocument templateDocNode)
        {
        }

    }
}
