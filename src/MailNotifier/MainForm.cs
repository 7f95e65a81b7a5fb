using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace MailNotifier
{
	/// <summary>
	/// Main window: the newest messages of the mailbox, checked every CheckInterval minutes
	/// </summary>
	public class MainForm : Form
	{
		ListView list=new ListView();
		TextBox preview=new TextBox();
		Label status=new Label();
		Timer timer=new Timer();
		Panel adsPanel=new Panel();
		LinkLabel adsTitle=new LinkLabel();
		Label adsDescription=new Label();
		PictureBox adsImage=new PictureBox();
		Timer adsTimer=new Timer();
		Ads ads;

		/// <summary>
		/// Mailbox of the last check
		/// </summary>
		public MailboxInfo Mailbox;

		public MainForm()
		{
			Text="Mail Notifier";
			ClientSize=new Size(640,420);
			MainMenu menu=new MainMenu();
			MenuItem mail=menu.MenuItems.Add("&Mail");
			mail.MenuItems.Add("&Check mail",delegate{CheckMail();});
			mail.MenuItems.Add("&Delete",delegate{deleteSelected();});
			mail.MenuItems.Add("Mail &home page",delegate{Process.Start(Settings.MailHomePage);});
			mail.MenuItems.Add("&Options",delegate{showOptions();});
			mail.MenuItems.Add("&Register",delegate{if (new RegisterForm().ShowDialog(this)==DialogResult.OK) checkRegistration();});
			mail.MenuItems.Add("E&xit",delegate{Close();});
			Menu=menu;

			list.View=View.Details;
			list.FullRowSelect=true;
			list.MultiSelect=false;
			list.HideSelection=false;
			list.Dock=DockStyle.Fill;
			list.Columns.Add("From",200);
			list.Columns.Add("Subject",260);
			list.Columns.Add("Date",90);
			list.Columns.Add("Size",70);
			list.SelectedIndexChanged+=delegate{preview.Text=list.SelectedItems.Count==0?"":((EmailInfo)list.SelectedItems[0].Tag).Text;};
			preview.Multiline=true;
			preview.ReadOnly=true;
			preview.ScrollBars=ScrollBars.Vertical;
			preview.Dock=DockStyle.Bottom;
			preview.Height=100;
			status.Dock=DockStyle.Bottom;
			status.Height=20;

			// Ads of the unregistered copy
			adsPanel.Dock=DockStyle.Bottom;
			adsPanel.Height=70;
			adsPanel.Visible=false;
			adsImage.SetBounds(5,5,60,60);
			adsImage.SizeMode=PictureBoxSizeMode.Zoom;
			adsTitle.SetBounds(75,5,560,20);
			adsTitle.LinkClicked+=delegate{Process.Start(ads.GetCurrentURL());};
			adsDescription.SetBounds(75,25,560,40);
			adsPanel.Controls.AddRange(new Control[]{adsImage,adsTitle,adsDescription});
			adsTimer.Interval=5000;
			adsTimer.Tick+=delegate{ads.MoveNext();showAds();};

			timer.Tick+=delegate{CheckMail();};
			Controls.AddRange(new Control[]{list,preview,adsPanel,status});
		}

		/// <summary>
		/// Loads the settings (the Options dialog on a first run) and checks the registration
		/// </summary>
		/// <param name="e"></param>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			if (Settings.Load()) startChecking();
			else showOptions();
			checkRegistration();
		}

		/// <summary>
		/// Restarts the timer with the interval of the settings and checks mail
		/// </summary>
		void startChecking()
		{
			timer.Interval=Settings.CheckInterval*60000;
			timer.Start();
			CheckMail();
		}

		/// <summary>
		/// Opens the Options dialog; its OK restarts checking
		/// </summary>
		void showOptions()
		{
			if (new OptionsForm().ShowDialog(this)==DialogResult.OK) startChecking();
		}

		/// <summary>
		/// Titles the window with the customer's name, or shows the ads when unregistered
		/// </summary>
		void checkRegistration()
		{
			bool registered=new ProductActivation().IsRegistered();
			Text="Mail Notifier - "+(registered?RegFile.getCustomerName():"Unregistered");
			adsPanel.Visible=!registered;
			adsTimer.Enabled=!registered;
			if (!registered && ads==null)
			{
				ads=new Ads();
				ads.Update();
				showAds();
			}
		}

		/// <summary>
		/// Shows the current ad
		/// </summary>
		void showAds()
		{
			adsTitle.Text=ads.GetCurrentTitle();
			adsDescription.Text=ads.GetCurrentDescription();
			adsImage.ImageLocation=ads.GetCurrentAds().Image;
		}

		/// <summary>
		/// Lists the newest messages; those the previous check did not see are new
		/// </summary>
		public void CheckMail()
		{
			POP3 pop=new POP3();
			MailboxInfo info=null;
			if (pop.Connect(Settings.PopURL,Settings.Username,Settings.Password,Settings.Port))
			{
				info=pop.GetList(Settings.LoadMessages);
				// After an error POP3 has closed the connection itself
				if (pop.GetLastError()=="") pop.Quit();
			}
			if (pop.GetLastError()!="")
			{
				status.Text=pop.GetLastError();
				return;
			}
			int newMessages=0;
			list.Items.Clear();
			preview.Text="";
			foreach (EmailInfo email in info.Emails)
			{
				if (Mailbox!=null) email.IsNew=Array.FindIndex(Mailbox.Emails,old=>old.UIDL==email.UIDL)==-1;
				ListViewItem item=list.Items.Add(email.From);
				item.SubItems.Add(email.Subject);
				item.SubItems.Add(email.Date);
				item.SubItems.Add(email.TotalBytes.ToString());
				item.Tag=email;
				if (email.IsNew)
				{
					item.Font=new Font(list.Font,FontStyle.Bold);
					newMessages++;
				}
			}
			Mailbox=info;
			status.Text=info.TotalMessages+" messages ("+info.TotalBytes+" bytes) in mailbox";
			if (newMessages>0)
			{
				status.Text=newMessages+" new. "+status.Text;
				Activate();
			}
		}

		/// <summary>
		/// Deletes the selected message on the server and checks again
		/// </summary>
		void deleteSelected()
		{
			if (list.SelectedItems.Count==0) return;
			EmailInfo email=(EmailInfo)list.SelectedItems[0].Tag;
			POP3 pop=new POP3();
			if (!pop.Connect(Settings.PopURL,Settings.Username,Settings.Password,Settings.Port) || !pop.Delete(email.ID,email.UIDL))
			{
				status.Text=pop.GetLastError();
				return;
			}
			pop.Quit();
			CheckMail();
		}

		[STAThread]
		static void Main()
		{
			Application.Run(new MainForm());
		}
	}
}
