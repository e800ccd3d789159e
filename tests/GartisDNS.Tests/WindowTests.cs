/*
 * Opens the real main window on the ten test sets and reads and sets its private fields by name
 * through reflection. It checks that switching sets fills the controls and that OK writes the
 * edits to the settings file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using GalreRex;
using GDS.Web;
using Xunit;

namespace GartisDNS.Tests
{
    public class WindowTests : IDisposable
    {
        public void Dispose()
        {
            File.Delete(cGratisDNSFunctions.SettingsFile);
        }

        /// <summary>
        /// Works for any private field, whether a control or a plain value like _changed; the name
        /// must match a field in frmMain, or GetField returns null and the call throws.
        /// </summary>
        private static T Control<T>(frmMain form, string name)
        {
            return (T) typeof(frmMain).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        [Fact]
        public void WindowShowsSetsAndOkSavesEdits()
        {
            string error = "";
            cGratisDNSFunctions.SaveSettings(SettingsTests.TenSets(), ref error);

            frmMain form = new frmMain();
            // Button.PerformClick raises Click only when the button can be selected, which needs
            // the form to be shown.
            form.Show();
            Assert.Equal("user0", Control<TextBox>(form, "txtUsername").Text);
            Assert.Equal("h0.example.dk", Control<TextBox>(form, "txtHost").Text);
            Assert.True(Control<CheckBox>(form, "chkEnabled").Checked);

            Control<ComboBox>(form, "cmbSet").SelectedIndex = 1;
            Assert.Equal("user1", Control<TextBox>(form, "txtUsername").Text);
            // Set 1 has Interval 15 + 1 = 16; NumericUpDown.Value is a decimal.
            Assert.Equal(16m, Control<NumericUpDown>(form, "udInterval").Value);
            // An interval edit alone marks the form changed, so closing through the frame asks.
            Control<NumericUpDown>(form, "udInterval").Value = 30;
            Assert.True(Control<bool>(form, "_changed"));

            Control<TextBox>(form, "txtUsername").Text = "edited";
            Control<Button>(form, "cmdOK").PerformClick();

            List<GDSDDNSValues> loaded = null;
            Assert.True(cGratisDNSFunctions.LoadSettings(ref loaded, false, ref error));
            Assert.Equal("edited", loaded[1].Username);
            Assert.Equal(30, loaded[1].Interval);
            // Set 0, which was not edited, is saved unchanged.
            Assert.Equal("user0", loaded[0].Username);
        }
    }
}
