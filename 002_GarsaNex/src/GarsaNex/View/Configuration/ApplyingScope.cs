/*
 * Pairs a category string with three independent boolean flags, which callers can change freely
 * after construction.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Management;



namespace GarsaNex.View.Configuration
{
    public class ApplyingScope
    {
        public string UseCaseCatagory { get; set; }
        public bool DefaultUser { get; set; }
        public bool MandatoryUser { get; set; }
        public bool CurrentUser { get; set; }

        public ApplyingScope(string UseCaseCatagory)
        {
            // Each new instance starts with only DefaultUser set; the plain setters let any mix of
            // the three flags be true at once.
            this.DefaultUser = true;
            this.MandatoryUser = false;
            this.CurrentUser = false;
            this.UseCaseCatagory = UseCaseCatagory;
        }

    }

}
