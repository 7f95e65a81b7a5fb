/*
 * Tests that Settings.Save and Settings.Load carry every setting through config.xml in the parent
 * of the user application data folder, that the saved file does not contain the password as typed
 * and drops it when not remembered, and that the auto-start option is mirrored in the current
 * user's Run key.
 */
using System.IO;
using System.Windows.Forms;
using System.Xml;
using MailNotifier;
using Microsoft.Win32;
using Xunit;

public class SettingsTests
{
	static string config=Path.Combine(Path.GetDirectoryName(Application.UserAppDataPath),"config.xml");
	const string run=@"Software\Microsoft\Windows\CurrentVersion\Run";

	[Fact]
	public void SaveThenLoadGivesEverySettingBack()
	{
		Settings.PopURL="pop.example.com";
		Settings.Port=995;
		Settings.Username="jane";
		Settings.Password="pa55word";
		Settings.RememberPassword=true;
		Settings.LoadMessages=7;
		Settings.CheckInterval=3;
		Settings.AutoStartup=false;
		Settings.MailHomePage="http://mail.example.com";
		Assert.True(Settings.Save());
		Assert.DoesNotContain("pa55word",File.ReadAllText(config));
		// Every field is overwritten with a different value, so the later Load must restore each
		// one.
		Settings.PopURL=Settings.Username=Settings.Password=Settings.MailHomePage="";
		Settings.Port=Settings.LoadMessages=Settings.CheckInterval=0;
		Settings.RememberPassword=Settings.AutoStartup=true;
		Assert.True(Settings.Load());
		Assert.Equal(new object[]{"pop.example.com",995,"jane","pa55word",true,7,3,false,"http://mail.example.com"},
			new object[]{Settings.PopURL,Settings.Port,Settings.Username,Settings.Password,Settings.RememberPassword,
			Settings.LoadMessages,Settings.CheckInterval,Settings.AutoStartup,Settings.MailHomePage});

		Settings.RememberPassword=false;
		Assert.True(Settings.Save());
		XmlDocument doc=new XmlDocument();
		doc.Load(config);
		// With RememberPassword off, the Password element is saved empty and loads back as empty.
		Assert.Equal("",doc["Options"]["Password"].InnerText);
		Assert.True(Settings.Load());
		Assert.Equal("",Settings.Password);
	}

	[Fact]
	public void LoadWritesOrRemovesRunValue()
	{
		// The Run key is created up front so OpenSubKey below does not return null.
		Registry.CurrentUser.CreateSubKey(run).Close();
		Settings.AutoStartup=true;
		Assert.True(Settings.Save() && Settings.Load());
		Assert.Equal(Application.ExecutablePath,Registry.CurrentUser.OpenSubKey(run).GetValue("AlleraSoft Mail Notifier"));
		Settings.AutoStartup=false;
		Assert.True(Settings.Save() && Settings.Load());
		Assert.Null(Registry.CurrentUser.OpenSubKey(run).GetValue("AlleraSoft Mail Notifier"));
	}
}
