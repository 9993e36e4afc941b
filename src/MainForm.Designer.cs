using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SalonBooking;

partial class MainForm
{
    private IContainer components = null!;

    private Label labelClientId = null!;
    private TextBox textBoxClientId = null!;
    private Label labelClientSecret = null!;
    private TextBox textBoxClientSecret = null!;
    private Label labelLocation = null!;
    private TextBox textBoxLocation = null!;
    private Button buttonVerify = null!;
    private Button buttonSave = null!;
    private Label labelStatus = null!;
    private Label labelPollCaption = null!;
    private Label labelPollStatus = null!;
    private NotifyIcon notifyIcon = null!;
    private ContextMenuStrip trayMenu = null!;
    private ToolStripMenuItem trayMenuItemShow = null!;
    private ToolStripMenuItem trayMenuItemExit = null!;

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new Container();
        System.ComponentModel.ComponentResourceManager resources = new(typeof(MainForm));
        labelClientId = new Label();
        textBoxClientId = new TextBox();
        labelClientSecret = new Label();
        textBoxClientSecret = new TextBox();
        labelLocation = new Label();
        textBoxLocation = new TextBox();
        buttonVerify = new Button();
        buttonSave = new Button();
        labelStatus = new Label();
        labelPollCaption = new Label();
        labelPollStatus = new Label();
        trayMenu = new ContextMenuStrip(components);
        trayMenuItemShow = new ToolStripMenuItem();
        trayMenuItemExit = new ToolStripMenuItem();
        notifyIcon = new NotifyIcon(components);
        trayMenu.SuspendLayout();
        SuspendLayout();
        // 
        // labelClientId
        // 
        labelClientId.AutoSize = true;
        labelClientId.Location = new Point(21, 21);
        labelClientId.Name = "labelClientId";
        labelClientId.Size = new Size(50, 13);
        labelClientId.TabIndex = 0;
        labelClientId.Text = "Client ID:";
        // 
        // textBoxClientId
        // 
        textBoxClientId.Location = new Point(21, 38);
        textBoxClientId.Name = "textBoxClientId";
        textBoxClientId.Size = new Size(343, 20);
        textBoxClientId.TabIndex = 1;
        // 
        // labelClientSecret
        // 
        labelClientSecret.AutoSize = true;
        labelClientSecret.Location = new Point(21, 69);
        labelClientSecret.Name = "labelClientSecret";
        labelClientSecret.Size = new Size(70, 13);
        labelClientSecret.TabIndex = 2;
        labelClientSecret.Text = "Client Secret:";
        // 
        // textBoxClientSecret
        // 
        textBoxClientSecret.Location = new Point(21, 87);
        textBoxClientSecret.Name = "textBoxClientSecret";
        textBoxClientSecret.Size = new Size(343, 20);
        textBoxClientSecret.TabIndex = 3;
        textBoxClientSecret.UseSystemPasswordChar = true;
        // 
        // labelLocation
        // 
        labelLocation.AutoSize = true;
        labelLocation.Location = new Point(21, 118);
        labelLocation.Name = "labelLocation";
        labelLocation.Size = new Size(51, 13);
        labelLocation.TabIndex = 4;
        labelLocation.Text = "Location:";
        // 
        // textBoxLocation
        // 
        textBoxLocation.Location = new Point(21, 136);
        textBoxLocation.Name = "textBoxLocation";
        textBoxLocation.Size = new Size(343, 20);
        textBoxLocation.TabIndex = 5;
        // 
        // buttonVerify
        // 
        buttonVerify.Location = new Point(21, 170);
        buttonVerify.Name = "buttonVerify";
        buttonVerify.Size = new Size(86, 24);
        buttonVerify.TabIndex = 6;
        buttonVerify.Text = "Verify";
        buttonVerify.UseVisualStyleBackColor = true;
        buttonVerify.Click += ButtonVerify_Click;
        // 
        // buttonSave
        // 
        buttonSave.Location = new Point(113, 170);
        buttonSave.Name = "buttonSave";
        buttonSave.Size = new Size(86, 24);
        buttonSave.TabIndex = 7;
        buttonSave.Text = "Save";
        buttonSave.UseVisualStyleBackColor = true;
        buttonSave.Click += ButtonSave_Click;
        // 
        // labelStatus
        // 
        labelStatus.AutoSize = true;
        labelStatus.ForeColor = SystemColors.GrayText;
        labelStatus.Location = new Point(22, 201);
        labelStatus.Name = "labelStatus";
        labelStatus.Size = new Size(0, 13);
        labelStatus.TabIndex = 8;
        // 
        // labelPollCaption
        // 
        labelPollCaption.AutoSize = true;
        labelPollCaption.Location = new Point(21, 222);
        labelPollCaption.Name = "labelPollCaption";
        labelPollCaption.Size = new Size(40, 13);
        labelPollCaption.TabIndex = 9;
        labelPollCaption.Text = "Status:";
        // 
        // labelPollStatus
        // 
        labelPollStatus.ForeColor = SystemColors.GrayText;
        labelPollStatus.Location = new Point(75, 222);
        labelPollStatus.Name = "labelPollStatus";
        labelPollStatus.Size = new Size(297, 179);
        labelPollStatus.TabIndex = 10;
        labelPollStatus.Text = "Not started.";
        // 
        // trayMenu
        // 
        trayMenu.Items.AddRange(new ToolStripItem[] { trayMenuItemShow, trayMenuItemExit });
        trayMenu.Name = "trayMenu";
        trayMenu.Size = new Size(104, 48);
        // 
        // trayMenuItemShow
        // 
        trayMenuItemShow.Name = "trayMenuItemShow";
        trayMenuItemShow.Size = new Size(103, 22);
        trayMenuItemShow.Text = "Show";
        trayMenuItemShow.Click += TrayMenuItemShow_Click;
        // 
        // trayMenuItemExit
        // 
        trayMenuItemExit.Name = "trayMenuItemExit";
        trayMenuItemExit.Size = new Size(103, 22);
        trayMenuItemExit.Text = "Exit";
        trayMenuItemExit.Click += TrayMenuItemExit_Click;
        // 
        // notifyIcon
        // 
        notifyIcon.ContextMenuStrip = trayMenu;
        notifyIcon.Icon = (Icon)resources.GetObject("notifyIcon.Icon");
        notifyIcon.Text = "Salon Booking";
        notifyIcon.DoubleClick += NotifyIcon_DoubleClick;
        // 
        // MainForm
        // 
        AcceptButton = buttonSave;
        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(384, 410);
        Controls.Add(labelClientId);
        Controls.Add(textBoxClientId);
        Controls.Add(labelClientSecret);
        Controls.Add(textBoxClientSecret);
        Controls.Add(labelLocation);
        Controls.Add(textBoxLocation);
        Controls.Add(buttonVerify);
        Controls.Add(buttonSave);
        Controls.Add(labelStatus);
        Controls.Add(labelPollCaption);
        Controls.Add(labelPollStatus);
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "MainForm";
        ShowIcon = false;
        Text = "Salon Booking";
        trayMenu.ResumeLayout(false);
        ResumeLayout(false);
        PerformLayout();
    }
}
