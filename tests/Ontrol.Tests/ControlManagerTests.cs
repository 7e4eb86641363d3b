/*
 * Tests the static ControlManager against a new temporary folder for each test. ControlFolder and
 * ControlNames are static state shared by every test, so the constructor points ControlFolder at
 * the fresh tree and clears ControlNames, and Dispose deletes the tree. The KillApp plug-in's
 * ProcessKiller serves as a real control: its InitialControl writes the ControlConfig.xml that
 * ControlManager then reads, edits and reloads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using HelperControl;
using KillApp;
using Xunit;

namespace Ontrol.Tests
{
    public class ControlManagerTests : IDisposable
    {
        readonly string root = Path.Combine(Path.GetTempPath(), "ControlManagerTests-" + Guid.NewGuid());

        public ControlManagerTests()
        {
            ControlManager.ControlFolder = Path.Combine(root, "Controls");
            Directory.CreateDirectory(ControlManager.ControlFolder);
            ControlManager.ControlNames.Clear();
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        /// <summary>
        /// Builds a source folder named KillApp that holds a data subfolder with one file and a
        /// copy of the given file. AddControl takes the control's name from this folder's name.
        /// </summary>
        string PluginSource(string file)
        {
            string source = Path.Combine(root, "source", "KillApp");
            Directory.CreateDirectory(Path.Combine(source, "data"));
            File.WriteAllText(Path.Combine(source, "data", "note.txt"), "kept");
            File.Copy(file, Path.Combine(source, Path.GetFileName(file)));
            return source;
        }

        /// <summary>
        /// Registers KillApp both ways ControlManager finds it: as a folder under ControlFolder and
        /// as an entry in ControlNames. InitialControl then writes the plug-in's config into that
        /// folder.
        /// </summary>
        ProcessKiller InitialKillApp()
        {
            string folder = Path.Combine(ControlManager.ControlFolder, "KillApp");
            Directory.CreateDirectory(folder);
            ControlManager.ControlNames.Add("KillApp");
            ProcessKiller killer = new ProcessKiller();
            killer.InitialControl(folder);
            return killer;
        }

        [Fact]
        public void ReadsAPluginsConfigNamesArgumentAndInfo()
        {
            InitialKillApp();

            // GetControlsConfigsName loads the configs of the named control, and
            // GetConfigArgument(0) indexes into that loaded list. Call it first.
            Assert.Equal(new List<string> { "AppLauncher" }, ControlManager.GetControlsConfigsName("KillApp"));
            Assert.Equal("{[processName][LauncherName]}{[processName2][LauncherName2]}", ControlManager.GetConfigArgument(0));
            Assert.Equal("Sample Author", ControlManager.GetControlsInfo("KillApp", ControlManager.controlInfo.author));
            Assert.Equal("v1.1", ControlManager.GetControlsInfo("KillApp", ControlManager.controlInfo.version));

            // A control folder with no ControlConfig.xml gives null from both the config reader
            // and the info reader.
            Directory.CreateDirectory(Path.Combine(ControlManager.ControlFolder, "Empty"));
            Assert.Null(ControlManager.GetControlsConfigsName("Empty"));
            Assert.Null(ControlManager.GetControlsInfo("Empty", ControlManager.controlInfo.description));
        }

        [Fact]
        public void SavedArgumentIsReloadedByThePlugin()
        {
            ProcessKiller killer = InitialKillApp();
            // Loads the configs before the edit, so EditConfigArgument's index 0 refers to the
            // AppLauncher config.
            ControlManager.GetControlsConfigsName("KillApp");

            ControlManager.EditConfigArgument("KillApp", 0, "{[game][launcher]}");
            killer.ChangeArgument();

            Assert.Equal(new Dictionary<string, string> { { "game", "launcher" } }, KillAppTests.Launchers(killer));
            // Reloads from the file before reading the argument back, so the assertion checks what
            // was saved.
            ControlManager.GetControlsConfigsName("KillApp");
            Assert.Equal("{[game][launcher]}", ControlManager.GetConfigArgument(0));
        }

        [Fact]
        public void AddControlTakesOnlyAFolderWithBothLibraries()
        {
            // The folder holds only the KillApp assembly, so AddControl returns false and creates
            // nothing. The name is still set from the folder name.
            string source = PluginSource(typeof(ProcessKiller).Assembly.Location);
            string name;

            Assert.False(ControlManager.AddControl(source, out name));
            Assert.Equal("KillApp", name);
            Assert.False(Directory.Exists(Path.Combine(ControlManager.ControlFolder, "KillApp")));

            File.Copy(typeof(IControl).Assembly.Location, Path.Combine(source, "IControl.dll"));
            // With IControl.dll present, the copy succeeds. KillApp's assembly lands as
            // OnControl.dll whatever its file name was, and subfolders come along.
            Assert.True(ControlManager.AddControl(source, out name));
            Assert.Equal("KillApp", name);
            Assert.True(File.Exists(Path.Combine(ControlManager.ControlFolder, "KillApp", "OnControl.dll")));
            Assert.True(File.Exists(Path.Combine(ControlManager.ControlFolder, "KillApp", "IControl.dll")));
            Assert.Equal("kept", File.ReadAllText(Path.Combine(ControlManager.ControlFolder, "KillApp", "data", "note.txt")));
        }

        [Fact]
        public void RemoveControlDeletesTheFolderAtTheIndex()
        {
            Directory.CreateDirectory(Path.Combine(ControlManager.ControlFolder, "A"));
            Directory.CreateDirectory(Path.Combine(ControlManager.ControlFolder, "B"));
            // Names are added in the order GetDirectories returns them, so the assertions go
            // through ControlNames rather than assuming "B" is at index 1.
            foreach (string folder in Directory.GetDirectories(ControlManager.ControlFolder))
            {
                ControlManager.ControlNames.Add(Path.GetFileName(folder));
            }

            Assert.True(ControlManager.RemoveControl(1));
            // RemoveControl deletes the folder but leaves the name in ControlNames, so index 1 can
            // still be read.
            Assert.False(Directory.Exists(Path.Combine(ControlManager.ControlFolder, ControlManager.ControlNames[1])));
            Assert.True(Directory.Exists(Path.Combine(ControlManager.ControlFolder, ControlManager.ControlNames[0])));

            // A second removal at the same index returns false because the folder is gone. Index 2
            // is past the two names and throws.
            Assert.False(ControlManager.RemoveControl(1));
            Assert.Throws<ArgumentOutOfRangeException>(() => ControlManager.RemoveControl(2));
        }

        [Fact]
        public void UnFocusProcessNameMatchesTheLowercasedNames()
        {
            // Matching is against lowercased names: "idle" and "explorer" match, "notepad" does
            // not.
            Assert.True(ControlManager.UnFocusProcessName("Idle".ToLower()));
            Assert.True(ControlManager.UnFocusProcessName("explorer".ToLower()));
            Assert.False(ControlManager.UnFocusProcessName("notepad"));
        }
    }
}
