/*
 * Tests for the runner that call its entry point through reflection and call Utils members
 * directly, checking the console text and the returned codes or process IDs. Before any test runs,
 * the static constructor points the program's environment at a temporary package list, a stubs
 * module folder and a fixed local app data root. Run and Capture swap Console.Out for a
 * StringWriter around each call. WriteManifest builds a small AppxManifest.xml in a fresh temp
 * directory for each case.
 */
using System;
using System.IO;
using MetroPlayerRunner;
using Xunit;

// Utils keeps the parsed manifest in statics and the tests capture Console.Out
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MetroPlayerRunner.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// A static constructor runs once, before the first test instance is created, so every test
        /// sees these variables.
        /// </summary>
        static ProgramTests()
        {
            string packages = Path.Combine(Directory.CreateTempSubdirectory().FullName, "packages.txt");
            // Entries are package full names; one contains an apostrophe, which
            // GetPackageFullNameQuotesApostrophes uses.
            File.WriteAllLines(packages, new string[] { "O'Neil_2.0.0.0_neutral__1a2b3c4d5e6f7", "MetroTester_1.0.0.0_x64__8wekyb3d8bbwe" });
            Environment.SetEnvironmentVariable("APPX_PACKAGES", packages);
            // PSModulePath makes PowerShell module lookups search the stubs folder copied beside
            // the test binaries.
            Environment.SetEnvironmentVariable("PSModulePath", Path.Combine(AppContext.BaseDirectory, "stubs"));
            Environment.SetEnvironmentVariable("LocalAppData", "/appdata");
        }

        private const string App = "<Application Id=\"App\" Executable=\"MetroTester.exe\"/>";

        private static string Run(out int exitCode, params string[] args)
        {
            // The cast requires the entry point to return int; args is wrapped in an object array
            // so it is passed as one string[] argument.
            return Capture(() => (int)typeof(Utils).Assembly.EntryPoint.Invoke(null, new object[] { args }), out exitCode);
        }

        private static string Capture(Func<int> action, out int result)
        {
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try
            {
                result = action();
            }
            finally
            {
                // The finally block restores the real console even when the action throws; the
                // exception still reaches the test.
                Console.SetOut(console);
            }
            return output.ToString();
        }

        private static string WriteManifest(string name, string applications)
        {
            string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "AppxManifest.xml");
            // Name and applications are inserted without escaping, which lets a case place a
            // comment node before the Application element.
            File.WriteAllText(path, "<Package><Identity Name=\"" + name + "\"/><Applications>" + applications + "</Applications></Package>");
            return path;
        }

        [Fact]
        public void NoArgumentsPrintsUsage()
        {
            int exitCode;
            Assert.Equal("Usage: MetroPlayerRunner [-dontLaunchApp] <manifestFile>" + Environment.NewLine, Run(out exitCode));
            Assert.Equal(-1, exitCode);
        }

        [Fact]
        public void LaunchPrintsSuccessAndReturnsProcessId()
        {
            int exitCode;
            string output = Run(out exitCode, WriteManifest("MetroTester", App));
            Assert.EndsWith("UnityPlayer.log" + Environment.NewLine + "Success" + Environment.NewLine, output);
            Assert.True(exitCode > 0);
        }

        [Fact]
        public void RunFromManifestRefusesAfterFailedParse()
        {
            Assert.True(Utils.ParseManifestFile(WriteManifest("MetroTester", App)));
            Assert.False(Utils.ParseManifestFile("missing/AppxManifest.xml"));
            int result;
            // A failed parse after a good one leaves nothing to launch, so the call prints this
            // and yields 0.
            Assert.Equal("Manifest isn't valid" + Environment.NewLine, Capture(() => (int)Utils.RunMetroApplicationFromManifest(), out result));
            Assert.Equal(0, result);
        }

        [Fact]
        public void RunFromDirectlyReturnsProcessId()
        {
            Assert.True(Utils.RunMetroApplicationFromDirectly("MetroTester_8wekyb3d8bbwe!App") > 0);
        }

        [Fact]
        public void DontLaunchAppPrintsLogPath()
        {
            int exitCode;
            string output = Run(out exitCode, "-dontLaunchApp", WriteManifest("MetroTester", App));
            Assert.Equal("/appdata/Packages\\MetroTester_8wekyb3d8bbwe\\TempState\\UnityPlayer.log" + Environment.NewLine, output);
            Assert.Equal(0, exitCode);
        }

        [Theory]
        [InlineData(null, null)]
        [InlineData("MetroTester", "<!-- comment -->" + App)]
        [InlineData("NotInstalled", App)]
        public void UnparsableManifestIsNotValid(string name, string applications)
        {
            // The three cases are a missing file, a comment before the Application element, and a
            // name absent from the package list.
            string path = name == null ? "missing/AppxManifest.xml" : WriteManifest(name, applications);
            int exitCode;
            string output = Run(out exitCode, path);
            Assert.EndsWith(Environment.NewLine + "Manifest files is not valid:" + path + Environment.NewLine, output);
            Assert.Equal(-1, exitCode);
        }

        [Fact]
        public void ExecutePowerShellReturnsScriptOutput()
        {
            Assert.Equal("3", Utils.ExecutePowerShell("1 + 2").Trim());
        }

        [Fact]
        public void GetPackageFullNameQuotesApostrophes()
        {
            Assert.Equal("O'Neil_2.0.0.0_neutral__1a2b3c4d5e6f7", Utils.GetPackageFullName("O'Neil"));
        }
    }
}
