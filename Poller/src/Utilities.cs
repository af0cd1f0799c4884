using System;
using System.IO;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Data.SQLite;
using System.Net;
using System.Net.Mail;

using System.Text;
using System.Security.Cryptography;

namespace Poller
{
	/// <summary>
	/// Static helpers shared by the poller: XML settings and data files in the program data folder,
	/// the SQLite log database, email alerts and the startup registry entry.
	/// </summary>
	public static class Utilities
	{
		//strict key setup here.  Changing even a little will cause the decryption to fail.
		private static string pass = "PASSPHRASE_PLACEHOLDER";
		private static string salt = "SALT_PLACEHOLDER";
		private static string algo = "SHA1";
		private static int iterations = 3;
		private static string vector = "IV_PLACEHOLDER16";
		/// <summary>
		/// 256 bits gives a 32-byte key. Every encrypted file below (settings password,
		/// credentials, run detail, registration, server passwords) depends on these six values
		/// together.
		/// </summary>
		private static int keysize = 256;
		
		/// <summary>
		/// Log an error in the log database
		/// </summary>
		/// <param name="message">The error message</param>
		/// <param name="servername">The server the error occured on</param>
		public static void LogError(string message, string servername)
		{
		    // Each call opens its own connection, and the row goes to log_errors, which
		    // CreateLogFile creates.
		    SQLiteConnection c = ConnectToLogDB();
		    SQLiteCommand cmd = c.CreateCommand();
		    cmd.CommandText = "insert into log_errors(timestamp, server_name, error_text) values (@timestamp, @server_name, @error_text)";
		    SQLiteParameter p = cmd.CreateParameter();
		    p.ParameterName="@timestamp";
		    // This text is culture-dependent, unlike the "yyyy-MM-dd HH:mm:ss" text in the other
		    // log tables. Nothing here compares or sorts it.
		    p.Value = DateTime.Now.ToString();
            cmd.Parameters.Add(p);
	
		    p = cmd.CreateParameter();
            p.ParameterName="@server_name";
            p.Value = servername;
            cmd.Parameters.Add(p);

            p = cmd.CreateParameter();
            p.ParameterName="@error_text";
            p.Value = message;
            cmd.Parameters.Add(p);

            cmd.ExecuteNonQuery();
            
            CloseDBConnection(c);
		}
		
		/// <summary>
		/// Send an email alert using the save settings.
		/// </summary>
		/// <param name="subject">Subject Line</param>
		/// <param name="message">Message Contents</param>
		public static bool SendEmail(string subject, string message)
		{
			// Settings are read from Settings.xml on every call.
			Settings s = Utilities.LoadSettings();
			return SendEmail(s, subject, message);
		}
		
		/// <summary>
		/// Send an email using the given settings
		/// </summary>
		/// <param name="s">Settings to use</param>
		/// <param name="subject">Subject Line</param>
		/// <param name="message">Message Contents</param>
		public static bool SendEmail(Settings s, string subject, string message)
		{
			try
			{
				//setup the smtp client with server and port
				SmtpClient client = new SmtpClient();
				client.Host = s.EmailServer;
				client.Port = s.EmailPort;
				
				//setup the mail message with from, to, subject and body
				MailMessage mailMessage = new MailMessage(s.EmailFrom, s.EmailRecipient);
				mailMessage.Subject = subject;
				mailMessage.Body = message;
				
				//use authentication if required
				if(s.EmailRequiresAuth)
				{
					// Credentials are set only when the settings require authentication; otherwise
					// the message is sent without them.
					NetworkCredential credential = new NetworkCredential(s.EmailUsername, s.EmailPassword);
	                client.UseDefaultCredentials = false;
	                client.Credentials = credential;
				}
				
				//send the message
                client.Send(mailMessage);
                return true;
			}
			catch(Exception x)
			{
				Utilities.LogError("Cannot send email: " +x.ToString(), "Email System");
			}
			return false;	
		}
		
		/// <summary>
		/// Load the error list from the log database
		/// </summary>
		/// <returns>ArrayList - String parameters are Server Name, Timestamp and Error Description</returns>
		public static ArrayList LoadErrorLogFile()
		{
			ArrayList errorList = new ArrayList();
			
			SQLiteConnection c = Utilities.ConnectToLogDB();
			SQLiteCommand cmd = c.CreateCommand();
			// log_errors timestamps come from DateTime.Now.ToString(), whose text depends on the
			// current culture, so newest-first order is taken from rowid instead.
			cmd.CommandText = "select server_name, timestamp, error_text from log_errors order by rowid desc";
			SQLiteDataReader rdr = cmd.ExecuteReader();
			if(rdr.HasRows)
			{
				while(rdr.Read())
				{
					// Each entry holds server name, timestamp and error text in that order, with
					// "" for null columns.
					ArrayList al = new ArrayList();
					if(!rdr.IsDBNull(0))
					{
						string servername = rdr.GetString(0);
						al.Add(servername);
					}
					else
						al.Add("");
						
					if(!rdr.IsDBNull(1))
					{
						string timestamp = rdr.GetString(1);
						al.Add(timestamp);
					}
					else
						al.Add("");
						
					if(!rdr.IsDBNull(2))
					{
						string desc = rdr.GetString(2);
						al.Add(desc);
					}
					else
						al.Add("");
						
					errorList.Add(al);
				}
			}
			rdr.Close();
			CloseDBConnection(c);
			
			return errorList;
		}
		
		/// <summary>
		/// Creates the hidden directory %systemdrive%\Programdata\Easy Server Monitor Complete
		/// </summary>
		public static void CreateProgramDataFolder()
		{
			// CreateDirectory does nothing when the folder already exists, so this can run on
			// every start.
			Directory.CreateDirectory(Utilities.GetProgramDataPath());
		}
		
		/// <summary>
		/// Get the local path of the Programdata folder.  Returns "%systemdrive%\Programdata\Easy Server Monitor Complete"
		/// </summary>
		/// <returns></returns>
		public static string GetProgramDataPath()
		{
			// CommonApplicationData is shared by all users (C:\ProgramData on current Windows), so
			// every file below exists once per machine, not once per user.
			return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
				 Path.DirectorySeparatorChar + "Easy Server Monitor Complete";
		}
		
		/// <summary>
		/// Add a registry setting to execute the EXE on user logon.
		/// </summary>
		/// <param name="path">full path to the executable file</param>
		public static void SetRunOnStartup(string path)
		{
			// The path to the key where Windows looks for startup applications
			Microsoft.Win32.RegistryKey rkApp = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true);

			// Add the value in the registry so that the application runs at startup
			rkApp.SetValue("Easy Server Monitor Complete", path, Microsoft.Win32.RegistryValueKind.String);
		}
		
		/// <summary>
		/// Remove the registry entry so the application doesnt execute on user logon
		/// </summary>
		public static void UndoRunAtStartup()
		{
			// The path to the key where Windows looks for startup applications
			Microsoft.Win32.RegistryKey rkApp = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true);
			// DeleteValue throws when the value does not exist, so calling this when startup is
			// not set does nothing.
			try
			{
				// Remove the value from the registry so that the application no longer runs at startup
				rkApp.DeleteValue("Easy Server Monitor Complete");
			}
			catch{}
		}
		
		/// <summary>
		/// Do we run at startup?
		/// </summary>
		/// <returns>true/false</returns>
		public static bool DoesRunAtStartup()
		{
			// The path to the key where Windows looks for startup applications
			Microsoft.Win32.RegistryKey rkApp = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", false);

			// "not set" is the default returned when the value is absent. The key is opened
			// read-only, so this check needs no write access.
			if(rkApp.GetValue("Easy Server Monitor Complete", "not set").ToString() == "not set")
				return false;
			else
				return true;
		}
		
		/// <summary>
		/// Load the settings of the program
		/// </summary>
		/// <returns>Settings</returns>
		public static Settings LoadSettings()
		{
			XmlTextReader XTR = new XmlTextReader(GetProgramDataPath() + Path.DirectorySeparatorChar + "Settings.xml"); 
			// With a null resolver, no DTD or other external resource is fetched while reading.
			XTR.XmlResolver = null;
			Settings s = new Settings();
			
			// Any exception while reading ends the loop, and the settings loaded so far are
			// returned.
			try
			{
				while(XTR.Read())
				{
					// Names are lower-cased before matching, so "emailServer" written by
					// SaveSettings matches "emailserver". The first attribute is read whatever its
					// name, which is how the "askforstartup" and "minutes" attributes load
					// alongside the "val" ones.
					if(XTR.Name.ToLower().Trim() == "askforstartup")
					{
						XTR.MoveToFirstAttribute();
						string val = XTR.Value;
						// Only "0" means false. Any other value, including a missing attribute,
						// means true.
						if(val == "0")
							s.AskForRunAtStartup = false;
						else
							s.AskForRunAtStartup = true;
					} 
					else if(XTR.Name.ToLower().Trim() == "minutes")
					{
						XTR.MoveToFirstAttribute();
						// A value that fails to parse throws to the outer catch, which stops
						// reading. Settings that come after it keep their Settings defaults.
						s.MinutesBetweenPolls = int.Parse(XTR.Value);
					} 
					else if(XTR.Name.ToLower().Trim() == "systemtray")
					{
						XTR.MoveToFirstAttribute();
						string val = XTR.Value;
						if(val == "0")
							s.RunInSystemTray = false;
						else
							s.RunInSystemTray = true;
					}
					else if(XTR.Name.ToLower().Trim() == "showtutorial")
					{
						XTR.MoveToFirstAttribute();
						string val = XTR.Value;
						s.ShowNewUserTutorial = (val == "0") ? false : true;
					}
					else if(XTR.Name.ToLower().Trim() == "showsystraynotification")
					{
						XTR.MoveToFirstAttribute();
						string val = XTR.Value;
						s.ShowSystrayNotification = (val == "0") ? false : true;
					}
					else if(XTR.Name.ToLower().Trim() == "emailserver")
					{
						XTR.MoveToFirstAttribute();
						s.EmailServer = XTR.Value;
					}
					else if(XTR.Name.ToLower().Trim() == "emailport")
					{
						XTR.MoveToFirstAttribute();
						// Parse failures are swallowed here so the remaining elements still load.
						try{s.EmailPort = Int32.Parse(XTR.Value);}catch{}
					}
					else if(XTR.Name.ToLower().Trim() == "emailfrom")
					{
						XTR.MoveToFirstAttribute();
						s.EmailFrom = XTR.Value;
					}
					else if(XTR.Name.ToLower().Trim() == "emailrecipient")
					{
						XTR.MoveToFirstAttribute();
						s.EmailRecipient = XTR.Value;
					}
					else if(XTR.Name.ToLower().Trim() == "emailrequiresauth")
					{
						XTR.MoveToFirstAttribute();
						s.EmailRequiresAuth = (XTR.Value == "0") ? false : true;
					}
					else if(XTR.Name.ToLower().Trim() == "emailusername")
					{
						XTR.MoveToFirstAttribute();
						s.EmailUsername = XTR.Value;
					}
					else if(XTR.Name.ToLower().Trim() == "emailpassword")
					{
						XTR.MoveToFirstAttribute();
						// A password that cannot be decrypted becomes "" and adds a row to
						// log_errors.
						s.EmailPassword = Utilities.Decrypt(XTR.Value, Utilities.pass, Utilities.salt, Utilities.algo, Utilities.iterations, Utilities.vector, Utilities.keysize);
					}
				} 
			}	
			catch
			{
				//do nothing
			}
			
			XTR.Close();
			
			return s;
		}

		/// <summary>
		/// Save the settings in the programdata folder
		/// </summary>
		/// <param name="s">Settings object to save</param>
		public static void SaveSettings(Settings s)
		{
			// This creates or overwrites Settings.xml. The program data folder must already exist,
			// see CreateProgramDataFolder.
			XmlTextWriter XTW = new XmlTextWriter(GetProgramDataPath() + Path.DirectorySeparatorChar + "Settings.xml", System.Text.Encoding.ASCII);
			XTW.WriteStartElement("root"); 
				XTW.WriteStartElement("askforstartup");
					string val = (s.AskForRunAtStartup) ? "1" : "0";
					// LoadSettings reads the first attribute by position. Renaming an attribute
					// here is harmless, but writing another attribute before it would change what
					// is read.
					XTW.WriteAttributeString("askforstartup", val);
				XTW.WriteEndElement();
				
				XTW.WriteStartElement("minutes");
					XTW.WriteAttributeString("minutes", s.MinutesBetweenPolls.ToString());
				XTW.WriteEndElement();
				
				XTW.WriteStartElement("systemtray");
					XTW.WriteAttributeString("val", (s.RunInSystemTray) ? "1" : "0");
				XTW.WriteEndElement();
				
				XTW.WriteStartElement("showtutorial");
					XTW.WriteAttributeString("val", (s.ShowNewUserTutorial) ? "1" : "0");
				XTW.WriteEndElement();
				
				XTW.WriteStartElement("showsystraynotification");
					XTW.WriteAttributeString("val", (s.ShowSystrayNotification) ? "1" : "0");
				XTW.WriteEndElement();
				
				XTW.WriteStartElement("emailServer");
					XTW.WriteAttributeString("val", s.EmailServer);
				XTW.WriteEndElement();
				
				XTW.WriteStartElement("emailPort");
					XTW.WriteAttributeString("val", s.EmailPort.ToString());
				XTW.WriteEndElement();
					
				XTW.WriteStartElement("emailFrom");
					XTW.WriteAttributeString("val", s.EmailFrom);
				XTW.WriteEndElement();
				
				XTW.WriteStartElement("emailRecipient");
					XTW.WriteAttributeString("val", s.EmailRecipient);
				XTW.WriteEndElement();
				
				XTW.WriteStartElement("emailRequiresAuth");
					XTW.WriteAttributeString("val", (s.EmailRequiresAuth) ? "1" : "0");
				XTW.WriteEndElement();

				XTW.WriteStartElement("emailUsername");
					XTW.WriteAttributeString("val", s.EmailUsername);
				XTW.WriteEndElement();

				XTW.WriteStartElement("emailPassword");
					// Only the email password is encrypted; the other settings are stored as plain
					// text.
					XTW.WriteAttributeString("val", Utilities.EncryptString(s.EmailPassword, pass, salt, algo, iterations, vector, keysize));
				XTW.WriteEndElement();
			XTW.Close();
		}
		
		/// <summary>
		/// Save the default credentials to the program folder.
		/// </summary>
		/// <param name="domain"></param>
		/// <param name="username"></param>
		/// <param name="password"></param>
		public static void SaveDefaultCredentials(string domain, string username, string password)
		{
			// All three values use the same key material as the settings, so GetDefaultCredentials
			// must decrypt with identical constants.
			XmlTextWriter XTW = new XmlTextWriter(GetProgramDataPath() + Path.DirectorySeparatorChar + "Credentials.xml", System.Text.Encoding.ASCII); 
				XTW.WriteStartElement("root"); 
					XTW.WriteStartElement("domain");
						XTW.WriteAttributeString("val", Utilities.EncryptString(domain, pass, salt, algo, iterations, vector, keysize));
					XTW.WriteEndElement();
					
					XTW.WriteStartElement("username");
						XTW.WriteAttributeString("val", Utilities.EncryptString(username, pass, salt, algo, iterations, vector, keysize));
					XTW.WriteEndElement();
					
					XTW.WriteStartElement("password");
						XTW.WriteAttributeString("val", Utilities.EncryptString(password, pass, salt, algo, iterations, vector, keysize));
					XTW.WriteEndElement();
				XTW.WriteEndElement();
			XTW.Close();
		}
		
		/// <summary>
		/// Get the first run date
		/// </summary>
		/// <returns>String date of first run, empty string if error</returns>
		public static string GetFirstRunDate()
		{
			XmlTextReader XTR = new XmlTextReader(GetProgramDataPath() + Path.DirectorySeparatorChar + "RunDetail.xml");
			XTR.XmlResolver = null;
			string fromFile = "";
			
			try
			{
				while(XTR.Read())
				{
					// If several rundetail elements exist, the last one wins.
					if(XTR.Name.ToLower().Trim() == "rundetail")
					{
						XTR.MoveToFirstAttribute();
						fromFile = Utilities.Decrypt(XTR.Value, Utilities.pass, Utilities.salt, Utilities.algo, Utilities.iterations, Utilities.vector, Utilities.keysize);
					}
				}
			}
			catch
			{
				// Any read failure yields "".
				return "";
			}
			
			XTR.Close();
			return fromFile;
		}
		
		/// <summary>
		/// Save the first run date
		/// </summary>
		/// <param name="date">year-month-day</param>
		public static void SaveFirstRunDate(string date)
		{
			XmlTextWriter XTW = new XmlTextWriter(GetProgramDataPath() + Path.DirectorySeparatorChar + "RunDetail.xml", System.Text.Encoding.ASCII); 
				XTW.WriteStartElement("root"); 
					XTW.WriteStartElement("rundetail");
						XTW.WriteAttributeString("val", Utilities.EncryptString(date, pass, salt, algo, iterations, vector, keysize));
					XTW.WriteEndElement();
				XTW.WriteEndElement();
			XTW.Close();
		}
		
		/// <summary>
		/// Gets the default credentials from the program folder
		/// </summary>
		/// <returns>ArrayList = 0:Domain 1:Username 2:Password</returns>
		public static ArrayList GetDefaultCredentials()
		{
			XmlTextReader XTR = new XmlTextReader(GetProgramDataPath() + Path.DirectorySeparatorChar + "Credentials.xml");
			XTR.XmlResolver = null;
			
			string domain = "";
			string username = "";
			string password = "";
			
			try
			{
				while(XTR.Read())
				{
					if(XTR.NodeType == XmlNodeType.Element)
					{
						if(XTR.Name.ToLower().Trim() == "domain")
						{
							XTR.MoveToFirstAttribute();
							domain = Utilities.Decrypt(XTR.Value, Utilities.pass, Utilities.salt, Utilities.algo, Utilities.iterations, Utilities.vector, Utilities.keysize);
						}
						else if(XTR.Name.ToLower().Trim() == "username")
						{
							XTR.MoveToFirstAttribute();
							username = Utilities.Decrypt(XTR.Value, Utilities.pass, Utilities.salt, Utilities.algo, Utilities.iterations, Utilities.vector, Utilities.keysize);
						}
						else if(XTR.Name.ToLower().Trim() == "password")
						{
							XTR.MoveToFirstAttribute();
							password = Utilities.Decrypt(XTR.Value, Utilities.pass, Utilities.salt, Utilities.algo, Utilities.iterations, Utilities.vector, Utilities.keysize);
						}
					}
				}
			}
			catch
			{
				//do nothing
			}
			
			XTR.Close();
			// The result always holds three entries in the order domain, username, password. A
			// missing element or failed decryption leaves "" in its place.
			ArrayList arr = new ArrayList();
			arr.Add(domain);
			arr.Add(username);
			arr.Add(password);
			return arr;
		}
		
		/// <summary>
		/// Run the NET VIEW command
		/// </summary>
		/// <returns>STDOUT string text</returns>
		public static string GetNetOutput()
		{
			//enumerate list of servers on local network
			Process p = new Process();
			// Redirecting standard output requires UseShellExecute to be false.
			p.StartInfo.UseShellExecute = false;
			p.StartInfo.RedirectStandardOutput = true;
			p.StartInfo.FileName = "net";
			p.StartInfo.Arguments = "view";
			p.StartInfo.CreateNoWindow = true;
			p.Start();
			// Standard output is read to the end before WaitForExit. Waiting first could block for
			// good once the child fills the pipe buffer.
			string output = p.StandardOutput.ReadToEnd();
			p.WaitForExit();
			return output;
		}
		
		/// <summary>
		/// Parse the NET VIEW output
		/// </summary>
		/// <param name="output">STDOUT string text from NET VIEW command</param>
		/// <returns>List of Server names</returns>
		public static List<string> ParseOutput(string output)
		{
			//enumerate list of servers on local network
			char[] delimiterSymbol = { '\n' };
			char[] delimiterSpace = { ' ', '\t' };
			string[] stdOut = output.Split(delimiterSymbol);
			List<string> servers = new List<string>();
			
			foreach(string s in stdOut)
			{
				//skip if empty
				if(s.Trim().Length == 0)
					continue;
					
				// Server entries in net view output start with "\\". Header, separator and footer
				// lines do not, so they are skipped.
				if(s.Substring(0,2) == @"\\")
				{
					// The name is the text after "\\" up to the first space or tab: "\\FILESRV01
					// Print host" gives "FILESRV01".
					string val = s.Substring(2);
						
					//get the split based on spaces
					string[] m = val.Split(delimiterSpace);
					
					//add the first thing
					servers.Add(m[0]);
				}
			}
			
			//return list
			return servers;
		}
		
		/// <summary>
		/// Get a list of computers connected to the LAN
		/// </summary>
		/// <returns>List of names</returns>
		public static List<string> GetComputersOnNetwork()
		{
			return ParseOutput(GetNetOutput());
		}
		
		//next in line when shifting c left
		//["a" increased by 1 = "b"]
		public static char GetNextChar(char c, int increment)
		{
			string upper = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
			// Only A to Z are expected for c. One wrap covers increments from 0 to 26:
			// GetNextChar('Y', 3) gives index 24 + 3 = 27, minus 26 = 1, so 'B'.
			int i = upper.IndexOf(c);
			i = i + increment;
			if(i >= upper.Length)
				i = i - upper.Length;
			return upper[i];
		}
		
		/// <summary>
		/// Check if the given code is valid
		/// </summary>
		/// <param name="code">serial number code to validate</param>
		public static bool CheckRegistrationCode(string code)
		{
			// code must not be null, because ToUpper runs before the try. Upper-casing makes the
			// letters case-insensitive.
			code = code.ToUpper();
			
			try
			{
				// The layout is two digits, a start letter, then nine letters. A non-digit in the
				// first two places, or a code shorter than 12 characters, throws inside the try
				// and yields false. Characters after the twelfth are not checked.
				int f = int.Parse(code.Substring(0,1));
				int s = int.Parse(code.Substring(1,1));
				char c = code[2];
			
				// Each expected letter is the previous letter shifted forward: even steps use the
				// first digit and odd steps the second. The first mismatch returns false.
				for(int x = 0; x < 9; x++)
				{
					int val = 0;
					if(x%2 == 0)
						val = f;
					else
						val = s;
					
					char val2 = Utilities.GetNextChar(c, val);
					Console.WriteLine("Expecting: {0}  Receiving: {1}", val2, code.Substring(x+3,1));
					if(code.Substring(x+3,1) != val2.ToString())
						return false;
					else
						c = val2;
				}
			}
			catch
			{
				return false;
			}
			
			return true;
		}
		
		/// <summary>
		/// Save the code as a valid registration
		/// </summary>
		/// <param name="code">(optional - pass in "" to do nothing)</param>
		public static void WriteRegistration(string code)
		{
			XmlTextWriter XTW = new XmlTextWriter(GetProgramDataPath() + Path.DirectorySeparatorChar + "Registration.xml", System.Text.Encoding.ASCII);
			XTW.WriteStartElement("root"); 
				XTW.WriteStartElement("regcode");
					XTW.WriteAttributeString("val", Utilities.EncryptString(code, pass, salt, algo, iterations, vector, keysize));
				XTW.WriteEndElement();
			XTW.WriteEndElement();
			XTW.Close();
		}
		
		/// <summary>
		/// Get the registered key if we have it.
		/// </summary>
		public static string GetRegistrationKey()
		{
			XmlTextReader XTR = new XmlTextReader(GetProgramDataPath() + Path.DirectorySeparatorChar + "Registration.xml");
			XTR.XmlResolver = null;
			string regCode = "";
			
			try
			{
				while(XTR.Read())
				{
					if(XTR.NodeType == XmlNodeType.Element)
					{
						// This is matched case-sensitively, unlike the other readers;
						// WriteRegistration writes the name in lower case. Reading stops at the
						// first regcode element.
						if(XTR.Name == "regcode")
						{
							XTR.MoveToFirstAttribute();
							regCode = Utilities.Decrypt(XTR.Value, pass, salt, algo, iterations, vector, keysize);
							break;
						}
					}
				}
			}
			catch
			{
				//do nothing
			}
			
			XTR.Close();
			return regCode;
		}
		
		///<summary>
		/// This method is intended to encrypt any plain text (like a password) for safe storage.
		///
		/// Encrypts specified plaintext using Rijndael symmetric key algorithm
		/// and returns a base64-encoded result.
		///
		/// </summary>
		///
		/// <param name="plainText">
		/// Plaintext value to be encrypted.
		/// </param>
		/// <param name="passPhrase">
		/// Passphrase from which a pseudo-random password will be derived. The
		/// derived password will be used to generate the encryption key.
		/// Passphrase can be any string. In this example we assume that this
		/// passphrase is an ASCII string.
		/// </param>
		/// <param name="saltValue">
		/// Salt value used along with passphrase to generate password. Salt can
		/// be any string. In this example we assume that salt is an ASCII string.
		/// </param>
		/// <param name="hashAlgorithm">
		/// Hash algorithm used to generate password. Allowed values are: "MD5" and
		/// "SHA1". SHA1 hashes are a bit slower, but more secure than MD5 hashes.
		/// </param>
		/// <param name="passwordIterations">
		/// Number of iterations used to generate password. One or two iterations
		/// should be enough.
		/// </param>
		/// <param name="initVector">
		/// Initialization vector (or IV). This value is required to encrypt the
		/// first block of plaintext data. For RijndaelManaged class IV must be 
		/// exactly 16 ASCII characters long.
		/// </param>
		/// <param name="keySize">
		/// Size of encryption key in bits. Allowed values are: 128, 192, and 256. 
		/// Longer keys are more secure than shorter keys.
		/// </param>
		///
		/// <returns>
		/// Encrypted value formatted as a base64-encoded string.
		/// </returns>
		public static string EncryptString(string plainText, string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize)
		{
			// Convert strings into byte arrays.
			// Let us assume that strings only contain ASCII codes.
			// If they contain Unicode characters, use Unicode, UTF7, or UTF8 
			// encodings.
			byte[] initVectorBytes = System.Text.Encoding.ASCII.GetBytes(initVector);
			// initVector must encode to 16 ASCII bytes, the 128-bit block size RijndaelManaged
			// uses by default. Other lengths make CreateEncryptor throw.
			byte[] saltValueBytes = System.Text.Encoding.ASCII.GetBytes(saltValue);
			
			// Convert our plaintext into a byte array.
			// Let us assume that plaintext contains UTF8-encoded characters.
			byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
			
			// First, we must create a password, from which the key will be derived.
			// This password will be generated from the specified passphrase and 
			// salt value. The password will be created using the specified hash 
			// algorithm. Password creation can be done in several iterations.
			PasswordDeriveBytes password = new PasswordDeriveBytes(passPhrase, saltValueBytes, hashAlgorithm, passwordIterations);
			
			// Use the password to generate pseudo-random bytes for the encryption
			// key. Specify the size of the key in bytes (instead of bits).
			byte[] keyBytes = password.GetBytes(keySize / 8);
			
			// Create uninitialized Rijndael encryption object.
			RijndaelManaged symmetricKey = new RijndaelManaged();
			
			// It is reasonable to set encryption mode to Cipher Block Chaining
			// (CBC). Use default options for other symmetric key parameters.
			symmetricKey.Mode = CipherMode.CBC;
			
			// Generate encryptor from the existing key bytes and initialization 
			// vector. Key size will be defined based on the number of the key 
			// bytes.
			ICryptoTransform encryptor = symmetricKey.CreateEncryptor(keyBytes, initVectorBytes);

			// Define plain text string as a memory stream.
			MemoryStream memoryStream = new MemoryStream();

			// Define cryptographic stream (always use Write mode for encryption).
			CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);

			// Start encrypting.
			cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);

			// Finish encrypting.
			cryptoStream.FlushFinalBlock();
		
			// Convert our encrypted data from a memory stream into a byte array.
			byte[] cipherTextBytes = memoryStream.ToArray();
		
			// Close both streams.
			memoryStream.Close();
			// FlushFinalBlock ran before ToArray, so the padded last block is already in
			// cipherTextBytes. Closing here only releases the streams.
			cryptoStream.Close();
			
			// Convert encrypted data into a base64-encoded string.
			string cipherText = Convert.ToBase64String(cipherTextBytes);
			
			// Return encrypted string.
			return cipherText;
		}
		
		///<summary>
		/// This method is intended to decrypt any cipher text (like a password) for safe storage.
		///
		/// Decrypts specified ciphertext using Rijndael symmetric key algorithm.
		///
		/// </summary>
		///
		/// <param name="cipherText">
		/// Base64-formatted ciphertext value.
		/// </param>
		/// <param name="passPhrase">
		/// Passphrase from which a pseudo-random password will be derived. The
		/// derived password will be used to generate the encryption key.
		/// Passphrase can be any string. In this example we assume that this
		/// passphrase is an ASCII string.
		/// </param>
		/// <param name="saltValue">
		/// Salt value used along with passphrase to generate password. Salt can
		/// be any string. In this example we assume that salt is an ASCII string.
		/// </param>
		/// <param name="hashAlgorithm">
		/// Hash algorithm used to generate password. Allowed values are: "MD5" and
		/// "SHA1". SHA1 hashes are a bit slower, but more secure than MD5 hashes.
		/// </param>
		/// <param name="passwordIterations">
		/// Number of iterations used to generate password. One or two iterations
		/// should be enough.
		/// </param>
		/// <param name="initVector">
		/// Initialization vector (or IV). This value is required to encrypt the
		/// first block of plaintext data. For RijndaelManaged class IV must be
		/// exactly 16 ASCII characters long.
		/// </param>
		/// <param name="keySize">
		/// Size of encryption key in bits. Allowed values are: 128, 192, and 256.
		/// Longer keys are more secure than shorter keys.
		/// </param>
		///
		/// <returns>
		/// Decrypted string value.
		/// </returns>
		///
		/// <remarks>
		/// Most of the logic in this function is similar to the Encrypt
		/// logic. In order for decryption to work, all parameters of this function
		/// - except cipherText value - must match the corresponding parameters of
		/// the Encrypt function which was called to generate the
		/// ciphertext.
		/// </remarks>
		public static string Decrypt(string cipherText, string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize)
		{
			// Any failure, such as bad base64, different key material or bad padding, returns ""
			// and is recorded through LogError. Decrypting therefore also needs the log database
			// to open.
			string toReturn = "";
			
			try
			{
				// Convert strings defining encryption key characteristics into byte arrays.
				// Let us assume that strings only contain ASCII codes.
				// If they contain Unicode characters, use Unicode, UTF7, or UTF8 encodings.
				byte[] initVectorBytes = System.Text.Encoding.ASCII.GetBytes(initVector);
				// The salt, IV, passphrase, hash name, iteration count and key size must equal
				// those given to EncryptString, or the derived key differs and decryption fails.
				byte[] saltValueBytes = System.Text.Encoding.ASCII.GetBytes(saltValue);
				
				// Convert our ciphertext into a byte array.
				byte[] cipherTextBytes = Convert.FromBase64String(cipherText);
				
				// First, we must create a password, from which the key will be 
				// derived. This password will be generated from the specified 
				// passphrase and salt value. The password will be created using
				// the specified hash algorithm. Password creation can be done in
				// several iterations.
				PasswordDeriveBytes password = new PasswordDeriveBytes(passPhrase, saltValueBytes, hashAlgorithm, passwordIterations);
				
				// Use the password to generate pseudo-random bytes for the encryption
				// key. Specify the size of the key in bytes (instead of bits).
				byte[] keyBytes = password.GetBytes(keySize / 8);
				
				// Create uninitialized Rijndael encryption object.
				RijndaelManaged symmetricKey = new RijndaelManaged();
				
				// It is reasonable to set encryption mode to Cipher Block Chaining
				// (CBC). Use default options for other symmetric key parameters.
				symmetricKey.Mode = CipherMode.CBC;
				
				// Generate decryptor from the existing key bytes and initialization 
				// vector. Key size will be defined based on the number of the key 
				// bytes.
				ICryptoTransform decryptor = symmetricKey.CreateDecryptor(keyBytes, initVectorBytes);
				
				// Define memory stream which will be used to hold encrypted data.
				MemoryStream memoryStream = new MemoryStream(cipherTextBytes);
				
				// Define cryptographic stream (always use Read mode for decryption).
				CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);
				
				// Since at this point we don't know what the size of decrypted data
				// will be, allocate the buffer long enough to hold ciphertext;
				// plaintext is never longer than ciphertext.
				byte[] plainTextBytes = new byte[cipherTextBytes.Length];
				
				// Start decrypting.
				int decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
				
				// Close both streams.
				memoryStream.Close();
				cryptoStream.Close();
				
				// Convert decrypted data into a string. 
				// Let us assume that the original plaintext string was UTF8-encoded.
				string plainText = System.Text.Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
				
				// Return decrypted string.   
				toReturn = plainText;
			}
			catch(Exception e)
			{
				LogError("Unable to decrypt string - " +e.Message, "**DECRYPTION ERROR**");
			}
			return toReturn;
		}
		
		/// <summary>
		/// Save the server list to the program data folder.
		/// </summary>
		/// <param name="servers">list of server to save</param>
		public static void SaveServerList(List<ServerInfo> servers)
		{
			XmlTextWriter XTW = new XmlTextWriter(GetProgramDataPath() + Path.DirectorySeparatorChar + "ServerList.xml", System.Text.Encoding.ASCII);
			XTW.WriteStartElement("root"); 
				XTW.WriteStartElement("serverlist"); 
					XTW.WriteStartElement("servers"); 
			
			// Child elements must stay inside their server element, because LoadServerList
			// attaches drive, service, process and access entries to the last server opened.
			foreach(ServerInfo i in servers)
			{
				XTW.WriteStartElement("server"); 
					XTW.WriteAttributeString("name", i.ServerName);
					
					//save drive letter list
					foreach(string driveLetter in i.PolledDrives)
					{
						XTW.WriteStartElement("drive"); 
							XTW.WriteAttributeString("letter", driveLetter);
						XTW.WriteEndElement();
					}
					
					foreach(ServiceDetails service in i.PolledServices)
					{
						XTW.WriteStartElement("service"); 
							XTW.WriteAttributeString("displayname", service.DisplayName);
							XTW.WriteAttributeString("servicename", service.Name);
						XTW.WriteEndElement();
					}
					
					foreach(string process in i.PolledProcesses)
					{
						XTW.WriteStartElement("process"); 
							XTW.WriteAttributeString("name", process);
						XTW.WriteEndElement();
					}
						
					//save access info
					if(i.AccessDomain != "")
					{
						XTW.WriteStartElement("domain");
							XTW.WriteAttributeString("val", i.AccessDomain);
						XTW.WriteEndElement(); 
					}
					// Only the access password is encrypted; domain, username and display name are
					// stored as plain text. Empty values are not written, so LoadServerList leaves
					// those fields at their ServerInfo defaults.
					if(i.AccessPassword != "")
					{
						string ciphertext = Utilities.EncryptString(i.AccessPassword, pass, salt, algo, iterations, vector, keysize);
						XTW.WriteStartElement("password");
							XTW.WriteAttributeString("val", ciphertext);
						XTW.WriteEndElement(); 
					}
					if(i.AccessUsername != "")
					{
						XTW.WriteStartElement("username");
							XTW.WriteAttributeString("val", i.AccessUsername);
						XTW.WriteEndElement(); 
					}
					if(i.ServerDisplayName != "")
					{
						XTW.WriteStartElement("serverdisplayname");
							XTW.WriteAttributeString("val", i.ServerDisplayName);
						XTW.WriteEndElement(); 
					}
				XTW.WriteEndElement();
			}
					// These close servers, serverlist and root in that order.
					XTW.WriteEndElement();	
				XTW.WriteEndElement();
			XTW.WriteEndElement(); 
			XTW.Close(); 
		}
	
		/// <summary>
		/// Check if the DataLog file exists
		/// </summary>
		public static bool DoesLogFileExist()
		{
			return File.Exists(Utilities.GetProgramDataPath() + Path.DirectorySeparatorChar + "DataLogs.hdl");
		}
		
		/// <summary>
		/// Create the sql connection.  REMEMBER TO CLOSE IT
		/// </summary>
		public static SQLiteConnection ConnectToLogDB()
		{
			// SQLite creates DataLogs.hdl on Open when it is missing, and DoesLogFileExist must
			// check the same file name. The caller owns the open connection and must pass it to
			// CloseDBConnection.
			SQLiteConnection c = new SQLiteConnection("Data Source=" + GetProgramDataPath() + Path.DirectorySeparatorChar + "DataLogs.hdl;Compress=True;");
			c.Open();
			return c;
		}
		
		/// <summary>
		/// get the id of the server record
		/// </summary>
		/// <returns>-1 if not found, otherwise an integer</returns>
		public static int GetServerDatabaseID(string servername)
		{
			int output = -1;
			
			SQLiteConnection c = ConnectToLogDB();
			if(c != null)
			{
				SQLiteCommand cmd = c.CreateCommand();
				cmd.CommandText = "select id from log_servers where name = @name";
				SQLiteParameter p = cmd.CreateParameter();
				p.ParameterName="@name";
				p.Value = servername;
				cmd.Parameters.Add(p);
				
				try
				{
					SQLiteDataReader rdr = cmd.ExecuteReader();
					if(rdr.HasRows)
					{
						// log_servers.name has no unique constraint, so only the first matching
						// row is used.
						rdr.Read();
						if(!rdr.IsDBNull(0))
						{
							output = rdr.GetInt32(0);
						}
					}
					rdr.Close();
				}
				catch
				{
					
				}
			}
			
			CloseDBConnection(c);
			return output;
		}
		
		/// <summary>
		/// Add server to the logs database
		/// </summary>
		/// <param name="servername">Name of Server</param>
		/// <returns>New ID of Inserted server</returns>
		public static int AddServerDatabaseID(string servername)
		{
			SQLiteConnection c = ConnectToLogDB();
			if(c != null)
			{
				SQLiteCommand cmd = c.CreateCommand();
				cmd.CommandText = "insert into log_servers(name) values (@name)";
			    SQLiteParameter p = cmd.CreateParameter();
			    p.ParameterName="@name";
			    p.Value = servername;
			    cmd.Parameters.Add(p);
			    cmd.ExecuteNonQuery();
			}
			
			CloseDBConnection(c);
			// The new id comes from looking the name up again, not from the insert.
			return Utilities.GetServerDatabaseID(servername);
		}
		
		/// <summary>
		/// Add a drive log entry in the database for this server.  Will add to the server db as well if necassary.
		/// </summary>
		public static void AddLogEntry(string servername, string drive_letter, long totalspace, long freespace, long usedspace, int percentage)
		{
			SQLiteConnection c = ConnectToLogDB();
			if(c != null)
			{
				//check for db id
				int id = GetServerDatabaseID(servername);
				// A server seen for the first time is added to log_servers, so its readings get a
				// real id instead of -1. Both helpers open their own connections while c is still
				// open.
				if(id == -1)
					id = AddServerDatabaseID(servername);
				
				//write record
				SQLiteCommand cmd = c.CreateCommand();
				cmd.CommandText = "insert into log_data (server_id, timestamp, driveletter, totalspace, freespace, usedspace, percentage) values (@id, @time, @driveletter, @totalspace, @freespace, @usedspace, @percentage)";
				SQLiteParameter p = cmd.CreateParameter();
				p.ParameterName = "@id";
				p.Value = id;
				cmd.Parameters.Add(p);
				
				p = cmd.CreateParameter();
				p.ParameterName = "@time";
				// Range queries compare timestamps as text, so every reading must use this same
				// "yyyy-MM-dd HH:mm:ss" format, which sorts the same way as the times it holds.
				p.Value = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
				cmd.Parameters.Add(p);
				
				p = cmd.CreateParameter();
				p.ParameterName = "@driveletter";
				p.Value = drive_letter;
				cmd.Parameters.Add(p);
				
				p = cmd.CreateParameter();
				p.ParameterName = "@totalspace";
				p.Value = totalspace;
				cmd.Parameters.Add(p);
				
				p = cmd.CreateParameter();
				p.ParameterName = "@freespace";
				p.Value = freespace;
				cmd.Parameters.Add(p);
				
				p = cmd.CreateParameter();
				p.ParameterName = "@usedspace";
				p.Value = usedspace;
				cmd.Parameters.Add(p);

				p = cmd.CreateParameter();
				p.ParameterName = "@percentage";
				p.Value = percentage;
				cmd.Parameters.Add(p);
				
				cmd.ExecuteNonQuery();
			}
			CloseDBConnection(c);
		}
		
		/// <summary>
		/// Get the date of the first log entry in the database for this server.
		/// </summary>
		/// <param name="servername">name of the server to check</param>
		/// <returns>Timestamp of the log entry</returns>
		public static DateTime GetTimeOfFirstLog(string servername)
		{
			int id = GetServerDatabaseID(servername);
			// DateTime.MinValue is returned when the server or its readings are not found.
			DateTime result = DateTime.MinValue;
			SQLiteConnection c = Utilities.ConnectToLogDB();
			if(id != -1 && c != null)
			{
				SQLiteCommand cmd = c.CreateCommand();
				// The lowest id is the earliest inserted reading for this server.
				cmd.CommandText = "select timestamp from log_data where server_id = @id order by id asc limit 1";
				SQLiteParameter p = cmd.CreateParameter();
				p.ParameterName = "@id";
				p.Value = id;
				cmd.Parameters.Add(p);
				SQLiteDataReader rdr = cmd.ExecuteReader();
				if(rdr.HasRows)
				{
					rdr.Read();
					if(!rdr.IsDBNull(0))
					{
						// DateTime.Parse reads the "yyyy-MM-dd HH:mm:ss" text written by
						// AddLogEntry.
						result = DateTime.Parse(rdr.GetString(0));
					}
				}
				rdr.Close();
			}
			
			CloseDBConnection(c);
			return result;
		}
		
		/// <summary>
		/// Close the DB connection if its valid.
		/// </summary>
		/// <param name="c"></param>
		public static void CloseDBConnection(SQLiteConnection c)
		{
			if(c != null)
			{
				// Closing only when Open lets callers pass a connection in any state.
				if(c.State == System.Data.ConnectionState.Open)
					c.Close();
			}
		}
		
		/// <summary>
		/// Creates the data log file in the program folder.
		/// </summary>
		public static void CreateLogFile()
		{
			//create the database if it doesnt exist
			SQLiteConnection c = Utilities.ConnectToLogDB();
			if(c != null)
			{
				SQLiteCommand cmd = c.CreateCommand();
				//create server table
				try
				{
					// Each create runs in its own try. On an existing database, tables already
					// present throw and are skipped while missing ones are still created, so this
					// can run on every start.
					cmd.CommandText = "create table log_servers(id integer primary key autoincrement, name text)";
					cmd.ExecuteNonQuery();
				}catch{}
				
				//create log readings
				try
				{
					cmd.CommandText = "create table log_data(id integer primary key autoincrement, " +
					"server_id integer, timestamp text, driveletter text, " + 
					"totalspace integer, freespace integer, usedspace integer, " + 
					"percentage integer)";
					cmd.ExecuteNonQuery();
				}catch{}
				
				//create services table
				try
				{
					cmd.CommandText = "create table log_services(id integer primary key autoincrement, serviceName text, displayName text)";
					cmd.ExecuteNonQuery();
				}catch{}
				
				//create service logs
				try
				{
					cmd.CommandText = "create table log_service_readings(id integer primary key autoincrement, server_id integer, timestamp text, service_id integer, status text)";
					cmd.ExecuteNonQuery();
				}catch{}
				
				//create process table
				try
				{
					cmd.CommandText = "create table log_processes(id integer primary key autoincrement, processname text)";
					cmd.ExecuteNonQuery();
				}catch{}
				
				//create process logs
				try
				{
					cmd.CommandText = "create table log_process_readings(id integer primary key autoincrement, process_id integer, server_id integer, timestamp text, status text)";
					cmd.ExecuteNonQuery();
				}catch{}
				
				//create alert logs
				try
				{
					cmd.CommandText = "create table log_alerts (id integer primary key autoincrement, timestamp text, server_id int)";
					cmd.ExecuteNonQuery();
				}catch{}
				
				//create errors
				try
				{
					cmd.CommandText = "create table log_errors(id integer primary key autoincrement, timestamp text, server_name text, error_text text)";
					cmd.ExecuteNonQuery();
				}catch{}
				
			}
			CloseDBConnection(c);
		}

		/// <summary>
		/// Create an alert time
		/// </summary>
		/// <param name="server_id">id of the server</param>
		public static void CreateAlertLog(int server_id)
		{
			SQLiteConnection c = Utilities.ConnectToLogDB();
			SQLiteCommand cmd = c.CreateCommand();
			cmd.CommandText = "insert into log_alerts (server_id, timestamp) values (@server_id, @timestamp)";
			SQLiteParameter p = cmd.CreateParameter();
			p.ParameterName="@server_id";
			p.Value = server_id;
			cmd.Parameters.Add(p);
	
			p = cmd.CreateParameter();
			p.ParameterName="@timestamp";
			p.Value = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
			cmd.Parameters.Add(p);
	
			cmd.ExecuteNonQuery();
			CloseDBConnection(c);
		}
		
		/// <summary>
		/// Get the hours since the last alert was sent to database
		/// </summary>
		/// <param name="server_id">id of server (get from GetServerDatabaseID())</param>
		public static int GetHoursSinceLastAlert(int server_id)
		{
			SQLiteConnection c = Utilities.ConnectToLogDB();
			SQLiteCommand cmd = c.CreateCommand();
			// Alert timestamps are written as "yyyy-MM-dd HH:mm:ss", whose text order matches time
			// order, so sorting the text finds the newest alert.
			cmd.CommandText = "select timestamp from log_alerts where server_id = @id order by timestamp desc limit 1";
			SQLiteParameter p = cmd.CreateParameter();
			p.ParameterName="@id";
			p.Value = server_id;
			cmd.Parameters.Add(p);
	
			SQLiteDataReader rdr = cmd.ExecuteReader();
			DateTime lastAlert = DateTime.MinValue;
			if(rdr.HasRows)
			{
				rdr.Read();
				if(!rdr.IsDBNull(0))
				{
					lastAlert = DateTime.Parse(rdr.GetString(0));
				}
				rdr.Close();
			}
			else
			{
				rdr.Close();
				CloseDBConnection(c);
				// -1 means no alert has ever been logged for this server, and SendEmailAlert then
				// sends at once.
				return -1;
			}
			
			TimeSpan difference = DateTime.Now.Subtract(lastAlert);
			CloseDBConnection(c);
			// This counts whole hours, rounded down: 2 days 5 h 50 min gives 5 + 2*24 = 53. A null
			// timestamp leaves DateTime.MinValue, which makes the result very large, so the alert
			// is never held back.
			return difference.Hours + (difference.Days*24);
		}
		
		
		/// <summary>
		/// Send an email alert unless one was sent for this server in the last 3 hours
		/// </summary>
		/// <param name="server">Server</param>
		/// <param name="emailMessage">Message in Text</param>
		public static void SendEmailAlert(string server, string emailMessage)
		{
			int serverid = Utilities.GetServerDatabaseID(server);
			//a server not yet in the log gets its id here, so it does not share -1 with the others
			if(serverid == -1)
				serverid = Utilities.AddServerDatabaseID(server);
				
			int hourSinceLastAlert = Utilities.GetHoursSinceLastAlert(serverid);
			
			//if it has been under 3 hours, dont do it again.
			if(hourSinceLastAlert != -1 && hourSinceLastAlert < 3)
				return;
			else
				CreateAlertLog(serverid);
			
			// The alert row was already written above, so a send that fails still holds off
			// further alerts for this server for 3 hours.
			string message = "**ALERT FROM EASY SERVER MONITOR COMPLETE**\r\n\r\n";
			message+="Server: " + server + "\r\n";
			message+="Timestamp: " + DateTime.Now.ToString() + "\r\n\r\n";
			message+=emailMessage;
			Utilities.SendEmail("ALERT - Easy Server Monitor Complete", message);
		}
		
		/// <summary>
		/// Get service display name by ID
		/// </summary>
		/// <param name="id">service id</param>
		public static string GetServiceName(int id)
		{
			SQLiteConnection c = Utilities.ConnectToLogDB();
			SQLiteCommand cmd = c.CreateCommand();
			cmd.CommandText = "Select displayName from log_services where id = @id";
			SQLiteParameter p = cmd.CreateParameter();
			p.ParameterName = "@id";
			p.Value = id;
			cmd.Parameters.Add(p);
			SQLiteDataReader rdr = cmd.ExecuteReader();
			string retVal = "";
			if(rdr.HasRows)
			{
				rdr.Read();
				retVal = rdr.GetString(0);
			}
			rdr.Close();
			Utilities.CloseDBConnection(c);
			return retVal;
		}
		
		/// <summary>
		/// Get process name by ID
		/// </summary>
		/// <param name="id">process id</param>
		public static string GetProcessName(int id)
		{
			SQLiteConnection c = Utilities.ConnectToLogDB();
			SQLiteCommand cmd = c.CreateCommand();
			cmd.CommandText = "Select processname from log_processes where id = @id";
			SQLiteParameter p = cmd.CreateParameter();
			p.ParameterName = "@id";
			p.Value = id;
			cmd.Parameters.Add(p);
			SQLiteDataReader rdr = cmd.ExecuteReader();
			string retVal = "";
			if(rdr.HasRows)
			{
				rdr.Read();
				retVal = rdr.GetString(0);
			}
			rdr.Close();
			Utilities.CloseDBConnection(c);
			return retVal;
		}
		
		/// <summary>
		/// Get Service Log Entries
		/// </summary>
		/// <param name="servername">Name of Server</param>
		/// <param name="start">Start Time</param>
		/// <param name="end">End Time</param>
		/// <returns>Array of ArrayList objects which hold [0] int id [1] int serverid [2] datetime timestamp [3] int serviceid [4] string status</returns>
		public static List<ArrayList> GetServiceLogEntries(string servername, DateTime start, DateTime end, int service_id)
		{
			int id = GetServerDatabaseID(servername);
			List<ArrayList> retList = new List<ArrayList>();
			SQLiteConnection c = ConnectToLogDB();
			if(id != -1 && c != null)
			{
				//read records
				SQLiteCommand cmd = c.CreateCommand();
				// Both bounds are inclusive and compared as text, so they only match rows stored
				// in the same "yyyy-MM-dd HH:mm:ss" format.
				cmd.CommandText = "select id, server_id, timestamp, service_id, status from log_service_readings " + 
									"where server_id = @server_id and timestamp >= @start and timestamp <= @end";
				// A service_id of -1 returns readings for all services on this server. The
				// parameter is bound only when the clause is added.
				if(service_id != -1)
				{
					cmd.CommandText += " and service_id = @service_id";
				}
				cmd.CommandText += " order by timestamp desc";
				
				SQLiteParameter p = cmd.CreateParameter();
				p.ParameterName = "@server_id";
				p.Value = id;
				cmd.Parameters.Add(p);
				
				p = cmd.CreateParameter();
				p.ParameterName = "@start";
				p.Value = start.ToString("yyyy-MM-dd HH:mm:ss");
				cmd.Parameters.Add(p);
				
				p = cmd.CreateParameter();
				p.ParameterName = "@end";
				p.Value = end.ToString("yyyy-MM-dd HH:mm:ss");
				cmd.Parameters.Add(p);
				
				if(service_id != -1)
				{
					p = cmd.CreateParameter();
					p.ParameterName = "@service_id";
					p.Value = service_id;
					cmd.Parameters.Add(p);
				}
				
				SQLiteDataReader rdr = cmd.ExecuteReader();
				
				if(rdr.HasRows)
				{
					while(rdr.Read())
					{
						ArrayList newEntry = new ArrayList();
						
						if(!rdr.IsDBNull(0))
							newEntry.Add(rdr.GetInt32(0));
						else
							newEntry.Add(0);
						
						if(!rdr.IsDBNull(1))
							newEntry.Add(rdr.GetInt32(1));
						else
							newEntry.Add(0);
						
						if(!rdr.IsDBNull(2))
							newEntry.Add(DateTime.Parse(rdr.GetString(2)));
						else
							newEntry.Add(DateTime.MinValue);
						
						if(!rdr.IsDBNull(3))
							newEntry.Add(rdr.GetInt32(3));
						else
							newEntry.Add(0);
										
						if(!rdr.IsDBNull(4))
							newEntry.Add(rdr.GetString(4));
						else
							newEntry.Add("");
						
						retList.Add(newEntry);
					}
				}
				rdr.Close();
						
			}
			CloseDBConnection(c);
			return retList;
		}
		
		/// <summary>
		/// Get Process Log Entries
		/// </summary>
		/// <param name="servername">Name of Server</param>
		/// <param name="start">Start Time</param>
		/// <param name="end">End Time</param>
		/// <returns>Array of ArrayList objects which hold [0] int id [1] int serverid [2] datetime timestamp [3] int processid [4] string status</returns>
		public static List<ArrayList> GetProcessLogEntries(string servername, DateTime start, DateTime end, int process_id)
		{
			int id = GetServerDatabaseID(servername);
			List<ArrayList> retList = new List<ArrayList>();
			SQLiteConnection c = ConnectToLogDB();
			if(id != -1 && c != null)
			{
				//read records
				SQLiteCommand cmd = c.CreateCommand();
				cmd.CommandText = "select id, server_id, timestamp, process_id, status from log_process_readings " + 
									"where server_id = @server_id and timestamp >= @start and timestamp <= @end";
				// A process_id of -1 returns readings for all processes on this server. The
				// parameter is bound only when the clause is added.
				if(process_id != -1)
				{
					cmd.CommandText += " and process_id = @process_id";
				}
				cmd.CommandText += " order by timestamp desc";
				
				SQLiteParameter p = cmd.CreateParameter();
				p.ParameterName = "@server_id";
				p.Value = id;
				cmd.Parameters.Add(p);
				
				p = cmd.CreateParameter();
				p.ParameterName = "@start";
				p.Value = start.ToString("yyyy-MM-dd HH:mm:ss");
				cmd.Parameters.Add(p);
				
				p = cmd.CreateParameter();
				p.ParameterName = "@end";
				p.Value = end.ToString("yyyy-MM-dd HH:mm:ss");
				cmd.Parameters.Add(p);
				
				if(process_id != -1)
				{
					p = cmd.CreateParameter();
					p.ParameterName = "@process_id";
					p.Value = process_id;
					cmd.Parameters.Add(p);
				}
				
				SQLiteDataReader rdr = cmd.ExecuteReader();
				
				if(rdr.HasRows)
				{
					while(rdr.Read())
					{
						ArrayList newEntry = new ArrayList();
						
						if(!rdr.IsDBNull(0))
							newEntry.Add(rdr.GetInt32(0));
						else
							newEntry.Add(0);
						
						if(!rdr.IsDBNull(1))
							newEntry.Add(rdr.GetInt32(1));
						else
							newEntry.Add(0);
						
						if(!rdr.IsDBNull(2))
							newEntry.Add(DateTime.Parse(rdr.GetString(2)));
						else
							newEntry.Add(DateTime.MinValue);
						
						if(!rdr.IsDBNull(3))
							newEntry.Add(rdr.GetInt32(3));
						else
							newEntry.Add(0);
										
						if(!rdr.IsDBNull(4))
							newEntry.Add(rdr.GetString(4));
						else
							newEntry.Add("");
						
						retList.Add(newEntry);
					}
				}				
				rdr.Close();
						
			}
			CloseDBConnection(c);
			return retList;
		}
		
		/// <summary>
		/// Get drive log entries
		/// </summary>
		/// <param name="servername">Server Name</param>
		/// <param name="start">Start time</param>
		/// <param name="end">End time</param>
		/// <param name="driveletter">Drive Letter</param>
		/// <returns>ArrayList of objects.  Sub objects are [0] id [1] serverid [2] timestamp [3] driveletter [4] totalspace [5] freespace [6] usedspace [7] percentage</returns>
		public static ArrayList GetLogEntries(string servername, DateTime start, DateTime end, string driveletter)
		{
			int id = GetServerDatabaseID(servername);
			ArrayList retList = new ArrayList();
			SQLiteConnection c = ConnectToLogDB();
			if(id != -1 && c != null)
			{
				//read records
				SQLiteCommand cmd = c.CreateCommand();
				cmd.CommandText = "select id, server_id, timestamp, driveletter, totalspace, freespace, usedspace, percentage from log_data " + 
									"where server_id = @serverid and timestamp >= @start and timestamp <= @end";
				// An empty driveletter returns readings for every drive.
				if(driveletter != "")
				{
					cmd.CommandText += " and driveletter = @letter";
				}
				SQLiteParameter p = cmd.CreateParameter();
				p.ParameterName = "@serverid";
				p.Value = id;
				cmd.Parameters.Add(p);
				
				p = cmd.CreateParameter();
				p.ParameterName = "@start";
				p.Value = start.ToString("yyyy-MM-dd HH:mm:ss");
				cmd.Parameters.Add(p);
				
				p = cmd.CreateParameter();
				p.ParameterName = "@end";
				p.Value = end.ToString("yyyy-MM-dd HH:mm:ss");
				cmd.Parameters.Add(p);
				
				if(driveletter != "")
				{
					p = cmd.CreateParameter();
					p.ParameterName = "@letter";
					p.Value = driveletter;
					cmd.Parameters.Add(p);
				}
				
				SQLiteDataReader rdr = cmd.ExecuteReader();
				
				if(rdr.HasRows)
				{
					while(rdr.Read())
					{
						ArrayList newEntry = new ArrayList();
						
						// Null ids read as -1 here, but as 0 in the service and process readings.
						if(!rdr.IsDBNull(0))
							newEntry.Add(rdr.GetInt32(0));
						else
							newEntry.Add(-1);
						
						if(!rdr.IsDBNull(1))
							newEntry.Add(rdr.GetInt32(1));
						else
							newEntry.Add(-1);
						
						if(!rdr.IsDBNull(2))
							newEntry.Add(DateTime.Parse(rdr.GetString(2)));
						else
							newEntry.Add(DateTime.MinValue);
						
						if(!rdr.IsDBNull(3))
							newEntry.Add(rdr.GetString(3));
						else
							newEntry.Add("");
										
						// Space columns are read as Int64, so sizes above 2 GB keep their value.
						if(!rdr.IsDBNull(4))
							newEntry.Add(rdr.GetInt64(4));
						else
							newEntry.Add(0);
						
						if(!rdr.IsDBNull(5))
							newEntry.Add(rdr.GetInt64(5));
						else
							newEntry.Add(0);
						
						if(!rdr.IsDBNull(6))
							newEntry.Add(rdr.GetInt64(6));
						else
							newEntry.Add(0);
						
						if(!rdr.IsDBNull(7))
							newEntry.Add(rdr.GetInt32(7));
						else
							newEntry.Add(0);
						
						retList.Add(newEntry);
					}
				}
				
				rdr.Close();
			}
			CloseDBConnection(c);
			return retList;
		}
		
		/// <summary>
		/// Get services for the list.
		/// </summary>
		/// <param name="server_id">id of server</param>
		public static List<string> GetServicesByServer(int server_id)
		{
			SQLiteConnection c = ConnectToLogDB();
			SQLiteCommand cmd = c.CreateCommand();
			cmd.CommandText = "select distinct service_id from log_service_readings where server_id = @server_id";
			SQLiteParameter p = cmd.CreateParameter();
			p.ParameterName = "@server_id";
			p.Value =server_id;
			cmd.Parameters.Add(p);
			
			List<int> service_ids = new List<int>();
			
			SQLiteDataReader rdr = cmd.ExecuteReader();
			
			if(rdr.HasRows)
			{
				while(rdr.Read())
				{
					if(!rdr.IsDBNull(0))
					{
						// All ids are collected and the reader closed first, because the same
						// command is reused for each name lookup below.
						service_ids.Add(rdr.GetInt32(0));
					}
				}
			}
			
			rdr.Close();	
			
			List<string> names = new List<string>();
			
			foreach(int id in service_ids)
			{
				// Clear drops @server_id from the reused command, so only @service_id is bound.
				cmd.Parameters.Clear();
				cmd.CommandText = "select displayName from log_services where id = @service_id order by displayName";
				p = cmd.CreateParameter();
				p.ParameterName = "@service_id";
				p.Value = id;
				cmd.Parameters.Add(p);
				
				rdr = cmd.ExecuteReader();
				
				if(rdr.HasRows)
				{
					rdr.Read();
					if(!rdr.IsDBNull(0))
					{
						names.Add(rdr.GetString(0));
					}
				}
				
				rdr.Close();
			}
			
			// The order of the returned names comes from this sort.
			names.Sort();
			
			CloseDBConnection(c);
			
			return names;
		}
		
		/// <summary>
		/// Get processes for the list.
		/// </summary>
		/// <param name="server_id">id of server</param>
		public static List<string> GetProcessesByServer(int server_id)
		{
			SQLiteConnection c = ConnectToLogDB();
			SQLiteCommand cmd = c.CreateCommand();
			cmd.CommandText = "select distinct process_id from log_process_readings where server_id = @server_id";
			SQLiteParameter p = cmd.CreateParameter();
			p.ParameterName = "@server_id";
			p.Value =server_id;
			cmd.Parameters.Add(p);
			
			List<int> process_ids = new List<int>();
			
			SQLiteDataReader rdr = cmd.ExecuteReader();
			
			if(rdr.HasRows)
			{
				while(rdr.Read())
				{
					if(!rdr.IsDBNull(0))
					{
						process_ids.Add(rdr.GetInt32(0));
					}
				}
			}
			
			rdr.Close();	
			
			List<string> names = new List<string>();
			
			foreach(int id in process_ids)
			{
				// Clear drops @server_id from the reused command, so only @process_id is bound.
				cmd.Parameters.Clear();
				cmd.CommandText = "select processname from log_processes where id = @process_id order by processname";
				p = cmd.CreateParameter();
				p.ParameterName = "@process_id";
				p.Value = id;
				cmd.Parameters.Add(p);
				
				rdr = cmd.ExecuteReader();
				
				if(rdr.HasRows)
				{
					rdr.Read();
					if(!rdr.IsDBNull(0))
					{
						names.Add(rdr.GetString(0));
					}
				}
				
				rdr.Close();
			}
			
			// The order of the returned names comes from this sort.
			names.Sort();
			
			CloseDBConnection(c);
			return names;
		}
		
		/// <summary>
		/// Load the server list from the file.
		/// </summary>
		/// <returns>List of server</returns>
		public static List<ServerInfo> LoadServerList()
		{
			XmlTextReader XTR = new XmlTextReader(GetProgramDataPath() + Path.DirectorySeparatorChar + "ServerList.xml");
			XTR.XmlResolver = null;
			List<ServerInfo> list = new List<ServerInfo>();
			ServerInfo current = null;
			string currentName = "";
			
			try
			{
				while(XTR.Read())
				{
					// End tags are handled in a separate branch, so a closing tag is never taken
					// as a new entry.
					if(XTR.NodeType == XmlNodeType.Element)
					{
						if(XTR.Name.ToLower().Trim() == "server")
						{
							XTR.MoveToFirstAttribute();
							currentName = XTR.Value;
							current = new ServerInfo();
							current.ServerName = currentName;
							list.Add(current);
						}
						else if(XTR.Name.ToLower().Trim() == "service")
						{
							XTR.MoveToFirstAttribute();
							ServiceDetails details;
							details.DisplayName = XTR.Value;
							// Attributes are read by position. SaveServerList writes displayname
							// before servicename, and swapping that order there would swap the two
							// fields here. details is a struct declared without new, so both
							// fields must be assigned before it is added, and the list receives a
							// copy.
							XTR.MoveToNextAttribute();
							details.Name = XTR.Value;
							// An entry before any server element throws on the null current. The
							// catch then ends the load with the servers read so far.
							current.PolledServices.Add(details);
						}
						else if(XTR.Name.ToLower().Trim() == "process")
						{
							XTR.MoveToFirstAttribute();
							current.PolledProcesses.Add(XTR.Value);
						}
						else if(XTR.Name.ToLower().Trim() == "serverdisplayname")
						{
							XTR.MoveToFirstAttribute();
							current.ServerDisplayName = XTR.Value;
						}
						else if(XTR.Name.ToLower().Trim() == "drive")
						{
							XTR.MoveToFirstAttribute();
							current.PolledDrives.Add(XTR.Value);
						}
						else if(XTR.Name.ToLower().Trim() == "username")
						{
							XTR.MoveToFirstAttribute();
							current.AccessUsername = XTR.Value;
						}
						else if(XTR.Name.ToLower().Trim() == "password")
						{
							XTR.MoveToFirstAttribute();
							string ciphertext = XTR.Value;
							string plaintext = Utilities.Decrypt(ciphertext, pass, salt, algo, iterations, vector, keysize);
							current.AccessPassword = plaintext;
						}
						else if(XTR.Name.ToLower().Trim() == "domain")
						{
							XTR.MoveToFirstAttribute();
							current.AccessDomain = XTR.Value;
						}
					}
					else if(XTR.NodeType == XmlNodeType.EndElement)
					{
						if((XTR.Name.ToLower().Trim() == "server"))
						{
							
						}
						else if(XTR.Name.ToLower().Trim() == "serverlist")
						{
							// Reading stops at the end of serverlist; anything after it in the
							// file is ignored.
							break;
						}
					}
				}
			}
			catch{}
			finally
			{
				// finally closes the reader whether the load succeeded or failed.
				XTR.Close();
			}
			return list;
		}
		
		/// <summary>
		/// Add a service reading to the log.  Wont check if the service exists
		/// </summary>
		/// <param name="service_id">ID of service in log_services table.  use GetServiceID()</param>
		/// <param name="server_id">id of server in log_servers, use GetServerDatabaseID()</param>
		/// <param name="status">current status of service (ie running, stopped)</param>
		public static void AddServiceLogEntry(int service_id, int server_id, string status)
		{
			//open the database
			SQLiteConnection c = ConnectToLogDB();
			
			//create the command
			SQLiteCommand cmd = c.CreateCommand();
			// service_id and server_id are stored as given and not checked against their tables.
			// The timestamp format below must match the range queries.
			cmd.CommandText = "insert into log_service_readings (server_id, service_id, status, timestamp) values (@server_id, @service_id, @status, @timestamp)";
			
			//add parameters to the database
			SQLiteParameter p = cmd.CreateParameter();
			p.ParameterName = "@server_id";
			p.Value = server_id;
			cmd.Parameters.Add(p);
			
			p = cmd.CreateParameter();
			p.ParameterName = "@service_id";
			p.Value = service_id;
			cmd.Parameters.Add(p);
			
			p = cmd.CreateParameter();
			p.ParameterName = "@status";
			p.Value = status;
			cmd.Parameters.Add(p);
			
			p = cmd.CreateParameter();
			p.ParameterName = "@timestamp";
			p.Value = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
			cmd.Parameters.Add(p);
			
			cmd.ExecuteNonQuery();
			
			CloseDBConnection(c);
		}
		
		/// <summary>
		/// Get id of service by display name
		/// </summary>
		/// <param name="displayName">display name of service to look for</param>
		/// <returns>found id or -1 on error</returns>
		public static int GetServiceID(string displayName)
		{
			SQLiteConnection c = ConnectToLogDB();
			SQLiteCommand cmd = c.CreateCommand();
			cmd.CommandText = "select id from log_services where displayName = @displayName";
			SQLiteParameter p = cmd.CreateParameter();
			p.ParameterName = "@displayName";
			p.Value = displayName;
			cmd.Parameters.Add(p);
			
			SQLiteDataReader rdr = cmd.ExecuteReader();
			if(rdr.HasRows)
			{
				rdr.Read();
				// When several rows share a display name, the first one read is returned.
				int id = rdr.GetInt32(0);
				rdr.Close();
				CloseDBConnection(c);
				return id;
			}
			
			rdr.Close();
			CloseDBConnection(c);
			return -1;
		}
		/// <summary>
		/// Get id of service by service name and display name
		/// </summary>
		/// <param name="serviceName">actual service name, ie DHCP</param>
		/// <param name="displayName">display name of service to look for</param>
		/// <returns>found id or -1 on error</returns>
		public static int GetServiceID(string serviceName, string displayName)
		{
			SQLiteConnection c = ConnectToLogDB();
			SQLiteCommand cmd = c.CreateCommand();
			cmd.CommandText = "select id from log_services where serviceName = @serviceName and displayName = @displayName";
			SQLiteParameter p = cmd.CreateParameter();
			p.ParameterName = "@serviceName";
			p.Value = serviceName;
			cmd.Parameters.Add(p);
			
			p = cmd.CreateParameter();
			p.ParameterName = "@displayName";
			p.Value = displayName;
			cmd.Parameters.Add(p);
			
			SQLiteDataReader rdr = cmd.ExecuteReader();
			if(rdr.HasRows)
			{
				rdr.Read();
				int id = rdr.GetInt32(0);
				rdr.Close();
				CloseDBConnection(c);
				return id;
			}
			
			rdr.Close();
			CloseDBConnection(c);
			return -1;
		}
		
		/// <summary>
		/// Add the service to the log if it doesnt already exist
		/// </summary>
		/// <param name="serviceName">Name of the service to add (ie DHCP)</param>
		/// <param name="displayName">Display name of service (ie DHCP Client)</param>
		/// <returns>id of service</returns>
		public static int AddServiceToLogIfNotExists(string serviceName, string displayName)
		{
			// A service is matched on both names here; the one-argument GetServiceID matches on
			// display name only.
			int id = Utilities.GetServiceID(serviceName, displayName);
			if(id != -1)
				return id;
			
			//insert command
			SQLiteConnection c = ConnectToLogDB();
			SQLiteCommand cmd = c.CreateCommand();
			cmd.CommandText = "insert into log_services (displayName, serviceName) values (@displayName, @serviceName)";
			
			SQLiteParameter p = cmd.CreateParameter();
			p.ParameterName = "@displayName";
			p.Value = displayName;
			cmd.Parameters.Add(p);
			
			p = cmd.CreateParameter();
			p.ParameterName = "@serviceName";
			p.Value = serviceName;
			cmd.Parameters.Add(p);
			
			cmd.ExecuteNonQuery();
			
			//get the id
			cmd.Parameters.Clear();
			// last_insert_rowid() is kept per connection, so it must run on the same connection c
			// that did the insert. On a fresh connection it would return 0.
			cmd.CommandText = "SELECT last_insert_rowid()";
			SQLiteDataReader rdr = cmd.ExecuteReader();
			if(rdr.HasRows)
			{
				rdr.Read();
				int newId = rdr.GetInt32(0);
				rdr.Close();
				CloseDBConnection(c);
				return newId;
			}
			
			rdr.Close();
			CloseDBConnection(c);
			return -1;
		}
		
		/// <summary>
		/// Add a process reading to the log. Wont check if the process exists
		/// </summary>
		/// <param name="process_id">ID of process in log_processes table.  use GetProcessID()</param>
		/// <param name="server_id">id of server in log_servers, use GetServerDatabaseID()</param>
		/// <param name="status">current status of process (ie running, not found)</param>
		public static void AddProcessLogEntry(int process_id, int server_id, string status)
		{
			//open the database
			SQLiteConnection c = ConnectToLogDB();
			
			//create the command
			SQLiteCommand cmd = c.CreateCommand();
			// process_id and server_id are stored as given and not checked against their tables.
			// The timestamp format below must match the range queries.
			cmd.CommandText = "insert into log_process_readings (server_id, process_id, status, timestamp) values (@server_id, @process_id, @status, @timestamp)";
			
			//add parameters to the database
			SQLiteParameter p = cmd.CreateParameter();
			p.ParameterName = "@server_id";
			p.Value = server_id;
			cmd.Parameters.Add(p);
			
			p = cmd.CreateParameter();
			p.ParameterName = "@process_id";
			p.Value = process_id;
			cmd.Parameters.Add(p);
			
			p = cmd.CreateParameter();
			p.ParameterName = "@status";
			p.Value = status;
			cmd.Parameters.Add(p);
			
			p = cmd.CreateParameter();
			p.ParameterName = "@timestamp";
			p.Value = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
			cmd.Parameters.Add(p);
			
			cmd.ExecuteNonQuery();
			
			CloseDBConnection(c);
		}
		
		/// <summary>
		/// Get id of process in the processes database table
		/// </summary>
		/// <param name="processName">Process Name</param>
		/// <returns>found id or -1 on error</returns>
		public static int GetProcessID(string processName)
		{
			SQLiteConnection c = ConnectToLogDB();
			SQLiteCommand cmd = c.CreateCommand();
			cmd.CommandText = "select id from log_processes where processname = @processname";
			SQLiteParameter p = cmd.CreateParameter();
			p.ParameterName = "@processname";
			p.Value = processName;
			cmd.Parameters.Add(p);
			
			SQLiteDataReader rdr = cmd.ExecuteReader();
			if(rdr.HasRows)
			{
				rdr.Read();
				int id = rdr.GetInt32(0);
				rdr.Close();
				CloseDBConnection(c);
				return id;
			}
			
			rdr.Close();
			CloseDBConnection(c);
			return -1;
		}
		
		/// <summary>
		/// Add the process to the log if it doesnt already exist
		/// </summary>
		/// <param name="processName">Name of the process to add (ie explorer)</param>
		/// <returns>id of process</returns>
		public static int AddProcessToLogIfNotExists(string processName)
		{
			int id = Utilities.GetProcessID(processName);
			if(id != -1)
				return id;
			
			//insert command
			SQLiteConnection c = ConnectToLogDB();
			SQLiteCommand cmd = c.CreateCommand();
			cmd.CommandText = "insert into log_processes (processname) values (@processname)";
			
			SQLiteParameter p = cmd.CreateParameter();
			p.ParameterName = "@processname";
			p.Value = processName;
			cmd.Parameters.Add(p);
			
			cmd.ExecuteNonQuery();
			
			//get the id
			cmd.Parameters.Clear();
			// last_insert_rowid() is kept per connection, so it must run on the same connection c
			// that did the insert above.
			cmd.CommandText = "SELECT last_insert_rowid()";
			SQLiteDataReader rdr = cmd.ExecuteReader();
			if(rdr.HasRows)
			{
				rdr.Read();
				int newId = rdr.GetInt32(0);
				rdr.Close();
				CloseDBConnection(c);
				return newId;
			}
			
			rdr.Close();
			CloseDBConnection(c);
			return -1;
		}
	}
}
