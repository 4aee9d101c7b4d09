using System.Windows.Forms;

namespace BellaTro.Ribbon.Reports {
	partial class WarningForm {
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
            this.messageLabel = new System.Windows.Forms.Label();
            this.MyCancelButton = new System.Windows.Forms.Button();
            this.OkButton = new System.Windows.Forms.Button();
            this.SuppressThisMessageCheckBox = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // messageLabel
            // 
            this.messageLabel.Location = new System.Drawing.Point(13, 13);
            this.messageLabel.Name = "messageLabel";
            this.messageLabel.Size = new System.Drawing.Size(409, 85);
            this.messageLabel.TabIndex = 0;
            this.messageLabel.Text = "This download will open a new copy of your Excel spreadsheet. Your original spread" +
    "sheet will be maintained.";
            // 
            // MyCancelButton
            // 
            this.MyCancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.MyCancelButton.CausesValidation = false;
            this.MyCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.MyCancelButton.Location = new System.Drawing.Point(291, 145);
            this.MyCancelButton.Name = "MyCancelButton";
            this.MyCancelButton.Size = new System.Drawing.Size(75, 23);
            this.MyCancelButton.TabIndex = 1;
            this.MyCancelButton.Text = "Cancel";
            this.MyCancelButton.UseVisualStyleBackColor = true;
            // 
            // OkButton
            // 
            this.OkButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.OkButton.Location = new System.Drawing.Point(372, 145);
            this.OkButton.Name = "OkButton";
            this.OkButton.Size = new System.Drawing.Size(75, 23);
            this.OkButton.TabIndex = 2;
            this.OkButton.Text = "Download";
            this.OkButton.UseVisualStyleBackColor = true;
            this.OkButton.Click += new System.EventHandler(this.OkButton_Click);
            // 
            // SuppressThisMessageCheckBox
            // 
            this.SuppressThisMessageCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.SuppressThisMessageCheckBox.AutoSize = true;
            this.SuppressThisMessageCheckBox.Location = new System.Drawing.Point(13, 151);
            this.SuppressThisMessageCheckBox.Name = "SuppressThisMessageCheckBox";
            this.SuppressThisMessageCheckBox.Size = new System.Drawing.Size(179, 17);
            this.SuppressThisMessageCheckBox.TabIndex = 3;
            this.SuppressThisMessageCheckBox.Text = "Do not show this message again";
            this.SuppressThisMessageCheckBox.UseVisualStyleBackColor = true;
            this.SuppressThisMessageCheckBox.Click += new System.EventHandler(this.SuppressThisMessageCheckBox_Click);
            // 
            // WarningForm
            // 
            this.AcceptButton = this.OkButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(459, 180);
            this.ControlBox = false;
            this.Controls.Add(this.SuppressThisMessageCheckBox);
            this.Controls.Add(this.OkButton);
            this.Controls.Add(this.MyCancelButton);
            this.Controls.Add(this.messageLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WarningForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "BellaTro";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.WarningForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		#endregion
        private Label messageLabel;
        private Button MyCancelButton;
        private Button OkButton;
        private CheckBox SuppressThisMessageCheckBox;
	}
}
