/*
 * Runs the screen saver's form and its static entry points against the cam server on loopback.
 * SaveCams writes cams into the isolated store, which the constructor has emptied, so that code
 * loading settings finds them. Private fields and handlers are reached by reflection through
 * Helpers. The form is pumped with Application.DoEvents on the test thread while CaptureThread
 * downloads on its own. Two tests start outside programs: a shell script that stands for another
 * screen saver, and the program itself, run to register its .scr file.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace WebCamSaver.Tests
{
	public class ScreenSaverTests
	{
		public ScreenSaverTests()
		{
			Helpers.ClearStore();
		}

		private static NewUserSettings SaveCams( params string[] urls )
		{
			NewUserSettings settings = NewUserSettings.LoadSettings();
			foreach ( string url in urls )
				settings.CamList.Add( new WebCam( Path.GetFileNameWithoutExtension( url ), url, WebCam.WebCamType.WebCamTypeVB ) );
			settings.SaveUserSettings();
			return settings;
		}

		[Fact]
		public void TheScreenSaverShowsACamAndNPicksAnotherAndAMoveEndsIt()
		{
			int port = Helpers.StartServer();
			SaveCams( "http://127.0.0.1:" + port + "/one.jpg", "http://127.0.0.1:" + port + "/two.jpg" );
			// The window is touched on its own thread alone, as WinForms checks under a debugger
			Control.CheckForIllegalCrossThreadCalls = true;
			// The constructor takes a screen index. The primary screen is used so that the buffer
			// size can be checked against its bounds.
			ScreenSaver saver = new ScreenSaver( Array.IndexOf( Screen.AllScreens, Screen.PrimaryScreen ) );
			saver.Show();

			CaptureThread capture = null;
			// The buffer is fetched once and then polled. Its centre pixel reads alpha 0 until a
			// frame is drawn into it, and 255 after.
			Bitmap buffer = Helpers.Field<Bitmap>( saver, "imageBuffer" );
			Color drawn = Color.Empty;
			DateTime end = DateTime.Now.AddSeconds( 10 );
			while ( drawn.A == 0 && DateTime.Now < end )
			{
				Application.DoEvents();
				Thread.Sleep( 50 );
				// capThread is read again on each turn rather than once before the loop.
				capture = Helpers.Field<CaptureThread>( saver, "capThread" );
				// GetPixel runs under the lock of the CaptureThread object, the same object its
				// loop locks.
				lock ( capture )
					drawn = buffer.GetPixel( buffer.Width / 2, buffer.Height / 2 );
			}
			Assert.Equal( 255, drawn.A );
			Assert.Equal( Screen.PrimaryScreen.Bounds.Size, buffer.Size );
			Thread.Sleep( 300 );
			// After a further 300 ms the capture thread must still be running.
			Assert.True( Helpers.Field<Thread>( saver, "theCapThread" ).IsAlive );

			WebCam shown = capture.WebCam;
			// The key handler is called directly, with a null sender. N must replace the shown cam
			// at once.
			Helpers.Call( saver, "ScreenSaver_KeyDown", null, new KeyEventArgs( Keys.N ) );
			Assert.NotSame( shown, capture.WebCam );

			// The first move only marks where the pointer is
			Point at = Helpers.Field<Point>( saver, "initialMousePosition" );
			// An empty point means no position is known yet; 100,100 is then just a starting place
			// on the screen.
			if ( at.IsEmpty )
				at = new Point( 100, 100 );
			Helpers.Call( saver, "ScreenSaver_MouseMove", null, new MouseEventArgs( MouseButtons.None, 0, at.X, at.Y, 0 ) );
			// A move of 3 pixels on each axis leaves the form open, while one of 30 on X closes
			// and disposes it.
			Helpers.Call( saver, "ScreenSaver_MouseMove", null, new MouseEventArgs( MouseButtons.None, 0, at.X + 3, at.Y + 3, 0 ) );
			Assert.False( saver.IsDisposed );
			Helpers.Call( saver, "ScreenSaver_MouseMove", null, new MouseEventArgs( MouseButtons.None, 0, at.X + 30, at.Y, 0 ) );
			Assert.True( saver.IsDisposed );
			Control.CheckForIllegalCrossThreadCalls = false;
		}

		[Fact]
		public void AutoUpdateMergesTheVendorsCamListOnceAWeek()
		{
			// The cams are named "harbour" and "beach" after their file names, so the descriptions
			// checked at the end can only have come from the vendor list.
			NewUserSettings settings = SaveCams( "http://www.vendor.example/cams/harbour.jpg", "http://www.vendor.example/cams/beach.jpg" );
			settings.AutoUpdate = true;
			// Six days since the last update: the list is expected to stay as it is, which is
			// checked here only by its count.
			settings.UpdateDate = DateTime.Now.AddDays( -6 );
			settings.SaveUserSettings();
			IWebProxy proxy = WebRequest.DefaultWebProxy;
			// The proxy sends every request, the vendor site's included, to CamServer, which
			// answers the update link with update.wcl.
			WebRequest.DefaultWebProxy = new WebProxy( "127.0.0.1", Helpers.StartServer() );
			try
			{
				Helpers.Call( typeof( ScreenSaver ), "CheckForUpdates" );
				Assert.Equal( 2, NewUserSettings.LoadSettings().CamList.Count );

				// Seven days ago, so an update is expected this time.
				settings.UpdateDate = DateTime.Now.AddDays( -7 );
				settings.SaveUserSettings();
				Helpers.Call( typeof( ScreenSaver ), "CheckForUpdates" );
			}
			finally
			{
				// The process-wide proxy is restored even if an assertion fails, so later tests
				// reach their servers directly.
				WebRequest.DefaultWebProxy = proxy;
			}

			NewUserSettings updated = NewUserSettings.LoadSettings();
			// A merge sets UpdateDate to the day it ran.
			Assert.Equal( DateTime.Today, updated.UpdateDate );
			Assert.Equal( 2, updated.CamList.Count );
			Assert.Equal( "Harbour at Night", ( ( WebCam )updated.CamList[ 0 ] ).Description );
			Assert.Equal( "Lighthouse", ( ( WebCam )updated.CamList[ 1 ] ).Description );
		}

		[Fact]
		public void WithNoCamAnsweringTheAlternativeScreenSaverStarts()
		{
			string folder = Helpers.NewFolder();
			string other = Path.Combine( folder, "other.scr" );
			// The script writes its arguments to a file beside itself, which shows that it ran and
			// with what arguments.
			File.WriteAllText( other, "#!/bin/sh\necho \"$@\" > " + other + ".out\n" );
			Process.Start( "chmod", "+x " + other ).WaitForExit();
			// The only cam is on a port with nothing listening, so no cam answers.
			NewUserSettings settings = SaveCams( "http://127.0.0.1:" + Helpers.DeadPort() + "/down.jpg" );
			settings.DisplayAlternative = true;
			settings.AlternativePath = other;
			settings.SaveUserSettings();

			// The string array is wrapped in an object array so that Invoke passes it as Main's
			// single parameter.
			Helpers.Call( typeof( ScreenSaver ), "Main", new object[] { new string[] { "/s" } } );

			// Polls for up to 10 s for the script's output, then waits another 100 ms so that the
			// script has finished writing.
			for ( int i = 0; i < 100 && !File.Exists( other + ".out" ); ++i )
				Thread.Sleep( 100 );
			Thread.Sleep( 100 );
			// The /s argument is expected to be passed on unchanged.
			Assert.Equal( "/s", File.ReadAllText( other + ".out" ).Trim() );
		}

		[Fact]
		public void SetupRegistersTheScreenSaverBesideTheProgram()
		{
			// The build lays the program down with its .scr copy; Windows has this key already
			string folder = Helpers.NewFolder();
			// The program and its .scr copy sit in a fresh folder, so the stored path can only
			// have come from this run.
			File.Copy( Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "WebCamSaver.exe" ), Path.Combine( folder, "WebCamSaver.exe" ) );
			File.Copy( Path.Combine( folder, "WebCamSaver.exe" ), Path.Combine( folder, "WebCamSaver.scr" ) );
			// The key must exist before /u runs.
			Registry.CurrentUser.CreateSubKey( "Control Panel\\Desktop" ).Close();

			// No config folder is given, so the program uses its default settings location.
			Helpers.RunProgram( folder, "/u", null );

			// SCRNSAVE.EXE must hold the full path of the .scr file beside the program.
			using ( RegistryKey desktop = Registry.CurrentUser.OpenSubKey( "Control Panel\\Desktop" ) )
				Assert.Equal( Path.Combine( folder, "WebCamSaver.scr" ), desktop.GetValue( "SCRNSAVE.EXE" ) );
		}
	}
}
