/*
 * Runs POP3, and MainForm's mail check, against a live test server whose port and maildir come
 * from environment variables, while TestMailbox empties the maildir and drops message files into
 * it. Each test clears the mailbox first, so message numbers start from one. The tests cover
 * listing newest first, deletion by number and UIDL, decoded subjects, unreadable dates and the
 * error texts callers see.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using MailNotifier;
using Xunit;

/// <summary>
/// The test Dovecot's mailbox: tests/run passes its port and maildir
/// </summary>
static class TestMailbox
{
	public static int Port=int.Parse(Environment.GetEnvironmentVariable("POP3_PORT"));
	static string maildir=Environment.GetEnvironmentVariable("POP3_MAILDIR");
	/// <summary>
	/// count keeps growing across Clear calls, so file names and sender numbers stay unique.
	/// </summary>
	static int count;

	public static void Clear()
	{
		foreach (string file in Directory.GetFiles(Path.Combine(maildir,"new")).Concat(Directory.GetFiles(Path.Combine(maildir,"cur"))))
		{
			File.Delete(file);
		}
	}

	/// <summary>
	/// Delivers a message; the last one delivered is the newest
	/// </summary>
	public static void Put(string subject,string moreHeaders="")
	{
		count++;
		File.WriteAllText(Path.Combine(maildir,"new",count+".test"),
			"From: Sender "+count+" <sender"+count+"@example.com>\r\nSubject: "+subject+"\r\n"+moreHeaders+
			"Date: Mon, 14 Dec 2026 10:00:00 +0000\r\n\r\nBody of message "+count+"\r\nSecond line\r\n");
	}

	public static POP3 Connect()
	{
		POP3 pop=new POP3();
		Assert.True(pop.Connect("127.0.0.1","test","secret",Port));
		return pop;
	}
}

public class Pop3Tests
{
	[Fact]
	public void ListsNewestMessagesAndDeletesOneByUidl()
	{
		TestMailbox.Clear();
		TestMailbox.Put("First");
		TestMailbox.Put("Second");
		TestMailbox.Put("Third");
		POP3 pop=TestMailbox.Connect();
		MailboxInfo info=pop.GetList(2);
		Assert.Equal(3,info.TotalMessages);
		// GetList(2) keeps only the two newest of the three messages, newest first.
		Assert.Equal(new[]{"Third","Second"},info.Emails.Select(email=>email.Subject));
		EmailInfo newest=info.Emails[0];
		Assert.Matches(@"^Sender \d+ <sender\d+@example.com>$",newest.From);
		// Date is shown as a short date only, with time and zone dropped.
		Assert.Equal(new DateTime(2026,12,14).ToShortDateString(),newest.Date);
		Assert.StartsWith("Body of message ",newest.Text);
		Assert.NotEqual(info.Emails[1].UIDL,newest.UIDL);
		Assert.True(newest.TotalBytes>100);
		// Delete takes both the number and the UIDL, and removing "Second" here leaves "Third" and
		// "First" for the next session.
		Assert.True(pop.Delete(info.Emails[1].ID,info.Emails[1].UIDL));
		pop.Quit();

		pop=TestMailbox.Connect();
		info=pop.GetList(10);
		pop.Quit();
		Assert.Equal(new[]{"Third","First"},info.Emails.Select(email=>email.Subject));
	}

	[Fact]
	public void DeleteOfMessageGoneFromServerFailsAndLeavesNoBrokenSession()
	{
		TestMailbox.Clear();
		TestMailbox.Put("First");
		TestMailbox.Put("Second");
		POP3 pop=TestMailbox.Connect();
		MailboxInfo info=pop.GetList(10);
		Assert.True(pop.Delete(info.Emails[1].ID,info.Emails[1].UIDL));
		pop.Quit();
		// The search for a deleted UIDL ends at message 1 and the session stays open
		pop=TestMailbox.Connect();
		Assert.False(pop.Delete(info.Emails[1].ID,info.Emails[1].UIDL));
		Assert.Equal("No such message in mailbox",pop.GetLastError());
		pop.Quit();
		// "Second" was message 2, and the mailbox now holds one message
		pop=TestMailbox.Connect();
		Assert.False(pop.Delete(info.Emails[0].ID,info.Emails[0].UIDL));
		// Message 2 no longer exists, and the test expects the lost-connection text here rather
		// than the missing-message one.
		Assert.Equal("Connection with server was lost",pop.GetLastError());
	}

	[Fact]
	public void ListShowsNoDateForUnreadableDateAndNothingWhenTopFails()
	{
		TestMailbox.Clear();
		TestMailbox.Put("Pacific","Date: Mon, 14 Dec 2026 10:00:00 -0800 (Pacific Standard Time)\r\n");
		POP3 pop=TestMailbox.Connect();
		// A Date header with a zone name in parentheses after the offset yields an empty Date.
		Assert.Equal("",pop.GetList(10).Emails[0].Date);
		pop.Quit();
		// The message is expunged after login: its TOP fails
		pop=TestMailbox.Connect();
		TestMailbox.Clear();
		// A failed TOP makes GetList return null and set the lost-connection error.
		Assert.Null(pop.GetList(10));
		Assert.Equal("Connection with server was lost",pop.GetLastError());
	}

	[Fact]
	public void ConnectReportsUnreachableServerAndWrongPassword()
	{
		POP3 pop=new POP3();
		// A refused connection gives the message naming the host, while a wrong password gives the
		// login message.
		Assert.False(pop.Connect("127.0.0.1","test","secret",1));
		Assert.Equal("Cannot connect to 127.0.0.1. Please check the url.",pop.GetLastError());
		pop=new POP3();
		Assert.False(pop.Connect("127.0.0.1","test","wrong",TestMailbox.Port));
		Assert.Equal("Unknown user or password",pop.GetLastError());
	}

	[Fact]
	public void CheckShowsDecodedSubjectsAndMarksOnlyArrivedMessageNew()
	{
		TestMailbox.Clear();
		// The first subject is a base64 UTF-8 encoded word and the second a quoted-printable one,
		// and both must appear decoded.
		TestMailbox.Put("=?utf-8?B?"+Convert.ToBase64String(Encoding.UTF8.GetBytes("Grüße aus Köln"))+"?=","Message-ID: <id@example.com>\r\n");
		TestMailbox.Put("=?utf-8?Q?Caf=C3=A9_au_lait?=");
		Settings.PopURL="127.0.0.1";
		Settings.Username="test";
		Settings.Password="secret";
		Settings.Port=TestMailbox.Port;
		Settings.LoadMessages=10;
		MainForm form=new MainForm();
		form.CheckMail();
		ListView list=form.Controls.OfType<ListView>().Single();
		// Row 0 is the newest message, and the subject text may carry trailing padding, hence
		// TrimEnd.
		Assert.Equal("Café au lait",list.Items[0].SubItems[1].Text.TrimEnd());
		Assert.Equal("Grüße aus Köln",list.Items[1].SubItems[1].Text.TrimEnd());

		TestMailbox.Put("Arrived");
		form.CheckMail();
		// Only the message that arrived between the two checks is marked new.
		Assert.Equal(new[]{true,false,false},form.Mailbox.Emails.Select(email=>email.IsNew));
	}
}
