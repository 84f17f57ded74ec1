/*
 * Reads a package manifest given as the last argument, prints the path of the app's
 * UnityPlayer.log in its package TempState folder, then, unless the first argument is
 * -dontLaunchApp, starts the app through Utils and uses the launch result as the exit code; usage
 * or manifest errors exit with -1.
 */
using System;
using System.IO;

namespace MetroPlayerRunner
{
    class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            try
            {
                // Any failure setting the encoding is swallowed, so output falls back to the
                // default encoding.
                Console.OutputEncoding = System.Text.Encoding.UTF8;
            }
            catch
            {
            }

            if (args.Length < 1)
            {
                Console.WriteLine("Usage: MetroPlayerRunner [-dontLaunchApp] <manifestFile>");
                return -1;
            }

            bool justLoadApp = false;
            if (args[0] == "-dontLaunchApp")
            {
                justLoadApp = true;
            }

            //The last program argument is the manifest file
            //This will be AppParameters.txt if our AppLauncher program starts this process
            if (!Utils.ParseManifestFile(args[args.Length - 1]))
            {
                Console.WriteLine("Manifest files is not valid:" + args[args.Length - 1]);
                return -1;
            }

            //We print this for the app.run function
            Console.WriteLine(Path.Combine(Environment.GetEnvironmentVariable("LocalAppData"),@"Packages\" + Utils.AppUserModelID + @"\TempState\UnityPlayer.log"));

            if (justLoadApp)
            {
                return 0;
            }

            //Start up our application
            UInt32 result = Utils.RunMetroApplicationFromManifest();
            // The cast turns values above int.MaxValue negative, so they also count as failures,
            // as does 0.
            if ((int)result <= 0)
            {
                Console.WriteLine(string.Format("Failed to launch. AppUserModelID='{0}' AppID='{1}'", Utils.AppUserModelID, Utils.AppID));
                return (int)result;
            }

            Console.WriteLine("Success");
            return (int)result;
        }
    }
}
