/*
 * Lets the user look up the members of a SharePoint group or the groups of a user, and export the
 * grid. refreshResults is the single query path; the Refresh button, F5 and a change of group
 * selection all lead to it. Common.sharepointAccess picks the backend each time: the web-service
 * helpers return an XmlNode, which is turned into grid rows by hand, while the object-model
 * helpers return a DataTable bound as the grid's DataSource. The radio buttons decide which input
 * is read. Export buttons and F3/F4/F7 copy the grid into a DataSet through Common first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Xml;

namespace SharePointBySql
{
    public partial class UsersAndGroupsViewer : Form
    {
        public UsersAndGroupsViewer()
        {
            InitializeComponent();
        }

        private void btnExportExcel_Click(System.Object sender, System.EventArgs e)
        {
            Common.exportToExcel(Common.getDataSetFromDataGridView(tblResults));
        }

        private void btnExportXml_Click(System.Object sender, System.EventArgs e)
        {
            Common.exportToXml(Common.getDataSetFromDataGridView(tblResults));
        }

        private void btnExportCsv_Click(object sender, EventArgs e)
        {
            // CSV export takes one DataTable, so only the first table is written, and nothing
            // happens when the conversion yields no DataSet or no tables.
            DataSet dsResults = Common.getDataSetFromDataGridView(tblResults);
            if (dsResults != null && dsResults.Tables.Count > 0)
            {
                Common.exportToCsv(dsResults.Tables[0]);
            }
        }

        /// <summary>
        /// Turns on the user input and turns off the group list, so the enabled controls match the
        /// "groups by user" mode that refreshResults will read.
        /// </summary>
        private void radioButtonSelezione2_CheckedChanged(System.Object sender, System.EventArgs e)
        {
            txtUser.Enabled = true;
            lblUser.Enabled = true;
            cboGroup.Enabled = false;
            lblGroup.Enabled = false;
        }

        private void radioButtonSelezione1_CheckedChanged(System.Object sender, System.EventArgs e)
        {
            txtUser.Enabled = false;
            lblUser.Enabled = false;
            cboGroup.Enabled = true;
            lblGroup.Enabled = true;
        }

        private void btnRefresh_Click(System.Object sender, System.EventArgs e)
        {
            refreshResults();
        }

        private void UsersAndGroupsViewer_Load(object sender, EventArgs e)
        {
            // The group list comes from the same backend that refreshResults will later query, so
            // the names offered match what that backend accepts.
            List<string> listaGroups = new List<string>();

            if (Common.sharepointAccess == Common.SharepointAccess.WebService)
            {
                listaGroups = WS_Common.getGroups();
            }
            else
            {
                listaGroups = OM_Common.getGroups();
            }

            for (int i = 0; i < listaGroups.Count; i++)
            {
                cboGroup.Items.Add(listaGroups[i]);
            }
        }

        /// <summary>
        /// KeyPreview is set on the form, so these keys reach it even when a child control has
        /// focus. Keys are matched by the name of their Keys value, for example Keys.F5 gives "F5".
        /// </summary>
        private void UsersAndGroupsViewer_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode.ToString().Trim().ToUpper().Equals("F5") == true)
            {
                refreshResults();
            }
            else if (e.KeyCode.ToString().Trim().ToUpper().Equals("F4") == true)
            {
                Common.exportToXml(Common.getDataSetFromDataGridView(tblResults));
            }
            else if (e.KeyCode.ToString().Trim().ToUpper().Equals("F3") == true)
            {
                Common.exportToExcel(Common.getDataSetFromDataGridView(tblResults));
            }
            else if (e.KeyCode.ToString().Trim().ToUpper().Equals("F7") == true)
            {
                DataSet dsResults = Common.getDataSetFromDataGridView(tblResults);
                if (dsResults != null && dsResults.Tables.Count > 0)
                {
                    Common.exportToCsv(dsResults.Tables[0]);
                }
            }
        }

        /// <summary>
        /// Rebuilds the grid from scratch: any previous columns, rows and count are cleared even
        /// when xmlNode is null or empty.
        /// </summary>
        private void tblResults_DataBind_Users(XmlNode xmlNode)
        {
            tblResults.Rows.Clear(); tblResults.Columns.Clear();
            lblTotaleRecords.Text = "";

            if (xmlNode != null && xmlNode.OuterXml.Length > 0)
            {
                XmlDocument xDoc = new XmlDocument();
                // Reloading the node's OuterXml into its own document limits GetElementsByTagName
                // to this result and not to the document that held it.
                xDoc.LoadXml(xmlNode.OuterXml);

                XmlNodeList xPrincipali = xDoc.GetElementsByTagName("User");
                bool impostato = false;
                int contaRighe = 0;

                for (int i = 0; i < xPrincipali.Count; i++)
                {
                    // Columns are created once, from the first User element's attributes.
                    if (impostato == false)
                    {
                        foreach (XmlAttribute attributo in xPrincipali[i].Attributes)
                        {
                            tblResults.Columns.Add(attributo.Name, attributo.Name);
                        }
                        impostato = true;
                    }

                    // The grid was emptied above, so the row added here has index i.
                    tblResults.Rows.Add();
                    foreach (XmlAttribute attributo in xPrincipali[i].Attributes)
                    {
                        // Cells are filled by attribute position; contaRighe is the column index
                        // and is reset for each element. Example: a first User with attributes ID
                        // and Name gives columns ID and Name, and each later User's first
                        // attribute goes under ID and its second under Name.
                        tblResults.Rows[i].Cells[contaRighe].Value = attributo.Value; contaRighe += 1;
                    }
                    contaRighe = 0;
                }

                lblTotaleRecords.Text = "Users of this group: " + xPrincipali.Count;
            }
        }

        /// <summary>
        /// Same procedure as the XML overload for users, but over Group elements and with a groups
        /// caption.
        /// </summary>
        private void tblResults_DataBind_Groups(XmlNode xmlNode)
        {
            tblResults.Rows.Clear(); tblResults.Columns.Clear();
            lblTotaleRecords.Text = "";

            if (xmlNode != null && xmlNode.OuterXml.Length > 0)
            {
                XmlDocument xDoc = new XmlDocument();
                xDoc.LoadXml(xmlNode.OuterXml);

                XmlNodeList xPrincipali = xDoc.GetElementsByTagName("Group");
                bool impostato = false;
                int contaRighe = 0;

                for (int i = 0; i < xPrincipali.Count; i++)
                {
                    if (impostato == false)
                    {
                        foreach (XmlAttribute attributo in xPrincipali[i].Attributes)
                        {
                            tblResults.Columns.Add(attributo.Name, attributo.Name);
                        }
                        impostato = true;
                    }

                    tblResults.Rows.Add();
                    foreach (XmlAttribute attributo in xPrincipali[i].Attributes)
                    {
                        tblResults.Rows[i].Cells[contaRighe].Value = attributo.Value; contaRighe += 1;
                    }
                    contaRighe = 0;
                }

                lblTotaleRecords.Text = "Groups of this user: " + xPrincipali.Count;
            }
        }

        /// <summary>
        /// Object-model path: the table is bound directly, so its columns come from the DataTable;
        /// a null table shows a count of 0.
        /// </summary>
        private void tblResults_DataBind_Users(DataTable dataTable)
        {
            tblResults.DataSource = dataTable; tblResults.Refresh();

            int recordTotali = 0;
            if (dataTable != null)
            {
                recordTotali = dataTable.Rows.Count;
            }
            lblTotaleRecords.Text = "Users of this group: " + recordTotali;
        }

        private void tblResults_DataBind_Groups(DataTable dataTable)
        {
            tblResults.DataSource = dataTable; tblResults.Refresh();

            int recordTotali = 0;
            if (dataTable != null)
            {
                recordTotali = dataTable.Rows.Count;
            }
            lblTotaleRecords.Text = "Groups of this user: " + recordTotali;
        }

        /// <summary>
        /// Reads the mode from the radio buttons, requires non-blank trimmed input for that mode,
        /// and stops with an alert before any query when it is missing.
        /// </summary>
        private void refreshResults()
        {
            XmlNode xmlNode = null; DataTable dataTable = null;

            if (radioButtonSelezione1.Checked == true)
            {
                if (cboGroup.Text.Trim().Equals("") == true)
                {
                    Common.showAlert("SharePointBySql", "Select group!", false, String.Empty, String.Empty); return;
                }

                if (Common.sharepointAccess == Common.SharepointAccess.WebService)
                {
                    // The web-service path returns XML, so the XmlNode overload of the binder is
                    // chosen; the other branch uses the DataTable overload.
                    xmlNode = WS_Common.getUsersOfGroup(cboGroup.Text.Trim()); 
                    tblResults_DataBind_Users(xmlNode);
                }
                else
                {
                    dataTable = OM_Common.getUsersOfGroup(cboGroup.Text.Trim());
                    tblResults_DataBind_Users(dataTable);
                }
            }
            else if (radioButtonSelezione2.Checked == true)
            {
                if (txtUser.Text.Trim().Equals("") == true)
                {
                    Common.showAlert("SharePointBySql", "Insert user!", false, String.Empty, String.Empty); return;
                }

                if (Common.sharepointAccess == Common.SharepointAccess.WebService)
                {
                    xmlNode = WS_Common.getGroupsOfUser(txtUser.Text.Trim()); 
                    tblResults_DataBind_Groups(xmlNode);
                }
                else
                {
                    dataTable = OM_Common.getGroupsOfUser(txtUser.Text.Trim());
                    tblResults_DataBind_Groups(dataTable);
                }
            }
        }

        /// <summary>
        /// Wired to SelectedIndexChanged, so choosing a group reruns the query without pressing
        /// Refresh.
        /// </summary>
        private void cboGroup_Click(object sender, EventArgs e)
        {
            refreshResults();
        }
    }
}
