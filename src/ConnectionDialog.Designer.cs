using System.Drawing;
using System.Windows.Forms;

namespace SharePointBySql
{
	public partial class ConnectionDialog : System.Windows.Forms.Form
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

		private System.Windows.Forms.Label lblWebsite;
		private System.Windows.Forms.ComboBox cboWebsite;
		private System.Windows.Forms.RadioButton rdoObjectModel;
		private System.Windows.Forms.RadioButton rdoWebServices;
		private System.Windows.Forms.CheckBox chkDefaultCredentials;
		private System.Windows.Forms.Label lblUsername;
		private System.Windows.Forms.TextBox txtUsername;
		private System.Windows.Forms.Label lblDomain;
		private System.Windows.Forms.TextBox txtDomain;
		private System.Windows.Forms.Label lblPassword;
		private System.Windows.Forms.TextBox txtPassword;
		private System.Windows.Forms.Label lblServer;
		private System.Windows.Forms.TextBox txtServer;
		private System.Windows.Forms.Label lblDatabase;
		private System.Windows.Forms.TextBox txtDatabase;
		private System.Windows.Forms.CheckBox chkWindowsAuthentication;
		private System.Windows.Forms.Label lblDatabaseUsername;
		private System.Windows.Forms.TextBox txtDatabaseUsername;
		private System.Windows.Forms.Label lblDatabasePassword;
		private System.Windows.Forms.TextBox txtDatabasePassword;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		private void InitializeComponent()
		{
			this.lblWebsite = new System.Windows.Forms.Label();
			this.cboWebsite = new System.Windows.Forms.ComboBox();
			this.rdoObjectModel = new System.Windows.Forms.RadioButton();
			this.rdoWebServices = new System.Windows.Forms.RadioButton();
			this.chkDefaultCredentials = new System.Windows.Forms.CheckBox();
			this.lblUsername = new System.Windows.Forms.Label();
			this.txtUsername = new System.Windows.Forms.TextBox();
			this.lblDomain = new System.Windows.Forms.Label();
			this.txtDomain = new System.Windows.Forms.TextBox();
			this.lblPassword = new System.Windows.Forms.Label();
			this.txtPassword = new System.Windows.Forms.TextBox();
			this.lblServer = new System.Windows.Forms.Label();
			this.txtServer = new System.Windows.Forms.TextBox();
			this.lblDatabase = new System.Windows.Forms.Label();
			this.txtDatabase = new System.Windows.Forms.TextBox();
			this.chkWindowsAuthentication = new System.Windows.Forms.CheckBox();
			this.lblDatabaseUsername = new System.Windows.Forms.Label();
			this.txtDatabaseUsername = new System.Windows.Forms.TextBox();
			this.lblDatabasePassword = new System.Windows.Forms.Label();
			this.txtDatabasePassword = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblWebsite
			// 
			this.lblWebsite.AutoSize = true;
			this.lblWebsite.Location = new System.Drawing.Point(13, 12);
			this.lblWebsite.Text = "SharePoint site:";
			this.lblWebsite.Name = "lblWebsite";
			// 
			// cboWebsite
			// 
			this.cboWebsite.FormattingEnabled = true;
			this.cboWebsite.Location = new System.Drawing.Point(16, 30);
			this.cboWebsite.Size = new System.Drawing.Size(420, 21);
			this.cboWebsite.Name = "cboWebsite";
			// 
			// rdoObjectModel
			// 
			this.rdoObjectModel.AutoSize = true;
			this.rdoObjectModel.Checked = true;
			this.rdoObjectModel.Location = new System.Drawing.Point(16, 62);
			this.rdoObjectModel.TabStop = true;
			this.rdoObjectModel.Text = "Object model";
			this.rdoObjectModel.Name = "rdoObjectModel";
			// 
			// rdoWebServices
			// 
			this.rdoWebServices.AutoSize = true;
			this.rdoWebServices.Location = new System.Drawing.Point(160, 62);
			this.rdoWebServices.Text = "Web services";
			this.rdoWebServices.Name = "rdoWebServices";
			// 
			// chkDefaultCredentials
			// 
			this.chkDefaultCredentials.AutoSize = true;
			this.chkDefaultCredentials.Checked = true;
			this.chkDefaultCredentials.Location = new System.Drawing.Point(16, 90);
			this.chkDefaultCredentials.Text = "Default credentials";
			this.chkDefaultCredentials.Name = "chkDefaultCredentials";
			this.chkDefaultCredentials.CheckedChanged += new System.EventHandler(this.chkDefaultCredentials_CheckedChanged);
			// 
			// lblUsername
			// 
			this.lblUsername.AutoSize = true;
			this.lblUsername.Location = new System.Drawing.Point(13, 119);
			this.lblUsername.Text = "User:";
			this.lblUsername.Name = "lblUsername";
			// 
			// txtUsername
			// 
			this.txtUsername.Location = new System.Drawing.Point(100, 116);
			this.txtUsername.Size = new System.Drawing.Size(150, 20);
			this.txtUsername.Enabled = false;
			this.txtUsername.Name = "txtUsername";
			// 
			// lblDomain
			// 
			this.lblDomain.AutoSize = true;
			this.lblDomain.Location = new System.Drawing.Point(260, 119);
			this.lblDomain.Text = "Domain:";
			this.lblDomain.Name = "lblDomain";
			// 
			// txtDomain
			// 
			this.txtDomain.Location = new System.Drawing.Point(320, 116);
			this.txtDomain.Size = new System.Drawing.Size(116, 20);
			this.txtDomain.Enabled = false;
			this.txtDomain.Name = "txtDomain";
			// 
			// lblPassword
			// 
			this.lblPassword.AutoSize = true;
			this.lblPassword.Location = new System.Drawing.Point(13, 145);
			this.lblPassword.Text = "Password:";
			this.lblPassword.Name = "lblPassword";
			// 
			// txtPassword
			// 
			this.txtPassword.Location = new System.Drawing.Point(100, 142);
			this.txtPassword.Size = new System.Drawing.Size(150, 20);
			this.txtPassword.Enabled = false;
			this.txtPassword.UseSystemPasswordChar = true;
			this.txtPassword.Name = "txtPassword";
			// 
			// lblServer
			// 
			this.lblServer.AutoSize = true;
			this.lblServer.Location = new System.Drawing.Point(13, 183);
			this.lblServer.Text = "SQL Server:";
			this.lblServer.Name = "lblServer";
			// 
			// txtServer
			// 
			this.txtServer.Location = new System.Drawing.Point(100, 180);
			this.txtServer.Size = new System.Drawing.Size(336, 20);
			this.txtServer.Text = "localhost";
			this.txtServer.Name = "txtServer";
			// 
			// lblDatabase
			// 
			this.lblDatabase.AutoSize = true;
			this.lblDatabase.Location = new System.Drawing.Point(13, 209);
			this.lblDatabase.Text = "Database:";
			this.lblDatabase.Name = "lblDatabase";
			// 
			// txtDatabase
			// 
			this.txtDatabase.Location = new System.Drawing.Point(100, 206);
			this.txtDatabase.Size = new System.Drawing.Size(336, 20);
			this.txtDatabase.Text = "SharePointBySql";
			this.txtDatabase.Name = "txtDatabase";
			// 
			// chkWindowsAuthentication
			// 
			this.chkWindowsAuthentication.AutoSize = true;
			this.chkWindowsAuthentication.Checked = true;
			this.chkWindowsAuthentication.Location = new System.Drawing.Point(16, 234);
			this.chkWindowsAuthentication.Text = "Windows authentication";
			this.chkWindowsAuthentication.Name = "chkWindowsAuthentication";
			this.chkWindowsAuthentication.CheckedChanged += new System.EventHandler(this.chkWindowsAuthentication_CheckedChanged);
			// 
			// lblDatabaseUsername
			// 
			this.lblDatabaseUsername.AutoSize = true;
			this.lblDatabaseUsername.Location = new System.Drawing.Point(13, 263);
			this.lblDatabaseUsername.Text = "DB user:";
			this.lblDatabaseUsername.Name = "lblDatabaseUsername";
			// 
			// txtDatabaseUsername
			// 
			this.txtDatabaseUsername.Location = new System.Drawing.Point(100, 260);
			this.txtDatabaseUsername.Size = new System.Drawing.Size(150, 20);
			this.txtDatabaseUsername.Enabled = false;
			this.txtDatabaseUsername.Name = "txtDatabaseUsername";
			// 
			// lblDatabasePassword
			// 
			this.lblDatabasePassword.AutoSize = true;
			this.lblDatabasePassword.Location = new System.Drawing.Point(13, 289);
			this.lblDatabasePassword.Text = "DB password:";
			this.lblDatabasePassword.Name = "lblDatabasePassword";
			// 
			// txtDatabasePassword
			// 
			this.txtDatabasePassword.Location = new System.Drawing.Point(100, 286);
			this.txtDatabasePassword.Size = new System.Drawing.Size(150, 20);
			this.txtDatabasePassword.Enabled = false;
			this.txtDatabasePassword.UseSystemPasswordChar = true;
			this.txtDatabasePassword.Name = "txtDatabasePassword";
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(270, 322);
			this.btnOK.Size = new System.Drawing.Size(80, 28);
			this.btnOK.Text = "OK";
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Name = "btnOK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(356, 322);
			this.btnCancel.Size = new System.Drawing.Size(80, 28);
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Name = "btnCancel";
			// 
			// ConnectionDialog
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(452, 362);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Connect to SharePoint";
			this.Controls.Add(this.lblWebsite);
			this.Controls.Add(this.cboWebsite);
			this.Controls.Add(this.rdoObjectModel);
			this.Controls.Add(this.rdoWebServices);
			this.Controls.Add(this.chkDefaultCredentials);
			this.Controls.Add(this.lblUsername);
			this.Controls.Add(this.txtUsername);
			this.Controls.Add(this.lblDomain);
			this.Controls.Add(this.txtDomain);
			this.Controls.Add(this.lblPassword);
			this.Controls.Add(this.txtPassword);
			this.Controls.Add(this.lblServer);
			this.Controls.Add(this.txtServer);
			this.Controls.Add(this.lblDatabase);
			this.Controls.Add(this.txtDatabase);
			this.Controls.Add(this.chkWindowsAuthentication);
			this.Controls.Add(this.lblDatabaseUsername);
			this.Controls.Add(this.txtDatabaseUsername);
			this.Controls.Add(this.lblDatabasePassword);
			this.Controls.Add(this.txtDatabasePassword);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.Name = "ConnectionDialog";
			this.Load += new System.EventHandler(this.ConnectionDialog_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
