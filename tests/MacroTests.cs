/*
 * Tests of saved macros: the manager that names, checks, finds and registers macros as commands,
 * and MacroProxy, which loads, saves, renames, deletes and plays one macro file. SavedMacro builds
 * a macro from given steps, saves it as a new file in the test folder and hands the proxy to the
 * manager. Failures show as task dialogs; Shown reads the last one as "Id: Error" and clears it.
 * ProbeNode.Log is pointed at a list to watch playback and is reset in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.MacroRecorder;
using Autodesk.Windows;
using Microsoft.Win32;
using Xunit;

namespace AcMr.Tests
{
    public class MacroTests : HostTest
    {
        /// <summary>A macro made as after a recording, saved under the given name.</summary>
        MacroProxy SavedMacro(string name, params INode[] steps)
        {
            MacroNode macro = new MacroNode();
            foreach (INode step in steps)
                macro.AddChild(step);
            MacroProxy proxy = new MacroProxy(macro, false);
            proxy.PathName = MacroFile(name);
            Assert.True(proxy.Save(SaveMacroFlag.Create));
            Macros.ReAddProxy(proxy);
            return proxy;
        }

        static string Shown()
        {
            TaskDialog shown = TaskDialog.LastShown;
            TaskDialog.LastShown = null;
            if (shown == null)
                return null;
            string error;
            // When the dialog has no "Error" argument the text stays null and joins as empty,
            // giving for example "FileNameAlreadyExists: ".
            shown.Arguments.TryGetValue("Error", out error);
            return shown.Id + ": " + error;
        }

        [Fact]
        public void TypingAMacrosNamePlaysIt()
        {
            // The restart makes the manager find the macro by reading the folder; the lookup
            // ignores case, and an unplayed macro is eCreated.
            SavedMacro("Draw", new ProbeNode("a", InvokeStatus.OK), new ProbeNode("b", InvokeStatus.OK));
            Restart();
            MacroProxy proxy = Macros["draw"];
            Assert.Equal(MacroProxy.StatusFlag.eCreated, proxy.Status);
            List<string> log = new List<string>();
            // Each log line records the step, the proxy status and whether the drawing's playback
            // macro is this proxy's macro.
            ProbeNode.Log = step => log.Add(step + " " + proxy.Status + " " + (Data(Doc).PlaybackMacro == proxy.Macro));

            Assert.True(Utils.ExecuteCommand("DRAW"));

            // Every step ran pre and run while the proxy was in playback; afterwards the playback
            // macro is cleared, the proxy is eLoaded and the completion message is the
            // second-to-last line.
            Assert.Equal(new[] { "pre a ePlayback True", "run a ePlayback True", "pre b ePlayback True", "run b ePlayback True" }, log);
            Assert.Null(Data(Doc).PlaybackMacro);
            Assert.Equal(MacroProxy.StatusFlag.eLoaded, proxy.Status);
            Assert.Equal("Macro playback complete.", Lines[Lines.Length - 2]);
        }

        [Fact]
        public void HarvestedMacroWhoseFileBecameUnreadableShowsTheErrorAndPlaysNothing()
        {
            SavedMacro("Broken", new ProbeNode("a", InvokeStatus.OK));
            Restart();
            // The file is overwritten after the manager found it, so the load at play time fails,
            // shows the unreadable error and runs no step.
            File.WriteAllText(MacroFile("Broken"), "not a macro");
            List<string> log = new List<string>();
            ProbeNode.Log = log.Add;

            Utils.ExecuteCommand("Broken");

            Assert.Empty(log);
            Assert.Equal("Error: The macro file cannot be read.", Shown());
        }

        [Fact]
        public void ManagerNamesAndChecksMacros()
        {
            Assert.Equal(Path.Combine(MacroFolder, "A" + MacroManager.MacroFileExt), MacroManager.GetDefaultSavePath("A"));
            // The default name is the first free MacroN: Macro1 at first, Macro2 once Macro1 is
            // saved; HasMacro ignores case.
            Assert.Equal("Macro1", Macros.GenerateDefaultMacroName());
            SavedMacro("Macro1");
            Assert.Equal("Macro2", Macros.GenerateDefaultMacroName());
            Assert.True(Macros.HasMacro("MACRO1"));

            // An empty name and a space both count as invalid characters, 32 letters are too long,
            // and letters, digits, _ and - pass.
            Assert.Equal(MacroNameStatus.InvalidCharacters, Macros.ValidateMacroName(""));
            Assert.Equal(MacroNameStatus.InvalidCharacters, Macros.ValidateMacroName("a b"));
            Assert.Equal(MacroNameStatus.NameTooLong, Macros.ValidateMacroName(new string('a', 32)));
            Assert.Equal(MacroNameStatus.OK, Macros.ValidateMacroName("Draw_2-b"));
        }

        [Fact]
        public void TerminateWritesEachMacroUnderTheCommandKeyAndADisposedMacroIsNoCommand()
        {
            // Starts without the command key; registering the macro as a command and adding its
            // registry command write nothing until Terminate, which stores the name under its own
            // value name.
            Registry.CurrentUser.DeleteSubKeyTree(MacroManager.CommandKey, false);
            MacroProxy proxy = SavedMacro("Kept");
            MacroManager.RegisterMacroAsCommand("Kept");
            proxy.AddRegCommand();
            Assert.Null(Registry.CurrentUser.OpenSubKey(MacroManager.CommandKey));

            Plugin.Terminate();
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(MacroManager.CommandKey))
                Assert.Equal("Kept", key.GetValue("Kept"));
            // RemoveRegCommand deletes the value at once, but the command still runs until the
            // proxy is disposed.
            proxy.RemoveRegCommand();
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(MacroManager.CommandKey))
                Assert.Null(key.GetValue("Kept"));

            Assert.True(Utils.ExecuteCommand("Kept"));
            proxy.Dispose();
            Assert.False(Utils.ExecuteCommand("Kept"));
        }

        /// <summary>A step that is not marked serializable, so writing it fails.</summary>
        class UnsavableNode : ProbeNode
        {
            public UnsavableNode() : base("x", InvokeStatus.OK) { }
        }

        [Fact]
        public void SavingRefusesAnExistingFileAMissingFolderAReadOnlyFileAndAStepThatCannotBeWritten()
        {
            // A second Create save over the existing file is refused with a FileNameAlreadyExists
            // dialog carrying no error text.
            MacroProxy proxy = SavedMacro("Taken");
            Assert.False(proxy.Save(SaveMacroFlag.Create));
            Assert.Equal("FileNameAlreadyExists: ", Shown());

            string missing = Path.Combine(MacroFolder, "none", "M" + MacroManager.MacroFileExt);
            // In a missing folder a Create save gives a "Cannot save" error and leaves ReadOnly
            // false, while an Edit save gives a "The file" error and marks the proxy read-only.
            Assert.False(proxy.SaveToFile(missing, SaveMacroFlag.Create));
            Assert.StartsWith("Error: Cannot save", Shown());
            Assert.False(proxy.ReadOnly);
            Assert.False(proxy.SaveToFile(missing, SaveMacroFlag.Edit));
            Assert.StartsWith("Error: The file", Shown());
            Assert.True(proxy.ReadOnly);

            MacroProxy locked = SavedMacro("Locked");
            // A read-only file refuses an Edit save with the kept-in-memory message and marks the
            // proxy read-only; after the attribute is cleared the save still fails, now without a
            // dialog.
            File.SetAttributes(locked.PathName, FileAttributes.ReadOnly);
            Assert.False(locked.Save(SaveMacroFlag.Edit));
            Assert.Equal("Error: " + string.Format("The file \"{0}\" cannot be changed. The changes are kept in memory only.", locked.PathName), Shown());
            Assert.True(locked.ReadOnly);
            File.SetAttributes(locked.PathName, FileAttributes.Normal);
            Assert.False(locked.Save(SaveMacroFlag.Edit));
            Assert.Null(Shown());

            // A step that cannot be serialized fails the save, leaves no file behind and leaves
            // ReadOnly false.
            MacroProxy half = new MacroProxy(new MacroNode(), false);
            half.Macro.AddChild(new UnsavableNode());
            half.PathName = MacroFile("Half");
            Assert.False(half.Save(SaveMacroFlag.Create));
            Assert.False(File.Exists(half.PathName));
            Assert.False(half.ReadOnly);
        }

        [Fact]
        public void LoadingAMissingFileFailsWithTheUnreadableError()
        {
            // A proxy for a file that does not exist fails to load, keeps no macro and shows the
            // unreadable error.
            MacroProxy proxy = new MacroProxy(new FileInfo(MacroFile("Gone")));

            Assert.False(proxy.Load());

            Assert.Null(proxy.Macro);
            Assert.Equal("Error: The macro file cannot be read.", Shown());
        }

        [Fact]
        public void RenamingMovesTheMacroAndItsCommandToTheNewName()
        {
            MacroProxy proxy = SavedMacro("Old", new ProbeNode("a", InvokeStatus.OK));
            MacroManager.RegisterMacroAsCommand("Old");
            List<string> events = new List<string>();
            Macros.MacroCollectionModified += (s, e) => events.Add(e.Id + " " + e.Proxy.Name);

            // A name differing only in case is ignored and raises no event; a name with a space
            // throws.
            proxy.Name = "OLD";
            Assert.Equal("Old", proxy.Name);
            Assert.Throws<ArgumentException>(() => proxy.Name = "no good");
            // The rename moves the file, the manager entry and the command to the new name and
            // raises a single Refresh event under that name.
            proxy.Name = "New";

            Assert.False(File.Exists(MacroFile("Old")));
            Assert.False(Macros.HasMacro("Old"));
            Assert.Same(proxy, Macros["New"]);
            Assert.Equal(new[] { "Refresh New" }, events);
            Assert.False(Utils.ExecuteCommand("Old"));
            Assert.True(Utils.ExecuteCommand("New"));
        }

        [Fact]
        public void ProxyNameCheckLooksAtTheFolderAndAtOtherFiles()
        {
            MacroProxy proxy = SavedMacro("Mine");
            File.WriteAllText(MacroFile("Other"), "");
            File.SetAttributes(MacroFile("Other"), FileAttributes.ReadOnly);
            MacroProxy lost = new MacroProxy(new FileInfo(Path.Combine(MacroFolder, "none", "Lost" + MacroManager.MacroFileExt)));

            // Its own name in any case and a free name pass; a read-only existing file or a path
            // in a missing folder gives OSFileNotAccessible, and a slash is invalid.
            Assert.Equal(MacroNameStatus.OK, proxy.ValidateMacroName("mine"));
            Assert.Equal(MacroNameStatus.OK, proxy.ValidateMacroName("Free"));
            Assert.Equal(MacroNameStatus.OSFileNotAccessible, proxy.ValidateMacroName("Other"));
            Assert.Equal(MacroNameStatus.OSFileNotAccessible, lost.ValidateMacroName("Lost"));
            Assert.Equal(MacroNameStatus.InvalidCharacters, proxy.ValidateMacroName("a/b"));
        }

        [Fact]
        public void DeletingRemovesTheFileUnlessItIsReadOnly()
        {
            MacroProxy recycled = SavedMacro("One");
            MacroProxy deleted = SavedMacro("Two");
            MacroProxy locked = SavedMacro("Three");
            File.SetAttributes(locked.PathName, FileAttributes.ReadOnly);

            // Delete removes the file with either argument, but a read-only file stays, the proxy
            // turns read-only and an error shows.
            recycled.Delete(true);
            deleted.Delete(false);
            locked.Delete(false);

            Assert.False(File.Exists(recycled.PathName));
            Assert.False(File.Exists(deleted.PathName));
            Assert.True(File.Exists(locked.PathName));
            Assert.True(locked.ReadOnly);
            Assert.StartsWith("Error: The file", Shown());
        }

        [Fact]
        public void PlaybackNestsAndARecordingMacroIsNotPlayed()
        {
            MacroProxy proxy = SavedMacro("Nested");
            // Playback nests: two starts need two stops before the status returns to eLoaded.
            proxy.StartPlayback();
            proxy.StartPlayback();
            proxy.StopPlayback();
            Assert.Equal(MacroProxy.StatusFlag.ePlayback, proxy.Status);
            proxy.StopPlayback();
            Assert.Equal(MacroProxy.StatusFlag.eLoaded, proxy.Status);

            // A proxy made as recording stays eRecording when asked to play.
            MacroProxy recording = new MacroProxy(new MacroNode(), true);
            recording.StartPlayback();
            Assert.Equal(MacroProxy.StatusFlag.eRecording, recording.Status);
        }

        [Fact]
        public void ASetMacroIsAFullCopy()
        {
            MacroProxy proxy = SavedMacro("Copy");
            MacroNode macro = new MacroNode();
            macro.AddChild(new ProbeNode("a", InvokeStatus.OK));

            // The setter stores a copy: a different instance holding the same single ProbeNode
            // step.
            proxy.Macro = macro;

            Assert.NotSame(macro, proxy.Macro);
            Assert.IsType<ProbeNode>(Assert.Single(proxy.Macro.Children));
        }

        public override void Dispose()
        {
            // Resets the static log so later tests do not write into this test's list.
            ProbeNode.Log = delegate { };
            base.Dispose();
        }
    }
}
