using System.Drawing;
using System.Windows.Forms;

namespace SharePointBySql
{
	public partial class UsersAndGroupsViewer : System.Windows.Forms.Form
	{
		//Form overrides dispose to clean up the component list.
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

        private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TextBox txtUser;
		private System.Windows.Forms.Label lblUser;
		private System.Windows.Forms.ComboBox cboGroup;
		private System.Windows.Forms.Label lblGroup;
		private System.Windows.Forms.DataGridView tblResults;
		private System.Windows.Forms.RadioButton radioButtonSelezione1;
		private System.Windows.Forms.RadioButton radioButtonSelezione2;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button btnExportXml;
		private System.Windows.Forms.Label lblTotaleRecords;
		private System.Windows.Forms.Button btnExportExcel;
		private System.Windows.Forms.Button btnRefresh;
        private System.Windows.Forms.Button btnExportCsv;

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SharePointBySql.UsersAndGroupsViewer));
			this.txtUser = new System.Windows.Forms.TextBox();
			this.lblUser = new System.Windows.Forms.Label();
			this.cboGroup = new System.Windows.Forms.ComboBox();
			this.lblGroup = new System.Windows.Forms.Label();
			this.tblResults = new System.Windows.Forms.DataGridView();
			this.radioButtonSelezione1 = new System.Windows.Forms.RadioButton();
			this.radioButtonSelezione2 = new System.Windows.Forms.RadioButton();
			this.panel1 = new System.Windows.Forms.Panel();
			this.btnExportCsv = new System.Windows.Forms.Button();
			this.btnExportXml = new System.Windows.Forms.Button();
			this.lblTotaleRecords = new System.Windows.Forms.Label();
			this.btnExportExcel = new System.Windows.Forms.Button();
			this.btnRefresh = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.tblResults)).BeginInit();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// txtUser
			// 
			this.txtUser.Enabled = false;
			this.txtUser.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.txtUser.Location = new System.Drawing.Point(16, 108);
			this.txtUser.Name = "txtUser";
			this.txtUser.Size = new System.Drawing.Size(422, 26);
			this.txtUser.TabIndex = 27;
			// 
			// lblUser
			// 
			this.lblUser.AutoSize = true;
			this.lblUser.Enabled = false;
			this.lblUser.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblUser.Location = new System.Drawing.Point(12, 84);
			this.lblUser.Name = "lblUser";
			this.lblUser.Size = new System.Drawing.Size(188, 20);
			this.lblUser.TabIndex = 32;
			this.lblUser.Text = "User (domain\\username):";
			// 
			// cboGroup
			// 
			this.cboGroup.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboGroup.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.cboGroup.FormattingEnabled = true;
			this.cboGroup.Location = new System.Drawing.Point(16, 50);
			this.cboGroup.Name = "cboGroup";
			this.cboGroup.Size = new System.Drawing.Size(422, 28);
			this.cboGroup.TabIndex = 25;
			this.cboGroup.SelectedIndexChanged += new System.EventHandler(this.cboGroup_Click);
			// 
			// lblGroup
			// 
			this.lblGroup.AutoSize = true;
			this.lblGroup.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblGroup.Location = new System.Drawing.Point(12, 26);
			this.lblGroup.Name = "lblGroup";
			this.lblGroup.Size = new System.Drawing.Size(58, 20);
			this.lblGroup.TabIndex = 31;
			this.lblGroup.Text = "Group:";
			// 
			// tblResults
			// 
			this.tblResults.AllowUserToOrderColumns = true;
			this.tblResults.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.tblResults.BackgroundColor = System.Drawing.Color.White;
			this.tblResults.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.EnableWithoutHeaderText;
			this.tblResults.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.tblResults.GridColor = System.Drawing.Color.Black;
			this.tblResults.ImeMode = System.Windows.Forms.ImeMode.On;
			this.tblResults.Location = new System.Drawing.Point(16, 158);
			this.tblResults.Name = "tblResults";
			this.tblResults.ReadOnly = true;
			this.tblResults.Size = new System.Drawing.Size(914, 453);
			this.tblResults.TabIndex = 26;
			this.tblResults.TabStop = false;
			// 
			// radioButtonSelezione1
			// 
			this.radioButtonSelezione1.AutoSize = true;
			this.radioButtonSelezione1.Checked = true;
			this.radioButtonSelezione1.Location = new System.Drawing.Point(459, 60);
			this.radioButtonSelezione1.Name = "radioButtonSelezione1";
			this.radioButtonSelezione1.Size = new System.Drawing.Size(117, 17);
			this.radioButtonSelezione1.TabIndex = 33;
			this.radioButtonSelezione1.TabStop = true;
			this.radioButtonSelezione1.Tag = "selezione";
			this.radioButtonSelezione1.Text = "Find users by group";
			this.radioButtonSelezione1.TextAlign = System.Drawing.ContentAlignment.TopLeft;
			this.radioButtonSelezione1.UseVisualStyleBackColor = true;
			this.radioButtonSelezione1.CheckedChanged += new System.EventHandler(this.radioButtonSelezione1_CheckedChanged);
			// 
			// radioButtonSelezione2
			// 
			this.radioButtonSelezione2.AutoSize = true;
			this.radioButtonSelezione2.Location = new System.Drawing.Point(459, 116);
			this.radioButtonSelezione2.Name = "radioButtonSelezione2";
			this.radioButtonSelezione2.Size = new System.Drawing.Size(117, 17);
			this.radioButtonSelezione2.TabIndex = 34;
			this.radioButtonSelezione2.Text = "Find groups by user";
			this.radioButtonSelezione2.UseVisualStyleBackColor = true;
			this.radioButtonSelezione2.CheckedChanged += new System.EventHandler(this.radioButtonSelezione2_CheckedChanged);
			// 
			// panel1
			// 
			this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.panel1.Controls.Add(this.btnExportCsv);
			this.panel1.Controls.Add(this.btnExportXml);
			this.panel1.Controls.Add(this.lblTotaleRecords);
			this.panel1.Controls.Add(this.btnExportExcel);
			this.panel1.Controls.Add(this.btnRefresh);
			this.panel1.Location = new System.Drawing.Point(670, 12);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(260, 140);
			this.panel1.TabIndex = 35;
			// 
			// btnExportCsv
			// 
			this.btnExportCsv.Location = new System.Drawing.Point(178, 50);
			this.btnExportCsv.Name = "btnExportCsv";
			this.btnExportCsv.Size = new System.Drawing.Size(80, 36);
			this.btnExportCsv.TabIndex = 40;
			this.btnExportCsv.Text = "EXPORT TO CSV (F7)";
			this.btnExportCsv.UseVisualStyleBackColor = true;
			this.btnExportCsv.Click += new System.EventHandler(this.btnExportCsv_Click);
			// 
			// btnExportXml
			// 
            this.btnExportXml.Location = new System.Drawing.Point(92, 50);
			this.btnExportXml.Name = "btnExportXml";
			this.btnExportXml.Size = new System.Drawing.Size(80, 36);
			this.btnExportXml.TabIndex = 38;
			this.btnExportXml.Text = "EXPORT TO XML (F4)";
			this.btnExportXml.UseVisualStyleBackColor = true;
			this.btnExportXml.Click += new System.EventHandler(this.btnExportXml_Click);
			// 
			// lblTotaleRecords
			// 
			this.lblTotaleRecords.AutoSize = true;
			this.lblTotaleRecords.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblTotaleRecords.Location = new System.Drawing.Point(15, 111);
			this.lblTotaleRecords.Name = "lblTotaleRecords";
			this.lblTotaleRecords.Size = new System.Drawing.Size(0, 20);
			this.lblTotaleRecords.TabIndex = 39;
			// 
			// btnExportExcel
			// 
			this.btnExportExcel.Location = new System.Drawing.Point(6, 50);
			this.btnExportExcel.Name = "btnExportExcel";
			this.btnExportExcel.Size = new System.Drawing.Size(80, 36);
			this.btnExportExcel.TabIndex = 37;
			this.btnExportExcel.Text = "EXPORT TO EXCEL (F3)";
			this.btnExportExcel.UseVisualStyleBackColor = true;
			this.btnExportExcel.Click += new System.EventHandler(this.btnExportExcel_Click);
			// 
			// btnRefresh
			// 
			this.btnRefresh.Location = new System.Drawing.Point(6, 10);
			this.btnRefresh.Name = "btnRefresh";
			this.btnRefresh.Size = new System.Drawing.Size(252, 36);
			this.btnRefresh.TabIndex = 36;
			this.btnRefresh.Text = "REFRESH (F5)";
			this.btnRefresh.UseVisualStyleBackColor = true;
			this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
			// 
			// UsersAndGroupsViewer
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(942, 623);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.radioButtonSelezione2);
			this.Controls.Add(this.radioButtonSelezione1);
			this.Controls.Add(this.txtUser);
			this.Controls.Add(this.lblUser);
			this.Controls.Add(this.cboGroup);
			this.Controls.Add(this.lblGroup);
			this.Controls.Add(this.tblResults);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.KeyPreview = true;
			this.Name = "UsersAndGroupsViewer";
			this.Text = " Users and Groups Viewer";
			this.Load += new System.EventHandler(this.UsersAndGroupsViewer_Load);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.UsersAndGroupsViewer_KeyDown);
			((System.ComponentModel.ISupportInitialize)(this.tblResults)).EndInit();
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
