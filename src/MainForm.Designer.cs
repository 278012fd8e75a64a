using System.Drawing;
using System.Windows.Forms;

namespace SharePointBySql
{
	public partial class MainForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components = null;

		//Form overrides dispose to clean up the component list.
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private System.Windows.Forms.Panel pnlToolbar;
		private System.Windows.Forms.Button btnConnect;
		private System.Windows.Forms.Button btnExecute;
		private System.Windows.Forms.CheckBox chkAutoCommit;
		private System.Windows.Forms.Button btnCommit;
		private System.Windows.Forms.Button btnUsersAndGroups;
		private System.Windows.Forms.TreeView tvSite;
		private System.Windows.Forms.Label lblLoadingTreeView;
		private SharePointBySql.RichTextBoxPro txtQuery;
		private System.Windows.Forms.TabControl tabs;
		private System.Windows.Forms.TabPage tabResults;
		private System.Windows.Forms.DataGridView tblResults;
		private System.Windows.Forms.TabPage tabMessages;
		private System.Windows.Forms.TextBox txtMessages;
		private System.Windows.Forms.Panel pnlStatus;
		private System.Windows.Forms.Label lblStatusImage;
		private System.Windows.Forms.Label lblStatus;
		private System.Windows.Forms.Label lblQueryFeedbackImage;
		private System.Windows.Forms.Label lblQueryFeedback;
		private System.Windows.Forms.Label lblTimeNeeded;
		private System.Windows.Forms.Label lblNumberOfRows;
		private System.Windows.Forms.Label lblCursorPosition;

		private void InitializeComponent()
		{
			this.pnlToolbar = new System.Windows.Forms.Panel();
			this.btnConnect = new System.Windows.Forms.Button();
			this.btnExecute = new System.Windows.Forms.Button();
			this.chkAutoCommit = new System.Windows.Forms.CheckBox();
			this.btnCommit = new System.Windows.Forms.Button();
			this.btnUsersAndGroups = new System.Windows.Forms.Button();
			this.tvSite = new System.Windows.Forms.TreeView();
			this.lblLoadingTreeView = new System.Windows.Forms.Label();
			this.txtQuery = new SharePointBySql.RichTextBoxPro();
			this.tabs = new System.Windows.Forms.TabControl();
			this.tabResults = new System.Windows.Forms.TabPage();
			this.tblResults = new System.Windows.Forms.DataGridView();
			this.tabMessages = new System.Windows.Forms.TabPage();
			this.txtMessages = new System.Windows.Forms.TextBox();
			this.pnlStatus = new System.Windows.Forms.Panel();
			this.lblStatusImage = new System.Windows.Forms.Label();
			this.lblStatus = new System.Windows.Forms.Label();
			this.lblQueryFeedbackImage = new System.Windows.Forms.Label();
			this.lblQueryFeedback = new System.Windows.Forms.Label();
			this.lblTimeNeeded = new System.Windows.Forms.Label();
			this.lblNumberOfRows = new System.Windows.Forms.Label();
			this.lblCursorPosition = new System.Windows.Forms.Label();
			this.pnlToolbar.SuspendLayout();
			this.tabs.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.tblResults)).BeginInit();
			this.pnlStatus.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlToolbar
			// 
			this.pnlToolbar.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlToolbar.Location = new System.Drawing.Point(0, 0);
			this.pnlToolbar.Size = new System.Drawing.Size(1000, 40);
			this.pnlToolbar.Name = "pnlToolbar";
			// 
			// btnConnect
			// 
			this.btnConnect.Location = new System.Drawing.Point(8, 6);
			this.btnConnect.Size = new System.Drawing.Size(110, 28);
			this.btnConnect.Text = "CONNECT...";
			this.btnConnect.UseVisualStyleBackColor = true;
			this.btnConnect.Name = "btnConnect";
			this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
			// 
			// btnExecute
			// 
			this.btnExecute.Location = new System.Drawing.Point(126, 6);
			this.btnExecute.Size = new System.Drawing.Size(110, 28);
			this.btnExecute.Text = "EXECUTE (F5)";
			this.btnExecute.UseVisualStyleBackColor = true;
			this.btnExecute.Name = "btnExecute";
			this.btnExecute.Click += new System.EventHandler(this.btnExecute_Click);
			// 
			// chkAutoCommit
			// 
			this.chkAutoCommit.AutoSize = true;
			this.chkAutoCommit.Location = new System.Drawing.Point(250, 12);
			this.chkAutoCommit.Text = "Auto-commit";
			this.chkAutoCommit.Name = "chkAutoCommit";
			// 
			// btnCommit
			// 
			this.btnCommit.Enabled = false;
			this.btnCommit.Location = new System.Drawing.Point(350, 6);
			this.btnCommit.Size = new System.Drawing.Size(110, 28);
			this.btnCommit.Text = "COMMIT";
			this.btnCommit.UseVisualStyleBackColor = true;
			this.btnCommit.Name = "btnCommit";
			this.btnCommit.Click += new System.EventHandler(this.btnCommit_Click);
			// 
			// btnUsersAndGroups
			// 
			this.btnUsersAndGroups.Location = new System.Drawing.Point(474, 6);
			this.btnUsersAndGroups.Size = new System.Drawing.Size(150, 28);
			this.btnUsersAndGroups.Text = "USERS AND GROUPS";
			this.btnUsersAndGroups.UseVisualStyleBackColor = true;
			this.btnUsersAndGroups.Name = "btnUsersAndGroups";
			this.btnUsersAndGroups.Click += new System.EventHandler(this.btnUsersAndGroups_Click);
			// 
			// tvSite
			// 
			this.tvSite.Dock = System.Windows.Forms.DockStyle.Left;
			this.tvSite.Location = new System.Drawing.Point(0, 40);
			this.tvSite.ShowNodeToolTips = true;
			this.tvSite.Size = new System.Drawing.Size(260, 636);
			this.tvSite.Name = "tvSite";
			// 
			// lblLoadingTreeView
			// 
			this.lblLoadingTreeView.Dock = System.Windows.Forms.DockStyle.Left;
			this.lblLoadingTreeView.Location = new System.Drawing.Point(0, 40);
			this.lblLoadingTreeView.Size = new System.Drawing.Size(260, 636);
			this.lblLoadingTreeView.Text = "Loading...";
			this.lblLoadingTreeView.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.lblLoadingTreeView.Visible = false;
			this.lblLoadingTreeView.Name = "lblLoadingTreeView";
			// 
			// txtQuery
			// 
			this.txtQuery.AcceptsTab = true;
			this.txtQuery.Dock = System.Windows.Forms.DockStyle.Top;
			this.txtQuery.Font = new System.Drawing.Font("Courier New", 10F);
			this.txtQuery.Location = new System.Drawing.Point(260, 40);
			this.txtQuery.Size = new System.Drawing.Size(740, 240);
			this.txtQuery.Name = "txtQuery";
			this.txtQuery.SelectionChanged += new System.EventHandler(this.txtQuery_SelectionChanged);
			// 
			// tabs
			// 
			this.tabs.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabs.Location = new System.Drawing.Point(260, 280);
			this.tabs.SelectedIndex = 0;
			this.tabs.Size = new System.Drawing.Size(740, 396);
			this.tabs.Name = "tabs";
			// 
			// tabResults
			// 
			this.tabResults.Location = new System.Drawing.Point(4, 22);
			this.tabResults.Size = new System.Drawing.Size(732, 370);
			this.tabResults.Text = "Results";
			this.tabResults.UseVisualStyleBackColor = true;
			this.tabResults.Name = "tabResults";
			// 
			// tblResults
			// 
			this.tblResults.AllowUserToAddRows = false;
			this.tblResults.BackgroundColor = System.Drawing.Color.White;
			this.tblResults.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.tblResults.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tblResults.Location = new System.Drawing.Point(0, 0);
			this.tblResults.ReadOnly = true;
			this.tblResults.Size = new System.Drawing.Size(732, 370);
			this.tblResults.Name = "tblResults";
			// 
			// tabMessages
			// 
			this.tabMessages.Location = new System.Drawing.Point(4, 22);
			this.tabMessages.Size = new System.Drawing.Size(732, 370);
			this.tabMessages.Text = "Messages";
			this.tabMessages.UseVisualStyleBackColor = true;
			this.tabMessages.Name = "tabMessages";
			// 
			// txtMessages
			// 
			this.txtMessages.Dock = System.Windows.Forms.DockStyle.Fill;
			this.txtMessages.Location = new System.Drawing.Point(0, 0);
			this.txtMessages.Multiline = true;
			this.txtMessages.ReadOnly = true;
			this.txtMessages.Size = new System.Drawing.Size(732, 370);
			this.txtMessages.Name = "txtMessages";
			// 
			// pnlStatus
			// 
			this.pnlStatus.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlStatus.Location = new System.Drawing.Point(0, 676);
			this.pnlStatus.Size = new System.Drawing.Size(1000, 24);
			this.pnlStatus.Name = "pnlStatus";
			// 
			// lblStatusImage
			// 
			this.lblStatusImage.Location = new System.Drawing.Point(4, 4);
			this.lblStatusImage.Size = new System.Drawing.Size(18, 16);
			this.lblStatusImage.Text = "";
			this.lblStatusImage.Name = "lblStatusImage";
			// 
			// lblStatus
			// 
			this.lblStatus.Location = new System.Drawing.Point(28, 4);
			this.lblStatus.Size = new System.Drawing.Size(150, 16);
			this.lblStatus.Text = "Status: Ready";
			this.lblStatus.Name = "lblStatus";
			// 
			// lblQueryFeedbackImage
			// 
			this.lblQueryFeedbackImage.Location = new System.Drawing.Point(184, 4);
			this.lblQueryFeedbackImage.Size = new System.Drawing.Size(18, 16);
			this.lblQueryFeedbackImage.Text = "";
			this.lblQueryFeedbackImage.Name = "lblQueryFeedbackImage";
			// 
			// lblQueryFeedback
			// 
			this.lblQueryFeedback.Location = new System.Drawing.Point(208, 4);
			this.lblQueryFeedback.Size = new System.Drawing.Size(330, 16);
			this.lblQueryFeedback.Text = "";
			this.lblQueryFeedback.Name = "lblQueryFeedback";
			// 
			// lblTimeNeeded
			// 
			this.lblTimeNeeded.Location = new System.Drawing.Point(544, 4);
			this.lblTimeNeeded.Size = new System.Drawing.Size(100, 16);
			this.lblTimeNeeded.Text = "00:00:00:000";
			this.lblTimeNeeded.Name = "lblTimeNeeded";
			// 
			// lblNumberOfRows
			// 
			this.lblNumberOfRows.Location = new System.Drawing.Point(650, 4);
			this.lblNumberOfRows.Size = new System.Drawing.Size(100, 16);
			this.lblNumberOfRows.Text = "0 rows";
			this.lblNumberOfRows.Name = "lblNumberOfRows";
			// 
			// lblCursorPosition
			// 
			this.lblCursorPosition.Location = new System.Drawing.Point(756, 4);
			this.lblCursorPosition.Size = new System.Drawing.Size(120, 16);
			this.lblCursorPosition.Text = "";
			this.lblCursorPosition.Name = "lblCursorPosition";
			this.pnlToolbar.Controls.Add(this.btnConnect);
			this.pnlToolbar.Controls.Add(this.btnExecute);
			this.pnlToolbar.Controls.Add(this.chkAutoCommit);
			this.pnlToolbar.Controls.Add(this.btnCommit);
			this.pnlToolbar.Controls.Add(this.btnUsersAndGroups);
			this.tabs.Controls.Add(this.tabResults);
			this.tabs.Controls.Add(this.tabMessages);
			this.tabResults.Controls.Add(this.tblResults);
			this.tabMessages.Controls.Add(this.txtMessages);
			this.pnlStatus.Controls.Add(this.lblStatusImage);
			this.pnlStatus.Controls.Add(this.lblStatus);
			this.pnlStatus.Controls.Add(this.lblQueryFeedbackImage);
			this.pnlStatus.Controls.Add(this.lblQueryFeedback);
			this.pnlStatus.Controls.Add(this.lblTimeNeeded);
			this.pnlStatus.Controls.Add(this.lblNumberOfRows);
			this.pnlStatus.Controls.Add(this.lblCursorPosition);
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(1000, 700);
			this.KeyPreview = true;
			this.Text = "SharePointBySql";
			this.Controls.Add(this.tabs);
			this.Controls.Add(this.txtQuery);
			this.Controls.Add(this.lblLoadingTreeView);
			this.Controls.Add(this.tvSite);
			this.Controls.Add(this.pnlStatus);
			this.Controls.Add(this.pnlToolbar);
			this.Name = "MainForm";
			this.Shown += new System.EventHandler(this.MainForm_Shown);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MainForm_KeyDown);
			this.pnlToolbar.ResumeLayout(false);
			this.pnlToolbar.PerformLayout();
			this.tabs.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.tblResults)).EndInit();
			this.pnlStatus.ResumeLayout(false);
			this.ResumeLayout(false);

		}
	}
}
