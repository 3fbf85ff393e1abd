/*
 * Dialog for picking one design code from a fixed list. Each selection is written into the public
 * designContext, and Apply only closes the form, so callers read designContext after the dialog
 * closes.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using NorteTec.Models;

namespace NorteTec.Forms

{
    internal class S3DDesignInputForm : Form
    {
        private System.ComponentModel.Container components = null;

        private System.Windows.Forms.Label designCodeLabel;

        private System.Windows.Forms.ComboBox designCodeCombo;

        private System.Windows.Forms.Button applyButton;
        public DesignContext designContext { get; set; } = new DesignContext();


        /// <summary>
        /// The combo lists these in this order, and a chosen string becomes DesignCode unchanged.
        /// </summary>
        private string[] designCodeArr = { "AISC_360-16_LRFD", "AISC_360-16_ASD", "AISC_360-10_LRFD", "AISC_360-10_ASD",
            "EN_1993-1-1-2005",  "BS_5950-1-2000", "NDS_2018_ASD", "NDS_2018_LRFD", "CSA_S16-14", "AS_4100-1998", "AS_1720-2010",
            "AS_4600-2005", "AISI_S100-12_ASD", "AISI_S100-12_LRFD", "DNV_2-7-1_2006_with_AISC_360-10_ASD", "DNV_2-7-1_2006_with_AISC_360-10_LRFD",
            "IS_800-2007_LSM", "IS_800-1984_WSM"};

        public S3DDesignInputForm()
        {
            InitializeComponent();

        }
        private void InitializeComponent()
        {
            this.Size = new Size(300, 500);

            this.designCodeLabel = new System.Windows.Forms.Label();
            this.designCodeLabel.Text = "Design Code ";
            this.designCodeLabel.Location = new Point(50, 50);

            this.designCodeCombo = new ComboBox();
            this.designCodeCombo.Width = 150;

            foreach (string designCode in designCodeArr)
            {
                this.designCodeCombo.Items.Add(designCode);

            }
            this.designCodeCombo.SelectedIndexChanged +=
            new System.EventHandler(DesignComboBoxChanged);
            this.designCodeCombo.Location = new Point(50, 75);

            this.applyButton = new Button();
            this.applyButton.Text = "Apply";
            this.applyButton.Location = new Point(200, 350);
            this.applyButton.Click += new System.EventHandler(this.ApplyButtonClicked);


            this.Controls.Add(this.designCodeLabel);
            this.Controls.Add(this.designCodeCombo);
            this.Controls.Add(this.applyButton);

        }

        private void ApplyButtonClicked(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Uses the combo's displayed text. Picking again overwrites the earlier value, and without
        /// any pick DesignCode keeps whatever new DesignContext() gave it.
        /// </summary>
        private void DesignComboBoxChanged(object sender, System.EventArgs e)
        {
            if (sender is ComboBox)
            {
                string designCode = ((ComboBox)sender).Text;
                designContext.DesignCode = designCode;
            }
        }
        /// <summary>
        /// Sets Arial 12 and white text on black for the given form.
        /// </summary>
        private void ApplyTheme(Form c)
        {
            c.Font = new Font("Arial", 12);
            c.BackColor = Color.Black;
            c.ForeColor = Color.White;

        }
    }
}
