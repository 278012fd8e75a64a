/*
 * The main window opens the connection dialog when first shown and again from Connect. After OK,
 * TreeViewLoader fills the site tree on a background thread while the "Loading..." label stands in
 * its place. Execute, from the button or F5, gives the query editor and result controls to a
 * QueryExecuter running on another background thread. Commit picks WS_Common or OM_Common by the
 * access mode the dialog stored in Common.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace SharePointBySql
{
    public partial class MainForm : Form
    {
        public MainForm()
        {
            InitializeComponent();
        }

        private void MainForm_Shown(object sender, EventArgs e)
        {
            showConnectionDialog();
        }

        private void btnConnect_Click(object sender, EventArgs e)
        {
            showConnectionDialog();
        }

        // OK sets Common's state; the tree is then filled on a worker thread
        private void showConnectionDialog()
        {
            using (ConnectionDialog dialog = new ConnectionDialog())
            {
                // Cancel returns before the tree is hidden, so the current tree stays as it is.
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
            }
            tvSite.Visible = false;
            lblLoadingTreeView.Visible = true;
            Thread loader = new Thread(new TreeViewLoader(tvSite, lblLoadingTreeView).loadTreeView);
            // Background threads do not keep the process alive once the form closes.
            loader.IsBackground = true;
            loader.Start();
        }

        private void btnExecute_Click(object sender, EventArgs e)
        {
            lblStatus.Text = "Status: Executing query...";
            // The click time is passed in alongside every control the executer updates.
            QueryExecuter executer = new QueryExecuter(chkAutoCommit, btnCommit, DateTime.Now, txtQuery, tabs, tblResults, txtMessages,
                lblStatus, lblQueryFeedback, lblTimeNeeded, lblNumberOfRows, lblStatusImage, lblQueryFeedbackImage);
            Thread worker = new Thread(executer.executeQuery);
            worker.IsBackground = true;
            worker.Start();
        }

        private void MainForm_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview is on, so F5 reaches the form even while the query editor has focus.
            if (e.KeyCode == Keys.F5)
            {
                btnExecute_Click(sender, e);
            }
        }

        private void btnCommit_Click(object sender, EventArgs e)
        {
            bool committed;
            if (Common.sharepointAccess == Common.SharepointAccess.WebService)
            {
                committed = WS_Common.upgradeSharepointLists();
            }
            else
            {
                committed = OM_Common.upgradeSharepointLists();
            }
            // On false, the feedback text and the commit button are left unchanged.
            if (committed)
            {
                lblQueryFeedback.Text = "Query executed successfully - (committed)";
                Common.setCommitDisabled(btnCommit);
            }
        }

        private void btnUsersAndGroups_Click(object sender, EventArgs e)
        {
            // Modeless and owned by this form, so both stay usable.
            new UsersAndGroupsViewer().Show(this);
        }

        // user32 GetCaretPos exists only on Windows
        private void txtQuery_SelectionChanged(object sender, EventArgs e)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                lblCursorPosition.Text = "Ln " + CursorPosition.Line(txtQuery, txtQuery.SelectionStart) + ", Col " + CursorPosition.Column(txtQuery, txtQuery.SelectionStart);
            }
        }
    }
}
