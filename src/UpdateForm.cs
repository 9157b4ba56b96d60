/*
 * Small window whose link opens the update guide in the default browser and whose button closes
 * it.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

public class UpdateForm : Form
{
    private LinkLabel linkLabelUpdate;
    private Button btnClose;

    public UpdateForm()
    {
        InitializeComponent();
        this.Icon = new Icon(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "icon-b.ico"));
    }

    private void linkLabelUpdate_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
        // UseShellExecute must be true on .NET 8 for a URL to open in the browser; otherwise
        // starting it throws.
        var psi = new ProcessStartInfo
        {
            FileName = "https://tools-site.example/tools/shutdownbuddy-guide/#update",
            UseShellExecute = true
        };
        Process.Start(psi);
    }

    private void btnClose_Click(object sender, EventArgs e)
    {
        Close();
    }

    private void InitializeComponent()
    {
        this.linkLabelUpdate = new LinkLabel();
        this.btnClose = new Button();
        this.SuspendLayout();

        // linkLabelUpdate
        this.linkLabelUpdate.AutoSize = true;
        this.linkLabelUpdate.Location = new Point(12, 9);
        this.linkLabelUpdate.Name = "linkLabelUpdate";
        this.linkLabelUpdate.Size = new Size(118, 20);
        this.linkLabelUpdate.TabIndex = 0;
        this.linkLabelUpdate.TabStop = true;
        this.linkLabelUpdate.Text = "アップデートはこちら";
        this.linkLabelUpdate.LinkClicked += linkLabelUpdate_LinkClicked;

        // btnClose
        this.btnClose.Location = new Point(12, 51);
        this.btnClose.Name = "btnClose";
        this.btnClose.Size = new Size(100, 30);
        this.btnClose.TabIndex = 1;
        this.btnClose.Text = "閉じる";
        this.btnClose.UseVisualStyleBackColor = true;
        this.btnClose.Click += btnClose_Click;

        // UpdateForm
        this.ClientSize = new Size(301, 93);
        this.Controls.Add(this.linkLabelUpdate);
        this.Controls.Add(this.btnClose);
        this.Name = "UpdateForm";
        this.Text = "アップデート確認";
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
