/*
 * Sends a fixed get-configuration XML request to a broker host by HTTP POST and reads the broker's
 * domain list and the domain part of its service principal name from the reply. The constructor
 * only stores the host. Domains, DomainFullName and getDomainFirstOrDefault stay empty until
 * connect succeeds, because only parseConf sets their fields. The global certificate validation
 * callback is captured before the request and written back in finally.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Management;
using _Logger;

namespace GarsaNex.Common {
    class ViewBrokerHelper {
        private const string URI = "/broker/xml";

        public string[] Domains
        {
            get { return _domains; }
        }

        public string DomainFullName
        {
            get { return _domainFullName; }
        }

        public string getDomainFirstOrDefault()
        {
            // Returns an empty string if connect never set the list or it is empty; for example
            // ["CORP","LAB"] gives "CORP".
            return _domains != null && _domains.Length > 0 ? _domains[0] : "";
        }

        private string host;
        private string[] _domains;
        private string _domainFullName;

        public ViewBrokerHelper(string host) {
            this.host = host;
        }

        /// <summary>
        /// Request failures are logged and return false. Parse errors thrown by parseConf are not
        /// caught here and reach the caller.
        /// </summary>
        public bool connect() {
            string url = "http://" + host + URI;
            string response;
            using (WebClient client = new WebClient()) {
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                var original = disableSSLCertCheck();
                try {
                    response = client.UploadString(url, "POST", GET_CONFIGURATION);
                }
                catch (Exception exc) {
                    Logger.Write(exc);
                    return false;
                }
                finally {
                    // Runs on both success and failure, so the global callback is put back either
                    // way.
                    restoreSSLCertCheck(original);
                }
            }

            parseConf(response);
            return true;
        }

        private const string GET_CONFIGURATION = "<?xml version=\"1.0\"?><broker version=\"1.0\"><get-configuration/></broker>";
        private void parseConf(String xml) {
            XElement configuration = XElement.Parse(xml);

            var elements = configuration.XPathSelectElements("configuration/broker-service-principal/name");
            var service_principal = elements.FirstOrDefault();
            if (service_principal != null) {
                String upn = service_principal.Value;
                int index = upn.IndexOf('@');
                if (index >= 0) {
                    _domainFullName = upn.Substring(index + 1); 
                }
            }

            elements = configuration.XPathSelectElements("configuration/authentication/screen/params/param");
            // Uses the values element of each param whose name child is "domain"; only the first
            // match is read below.
            var values = from el in elements where (string) el.Element ("name") == "domain" select el.Element ("values");
            var domains = values.FirstOrDefault();

            if (domains != null) {
                var names = domains.XPathSelectElements ("value");
                List<String> list = new List<String>();
                foreach (var val in names) {
                    list.Add(val.Value);
                }
                // Replaced only when a domain param exists; otherwise the earlier array stays.
                _domains = list.ToArray();
            }
        }

        public static RemoteCertificateValidationCallback disableSSLCertCheck() {
            // Returns the current callback unchanged so connect can hand it to
            // restoreSSLCertCheck.
            var original = ServicePointManager.ServerCertificateValidationCallback;

            return original;

        }

        public static void restoreSSLCertCheck(RemoteCertificateValidationCallback callback) {
            ServicePointManager.ServerCertificateValidationCallback = callback;
        }
    }
}
