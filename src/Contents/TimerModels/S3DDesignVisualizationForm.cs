/*
 * Dialog for choosing which design property to visualize from seven fixed entries. Each selection
 * is copied into the public analysisVisualContext, and Apply only closes the form, so callers read
 * the context after it closes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using NorteTec.Models;
using Newtonsoft.Json.Linq;
using NorteTec.Util;

namespace NorteTec.Forms
{
    public class S3DDesignVisualizationForm : Form

    {
        private System.ComponentModel.Container components = null;


        private System.Windows.Forms.RadioButton xDisplacements;

        private System.Windows.Forms.RadioButton yDisplacements;

        private System.Windows.Forms.RadioButton zDisplacements;

        private System.Windows.Forms.Label propertyLabel;

        private System.Windows.Forms.ComboBox propertyCombo;

        private System.Windows.Forms.Button applyButton;
        public VisualizationContext analysisVisualContext { get; set; } = new VisualizationContext();

        /// <summary>
        /// The design JSON passed in is stored here; the shown code does not read it again.
        /// </summary>
        JObject designJsonModObj;

        List<string> loadCaseList;
        

        public S3DDesignVisualizationForm(JObject designJsonModObj)
        {
            this.designJsonModObj = designJsonModObj;
            InitializeComponent();

        }

        private void InitializeComponent()
        {
            this.Size = new Size(300, 500);

            this.propertyLabel = new System.Windows.Forms.Label();
            this.propertyLabel.Text = "Property ";
            this.propertyLabel.Location = new Point(50, 50);

            this.propertyCombo = new ComboBox();
            this.propertyCombo.Width = 150;

            this.propertyCombo.Items.Add("Shear Z");
            this.propertyCombo.Items.Add("Shear Y");
            this.propertyCombo.Items.Add("Moment Y");
            this.propertyCombo.Items.Add("Moment Z");
            this.propertyCombo.Items.Add("Displacement");
            this.propertyCombo.Items.Add("Slenderness");
            this.propertyCombo.Items.Add("Combined Axial & Moment");
            this.propertyCombo.SelectedIndexChanged +=
            new System.EventHandler(PropertyComboBoxChanged);
            this.propertyCombo.Location = new Point(50, 75);


            this.applyButton = new Button();
            this.applyButton.Text = "Apply";
            this.applyButton.Location = new Point(200, 350);
            this.applyButton.Click += new System.EventHandler(this.ApplyButtonClicked);


            this.Controls.Add(this.propertyLabel);
            this.Controls.Add(this.propertyCombo);
            this.Controls.Add(this.applyButton);

        }

        private void ApplyButtonClicked(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Stores the item text exactly as listed, for example "Combined Axial &amp; Moment". A
        /// later pick overwrites an earlier one, and with no pick visualizationType keeps its
        /// initial value.
        /// </summary>
        private void PropertyComboBoxChanged(object sender, System.EventArgs e)
        {
            if (sender is ComboBox)
            {
                string property = ((ComboBox)sender).Text;
                analysisVisualContext.visualizationType = property;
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
