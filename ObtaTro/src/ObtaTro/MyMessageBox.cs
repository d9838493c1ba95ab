/*
 * Fixed-size dialog telling the user to start profiling from the profiler's own welcome screen.
 * The launch button (also Enter) closes it with DialogResult.Yes, Close or Escape closes it with
 * Cancel, and the Help link opens a documentation page.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;

namespace ObtaTro
{
    public class MyMessageBox : Form
    {
        private System.Windows.Forms.TableLayoutPanel myTableLayoutPanel1;
        private System.Windows.Forms.TableLayoutPanel myTableLayoutPanel2;
        private System.Windows.Forms.Button myButtonLaunch;
        private System.Windows.Forms.Button myButtonClose;
        private System.Windows.Forms.FlowLayoutPanel myFlowLayoutPanel1;
        private System.Windows.Forms.Label myLabel1;
        private System.Windows.Forms.LinkLabel myLinkLabel;
        
        public MyMessageBox()
        {
            InitializeComponent();

            // A failure to load the icon is only logged, so the dialog still opens with the
            // default form icon.
            try {
                ResourceManager resources = new ResourceManager("Resources", GetType().Assembly);
                Icon = resources.GetObject("small") as Icon;
            } catch (Exception e) {
                Logger.log(e);
            }
        }
        
        private void linkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            Process.Start("https://docs.profiler.example/dotnet-profiler/2025.3/help/");
        }

        private void InitializeComponent()
        {
            this.myTableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.myTableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.myButtonLaunch = new System.Windows.Forms.Button();
            this.myButtonClose = new System.Windows.Forms.Button();
            this.myFlowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.myLabel1 = new System.Windows.Forms.Label();
            this.myLinkLabel = new System.Windows.Forms.LinkLabel();
            this.myTableLayoutPanel1.SuspendLayout();
            this.myTableLayoutPanel2.SuspendLayout();
            this.myFlowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // myTableLayoutPanel1
            // 
            this.myTableLayoutPanel1.ColumnCount = 1;
            this.myTableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.myTableLayoutPanel1.Controls.Add(this.myTableLayoutPanel2, 0, 1);
            this.myTableLayoutPanel1.Controls.Add(this.myFlowLayoutPanel1, 0, 0);
            this.myTableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.myTableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.myTableLayoutPanel1.Name = "myTableLayoutPanel1";
            this.myTableLayoutPanel1.Padding = new System.Windows.Forms.Padding(5);
            this.myTableLayoutPanel1.RowCount = 2;
            this.myTableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.myTableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.myTableLayoutPanel1.Size = new System.Drawing.Size(400, 100);
            this.myTableLayoutPanel1.TabIndex = 0;
            // 
            // myTableLayoutPanel2
            // 
            this.myTableLayoutPanel2.ColumnCount = 3;
            this.myTableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.myTableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.myTableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 68F));
            this.myTableLayoutPanel2.Controls.Add(this.myButtonLaunch, 1, 0);
            this.myTableLayoutPanel2.Controls.Add(this.myButtonClose, 2, 0);
            this.myTableLayoutPanel2.Controls.Add(this.myLinkLabel, 0, 0);
            this.myTableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.myTableLayoutPanel2.Location = new System.Drawing.Point(5, 65);
            this.myTableLayoutPanel2.Margin = new System.Windows.Forms.Padding(0);
            this.myTableLayoutPanel2.Name = "myTableLayoutPanel2";
            this.myTableLayoutPanel2.RowCount = 1;
            this.myTableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.myTableLayoutPanel2.Size = new System.Drawing.Size(390, 30);
            this.myTableLayoutPanel2.TabIndex = 0;
            // 
            // myButtonLaunch
            // 
            this.myButtonLaunch.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this.myButtonLaunch.Dock = System.Windows.Forms.DockStyle.Right;
            this.myButtonLaunch.Location = new System.Drawing.Point(194, 3);
            this.myButtonLaunch.Name = "myButtonLaunch";
            this.myButtonLaunch.Size = new System.Drawing.Size(125, 24);
            this.myButtonLaunch.TabIndex = 0;
            this.myButtonLaunch.Text = "Launch TordaZa Profiler";
            this.myButtonLaunch.UseVisualStyleBackColor = true;
            // 
            // myButtonClose
            // 
            this.myButtonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.myButtonClose.Dock = System.Windows.Forms.DockStyle.Right;
            this.myButtonClose.Location = new System.Drawing.Point(325, 3);
            this.myButtonClose.Name = "myButtonClose";
            this.myButtonClose.Size = new System.Drawing.Size(62, 24);
            this.myButtonClose.TabIndex = 1;
            this.myButtonClose.Text = "Close";
            this.myButtonClose.UseVisualStyleBackColor = true;
            // 
            // myFlowLayoutPanel1
            // 
            this.myFlowLayoutPanel1.Controls.Add(this.myLabel1);
            this.myFlowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.myFlowLayoutPanel1.Location = new System.Drawing.Point(8, 8);
            this.myFlowLayoutPanel1.Name = "myFlowLayoutPanel1";
            this.myFlowLayoutPanel1.Size = new System.Drawing.Size(384, 54);
            this.myFlowLayoutPanel1.TabIndex = 1;
            // 
            // myLabel1
            // 
            this.myLabel1.AutoSize = true;
            this.myLabel1.Location = new System.Drawing.Point(3, 0);
            this.myLabel1.Name = "myLabel1";
            this.myLabel1.Size = new System.Drawing.Size(360, 39);
            this.myLabel1.TabIndex = 0;
            this.myLabel1.Text = "To profile your application, launch TordaZa .NET Profiler and use Profile action " +
                "on its Welcome screen\n \n";
            // 
            // myLinkLabel
            //
            this.myLinkLabel.AutoSize = true;
            this.myLinkLabel.LinkClicked +=  new System.Windows.Forms.LinkLabelLinkClickedEventHandler (this.linkLabel_LinkClicked);
            this.myLinkLabel.Location = new System.Drawing.Point(3, 0);
            this.myLinkLabel.Name = "myLinkLabel";
            this.myLinkLabel.Size = new System.Drawing.Size(29, 13);
            this.myLinkLabel.TabIndex = 2;
            this.myLinkLabel.TabStop = true;
            this.myLinkLabel.Text = "Help";
            // 
            // MyMessageBox
            // 
            this.AcceptButton = this.myButtonLaunch;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.myButtonClose;
            this.ClientSize = new System.Drawing.Size(400, 100);
            this.Controls.Add(this.myTableLayoutPanel1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MyMessageBox";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "TordaZa .NET Profiler 2025.3-b151";
            this.myTableLayoutPanel1.ResumeLayout(false);
            this.myTableLayoutPanel2.ResumeLayout(false);
            this.myTableLayoutPanel2.PerformLayout();
            this.myFlowLayoutPanel1.ResumeLayout(false);
            this.myFlowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
