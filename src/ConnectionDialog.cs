/*
 * Collects the SharePoint site address, the access mode, the SharePoint credentials and the SQL
 * Server connection settings, and on OK copies them all into the static Common fields that the
 * rest of the program reads. On load, the addresses kept by DAL_Setting<string> fill the combo
 * box. On OK an address not already stored is added to that store. Both checkbox handlers enable
 * their credential boxes only while the box is unchecked. This matches the designer's starting
 * state of checked boxes and disabled fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace SharePointBySql
{
    public partial class ConnectionDialog : Form
    {
        public ConnectionDialog()
        {
            InitializeComponent();
        }

        // the addresses used before
        private void ConnectionDialog_Load(object sender, EventArgs e)
        {
            List<Setting<string>> websites = null;
            try { websites = DAL_Setting<string>.GetAll(); }
            catch { } // a store that can't be read offers none
            if (websites != null)
            {
                cboWebsite.Items.AddRange(websites.Select(s => (object)s.Value).ToArray());
                // Count - 1 selects the last stored entry; an empty list gives -1, which leaves
                // nothing selected.
                cboWebsite.SelectedIndex = cboWebsite.Items.Count - 1;
            }
        }

        private void chkDefaultCredentials_CheckedChanged(object sender, EventArgs e)
        {
            txtUsername.Enabled = txtDomain.Enabled = txtPassword.Enabled = !chkDefaultCredentials.Checked;
        }

        private void chkWindowsAuthentication_CheckedChanged(object sender, EventArgs e)
        {
            txtDatabaseUsername.Enabled = txtDatabasePassword.Enabled = !chkWindowsAuthentication.Checked;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            string website = cboWebsite.Text.Trim();
            if (!website.EndsWith("/")) website += "/";

            // an address used for the first time is remembered; a store that can't be read is left as it is
            try
            {
                List<Setting<string>> websites = DAL_Setting<string>.GetAll();
                // A null result is treated like an empty store, so the address is inserted.
                if (websites == null || !websites.Any(s => s.Value == website))
                {
                    Setting<string> setting = new Setting<string>(null);
                    setting.Id = Guid.NewGuid().ToString();
                    setting.Value = website;
                    DAL_Setting<string>.Insert(new List<Setting<string>> { setting });
                }
            }
            catch { }

            Common.website = website;
            Common.ALL_SUBSITES_URL = null;
            Common.sharepointAccess = rdoWebServices.Checked ? Common.SharepointAccess.WebService : Common.SharepointAccess.ObjectModel;
            Common.useDefaultCredentials = chkDefaultCredentials.Checked;
            // These three are copied even when default credentials are checked; the disabled boxes
            // keep whatever text they held.
            Common.username = txtUsername.Text;
            Common.domain = txtDomain.Text;
            Common.password = txtPassword.Text;

            Common.databaseParameters = new DatabaseParameters();
            Common.databaseParameters.ServerName = txtServer.Text.Trim();
            Common.databaseParameters.DatabaseName = txtDatabase.Text.Trim();
            Common.databaseParameters.UseWindowsAuthentication = chkWindowsAuthentication.Checked;
            Common.databaseParameters.DatabaseUsername = txtDatabaseUsername.Text;
            Common.databaseParameters.DatabasePassword = txtDatabasePassword.Text;

            // btnOK has no DialogResult of its own, so the dialog closes only here, after every
            // Common field has been written.
            DialogResult = DialogResult.OK;
        }
    }
}
