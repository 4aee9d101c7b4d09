/*
 * Shows a confirmation dialog before a download and lets the user switch it off permanently
 * through a registry setting. When that setting is already on, the form closes itself during Load
 * with an OK result, so the caller sees the same result as a click on Download. Toggling the
 * checkbox writes its state straight to the registry, before either button is pressed.
 */
using System;
using System.Windows.Forms;
using NLog;
using BellaTro.Ribbon.Settings;

namespace BellaTro.Ribbon.Reports
{
    public partial class WarningForm : Form
    {
        private static readonly Logger MyLogger = LogManager.GetCurrentClassLogger();

        public WarningForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Checks the registry setting. If set, closes this form.
        /// </summary>
        private void CheckForSuppressWarningsSetting()
        {
            using (var settings = new RibbonRegistrySettings())
            {
                if (!settings.SuppressWarningForm) { return; }
            }

            MyLogger.Trace("WarningForm disabled via registry.");
            DialogResult = DialogResult.OK;
            Close();
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Write to the registry, that this window should not be shown again!
        /// </summary>
        private void SuppressThisMessageCheckBox_Click(object sender, EventArgs e)
        {
            using (var settings = new RibbonRegistrySettings())
            {
                settings.SuppressWarningForm = SuppressThisMessageCheckBox.Checked;
            }
        }

        private void WarningForm_Load(object sender, EventArgs e)
        {
            CheckForSuppressWarningsSetting();
        }
    }
}
