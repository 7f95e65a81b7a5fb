/*
 * Shows a fixed-size dialog that fills its controls from the static Settings values, lays each out
 * as a labelled row, and on OK copies them back and calls Settings.Save. Values are read once, in
 * the constructor. AddField is public and static so other dialogs reuse the same row layout.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MailNotifier
{
	/// <summary>
	/// Options dialog: edits the settings and saves them to config.xml
	/// </summary>
	public class OptionsForm : Form
	{
		TextBox popURL=new TextBox();
		NumericUpDown port=new NumericUpDown();
		TextBox username=new TextBox();
		TextBox password=new TextBox();
		CheckBox rememberPassword=new CheckBox();
		NumericUpDown loadMessages=new NumericUpDown();
		NumericUpDown checkInterval=new NumericUpDown();
		CheckBox autoStartup=new CheckBox();
		TextBox mailHomePage=new TextBox();

		public OptionsForm()
		{
			Text="Options";
			FormBorderStyle=FormBorderStyle.FixedDialog;
			MaximizeBox=false;
			MinimizeBox=false;
			ClientSize=new Size(380,300);
			// Limits come before the values below because NumericUpDown throws
			// ArgumentOutOfRangeException for a value outside them, so a Settings number of 0
			// would stop the constructor.
			port.Minimum=1;
			port.Maximum=65535;
			password.PasswordChar='*';
			loadMessages.Minimum=1;
			loadMessages.Maximum=1000;
			checkInterval.Minimum=1;
			checkInterval.Maximum=1440;

			popURL.Text=Settings.PopURL;
			port.Value=Settings.Port;
			username.Text=Settings.Username;
			password.Text=Settings.Password;
			rememberPassword.Checked=Settings.RememberPassword;
			loadMessages.Value=Settings.LoadMessages;
			checkInterval.Value=Settings.CheckInterval;
			autoStartup.Checked=Settings.AutoStartup;
			mailHomePage.Text=Settings.MailHomePage;

			// Rows stack in call order, and the fields must come before the buttons, since
			// AddField counts every control already on the form.
			AddField(this,"POP3 server",popURL);
			AddField(this,"Port",port);
			AddField(this,"Username",username);
			AddField(this,"Password",password);
			AddField(this,"Remember password",rememberPassword);
			AddField(this,"Messages to load",loadMessages);
			AddField(this,"Check every (minutes)",checkInterval);
			AddField(this,"Start with Windows",autoStartup);
			AddField(this,"Mail home page",mailHomePage);

			Button ok=new Button();
			ok.Text="OK";
			ok.SetBounds(210,265,75,25);
			// OK has no DialogResult, so the dialog closes only when save sets it.
			ok.Click+=delegate{save();};
			Button cancel=new Button();
			cancel.Text="Cancel";
			cancel.SetBounds(295,265,75,25);
			cancel.DialogResult=DialogResult.Cancel;
			Controls.AddRange(new Control[]{ok,cancel});
			AcceptButton=ok;
			CancelButton=cancel;
		}

		/// <summary>
		/// Adds a labelled field in the next row of a dialog
		/// </summary>
		/// <param name="form"></param>
		/// <param name="label"></param>
		/// <param name="field"></param>
		static public void AddField(Form form,string label,Control field)
		{
			// Each earlier call added two controls, so Count/2 is the row index: with four
			// controls present, top is 10+2*28=66.
			int top=10+form.Controls.Count/2*28;
			Label text=new Label();
			text.Text=label;
			text.SetBounds(10,top+3,150,20);
			field.SetBounds(165,top,205,22);
			form.Controls.AddRange(new Control[]{text,field});
		}

		/// <summary>
		/// Copies the fields into Settings and saves them
		/// </summary>
		void save()
		{
			Settings.PopURL=popURL.Text;
			Settings.Port=(int)port.Value;
			Settings.Username=username.Text;
			Settings.Password=password.Text;
			Settings.RememberPassword=rememberPassword.Checked;
			Settings.LoadMessages=(int)loadMessages.Value;
			Settings.CheckInterval=(int)checkInterval.Value;
			Settings.AutoStartup=autoStartup.Checked;
			Settings.MailHomePage=mailHomePage.Text;
			// A failed save shows the error, yet the dialog still closes with OK.
			if (!Settings.Save()) MessageBox.Show("Cannot save settings","Error",MessageBoxButtons.OK,MessageBoxIcon.Error);
			DialogResult=DialogResult.OK;
		}
	}
}
