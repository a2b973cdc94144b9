/*
 * A resizable Eto dialog asks for a username and password and closes with Ok or Cancel. On OK, the
 * typed text is copied into the public Username and Password fields before closing. Cancel closes
 * without touching those fields, so callers should read them only after an Ok result.
 */
using System;
using Eto.Forms;
using Eto.Drawing;

namespace SeltaDex.UIWidgets
{
    public class LoginDialog : Dialog<DialogResult>
    {
        private TextBox _textBoxUsername;
        private PasswordBox _passBoxPassword;
        /// <summary>
        /// These stay null unless OK is clicked. They then hold exactly the typed text, which may
        /// be empty.
        /// </summary>
        public string Username;
        public string Password;

        public LoginDialog()
        {
            Resizable = true;
            Title = "SeltaDex";

            InitializeDialog();
        }

        private void InitializeDialog()
        {
            // Eto activates the DefaultButton with Enter and the AbortButton with Escape, so the
            // keyboard also goes through these two handlers.
            DefaultButton = new Button { Text = "OK" };
            // The fields are copied before Close, so they are already set when the caller receives
            // the result.
            DefaultButton.Click += (sender, e) => { Username = _textBoxUsername.Text; Password = _passBoxPassword.Text; Close(DialogResult.Ok); };

            AbortButton = new Button { Text = "Cancel" };
            AbortButton.Click += (sender, e) => { Close(DialogResult.Cancel); };

            Label label1 = new Label { Text = "Username" };
            Label label2 = new Label { Text = "Password" };

            _textBoxUsername = new TextBox();
            _textBoxUsername.Width = 200;
            _textBoxUsername.Height = 25;
            _passBoxPassword = new PasswordBox();
            _passBoxPassword.Width = 200;
            _passBoxPassword.Height = 25;
            _passBoxPassword.PasswordChar = '•';

            TableLayout innerTableLayout = new TableLayout
            {
                Padding = new Padding(5, 10, 5, 5),
                Spacing = new Size(5, 5),
                Rows = { new TableRow(label1, new TableCell(_textBoxUsername, true)),
                         new TableRow(label2, new TableCell(_passBoxPassword, true))
                }
            };

            TableLayout buttonsTableLayout = new TableLayout
            {
                Padding = new Padding(5, 10, 5, 5),
                Spacing = new Size(5, 5),
                Rows = { new TableRow(null, DefaultButton, AbortButton, null)
                }
            };

            TableLayout outerTableLayout = new TableLayout
            {
                Padding = new Padding(5),
                Spacing = new Size(5, 5),
                Rows = { new TableRow(innerTableLayout),
                         new TableRow(buttonsTableLayout)
                }
            };

            // Finally, add tablelayout which does layout of all controls
            Content = outerTableLayout;
        }

        private void Button_Click(object sender, EventArgs e)
        {
            Username = _textBoxUsername.Text;
            Password = _passBoxPassword.Text;
            Close(DialogResult.Ok);
        }

        private void Button_Click_Cancel(object sender, EventArgs e)
        {
            Close(DialogResult.Cancel);
        }
    }
}
