/*
 * Collects SQL Server connection settings in a modal dialog: an instance name that is typed or
 * picked, an authentication mode, and, for SQL Server authentication, a user name and password.
 * Callers read these through read-only properties once the dialog closes. The instance combo box
 * is bound to a list that starts with only the "(local)" entry. The Find button asks
 * NativeMethods.GetServers for instances and, when any come back, swaps "(local)" for the found
 * names and rebinds the list. Every edit or selection handler calls UpdateState, which decides
 * which credential fields and which OK button state are allowed.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace LorreTro.Manager.Tools
{
    public class SQLInstanceSettingsDlg : Form
    {
        private const string local = "(local)";
        private static readonly string[] authenticationTypes = new[] { "Windows Authentication", "SQL Server Authentication" };
        private readonly List<string> sqlInstances;

        public SQLInstanceSettingsDlg()
        {
            this.InitializeComponent();

            // Set after InitializeComponent, so this caption replaces the one assigned in the
            // designer code.
            this.Text = "ZENVIVIO Manager Setup";

            // insert "(local)" instance into list of SQL Instance values
            this.sqlInstances = new List<string>(new[] { local });

            // bind elements on dialog box to data sources
            this.authenticationList.DataSource = authenticationTypes;
            this.SQLInstanceList.DataSource = this.sqlInstances;

            // initial state for selction in SQI Instance list
            this.SQLInstanceList.SelectedIndex = -1;

            // update items states
            UpdateState();
        }

        private void UpdateState()
        {
            // Index 0 is Windows Authentication and index 1 is SQL Server Authentication, so this
            // is true only for the second entry; with no selection (-1) the credential fields stay
            // disabled.
            var sqlAuthentication = (authenticationList.SelectedIndex > 0);
            userNameLabel.Enabled = sqlAuthentication;
            passwordLabel.Enabled = sqlAuthentication;
            textBoxSQLUserName.Enabled = sqlAuthentication;
            textBoxSQLPassword.Enabled = sqlAuthentication;

            // Under Windows Authentication the user name is not required. Under SQL Server
            // Authentication it needs at least one character. The password is never checked here.
            var validUserName = !sqlAuthentication || textBoxSQLUserName.Text.Length > 0;
            okButton.Enabled = validUserName && (SQLInstanceList.Text.Length > 0);

        }

        public string SQLInstance
        {
            // Returns the combo box text rather than the selected item, so a name typed by hand
            // that is not in the list is returned as typed.
            get { return SQLInstanceList.Text; }
        }

        public bool IsWindowsAuthentication
        {
            get { return (authenticationList.SelectedIndex == 0); }
        }

        public string SQLUserName
        {
            get { return textBoxSQLUserName.Text; }
        }

        public string SQLPassword
        {
            get { return textBoxSQLPassword.Text; }
        }

        private void authenticationList_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            UpdateState();
        }

        /// <summary>
        /// TextUpdate fires as the user types, while SelectedValueChanged below covers picks from
        /// the drop-down, so both paths refresh the OK button.
        /// </summary>
        private void SQLInstanceList_TextUpdate(object sender, System.EventArgs e)
        {
            UpdateState();
        }

        private void textBoxSQLUserName_TextChanged(object sender, System.EventArgs e)
        {
            UpdateState();
        }

        private void butFindExistingInstance_Click(object sender, System.EventArgs e)
        {
            // attempt to retrieve SQL servers
            string[] sqlInstances = null;
            // The previous cursor is saved so the finally block can restore it even when the
            // server lookup throws.
            var cursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                sqlInstances = NativeMethods.GetServers();
            }
            catch
            {
                // ignored
            }
            finally
            {
                Cursor.Current = cursor;
            }

            // check the result of attempt above
            if ((sqlInstances == null) || (sqlInstances.Length == 0))
                return;

            // remove "(local)" and update list of SQL instances with new data
            this.sqlInstances.Remove(local);
            // "(local)" is removed before merging, and names already present are skipped. For
            // example, the list ["(local)"] with found ["A","B","A"] becomes ["A","B"]. An empty
            // or failed lookup returns early and leaves "(local)" in place.
            foreach (var instance in sqlInstances)
            {
                // if the value is not yet in collection, insert it
                if (!this.sqlInstances.Contains(instance))
                    this.sqlInstances.Add(instance);
            }

            // rebind SQL instance list to new values
            SQLInstanceList.DataSource = null;		// setting datasource to null, clears the list of items
            SQLInstanceList.Items.Clear();			// this should be redundant
            // A plain List raises no change notifications, so the combo box only shows the merged
            // entries after it is bound again.
            SQLInstanceList.DataSource = this.sqlInstances;
        }

        private void SQLInstanceList_SelectedValueChanged(object sender, System.EventArgs e)
        {
            UpdateState();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;
        private Button okButton;
        private Label instanceLabel;
        private ComboBox SQLInstanceList;
        private Label authenticationLabel;
        private ComboBox authenticationList;
        private Label userNameLabel;
        private Label passwordLabel;
        private TextBox textBoxSQLUserName;
        private TextBox textBoxSQLPassword;
        private Button cancelButton;
        private GroupBox gbxSeparator;
        private Label lConfigureInstance;
        private Button butFindExistingInstance;
        private PictureBox pbx;
        private Label lNote;

        /// <summary>
        /// The OK button carries DialogResult.OK and is the AcceptButton, so Enter or a click
        /// closes the dialog without any further check beyond its enabled state; Cancel and Esc
        /// close it with DialogResult.Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            this.okButton = new Button();
            this.instanceLabel = new Label();
            this.SQLInstanceList = new ComboBox();
            this.authenticationLabel = new Label();
            this.authenticationList = new ComboBox();
            this.userNameLabel = new Label();
            this.passwordLabel = new Label();
            this.textBoxSQLUserName = new TextBox();
            this.textBoxSQLPassword = new TextBox();
            this.cancelButton = new Button();
            this.gbxSeparator = new GroupBox();
            this.lConfigureInstance = new Label();
            this.butFindExistingInstance = new Button();
            this.pbx = new PictureBox();
            this.lNote = new Label();
            ((ISupportInitialize)(this.pbx)).BeginInit();
            this.SuspendLayout();
            // 
            // okButton
            // 
            this.okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.FlatStyle = FlatStyle.System;
            this.okButton.Location = new System.Drawing.Point(255, 222);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 22);
            this.okButton.TabIndex = 11;
            this.okButton.Text = "&OK";
            // 
            // instanceLabel
            // 
            this.instanceLabel.AutoSize = true;
            this.instanceLabel.Location = new System.Drawing.Point(16, 86);
            this.instanceLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.instanceLabel.Name = "instanceLabel";
            this.instanceLabel.Size = new System.Drawing.Size(82, 13);
            this.instanceLabel.TabIndex = 1;
            this.instanceLabel.Text = "Instance Name:";
            // 
            // SQLInstanceList
            // 
            this.SQLInstanceList.FlatStyle = FlatStyle.System;
            this.SQLInstanceList.FormattingEnabled = true;
            this.SQLInstanceList.Location = new System.Drawing.Point(105, 83);
            this.SQLInstanceList.Margin = new System.Windows.Forms.Padding(2);
            this.SQLInstanceList.Name = "SQLInstanceList";
            this.SQLInstanceList.Size = new System.Drawing.Size(263, 21);
            this.SQLInstanceList.TabIndex = 2;
            this.SQLInstanceList.TextUpdate += this.SQLInstanceList_TextUpdate;
            this.SQLInstanceList.SelectedValueChanged += this.SQLInstanceList_SelectedValueChanged;
            // 
            // authenticationLabel
            // 
            this.authenticationLabel.AutoSize = true;
            this.authenticationLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.authenticationLabel.Location = new System.Drawing.Point(16, 117);
            this.authenticationLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.authenticationLabel.Name = "authenticationLabel";
            this.authenticationLabel.Size = new System.Drawing.Size(78, 13);
            this.authenticationLabel.TabIndex = 4;
            this.authenticationLabel.Text = "Authentication:";
            // 
            // authenticationList
            // 
            this.authenticationList.DropDownStyle = ComboBoxStyle.DropDownList;
            this.authenticationList.FlatStyle = FlatStyle.System;
            this.authenticationList.FormattingEnabled = true;
            this.authenticationList.Location = new System.Drawing.Point(105, 114);
            this.authenticationList.Margin = new System.Windows.Forms.Padding(2);
            this.authenticationList.Name = "authenticationList";
            this.authenticationList.Size = new System.Drawing.Size(263, 21);
            this.authenticationList.TabIndex = 5;
            this.authenticationList.SelectedIndexChanged += this.authenticationList_SelectedIndexChanged;
            // 
            // userNameLabel
            // 
            this.userNameLabel.AutoSize = true;
            this.userNameLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.userNameLabel.Location = new System.Drawing.Point(37, 147);
            this.userNameLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.userNameLabel.Name = "userNameLabel";
            this.userNameLabel.Size = new System.Drawing.Size(63, 13);
            this.userNameLabel.TabIndex = 6;
            this.userNameLabel.Text = "&User Name:";
            // 
            // passwordLabel
            // 
            this.passwordLabel.AutoSize = true;
            this.passwordLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.passwordLabel.Location = new System.Drawing.Point(37, 176);
            this.passwordLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.passwordLabel.Name = "passwordLabel";
            this.passwordLabel.Size = new System.Drawing.Size(56, 13);
            this.passwordLabel.TabIndex = 8;
            this.passwordLabel.Text = "&Password:";
            // 
            // textBoxSQLUserName
            // 
            this.textBoxSQLUserName.Location = new System.Drawing.Point(123, 145);
            this.textBoxSQLUserName.Margin = new System.Windows.Forms.Padding(2);
            this.textBoxSQLUserName.Name = "textBoxSQLUserName";
            this.textBoxSQLUserName.Size = new System.Drawing.Size(244, 20);
            this.textBoxSQLUserName.TabIndex = 7;
            this.textBoxSQLUserName.TextChanged += this.textBoxSQLUserName_TextChanged;
            // 
            // textBoxSQLPassword
            // 
            this.textBoxSQLPassword.Location = new System.Drawing.Point(123, 174);
            this.textBoxSQLPassword.Margin = new System.Windows.Forms.Padding(2);
            this.textBoxSQLPassword.Name = "textBoxSQLPassword";
            this.textBoxSQLPassword.Size = new System.Drawing.Size(244, 20);
            this.textBoxSQLPassword.TabIndex = 9;
            this.textBoxSQLPassword.UseSystemPasswordChar = true;
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.FlatStyle = FlatStyle.System;
            this.cancelButton.Location = new System.Drawing.Point(336, 222);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 22);
            this.cancelButton.TabIndex = 12;
            this.cancelButton.Text = "&Cancel";
            // 
            // gbxSeparator
            // 
            this.gbxSeparator.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
            | AnchorStyles.Right)));
            this.gbxSeparator.Location = new System.Drawing.Point(0, 206);
            this.gbxSeparator.Margin = new System.Windows.Forms.Padding(0);
            this.gbxSeparator.Name = "gbxSeparator";
            this.gbxSeparator.Padding = new System.Windows.Forms.Padding(0);
            this.gbxSeparator.Size = new System.Drawing.Size(424, 3);
            this.gbxSeparator.TabIndex = 10;
            this.gbxSeparator.TabStop = false;
            // 
            // lConfigureInstance
            // 
            this.lConfigureInstance.AutoSize = true;
            this.lConfigureInstance.FlatStyle = FlatStyle.System;
            this.lConfigureInstance.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lConfigureInstance.Location = new System.Drawing.Point(10, 11);
            this.lConfigureInstance.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lConfigureInstance.Name = "lConfigureInstance";
            this.lConfigureInstance.Size = new System.Drawing.Size(228, 13);
            this.lConfigureInstance.TabIndex = 0;
            this.lConfigureInstance.Text = "Configure SQL Server Instance Access";
            // 
            // butFindExistingInstance
            // 
            this.butFindExistingInstance.Location = new System.Drawing.Point(373, 82);
            this.butFindExistingInstance.Margin = new System.Windows.Forms.Padding(2);
            this.butFindExistingInstance.Name = "butFindExistingInstance";
            this.butFindExistingInstance.Size = new System.Drawing.Size(38, 22);
            this.butFindExistingInstance.TabIndex = 3;
            this.butFindExistingInstance.Text = "Find";
            this.butFindExistingInstance.UseVisualStyleBackColor = true;
            this.butFindExistingInstance.Click += this.butFindExistingInstance_Click;
            // 
            // pbx
            // 
            this.pbx.ErrorImage = null;
            this.pbx.Image = Properties.Resources.info_32;
            this.pbx.Location = new System.Drawing.Point(16, 29);
            this.pbx.Margin = new System.Windows.Forms.Padding(0);
            this.pbx.Name = "pbx";
            this.pbx.Size = new System.Drawing.Size(32, 32);
            this.pbx.TabIndex = 13;
            this.pbx.TabStop = false;
            // 
            // lNote
            // 
            this.lNote.Location = new System.Drawing.Point(50, 29);
            this.lNote.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lNote.Name = "lNote";
            this.lNote.Size = new System.Drawing.Size(359, 47);
            this.lNote.TabIndex = 14;
            this.lNote.Text = @"Only SQL Server Enterprise Edition will work with this product. If you want to create a new SQL instance then install SQL server prior to installing this application.";
            // 
            // SQLInstanceSettingsDlg
            // 
            this.AcceptButton = okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = cancelButton;
            this.ClientSize = new System.Drawing.Size(422, 257);
            this.ControlBox = false;
            this.Controls.Add(this.lNote);
            this.Controls.Add(this.pbx);
            this.Controls.Add(this.butFindExistingInstance);
            this.Controls.Add(this.lConfigureInstance);
            this.Controls.Add(this.gbxSeparator);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.textBoxSQLPassword);
            this.Controls.Add(this.textBoxSQLUserName);
            this.Controls.Add(this.passwordLabel);
            this.Controls.Add(this.userNameLabel);
            this.Controls.Add(this.authenticationList);
            this.Controls.Add(this.authenticationLabel);
            this.Controls.Add(this.SQLInstanceList);
            this.Controls.Add(this.instanceLabel);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SQLInstanceSettingsDlg";
            this.Padding = new System.Windows.Forms.Padding(9);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "galtavex Manager Setup";
            ((ISupportInitialize)(this.pbx)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
