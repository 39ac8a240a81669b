using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Threading;

namespace WebCamSaver
{
	/// <summary>
	/// Downloads the images of the cams being shown, one refresh interval apart, on its own thread.
	/// In quad mode it shows four cams and downloads them in turn.
	/// </summary>
	public class CaptureThread
	{
		public delegate void NewImageHandler();
		
		public event NewImageHandler OnImageChange;
		
		private NewUserSettings		userSettings;
		private int					refreshInterval;
		private RandomCheckStack	recentCams;
		private Random				random		= new Random();
		private AutoResetEvent		wakeUp		= new AutoResetEvent( false );
		private bool				quit		= false;
		private WebCam[]			quadCams	= new WebCam[ 4 ];
		private Image				img			= null;
		private int					currentCam	= 0;
		private int					nextPlace	= 0;
		private bool				eraseQuad	= false;
		
		public CaptureThread( ref NewUserSettings userSettings, int refreshInterval )
		{
			this.userSettings		= userSettings;
			this.refreshInterval	= refreshInterval;
			
			// Remember fewer cams than there are, so that a pick always exists
			this.recentCams = new RandomCheckStack( Math.Max( 1, userSettings.CamList.Count - 1 ) );
		}
		
		public Image Img
		{
			get
			{
				return img;
			}
		}
		
		// The cam shown, or in quad mode the cam of the first place
		public WebCam WebCam
		{
			get
			{
				return quadCams[ 0 ];
			}
		}
		
		public int CurrentCam
		{
			get
			{
				return currentCam;
			}
		}
		
		public bool EraseQuad
		{
			get
			{
				return eraseQuad;
			}
			
			set
			{
				eraseQuad = value;
			}
		}
		
		public string GetQuadDescription( int place )
		{
			lock ( this )
			{
				return quadCams[ place ].Description;
			}
		}
		
		public void SignalNewCam()
		{
			lock ( this )
			{
				if ( userSettings.QuadMode )
				{
					for ( int i = 0; i < 4; ++i )
					{
						quadCams[ i ] = PickCam();
					}
					
					eraseQuad = true;
				}
				else
				{
					quadCams[ 0 ] = PickCam();
				}
				
				nextPlace = 0;
			}
			
			wakeUp.Set();
		}
		
		public void QuitThread()
		{
			quit = true;
			wakeUp.Set();
		}
		
		public void ThreadEntry()
		{
			while ( !quit )
			{
				int place;
				WebCam cam;
				
				lock ( this )
				{
					place	= nextPlace;
					cam		= quadCams[ place ];
				}
				
				Image image = Download( cam.Url );
				bool changed = false;
				
				lock ( this )
				{
					// An image of a cam that was replaced while it downloaded is dropped
					if ( cam == quadCams[ place ] )
					{
						if ( image != null )
						{
							if ( img != null )
								img.Dispose();
							
							img			= image;
							currentCam	= place;
							changed		= true;
						}
						
						if ( userSettings.QuadMode )
							nextPlace = ( place + 1 ) % 4;
					}
				}
				
				if ( changed && !quit && OnImageChange != null )
					OnImageChange();
				
				wakeUp.WaitOne( refreshInterval );
			}
		}
		
		// Picks a cam at random that was not shown lately
		private WebCam PickCam()
		{
			int count = userSettings.CamList.Count;
			int pick;
			
			do
			{
				pick = random.Next( count );
			}
			while ( count > 1 && recentCams.CheckValue( pick ) );
			
			recentCams.AddValue( pick );
			
			return ( WebCam )userSettings.CamList[ pick ];
		}
		
		// Returns null when the cam does not answer with an image within the timeout
		private Image Download( string url )
		{
			try
			{
				HttpWebRequest request	= ( HttpWebRequest )WebRequest.Create( url );
				request.UserAgent		= "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2;)";
				request.Timeout			= userSettings.WebTimeout * 1000;
				request.ReadWriteTimeout = userSettings.WebTimeout * 1000;
				
				using ( WebResponse response = request.GetResponse() )
				{
					MemoryStream data = new MemoryStream();
					response.GetResponseStream().CopyTo( data );
					
					return Image.FromStream( data );
				}
			}
			catch
			{
				return null;
			}
		}
	}
}
