/*
 * Shows a dialog with the read-only hardware code, takes a customer name and activation code,
 * stores them through RegFile and then asks ProductActivation whether the product now counts as
 * registered. It reuses OptionsForm.AddField for its three rows and closes with OK only on
 * success.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace MailNotifier
{
	/// <summary>
	/// Register dialog: saves the customer name and activation code and checks them
	/// </summary>
	public class RegisterForm : Form
	{
		TextBox hardwareCode=new TextBox();
		TextBox customerName=new TextBox();
		TextBox activationCode=new TextBox();

		public RegisterForm()
		{
			Text="Register";
			FormBorderStyle=FormBorderStyle.FixedDialog;
			MaximizeBox=false;
			MinimizeBox=false;
			// The height fits three rows at tops 10, 38 and 66, with the buttons at 95.
			ClientSize=new Size(380,130);
			hardwareCode.ReadOnly=true;
			hardwareCode.Text=new ProductActivation().getHardwareCode();
			OptionsForm.AddField(this,"Hardware code",hardwareCode);
			OptionsForm.AddField(this,"Customer name",customerName);
			OptionsForm.AddField(this,"Activation code",activationCode);

			Button register=new Button();
			register.Text="Register";
			register.SetBounds(210,95,75,25);
			register.Click+=delegate{this.register();};
			Button buy=new Button();
			buy.Text="Buy";
			buy.SetBounds(295,95,75,25);
			buy.Click+=delegate{Process.Start(Settings.BuyURL);};
			Controls.AddRange(new Control[]{register,buy});
			AcceptButton=register;
		}

		/// <summary>
		/// Saves the registration info and checks it
		/// </summary>
		void register()
		{
			// If storing fails, the method returns with no message and the dialog stays open.
			if (!RegFile.setRegisterInfo(customerName.Text,activationCode.Text)) return;
			if (new ProductActivation().IsRegistered())
			{
				MessageBox.Show("Thank you for registering","Register");
				DialogResult=DialogResult.OK;
			}
			else MessageBox.Show("The activation code is not valid for this computer","Register",MessageBoxButtons.OK,MessageBoxIcon.Error);
		}
	}
}
