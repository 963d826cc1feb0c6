/*
 * A proxy settings page. Three radio buttons choose a direct connection, the default proxy or a
 * custom proxy, and three text boxes hold an address, a user name and a password. The saved values
 * live in one configuration section: Cancel copies them into the controls, and Commit writes the
 * controls back and then applies them. ApplyProxySettings reads that section and passes the mode,
 * the address and the decoded credentials to ProxyConfiguration.Apply. The controls exist only
 * after the page gets a parent, so Cancel and Commit depend on OnParentChanged having built them.
 * Each member reports any exception with its locals and then rethrows it.
 */
namespace Configuration2
{
    using Diagnostics;
    using Reflector;
    using System;
    using System.Drawing;
    using System.Reflection;
    using System.Windows.Forms;
    using System.Xml.XPath;
    using SmartAssembly.SmartExceptionsCore;

    [TypeId(0x183)]
    internal sealed class PasswordPage : Control, IPropertyPage
    {
        private IConfigurationManager configurationManager;
        /// <summary>
        /// The three mode buttons share this page as their parent, so WinForms keeps at most one of
        /// them checked at a time.
        /// </summary>
        private RadioButton defaultProxyButton;
        private RadioButton customProxyButton;
        private RadioButton directButton;
        /// <summary>
        /// The text boxes and buttons are null until OnParentChanged creates them.
        /// </summary>
        private TextBox addressTextBox;
        private TextBox userNameTextBox;
        private TextBox passwordTextBox;

        /// <summary>
        /// The saved proxy settings are applied here, before any control exists. ApplyProxySettings
        /// reads only the configuration, so it does not need the controls.
        /// </summary>
        public PasswordPage(IConfigurationManager A_1) : base()
        {
            try
            {
                base.TabStop = false;
                this.configurationManager = A_1;
                this.ApplyProxySettings();
            }
            catch (Exception exception1)
            {
                ExceptionReporter.Report(exception1, 3885, this, A_1);
                throw;
            }
        }

        public string Title
        {
            get
            {
                try
                {
                    return Resources2.StringTable.GetString(42571);
                }
                catch (Exception exception1)
                {
                    ExceptionReporter.Report(exception1, 3886, this);
                    throw;
                }
            }
        }

        /// <summary>
        /// Discards unsaved edits by loading the saved section into the controls. The text boxes
        /// are filled first and the mode button is checked last. Checking the direct or the default
        /// button runs that button's handler, which empties and disables the boxes, so the loaded
        /// address and credentials stay visible only in custom mode.
        /// </summary>
        public void Cancel()
        {
            IConfiguration configuration1 = null;
            string text1 = null;
            try
            {
                configuration1 = this.configurationManager[Resources2.StringTable.GetString(42597)];
                this.addressTextBox.Text = configuration1.GetProperty(Resources2.StringTable.GetString(42610), string.Empty);
                this.userNameTextBox.Text = ObjectSlot.Decode(configuration1.GetProperty(Resources2.StringTable.GetString(42623), string.Empty));
                this.passwordTextBox.Text = ObjectSlot.Decode(configuration1.GetProperty(Resources2.StringTable.GetString(42632), string.Empty));
                // A missing mode reads as the default-proxy value, so a section with no mode
                // checks the default-proxy button. A value that matches none of the three leaves
                // the buttons as they were.
                text1 = configuration1.GetProperty(Resources2.StringTable.GetString(30651), Resources2.StringTable.GetString(12993));
                if (text1 == Resources2.StringTable.GetString(12993))
                {
                    this.defaultProxyButton.Checked = true;
                }
                else if (text1 == Resources2.StringTable.GetString(21817))
                {
                    this.directButton.Checked = true;
                }
                else if (text1 == Resources2.StringTable.GetString(41053))
                {
                    this.customProxyButton.Checked = true;
                }
            }
            catch (Exception exception1)
            {
                ExceptionReporter.Report(exception1, 3888, configuration1, text1, this);
                throw;
            }
        }

        /// <summary>
        /// Rewrites the section from the controls. Clear first drops every old property, so only
        /// what the checked mode needs is stored, and the new settings are then applied at once.
        /// </summary>
        public void Commit()
        {
            IConfiguration configuration1 = null;
            try
            {
                configuration1 = this.configurationManager[Resources2.StringTable.GetString(42597)];
                configuration1.Clear();
                if (this.directButton.Checked)
                {
                    configuration1.SetProperty(Resources2.StringTable.GetString(30651), Resources2.StringTable.GetString(21817));
                }
                // The default-proxy mode is written only when a user name is given. With an empty
                // user name nothing is written for the mode, yet the section still reads back as
                // default proxy, because reads fall back to that value.
                if (this.defaultProxyButton.Checked && ((this.userNameTextBox.Text != null) && (this.userNameTextBox.Text.Length > 0)))
                {
                    configuration1.SetProperty(Resources2.StringTable.GetString(30651), Resources2.StringTable.GetString(12993));
                }
                if (this.customProxyButton.Checked)
                {
                    configuration1.SetProperty(Resources2.StringTable.GetString(30651), Resources2.StringTable.GetString(41053));
                    configuration1.SetProperty(Resources2.StringTable.GetString(42610), this.addressTextBox.Text, string.Empty);
                }
                // Credentials are stored for the default and custom modes, never for direct. Both
                // need a non-empty user name, and the password is then stored along with it, even
                // when it is empty.
                if (this.defaultProxyButton.Checked || this.customProxyButton.Checked)
                {
                    if ((this.userNameTextBox.Text != null) && (this.userNameTextBox.Text.Length > 0))
                    {
                        configuration1.SetProperty(Resources2.StringTable.GetString(42623), ObjectSlot.Encode(this.userNameTextBox.Text), string.Empty);
                        configuration1.SetProperty(Resources2.StringTable.GetString(42632), ObjectSlot.Encode(this.passwordTextBox.Text), string.Empty);
                    }
                }
                // Applies what was just stored by reading it back from the section rather than
                // from the controls, so the applied values are exactly the saved ones.
                this.ApplyProxySettings();
            }
            catch (Exception exception1)
            {
                ExceptionReporter.Report(exception1, 3887, configuration1, this);
                throw;
            }
        }

        /// <summary>
        /// Rebuilds the page each time it gets a parent: the old children are removed, new controls
        /// are made and wired to their handlers, and the saved settings are loaded and then saved
        /// again. When the parent is removed, the controls are left in place.
        /// </summary>
        protected override void OnParentChanged(EventArgs A_1)
        {
            Label addressLabel = null;
            Label userNameLabel = null;
            Label passwordLabel = null;
            Point location = Point.Empty;
            try
            {
                if (base.Parent != null)
                {
                    base.Controls.Clear();
                    // Layout in a 256 by 151 client area: the buttons sit at y 0, 24 and 48, and
                    // the labels sit 27 apart at y 76, 103 and 130. Each text box starts at x 72
                    // and is 184 wide, so it ends at 256, the right edge.
                    base.ClientSize = new Size(256, 151);

                    this.directButton = new RadioButton();
                    this.directButton.FlatStyle = FlatStyle.System;
                    this.directButton.TabStop = true;
                    this.directButton.Text = Resources2.StringTable.GetString(42645);
                    this.directButton.Location = new Point(0, 0);
                    this.directButton.Size = new Size(240, 18);
                    this.directButton.CheckedChanged += new EventHandler(this.OnDirectCheckedChanged);
                    base.Controls.Add(this.directButton);

                    this.defaultProxyButton = new RadioButton();
                    this.defaultProxyButton.FlatStyle = FlatStyle.System;
                    this.defaultProxyButton.TabStop = true;
                    this.defaultProxyButton.Location = new Point(0, 24);
                    this.defaultProxyButton.Size = new Size(240, 18);
                    this.defaultProxyButton.Text = Resources2.StringTable.GetString(42682);
                    this.defaultProxyButton.CheckedChanged += new EventHandler(this.OnDefaultProxyCheckedChanged);
                    base.Controls.Add(this.defaultProxyButton);

                    this.customProxyButton = new RadioButton();
                    this.customProxyButton.FlatStyle = FlatStyle.System;
                    this.customProxyButton.TabStop = true;
                    this.customProxyButton.Location = new Point(0, 48);
                    this.customProxyButton.Size = new Size(240, 18);
                    this.customProxyButton.Text = Resources2.StringTable.GetString(42731);
                    this.customProxyButton.CheckedChanged += new EventHandler(this.OnCustomProxyCheckedChanged);
                    base.Controls.Add(this.customProxyButton);

                    addressLabel = new Label();
                    addressLabel.FlatStyle = FlatStyle.System;
                    addressLabel.Text = Resources2.StringTable.GetString(42768);
                    addressLabel.Location = new Point(16, 76);
                    addressLabel.Size = new Size(50, 16);
                    base.Controls.Add(addressLabel);

                    this.addressTextBox = new TextBox();
                    location = addressLabel.Location;
                    // Each box sits 3 pixels above the top of its label, here at y 73. The
                    // password box ends at 127 + 21 = 148, inside the client height of 151.
                    this.addressTextBox.Location = new Point(72, location.Y - 3);
                    this.addressTextBox.Size = new Size(184, 21);
                    base.Controls.Add(this.addressTextBox);

                    userNameLabel = new Label();
                    userNameLabel.FlatStyle = FlatStyle.System;
                    userNameLabel.Text = Resources2.StringTable.GetString(42781);
                    userNameLabel.Location = new Point(16, 103);
                    userNameLabel.Size = new Size(50, 16);
                    base.Controls.Add(userNameLabel);

                    this.userNameTextBox = new TextBox();
                    location = userNameLabel.Location;
                    this.userNameTextBox.Location = new Point(72, location.Y - 3);
                    this.userNameTextBox.Size = new Size(184, 21);
                    base.Controls.Add(this.userNameTextBox);

                    passwordLabel = new Label();
                    passwordLabel.FlatStyle = FlatStyle.System;
                    passwordLabel.Text = Resources2.StringTable.GetString(42790);
                    passwordLabel.Location = new Point(16, 130);
                    passwordLabel.Size = new Size(50, 16);
                    base.Controls.Add(passwordLabel);

                    this.passwordTextBox = new TextBox();
                    location = passwordLabel.Location;
                    this.passwordTextBox.Location = new Point(72, location.Y - 3);
                    this.passwordTextBox.Size = new Size(184, 21);
                    this.passwordTextBox.PasswordChar = '*';
                    base.Controls.Add(this.passwordTextBox);

                    // Cancel fills the new controls from the section, and Commit then writes them
                    // straight back and applies them. The stored section therefore ends up
                    // matching what the controls hold after the button handlers have run.
                    this.Cancel();
                    this.Commit();
                }
                // The base handler runs in both cases, after any rebuild.
                base.OnParentChanged(A_1);
            }
            catch (Exception exception1)
            {
                ExceptionReporter.Report(exception1, 3889, addressLabel, userNameLabel, passwordLabel, location, this, A_1);
                throw;
            }
        }

        /// <summary>
        /// Direct mode uses no proxy, so the address and credentials are cleared and disabled. This
        /// handler runs both when the button is checked and when it is unchecked, and acts only when
        /// it is checked, so loading another mode keeps the loaded address and credentials.
        /// </summary>
        private void OnDirectCheckedChanged(object A_1, EventArgs A_2)
        {
            try
            {
                if (!this.directButton.Checked)
                {
                    return;
                }
                this.addressTextBox.Text = string.Empty;
                this.addressTextBox.Enabled = false;
                this.addressTextBox.ReadOnly = false;
                this.userNameTextBox.Text = string.Empty;
                this.userNameTextBox.Enabled = false;
                this.passwordTextBox.Text = string.Empty;
                this.passwordTextBox.Enabled = false;
            }
            catch (Exception exception1)
            {
                ExceptionReporter.Report(exception1, 3890, this, A_1, A_2);
                throw;
            }
        }

        /// <summary>
        /// The default proxy mode takes no address of its own, so all fields are cleared and
        /// disabled when it is checked.
        /// </summary>
        private void OnDefaultProxyCheckedChanged(object A_1, EventArgs A_2)
        {
            try
            {
                if (!this.defaultProxyButton.Checked)
                {
                    return;
                }
                this.addressTextBox.Enabled = false;
                this.userNameTextBox.Enabled = false;
                this.passwordTextBox.Enabled = false;
                this.addressTextBox.Text = string.Empty;
                this.userNameTextBox.Text = string.Empty;
                this.passwordTextBox.Text = string.Empty;
            }
            catch (Exception exception1)
            {
                ExceptionReporter.Report(exception1, 3891, this, A_1, A_2);
                throw;
            }
        }

        /// <summary>
        /// Unlike the other two handlers, this one does not test Checked, so it also runs when
        /// custom mode is unchecked. It changes only Enabled and ReadOnly and leaves any text in
        /// the boxes as it is.
        /// </summary>
        private void OnCustomProxyCheckedChanged(object A_1, EventArgs A_2)
        {
            try
            {
                this.addressTextBox.Enabled = true;
                this.addressTextBox.ReadOnly = false;
                this.userNameTextBox.Enabled = true;
                this.passwordTextBox.Enabled = true;
            }
            catch (Exception exception1)
            {
                ExceptionReporter.Report(exception1, 3892, this, A_1, A_2);
                throw;
            }
        }

        /// <summary>
        /// Reads the mode, address and credentials with the same keys and defaults as Cancel,
        /// decodes the user name and password, and hands all four values to
        /// ProxyConfiguration.Apply. A missing mode passes the default-proxy value, and a missing
        /// user name or password passes an empty string into Decode.
        /// </summary>
        private void ApplyProxySettings()
        {
            IConfiguration configuration1 = null;
            string text1 = null;
            string text2 = null;
            string text3 = null;
            string text4 = null;
            try
            {
                configuration1 = this.configurationManager[Resources2.StringTable.GetString(42597)];
                text1 = configuration1.GetProperty(Resources2.StringTable.GetString(30651), Resources2.StringTable.GetString(12993));
                text2 = configuration1.GetProperty(Resources2.StringTable.GetString(42610), string.Empty);
                text3 = ObjectSlot.Decode(configuration1.GetProperty(Resources2.StringTable.GetString(42623), string.Empty));
                text4 = ObjectSlot.Decode(configuration1.GetProperty(Resources2.StringTable.GetString(42632), string.Empty));
                ProxyConfiguration.Apply(text1, text2, text3, text4);
            }
            catch (Exception exception1)
            {
                ExceptionReporter.Report(exception1, 3893, configuration1, text1, text2, text3, null, this);
                throw;
            }
        }
    }
}
