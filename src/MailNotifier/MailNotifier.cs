/*
 * Checks a POP3 mailbox and keeps the program's settings and activation data. POP3 opens a TCP
 * session and logs in with Connect. GetList reads the mailbox totals with STAT and fetches headers
 * plus a body preview for the last loadEmails messages by number into MailboxInfo and EmailInfo.
 * Delete removes a message after confirming its UIDL. Every server read waits about twenty seconds
 * and turns silence into an "-ERR" reply, and most failures close the session and leave a message
 * in the shared lastError field. ProductActivation and RegFile check an activation code kept in
 * reg.key, while Settings keeps the user options in static fields saved to config.xml.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Drawing;
using System.Management;


namespace MailNotifier
{	
	/// <summary>
	/// EmailInfo value class
	/// </summary>
	public class EmailInfo
	{
		/// <summary>
		/// GetList fills these fields from the TOP reply. From and Subject get their first encoded
		/// word decoded, Text holds the body lines TOP returned, and Delete uses the server's UIDL
		/// to find the message again.
		/// </summary>
		public string From="";
		public string Subject="";
		public string Text="";
		public string UIDL="";
		/// <summary>
		/// The constructor leaves Date null. GetList sets it to a short date string, or to an empty
		/// string when the header is missing or cannot be parsed.
		/// </summary>
		public string Date;
		public int TotalBytes=0;
		/// <summary>
		/// ID is the POP3 message number at listing time. Delete searches downward from it and
		/// compares UIDLs, because a number alone may no longer point at the same message.
		/// </summary>
		public int ID=0;
		public bool IsNew=true;
		public EmailInfo()
		{
		}
	}

	/// <summary>
	/// MailboxInfo value class
	/// </summary>
	public class MailboxInfo
	{
		/// <summary>
		/// Emails holds LoadMessages entries with the highest message number first, so index 0 is
		/// message TotalMessages.
		/// </summary>
		public EmailInfo[] Emails;
		public int TotalMessages=0;            
		public int LoadMessages=0;
		public int TotalBytes=0;
		/// <summary>
		/// LoadBytes is the sum of the LIST sizes of the loaded messages, while TotalBytes comes
		/// from STAT for the whole mailbox.
		/// </summary>
		public int LoadBytes=0;
		public MailboxInfo()
		{
		}
	}

	/// <summary>
	/// POP3 client class
	/// </summary>
	public class POP3
	{			
		/// <summary>
		/// Connect sets client and stream, and every other method uses them, so any call before a
		/// successful Connect fails on a null stream.
		/// </summary>
		TcpClient client;
		NetworkStream stream;

		public string GetLastError()
		{
			return lastError;
		}

		/// <summary>
		/// Last Error
		/// </summary>
		string lastError="";
		int loadEmails=10;

		public POP3()
		{
		}

		/// <summary>
		/// Sends command to server
		/// </summary>
		/// <param name="msg"></param>
		void send(string msg)
		{			
			// Adds CRLF, which POP3 requires after each command, and writes the ASCII bytes in one
			// call. The 10000-byte buffer caps a command at that length, and a longer one makes
			// GetBytes throw.
			msg+="\r\n";
			Byte[] szData=new Byte[10000];
			int iTotLen=Encoding.ASCII.GetBytes(msg,0,msg.Length,szData,0);
			stream.Write(szData,0,iTotLen);
		}

		/// <summary>
		/// Returns server result
		/// </summary>
		/// <returns></returns>
		string receive()
		{			
			// Reads until the collected text ends with CRLF, which ends a single-line POP3 reply.
			// Pieces are appended in turn, so a reply split across reads is still complete.
			Byte[] szData=new Byte[10000];
			string data="";
			while(!data.EndsWith("\r\n"))
			{
				// Before each read it polls DataAvailable every 50 ms, at most 400 times (about 20
				// seconds). On timeout it discards what it has and returns "-ERR", so callers
				// treat silence like a server error.
				int waits=0;
				while (!stream.DataAvailable && waits<400)
				{
					waits++;
					Thread.Sleep(50);
				}
				if (waits==400) 
				{
					data="-ERR";
					return data;
				}
				int iRecd=stream.Read(szData,0,szData.Length);
				data+=Encoding.ASCII.GetString(szData,0,iRecd);
			}
			return data;
		}

		/// <summary>
		/// Returns server result for multiline command (as RETR)
		/// </summary>
		/// <returns></returns>
		string receiveMulti()
		{			
			Byte[] szData=new Byte[10000];
			string data="";
			// A multiline reply ends with a line holding only a dot, so reading continues until
			// the text ends with CRLF.CRLF. A one-line -ERR reply never ends that way, so it comes
			// back only after the timeout, again as "-ERR".
			while(!data.EndsWith("\r\n.\r\n"))
			{
				int waits=0;				
				while (!stream.DataAvailable && waits<400) 
				{
					waits++;
					Thread.Sleep(50);
				}
				if (waits==400) 
				{
					data="-ERR";
					return data;
				}
				int iRecd=stream.Read(szData,0,szData.Length);
				data+=Encoding.ASCII.GetString(szData,0,iRecd);
			}
			return data;
		}

		/// <summary>
		/// Closes connection
		/// </summary>
		/// <returns></returns>
		public bool Quit()
		{
			// Waits for the QUIT reply before closing the socket. Error paths elsewhere call Quit,
			// so after a failure the object is disconnected and Connect must run again.
			send("quit");
			receive();
			client.Close();
			return true;
		}

		/// <summary>
		/// GetField string from email header
		/// </summary>
		/// <param name="field"></param>
		/// <param name="body"></param>
		/// <returns></returns>
		string getField(string field,string body)
		{
			// The match is case-sensitive and needs a CRLF before the field name; in a TOP reply
			// the +OK status line supplies it for the first header. Cutting field.Length+4
			// characters removes CRLF, the name, the colon and one space.
			int id=body.IndexOf("\r\n"+field+":");						
			if (id==-1) return "";
			string ret=body.Remove(0,id+field.Length+4);
			int n1=ret.IndexOf("?");
			// Decode Header Field if need
			if (field=="From" || field=="Subject")
			{
				if (n1==1)
				{					
					int n2=ret.IndexOf("?",n1+1);
					// Charset
					Encoding enc=Encoding.GetEncoding(ret.Substring(n1+1,n2-n1-1));
					ret=ret.Remove(0,n2+1);
					n1=ret.IndexOf("?");
					// Encoding (Base64 or Quoted Printable)
					bool q=ret.Substring(0,n1).ToUpper()=="Q";
					ret=ret.Remove(0,n1+1);
					n1=ret.IndexOf("?");
					// Text
					byte[] bytes=q?decodeQ(ret.Substring(0,n1)):Convert.FromBase64String(ret.Substring(0,n1));
					string txt=enc.GetString(bytes);
					// Email If Present in this line
					int end=ret.IndexOf("\r\n");
					// The search for '<' stops at the end of the line. Without a '<', everything
					// after the first encoded word is dropped and the result keeps a trailing
					// space.
					n2=ret.IndexOf("<",n1,end-n1);
					if (n2==-1) n2=end;
					ret=ret.Remove(0,n2);
					ret=txt+" "+ret;
				}
			}
			// Keeps only the rest of the current line, so folded continuation lines are left out.
			ret=ret.Substring(0,ret.IndexOf("\r\n"));			
			return ret;
		}

		/// <summary>
		/// Decodes Q encoded text: '_' is a space, "=XX" a byte
		/// </summary>
		/// <param name="text"></param>
		/// <returns></returns>
		static byte[] decodeQ(string text)
		{
			// '=' followed by two hex digits becomes one byte and the loop skips those digits. '_'
			// becomes a space and any other character is written as its low byte, so "a_b=3D"
			// gives 'a', ' ', 'b', 0x3D.
			MemoryStream bytes=new MemoryStream();
			for (int i=0;i<text.Length;i++)
			{
				if (text[i]=='=')
				{
					bytes.WriteByte(Convert.ToByte(text.Substring(i+1,2),16));
					i+=2;
				}
				else bytes.WriteByte(text[i]=='_'?(byte)' ':(byte)text[i]);
			}
			return bytes.ToArray();
		}

		/// <summary>
		/// Gets UIDL of message
		/// </summary>
		/// <param name="num"></param>
		/// <returns></returns>
		string getUIDL(int num)
		{			
			// Expects "+OK num uidl". It drops "+OK ", then everything up to the next space, then
			// the line end, so "+OK 3 XYZ\r\n" gives "XYZ". On "-ERR" or a timeout it closes the
			// session, sets lastError and returns "", which callers read as failure.
			send("UIDL "+num);
			string data=receive();
			if (data.IndexOf("-ERR")==0) 
			{
				Quit();
				lastError="Connection with server was lost";
				return "";
			}
			// Extract UIDL
			data=data.Remove(0,4);
			data=data.Remove(0,data.IndexOf(" ")+1);
			data=data.Substring(0,data.IndexOf("\r\n"));
			return data;
		}

		/// <summary>
		/// Gets Size in Bytes of email with id = num
		/// </summary>
		/// <param name="num"></param>
		/// <returns></returns>
		int getSize(int num)
		{
			// The reply has the same shape, "+OK num size". int.Parse accepts the trailing CRLF as
			// white space, so "+OK 3 1204\r\n" gives 1204. After an error it closes the session
			// and returns 0.
			send("LIST "+num);
			string data=receive();
			if (data.IndexOf("-ERR")==0) 
			{
				Quit();
				lastError="Connection with server was lost";
				return 0;
			}
			// Extract size
			data=data.Remove(0,4);
			data=data.Remove(0,data.IndexOf(" ")+1);
			return int.Parse(data);
		}
		/// <summary>
		/// Gets List of email messages
		/// </summary>
		/// <param name="loadEmails"></param>
		/// <returns></returns>
		public MailboxInfo GetList(int loadEmails)
		{
			int LoadBytes=0;
			// STAT answers "+OK count bytes", so "+OK 25 80000\r\n" gives TotalMessages 25 and
			// TotalBytes 80000.
			send("STAT");
			string data=receive();
			if (data.IndexOf("-ERR")==0) 
			{
				Quit();
				lastError="Connection with server was lost";
				return null;
			}
			// Total Messages + Size of mailbox
			data=data.Remove(0,4);
			int TotalMessages=int.Parse(data.Substring(0,data.IndexOf(" ")));			
			int TotalBytes=int.Parse(data.Remove(0,data.IndexOf(" ")+1));
			// Return Structure
			MailboxInfo mailInfo=new MailboxInfo();
			// Adjust number of messages to Load
			if (TotalMessages<loadEmails) loadEmails=TotalMessages;
			// Fill Structure
			mailInfo.TotalMessages=TotalMessages;
			// loadEmails has already been capped at the message count: with 3 messages and a
			// request for 10, all 3 load. With 0 messages the array is empty and the loop does not
			// run.
			mailInfo.LoadMessages=loadEmails;
			mailInfo.TotalBytes=TotalBytes;
			mailInfo.Emails=new EmailInfo[loadEmails];			
			// Retrieving LoadMessages
			for (int i=TotalMessages-loadEmails+1;i<=TotalMessages;i++)
			{
				// TOP command (get Header and Part of message)
				send("TOP "+i+" "+1);
				// "TOP i 1" returns the header and at most one body line, ending with the dot
				// line.
				data=receiveMulti();
				if (data.IndexOf("-ERR")==0) 
				{
					Quit();
					lastError="Connection with server was lost";
					return null;
				}
				// Get ID
				mailInfo.Emails[loadEmails-(i-(TotalMessages-loadEmails))]=new EmailInfo();
				mailInfo.Emails[loadEmails-(i-(TotalMessages-loadEmails))].ID=i;
				// Get FROM
				mailInfo.Emails[loadEmails-(i-(TotalMessages-loadEmails))].From=getField("From",data);
				// Get Subject
				mailInfo.Emails[loadEmails-(i-(TotalMessages-loadEmails))].Subject=getField("Subject",data);
				// Get Date	
				string datetime=getField("Date",data);
				if (datetime=="")
				{
					mailInfo.Emails[loadEmails-(i-(TotalMessages-loadEmails))].Date=datetime;
				}
				else
				{
					// Drops the last space-separated token of the Date header before parsing.
					datetime=datetime.Substring(0,datetime.LastIndexOf(" "));
					try
					{
						mailInfo.Emails[loadEmails-(i-(TotalMessages-loadEmails))].Date=System.DateTime.Parse(datetime).ToShortDateString();
					}
					catch
					{
						// If parsing fails, one more trailing token is removed and TryParse is
						// used, which leaves Date empty when it still fails.
						datetime=datetime.Substring(0,datetime.LastIndexOf(" "));
						DateTime date;
						mailInfo.Emails[loadEmails-(i-(TotalMessages-loadEmails))].Date=System.DateTime.TryParse(datetime,out date)?date.ToShortDateString():"";
					}
				}

				// Get Text Preview
				// Remove Header
				data=data.Remove(0,data.IndexOf("\r\n\r\n")+4);
				// Remove Last Line
				data=data.Substring(0,data.IndexOf("\r\n.\r\n"));
				// Text is what lies between the blank line that ends the header and the
				// terminating dot line.
				mailInfo.Emails[loadEmails-(i-(TotalMessages-loadEmails))].Text=data;
				// GET UIDL
				mailInfo.Emails[loadEmails-(i-(TotalMessages-loadEmails))].UIDL=getUIDL(i);
				// After an error getUIDL and getSize have closed the connection
				if (lastError!="") return null;
				mailInfo.Emails[loadEmails-(i-(TotalMessages-loadEmails))].TotalBytes=getSize(i);
				if (lastError!="") return null;
				LoadBytes+=mailInfo.Emails[loadEmails-(i-(TotalMessages-loadEmails))].TotalBytes;
			}			
			mailInfo.LoadBytes=LoadBytes;
			return mailInfo;
		}

		/// <summary>
		/// Deletes Email with id=num
		/// </summary>
		/// <param name="num"></param>
		/// <param name="UIDL"></param>
		/// <returns></returns>
		public bool Delete(int num,string UIDL)
		{
			// Walks downward from num, asking for each UIDL, until it matches, getUIDL fails, or
			// message 1 is reached. The increment before the loop makes the first pass test num
			// itself: for num 7 with the target now at 5, it checks 7, 6 and 5, then sends DELE 5.
			string luidl="";
			num++;
			do
			{
				num--;
				luidl=getUIDL(num);
			}
			while (luidl!=UIDL && luidl!="" && num>1);
			// getUIDL has closed the connection
			if (luidl=="") return false;
			// Reaching message 1 without a match sets lastError but leaves the connection open.
			if (luidl!=UIDL) 
			{
				lastError="No such message in mailbox";
				return false;
			}
			// POP3 only marks the message here; the server removes it when the session ends with
			// Quit.
			send("DELE "+num);
			string data=receive();
			if (data.IndexOf("-ERR")==0) 
			{
				// Strips "-ERR " and the line end, so lastError holds the server's reason text.
				lastError=data.Remove(0,5);
				lastError=lastError.Substring(0,lastError.IndexOf("\r\n"));
				return false;				
			}
			return true;
		}

		/// <summary>
		/// Connects to the server
		/// </summary>
		/// <param name="url"></param>
		/// <param name="user"></param>
		/// <param name="password"></param>
		/// <param name="port"></param>
		/// <returns></returns>
		public bool Connect(string url,string user,string password,int port)
		{
			// Try to connect
			try
			{
				// Any failure to resolve or connect is reported with the same message naming the
				// url.
				client=new TcpClient(url,port);
				stream=client.GetStream();
			}
			catch
			{
				lastError="Cannot connect to "+url+". Please check the url.";
				return false;
			}
			// Get Response
			string data=receive();
			if (data.IndexOf("-ERR")==0) 
			{
				client.Close();
				lastError="Cannot connect to "+url+". Please check the url.";
				return false;
			}
			// Send Username
			send("USER "+user);
			data=receive();
			if (data.IndexOf("-ERR")==0) 
			{
				Quit();
				lastError="Unknown user";
				return false;
			}

			// Send Password
			send("pass "+password);
			data=receive();
			if (data.IndexOf("-ERR")==0) 
			{
				Quit();
				lastError="Unknown user or password";
				return false;
			}
			return true;
		}
	}


	
	/// <summary>
	/// ProductActivation
	/// </summary>
	public class ProductActivation
	{
		public ProductActivation()
		{			
		}

		/// <summary>
		/// Get Hardware Code
		/// </summary>
		/// <returns></returns>
		public string getHardwareCode()
		{
			// Builds a machine string from WMI: bytes per sector, manufacturer and size in GiB for
			// disk index 0, then family, type, max clock speed and id for every processor. Empty
			// catches skip missing properties. The size is a double divided by 2^30, so it can
			// have a fractional part. Any change in these values or their text form changes the
			// hash IsRegistered compares.
			string HD="";
			SelectQuery Sq=new SelectQuery("Win32_DiskDrive");
			ManagementObjectSearcher objOSDetails = new ManagementObjectSearcher(Sq);
			
			foreach (ManagementObject Disk in objOSDetails.Get()) 
			{
				int index=int.Parse(Disk["Index"].ToString());
				if (index==0) 
				{
					try{HD+=Disk["BytesPerSector"].ToString();}
					catch{}			
					try{HD+=Disk["Manufacturer"].ToString();}
					catch{}			
					try{HD+=((long.Parse(Disk["Size"].ToString())/(Math.Pow(2,30)))).ToString();}
					catch{}			
				}
			}

			string PR="";
			SelectQuery Sq1=new SelectQuery("Win32_Processor");
			ManagementObjectSearcher objOSDetails1 = new ManagementObjectSearcher(Sq1);

			foreach (ManagementObject Proc in objOSDetails1.Get()) 
			{
				try{PR+=Proc["Family"].ToString();}
				catch{}			
				try{PR+=Proc["ProcessorType"].ToString();}
				catch{}			
				try{PR+=Proc["MaxClockSpeed"].ToString();}
				catch{}			
				try{PR+=Proc["ProcessorId"].ToString();}
				catch{}			
			}
			return HD+" "+PR;
		}

				
		/// <summary>
		/// Check if is registered
		/// </summary>
		/// <returns></returns>
		public bool IsRegistered()
		{
			// Gets Encrypted Config code
			string ActivationCode=RegFile.getActivationCode();
			// Decrypts it 
			Allera.Cryptography.Symmetric Symm=new Allera.Cryptography.Symmetric(Allera.Cryptography.Symmetric.SymmetricType.Rijndael);
			// The decrypted code must start with the MD5 hash text of getHardwareCode, followed by
			// five version characters and then an expiry time. An empty or missing code makes the
			// match fail.
			Symm.Key="7soAxvXe3OhzC2ljA4H4XRUlwQcA+Qc2OIJtV157hLI=";
			Symm.IV="R84svmlJpqk16G0R22+VtA==";
			string DecryptActivationCode=Symm.Decrypt(ActivationCode);
			// Gets Encrypted Hardware Code
			Allera.Cryptography.Hash Hash=new Allera.Cryptography.Hash(Allera.Cryptography.Hash.HashType.MD5);
			string HardHash=Hash.HashText(this.getHardwareCode());
			// Match Codes
			if (DecryptActivationCode.IndexOf(HardHash)==0)
			{
				try 
				{			 				
					DecryptActivationCode=DecryptActivationCode.Remove(0,HardHash.Length);
					// Product Version
					string PV=DecryptActivationCode.Substring(0,5).Replace("*","")+".";
					string CV=Application.ProductVersion.Substring(0,PV.Length);
					if (PV!=CV) return false;
					DecryptActivationCode=DecryptActivationCode.Remove(0,5);
					// Check time
					System.IFormatProvider culture = new System.Globalization.CultureInfo ("ru-RU", true);
					DateTime ConfigTime=DateTime.Parse(DecryptActivationCode,culture);
					// Check Time
					if (DateTime.Now>ConfigTime) return false;
					// Else it Ok
					return true;
				}
				// Error in syntax
				catch
				{
					return false;
				}
				
			}	
			else return false;			
		}
	}
	 
	/// <summary>
	/// RegFile Class
	/// </summary>
	public class RegFile
	{
		public RegFile()
		{
		}

		/// <summary>
		/// Gets Activation Code from activation file
		/// </summary>
		/// <returns></returns>
		public static string getActivationCode()
		{			
			// Path to config
			string dirs=Path.GetDirectoryName(Application.CommonAppDataPath);
			// reg.key sits in the parent of CommonAppDataPath, outside the version folder, so it
			// is shared by all users and versions.
			string config=Path.Combine(dirs,"reg.key");

			try
			{
				XmlDocument doc=new XmlDocument();
				doc.Load(config);
				// Expects RegistrationInfo/ActivationCode. A missing file or element returns an
				// empty string.
				return doc["RegistrationInfo"]["ActivationCode"].InnerText;
			}
				// CATCH BLOCK
			catch
			{
				return "";
			}
		}

		/// <summary>
		/// Gets Customer Name from activation file
		/// </summary>
		/// <returns></returns>
		public static string getCustomerName()
		{			
			// Path to config
			string dirs=Path.GetDirectoryName(Application.CommonAppDataPath);
			string config=Path.Combine(dirs,"reg.key");

			try
			{
				XmlDocument doc=new XmlDocument();
				doc.Load(config);
				return doc["RegistrationInfo"]["CustomerName"].InnerText;
			}
				// CATCH BLOCK
			catch
			{
				return "";
			}
		}
		
		/// <summary>
		/// SetRegisterInfo
		/// </summary>
		/// <param name="CustomerName"></param>
		/// <param name="ActivationCode"></param>
		/// <returns></returns>
		public static bool setRegisterInfo(string CustomerName,string ActivationCode)
		{			
			// Path to config
			string dirs=Path.GetDirectoryName(Application.CommonAppDataPath);
			string config=Path.Combine(dirs,"reg.key");

			
			try
			{
				XmlDocument doc=new XmlDocument();
				// Replaces reg.key with a new document holding both values. Any failure shows an
				// error box and returns false.
				XmlDeclaration dcl=doc.CreateXmlDeclaration("1.0","utf-8","");
				XmlElement root=doc.CreateElement("RegistrationInfo");
				doc.AppendChild(dcl);
				doc.AppendChild(root);
				XmlElement settedConnection1=doc.CreateElement("CustomerName");
				settedConnection1.InnerText=CustomerName;
				XmlElement settedConnection2 =doc.CreateElement("ActivationCode");
				settedConnection2.InnerText=ActivationCode;				
				doc.DocumentElement.AppendChild(settedConnection1);
				doc.DocumentElement.AppendChild(settedConnection2);				
				doc.Save(config);
				return true;
			}
				// CATCH BLOCK
			catch
			{
				MessageBox.Show("Sorry cann't register","Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
		}

	}
	

	/// <summary>
	/// Settings Class
	/// </summary>
	public class Settings
	{
		/// <summary>
		/// Static state shared by the whole program. The initial values are the defaults until Load
		/// succeeds.
		/// </summary>
		static public string PopURL;
		static public string Username;
		static public string Password;
		static public int    Port=110;
		static public int    LoadMessages=10;
		static public int    CheckInterval=10;
		static public bool   RememberPassword;
		static public bool   AutoStartup;
		public const string BuyURL="https://www.regnow.com/softsell/nph-softsell.cgi?item=13124-5";
		static public string MailHomePage;


		/// <summary>
		/// Decrypt Password
		/// </summary>
		/// <param name="password"></param>
		/// <returns></returns>
		static string GetPwd(string password)
		{
			// GetPwd is the inverse of SetPwd; both must use the same key and IV, or stored
			// passwords no longer decrypt.
			Allera.Cryptography.Symmetric Symm=new Allera.Cryptography.Symmetric(Allera.Cryptography.Symmetric.SymmetricType.Rijndael);
			Symm.Key="2mxrkr3mxObJXLovgZmaQ51BUFoKYd8d6aImBfhyLGc=";
			Symm.IV="pHDRKGB7Viqv/lAOeSQ65w==";
			return Symm.Decrypt(password);
		}

		/// <summary>
		/// Encrypt Password
		/// </summary>
		/// <param name="password"></param>
		/// <returns></returns>
		static string SetPwd(string password)
		{
			Allera.Cryptography.Symmetric Symm=new Allera.Cryptography.Symmetric(Allera.Cryptography.Symmetric.SymmetricType.Rijndael);
			Symm.Key="2mxrkr3mxObJXLovgZmaQ51BUFoKYd8d6aImBfhyLGc=";
			Symm.IV="pHDRKGB7Viqv/lAOeSQ65w==";
			return Symm.Encrypt(password);
		}

		/// <summary>
		/// Add element to xml doc
		/// </summary>
		/// <param name="doc"></param>
		/// <param name="rootElement"></param>
		/// <param name="name"></param>
		/// <param name="innerText"></param>
		/// <returns></returns>
		static XmlElement addElem(XmlDocument doc,XmlElement rootElement,string name,string innerText)
		{
			XmlElement setting=doc.CreateElement(name);
			setting.InnerText=innerText;
			rootElement.AppendChild(setting);
			return setting;
		}

		/// <summary>
		/// Add attribute
		/// </summary>
		/// <param name="doc"></param>
		/// <param name="rootElement"></param>
		/// <param name="attrName"></param>
		/// <param name="attrValue"></param>
		static void addAttribute(XmlDocument doc,XmlElement rootElement,string attrName,string attrValue)
		{
			XmlAttribute attr=doc.CreateAttribute(attrName);
			attr.Value=attrValue;
			rootElement.Attributes.Append(attr);
		}

		/// <summary>
		/// Writes Settings To file
		/// </summary>
		/// <returns></returns>
		static public bool Save()
		{
			// Path to config
			string dirs=Path.GetDirectoryName(Application.UserAppDataPath);
			// config.xml lives in the parent of UserAppDataPath, outside the version folder, so a
			// version change keeps the same file.
			string config=Path.Combine(dirs,"config.xml");

			// TRY
			try
			{
				// Create XML File
				XmlDocument doc=new XmlDocument();
				XmlDeclaration dcl=doc.CreateXmlDeclaration("1.0","utf-8","");
				XmlElement root=doc.CreateElement("Options");
				doc.AppendChild(dcl);
				doc.AppendChild(root);		
            
				addElem(doc,doc.DocumentElement,"CheckInterval",CheckInterval.ToString());
				addElem(doc,doc.DocumentElement,"LoadMessages",LoadMessages.ToString());
				addElem(doc,doc.DocumentElement,"PopURL",PopURL);
				addElem(doc,doc.DocumentElement,"Port",Port.ToString());
				addElem(doc,doc.DocumentElement,"Username",Username);
				// The password is stored encrypted only when RememberPassword is set. Otherwise an
				// empty Password element keeps the layout Load expects.
				if (RememberPassword)
				{
					addElem(doc,doc.DocumentElement,"Password",SetPwd(Password));
				}
				else 
				{
					addElem(doc,doc.DocumentElement,"Password","");
				}
				addElem(doc,doc.DocumentElement,"RememberPassword",RememberPassword.ToString());	
				addElem(doc,doc.DocumentElement,"AutoStartup",AutoStartup.ToString());	
				addElem(doc,doc.DocumentElement,"MailHomePage",MailHomePage);	
				doc.Save(config);	
			}
			// CATCH BLOCK
			catch
			{
				// Any exception makes Save return false without showing a message.
				return false;
			}
			return true;
		}

		/// <summary>
		/// Load Settings From File
		/// </summary>
		/// <returns></returns>
		static public bool Load()
		{
			// Path to config
			string dirs=Path.GetDirectoryName(Application.UserAppDataPath);
			// GetFiles returns an empty array when config.xml is absent, so configFiles[0] throws
			// inside the try and Load shows the error and returns false.
			string[] configFiles=Directory.GetFiles(dirs,"config.xml");

			// Try to open file
			XmlDocument doc=new XmlDocument();
			try
			{
				doc.Load(configFiles[0]);				
				// Fields are assigned in file order, so a failure partway leaves the earlier ones
				// loaded and the later ones at their previous values.
				CheckInterval=int.Parse(doc["Options"]["CheckInterval"].InnerText);
				LoadMessages=int.Parse(doc["Options"]["LoadMessages"].InnerText);
				PopURL=doc["Options"]["PopURL"].InnerText;
				Port=int.Parse(doc["Options"]["Port"].InnerText);
				MailHomePage=doc["Options"]["MailHomePage"].InnerText;
				Username=doc["Options"]["Username"].InnerText;
				RememberPassword=bool.Parse(doc["Options"]["RememberPassword"].InnerText);
				if (RememberPassword) Password=GetPwd(doc["Options"]["Password"].InnerText);
				else Password="";		

				// Backward compatible / assuming the start up property is not
				// created yet they already upgrades from prior version
				try
				{
					// A file without AutoStartup is read as AutoStartup true.
					AutoStartup=Boolean.Parse(doc["Options"]["AutoStartup"].InnerText);
				}
				catch
				{
					AutoStartup=true;
				}

				// Modify Run Value in registry key
				try
				{
					// Every Load rewrites the Run value in the current user's registry to match
					// AutoStartup, pointing at the current executable path. Registry errors are
					// ignored.
					Microsoft.Win32.RegistryKey key;
					if (AutoStartup)
					{
						key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(
							@"Software\Microsoft\Windows\CurrentVersion\Run",true);	
						key.SetValue("AlleraSoft Mail Notifier", Application.ExecutablePath);							
					}
					else
					{
						key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(
							@"Software\Microsoft\Windows\CurrentVersion\Run",true);							
						key.DeleteValue("AlleraSoft Mail Notifier", false);	
					}
					key.Close();
				}
				catch{}	
			}

			// CATCH BLOCK
			catch(Exception e)
			{
				MessageBox.Show(e.Message);
				return false;
			}
			return true;
		}
	}

}
