/*
 * A settings dialog that loads the custom-server and auto-update options from
 * RibbonRegistrySettings into its controls and writes them back in SaveSettings. When the
 * custom-server box is ticked, okButton_Click and the Forget login credentials link validate the
 * typed address. Validation normalises the address to an http or https root URI and probes it with
 * a HEAD request, which blocks the UI thread until the server answers. The result is left in
 * CustomServer, which SaveSettings reads, so validation or okButton_Click must run before
 * SaveSettings. Saving logs the user out when the effective server differs from the stored one.
 */
using System;
using System.Windows.Forms;
using System.Net;
using System.Net.Http;
using NLog;
using BellaTro.Ribbon.Common;

using Nito.AsyncEx.Synchronous;

namespace BellaTro.Ribbon.Settings
{
    public class SettingsForm : Form
    {
        private static readonly Logger MyLogger = LogManager.GetCurrentClassLogger();

        private System.ComponentModel.IContainer components = null;
        private FolderBrowserDialog folderBrowserDialog;
        private GroupBox GroupBox1;
        private LinkLabel RegisterLink;
        private Button CancelButton1;
        private Button okButton;
        private Label serverAddressInvalidLabel;
        private CheckBox customServerCheckBox;
        private Label serverAddressLabel;
        private TextBox serverAddressTextBox;
        private Label titleLabel;
        private Label VersionLabel;
        private LinkLabel ForgetLoginCredentialsLink;
        private Button CheckNowButton;
        private CheckBox AutoUpdateCheckbox;

        public SettingsForm()
        {
            InitializeComponent();

            using (var registry = new RibbonRegistrySettings())
            {
                var isCustomServer = !registry.IsDefaultServer();

                this.customServerCheckBox.Checked = isCustomServer;
                this.serverAddressTextBox.Text = isCustomServer ? registry.GetServer() : "";
                // The checkbox handler is wired to Click rather than CheckedChanged, so setting
                // Checked in code does not run it; calling it here enables the text box to match
                // and hides the invalid-address label.
                this.customServerCheckBox_CheckedChanged(null, null);
                this.AutomaticallyCheckForUpdates = registry.AutomaticallyCheckForUpdates;
            }

            this.VersionLabel.Text = "v" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
            
            // The link to forget credentials is offered only while a user is logged in.
            this.ForgetLoginCredentialsLink.Visible = AddinModule.CurrentInstance.UserManager.UserIsLoggedIn;
            
        }

        public bool AutomaticallyCheckForUpdates
        {
            get { return this.AutoUpdateCheckbox.Checked; }
            set { this.AutoUpdateCheckbox.Checked = value; }
        }

        /// <summary>
        /// Holds null for the default server, "" after a failed validation, or the normalised URI
        /// string after a successful one.
        /// </summary>
        public string CustomServer { get; set; }

        public void SaveSettings()
        {
            using (var registry = new RibbonRegistrySettings())
            {
                // This has to run before SaveCustomServer, because it compares the stored server
                // with the new one, and after saving the two would always match.
                this.ForgetTokenIfServerHasChanged(registry);

                registry.SaveCustomServer(this.CustomServer);
                registry.AutomaticallyCheckForUpdates = this.AutomaticallyCheckForUpdates;
            }
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void CancelButton1_MouseHover(object sender, EventArgs e)
        {
            this.CancelButton1.ForeColor = System.Drawing.Color.White;
        }

        private void CancelButton1_MouseLeave(object sender, EventArgs e)
        {
            this.CancelButton1.ForeColor = System.Drawing.Color.Firebrick;
        }

        private void CheckNowButton_Click(object sender, EventArgs e)
        {
            AddinUpdater.RunAddinUpdater(true);
        }

        /// <summary>
        /// This also runs from the constructor with null arguments, which it does not use.
        /// </summary>
        private void customServerCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            this.serverAddressTextBox.Enabled = this.customServerCheckBox.Checked;
            this.serverAddressInvalidLabel.Visible = false;
        }
        private void ForgetLoginCredentialsLink_Click(object sender, EventArgs e)
        {
            var shouldLogout = MessageBox.Show(
                                         "You will be logged out from BellaTro.",
                                         "Forget login credentials",
                                         MessageBoxButtons.OKCancel) == DialogResult.OK;

            if (shouldLogout == false)
                return;

            var server = RibbonRegistrySettings.DefaultServer;

            if (this.customServerCheckBox.Checked)
            {
                // A failed check leaves CustomServer as "" and shows the invalid label, so the
                // user stays logged in.
                ValidateServerAddress(this.serverAddressTextBox.Text);

                if (string.IsNullOrEmpty(this.CustomServer))
                {
                    return;
                }

                server = this.CustomServer;
            }

            this.ForgetLoginCredentialsLink.Visible = false;

            AddinModule.CurrentInstance.UserManager.Logout(false, server);
        }

        private void ForgetTokenIfServerHasChanged(RibbonRegistrySettings registrySettings)
        {
            var currentServerAddress = registrySettings.GetServer();
            // No custom server (the box unticked) means the default one, as GetServer reads it.
            var newServerAddress = string.IsNullOrEmpty(this.CustomServer) ? RibbonRegistrySettings.DefaultServer : this.CustomServer;

            // This is a plain string comparison, so any textual difference between the stored
            // address and the new one counts as a change and logs the user out.
            if (currentServerAddress != newServerAddress)
            {
                AddinModule.CurrentInstance.UserManager.Logout(true, null);
            }
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            if (this.customServerCheckBox.Checked)
            {
                ValidateServerAddress(this.serverAddressTextBox.Text);
            }
            else
            {
                // An address checked earlier in the dialog (Forget login credentials) is dropped,
                // so the default server is saved.
                this.CustomServer = null;
            }

            // The label is visible only after a failed validation, so an invalid address keeps the
            // dialog open.
            if (!this.serverAddressInvalidLabel.Visible)
            {
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        private void ValidateServerAddress(string address)
        {
            var uri = CreateValidUri(address);
            this.serverAddressInvalidLabel.Visible = uri == null;

            if (uri != null)
            {
                this.serverAddressTextBox.Text = this.CustomServer = uri.ToString();
            }
            else
            {
                this.CustomServer = "";
            }
        }

        /// <summary>
        /// Returns null when the address cannot be parsed or when the server probe fails.
        /// </summary>
        private static Uri CreateValidUri(string address)
        {
            var addressUri = BuildUri(address);
            return CheckUri(addressUri);
        }

        /// <summary>
        /// Absolute http or https addresses keep their scheme, host and port, with the path
        /// replaced by "/". A bare host name is given the https scheme. Any other scheme, or text
        /// that is neither a URI nor a host name, gives null.
        /// </summary>
        private static Uri BuildUri(string address)
        {
            Uri uri;
            if (Uri.TryCreate(address, UriKind.Absolute, out uri))
            {
                if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                {
                    return new UriBuilder(uri) { Path = "/" }.Uri;
                }
            }
            else if (Uri.CheckHostName(address) != UriHostNameType.Unknown)
            {
                return new UriBuilder(Uri.UriSchemeHttps, address) { Path = "/" }.Uri;
            }

            return null;
        }

        private static Uri CheckUri(Uri uri)
        {
            if (uri == null)
            {
                return null;
            }

            ServicePointManagerConfiguration
                .Ensure.Tls12();
            
            using (var client = new HttpClient())
            {
                try
                {
                    client.BaseAddress = uri;
                    // WaitAndUnwrapException blocks until the response arrives and rethrows the
                    // task's own exception rather than an AggregateException, so the catch below
                    // sees it directly.
                    var response = client.SendAsync(new HttpRequestMessage(HttpMethod.Head, client.BaseAddress)).WaitAndUnwrapException();
                    // Any status other than 500 counts as reachable, including 401 or 404.
                    if (response.StatusCode != HttpStatusCode.InternalServerError)
                    {
                        return client.BaseAddress;
                    }
                }
                catch (Exception ex)
                {
                    MyLogger.Trace(ex, ex.Message);
                    
                }

                // Only an http address gets a second try over https; a failed https address is
                // rejected at once.
                if (uri.Scheme != "http")
                {
                    return null;
                }

                // BaseAddress cannot change once the client has sent a request.
                var httpsUri = new UriBuilder(uri) { Scheme = "https" }.Uri;

                try
                {
                    var response = client.SendAsync(new HttpRequestMessage(HttpMethod.Head, httpsUri)).WaitAndUnwrapException();
                    return response.StatusCode != HttpStatusCode.InternalServerError ? httpsUri : null;
                }
                catch (Exception ex)
                {
                    MyLogger.Trace(ex, ex.Message);
                    return null;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.folderBrowserDialog = new FolderBrowserDialog();
            this.GroupBox1 = new GroupBox();
            this.CheckNowButton = new Button();
            this.AutoUpdateCheckbox = new CheckBox();
            this.ForgetLoginCredentialsLink = new LinkLabel();
            this.VersionLabel = new Label();
            this.titleLabel = new Label();
            this.CancelButton1 = new Button();
            this.okButton = new Button();
            this.serverAddressInvalidLabel = new Label();
            this.customServerCheckBox = new CheckBox();
            this.serverAddressLabel = new Label();
            this.serverAddressTextBox = new TextBox();
            this.RegisterLink = new LinkLabel();
            this.GroupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // GroupBox1
            // 
            this.GroupBox1.BackColor = System.Drawing.Color.Transparent;
            this.GroupBox1.Controls.Add(this.CheckNowButton);
            this.GroupBox1.Controls.Add(this.AutoUpdateCheckbox);
            this.GroupBox1.Controls.Add(this.ForgetLoginCredentialsLink);
            this.GroupBox1.Controls.Add(this.VersionLabel);
            this.GroupBox1.Controls.Add(this.titleLabel);
            this.GroupBox1.Controls.Add(this.CancelButton1);
            this.GroupBox1.Controls.Add(this.okButton);
            this.GroupBox1.Controls.Add(this.serverAddressInvalidLabel);
            this.GroupBox1.Controls.Add(this.customServerCheckBox);
            this.GroupBox1.Controls.Add(this.serverAddressLabel);
            this.GroupBox1.Controls.Add(this.serverAddressTextBox);
            this.GroupBox1.Controls.Add(this.RegisterLink);
            this.GroupBox1.Location = new System.Drawing.Point(0, -8);
            this.GroupBox1.Name = "GroupBox1";
            this.GroupBox1.Size = new System.Drawing.Size(540, 402);
            this.GroupBox1.TabIndex = 15;
            this.GroupBox1.TabStop = false;
            // 
            // CheckNowButton
            // 
            this.CheckNowButton.Font = new System.Drawing.Font("Lucida Sans", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.CheckNowButton.Location = new System.Drawing.Point(267, 220);
            this.CheckNowButton.Margin = new Padding(4);
            this.CheckNowButton.Name = "CheckNowButton";
            this.CheckNowButton.Size = new System.Drawing.Size(87, 35);
            this.CheckNowButton.TabIndex = 25;
            this.CheckNowButton.Text = "Check now";
            this.CheckNowButton.UseVisualStyleBackColor = true;
            this.CheckNowButton.Click += new EventHandler(this.CheckNowButton_Click);
            // 
            // AutoUpdateCheckbox
            // 
            this.AutoUpdateCheckbox.AutoSize = true;
            this.AutoUpdateCheckbox.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
            this.AutoUpdateCheckbox.Font = new System.Drawing.Font("Lucida Sans", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.AutoUpdateCheckbox.Location = new System.Drawing.Point(40, 229);
            this.AutoUpdateCheckbox.Margin = new Padding(4);
            this.AutoUpdateCheckbox.Name = "AutoUpdateCheckbox";
            this.AutoUpdateCheckbox.Size = new System.Drawing.Size(219, 19);
            this.AutoUpdateCheckbox.TabIndex = 24;
            this.AutoUpdateCheckbox.Text = "Automatically check for updates";
            this.AutoUpdateCheckbox.UseVisualStyleBackColor = true;
            // 
            // ForgetLoginCredentialsLink
            // 
            this.ForgetLoginCredentialsLink.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.ForgetLoginCredentialsLink.AutoSize = true;
            this.ForgetLoginCredentialsLink.Font = new System.Drawing.Font("Lucida Sans", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ForgetLoginCredentialsLink.Location = new System.Drawing.Point(37, 296);
            this.ForgetLoginCredentialsLink.Name = "ForgetLoginCredentialsLink";
            this.ForgetLoginCredentialsLink.Size = new System.Drawing.Size(147, 15);
            this.ForgetLoginCredentialsLink.TabIndex = 19;
            this.ForgetLoginCredentialsLink.TabStop = true;
            this.ForgetLoginCredentialsLink.Text = "Forget login credentials";
            this.ForgetLoginCredentialsLink.VisitedLinkColor = System.Drawing.Color.Blue;
            this.ForgetLoginCredentialsLink.Click += new EventHandler(this.ForgetLoginCredentialsLink_Click);
            // 
            // VersionLabel
            // 
            this.VersionLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.VersionLabel.Font = new System.Drawing.Font("Lucida Sans", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.VersionLabel.ForeColor = System.Drawing.SystemColors.GrayText;
            this.VersionLabel.Location = new System.Drawing.Point(37, 352);
            this.VersionLabel.Name = "VersionLabel";
            this.VersionLabel.Size = new System.Drawing.Size(275, 15);
            this.VersionLabel.TabIndex = 21;
            // 
            // titleLabel
            // 
            this.titleLabel.AutoSize = true;
            this.titleLabel.Font = new System.Drawing.Font("Lucida Sans", 16F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.titleLabel.Location = new System.Drawing.Point(23, 42);
            this.titleLabel.Name = "titleLabel";
            this.titleLabel.Size = new System.Drawing.Size(75, 18);
            this.titleLabel.TabIndex = 23;
            this.titleLabel.Text = "Settings";
            // 
            // CancelButton1
            // 
            this.CancelButton1.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.CancelButton1.BackColor = System.Drawing.Color.Transparent;
            this.CancelButton1.CausesValidation = false;
            this.CancelButton1.DialogResult = DialogResult.Cancel;
            this.CancelButton1.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.CancelButton1.FlatAppearance.BorderSize = 0;
            this.CancelButton1.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.CancelButton1.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Red;
            this.CancelButton1.FlatStyle = FlatStyle.Flat;
            this.CancelButton1.Font = new System.Drawing.Font("Lucida Sans", 27F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.CancelButton1.ForeColor = System.Drawing.Color.Firebrick;
            this.CancelButton1.Location = new System.Drawing.Point(489, 10);
            this.CancelButton1.Margin = new Padding(0);
            this.CancelButton1.Name = "CancelButton1";
            this.CancelButton1.Size = new System.Drawing.Size(50, 50);
            this.CancelButton1.TabIndex = 22;
            this.CancelButton1.Text = "×";
            this.CancelButton1.UseVisualStyleBackColor = false;
            this.CancelButton1.Click += new EventHandler(this.cancelButton_Click);
            this.CancelButton1.MouseLeave += new EventHandler(this.CancelButton1_MouseLeave);
            this.CancelButton1.MouseHover += new EventHandler(this.CancelButton1_MouseHover);
            // 
            // okButton
            // 
            this.okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.okButton.Font = new System.Drawing.Font("Lucida Sans", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.okButton.Location = new System.Drawing.Point(334, 332);
            this.okButton.Margin = new Padding(4);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(165, 35);
            this.okButton.TabIndex = 20;
            this.okButton.Text = "Save and Close";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new EventHandler(this.okButton_Click);
            // 
            // serverAddressInvalidLabel
            // 
            this.serverAddressInvalidLabel.AutoSize = true;
            this.serverAddressInvalidLabel.Font = new System.Drawing.Font("Lucida Sans", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.serverAddressInvalidLabel.ForeColor = System.Drawing.Color.Red;
            this.serverAddressInvalidLabel.Location = new System.Drawing.Point(179, 181);
            this.serverAddressInvalidLabel.Margin = new Padding(4, 0, 4, 0);
            this.serverAddressInvalidLabel.Name = "serverAddressInvalidLabel";
            this.serverAddressInvalidLabel.Size = new System.Drawing.Size(275, 15);
            this.serverAddressInvalidLabel.TabIndex = 18;
            this.serverAddressInvalidLabel.Text = "Enter a valid URL (e.g., https://example.com/)";
            this.serverAddressInvalidLabel.Visible = false;
            // 
            // customServerCheckBox
            // 
            this.customServerCheckBox.AutoSize = true;
            this.customServerCheckBox.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
            this.customServerCheckBox.Font = new System.Drawing.Font("Lucida Sans", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.customServerCheckBox.Location = new System.Drawing.Point(40, 109);
            this.customServerCheckBox.Margin = new Padding(4);
            this.customServerCheckBox.Name = "customServerCheckBox";
            this.customServerCheckBox.Size = new System.Drawing.Size(134, 19);
            this.customServerCheckBox.TabIndex = 15;
            this.customServerCheckBox.Text = "Use custom server";
            this.customServerCheckBox.UseVisualStyleBackColor = true;
            this.customServerCheckBox.Click += new EventHandler(this.customServerCheckBox_CheckedChanged);
            // 
            // serverAddressLabel
            // 
            this.serverAddressLabel.AutoSize = true;
            this.serverAddressLabel.Font = new System.Drawing.Font("Lucida Sans", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.serverAddressLabel.Location = new System.Drawing.Point(81, 147);
            this.serverAddressLabel.Margin = new Padding(4, 0, 4, 0);
            this.serverAddressLabel.Name = "serverAddressLabel";
            this.serverAddressLabel.Size = new System.Drawing.Size(93, 15);
            this.serverAddressLabel.TabIndex = 16;
            this.serverAddressLabel.Text = "Server address";
            // 
            // serverAddressTextBox
            // 
            this.serverAddressTextBox.Font = new System.Drawing.Font("Lucida Sans", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.serverAddressTextBox.Location = new System.Drawing.Point(183, 145);
            this.serverAddressTextBox.Margin = new Padding(4);
            this.serverAddressTextBox.Name = "serverAddressTextBox";
            this.serverAddressTextBox.Size = new System.Drawing.Size(272, 22);
            this.serverAddressTextBox.TabIndex = 17;
            // 
            // RegisterLink
            // 
            this.RegisterLink.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.RegisterLink.AutoSize = true;
            this.RegisterLink.Font = new System.Drawing.Font("Lucida Sans", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.RegisterLink.Location = new System.Drawing.Point(807, 859);
            this.RegisterLink.Margin = new Padding(4, 0, 4, 0);
            this.RegisterLink.Name = "RegisterLink";
            this.RegisterLink.Size = new System.Drawing.Size(60, 15);
            this.RegisterLink.TabIndex = 0;
            this.RegisterLink.TabStop = true;
            this.RegisterLink.Text = "Register";
            this.RegisterLink.TextAlign = System.Drawing.ContentAlignment.BottomRight;
            // 
            // SettingsForm
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(10F, 18F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.CancelButton = this.CancelButton1;
            this.ClientSize = new System.Drawing.Size(540, 395);
            this.ControlBox = false;
            this.Controls.Add(this.GroupBox1);
            this.Font = new System.Drawing.Font("Lucida Sans", 16F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.FormBorderStyle = FormBorderStyle.None;
            this.Margin = new Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SettingsForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Settings";
            this.GroupBox1.ResumeLayout(false);
            this.GroupBox1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
