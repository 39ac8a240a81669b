/*
 * Defines the camera record, a URL comparer and the older settings class, which BinaryFormatter
 * stores as a .cfg file in isolated storage. DeSerialize reads that file back and fills an empty
 * camera list from default.wcl, then writes it again. Camera XML is merged by
 * UpdateCamListFromXML, which passes each webcam element to HandleUpdateElement;
 * HandleUpdateElement finds cams by URL with WebCamUrlComparer and adds, updates or removes them
 * by mode. NewUserSettings reuses WebCam and the comparer, and migrates from this class.
 */
using System;
using System.Xml;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO.IsolatedStorage;
using System.IO;
using System.Text;

namespace WebCamSaver
{
	// Data that is stored for each webcam
	[Serializable()]
	public class WebCam
	{
		/// <summary>
		/// Stored as an int in the files; parsed numbers are cast without checks, so values other
		/// than these two can appear.
		/// </summary>
		public enum WebCamType
		{
			WebCamTypeVB = 0,
			WebCamTypeInvalid = 9999
		};
		
		private string description = null;
		private string url = null;
		private WebCamType type = WebCamType.WebCamTypeVB;
		
		/// <summary>
		/// Leaves description and URL null; HandleUpdateElement uses such an object as a search key
		/// with only Url set.
		/// </summary>
		public WebCam()
		{
			this.Type = WebCamType.WebCamTypeVB;
		}
		
		public WebCam( string description,
			string url,
			WebCamType type )
		{
			this.Description	= description;
			this.Url			= url;
			this.Type			= type;
		}
		
		public string Description
		{
			get
			{
				return this.description;
			}
			
			set
			{
				this.description = value;
			}
		}
		
		public string Url
		{
			get
			{
				return this.url;
			}
			
			set
			{
				this.url = value;
			}
		}
		
		public WebCamType Type
		{
			get
			{
				return this.type;
			}
			
			set
			{
				this.type = value;
			}
		}
	}

	// Comparer for WebCam class for binary search in camList
	public class WebCamUrlComparer : IComparer
	{
		public WebCamUrlComparer()
		{
		}

		// Test if the Url properties of two WebCam instances are 
		// equal ignoring case.
		public int Compare( Object x, Object y )
		{
			WebCam webCamX	= (WebCam)x;
			WebCam webCamY	= (WebCam)y;
			
			CaseInsensitiveComparer caseComparer = new CaseInsensitiveComparer();
			
			return caseComparer.Compare( webCamX.Url, webCamY.Url );
		}
		
	}

	// Settings that are stored for the WebCam Saver user
	[Serializable()]
	public class UserSettings
	{
		/// <summary>
		/// Nothing in this class creates the list; it comes from deserialization.
		/// </summary>
		private ArrayList			camList				= null;
		private bool				displayDescription	= false;
		private bool				displayAlternative	= false;
		private bool				autoUpdate			= false;
		private	string				alternativePath		= "";
		private int					changeCamInterval	= 1;
		private double				refreshScreenInterval = 0.25;
		private string				userEmail			= "";
		private int					userKey				= 0;
		private DateTime			installDate			= DateTime.Now;
		private DateTime			updateDate			= DateTime.Now;
		private	Font				textFont			= null;
		private	Color				textColor			= Color.White;
		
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
		
		/// <summary>
		/// Read-only: callers change the list's contents, never the reference.
		/// </summary>
		public ArrayList CamList
		{
			get
			{
				return this.camList;
			}
		}
		
		public bool AutoUpdate
		{
			get
			{
				return this.autoUpdate;
			}
			
			set
			{
				this.autoUpdate = value;
			}
		}
		
		public DateTime InstallDate
		{
			get
			{
				return this.installDate;
			}
		}
		
		public DateTime UpdateDate
		{
			get
			{
				return this.updateDate;
			}
			
			set
			{
				this.updateDate = value;
			}
		}
		
		public bool DisplayDescription
		{
			get
			{
				return this.displayDescription;
			}
			
			set
			{
				this.displayDescription = value;
			}
		}
		
		public bool DisplayAlternative
		{
			get
			{
				return this.displayAlternative;
			}
			
			set
			{
				this.displayAlternative = value;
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
				return this.changeCamInterval;
			}
			
			set
			{
				this.changeCamInterval = value;
			}
		}
		
		public double RefreshScreenInterval
		{
			get
			{
				return this.refreshScreenInterval;
			}
			
			set
			{
				this.refreshScreenInterval = value;
			}
		}
		
		/// <summary>
		/// No setter: only RegisterUser changes the email and the key.
		/// </summary>
		public string UserEmail
		{
			get
			{
				return this.userEmail;
			}
		}
		
		public int UserKey
		{
			get
			{
				return this.userKey;
			}
		}
		
		public bool RegisterUser( string email, int key )
		{
			this.userEmail	= email.ToLower();
			this.userKey	= key;
			return IsUserRegistered();
		}
		
		/// <summary>
		/// Same rule as NewUserSettings.IsUserRegistered: the key must equal 1 plus the character
		/// codes of the project string and of the stored email.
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
		/// Unlike the newer class, this reads only webcam elements and ignores any setting elements
		/// in the text.
		/// </summary>
		public void UpdateCamListFromXML( string xml )
		{
			try
			{
				XmlParserContext ctx	= new XmlParserContext( null,
					null,
					null,
					XmlSpace.None );
				
				XmlTextReader xmlr		= new XmlTextReader( xml, XmlNodeType.Document, ctx );
				
				xmlr.WhitespaceHandling = WhitespaceHandling.None;
				xmlr.XmlResolver = null;
				
				while ( xmlr.Read() )
				{
					if ( "webcam" == xmlr.Name )
					{
						try
						{
							string description	= xmlr.GetAttribute( "description" );
							string url			= xmlr.GetAttribute( "url" );
							string typeString	= xmlr.GetAttribute( "type" );
							string mode			= xmlr.GetAttribute( "mode" );
							int type			= System.Convert.ToInt32( typeString );
							
							HandleUpdateElement( description, url, type, mode );
						}
						catch
						{
						}
					}
				}
			}
			catch
			{
			}
		}
		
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
				// Sorting first is required because BinarySearch assumes order by the same
				// comparer.
				this.camList.Sort( comparer );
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
							    thatWebCam.Type			= ( WebCam.WebCamType )type;
						    }
						    // If the webcam is not in the user list, then add it unless
						    // the mode is 'update'
						    else
						    if ( "update" != mode )
						    {
							    this.CamList.Add( new WebCam(
								    description,
								    url,
								    ( WebCam.WebCamType )type ) );
						    }
					    }
					    break;
					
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
		
		/// <summary>
		/// Overwrites the .cfg file with the whole object, including the Font and the camera list.
		/// </summary>
		public void Serialize()
		{
			IsolatedStorageFileStream wcsFile = new IsolatedStorageFileStream( "WebCamSaver.cfg", FileMode.Create );
			BinaryFormatter wcsFormatter = new BinaryFormatter();
			wcsFormatter.Serialize( wcsFile, this );
			wcsFile.Close();
		}
		
		/// <summary>
		/// Throws when the file is absent or unreadable, and the finally closes the stream either
		/// way. An empty list is filled from default.wcl and written back before returning.
		/// </summary>
		public static UserSettings DeSerialize()
		{
			IsolatedStorageFileStream wcsFile = new IsolatedStorageFileStream( "WebCamSaver.cfg", FileMode.Open );
			BinaryFormatter wcsFormatter = new BinaryFormatter();
			UserSettings us;
			try
			{
				us = ( UserSettings )wcsFormatter.Deserialize( wcsFile );
			}
			finally
			{
				wcsFile.Close();
			}
			
			// If the cam list is empty, then add the default cams
			if ( 0 == us.CamList.Count )
			{
				us.LoadDefaults();
				us.Serialize();
			}
			
			return us;
		}
	}
}
