/*
 * Holds the user's settings and stores them as an XML file in isolated storage. LoadSettings tries
 * that XML file first, then migrates the older binary UserSettings file, and otherwise starts
 * fresh with the default font. Whenever the resulting camera list is empty, it merges default.wcl
 * from the application folder and saves at once. SaveUserSettings writes one element per setting,
 * with the values in attributes, and UpdateSettingsFromXML reads the same shape back, clamping a
 * few numbers and skipping any element that fails. Camera entries pass through
 * HandleUpdateElement, which matches them to the list by URL, ignoring case.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace WebCamSaver
{
	// Settings that are stored for the WebCam Saver user
	public partial class NewUserSettings
	{
		/// <summary>
		/// Holds WebCam objects. Each merge sorts the list by URL before searching, so loading
		/// changes the list order as a side effect.
		/// </summary>
		private ArrayList			camList				= null;
		private bool				displayDescription	= false;
		private bool				displayAlternative	= false;
		private bool				autoUpdate			= false;
		private bool				quadMode			= false;
		private	string				alternativePath		= "";
		/// <summary>
		/// Loading raises any stored value below 1 to 1, so the default is also the minimum.
		/// </summary>
		private int					changeCamInterval	= 1;
		/// <summary>
		/// ConvertOldSettings does not copy this, so migrated settings keep the default of 30;
		/// loading raises stored values below 1 to 1.
		/// </summary>
		private	int					webTimeout			= 30;
		/// <summary>
		/// Loading raises any stored value below 0.25 to 0.25, so the default is also the minimum.
		/// </summary>
		private double				refreshScreenInterval = 0.25;
		private string				userEmail			= "";
		/// <summary>
		/// IsUserRegistered checks this against a sum of character codes; zero or a negative value
		/// never counts as registered.
		/// </summary>
		private int					userKey				= 0;
		/// <summary>
		/// Only year, month and day are saved, so a reload gives midnight of that day; a file
		/// without this element keeps the construction time.
		/// </summary>
		private DateTime			installDate			= DateTime.Now;
		private DateTime			updateDate			= DateTime.Now;
		/// <summary>
		/// Stays null unless firstRun, a textFont element or migration sets it; SaveUserSettings
		/// reads it with no null check, so it must be set before saving.
		/// </summary>
		private	Font				textFont			= null;
		private	Color				textColor			= Color.White;
		
		// A first run gets the default font; the loaders bring the stored one otherwise
		public NewUserSettings( bool firstRun )
		{
			camList = new ArrayList();
			
			if ( firstRun )
				textFont = new Font( "Arial", 16 );
		}
		
		public Font TextFont
		{
			get
			{
				return textFont;
			}
			
			set
			{
				textFont = value;
			}
		}
		
		public Color TextColor
		{
			get
			{
				return textColor;
			}
			
			set
			{
				textColor = value;
			}
		}
		
		public ArrayList CamList
		{
			get
			{
				return camList;
			}
			set
			{
				// Takes the given list by reference; ConvertOldSettings hands over the old
				// settings' list object itself.
				camList = value;
			}
		}
		
		public bool AutoUpdate
		{
			get
			{
				return autoUpdate;
			}
			
			set
			{
				autoUpdate = value;
			}
		}
		
        public bool QuadMode
        {
            get
            {
                return quadMode;
            }
            
            set
            {
                quadMode = value;
            }
        }

        public DateTime InstallDate
		{
			get
			{
				return installDate;
			}
			
			set
			{
				installDate = value;
			}
		}
		
		public DateTime UpdateDate
		{
			get
			{
				return updateDate;
			}
			
			set
			{
				updateDate = value;
			}
		}
		
		public bool DisplayDescription
		{
			get
			{
				return displayDescription;
			}
			
			set
			{
				displayDescription = value;
			}
		}
		
		public bool DisplayAlternative
		{
			get
			{
				return displayAlternative;
			}
			
			set
			{
				displayAlternative = value;
			}
		}
		
		public string AlternativePath
		{
			get
			{
				return this.alternativePath;
			}
			
			set
			{
				this.alternativePath = value;
			}
		}
		
		public int ChangeCamInterval
		{
			get
			{
				return changeCamInterval;
			}
			
			set
			{
				changeCamInterval = value;
			}
		}
		
		public int WebTimeout
		{
			get
			{
				return webTimeout;
			}
			
			set
			{
				webTimeout = value;
			}
		}
		
		public double RefreshScreenInterval
		{
			get
			{
				return refreshScreenInterval;
			}
			
			set
			{
				refreshScreenInterval = value;
			}
		}
		
		public string UserEmail
		{
			get
			{
				return userEmail;
			}
			
			set
			{
				userEmail = value;
			}
		}
		
		public int UserKey
		{
			get
			{
				return userKey;
			}
			
			set
			{
				userKey = value;
			}
		}
		
		/// <summary>
		/// Returns a non-null instance unless saving throws. The XML file wins, the binary file is
		/// the fallback, and a new first-run object is the last resort.
		/// </summary>
		public static NewUserSettings LoadSettings()
		{
			NewUserSettings newUserSettings = null;
			
			// First try the new style XML settings
			newUserSettings = LoadNewSettings();
			
			if ( null == newUserSettings )
			{
				// If we have no new settings, the convert from the old settings
				newUserSettings = ConvertOldSettings();
				if ( null == newUserSettings )
					newUserSettings = new NewUserSettings( true );
			}
			
			// If the cam list is empty, then add the default cams
			if ( (newUserSettings != null) && ( 0 == newUserSettings.CamList.Count ) )
			{
				// If default.wcl is missing, LoadDefaults swallows the error and the empty list is
				// saved, so the next call tries the defaults again.
				newUserSettings.LoadDefaults();
				newUserSettings.SaveUserSettings();
			}
			
			return newUserSettings;
		}
		
		/// <summary>
		/// Returns null when the file is absent (FileMode.Open throws), unreadable or not
		/// well-formed. It constructs with firstRun false, so the font comes only from the file.
		/// </summary>
		private static NewUserSettings LoadNewSettings()
		{
			NewUserSettings newUserSettings = null;
			
			try
			{
				newUserSettings = new NewUserSettings(false);
				
				IsolatedStorageFileStream wcsFile = new IsolatedStorageFileStream( "WebCamSaver.xml", FileMode.Open );
				StreamReader objReader = new StreamReader( wcsFile );
				
				string xml = objReader.ReadToEnd();
				objReader.Close();
				wcsFile.Close();
				
				// The parser below passes over errors, so a corrupt or truncated file is caught here
				new XmlDocument().LoadXml( xml );
				// Values are applied over the field initializers, so any element missing from the
				// file leaves its default in place.
				newUserSettings.UpdateSettingsFromXML( xml );
			}
			catch
			{
				newUserSettings = null;
			}
			
			return newUserSettings;
		}
		
		/// <summary>
		/// Migrates the binary .cfg settings; DeSerialize throws when that file is absent, which
		/// ends in null here. WebTimeout and QuadMode are not copied and keep their defaults.
		/// </summary>
		private static NewUserSettings ConvertOldSettings() 
		{
			NewUserSettings newUserSettings = null;
			
			try
			{
				UserSettings oldSettings = UserSettings.DeSerialize();
	
				newUserSettings = new NewUserSettings(false);

				newUserSettings.CamList					= oldSettings.CamList;
				newUserSettings.DisplayDescription		= oldSettings.DisplayDescription;
				newUserSettings.DisplayAlternative		= oldSettings.DisplayAlternative;
				newUserSettings.AutoUpdate				= oldSettings.AutoUpdate;
				newUserSettings.AlternativePath			= oldSettings.AlternativePath;
				newUserSettings.ChangeCamInterval		= oldSettings.ChangeCamInterval;
				newUserSettings.RefreshScreenInterval	= oldSettings.RefreshScreenInterval;
				newUserSettings.UserEmail				= oldSettings.UserEmail;
				newUserSettings.UserKey					= oldSettings.UserKey;
				newUserSettings.InstallDate				= oldSettings.InstallDate;
				newUserSettings.UpdateDate				= oldSettings.UpdateDate;
				newUserSettings.TextFont				= oldSettings.TextFont;
				newUserSettings.TextColor				= oldSettings.TextColor;
				
				// Save the new settings and delete the old ones
				newUserSettings.SaveUserSettings();
				
                // Deletion has its own catch, so a failure here keeps the migrated settings. If
                // the XML save above throws, the outer catch returns null and the old file stays.
                try
                {
                    IsolatedStorageFile wcsDir = IsolatedStorageFile.GetStore( IsolatedStorageScope.User | IsolatedStorageScope.Domain | IsolatedStorageScope.Assembly, null, null );
                    wcsDir.DeleteFile( "WebCamSaver.cfg" );
                }
                catch
                {
                }
			}
			catch
			{
				newUserSettings = null;
			}

			return newUserSettings;
		}
		
		/// <summary>
		/// Rewrites the whole file each time, since FileMode.Create truncates it. Every value goes
		/// into an attribute of its own element, in the shape UpdateSettingsFromXML reads. textFont
		/// must be non-null, or this throws partway through.
		/// </summary>
		public void SaveUserSettings()
		{
			IsolatedStorageFileStream wcsFile = new IsolatedStorageFileStream( "WebCamSaver.xml", FileMode.Create );
			UTF8Encoding utf8Encoding = new UTF8Encoding();
			XmlTextWriter xmlw = new XmlTextWriter( wcsFile, utf8Encoding );
			xmlw.Formatting = Formatting.Indented;

			xmlw.WriteStartDocument();
			xmlw.WriteStartElement( "newusersettings" );
			
			xmlw.WriteStartElement( "displayDescription" );
			// bool.ToString gives "True" or "False", and the loader tests for exactly "True".
			xmlw.WriteAttributeString( "setting", this.DisplayDescription.ToString() );
			xmlw.WriteEndElement();
			
			xmlw.WriteStartElement( "displayAlternative" );
			xmlw.WriteAttributeString( "setting", DisplayAlternative.ToString() );
			xmlw.WriteEndElement();
			
			xmlw.WriteStartElement( "autoUpdate" );
			xmlw.WriteAttributeString( "setting", AutoUpdate.ToString() );
			xmlw.WriteEndElement();
			
            xmlw.WriteStartElement( "quadMode" );
            xmlw.WriteAttributeString( "setting", QuadMode.ToString() );
            xmlw.WriteEndElement();

            xmlw.WriteStartElement( "alternativePath" );
			xmlw.WriteAttributeString( "setting", AlternativePath );
			xmlw.WriteEndElement();
			
			xmlw.WriteStartElement( "changeCamInterval" );
			xmlw.WriteAttributeString( "setting", ChangeCamInterval.ToString() );
			xmlw.WriteEndElement();
			
			xmlw.WriteStartElement( "webTimeout" );
			xmlw.WriteAttributeString( "setting", WebTimeout.ToString() );
			xmlw.WriteEndElement();
			
			xmlw.WriteStartElement( "refreshScreenInterval" );
			// Written and parsed with the current culture, so the decimal separator follows that
			// culture on both sides.
			xmlw.WriteAttributeString( "setting", RefreshScreenInterval.ToString() );
			xmlw.WriteEndElement();
			
			xmlw.WriteStartElement( "userEmail" );
			xmlw.WriteAttributeString( "setting", UserEmail);
			xmlw.WriteEndElement();
			
			xmlw.WriteStartElement( "userKey" );
			xmlw.WriteAttributeString( "setting", UserKey.ToString() );
			xmlw.WriteEndElement();
			
			// Time of day is dropped; for example, 14:30 on the 5th reloads as 00:00 on the 5th.
			xmlw.WriteStartElement( "installDate" );
				xmlw.WriteAttributeString( "year",    InstallDate.Year.ToString() );
				xmlw.WriteAttributeString( "month",   InstallDate.Month.ToString() );
				xmlw.WriteAttributeString( "day",     InstallDate.Day.ToString() );
			xmlw.WriteEndElement();
			
			xmlw.WriteStartElement( "updateDate" );
				xmlw.WriteAttributeString( "year",  UpdateDate.Year.ToString() );
				xmlw.WriteAttributeString( "month", UpdateDate.Month.ToString() );
				xmlw.WriteAttributeString( "day",   UpdateDate.Day.ToString() );
			xmlw.WriteEndElement();

			xmlw.WriteStartElement( "textFont" );
				xmlw.WriteAttributeString( "name",	textFont.Name.ToString() );
				// Size is stored in points and restored with GraphicsUnit.Point, so a font made in
				// another unit comes back in points with the same point size.
				xmlw.WriteAttributeString( "size",	textFont.SizeInPoints.ToString());
				// FontStyle flags are stored as an integer; for example, Bold|Italic is 1 + 2 = 3.
				xmlw.WriteAttributeString( "style",	((int)textFont.Style).ToString() );
				xmlw.WriteAttributeString( "charset",	textFont.GdiCharSet.ToString() );
			xmlw.WriteEndElement();
			
			xmlw.WriteStartElement( "textColor" );
				xmlw.WriteAttributeString( "a",	TextColor.A.ToString() );
				xmlw.WriteAttributeString( "r",	TextColor.R.ToString() );
				xmlw.WriteAttributeString( "g",	TextColor.G.ToString() );
				xmlw.WriteAttributeString( "b",	TextColor.B.ToString() );
			xmlw.WriteEndElement();
			
			xmlw.WriteStartElement( "webcamlist" );

			for ( int i = 0; i < this.CamList.Count; ++i )
			{
				WebCam cam = (WebCam)this.CamList[ i ];
				int iType = (int)cam.Type;
				xmlw.WriteStartElement( "webcam" );
				xmlw.WriteAttributeString( "description", cam.Description );
				xmlw.WriteAttributeString( "url", cam.Url );
				xmlw.WriteAttributeString( "type", iType.ToString() );
				// Every cam is tagged "user", so on reload HandleUpdateElement adds it when its
				// URL is not yet listed.
				xmlw.WriteAttributeString( "mode", "user" );
				xmlw.WriteEndElement();
			}

			xmlw.WriteEndElement();// webcamlist
			xmlw.WriteEndElement();// newusersettings
			xmlw.WriteEndDocument();

			//Write the XML to the file and close it
			xmlw.Close();

			wcsFile.Close();
		}

		/// <summary>
		/// Stores the email in lower case before checking, so the key must be computed from the
		/// lower-cased address.
		/// </summary>
		public bool RegisterUser( string email, int key )
		{
			this.userEmail	= email.ToLower();
			this.userKey	= key;

			return this.IsUserRegistered();
		}
		
		/// <summary>
		/// The key must equal 1 plus the character codes of the fixed project string plus those of
		/// the stored email; for example, an email "ab" adds 97 + 98 = 195 on top of the project
		/// part. The email is used as stored: RegisterUser lower-cases it, but values loaded
		/// through UserEmail are compared unchanged, and a null email throws at the length check.
		/// </summary>
		public bool IsUserRegistered()
		{
			string project	= "Renterix WebCamSaver";
			int v			= 1;
			int i;
			bool result		= false;
			
			if ( this.userKey <= 0 )
				return result;
			
			if ( this.userEmail.Length == 0 )
				return result;
			
			for ( i = 0; i < project.Length; ++i )
			{
				v += project[i];
			}
			
			for ( i = 0; i < userEmail.Length; ++i )
			{
				v += userEmail[i];
			}
			
			if ( v == this.userKey )
				result = true;
			
			return result;
		}
		
		/// <summary>
		/// This public entry for merge files runs the full settings parser, so any setting elements
		/// in the given XML are applied along with the webcam entries.
		/// </summary>
		public void UpdateCamListFromXML ( string xml )
		{
			this.UpdateSettingsFromXML ( xml );
		}

		/// <summary>
		/// Every failure is swallowed: a bad element is skipped by its own catch, and a reader
		/// error ends parsing but keeps the values already applied.
		/// </summary>
		private void UpdateSettingsFromXML( string xml )
		{
			try
			{
				XmlParserContext ctx	= new XmlParserContext( null,
					null,
					null,
					XmlSpace.None );
				
				// This overload treats the string as XML content, not as a file name or URL.
				XmlTextReader xmlr		= new XmlTextReader( xml, XmlNodeType.Document, ctx );
				
				xmlr.WhitespaceHandling = WhitespaceHandling.None;
				// With no resolver, DTDs or external entities referenced by the text are not
				// fetched.
				xmlr.XmlResolver = null;
				
				while ( xmlr.Read() )
				{
					// Read visits every node, end tags included; the saved format writes these
					// elements empty, so each name is met once per element.
					switch ( xmlr.Name )
					{
						case "webcam":
							try
							{
								string description	= xmlr.GetAttribute( "description" );
								string url			= xmlr.GetAttribute( "url" );
								string typeString	= xmlr.GetAttribute( "type" );
								string mode			= xmlr.GetAttribute( "mode" );
								// Convert.ToInt32 returns 0 for a missing attribute, so such a cam
								// gets type 0; non-numeric text throws and the cam is skipped.
								int type			= System.Convert.ToInt32( typeString );
							
								HandleUpdateElement( description, url, type, mode );
							}
							catch
							{
							}
						    break;
						
						case "displayDescription":
							try
							{
								string setting = xmlr.GetAttribute( "setting" );
								// Only the exact text "True" sets the flag; "true", a missing
								// attribute or any other value clears it.
								if ( "True" == setting )
									this.DisplayDescription = true;
								else
									this.DisplayDescription = false;
							}
							catch
							{
							}
						    break;
							
						case "displayAlternative":
							try
							{
								string setting = xmlr.GetAttribute( "setting" );
								if ( "True" == setting )
									this.DisplayAlternative = true;
								else
									this.DisplayAlternative = false;
							}
							catch
							{
							}
						    break;
							
						case "autoUpdate":
							try
							{
								string setting = xmlr.GetAttribute( "setting" );
								if ( "True" == setting )
									this.AutoUpdate = true;
								else
									this.AutoUpdate = false;
							}
							catch
							{
							}
						    break;

						case "quadMode":
							try
							{
								string setting = xmlr.GetAttribute( "setting" );
								if ( "True" == setting )
									this.QuadMode = true;
								else
									this.QuadMode = false;
							}
							catch
							{
							}
						    break;
							
						case "alternativePath":
							try
							{
								this.AlternativePath = xmlr.GetAttribute( "setting" );
							}
							catch
							{
							}
						    break;
							
						case "changeCamInterval":
							try
							{
								string setting = xmlr.GetAttribute( "setting" );
								int si = System.Convert.ToInt32( setting );
								// A stored 0 or -5 becomes 1.
								if ( si < 1 )
									si = 1;
								this.ChangeCamInterval = si;
							}
							catch
							{
							}
						    break;
							
						case "webTimeout":
							try
							{
								string setting = xmlr.GetAttribute( "setting" );
								int si = System.Convert.ToInt32( setting );
								if ( si < 1 )
									si = 1;
								this.WebTimeout = si;
							}
							catch
							{
							}
						    break;
							
						case "refreshScreenInterval":
							try
							{
								string setting = xmlr.GetAttribute( "setting" );
								double di = System.Convert.ToDouble( setting );
								// A stored 0.1 becomes 0.25; non-numeric text throws and keeps the
								// current value.
								if ( di < 0.25 )
									di = 0.25;
								this.RefreshScreenInterval = di;
							}
							catch
							{
							}
						    break;
							
						case "userEmail":
							try
							{
								this.UserEmail = xmlr.GetAttribute( "setting" );
							}
							catch
							{
							}
						    break;
							
						case "userKey":
							try
							{
								string setting = xmlr.GetAttribute( "setting" );
								// No check is made here; IsUserRegistered decides later whether
								// the key fits the email.
								int si = System.Convert.ToInt32( setting );
								this.UserKey = si;
							}
							catch
							{
							}
						    break;
							
						case "installDate":
							try
							{
								string year		= xmlr.GetAttribute( "year" );
								string month	= xmlr.GetAttribute( "month" );
								string day		= xmlr.GetAttribute( "day" );
								int iYear		= System.Convert.ToInt32( year );
								int iMonth		= System.Convert.ToInt32( month );
								int iDay		= System.Convert.ToInt32( day );
								// An impossible date such as month 13 throws and leaves the
								// previous value, which is the construction time if nothing else
								// was loaded.
								this.InstallDate = new DateTime( iYear, iMonth, iDay );
							}
							catch
							{
							}
						    break;
							
						case "updateDate":
							try
							{
								string year		= xmlr.GetAttribute( "year" );
								string month	= xmlr.GetAttribute( "month" );
								string day		= xmlr.GetAttribute( "day" );
								int iYear		= System.Convert.ToInt32( year );
								int iMonth		= System.Convert.ToInt32( month );
								int iDay		= System.Convert.ToInt32( day );
								this.UpdateDate = new DateTime( iYear, iMonth, iDay );
							}
							catch
							{
							}
						    break;
							
						case "textFont":
							try
							{
								string name		= xmlr.GetAttribute( "name" );
								string size		= xmlr.GetAttribute( "size" );
								string style	= xmlr.GetAttribute( "style" );
								string charset	= xmlr.GetAttribute( "charset" );
								float sizef		= System.Convert.ToSingle( size );
								int stylei		= System.Convert.ToInt32( style );
								byte charseti	= System.Convert.ToByte( charset );
								
								// Rebuilt from name, point size, style bits and GDI charset; a
								// missing or bad attribute throws, and the font stays as it was,
								// which is null for an object built with firstRun false.
								this.TextFont = new Font( name, sizef, (FontStyle)stylei, GraphicsUnit.Point, charseti );
							}
							catch
							{
							}
						    break;
							
						case "textColor":
							try
							{
								string a		= xmlr.GetAttribute( "a" );
								string r		= xmlr.GetAttribute( "r" );
								string g		= xmlr.GetAttribute( "g" );
								string b		= xmlr.GetAttribute( "b" );
								int ia			= System.Convert.ToInt32( a );
								int ir			= System.Convert.ToInt32( r );
								int ig			= System.Convert.ToInt32( g );
								int ib			= System.Convert.ToInt32( b );
								
								// FromArgb throws for a component outside 0 to 255, so a bad color
								// keeps the current one (white by default).
								this.TextColor = Color.FromArgb( ia, ir, ig, ib );
							}
							catch
							{
							}
						    break;
					}
				}
			}
			catch
			{
			}
		}
		
		/// <summary>
		/// Merges one camera entry into camList, keyed by URL. "remove" deletes a match, and
		/// "update" only changes a match; "user", "append", null and any unknown mode change a
		/// match or append a new cam.
		/// </summary>
		private void HandleUpdateElement( string description,
			string url,
			int type,
			string mode )
		{
			try
			{
				WebCamUrlComparer comparer = new WebCamUrlComparer();
				WebCam thisWebCam = new WebCam();

				thisWebCam.Url = url;
				// BinarySearch needs the list sorted by the same comparer, so the list is sorted
				// before every search; a non-WebCam element makes the comparer's cast throw, and
				// the entry is dropped.
				this.camList.Sort( comparer );
				// A negative result means no cam has this URL in any letter case; with duplicate
				// URLs, it finds one of them.
				int pos = this.camList.BinarySearch( thisWebCam, comparer );
				
				switch ( mode )
				{
					case "user":
					case "append":
					case "update":
					default:
						{
							// If the webcam is already in the user list, update it's description
							// and type
							if ( pos >= 0 )
							{
								WebCam thatWebCam = ( WebCam )this.CamList[ pos ];
									
								thatWebCam.Description	= description;
								// The int is cast with no range check, so any number becomes a
								// WebCamType value.
								thatWebCam.Type			= ( WebCam.WebCamType )type;
							}
							// If the webcam is not in the user list, then add it unless
							// the mode is 'update'
							else if ( "update" != mode )
							{
								this.CamList.Add( new WebCam(
									description,
									url,
									( WebCam.WebCamType )type ) );
							}
						}
						break;
					
					// This case matches its own label even though default is listed above; default
					// only takes modes that no label names.
					case "remove":
						{
							if ( pos >= 0 )
							{
								this.CamList.RemoveAt( pos );
							}
						}
						break;
				}
			}
			catch
			{
			}
		}
		
		/// <summary>
		/// Reads default.wcl from the application folder and merges it as a settings document; if
		/// the file is missing or unreadable, nothing changes.
		/// </summary>
		public void LoadDefaults()
		{
			try
			{
				string url = Application.StartupPath;
				url      += "\\default.wcl";
				
				UTF8Encoding utf8Encoding	= new UTF8Encoding();
				StreamReader objReader		= new StreamReader( url, utf8Encoding );
				
				string xml = objReader.ReadToEnd();
				objReader.Close();
				
				this.UpdateCamListFromXML( xml );
			}
			catch
			{
			}
		}
	}
}
