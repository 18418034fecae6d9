/*
 * Edits a loaded template XmlDocument in place. UpdateTemplate applies each tweak whose static
 * flag is set; persona management is on by default and the other tweak is off. Each tweak finds a
 * step element by its name attribute and sets the first startMode under that step's action params
 * to "AUTO". A missing step or startMode node is skipped.
 */
using System.Xml;
using GarsaNex.Common;
using GarsaNex.DataAccess;

namespace GarsaNex.View.Configuration
{
	class TweakTemplate
	{
		public static bool TweakForPersonaManagement { get; set; } = true;
		public static bool TweakForView53FeaturePackInstallation { get; set; } = false;

		internal static void UpdateTemplate(XmlDocument doc)
		{
			if (TweakForPersonaManagement)
				DoTweakForPersonaManagement(doc);

			if (TweakForView53FeaturePackInstallation)
				DoTweakForView53FeaturePackInstallation(doc);
		}

		private static void DoTweakForView53FeaturePackInstallation(XmlDocument doc)
		{
			UpdateServiceStepStartMode(doc, "Disable Desktop Window Manager Session Manager", "AUTO");
		}

		private static void DoTweakForPersonaManagement(XmlDocument doc)
		{
			UpdateServiceStepStartMode(doc, "Disable Volume Shadow Copy Service", "AUTO");
		}

		/// <summary>
		/// Locate XmlNode of specifiedstep 
		/// </summary>
		/// <param name="doc"></param>
		/// <param name="name"> name of the step</param>
		/// <returns>The XmlNode whose name matches with name or NULL if not found</returns>
		private static XmlNode LocateStepNode(XmlDocument doc, string name)
		{
			// The result is concatenated into the predicate, so it must be a complete XPath string
			// expression, quotes included.
			var xpath = CommonHelper.ParseXPath(name);

			// ".//" searches all descendants, and SelectSingleNode returns the first match in
			// document order.
			return doc.SelectSingleNode(".//step[@name=" + xpath + "]");
		}

		private static void UpdateServiceStepStartMode(XmlDocument doc, string stepName, string startMode)
		{
			var node = LocateStepNode(doc, stepName);

			var xpath = ".//action//params//startMode";
			var n1 = node?.SelectSingleNode(xpath);
			if (n1 != null)
			{
				// Overwrites the value of the element's first child node, which is its text when
				// the element holds only text.
				n1.FirstChild.Value = startMode;
			}
		}
	}
}
