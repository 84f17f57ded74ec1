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
        private static string Run(out int exitCode, params string[] args)
        {
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try
            {
                exitCode = (int)typeof(Utils).Assembly.EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        private static string WriteManifest(string name, string applications)
        {
            string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "AppxManifest.xml");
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

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void UnparsableManifestIsNotValid(bool exists)
        {
            string path = exists ? WriteManifest("MetroTester", "<!-- comment --><Application Id=\"App\" Executable=\"MetroTester.exe\"/>") : "missing/AppxManifest.xml";
            int exitCode;
            string[] lines = Run(out exitCode, path).Split(Environment.NewLine);
            Assert.Equal(new string[] { lines[0], "Manifest files is not valid:" + path, "" }, lines);
            Assert.NotEmpty(lines[0]);
            Assert.Equal(-1, exitCode);
        }

        [Fact]
        public void ExecutePowerShellReturnsScriptOutput()
        {
            Assert.Equal("3", Utils.ExecutePowerShell("1 + 2").Trim());
        }
    }
}
