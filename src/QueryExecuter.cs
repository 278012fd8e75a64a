/*
 * Runs the text of a query editor against a local database built from SharePoint lists, and
 * reports the outcome through form controls passed in at construction. The constructor only stores
 * those controls and a start time. executeQuery first moves itself onto the UI thread. It then
 * reads the table names in the query through either the web-service or the object-model helpers,
 * chosen by Common.sharepointAccess, and rebuilds the session's tables before running the query.
 * Finally it fills the grid, message box, labels and commit button, and for changing statements
 * either calls upgradeSharepointLists or enables manual commit.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;
using System.Data;
using System.Data.SqlClient;

namespace SharePointBySql
{
    /// <summary>
    /// This class provides the execution of queries to the program.
    /// </summary>
    class QueryExecuter
    {
        private CheckBox chkAutoCommit;
        private Button btnCommit;
        /// <summary>
        /// Fixed when the instance is built, so the elapsed time shown at the end is measured from
        /// construction, not from the start of executeQuery.
        /// </summary>
        private DateTime operationStart;
        private RichTextBoxPro txtQuery;
        private TabControl tabs;
        private DataGridView tblResults;
        private TextBox txtMessages;
        private Label lblStatus;
        private Label lblQueryFeedback;
        private Label lblTimeNeeded;
        private Label lblNumberOfRows;
        private Label lblStatusImage;
        private Label lblQueryFeedbackImage;

        #region Constructors

        public QueryExecuter(CheckBox chkAutoCommit, Button btnCommit, DateTime operationStart,
        RichTextBoxPro txtQuery, TabControl tabs, DataGridView tblResults, TextBox txtMessages,
        Label lblStatus, Label lblQueryFeedback, Label lblTimeNeeded, Label lblNumberOfRows,
        Label lblStatusImage, Label lblQueryFeedbackImage)
        {
            this.chkAutoCommit = chkAutoCommit;
            this.btnCommit = btnCommit;
            this.operationStart = operationStart;
            this.txtQuery = txtQuery;
            this.tabs = tabs;
            this.tblResults = tblResults;
            this.txtMessages = txtMessages;
            this.lblStatus = lblStatus;
            this.lblQueryFeedback = lblQueryFeedback;
            this.lblTimeNeeded = lblTimeNeeded;
            this.lblNumberOfRows = lblNumberOfRows;
            this.lblStatusImage = lblStatusImage;
            this.lblQueryFeedbackImage = lblQueryFeedbackImage;
        }
        #endregion

        #region executeQuery
        /// <summary>
        /// This method is used to start the query execution. First, it obtains the tables
        /// that are provided in the query, cleans the database and creates those tables,
        /// and then it starts the execution of the query and shows its result.
        /// </summary>
        public void executeQuery()
        {
            // Each check re-enters the whole method through Invoke on the thread that owns that
            // control and returns at once. Invoke waits for that call to finish. The re-entered
            // call runs on the UI thread, so it passes these checks and does the real work.
            if (this.chkAutoCommit.InvokeRequired)
            {
                this.chkAutoCommit.Invoke(new MethodInvoker(executeQuery));
                return;
            }
            if (this.btnCommit.InvokeRequired)
            {
                this.btnCommit.Invoke(new MethodInvoker(executeQuery));
                return;
            }
            if (this.txtQuery.InvokeRequired)
            {
                this.txtQuery.Invoke(new MethodInvoker(executeQuery));
                return;
            }
            if (this.tabs.InvokeRequired)
            {
                this.tabs.Invoke(new MethodInvoker(executeQuery));
                return;
            }
            if (this.tblResults.InvokeRequired)
            {
                this.tblResults.Invoke(new MethodInvoker(executeQuery));
                return;
            }
            if (this.txtMessages.InvokeRequired)
            {
                this.txtMessages.Invoke(new MethodInvoker(executeQuery));
                return;
            }
            if (this.lblStatus.InvokeRequired)
            {
                this.lblStatus.Invoke(new MethodInvoker(executeQuery));
                return;
            }
            if (this.lblTimeNeeded.InvokeRequired)
            {
                this.lblTimeNeeded.Invoke(new MethodInvoker(executeQuery));
                return;
            }
            if (this.lblNumberOfRows.InvokeRequired)
            {
                this.lblNumberOfRows.Invoke(new MethodInvoker(executeQuery));
                return;
            }
            if (this.lblStatusImage.InvokeRequired)
            {
                this.lblStatusImage.Invoke(new MethodInvoker(executeQuery));
                return;
            }
            if (this.lblQueryFeedbackImage.InvokeRequired)
            {
                this.lblQueryFeedbackImage.Invoke(new MethodInvoker(executeQuery));
                return;
            }
            // Whichever branch runs replaces this empty list, so its contents never reach the
            // database steps.
            List<TableInfo> tableInfoList = new List<TableInfo>();
            if (Common.sharepointAccess == Common.SharepointAccess.WebService)
            {
                tableInfoList = WS_Common.getTablesInQuery(this.txtQuery.Text);
            }
            else
            {
                tableInfoList = OM_Common.getTablesInQuery(this.txtQuery.Text);
            }
            //First, we must clean the database, because, in the db, may exist tables that aren't
            //necessary now.
            Common.cleanDatabaseAboutThisSession();
            // Tables are created from the distinct entries, so a list named twice in the query is
            // created once. The full list is still passed to formatQuery below.
            Common.createTablesDatabase(Common.getDistinctTableInfo(tableInfoList));

            // Comments are stripped from the editor text first, then the query is rewritten
            // against the table list. The auto-commit checkbox state goes along with it.
            QueryResult queryResult = Common.executeQueryOnDatabase(
                Common.formatQuery(
                Common.getQueryWithOutComments(this.txtQuery), tableInfoList),
                this.chkAutoCommit.Checked);

            if (queryResult.succeeded)
            {
                this.txtMessages.ForeColor = Color.Black;
                this.txtMessages.Text = queryResult.feedBackMessage;
                this.lblQueryFeedbackImage.Image = Common.imgQueryFeedbackSuccessfully;
                this.lblQueryFeedback.Text = "Query executed successfully";
                // A query with a result set binds its reordered and renamed columns to the grid
                // and switches to the first tab. The row label comes from rowsAffected, so 12 rows
                // shows "12 rows".
                if (!queryResult.isNonQuery)
                {
                    this.tblResults.DataSource = Common.orderColumnsPositionAndFormatColumnsName(queryResult.dataTable);
                    this.tblResults.Refresh();
                    this.tblResults.Update();
                    this.tabs.SelectedIndex = 0;
                    this.lblNumberOfRows.Text = "|@ToReplace@| rows".Replace("|@ToReplace@|", queryResult.rowsAffected.ToString());
                }
                else //There is no resultset
                {
                    // With no result set, an empty DataTable clears the grid and the second tab,
                    // holding the messages, is shown. If rows changed, " - (not committed)" is
                    // appended, and the commit step below may replace the whole label.
                    this.tblResults.DataSource = new DataTable();
                    this.tblResults.Update();
                    this.tabs.SelectedIndex = 1;
                    this.lblNumberOfRows.Text = "|@ToReplace@| rows".Replace("|@ToReplace@|", "0");
                    if (queryResult.rowsAffected != 0)
                    {
                        this.lblQueryFeedback.Text = this.lblQueryFeedback.Text + " - (not committed)";
                    }
                }
            }
            else
            {
                // On failure the grid is cleared and the message is shown in red on the second
                // tab. The commit step below is skipped, because it requires success.
                this.tblResults.DataSource = new DataTable();
                this.tblResults.Update();
                this.lblQueryFeedbackImage.Image = Common.imgQueryFeedbackError;
                this.lblQueryFeedback.Text = "Query completed with errors";
                this.txtMessages.ForeColor = Color.Red;
                this.txtMessages.Text = queryResult.feedBackMessage;
                this.tabs.SelectedIndex = 1;
                this.lblNumberOfRows.Text = "|@ToReplace@| rows".Replace("|@ToReplace@|", "0");
            }

            // Commit handling applies only to a successful statement that changed at least one
            // row. With auto-commit, the label switches to "(committed)" and the commit button is
            // disabled only when upgradeSharepointLists returns true. Otherwise the label keeps
            // "(not committed)". Without auto-commit, the button is enabled so the user can commit
            // later.
            if (queryResult.succeeded && queryResult.isNonQuery)
            {
                if (this.chkAutoCommit.Checked)
                {
                    if (queryResult.rowsAffected != 0)
                    {
                        if (Common.sharepointAccess == Common.SharepointAccess.WebService)
                        {
                            if (WS_Common.upgradeSharepointLists())
                            {
                                this.lblQueryFeedback.Text = "Query executed successfully - (committed)";
                                Common.setCommitDisabled(this.btnCommit);
                            }
                        }
                        else
                        {
                            if (OM_Common.upgradeSharepointLists())
                            {
                                this.lblQueryFeedback.Text = "Query executed successfully - (committed)";
                                Common.setCommitDisabled(this.btnCommit);
                            }
                        }
                    }
                }
                else
                {
                    if (queryResult.rowsAffected != 0)
                    {
                        Common.setCommitEnabled(this.btnCommit);
                    }
                }
            }

            DateTime operationEnd = DateTime.Now;
            TimeSpan operationNeeded = operationEnd - operationStart;
            // Builds hours:minutes:seconds:milliseconds with zero padding, so 1.5 seconds shows as
            // "00:00:01:500".
            this.lblTimeNeeded.Text = operationNeeded.Hours.ToString().PadLeft(2, '0') + ":" + operationNeeded.Minutes.ToString().PadLeft(2, '0')
                                            + ":" + operationNeeded.Seconds.ToString().PadLeft(2, '0') + ":" + operationNeeded.Milliseconds.ToString().PadLeft(3, '0');
            // The status is reset to ready on every path, error included, once the outcome has
            // been displayed.
            this.lblStatus.Text = "Status: Ready";
            this.lblStatusImage.Image = Common.imgStatusReady;
            this.txtQuery.DeselectAll();
        }
        #endregion

    }
}
