/*
 * Shows an analysis failure message in a dialog sized to its text. An embedded anchor tag is
 * replaced by a clickable "Here" prompt that opens a fixed help page.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;

namespace NorteTec.Forms

{
    public class S3DAnalysisErrorForm : Form

    {
        private string message;

        private System.Windows.Forms.Label errorHeaderLabel;

        private System.Windows.Forms.LinkLabel errorLabel;
        
        private System.Windows.Forms.Button okButton;

        string errorLink;

        public S3DAnalysisErrorForm(string message)
            
        {
            this.message = message;
            
            InitializeComponent();
        }

        /// <summary>
        /// Cuts the message at its first "&lt;a" and appends the "Here" prompt. Width is the
        /// measured text width, capped at the working area minus 480 and raised to at least 640.
        /// Height is at least 64.
        /// </summary>
        private void InitializeComponent()
        {
            this.errorHeaderLabel = new System.Windows.Forms.Label();
            this.errorLabel = new System.Windows.Forms.LinkLabel();
            this.errorHeaderLabel.ForeColor = Color.Black;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.errorHeaderLabel.Name = "DynamicLinkLabel";
            this.errorHeaderLabel.Location = new System.Drawing.Point(20, 20);
            this.errorHeaderLabel.AutoSize = true;
            this.errorHeaderLabel.Font = new Font("Tahoma", 13);
            this.errorHeaderLabel.TextAlign = ContentAlignment.MiddleLeft;
            this.errorHeaderLabel.Text = "Analysis has failed due to below errors";

            this.errorLabel.ForeColor = Color.Black;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.errorLabel.Name = "DynamicLinkLabel";
            this.errorLabel.Location = new System.Drawing.Point(20, 50);
            this.errorLabel.AutoSize = true;
            this.errorLabel.Font = new Font("Tahoma", 10);
            this.errorLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(LinkedLabelClicked);
            this.errorLabel.TextAlign = ContentAlignment.MiddleLeft;
     
            if (message != null && message.Contains("<a"))
            {
                
                int indexPoint = message.IndexOf("<a");
                message = message.Substring(0, indexPoint);
                errorLink = "https://seldeza.example/docs/structural-3d/solving/list-of-errors/";
                message += " Need help? Visit Here " + Environment.NewLine;
            }
            else
            {
                this.errorLabel.LinkBehavior = LinkBehavior.NeverUnderline;
            }
            
            this.errorLabel.Text = message;

            int maxwidth = Screen.GetWorkingArea(this).Width - 480;
            int calculatedwidth = Math.Min(TextRenderer.MeasureText(message, Control.DefaultFont).Width, maxwidth);
            calculatedwidth = Math.Max(calculatedwidth, 640);

            Int32 height = Math.Max(64, TextRenderer.MeasureText(message, Control.DefaultFont,
                new Size(calculatedwidth, 0), TextFormatFlags.WordBreak | TextFormatFlags.TextBoxControl).Height);

            if (message != null && message.Contains("Here"))
            {
                int lnkstart = message.IndexOf("Here");
                int lnkend = lnkstart + 4;             
                LinkArea lnkArea = new LinkArea(lnkstart, lnkend - lnkstart);
                this.errorLabel.LinkArea = lnkArea;

            }


            this.okButton = new System.Windows.Forms.Button();
            this.okButton.Text = "OK";
            this.okButton.Dock = DockStyle.Bottom;
            this.okButton.Click += new System.EventHandler(this.OkButtonClicked);
            this.Controls.Add(this.errorHeaderLabel);
            this.Controls.Add(this.errorLabel);
            this.Controls.Add(this.okButton);

            this.Size = new Size(calculatedwidth + 100, height + 100);
        }

        private void LinkedLabelClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Without an anchor, errorLink is never set, so a click does nothing.
            if (string.IsNullOrEmpty(errorLink))
            {
                return;
            }
            Process.Start(new ProcessStartInfo(errorLink) { UseShellExecute = true });
        }

        private void OkButtonClicked(object sender, System.EventArgs e)
        {
            this.Close();
        }
        

    }
}
