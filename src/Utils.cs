using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Text;
using System.Xml;
using System;
using System.IO;
using Runner;

namespace MetroPlayerRunner
{
    public static class Utils
    {
        /// <summary>
        /// Our package name, as indicated in the manifest
        /// </summary>
        public static string PackageName { get { return packageName; } }

        /// <summary>
        /// Our application ID, as indicated in the manifest
        /// </summary>
        public static string AppID { get { return appID; } }

        /// <summary>
        /// Our app user model ID, constructed from the package name and publisher ID
        /// </summary>
        public static string AppUserModelID { get { return appUserModelID; } }

        /// <summary>
        /// The executable name of our app, as indicated in the manifest
        /// </summary>
        public static string ExecutableName { get { return executableName; } }

        /// <summary>
        /// The directory of our manifest including files
        /// </summary>
        public static string ManifestDirectory { get { return manifestDirectory; } }

        /// <summary>
        /// Is our manifest valid
        /// </summary>
        public static bool ManifestValid { get { return manifestValid; } }

        private static string packageName;
        private static string appID;
        private static string appUserModelID;
        private static string executableName;
        private static string manifestDirectory;
        private static bool manifestValid = false;

        /// <summary>
        /// Parses a manifest file. This allows us to extract all the information we need from the manifest
        /// </summary>
        /// <param name="manifestPath">Path to the manifest file we are trying to parse</param>
        /// <returns></returns>
        public static bool ParseManifestFile(string manifestPath)
        {
            XmlDocument xDoc = new XmlDocument();
            try
            {
                // Cleared first so a failed reparse leaves RunMetroApplicationFromManifest
                // refusing to launch, even though fields from an earlier successful parse may
                // already be overwritten.
                manifestValid = false;

                manifestDirectory = Path.GetDirectoryName(manifestPath);

                //Load the manifest
                xDoc.Load(manifestPath);

                //Extract the package name (Which doesn't include the publisher ID)
                XmlNode identityElement = xDoc.DocumentElement.GetElementsByTagName("Identity")[0];
                // Any missing element or attribute throws NullReferenceException, which is caught
                // below and turns into a false return.
                packageName = identityElement.Attributes["Name"].Value;

                //Get our application ID
                XmlElement applicationsElement = xDoc.DocumentElement.GetElementsByTagName("Applications")[0] as XmlElement;
                
                // Only the first child of Applications is read; if that child is a comment or
                // whitespace node, Attributes is null and the exception marks the manifest
                // invalid.
                appID = applicationsElement.FirstChild.Attributes["Id"].Value;
                executableName = applicationsElement.FirstChild.Attributes["Executable"].Value;

                //Get the app user model ID.
                appUserModelID = GetAppUserModelID(packageName);

                manifestValid = true;

                return true;
            }
            catch (Exception e)
            {
                // Errors are written to stdout, the same stream that carries the log path, so
                // callers reading output must tell them apart.
                Console.WriteLine(e.Message);
            }

            return false;
        }

        /// <summary>
        /// Starts the Metro application represented in our manifest
        /// </summary>
        /// <returns>The PID of our process</returns>
        public static UInt32 RunMetroApplicationFromManifest()
        {
            try
            {
                if (!manifestValid)
                    throw new Exception("Manifest isn't valid");

                // The activation string has the form "<AppUserModelID>!<AppID>".
                return UtilsNative.RunMetroApplication(AppUserModelID + "!" + AppID);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            // Zero is the failure value; Main treats it as a failed launch.
            return 0;

        }

        public static UInt32 RunMetroApplicationFromDirectly(string appUserModelID)
        {
            try
            {
                return UtilsNative.RunMetroApplication(appUserModelID);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            return 0;
        }

        public static string ExecutePowerShell(string scriptText)
        {
            //https://msdn.microsoft.com/en-us/library/system.management.automation.aspx
            Runspace runspace = RunspaceFactory.CreateRunspace();
            runspace.Open();

            Pipeline pipeline = runspace.CreatePipeline();
            pipeline.Commands.AddScript(scriptText);
            // Out-String forces the formatted table into plain strings before the results are
            // collected.
            pipeline.Commands.Add("Out-String");
            Collection<PSObject> results;
            try
            {
                results = pipeline.Invoke();
            }
            finally
            {
                runspace.Close();
            }

            StringBuilder strBuilder = new StringBuilder();
            foreach (PSObject obj in results)
            {
                strBuilder.AppendLine(obj.ToString());
            }
            return strBuilder.ToString();
        }

        public static string GetPackageFullName(string packageName)
        {
            //Get-AppxPackage | Where-Object { $_.Name -eq "MetroTester" } | format-table PackageFullName -HideTableHeaders
            return ExecutePowerShell(string.Format("Get-AppxPackage | Where-Object {{ $_.Name -eq {0} }} | format-table PackageFullName -HideTableHeaders", QuotePowerShellLiteral(packageName))).Trim();
        }

        public static string GetAppUserModelID(string packageName)
        {
            //Query via PowerShell for the Package Full Name
            string packageFullName = ExecutePowerShell(string.Format("Get-AppxPackage | Where-Object {{ $_.Name -eq {0} }} | format-table PackageFullName -HideTableHeaders", QuotePowerShellLiteral(packageName)));
            packageFullName = packageFullName.Trim();

            //Let's get our AppUserModelID
            int firstUnderscore = packageFullName.IndexOf("_");
            int lastUnderscore = packageFullName.LastIndexOf("_");
            packageFullName = packageFullName.Substring(0, firstUnderscore) + packageFullName.Substring(lastUnderscore);
            return packageFullName;
        }

        /// <summary>
        /// Wraps a value in a PowerShell single-quoted literal so nothing in it is expanded or executed
        /// </summary>
        private static string QuotePowerShellLiteral(string value)
        {
            StringBuilder quoted = new StringBuilder("'");
            // A null value yields the empty literal '' rather than throwing.
            if (value != null)
            {
                foreach (char ch in value)
                {
                    quoted.Append(ch);
                    // PowerShell treats these curly single quotes as quote characters too, so each
                    // is doubled like a plain apostrophe to keep the literal closed only by the
                    // final quote.
                    if (ch == '\'' || ch == '\u2018' || ch == '\u2019' || ch == '\u201A' || ch == '\u201B')
                        quoted.Append(ch);
                }
            }
            quoted.Append("'");
            return quoted.ToString();
        }
    }
}
