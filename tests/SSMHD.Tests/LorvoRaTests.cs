/*
 * Exercises LorvoRa's non-visual services and two of its dialogs. The non-visual tests cover
 * Timestamp packing checked against the protocol library's byte layout, translation from a
 * language file written to a temporary folder, registry values under a fresh key, and MultiAdjust
 * scaling at a set zoom. Tests that change shared state put it back or remove it in a finally
 * block: the registered language folder, the registry key, and BaseGlobals' zoom and DPI factors.
 * The dialog tests run on their own STA thread, answer the dialog from its own message loop, and
 * pass any exception back to the test thread for the asserts.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using LorvoRa;
using LorvoRa.Language;
using LorvoRa.Time;
using Obdelin.SS125Protocol;
using Xunit;

namespace SSMHD.Tests
{
    public class LorvoRaTests
    {
        [Fact]
        public void TimestampBytesRoundTripAndStringForms()
        {
            Timestamp ts = new Timestamp(1999, 1, 1, 17, 0, 0, 250);
            // Long holds the packed 8-byte value. Written out, it must equal the protocol
            // library's bytes for the same moment, milliseconds included.
            byte[] bytes = ByteFormat.LongToByteArray((ulong)ts.Long, 8);
            // The packed layout is the sensor's, as the sibling protocol library writes it.
            Assert.Equal(ByteFormat.DateTimeToByteArray(new DateTime(1999, 1, 1, 17, 0, 0, 250)), bytes);

            Timestamp back = new Timestamp(bytes);
            Assert.Equal(ts.Ticks, back.Ticks);
            Assert.Equal(ts.Long, back.Long);
            Assert.Equal(0, ts.CompareTimestamp(back));
            Assert.Equal("January 1, 1999", back.MonthDayYearString());
            Assert.Equal("17:00:00", back.TimeString(true, false));
            Assert.Equal("01/01/1999", back.MMDDYYYY('/'));

            // Sensor times are universal: (bytes, true) gives local time, ToUniversalTime undoes it.
            Timestamp local = new Timestamp(bytes, true);
            Assert.Equal(ts.Long, local.ToUniversalTime().Long);
        }

        [Fact]
        public void LanguageStrBeforeAndAfterLoadingAFile()
        {
            string dir = Path.Combine(Path.GetTempPath(), "lorvora-lang-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            CALDAVIOBaseLanguage lang = new CALDAVIOBaseLanguage(true, typeof(LorvoRaTests).Assembly);
            string oldPath = lang.GetTranslationLanguageFilesPath();
            try
            {
                Assert.Equal("Yes", lang.STR("Yes"));
                // The file's first line is the English name and its second line is the language's
                // own name. Each later line is an English string, a tab, and its translation, with
                // \n in the file standing for a line break on both sides.
                File.WriteAllText(Path.Combine(dir, "test.lang"), "Testish\nTestique\nYes\t[Yes]\nLine\\none\t[Two\\nlines]\n");
                lang.RegisterTranslationLanguageFilesPath(dir);
                // LanguageNames lists English first, then the own name read from the file in the
                // registered folder.
                Assert.Equal(new object[] { "English", "Testique" }, lang.LanguageNames.ToArray());
                Assert.Equal("Testique", lang.GetForeignName("Testish"));
                Assert.Equal("Testish", lang.GetEnglishName("Testique"));

                lang.LoadLanguage("Testique");
                Assert.Equal("[Yes]", lang.STR("Yes"));
                Assert.Equal("[Two\nlines]", lang.STR("Line\none"));
                // A string with no entry in the file comes back unchanged.
                Assert.Equal("About ", lang.STR("About "));

                lang.LoadLanguage("Revert");
                // Revert looks strings up in the other direction, turning a translation back into
                // its English text.
                Assert.Equal("Yes", lang.STR("[Yes]"));

                lang.LoadLanguage("English");
                Assert.Equal("Yes", lang.STR("Yes"));
            }
            finally
            {
                // The earlier folder is registered again before the temporary one is deleted.
                lang.RegisterTranslationLanguageFilesPath(oldPath);
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void RegistryMissingValues()
        {
            BaseRegistry reg = new BaseRegistry(true);
            string key = @"Software\OBDELIN\SSMHDTests\" + Guid.NewGuid().ToString("N");
            try
            {
                // A value that was never written reads as an empty string or as a zero or negative
                // int. Deleting it gives a nonzero result, while a successful delete returns 0.
                Assert.Equal("", reg.GetString(BaseRegistry.HKEY_CURRENT_USER, key, "Name"));
                Assert.True(reg.GetInt(0x80000001, key, "Zoom") <= 0);
                Assert.NotEqual(0, reg.DeleteValue(BaseRegistry.HKEY_CURRENT_USER, key, "Zoom"));

                // The KeyTypes.CurrentUser value and a path with a trailing backslash reach the
                // same value that the HKEY_CURRENT_USER read below finds.
                reg.SetInt((uint)BaseRegistry.KeyTypes.CurrentUser, key + @"\", "Zoom", 3);
                Assert.Equal(3, reg.GetInt(BaseRegistry.HKEY_CURRENT_USER, key, "Zoom"));
                Assert.Equal(0, reg.DeleteValue(BaseRegistry.HKEY_CURRENT_USER, key, "Zoom"));
                Assert.True(reg.GetInt(BaseRegistry.HKEY_CURRENT_USER, key, "Zoom") <= 0);
            }
            finally
            {
                reg.DeleteKey(BaseRegistry.HKEY_CURRENT_USER, key);
            }
        }

        [Fact]
        public void MultiAdjustAtZoomTwo()
        {
            double zoom = BaseGlobals.ZoomFactor, dpi = BaseGlobals.DpiFactor;
            try
            {
                BaseGlobals.ZoomFactor = 2;
                BaseGlobals.DpiFactor = 1;
                Point refPt = BaseGlobals.ReferencePt;
                Assert.Equal(424, 212.MultiAdjust());
                // A false last flag leaves the reference point out, so only the four values
                // double: 10, 20, 30, 40 become 20, 40, 60, 80.
                Assert.Equal(new Rectangle(20, 40, 60, 80), BaseGlobals.MultiAdjust(10, 20, 30, 40, true, true, false));
                // A true last flag adds the reference point to X and Y before doubling, while
                // width and height only double.
                Assert.Equal(new Rectangle((10 + refPt.X) * 2, (20 + refPt.Y) * 2, 60, 80),
                    new Rectangle(10, 20, 30, 40).MultiAdjust(true, true, true));
            }
            finally
            {
                BaseGlobals.ZoomFactor = zoom;
                BaseGlobals.DpiFactor = dpi;
            }
        }

        /// <summary>
        /// Searches the control tree depth-first for a visible Button with the given text and
        /// returns null when none matches.
        /// </summary>
        private static Button FindButton(Control parent, string text)
        {
            foreach (Control c in parent.Controls)
            {
                if (c is Button && c.Visible && c.Text == text)
                    return (Button)c;
                Button b = FindButton(c, text);
                if (b != null)
                    return b;
            }
            return null;
        }

        [Fact]
        public void MessageDlgYesNoAnsweredThroughItsButton()
        {
            DialogResult answer = DialogResult.None;
            bool result = false;
            Exception error = null;
            Thread t = new Thread(() =>
            {
                try
                {
                    MessageDlg dlg = new MessageDlg("Delete this address book?", 3, true, new Rectangle(0, 0, 240, 320));
                    // Calling BeginInvoke from Shown queues the click on the dialog's own message
                    // loop, so the click runs once ShowDialog is already waiting.
                    dlg.Shown += (s, e) => dlg.BeginInvoke(new Action(() => FindButton(dlg, "Yes").PerformClick()));
                    answer = dlg.ShowDialog();
                    result = dlg.Result;
                    dlg.Dispose();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            });
            // Windows Forms dialogs need a single-threaded apartment. The 30-second Join keeps a
            // dialog that never closes from hanging the run.
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            Assert.True(t.Join(30000), "the dialog did not close");
            Assert.Null(error);
            Assert.Equal(DialogResult.Yes, answer);
            Assert.True(result);
        }

        [Fact]
        public void ModalPopupBlocksUntilTheDialogCloses()
        {
            string log = "";
            Exception error = null;
            Thread t = new Thread(() =>
            {
                try
                {
                    Form none = null;
                    BaseForm form = new BaseForm(ref none, new Point(0, 0), false, false, false);
                    form.Shown += (s, e) => form.BeginInvoke(new Action(() =>
                    {
                        BaseDlgBox dlg = new BaseDlgBox { Width = 100, Height = 60 };
                        dlg.DlgBoxEventNotice += (o, r) => log += r + ";";
                        dlg.VisibleChanged += (o, a) => { if (dlg.Visible) dlg.BeginInvoke(new Action(dlg.Close)); };
                        // With true as the last argument, CreatePopup does not return until the
                        // dialog closes, which the VisibleChanged handler arranges as soon as the
                        // dialog shows. The expected log puts "close" before "returned" and then
                        // shows BaseFormPopup as null.
                        form.CreatePopup(dlg, "Test", true);
                        log += "returned;";
                        log += (form.BaseFormPopup == null) + ";";
                        form.Close();
                    }));
                    // Application.Run supplies the message loop that the Shown handler and the
                    // popup need, and form.Close inside the handler ends it.
                    Application.Run(form);
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            });
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            Assert.True(t.Join(30000), "the popup did not close");
            Assert.Null(error);
            Assert.Equal("close;returned;True;", log);
        }
    }
}
