using System;
using System.Diagnostics;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Net;
using System.IO;
using System.Threading;
using Microsoft.Win32;


namespace WebCamSaver
{
	/// <summary>
	/// Main webcam saver class. 
	/// </summary>
	/// 
	public partial class ScreenSaver : System.Windows.Forms.Form
	{
		/// <summary>
		/// The numeric values follow the order of the command-line switches: /s, /p, /c and /u.
		/// </summary>
		private enum ScreenSaverMode
		{
			Display = 0,
			Preview = 1,
			Configure = 2,
			Setup = 3
		}

		public delegate void OtherScreenQuit();

		private System.ComponentModel.IContainer components;
		private int screenNumber;
		private System.Windows.Forms.Timer timer1;
		private System.Drawing.Point initialMousePosition;
		private System.Windows.Forms.Timer timer2;
		private NewUserSettings userSettings;
		private string nagText;
		private bool displayNag;
		private bool capUp;
		private System.Drawing.Brush textBrush;
		private CaptureThread capThread;
		private System.Windows.Forms.Timer timer3;
		private System.Threading.Thread theCapThread;
		private System.Drawing.Image imageBuffer;
		private System.Drawing.Font smallFont;
		public event OtherScreenQuit OnOtherScreenQuit;
		private ArrayList otherScreens;
		private bool b0valid;
		private bool b1valid;
		private bool b2valid;
		private bool b3valid;
		

		public ScreenSaver( int screenNumber )
		{
			InitializeComponent();
			b0valid = false;
			b1valid = false;
			b2valid = false;
			b3valid = false;

			// otherScreens exists only on the primary screen's form. KillScreenSaver touches it
			// only there, so a secondary form never needs it.
			if( Screen.AllScreens[ screenNumber ].Primary == true )
			{
				otherScreens = new ArrayList();
			}

			// The buffer has the screen's full pixel size and Paint stretches it to the client
			// area. A 1920x1080 screen gives a 1920x1080 buffer, or four 960x540 quadrants in quad
			// mode.
			this.imageBuffer = new System.Drawing.Bitmap(Screen.AllScreens[ screenNumber ].Bounds.Width, Screen.AllScreens[ screenNumber ].Bounds.Height);
			this.screenNumber = screenNumber;

			// With Opaque set, the background is never erased. Every paint path must therefore
			// cover the whole client area itself, which is why Paint fills black before capture
			// starts.
			SetStyle(ControlStyles.Opaque, true);
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.UserPaint, true);
			UpdateStyles();

			try
			{
				userSettings = NewUserSettings.LoadSettings();
			}
			catch
			{
				Close();
			}

			if( userSettings.CamList.Count == 0 )
				Close();

			// The quad captions use this font at half the configured point size, so four captions
			// fit on one screen.
			smallFont = new Font( userSettings.TextFont.Name, userSettings.TextFont.SizeInPoints / 2, userSettings.TextFont.Style, GraphicsUnit.Point, userSettings.TextFont.GdiCharSet, userSettings.TextFont.GdiVerticalFont);
			this.nagText = "";
			this.displayNag = false;
			this.capUp = false;

			if( userSettings.IsUserRegistered() == false )
			{
				// Days counts whole elapsed days only. A trial installed 7 days and 23 hours ago
				// still falls in the second branch.
				TimeSpan dateDiff = DateTime.Now - userSettings.InstallDate;

				if( dateDiff.Days > 7 )
				{
					this.displayNag = true;
					this.nagText = "Trial expired - visit http://www.vendor.example/";
					// reduce usefulness of this trial exe
					userSettings.RefreshScreenInterval = 10;
					userSettings.ChangeCamInterval = 24*60;
				} 
				else
				{
					// User is not registered
					if( dateDiff.Days > 2 )
					{
						this.displayNag = true;
						// The nag appears from day 3 to day 7 and shows the current day count.
						this.nagText = "Day " + dateDiff.Days + " of free trial - http://www.vendor.example/";
					}
				}
			}
			
			// create the intial brush object
			this.textBrush = new SolidBrush( this.userSettings.TextColor );
			// The refresh setting is in seconds and the thread takes milliseconds, so 10 becomes
			// 10000.
			this.capThread = new CaptureThread( ref userSettings, (int) ( this.userSettings.RefreshScreenInterval * 1000 ) );
			this.capThread.OnImageChange += new CaptureThread.NewImageHandler( this.HandleNewImage );

			// quit capture thread after an hour
			timer3.Interval = 3600000;
			// After an hour only the capture thread stops. The window stays up and keeps showing
			// the last image.
			timer3.Enabled = true;

			if( userSettings.CamList.Count > 1 )
			{
				//change cams after user interval configured.
				timer2.Interval = userSettings.ChangeCamInterval * 1000 * 60;
				timer2.Enabled = true;
			}
			else
			{
				//only one camera configured, disable timer.
				timer2.Enabled = false;
			}
			
			//add cam on first show
			timer1.Interval = 200;
			timer1.Enabled = true;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}


		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.timer1 = new System.Windows.Forms.Timer( this.components );
			this.timer2 = new System.Windows.Forms.Timer( this.components );
			this.timer3 = new System.Windows.Forms.Timer( this.components);
			// 
			// timer1
			// 
			this.timer1.Interval = 250;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// timer2
			// 
			this.timer2.Tick += new System.EventHandler(this.timer2_Tick);
			this.timer3.Tick += new System.EventHandler(this.timer3_Tick);
			// 
			// ScreenSaver
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.Black;
			this.ClientSize = new System.Drawing.Size(292, 266);
			this.ControlBox = false;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ScreenSaver";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Text = "Renterix WebCamSaver";
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ScreenSaver_KeyDown);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ScreenSaver_MouseDown);
			this.Load += new System.EventHandler(this.ScreenSaver_Load);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.ScreenSaver_Paint);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ScreenSaver_MouseMove);

		}
	

		[STAThread]
		static void Main(string[] args)
		{
			try
			{
				/*	/p parameter is sent when previewing in the screensaver list
					in the control panel, however to preview something, a handle
					on the preview control is required, this program does not use one.
					If /p is sent, we just leave the method */
			
				Application.EnableVisualStyles();
				Application.DoEvents();
				ScreenSaverMode ssMode = ScreenSaverMode.Display;
				int i = 0;
				
				if( args.Length > 0 )
				{
					// Only the first two characters are compared, so "/c" followed by a window
					// handle still selects Configure. An argument shorter than two characters
					// throws, and the outer catch ends the program.
					if( args[0].ToLower().Trim().Substring( 0, 2 ) == "/c" )
					{
						ssMode = ScreenSaverMode.Configure;
					}
					else
						if( args[0].ToLower() == "/s" )
					{
						ssMode = ScreenSaverMode.Display;
					}
					else
						if( args[0].ToLower() == "/p" )
					{
						ssMode = ScreenSaverMode.Preview;
					}
					else
						if( args[0].ToLower() == "/u" )
					{
						ssMode = ScreenSaverMode.Setup;
					}
				}

				switch (ssMode)
				{
					case ScreenSaverMode.Display:
						/* we have to try a get a response from any camera 
							before system will start the screen saver - otherwise
							user will have to hit ctrl+alt+del or press the power 
							switch to get out of the screen saver as it will lock, 
							if the cameras are not accessible. */
				
						if( InternetUp() )
						{
							CheckForUpdates();
							// Only the primary screen's form runs the message loop. It creates the
							// other screens' forms in its Load handler.
							i = Screen.AllScreens.GetLowerBound( 0 ); 
							while( i <= Screen.AllScreens.GetUpperBound( 0 ) )
							{
								if( Screen.AllScreens[i].Primary )
								{
									Application.Run( new ScreenSaver( i ) );
									break;
								}

								i++;
							}
						}
						else
						{
							try
							{
								NewUserSettings userSettings = NewUserSettings.LoadSettings();
								if( userSettings.DisplayAlternative == true )
								{
									Process.Start( userSettings.AlternativePath, "/s" );
								}
							}
							catch
							{
							}
						}

						break;

					case ScreenSaverMode.Preview:
						break;

					case ScreenSaverMode.Configure:
						Application.Run( new Settings() );
						break;

					case ScreenSaverMode.Setup:
						// doc says we should show the configuration window but it seems
						// we should just set the registry to let this program be the default
						// saver. Oh well.
						SetupRegistry();
						break;
				}
			}
			catch
			{
			}
		}

		private static void SetupRegistry()
		{
			try
			{
				string FileName = Application.ExecutablePath;
				// The running file's extension is swapped for .scr, so the path must contain a
				// dot.
				string ssFilePath = FileName.Substring( 0, FileName.LastIndexOf( "." ) ) + ".scr";

				// For this file, we need the short path
				string shortPath = ShellPathNameConvert.Convert.ToShortPathName( ssFilePath );

				// Select "Control Panel\Desktop"
				RegistryKey regKey = Registry.CurrentUser.OpenSubKey( "Control Panel\\Desktop", true );

				// Insert value into Registry
				regKey.SetValue( "SCRNSAVE.EXE", shortPath );
				regKey.Close();
			}
			catch
			{
			}
		}

		private static void CheckForUpdates()
		{
			// Check the server to see if there are any new cam
			// additions available
			try
			{			
				NewUserSettings userSettings = NewUserSettings.LoadSettings();
			
				// if auto update is set, and the time since the last update
				// is greater than interval (7 days)
				if( userSettings.AutoUpdate == true )
				{
					TimeSpan when = System.DateTime.Now - userSettings.UpdateDate;
					// UpdateDate is written only after the download and merge succeed. Any failure
					// is swallowed and retried on the next start.
					if( when.Days >= 7 )
					{
						WebClient client = new WebClient();
						client.Headers.Add("user-agent","Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2;)");
						Stream strm = client.OpenRead( "http://www.vendor.example/link?link=7001" );
						StreamReader rdr = new StreamReader( strm );
						string tmpXML = rdr.ReadToEnd();
						rdr.Close();
						userSettings.UpdateCamListFromXML( tmpXML );
						userSettings.UpdateDate = System.DateTime.Now;
						userSettings.SaveUserSettings();
					}
				}
			}
			catch
			{}
		}
	
		private static bool InternetUp()
		{
			bool returnValue = false;

			try
			{
				NewUserSettings userSettings = NewUserSettings.LoadSettings();
				
				if( userSettings.CamList.Count >= 1 )
				{
					/* if we cannot download site???.jpg from up to 5 different 
						cameras, do not start screen saver. By trying more than one,
						we are trying to ensure we start the screen saver even if a 
						specific cam is down. */
					int startFocus = 5;

					if( userSettings.CamList.Count < 5 )
					{
						startFocus = userSettings.CamList.Count;
					}
				
					WebClient client = new WebClient();
					client.Headers.Add("user-agent","Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2;)");
					WebCam webCam;
					for(int x=0;x<startFocus;x++)
					{
						webCam = (WebCam)userSettings.CamList[x];
						try
						{
							Stream strm = client.OpenRead( webCam.Url );
							strm.Close();
							returnValue = true;
							break;
						}
						catch
						{
							returnValue = false;
							continue;
						}
					}		
				}
			}
			catch
			{
				returnValue = false;
			}

	
			return returnValue;
		}

		#region Form Events and Methods

		private void ScreenSaver_Load(object sender, System.EventArgs e)
		{
			// set our bounds
			Bounds = Screen.AllScreens[screenNumber].Bounds;
			Cursor.Hide();
			this.TopMost = true;

			// If we're the primary display, open forms to handle the other ones.
			// This opens multiple forms at once.
			if (Screen.AllScreens[screenNumber].Primary == true)
			{
				int i = Screen.AllScreens.GetLowerBound( 0 ); 
				while (i <= Screen.AllScreens.GetUpperBound(0)) 
				{
					// The primary form skips itself. Each secondary form is shown modeless on the
					// same message loop, and its quit event is routed back here.
					if( Screen.AllScreens[i].Primary )
					{
						i++;
						continue;
					}

					// Create a new instance of our form
					ScreenSaver scr = new ScreenSaver(i);
					scr.OnOtherScreenQuit += new OtherScreenQuit(this.DoOnOtherScreenQuit);
					// Show it
					scr.Show();
					this.otherScreens.Add( scr );

					i++;
				}
			}
		}

		private void ScreenSaver_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if( e.KeyCode == Keys.N )	
			{
				if( userSettings.CamList.Count > 1 )
				{
					PickNewCam();
					timer2.Stop();
					// Restarting timer2 gives the camera picked by hand a full interval. With only
					// one camera, N exits like any other key.
					timer2.Start();
				}
				else
				{
					KillScreenSaver();
				}
			}
			else
			{
				KillScreenSaver();
			}

		}

		private void ScreenSaver_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// the window gets a move as soon as it appears under the pointer: remember that spot
			if( initialMousePosition.IsEmpty )
			{
				initialMousePosition = new System.Drawing.Point( e.X, e.Y );
			}
			else if( Math.Abs( e.X - initialMousePosition.X ) > 10 || Math.Abs( e.Y - initialMousePosition.Y ) > 10 )
			{
				KillScreenSaver();
			}
		}

		private void ScreenSaver_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			KillScreenSaver();
		}

		private void KillScreenSaver()
		{
	
			// Only the primary form closes everything: first the secondary forms, then its own
			// thread, timers and window. A secondary form just raises its event so the primary
			// does this.
			if (Screen.AllScreens[screenNumber].Primary == true)
			{
				// if we have other screens, call them to kill themselves
				if( otherScreens.Count > 0 )
				{
					for( int index = 0; index < otherScreens.Count; index++ )
					{
						ScreenSaver scr = (ScreenSaver) otherScreens[ index ];
						scr.KillOtherScreen();
					}
				}

				capThread.QuitThread();
				this.timer1.Enabled = false;
				this.timer2.Enabled = false;
				Close();
			}
			else
			{
				if( OnOtherScreenQuit != null )
				{
					OnOtherScreenQuit();
				}
			}
		}

		public void KillOtherScreen()
		{
			capThread.QuitThread();
			this.timer1.Enabled = false;
			this.timer2.Enabled = false;
			Close();
		}

		#endregion

		#region other methods

		private void PickNewCam()
		{	
			capThread.SignalNewCam();
		}
		#endregion

		#region Event Handlers

		private void timer1_Tick(object sender, System.EventArgs e)
		{
			// only fire off once
			timer1.Enabled = false;
			PickNewCam();
			// The first camera is signalled before the thread starts. capUp then switches Paint
			// from the placeholder text to the buffer.
			theCapThread = new System.Threading.Thread( new System.Threading.ThreadStart( capThread.ThreadEntry ) );
			theCapThread.Name = "CapThread";
			theCapThread.Start();
			this.capUp = true;
		}
		
		private void timer2_Tick(object sender, System.EventArgs e)
		{
			this.PickNewCam();
		}

		/// <summary>
		/// This runs on the capture thread. It takes the same lock on capThread that Paint holds
		/// while reading the buffer.
		/// </summary>
		private void HandleNewImage()
		{
			// callback from capThread when it finishes grabbing an image
				
			Monitor.Enter( capThread );
			try
			{
				Graphics theGraphics = Graphics.FromImage( imageBuffer );
				if( userSettings.QuadMode )
				{
					// we have four images to draw, each half the size - draw them to the 
					// right place
				
					if( capThread.EraseQuad == true )
					{
						// user has toggled quad mode - start from scratch 
						// (only erase at this point instead of each time through to
						// avoid flickering)
						b0valid = false;
						b1valid = false;
						b2valid = false;
						b3valid = false;
						capThread.EraseQuad = false;
						theGraphics.FillRectangle( Brushes.Black, 
							new System.Drawing.Rectangle(0, 0, imageBuffer.Width, imageBuffer.Height));
					}
							
					System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0,0,imageBuffer.Width/2, imageBuffer.Height/2);
					// Cameras 0 to 3 map to top-left, top-right, bottom-left and bottom-right. Any
					// other index draws top-left. The valid flags tell Paint which quadrants have
					// a caption to draw.
					switch( capThread.CurrentCam )
					{
						case 0:
							b0valid = true;
							break;
						case 1:
							b1valid = true;
							rect = new System.Drawing.Rectangle(imageBuffer.Width/2, 0, imageBuffer.Width/2, imageBuffer.Height/2);
							break;
						case 2:
							b2valid = true;
							rect = new System.Drawing.Rectangle(0, imageBuffer.Height/2, imageBuffer.Width/2, imageBuffer.Height/2);
							break;
						case 3:
							b3valid = true;
							rect = new System.Drawing.Rectangle(imageBuffer.Width/2, imageBuffer.Height/2, imageBuffer.Width/2, imageBuffer.Height/2);
							break;
					}
							
					theGraphics.DrawImage( capThread.Img, rect );
				}
				else
				{
					theGraphics.DrawImage( capThread.Img, new System.Drawing.Rectangle(0,0,imageBuffer.Width, imageBuffer.Height));
				}
				theGraphics.Dispose();
			}
			finally
			{
				Monitor.Exit( capThread );
			}		
			// repaint on the window's own thread; a window that has closed meanwhile is left alone
			try
			{
				// BeginInvoke moves the repaint onto the window's thread. It throws
				// InvalidOperationException once the window handle is gone.
				BeginInvoke( new MethodInvoker( this.Refresh ) );
			}
			catch( InvalidOperationException )
			{
			}
		}
		

		private void ScreenSaver_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			if( this.capUp == true )
			{
				try
				{
					// the capture thread draws into the buffer under the same lock
					lock( capThread )
						e.Graphics.DrawImage( this.imageBuffer, this.ClientRectangle );
				}
				catch
				{
					// If the buffer cannot be drawn, the captions and nag are skipped for this
					// paint.
					return;
				}
						
				if( userSettings.DisplayDescription == true )
				{
					if( userSettings.QuadMode == false )
					{
						// not quad mode - draw camera description at bottom of screen
						e.Graphics.DrawString( this.capThread.WebCam.Description, 
							this.userSettings.TextFont, 
							this.textBrush, 
							10, 
							this.ClientRectangle.Height - userSettings.TextFont.Height - 10 );
					}
					else
					{		
						if( b0valid )
						{		
							// Each caption sits 10 pixels in from the left edge and above the
							// bottom edge of its quadrant.
							e.Graphics.DrawString( this.capThread.GetQuadDescription( 0 ), 
								this.smallFont, 
								this.textBrush, 
								10, 
								this.ClientRectangle.Height/2 - smallFont.Height - 10 );
						}

						if( b1valid )
						{		
							e.Graphics.DrawString( this.capThread.GetQuadDescription( 1 ), 
								this.smallFont, 
								this.textBrush, 
								this.ClientRectangle.Width/2+10, 
								this.ClientRectangle.Height/2 - smallFont.Height - 10 );
						}
						
						if( b2valid )
						{
							e.Graphics.DrawString( this.capThread.GetQuadDescription( 2 ), 
								this.smallFont, 
								this.textBrush, 
								10, 
								this.ClientRectangle.Height - smallFont.Height - 10 );
						}

						if( b3valid )
						{
							e.Graphics.DrawString( this.capThread.GetQuadDescription( 3 ), 
								this.smallFont, 
								this.textBrush, 
								this.ClientRectangle.Width/2+10, 
								this.ClientRectangle.Height - smallFont.Height - 10 );
						}
					}
				}
			}
			else
			{
				// capThread isn't running yet, but we still want a full screen
				e.Graphics.FillRectangle( Brushes.Black, this.ClientRectangle );
				e.Graphics.DrawString( "Renterix WebCamSaver - http://www.vendor.example/", 
					this.userSettings.TextFont, 
					this.textBrush, 
					10, 
					this.ClientRectangle.Height - userSettings.TextFont.Height - 10 );
			}

			if( displayNag == true )
			{
				e.Graphics.DrawString( this.nagText, 
					this.userSettings.TextFont, 
					this.textBrush, 
					10, 
					10 );
			}
		}

		#endregion

		private void timer3_Tick(object sender, System.EventArgs e)
		{
			this.capThread.QuitThread();
		}

		private void DoOnOtherScreenQuit()
		{
			this.KillScreenSaver();
		}

	}
}
