/*
 * Checks state items that each keep values for the host's EXPERT variable, current view, UCS,
 * version or implied selection. GetAt reads the live value into the slot for a flag, such as
 * Recording or Playback, and SetAs writes a stored slot back to the drawing. A State groups items,
 * and a StatesStack holds States and tracks which items are suspended. The helpers set and print
 * the drawing's values so that each test can compare one string before and after.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.MacroRecorder;
using Xunit;

namespace AcMr.Tests
{
    public class StateTests : HostTest
    {
        /// <summary>
        /// Row-major 4x4 matrix that translates by 5 in X and 6 in Y.
        /// </summary>
        static readonly Matrix3d Moved = new Matrix3d(new double[] { 1, 0, 0, 5, 0, 1, 0, 6, 0, 0, 1, 0, 0, 0, 0, 1 });

        /// <summary>
        /// Changes only the center X and the height, which are the two view values that Current
        /// prints.
        /// </summary>
        void SetView(double x, double height)
        {
            ViewTableRecord view = Doc.Editor.GetCurrentView();
            view.CenterPoint = new Point2d(x, 0);
            view.Height = height;
            Doc.Editor.SetCurrentView(view);
        }

        /// <summary>
        /// Returns, for example, "1 3/8 True" for EXPERT 1, a view centered at X 3 with height 8,
        /// and a UCS equal to Moved.
        /// </summary>
        string Current()
        {
            ViewTableRecord view = Doc.Editor.GetCurrentView();
            return Application.GetSystemVariable("EXPERT") + " " + view.CenterPoint.X + "/" + view.Height + " " + Doc.Editor.CurrentUserCoordinateSystem.IsEqualTo(Moved);
        }

        [Fact]
        public void StateKeepsItsItemsWhileRecordingAndSetsThemAtPlaybackAndBack()
        {
            // The Recording slot holds EXPERT 1, view 3/8 and UCS Moved. The drawing is then
            // changed to 0, 0/10 and identity, which the Playback read stores, so SetAs can switch
            // between the two sets.
            State state = new State { new SysvarState("EXPERT"), new ViewState(), new UCSState() };
            Application.SetSystemVariable("EXPERT", 1);
            SetView(3, 8);
            Doc.Editor.CurrentUserCoordinateSystem = Moved;
            state.GetAt(StateFlag.Recording);
            Application.SetSystemVariable("EXPERT", 0);
            SetView(0, 10);
            Doc.Editor.CurrentUserCoordinateSystem = Matrix3d.Identity;
            new StatesStack().Push(state);

            state.GetAt(StateFlag.Playback);
            state.SetAs(StateFlag.Recording);
            Assert.Equal("1 3/8 True", Current());
            state.SetAs(StateFlag.Playback);
            Assert.Equal("0 0/10 False", Current());
        }

        [Fact]
        public void StateSetsOnlyItemsThatAreNotSuspended()
        {
            SysvarState expert = new SysvarState("EXPERT");
            State state = new State { expert, new ViewState() };
            Application.SetSystemVariable("EXPERT", 1);
            SetView(3, 8);
            state.GetAt(StateFlag.Recording);
            Application.SetSystemVariable("EXPERT", 0);
            SetView(0, 10);

            // With no stack, both items are set. The UCS is not part of this State, so it stays
            // identity and prints False.
            state.SetAs(StateFlag.Recording);
            Assert.Equal("1 3/8 False", Current());
            Application.SetSystemVariable("EXPERT", 0);
            SetView(0, 10);

            StatesStack stack = new StatesStack();
            stack.Push(state);
            // Suspension matches items by key regardless of case. Suspending twice is not counted,
            // because the single resume below turns EXPERT back on. Resuming UCSState, which was
            // never suspended, is also expected to be harmless.
            stack.SuspendState(new SysvarState("expert"), true);
            stack.SuspendState(new SysvarState("expert"), true);
            stack.SuspendState(new ExplicitStateDisabler(typeof(ViewState)), true);
            stack.SuspendState(new ExplicitStateDisabler(typeof(UCSState)), false);
            state.SetAs(StateFlag.Recording);
            Assert.Equal("0 0/10 False", Current());

            // A different object for the same item can resume it: a SysvarStateDisabler resumes
            // what a SysvarState suspended, and a plain ViewState resumes the type disabler.
            stack.SuspendState(new SysvarStateDisabler("expert"), false);
            stack.SuspendState(new ViewState(), false);
            state.SetAs(StateFlag.Recording);
            Assert.Equal("1 3/8 False", Current());

            // A suspension outlives an inner push and pop but is gone once the stack is emptied.
            // The third Pop, on an empty stack, must not throw.
            stack.SuspendState(expert, true);
            stack.Push(new State());
            stack.Pop();
            Assert.True(stack.IsSuspended(expert));
            stack.Pop();
            stack.Pop();
            Assert.False(stack.IsSuspended(expert));
        }

        [Fact]
        public void RestoringSetsOnlyTheFirstMatchingItem()
        {
            SysvarState first = new SysvarState("EXPERT"), second = new SysvarState("EXPERT");
            Application.SetSystemVariable("EXPERT", 1);
            first.GetAt(StateFlag.Recording);
            Application.SetSystemVariable("EXPERT", 2);
            second.GetAt(StateFlag.Recording);
            SetView(3, 8);
            // A ViewState built from a view stores that view as its Recording value, so 3/8 here
            // and 9/8 in the second item.
            ViewState near = new ViewState(new SerializableSlimView(Doc.Editor.GetCurrentView()));
            SetView(9, 8);
            State state = new State { first, second, near, new ViewState(new SerializableSlimView(Doc.Editor.GetCurrentView())) };
            SetView(0, 10);

            // Only the first match is set. EXPERT ends at 1 from first, not 2, and the view at 3/8
            // from near, not 9/8, even though the name is given in lower case.
            state.RestoreItem("expert", StateFlag.Recording);
            state.RestoreItem<ViewState>(StateFlag.Recording);

            Assert.Equal("1 3/8 False", Current());
        }

        [Fact]
        public void ViewIsNotSetWhileDraggingNorWithoutADrawing()
        {
            SetView(3, 8);
            ViewState view = new ViewState(new SerializableSlimView(Doc.Editor.GetCurrentView()));
            SetView(0, 10);

            // While the editor reports dragging, SetAs must leave the view at 0/10.
            Doc.Editor.IsDragging = true;
            view.SetAs(StateFlag.Recording);
            Assert.Equal("0 0/10 False", Current());

            // With the drawing closed, SetAs must not fail, and reading Playback leaves
            // OriginalValue null.
            Doc.CloseAndDiscard();
            view.SetAs(StateFlag.Recording);
            view.GetAt(StateFlag.Playback);
            Assert.Null(view.OriginalValue);
        }

        [Fact]
        public void UcsComesBackFromASavedState()
        {
            Doc.Editor.CurrentUserCoordinateSystem = Moved;
            UCSState ucs = new UCSState();
            ucs.GetAt(StateFlag.Recording);
            MemoryStream stream = new MemoryStream();
            // State and UCSState must survive a binary round trip with the Moved matrix intact, so
            // that SetAs can reapply it after identity is set.
            new BinaryFormatter().Serialize(stream, new State { ucs });
            stream.Position = 0;
            Doc.Editor.CurrentUserCoordinateSystem = Matrix3d.Identity;

            State loaded = (State)new BinaryFormatter().Deserialize(stream);
            new StatesStack().Push(loaded);
            loaded.SetAs(StateFlag.Recording);

            Assert.True(Doc.Editor.CurrentUserCoordinateSystem.IsEqualTo(Moved));
        }

        [Fact]
        public void VersionChangesOnlyWithTheMajorVersionAndIsOnlyRead()
        {
            Version host = Application.Version;
            VersionState version = new VersionState();
            // Before any read, no change is reported. Once Recording holds 18.1 and Playback
            // nothing, a change is reported.
            Assert.False(version.HasChanged(StateFlag.Recording, StateFlag.Playback));
            Assert.False(version.HasChanged(StateFlag.Playback, StateFlag.Playback));
            Application.Version = new Version(18, 1);
            version.GetAt(StateFlag.Recording);
            Assert.True(version.HasChanged(StateFlag.Recording, StateFlag.Playback));

            Application.Version = new Version(18, 2);
            // 18.1 against 18.2 shares major version 18, so no change. Current compares against
            // the live host value 19.0 without a read.
            version.GetAt(StateFlag.Playback);
            Assert.False(version.HasChanged(StateFlag.Recording, StateFlag.Playback));
            Application.Version = new Version(19, 0);
            Assert.True(version.HasChanged(StateFlag.Playback, StateFlag.Current));
            // SetAs must not write the version back, so the host keeps 19.0. The last line
            // restores the host version for other tests.
            version.SetAs(StateFlag.Recording);
            Assert.Equal(new Version(19, 0), Application.Version);
            Application.Version = host;
        }

        [Fact]
        public void ImpliedSelectionIsReadFromTheDrawing()
        {
            ImpliedSelectionSetState implied = new ImpliedSelectionSetState();
            implied.GetAt(StateFlag.Playback);
            Doc.Editor.SetImpliedSelection(new[] { new DBText().ObjectId });

            // The Recording read is expected to fill OverrideValue with the one selected id and
            // leave OriginalValue null.
            implied.GetAt(StateFlag.Recording);

            Assert.Null(implied.OriginalValue);
            Assert.Equal(1, implied.OverrideValue.Count);
        }
    }
}
