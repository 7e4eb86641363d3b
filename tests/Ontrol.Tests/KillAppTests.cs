/*
 * Tests the KillApp plug-in's handling of its config in a temporary folder. InitialControl writes
 * ControlConfig.xml with its default argument and parses it into a private name-to-launcher
 * dictionary, which the tests read by reflection. WriteArgument edits the file directly, as a
 * saved argument would, and ChangeArgument parses it again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using KillApp;
using Xunit;

namespace Ontrol.Tests
{
    public class KillAppTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "KillAppTests-" + Guid.NewGuid());

        public KillAppTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Reads the private field "launchers" by reflection, and ControlManagerTests uses it too.
        /// Renaming the field breaks both test classes.
        /// </summary>
        internal static Dictionary<string, string> Launchers(ProcessKiller killer)
        {
            return (Dictionary<string, string>)typeof(ProcessKiller)
                .GetField("launchers", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .GetValue(killer);
        }

        void WriteArgument(string argument)
        {
            string path = Path.Combine(folder, "ControlConfig.xml");
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            ((XmlElement)doc.SelectSingleNode("root/configs/config")).SetAttribute("Argument", argument);
            doc.Save(path);
        }

        [Fact]
        public void InitialControlWritesTheDefaultConfigAndLoadsItsLaunchers()
        {
            ProcessKiller killer = new ProcessKiller();
            killer.InitialControl(folder);

            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(folder, "ControlConfig.xml"));
            XmlElement config = (XmlElement)doc.SelectSingleNode("root/configs/config");
            Assert.Equal("AppLauncher", config.GetAttribute("Name"));
            Assert.Equal(config.GetAttribute("DefaultArgument"), config.GetAttribute("Argument"));
            Assert.NotNull(doc.SelectSingleNode("root/info/description/@Result"));
            Assert.Equal(new Dictionary<string, string> { { "processName", "LauncherName" }, { "processName2", "LauncherName2" } }, Launchers(killer));
        }

        [Fact]
        public void ChangeArgumentReplacesThePairsWithTheEditedOnes()
        {
            ProcessKiller killer = new ProcessKiller();
            killer.InitialControl(folder);

            // Only {[key][value]} groups become pairs. The "x" outside braces and "{skipped}"
            // without brackets are passed over, and the third bracket in the tool group is
            // ignored, giving game→launcher and tool→helper.
            WriteArgument("{[game][launcher]}x{skipped}{[tool][helper][ignored]}");
            killer.ChangeArgument();
            Assert.Equal(new Dictionary<string, string> { { "game", "launcher" }, { "tool", "helper" } }, Launchers(killer));

            // Without braces nothing is parsed, and the earlier pairs are still dropped, so the
            // dictionary is replaced rather than merged.
            WriteArgument("[game][launcher]");
            killer.ChangeArgument();
            Assert.Empty(Launchers(killer));
        }

        /// <summary>
        /// A repeated key throws ArgumentException. An empty key or empty braces throws
        /// ArgumentNullException. An empty argument throws IndexOutOfRangeException.
        /// </summary>
        [Theory]
        [InlineData("{[a][b]}{[a][c]}", typeof(ArgumentException))]
        [InlineData("{[][b]}", typeof(ArgumentNullException))]
        [InlineData("{}", typeof(ArgumentNullException))]
        [InlineData("", typeof(IndexOutOfRangeException))]
        public void ChangeArgumentThrowsOnABadArgument(string argument, Type error)
        {
            ProcessKiller killer = new ProcessKiller();
            killer.InitialControl(folder);

            WriteArgument(argument);
            Assert.Throws(error, () => killer.ChangeArgument());
        }
    }
}
