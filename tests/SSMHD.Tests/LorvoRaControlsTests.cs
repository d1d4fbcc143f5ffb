/*
 * Drives the LorvoRa input controls without showing a window. Small subclasses expose the
 * protected mouse and key handlers, so a test can press a list row or type into an IncDecBox. Each
 * test then reads back the control's public state and the order of the events it raised. In an
 * IncDecBox pattern, the digits set each field's maximum and digit width, and the other characters
 * are kept as literal text.
 */
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using LorvoRa;
using Xunit;

namespace SSMHD.Tests
{
    /// <summary>
    /// The LorvoRa controls the connection and job windows rest on: the IncDecBox's fields and
    /// limits, the list view's selection and its inline editor, the button widening to its text.
    /// </summary>
    public class LorvoRaControlsTests
    {
        /// <summary>Raises the mouse and key handlers a real press or key would.</summary>
        private class TestListView : CALDAVIOBaseListView
        {
            public TestListView() { }
            public TestListView(int max, int column, bool negative) : base(max, column, negative) { }
            /// <summary>
            /// The row's y follows the list's layout: a 16-unit band scaled by MultiAdjust sits
            /// above row 0, each row is RowHeight tall, and the extra 2 pixels land inside the row
            /// rather than on its top edge. For example, with no scaling and a RowHeight of 16, row
            /// 1 gives 16 + 16 + 2 = 34.
            /// </summary>
            public void Press(int row)
            {
                int y = BaseGlobals.MultiAdjust(16, true, true) + row * RowHeight + 2;
                OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 5, y, 0));
            }
        }

        private class TestIncDecBox : IncDecBox
        {
            public TestIncDecBox(string pattern) : base(pattern) { }
            /// <summary>
            /// Each character goes to OnKeyPress the way a real key would, so "25\r" types two
            /// digits and then Enter.
            /// </summary>
            public void Type(string keys)
            {
                foreach (char c in keys)
                    OnKeyPress(new KeyPressEventArgs(c));
            }
        }

        [Fact]
        public void IncDecBoxPatternGivesFieldsWidthsAndLimits()
        {
            IncDecBox id = new IncDecBox("255/65535 ");
            // A new box shows each field as zeros at its digit width, three digits for 255 and
            // five for 65535, with the pattern's '/' and trailing space kept.
            Assert.Equal("000/00000 ", id.InputString);
            id.InputString = "12/345";
            Assert.Equal(new[] { 12, 345 }, id.FieldValues);
            // Short input is zero-padded to each field's width, so 12 becomes 012 and 345 becomes
            // 00345.
            Assert.Equal("012/00345 ", id.InputString);
            // Values above a field's maximum are held at it.
            id.InputString = "300/70000";
            Assert.Equal(new[] { 255, 65535 }, id.FieldValues);
            Assert.Equal(new[] { "255", "65535" }, id.FieldStrings);

            // The date and time boxes get text with other literal text around the numbers.
            IncDecBox time = new IncDecBox(" 17:59:59 ");
            time.InputString = " 20:03:22 PM ";
            // Hour 20 is held at the pattern's 17, and the "PM" after the last field does not
            // survive into the rebuilt text.
            Assert.Equal(new[] { 17, 3, 22 }, time.FieldValues);
            Assert.Equal(" 17:03:22 ", time.InputString);

            // A minimum set by the caller holds too (the date boxes start months and days at 1).
            IncDecBox date = new IncDecBox("12/31/99 ");
            date.FieldMinValues = new double[] { 1.0, 1.0, 1.0 };
            date.InputString = "00/15/24";
            // Month 00 rises to the caller's minimum of 1, while 15 and 24 are inside their limits
            // of 31 and 99.
            Assert.Equal(new[] { 1, 15, 24 }, date.FieldValues);
        }

        [Fact]
        public void IncDecBoxStopsAtItsLimitsUnlessTheFieldWraps()
        {
            IncDecBox box = new IncDecBox("999");
            box.FieldMinValues[0] = 10;
            box.InputString = "999";
            List<string> events = new List<string>();
            box.Incremented += (f, v, fv) => events.Add("inc " + v);
            box.Decremented += (f, v, fv) => events.Add("dec " + v);
            box.IncDecBoxChanged += (f, v, fv) => events.Add("changed " + v);

            // At 999, a field that does not wrap refuses the step: Increment returns false, the
            // value stays, and no event fires.
            Assert.False(box.Increment(0));
            Assert.Equal(999, box.FieldValues[0]);
            Assert.Empty(events);

            box.WrapFields[0] = true;
            Assert.True(box.Increment(0));
            // With wrapping on, stepping past 999 goes to the field's minimum of 10, not 0, and
            // stepping down from 10 wraps back to 999.
            Assert.Equal("010", box.InputString);
            Assert.True(box.Decrement(0));
            Assert.Equal(999, box.FieldValues[0]);
            // Each step raises its own event first and IncDecBoxChanged after it, and both carry
            // the new value.
            Assert.Equal(new[] { "inc 10", "changed 10", "dec 999", "changed 999" }, events);
        }

        [Fact]
        public void IncDecBoxDecimalsStepAndTypedValuesAreHeldInLimits()
        {
            TestIncDecBox size = new TestIncDecBox("20 feet ");
            // One decimal place makes the field step by 0.1, while the pattern's 20 still gives
            // two integer digits, so 5.5 shows as 05.5.
            size.PrecisionFields = new int[] { 1 };
            size.FieldMinValues[0] = 1;
            size.InputString = "5.5";
            Assert.Equal("05.5 feet ", size.InputString);
            Assert.True(size.Increment(0));
            Assert.Equal(5.6, size.FieldFloatValues[0], 6);

            double changed = -1;
            size.IncDecBoxChanged += (f, v, fv) => changed = fv;
            // Typing 25 and then Enter commits a value above the maximum of 20. It is held at 20,
            // and the changed event reports 20, not 25.
            size.Type("25\r");
            Assert.Equal(20.0, size.FieldFloatValues[0], 6);
            Assert.Equal(20.0, changed, 6);
        }

        [Fact]
        public void ListViewSelectsByPressAndKeepsSelectionOnRemove()
        {
            TestListView view = new TestListView();
            view.Bounds = new Rectangle(0, 0, 200, 200);
            view.AddColumn(new CALDAVIOBaseListView.ColumnStruct("ID") { _width = 60 });
            view.AddColumn(new CALDAVIOBaseListView.ColumnStruct("Description") { _width = 100 });
            view.AddRow(new[] { "1", "north" });
            view.AddRow(new[] { "2", "south" });
            view.AddRow(new[] { "3", "east" });
            List<string> events = new List<string>();
            view.RowSelectedChange += (s, c, r, d, b) => events.Add("change " + r + " " + (d == null ? "-" : d[1]));
            view.SelectedRowClick += (s, c, r, d, b) => events.Add("again " + r);
            view.DownClick += (s, c, r, d, b) => events.Add("down " + r + " sel " + view.RowSelected);

            view.Press(1);
            view.Press(1);
            // The first press raises RowSelectedChange with the row's data, then DownClick, by
            // which time RowSelected is already 1. Pressing the selected row again raises
            // SelectedRowClick in place of a change.
            Assert.Equal(new[] { "change 1 south", "down 1 sel 1", "again 1", "down 1 sel 1" }, events);
            Assert.Equal("south", view.GetRow(view.RowSelected)[1]);

            // Removing a row above the selection keeps the same row selected; removing it clears it.
            view.RemoveRow(0);
            // The selection index follows its row, so "south" moves from index 1 to index 0.
            Assert.Equal(0, view.RowSelected);
            Assert.Equal("south", view.Columns[1]._strings[view.RowSelected]);
            view.RemoveRow(0);
            Assert.Equal(-1, view.RowSelected);
            Assert.Equal(1, view.NumRows);

            // A press below the last row deselects and reports the empty space's row.
            view.RowSelected = 0;
            events.Clear();
            view.Press(3);
            // Row 3 is past the single remaining row. The press clears the selection, and
            // DownClick still reports 3, the row worked out from the press position.
            Assert.Equal(-1, view.RowSelected);
            Assert.Equal("down 3 sel -1", events[events.Count - 1]);
        }

        [Fact]
        public void ListViewEditorReturnsTheCellValueWithItsSignAndDecimals()
        {
            // With a max of 119 and negatives allowed, the editor keeps -40 with its sign, keeps
            // 12.5 with its decimals, and holds 500 at 119.
            TestListView view = new TestListView(119, 2, true);
            view.AddColumn(new CALDAVIOBaseListView.ColumnStruct("") { _width = 21 });
            view.AddColumn(new CALDAVIOBaseListView.ColumnStruct("Speed") { _width = 76 });
            view.AddRow(new[] { "1", "-40" });
            view.AddRow(new[] { "2", "12.5" });
            view.AddRow(new[] { "3", "500" });
            view.UpdateInputControl(0);
            Assert.Equal(-40.0, view.GetInputControlValue(), 6);
            view.UpdateInputControl(1);
            Assert.Equal(12.5, view.GetInputControlValue(), 6);
            view.UpdateInputControl(2);
            Assert.Equal(119.0, view.GetInputControlValue(), 6);
        }

        [Fact]
        public void ButtonWidensToItsTextUpToMaxWidthInItsDirection()
        {
            Font font = new Font("Tahoma", 8f, FontStyle.Bold);
            string text = "Restore Factory Setup Now";
            // The needed width is the measured text width plus 8 units of padding scaled by
            // MultiAdjust.
            int needed = TextRenderer.MeasureText(text, font).Width + BaseGlobals.MultiAdjust(8, true, true);

            CALDAVIOBaseButton right = new CALDAVIOBaseButton();
            right.MaxWidth = needed + 100;
            right.GrowDirection = CALDAVIOBaseButton.Grow.Right;
            right.Font = font;
            right.Text = text;
            right.Bounds = new Rectangle(100, 10, 40, 18);
            Assert.Equal(new Rectangle(100, 10, needed, 18), right.Bounds);

            CALDAVIOBaseButton left = new CALDAVIOBaseButton();
            left.MaxWidth = 60;
            left.GrowDirection = CALDAVIOBaseButton.Grow.Left;
            left.Font = font;
            left.Text = text;
            left.Bounds = new Rectangle(100, 10, 40, 18);
            // Growing left caps the width at the MaxWidth of 60 and moves X back by the 20 added
            // pixels, from 100 to 80, so the right edge stays at 140.
            Assert.Equal(new Rectangle(80, 10, 60, 18), left.Bounds);

            // Without MaxWidth the button keeps the size it was given; short text keeps it too.
            CALDAVIOBaseButton fixedBtn = new CALDAVIOBaseButton();
            fixedBtn.Font = font;
            fixedBtn.Text = text;
            fixedBtn.Bounds = new Rectangle(0, 0, 40, 18);
            Assert.Equal(40, fixedBtn.Width);
            right.Text = "OK";
            // Short text returns the widened button to the 40-wide bounds it was given, not to the
            // width it had grown to.
            Assert.Equal(new Rectangle(100, 10, 40, 18), right.Bounds);
        }
    }
}
