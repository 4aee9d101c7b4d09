namespace BellaTro.Ribbon.ProtectionManager
{
    internal partial class ProtectionManagerTaskPane
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TableLayoutPanel SheetTable;
        private System.Windows.Forms.Label protectSheets;
        private System.Windows.Forms.Label unlockCells;
        private System.Windows.Forms.CheckBox highlightUnlockedCells;
        private System.Windows.Forms.Button unlockCellsButton;
        private System.Windows.Forms.Button lockCellsButton;
        private System.Windows.Forms.Button nextButton;
        private System.Windows.Forms.Button previousButton;
        public System.Windows.Forms.Panel panel;
        private System.Windows.Forms.Label unlockExplanationLabel;
        private System.Windows.Forms.Label protectedLabel;
        private System.Windows.Forms.PictureBox lineLeft;
        private System.Windows.Forms.PictureBox lineRight;
        private System.Windows.Forms.PictureBox lineArrow;
        private System.Windows.Forms.Label title;
        private System.Windows.Forms.Label closeButton;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProtectionManagerTaskPane));
            this.panel = new System.Windows.Forms.Panel();
            this.closeButton = new System.Windows.Forms.Label();
            this.title = new System.Windows.Forms.Label();
            this.protectSheets = new System.Windows.Forms.Label();
            this.unlockCells = new System.Windows.Forms.Label();
            this.lineRight = new System.Windows.Forms.PictureBox();
            this.lineArrow = new System.Windows.Forms.PictureBox();
            this.lineLeft = new System.Windows.Forms.PictureBox();
            this.protectedLabel = new System.Windows.Forms.Label();
            this.unlockExplanationLabel = new System.Windows.Forms.Label();
            this.nextButton = new System.Windows.Forms.Button();
            this.previousButton = new System.Windows.Forms.Button();
            this.unlockCellsButton = new System.Windows.Forms.Button();
            this.lockCellsButton = new System.Windows.Forms.Button();
            this.highlightUnlockedCells = new System.Windows.Forms.CheckBox();
            this.SheetTable = new System.Windows.Forms.TableLayoutPanel();
            this.panel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lineRight)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lineArrow)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lineLeft)).BeginInit();
            this.SuspendLayout();
            // 
            // panel
            // 
            this.panel.Controls.Add(this.closeButton);
            this.panel.Controls.Add(this.title);
            this.panel.Controls.Add(this.protectSheets);
            this.panel.Controls.Add(this.unlockCells);
            this.panel.Controls.Add(this.lineRight);
            this.panel.Controls.Add(this.lineArrow);
            this.panel.Controls.Add(this.lineLeft);
            this.panel.Controls.Add(this.protectedLabel);
            this.panel.Controls.Add(this.unlockExplanationLabel);
            this.panel.Controls.Add(this.nextButton);
            this.panel.Controls.Add(this.previousButton);
            this.panel.Controls.Add(this.unlockCellsButton);
            this.panel.Controls.Add(this.lockCellsButton);
            this.panel.Controls.Add(this.highlightUnlockedCells);
            this.panel.Controls.Add(this.SheetTable);
            this.panel.Location = new System.Drawing.Point(0, 0);
            this.panel.Margin = new System.Windows.Forms.Padding(0);
            this.panel.MaximumSize = new System.Drawing.Size(350, 500);
            this.panel.MinimumSize = new System.Drawing.Size(350, 500);
            this.panel.Name = "panel";
            this.panel.Padding = new System.Windows.Forms.Padding(20, 135, 0, 0);
            this.panel.Size = new System.Drawing.Size(350, 500);
            this.panel.TabIndex = 13;
            // 
            // closeButton
            // 
            this.closeButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.closeButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.closeButton.ForeColor = System.Drawing.Color.Black;
            this.closeButton.Location = new System.Drawing.Point(310, 9);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(28, 37);
            this.closeButton.TabIndex = 20;
            this.closeButton.Text = "X";
            this.closeButton.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
            // 
            // title
            // 
            this.title.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.title.ForeColor = System.Drawing.Color.Green;
            this.title.Location = new System.Drawing.Point(20, 13);
            this.title.Name = "title";
            this.title.Size = new System.Drawing.Size(300, 37);
            this.title.TabIndex = 17;
            this.title.Text = "Protection Manager";
            this.title.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // protectSheets
            // 
            this.protectSheets.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.protectSheets.Location = new System.Drawing.Point(170, 55);
            this.protectSheets.Name = "protectSheets";
            this.protectSheets.Size = new System.Drawing.Size(150, 20);
            this.protectSheets.TabIndex = 5;
            this.protectSheets.Text = "Protect Sheets";
            this.protectSheets.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.protectSheets.Click += new System.EventHandler(this.protectSheets_Click);
            this.protectSheets.MouseEnter += new System.EventHandler(this.protectSheets_MouseEnter);
            this.protectSheets.MouseLeave += new System.EventHandler(this.protectSheets_MouseLeave);
            // 
            // unlockCells
            // 
            this.unlockCells.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.unlockCells.Location = new System.Drawing.Point(18, 55);
            this.unlockCells.Name = "unlockCells";
            this.unlockCells.Size = new System.Drawing.Size(150, 20);
            this.unlockCells.TabIndex = 4;
            this.unlockCells.Text = "Unlock Cells";
            this.unlockCells.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.unlockCells.Click += new System.EventHandler(this.unlockCells_Click);
            this.unlockCells.MouseEnter += new System.EventHandler(this.unlockCells_MouseEnter);
            this.unlockCells.MouseLeave += new System.EventHandler(this.unlockCells_MouseLeave);
            // 
            // lineRight
            // 
            this.lineRight.BackgroundImage = global::BellaTro.Ribbon.Properties.Resources.lineStraight1;
            this.lineRight.Location = new System.Drawing.Point(113, 78);
            this.lineRight.Name = "lineRight";
            this.lineRight.Size = new System.Drawing.Size(207, 29);
            this.lineRight.TabIndex = 16;
            this.lineRight.TabStop = false;
            // 
            // lineArrow
            // 
            this.lineArrow.BackgroundImage = global::BellaTro.Ribbon.Properties.Resources.lineArrow1;
            this.lineArrow.Location = new System.Drawing.Point(80, 78);
            this.lineArrow.Name = "lineArrow";
            this.lineArrow.Size = new System.Drawing.Size(33, 29);
            this.lineArrow.TabIndex = 15;
            this.lineArrow.TabStop = false;
            // 
            // lineLeft
            // 
            this.lineLeft.BackgroundImage = global::BellaTro.Ribbon.Properties.Resources.lineStraight1;
            this.lineLeft.Location = new System.Drawing.Point(20, 78);
            this.lineLeft.Name = "lineLeft";
            this.lineLeft.Size = new System.Drawing.Size(60, 29);
            this.lineLeft.TabIndex = 14;
            this.lineLeft.TabStop = false;
            // 
            // protectedLabel
            // 
            this.protectedLabel.AutoSize = true;
            this.protectedLabel.Location = new System.Drawing.Point(210, 119);
            this.protectedLabel.Name = "protectedLabel";
            this.protectedLabel.Size = new System.Drawing.Size(111, 13);
            this.protectedLabel.TabIndex = 13;
            this.protectedLabel.Text = "Protected    Password";
            // 
            // unlockExplanationLabel
            // 
            this.unlockExplanationLabel.AutoSize = true;
            this.unlockExplanationLabel.Location = new System.Drawing.Point(20, 240);
            this.unlockExplanationLabel.Name = "unlockExplanationLabel";
            this.unlockExplanationLabel.Size = new System.Drawing.Size(219, 26);
            this.unlockExplanationLabel.TabIndex = 12;
            this.unlockExplanationLabel.Text = "Unlocked cells can be edited even when the\r\nsheet is protected.";
            // 
            // nextButton
            // 
            this.nextButton.Location = new System.Drawing.Point(292, 398);
            this.nextButton.Name = "nextButton";
            this.nextButton.Size = new System.Drawing.Size(23, 24);
            this.nextButton.TabIndex = 11;
            this.nextButton.Text = ">";
            this.nextButton.UseVisualStyleBackColor = true;
            this.nextButton.Click += new System.EventHandler(this.nextButton_Click);
            // 
            // previousButton
            // 
            this.previousButton.Location = new System.Drawing.Point(263, 398);
            this.previousButton.Name = "previousButton";
            this.previousButton.Size = new System.Drawing.Size(23, 24);
            this.previousButton.TabIndex = 10;
            this.previousButton.Text = "<";
            this.previousButton.UseVisualStyleBackColor = true;
            this.previousButton.Click += new System.EventHandler(this.previousButton_Click);
            // 
            // unlockCellsButton
            // 
            this.unlockCellsButton.Location = new System.Drawing.Point(21, 150);
            this.unlockCellsButton.Name = "unlockCellsButton";
            this.unlockCellsButton.Size = new System.Drawing.Size(300, 36);
            this.unlockCellsButton.TabIndex = 9;
            this.unlockCellsButton.Text = "Unlock Selected Cells";
            this.unlockCellsButton.UseVisualStyleBackColor = true;
            this.unlockCellsButton.Click += new System.EventHandler(this.unlockCellsButton_Click);
            // 
            // lockCellsButton
            // 
            this.lockCellsButton.Location = new System.Drawing.Point(21, 192);
            this.lockCellsButton.Name = "lockCellsButton";
            this.lockCellsButton.Size = new System.Drawing.Size(300, 36);
            this.lockCellsButton.TabIndex = 8;
            this.lockCellsButton.Text = "Lock Selected Cells";
            this.lockCellsButton.UseVisualStyleBackColor = true;
            this.lockCellsButton.Click += new System.EventHandler(this.lockCellsButton_Click);
            // 
            // highlightUnlockedCells
            // 
            this.highlightUnlockedCells.AutoSize = true;
            this.highlightUnlockedCells.Location = new System.Drawing.Point(23, 117);
            this.highlightUnlockedCells.Name = "highlightUnlockedCells";
            this.highlightUnlockedCells.Size = new System.Drawing.Size(138, 17);
            this.highlightUnlockedCells.TabIndex = 7;
            this.highlightUnlockedCells.Text = "Highlight unlocked cells";
            this.highlightUnlockedCells.UseVisualStyleBackColor = true;
            this.highlightUnlockedCells.CheckedChanged += new System.EventHandler(this.highlightUnlockedCells_CheckedChanged);
            // 
            // SheetTable
            // 
            this.SheetTable.AutoScroll = true;
            this.SheetTable.ColumnCount = 2;
            this.SheetTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 60F));
            this.SheetTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 40F));
            this.SheetTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.SheetTable.Dock = System.Windows.Forms.DockStyle.Top;
            this.SheetTable.Location = new System.Drawing.Point(20, 135);
            this.SheetTable.Name = "SheetTable";
            this.SheetTable.RowCount = 1;
            this.SheetTable.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.SheetTable.Size = new System.Drawing.Size(330, 388);
            this.SheetTable.TabIndex = 2;
            // 
            // ProtectionManagerTaskPane
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.ClientSize = new System.Drawing.Size(350, 500);
            this.ControlBox = false;
            this.Controls.Add(this.panel);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "ProtectionManagerTaskPane";
            this.Text = "ProtectionManager";
            this.ADXBeforeTaskPaneShow += new AddinExpress.XL.ADXBeforeTaskPaneShowEventHandler(this.ProtectionManagerTaskPane_ADXBeforeTaskPaneShow);
            this.ADXAfterTaskPaneHide += new AddinExpress.XL.ADXAfterTaskPaneHideEventHandler(this.ProtectionManagerTaskPane_ADXAfterTaskPaneHide);
            this.panel.ResumeLayout(false);
            this.panel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lineRight)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lineArrow)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lineLeft)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

    }
}
