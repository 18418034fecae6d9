/*
 * Downloads a release web page and pulls a release version string out of its HTML. Any failure,
 * from the network to parsing, ends in the empty catch, so the caller gets an empty string instead
 * of an exception.
 */
using Microsoft.Win32.TaskScheduler;
using OSOT;
using System;
using System.Collections.Generic;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net;
using System.Text.RegularExpressions;
using GarsaNex.BAL;
using GarsaNex.Common;
using GarsaNex.DAL;
using GarsaNex.Model;

namespace GarsaNex.CloudTemplate
{
    public class VersionManager
    {
		/// <summary>
		/// Method for fetching the OSOT release version from the Webpage
		/// </summary>
		/// <returns>Release Version String </returns>
		public static string GetFlingVersion()
		{
			var OSOTReleaseVersion = string.Empty;
			try
			{
				
				CookieContainer cookies = new CookieContainer();
				using (var webClient = new CookieAwareWebClient(cookies))
				{
					// Uses the system proxy settings.
					webClient.Proxy = WebRequest.GetSystemWebProxy();

					string webContent = webClient.DownloadString("https://releases.example/product-page");

					// Fetch the release portion from webpage
					string rgxPattern = "<div class='avatar avatar-lg'><img src=\".*?\" alt=\"Osot\" /></div>\\r*\\n*<div>\\r*\\n*.*?\\r*\\n*<br>\\r*\\n*(.*?)\\r*\\n*</div>\\r*\\n*</div>";

					// Capture group 1 holds the text block containing the version.
					MatchCollection matches = Regex.Matches(webContent, rgxPattern);
					List<string> listOfOsotReleaseVersions = new List<string>();
					foreach (Match match in matches)
					{
						string osotReleaseVersion = match.Groups[1].Value;
						osotReleaseVersion = osotReleaseVersion.Trim();
						// Keeps the text from the last 'b' onward, then cuts it at the first '_'
						// after that, e.g. "x b1234_y" becomes "b1234".
						int indx = osotReleaseVersion.LastIndexOf('b');
						osotReleaseVersion = osotReleaseVersion.Substring(indx, osotReleaseVersion.Length - indx);
						indx = osotReleaseVersion.IndexOf('_');
						if (indx > 0)
						{
							osotReleaseVersion = osotReleaseVersion.Substring(0, indx);
						}

						if (osotReleaseVersion.Length > 0)
						{
							listOfOsotReleaseVersions.Add(osotReleaseVersion);
						}
					}
					if (listOfOsotReleaseVersions.Count > 0)
					{
						// With several matches, only the first on the page is used.
						OSOTReleaseVersion = listOfOsotReleaseVersions[0];
					}					
				}
			}
			catch (Exception)
			{
			}
			// Empty when nothing matched or any step threw.
			return OSOTReleaseVersion;
		}	
	}
}
