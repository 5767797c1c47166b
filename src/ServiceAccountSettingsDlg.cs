/*
 * Collects an account name and password for a service account in a modal dialog, checks them, and
 * exposes them whole or split into domain and user parts. The account box is prefilled with the
 * current process's domain (or machine name) and user name. On OK, the password is first compared
 * with its confirmation and then tried in a network logon through LogonHelper. Only when both
 * checks pass does the dialog close with OK; otherwise a message box explains why and the dialog
 * stays open. The Find button opens an account picker through Utils and copies back any non-null
 * result, and UpdateState keeps OK disabled while the account box is empty.
 */
using System;
using System.ComponentModel;
using System.Security;
using System.Windows.Forms;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;

namespace LorreTro.Manager.Tools
{
    public class ServiceAccountSettingsDlg : Form
    {
        private delegate void VoidDelegate();

        public string DomainName
        {
            get
            {
                // Splits at the first backslash. For example, "CORP\alice" gives i = 4, so the
                // result is "CORP". "alice" gives -1 and "\alice" gives 0, and both fall back to
                // Environment.UserDomainName.
                var i = textBoxAccount.Text.IndexOf(@"\");
                return i > 0 ? textBoxAccount.Text.Substring(0, i) : Environment.UserDomainName;
            }
        }

        public string UserName
        {
            get
            {
                var i = textBoxAccount.Text.IndexOf(@"\");
                // "CORP\alice" gives "alice". Text without a backslash, or with one only at
                // position 0 such as "\alice", is returned whole.
                return i > 0 ? textBoxAccount.Text.Substring(i + 1) : textBoxAccount.Text;
            }
        }

        public SecureString Password
        {
            // Each read builds a new SecureString from the current password box text.
            get { return Utils.StringToSecureString(textBoxPassword.Text); }
        }

        public ServiceAccountSettingsDlg()
        {
            this.InitializeComponent();

            this.Text = "ZENVIVIO Manager Setup";
            // Uses the machine name in place of the domain when Environment.UserDomainName is
            // empty.
            textBoxAccount.Text = (string.IsNullOrEmpty(Environment.UserDomainName) ? Environment.MachineName : Environment.UserDomainName) + @"\" + Environment.UserName;

            // update items states
            UpdateState();
        }

        /// <summary>
        /// Check whether a provided credentials are valid or not
        /// </summary>
        /// <param name="user">AD user name (in dom\user format)</param>
        /// <param name="password">Password</param>
        /// <returns>Status</returns>
        public static bool IsValidAccount(string user, string password)
        {
            // A null or empty user returns false without attempting a logon.
            if (string.IsNullOrEmpty(user))
                return false;

            try
            {
                // use LogonHelper class to perform logon
                using (new LogonHelper(user, Utils.StringToSecureString(password), LogonHelper.LogonType.Network))
                {
                    // Success means the LogonHelper constructor did not throw. The using block
                    // disposes it immediately, so the logon serves only as a check.
                    return true;
                }
            }
            catch (Exception ex)
            {
                // The exception goes to the "Default" exception-handling policy. If the policy
                // asks for a rethrow, it propagates to the caller; otherwise the method returns
                // false.
                if (ExceptionPolicy.HandleException(ex, "Default"))
                    throw;
            }

            return false;
        }

        private void UpdateState()
        {
            // Only the account box is checked, so an empty password still allows OK.
            okButton.Enabled = !string.IsNullOrEmpty(textBoxAccount.Text);
        }

        private bool IsValidPasswordConfirmation()
        {
            // Uses exact string equality, so two empty boxes count as a match.
            return textBoxPassword.Text == textBoxConfirmation.Text;
        }

        private bool IsValidAccount()
        {
            if (string.IsNullOrEmpty(textBoxAccount.Text))
                return false;

            var cursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // Logs on with the account text exactly as typed and the password box text.
                using (new LogonHelper(textBoxAccount.Text, Utils.StringToSecureString(ServicePassword), LogonHelper.LogonType.Network))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                if (ExceptionPolicy.HandleException(ex, "Default"))
                    throw;
            }
            finally
            {
                // Restores the cursor whether the logon succeeds, fails, or rethrows.
                Cursor.Current = cursor;
            }

            return false;
        }

        public string ServiceAccount
        {
            get { return textBoxAccount.Text; }
        }

        public string ServicePassword
        {
            get { return textBoxPassword.Text; }
        }

        private void okButton_Click(object sender, System.EventArgs e)
        {
            // check that is password valid
            if (!IsValidPasswordConfirmation())
            {
                // The confirmation is checked before the logon, so mismatched passwords never
                // reach LogonHelper.
                MessageBox.Show("Password confirmation does not match.", Text, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return;
            }

            // perform account verification
            if (!IsValidAccount())
            {
                MessageBox.Show("These Account and Password can't be validated.", Text, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return;
            }

            // close the dialog
            DialogResult = DialogResult.OK;
            // The designer gives okButton no DialogResult, so setting it here is what makes
            // ShowDialog return OK; the early returns above keep the dialog open.
            Close();
        }

        private void textBoxAccount_TextChanged(object sender, System.EventArgs e)
        {
            UpdateState();
        }

        private void buttonFind_Click(object sender, System.EventArgs e)
        {
            // use BeginInvoke to show a dialog called by BeginInvoke
            buttonFind.BeginInvoke(new VoidDelegate(ShowSelectAccountDialog));
        }

        private void ShowSelectAccountDialog()
        {
            // invoke dialog
            var account = Utils.ShowSelectAccountDialog(buttonFind);
            // A null result keeps the current text. Assigning the text raises TextChanged, which
            // refreshes the OK button through UpdateState.
            textBoxAccount.Text = account ?? textBoxAccount.Text;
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
        private Button cancelButton;
        private GroupBox gbxSeparator;
        private Label labelAccountNote;
        private TextBox textBoxPassword;
        private Label labelPassword;
        private TextBox textBoxAccount;
        private Label labelAccount;
        private Label labelCOnfigureServiceAccount;
        private TextBox textBoxConfirmation;
        private Label labelConfirmation;
        private Button buttonFind;

        /// <summary>
        /// Unlike cancelButton, okButton gets no DialogResult here and instead relies on its Click
        /// handler; both password boxes mask input with '*'.
        /// </summary>
        private void InitializeComponent()
        {
            this.okButton = new Button();
            this.cancelButton = new Button();
            this.gbxSeparator = new GroupBox();
            this.labelAccountNote = new Label();
            this.textBoxPassword = new TextBox();
            this.labelPassword = new Label();
            this.textBoxAccount = new TextBox();
            this.labelAccount = new Label();
            this.labelCOnfigureServiceAccount = new Label();
            this.textBoxConfirmation = new TextBox();
            this.labelConfirmation = new Label();
            this.buttonFind = new Button();
            this.SuspendLayout();
            // 
            // okButton
            // 
            this.okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.okButton.FlatStyle = FlatStyle.System;
            this.okButton.Location = new System.Drawing.Point(255, 223);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 22);
            this.okButton.TabIndex = 11;
            this.okButton.Text = "&OK";
            this.okButton.Click += this.okButton_Click;
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.FlatStyle = FlatStyle.System;
            this.cancelButton.Location = new System.Drawing.Point(336, 223);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 22);
            this.cancelButton.TabIndex = 12;
            this.cancelButton.Text = "&Cancel";
            // 
            // gbxSeparator
            // 
            this.gbxSeparator.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
            this.gbxSeparator.Location = new System.Drawing.Point(0, 206);
            this.gbxSeparator.Margin = new System.Windows.Forms.Padding(0);
            this.gbxSeparator.Name = "gbxSeparator";
            this.gbxSeparator.Padding = new System.Windows.Forms.Padding(0);
            this.gbxSeparator.Size = new System.Drawing.Size(424, 3);
            this.gbxSeparator.TabIndex = 10;
            this.gbxSeparator.TabStop = false;
            // 
            // labelAccountNote
            // 
            this.labelAccountNote.Location = new System.Drawing.Point(37, 133);
            this.labelAccountNote.Name = "labelAccountNote";
            this.labelAccountNote.Size = new System.Drawing.Size(346, 55);
            this.labelAccountNote.TabIndex = 24;
            this.labelAccountNote.Text = "This account will be used for management service (to interact with cluster nodes and hosts) and also for connection to selected SQL instance, if Windows Authentication specified for SQL server access.";
            // 
            // textBoxPassword
            // 
            this.textBoxPassword.Location = new System.Drawing.Point(135, 71);
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.PasswordChar = '*';
            this.textBoxPassword.Size = new System.Drawing.Size(222, 20);
            this.textBoxPassword.TabIndex = 23;
            // 
            // labelPassword
            // 
            this.labelPassword.AutoSize = true;
            this.labelPassword.Location = new System.Drawing.Point(37, 74);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new System.Drawing.Size(56, 13);
            this.labelPassword.TabIndex = 22;
            this.labelPassword.Text = "Password:";
            // 
            // textBoxAccount
            // 
            this.textBoxAccount.Location = new System.Drawing.Point(135, 42);
            this.textBoxAccount.Name = "textBoxAccount";
            this.textBoxAccount.Size = new System.Drawing.Size(222, 20);
            this.textBoxAccount.TabIndex = 21;
            this.textBoxAccount.TextChanged += this.textBoxAccount_TextChanged;
            // 
            // labelAccount
            // 
            this.labelAccount.AutoSize = true;
            this.labelAccount.Location = new System.Drawing.Point(37, 45);
            this.labelAccount.Name = "labelAccount";
            this.labelAccount.Size = new System.Drawing.Size(50, 13);
            this.labelAccount.TabIndex = 20;
            this.labelAccount.Text = "Account:";
            // 
            // labelCOnfigureServiceAccount
            // 
            this.labelCOnfigureServiceAccount.AutoSize = true;
            this.labelCOnfigureServiceAccount.FlatStyle = FlatStyle.System;
            this.labelCOnfigureServiceAccount.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelCOnfigureServiceAccount.Location = new System.Drawing.Point(13, 17);
            this.labelCOnfigureServiceAccount.Name = "labelCOnfigureServiceAccount";
            this.labelCOnfigureServiceAccount.Size = new System.Drawing.Size(159, 13);
            this.labelCOnfigureServiceAccount.TabIndex = 25;
            this.labelCOnfigureServiceAccount.Text = "Configure Service Account";
            // 
            // textBoxConfirmation
            // 
            this.textBoxConfirmation.Location = new System.Drawing.Point(135, 101);
            this.textBoxConfirmation.Name = "textBoxConfirmation";
            this.textBoxConfirmation.PasswordChar = '*';
            this.textBoxConfirmation.Size = new System.Drawing.Size(222, 20);
            this.textBoxConfirmation.TabIndex = 27;
            // 
            // labelConfirmation
            // 
            this.labelConfirmation.AutoSize = true;
            this.labelConfirmation.Location = new System.Drawing.Point(37, 104);
            this.labelConfirmation.Name = "labelConfirmation";
            this.labelConfirmation.Size = new System.Drawing.Size(68, 13);
            this.labelConfirmation.TabIndex = 26;
            this.labelConfirmation.Text = "Confirmation:";
            // 
            // buttonFind
            // 
            this.buttonFind.Location = new System.Drawing.Point(373, 40);
            this.buttonFind.Margin = new System.Windows.Forms.Padding(2);
            this.buttonFind.Name = "buttonFind";
            this.buttonFind.Size = new System.Drawing.Size(38, 22);
            this.buttonFind.TabIndex = 28;
            this.buttonFind.Text = "Find";
            this.buttonFind.UseVisualStyleBackColor = true;
            this.buttonFind.Click += this.buttonFind_Click;
            // 
            // ServiceAccountSettingsDlg
            // 
            this.AcceptButton = okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = cancelButton;
            this.ClientSize = new System.Drawing.Size(422, 258);
            this.ControlBox = false;
            this.Controls.Add(this.buttonFind);
            this.Controls.Add(this.textBoxConfirmation);
            this.Controls.Add(this.labelConfirmation);
            this.Controls.Add(this.labelCOnfigureServiceAccount);
            this.Controls.Add(this.labelAccountNote);
            this.Controls.Add(this.textBoxPassword);
            this.Controls.Add(this.labelPassword);
            this.Controls.Add(this.textBoxAccount);
            this.Controls.Add(this.labelAccount);
            this.Controls.Add(this.gbxSeparator);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ServiceAccountSettingsDlg";
            this.Padding = new System.Windows.Forms.Padding(9);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "galtavex Manager Setup";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
