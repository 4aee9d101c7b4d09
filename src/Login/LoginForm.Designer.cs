namespace BellaTro.Ribbon.Login
{
    partial class LoginForm : System.Windows.Forms.Form
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Button LoginButton;
        private System.Windows.Forms.Label UsernameLabel;
        private System.Windows.Forms.Label PasswordLabel;
        private System.Windows.Forms.PictureBox LogoBellaTro;
        private System.Windows.Forms.Label SignInLabel;
        private System.Windows.Forms.Button CancelButton1;
        private System.Windows.Forms.GroupBox GroupBox1;
        private System.Windows.Forms.LinkLabel RegisterLink;
        public System.Windows.Forms.TextBox PasswordField;
        public System.Windows.Forms.TextBox UsernameField;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.LoginButton = new System.Windows.Forms.Button();
            this.PasswordField = new System.Windows.Forms.TextBox();
            this.UsernameField = new System.Windows.Forms.TextBox();
            this.UsernameLabel = new System.Windows.Forms.Label();
            this.PasswordLabel = new System.Windows.Forms.Label();
            this.LogoBellaTro = new System.Windows.Forms.PictureBox();
            this.SignInLabel = new System.Windows.Forms.Label();
            this.CancelButton1 = new System.Windows.Forms.Button();
            this.GroupBox1 = new System.Windows.Forms.GroupBox();
            this.RegisterLink = new System.Windows.Forms.LinkLabel();
            ((System.ComponentModel.ISupportInitialize)(this.LogoBellaTro)).BeginInit();
            this.GroupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // LoginButton
            // 
            this.LoginButton.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.LoginButton.Font = new System.Drawing.Font("Lucida Sans", 16F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.LoginButton.ForeColor = System.Drawing.Color.Black;
            this.LoginButton.Location = new System.Drawing.Point(125, 340);
            this.LoginButton.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.LoginButton.Name = "LoginButton";
            this.LoginButton.Size = new System.Drawing.Size(217, 35);
            this.LoginButton.TabIndex = 2;
            this.LoginButton.Text = "Login";
            this.LoginButton.UseVisualStyleBackColor = true;
            this.LoginButton.Click += new System.EventHandler(this.submitLogin_Click);
            // 
            // PasswordField
            // 
            this.PasswordField.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.PasswordField.Font = new System.Drawing.Font("Lucida Sans", 16F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.PasswordField.ForeColor = System.Drawing.Color.DimGray;
            this.PasswordField.Location = new System.Drawing.Point(125, 280);
            this.PasswordField.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.PasswordField.Name = "PasswordField";
            this.PasswordField.PasswordChar = '*';
            this.PasswordField.Size = new System.Drawing.Size(217, 26);
            this.PasswordField.TabIndex = 1;
            // 
            // UsernameField
            // 
            this.UsernameField.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.UsernameField.Font = new System.Drawing.Font("Lucida Sans", 16F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.UsernameField.ForeColor = System.Drawing.Color.DimGray;
            this.UsernameField.Location = new System.Drawing.Point(125, 218);
            this.UsernameField.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.UsernameField.Name = "UsernameField";
            this.UsernameField.Size = new System.Drawing.Size(217, 26);
            this.UsernameField.TabIndex = 0;
            // 
            // UsernameLabel
            // 
            this.UsernameLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.UsernameLabel.AutoSize = true;
            this.UsernameLabel.Font = new System.Drawing.Font("Lucida Sans", 16F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.UsernameLabel.ForeColor = System.Drawing.Color.DimGray;
            this.UsernameLabel.Location = new System.Drawing.Point(122, 197);
            this.UsernameLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.UsernameLabel.Name = "UsernameLabel";
            this.UsernameLabel.Size = new System.Drawing.Size(49, 18);
            this.UsernameLabel.TabIndex = 3;
            this.UsernameLabel.Text = "Email";
            // 
            // PasswordLabel
            // 
            this.PasswordLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.PasswordLabel.AutoSize = true;
            this.PasswordLabel.Font = new System.Drawing.Font("Lucida Sans", 16F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.PasswordLabel.ForeColor = System.Drawing.Color.DimGray;
            this.PasswordLabel.Location = new System.Drawing.Point(122, 259);
            this.PasswordLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.PasswordLabel.Name = "PasswordLabel";
            this.PasswordLabel.Size = new System.Drawing.Size(81, 18);
            this.PasswordLabel.TabIndex = 4;
            this.PasswordLabel.Text = "Password";
            // 
            // LogoBellaTro
            // 
            this.LogoBellaTro.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.LogoBellaTro.Image = global::BellaTro.Ribbon.Properties.Resources.bellatro_logo_large;
            this.LogoBellaTro.Location = new System.Drawing.Point(125, 62);
            this.LogoBellaTro.Name = "LogoBellaTro";
            this.LogoBellaTro.Size = new System.Drawing.Size(217, 51);
            this.LogoBellaTro.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.LogoBellaTro.TabIndex = 5;
            this.LogoBellaTro.TabStop = false;
            // 
            // SignInLabel
            // 
            this.SignInLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.SignInLabel.AutoSize = true;
            this.SignInLabel.Font = new System.Drawing.Font("Lucida Sans", 19F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.SignInLabel.ForeColor = System.Drawing.Color.DimGray;
            this.SignInLabel.Location = new System.Drawing.Point(121, 147);
            this.SignInLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.SignInLabel.Name = "SignInLabel";
            this.SignInLabel.Size = new System.Drawing.Size(80, 22);
            this.SignInLabel.TabIndex = 6;
            this.SignInLabel.Text = "Sign in";
            // 
            // CancelButton1
            // 
            this.CancelButton1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.CancelButton1.BackColor = System.Drawing.Color.Transparent;
            this.CancelButton1.CausesValidation = false;
            this.CancelButton1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CancelButton1.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.CancelButton1.FlatAppearance.BorderSize = 0;
            this.CancelButton1.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.CancelButton1.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Red;
            this.CancelButton1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.CancelButton1.Font = new System.Drawing.Font("Lucida Sans", 27F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.CancelButton1.ForeColor = System.Drawing.Color.Firebrick;
            this.CancelButton1.Location = new System.Drawing.Point(429, 2);
            this.CancelButton1.Margin = new System.Windows.Forms.Padding(0);
            this.CancelButton1.Name = "CancelButton1";
            this.CancelButton1.Size = new System.Drawing.Size(50, 50);
            this.CancelButton1.TabIndex = 7;
            this.CancelButton1.Text = "×";
            this.CancelButton1.UseVisualStyleBackColor = false;
            this.CancelButton1.Click += new System.EventHandler(this.CancelButton_Click);
            this.CancelButton1.MouseLeave += new System.EventHandler(this.CancelButton_MouseLeave);
            this.CancelButton1.MouseHover += new System.EventHandler(this.CancelButton_MouseHover);
            // 
            // GroupBox1
            // 
            this.GroupBox1.BackColor = System.Drawing.Color.Transparent;
            this.GroupBox1.Controls.Add(this.RegisterLink);
            this.GroupBox1.Location = new System.Drawing.Point(0, -8);
            this.GroupBox1.Name = "GroupBox1";
            this.GroupBox1.Size = new System.Drawing.Size(480, 487);
            this.GroupBox1.TabIndex = 8;
            this.GroupBox1.TabStop = false;
            // 
            // RegisterLink
            // 
            this.RegisterLink.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.RegisterLink.AutoSize = true;
            this.RegisterLink.Font = new System.Drawing.Font("Lucida Sans", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.RegisterLink.Location = new System.Drawing.Point(404, 456);
            this.RegisterLink.Name = "RegisterLink";
            this.RegisterLink.Size = new System.Drawing.Size(60, 15);
            this.RegisterLink.TabIndex = 0;
            this.RegisterLink.TabStop = true;
            this.RegisterLink.Text = "Register";
            this.RegisterLink.TextAlign = System.Drawing.ContentAlignment.BottomRight;
            this.RegisterLink.Click += new System.EventHandler(this.RegisterLink_Click);
            // 
            // LoginForm
            // 
            this.AcceptButton = this.LoginButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(10F, 18F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.ClientSize = new System.Drawing.Size(480, 480);
            this.ControlBox = false;
            this.Controls.Add(this.LoginButton);
            this.Controls.Add(this.PasswordField);
            this.Controls.Add(this.UsernameField);
            this.Controls.Add(this.SignInLabel);
            this.Controls.Add(this.LogoBellaTro);
            this.Controls.Add(this.PasswordLabel);
            this.Controls.Add(this.UsernameLabel);
            this.Controls.Add(this.CancelButton1);
            this.Controls.Add(this.GroupBox1);
            this.Font = new System.Drawing.Font("Lucida Sans", 16F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LoginForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Sign in";
            ((System.ComponentModel.ISupportInitialize)(this.LogoBellaTro)).EndInit();
            this.GroupBox1.ResumeLayout(false);
            this.GroupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
