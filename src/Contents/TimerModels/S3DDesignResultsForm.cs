/*
 * Shows member design ratios in a tab. The grid is built from the design result JSON by
 * DesignDisplayUtil.GetRatioList and S3DResultDisplayUtil.ConvertListToDataTable. Building it also
 * fills reportDict, which later link-cell clicks use to find each member's report. A status text
 * box filters the rows, and a Download button exports the grid to Excel through
 * ExcelExporterService. The select-all handlers act on checkboxes placed directly on the downloads
 * tab.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using System.Data;
using System.Drawing;
using CommunityToolkit.Mvvm.Input;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using NorteTec.Models;
using NorteTec.Services;
using System.Diagnostics;
using System.Text;
using System.Runtime.CompilerServices;
using NorteTec.Util;
using ElleTro.Services;

namespace NorteTec.Forms

{
    internal class S3DDesignResultsForm : Form

    {
        private System.ComponentModel.Container components = null;

        JObject designResuObject;
        JObject inputJsonObject;
        System.Windows.Forms.Label tab1Label1;
        TabPage downloadsTabPage;
        TabPage designMembRatTabPage;
        private System.Windows.Forms.TabControl tabControl1;
        private DataGridView memDesRatiosDataGrid;
        private string fullPath;
        internal CheckBox selectAllDownloads;

        String viewLink;
        String downloadLink;
        String htmlDownloadLink;
        private TextBox statusTextBox;
        private Label statusLabel;
        private Button downloadDTRptBut;
        const string DOWNLOADS = "Downloads";
        const string DOWNLOAD_LINK_SUB_PORTION = "Download-";
        const string FAIL_STATUS = "Fail";
        const string PASS_STATUS = "Pass";
        /// <summary>
        /// Maps member ID to report link. GetRatiosDataTable replaces this instance through its out
        /// argument.
        /// </summary>
        internal Dictionary<string, string> reportDict = new Dictionary<string, string>();

        /// <summary>
        /// Pre-incremented, so the downloads tab gets TabIndex 1 and the ratios tab 2.
        /// </summary>
        internal int tabCounter;
        private  JObject resultObject;

        /// <summary>
        /// The fields must be set before InitializeComponent. Building the grid's DataSource reads
        /// designResuObject.
        /// </summary>
        public S3DDesignResultsForm(JObject designResuObject,  JObject resultObject, string fullPath)

        {
            this.designResuObject = designResuObject;
            this.resultObject = resultObject;
            this.fullPath = fullPath;
            InitializeComponent();
        }
        /// <summary>
        /// The grid's DataSource is built here, before the formatting and click handlers are
        /// attached.
        /// </summary>
        private void InitializeComponent()
        {
            this.Size = new Size(1500, 700);

            this.components = new System.ComponentModel.Container();
            this.designMembRatTabPage = new TabPage();
            this.downloadsTabPage = new TabPage();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tab1Label1 = new System.Windows.Forms.Label();

            this.downloadsTabPage.Text = DOWNLOADS;
            this.downloadsTabPage.Size = new Size(900, 600);
            this.downloadsTabPage.TabIndex = ++this.tabCounter;
     
            this.tabControl1.Location = new System.Drawing.Point(16, 16);
            this.tabControl1.Size = new System.Drawing.Size(1500, 600);
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.TabIndex = 0;

            this.designMembRatTabPage.Text = "Member Design Ratios";
            this.designMembRatTabPage.Size = new System.Drawing.Size(900, 600);
            this.designMembRatTabPage.TabIndex = ++this.tabCounter;

            this.statusLabel = new Label();
            this.statusLabel.Text = "Status";
            this.statusLabel.Location = new Point(16, 16);
            this.statusLabel.AutoSize = false;
            this.statusLabel.Width = 100;

            this.statusTextBox = new TextBox();
            this.statusTextBox.Name = "Status";
            this.statusTextBox.TextChanged += new EventHandler(this.statusTextBox1_TextChanged);
            this.statusTextBox.Location = new Point(116, 16);

            this.downloadDTRptBut = new Button();
            this.downloadDTRptBut.Location = new Point(416, 16);
            this.downloadDTRptBut.Text = "Download";
            this.downloadDTRptBut.Click += new System.EventHandler(this.downloadDataTableRep_Clicked);

            this.memDesRatiosDataGrid = new DataGridView()
            {
                Name = "mesDesRatDataGrid",
                Dock = DockStyle.None,
                DataSource = GetRatiosDataTable(),
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells,
                AllowUserToAddRows = false,
                Location = new Point(16, 50),
                Size = new Size(1500, 600)
            };
            this.designMembRatTabPage.Controls.Add(this.statusLabel);
            this.designMembRatTabPage.Controls.Add(this.statusTextBox);
            this.designMembRatTabPage.Controls.Add(this.downloadDTRptBut);
            this.designMembRatTabPage.Controls.Add(this.memDesRatiosDataGrid);
            this.memDesRatiosDataGrid.CellFormatting += memDesRatiosDataGrid_CellFormatting;
            this.memDesRatiosDataGrid.CellContentClick += dataGridView1_CellContentClick;
            this.memDesRatiosDataGrid.CellContentDoubleClick += dataGridView1_CellContentClick;

            this.designMembRatTabPage.AutoScroll = true;
            this.tabControl1.Controls.Add(this.designMembRatTabPage);

            DataGridViewLinkColumn reportLinkColumn = new DataGridViewLinkColumn();
            reportLinkColumn.DataPropertyName = "Report";
            reportLinkColumn.HeaderText = "Report";
            reportLinkColumn.Width = 260;
            reportLinkColumn.DisplayIndex = 10;
            reportLinkColumn.UseColumnTextForLinkValue = false;

            this.Controls.Add(this.tabControl1);
        }
        /// <summary>
        /// Names the workbook after the model path by replacing ".rvt" with a report suffix and
        /// today's short date. Slashes in the date become underscores so the name is valid as a
        /// file name. If the path has no ".rvt", Replace leaves it unchanged.
        /// </summary>
        private void downloadDataTableRep_Clicked(object sender, EventArgs e)
        {


            DownloadOptions downloadOptions = new DownloadOptions();
            Dictionary<string, DataGridView> dataGridViewDict = new Dictionary<string, DataGridView>();
            dataGridViewDict.Add("Member Design Ratios", memDesRatiosDataGrid);
            downloadOptions.dataGridViewDict = dataGridViewDict;
            string date = DateTime.Now.ToShortDateString();
            date = date.Replace("/", "_");
            downloadOptions.downloadFileName = fullPath.Replace(".rvt", "_SeldeZa_MemberDesignReport_"+date+".xlsx");
            var excelExporterService = new ExcelExporterService();
            excelExporterService.GenerateAndExportExcel(downloadOptions);

        }
        /// <summary>
        /// Keeps rows whose Status contains the typed text. An empty box matches every row. The
        /// cast assumes DataSource is still the DataTable from GetRatiosDataTable.
        /// </summary>
        private void statusTextBox1_TextChanged(object sender, EventArgs e)
        {
            ((DataTable)this.memDesRatiosDataGrid.DataSource).DefaultView.RowFilter = string.Format("[Status] LIKE '%{0}%'", EscapeLikeValue(this.statusTextBox.Text));

        }
        /// <summary>
        /// Builds the value for a DataView LIKE pattern. Wildcard and bracket characters are
        /// wrapped in brackets so they match literally, and single quotes are doubled to stay
        /// inside the quoted literal. For example, "50%" becomes "50[%]" and "O'K" becomes "O''K".
        /// </summary>
        private static string EscapeLikeValue(string value)
        {
            StringBuilder escaped = new StringBuilder(value.Length);
            foreach (char ch in value)
            {
                if (ch == '*' || ch == '%' || ch == '[' || ch == ']')
                {
                    escaped.Append('[').Append(ch).Append(']');
                }
                else if (ch == '\'')
                {
                    escaped.Append("''");
                }
                else
                {
                    escaped.Append(ch);
                }
            }
            return escaped.ToString();
        }
        /// <summary>
        /// Column 9 is treated as Status: green for "Pass", red for "Fail". In column 10 any
        /// non-null value is shown as "Download Report", while the cell's underlying value stays
        /// unchanged.
        /// </summary>
        private void memDesRatiosDataGrid_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (e.ColumnIndex == 9 && e.Value != null && e.Value.Equals(PASS_STATUS))
            {
                e.CellStyle.BackColor = Color.Green;
            }
            if (e.ColumnIndex == 9 && e.Value != null && e.Value.Equals(FAIL_STATUS))
            {
                e.CellStyle.BackColor = Color.Red;
            }
            if(e.ColumnIndex == 10 && e.Value != null)
            {
                e.Value = "Download Report";
            }
        }
        /// <summary>
        /// Reads the underlying column 10 value, not the formatted text, and strips "Download-" to
        /// get the member ID. For example, "Download-M12" gives "M12". If the ID is not in
        /// reportDict, TryGetValue sets the link to null.
        /// </summary>
        internal void dataGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex == 10)
            {
                string memberID = memDesRatiosDataGrid[e.ColumnIndex, e.RowIndex].Value.ToString().Replace(DOWNLOAD_LINK_SUB_PORTION,"");
                string designReportLink = "";
                reportDict.TryGetValue(memberID, out designReportLink);
                PromptService.OpenTheLink(designReportLink);

            }
        }

        private void view_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Process.Start(viewLink);
        }

        private void download_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Process.Start(downloadLink);
        }

        private void htmlDownload_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Process.Start(htmlDownloadLink);
        }

       

        /// <summary>
        /// Matches only exact CheckBox types on the downloads tab and sets each one to the
        /// select-all state.
        /// </summary>
        private void selectAllClicked(object sender, EventArgs e)
        {
            bool isChecked = this.selectAllDownloads.Checked;
            foreach (Control control in this.downloadsTabPage.Controls)
            {
                if (control.GetType() == typeof(CheckBox))
                {
                    CheckBox checkbox = (CheckBox)control;
                    checkbox.Checked = isChecked;
                }
            }
        }
        /// <summary>
        /// Unchecking any single box also clears select-all.
        /// </summary>
        private void selectOthersClicked(object sender, EventArgs e)
        {
            CheckBox others = (CheckBox)sender;
            if (!others.Checked && this.selectAllDownloads.Checked)
            {
                this.selectAllDownloads.Checked = false;
            }
        }
        private void S3DResultsForm_Load(object sender, EventArgs e)
        {
            
        }
        /// <summary>
        /// Both the header names and the rows come from the same GetRatioList call, so the column
        /// order matches the row values.
        /// </summary>
        private DataTable GetRatiosDataTable()
        {
            List<String[]> memberRatioList = null;
            Dictionary<string, double> totalRatioByMemberID = null;
            List<string> headerNames = null;
            DesignDisplayUtil.GetRatioList(designResuObject, out headerNames, out memberRatioList, out reportDict, out totalRatioByMemberID);
            return S3DResultDisplayUtil.ConvertListToDataTable(memberRatioList, headerNames.ToArray());
        }
        internal static Dictionary<string, DesignRatioRow> mapRatios = new Dictionary<string, DesignRatioRow>();
        /// <summary>
        /// Holds one member's ratios and status, all as strings.
        /// </summary>
        internal class DesignRatioRow
        {
            public string MemberID { get; set; }

            public string Axial { get; set; }

            public string MomentZ { get; set; }

            public string MomentY { get; set; }

            public string ShearZ { get; set; }

            public string ShearY { get; set; }

            public string Combined { get; set; }

            public string Slenderness { get; set; }

            public string Displacement { get; set; }

            public string Status { get; set; }

            public string reportLink { get; set; } 
        }
    }
}
