/*
 * An Excel task pane that hosts a BrowserWrapper, created on first use and reused across calls.
 * LoadUrl tries up to three times, replacing the wrapper after each failure; if every attempt
 * fails it shows a warning and hides the pane. Display sets a flag around Show so the before-show
 * handler lets the pane open, and any other show is hidden at once.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using AddinExpress.XL;
using NLog;

namespace BellaTro.Ribbon.BrowserWindow
{
	public class BrowserTaskPane : ADXExcelTaskPane
	{
		private static readonly Logger MyLogger = LogManager.GetCurrentClassLogger();

		private static readonly int VerticalScrollbarWidthPixels = 15;

		private BrowserWrapper _browserWrapper;

		private bool _showManually;

		private Button CloseButton;

		private IContainer components = null;

		public BrowserTaskPane()
		{
			InitializeComponent();
			// The button is anchored to the right, so it keeps this offset when the pane resizes.
			// With the designer width of 2000, its left edge is 2000 - 40 - 15 = 1945, which
			// leaves room for a vertical scrollbar.
			CloseButton.Left = base.ClientSize.Width - CloseButton.Width -
			                   VerticalScrollbarWidthPixels;
		}

		public void Display()
		{
			// The flag must be true only while Show runs, because
			// BrowserTaskPane_ADXBeforeTaskPaneShow hides the pane whenever it is false.
			_showManually = true;
			Show();
			_showManually = false;
		}

		public bool IsRequestForNewRalbevelAppSection(RalbevelAppSection requestedSection)
		{
			EnsureBrowserContainer();
			return _browserWrapper.IsRequestForNewRalbevelAppSection(requestedSection);
		}

		public void LoadUrl(RalbevelAppSection ralbevelAppSection, string url)
		{
			EnsureBrowserContainer();

			// After a failure the broken wrapper is disposed and a new one is created, so the next
			// attempt starts fresh. Once the third attempt fails, the loop ends and control
			// reaches the warning below.
			for (int retryIndex = 1; retryIndex <= 3; retryIndex++)
				try
					{
						_browserWrapper.SetParent(this).LoadUrl(ralbevelAppSection, url);
						return;
					}
				catch (Exception ex)
					{
						MyLogger.Error(ex, $"Error ({retryIndex}) in LoadUrl {ex.Message}");
						_browserWrapper?.Dispose();
						_browserWrapper = null;
						EnsureBrowserContainer();
						continue;
					}

			// The message box is shown through the add-in's dispatcher, and then the pane is
			// hidden.
			AddinModule.CurrentInstance.Dispatcher.Invoke(() =>
			                                              {
				                                              MessageBox.Show(
				                                                              "Could not load URL from BellaTro server.",
				                                                              "BellaTro " + ralbevelAppSection, MessageBoxButtons.OK,
				                                                              MessageBoxIcon.Exclamation);
			                                              });
			Hide();
		}

		protected override void Dispose(bool disposing)
		{
			MyLogger.Trace($"BrowserTaskPane.Dispose({disposing})");

			if (disposing)
				{
					components?.Dispose();
					_browserWrapper?.Dispose();
					_browserWrapper = null;
				}
			base.Dispose(disposing);
		}

		private void BrowserTaskPane_ADXBeforeTaskPaneShow(object sender, ADXBeforeTaskPaneShowEventArgs e)
		{
			if (!_showManually)
				Hide();
		}

		private void CloseButton_Click(object sender, EventArgs e)
		{
			Visible = false;
		}

		/// <summary>
		/// A wrapper is created only when none exists, so callers can use _browserWrapper right
		/// after this returns.
		/// </summary>
		private void EnsureBrowserContainer()
		{
			if (_browserWrapper != null)
				return;

			MyLogger.Trace("Create BrowserWrapper");
			_browserWrapper = new BrowserWrapper();
		}

		private void InitializeComponent()
		{
			CloseButton = new System.Windows.Forms.Button();
			SuspendLayout();
			CloseButton.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			CloseButton.BackColor = System.Drawing.Color.FromArgb(241, 241, 241);
			CloseButton.FlatAppearance.BorderSize = 0;
			CloseButton.FlatAppearance.MouseDownBackColor = System.Drawing.Color.White;
			CloseButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(153, 153, 153);
			CloseButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			CloseButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Regular,
			                                           System.Drawing.GraphicsUnit.Point, ((byte) (204)));
			CloseButton.ForeColor = System.Drawing.Color.Black;
			CloseButton.Location = new System.Drawing.Point(0, 0);
			CloseButton.Margin = new System.Windows.Forms.Padding(0);
			CloseButton.Name = "CloseButton";
			CloseButton.Size = new System.Drawing.Size(40, 40);
			CloseButton.TabIndex = 0;
			CloseButton.TabStop = false;
			CloseButton.Text = "×";
			CloseButton.UseVisualStyleBackColor = false;
			CloseButton.Click += new System.EventHandler(CloseButton_Click);
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			ClientSize = new System.Drawing.Size(2000, 1460);
			Controls.Add(CloseButton);
			Location = new System.Drawing.Point(0, 0);
			Name = "BrowserTaskPane";
			Text = "BrowserTaskPane";
			WindowState = System.Windows.Forms.FormWindowState.Maximized;
			ADXBeforeTaskPaneShow += new AddinExpress.XL.ADXBeforeTaskPaneShowEventHandler(BrowserTaskPane_ADXBeforeTaskPaneShow);
			ResumeLayout(false);
		}
	}
}
