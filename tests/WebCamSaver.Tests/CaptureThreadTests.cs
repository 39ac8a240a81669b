/*
 * Drives CaptureThread against the cam server on loopback ports. Each test fills NewUserSettings
 * with cams whose URLs point at that server, or at a port that never answers. It calls
 * SignalNewCam to pick cams before the loop starts, then reads the places of new images from a
 * queue that OnImageChange fills. The loop runs on a background thread, so a test that stops early
 * still lets the process end.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace WebCamSaver.Tests
{
	public class CaptureThreadTests
	{
		/// <summary>
		/// Descriptions are "Cam 0", "Cam 1" and so on, so each differs, which the quad test counts
		/// on.
		/// </summary>
		private static NewUserSettings Cams( bool quadMode, params string[] urls )
		{
			NewUserSettings settings = new NewUserSettings( false );
			for ( int i = 0; i < urls.Length; ++i )
				settings.CamList.Add( new WebCam( "Cam " + i, urls[ i ], WebCam.WebCamType.WebCamTypeVB ) );
			settings.QuadMode	= quadMode;
			// Download multiplies this by 1000, so a silent cam fails after about a second; the
			// 2500 ms wait in the silent-cam test relies on that.
			settings.WebTimeout	= 1;
			return settings;
		}

		private static string Url( int port, string name )
		{
			return "http://127.0.0.1:" + port + "/" + name + ".jpg";
		}

		// Starts the loop as ScreenSaver does, and hands on the place of each new image
		private static BlockingCollection<int> Run( CaptureThread capture )
		{
			BlockingCollection<int> places = new BlockingCollection<int>();
			capture.OnImageChange += delegate
			{
				// Locks the same object that CaptureThread locks around its own state.
				lock ( capture )
					places.Add( capture.CurrentCam );
			};
			// The handler is hooked before the thread starts, so the first image cannot be raised
			// with nobody listening.
			new Thread( capture.ThreadEntry ) { IsBackground = true }.Start();
			return places;
		}

		[Fact]
		public void AnImageArrivesAndOnImageChangeFires()
		{
			int port = Helpers.StartServer();
			NewUserSettings settings = Cams( false, Url( port, "harbour" ) );
			CaptureThread capture = new CaptureThread( ref settings, 100 );
			// SignalNewCam must come before the loop starts: ThreadEntry reads quadCams[0] at
			// once, and a null cam there would throw on its Url.
			capture.SignalNewCam();
			BlockingCollection<int> places = Run( capture );

			int place;
			// With one cam and quad mode off, nextPlace never moves, so the only place that can
			// arrive is 0.
			Assert.True( places.TryTake( out place, 10000 ) );
			capture.QuitThread();
			Assert.Equal( 0, place );
			// CamServer draws every frame 640 pixels wide.
			Assert.Equal( 640, capture.Img.Width );
			Assert.Equal( Url( port, "harbour" ), capture.WebCam.Url );
		}

		[Fact]
		public void ANewPickIsNotTheCamJustShown()
		{
			// Port 9 is never contacted, because no thread runs; only PickCam is exercised. With
			// three cams the constructor sizes recentCams to 3 - 1 = 2.
			NewUserSettings settings = Cams( false, Url( 9, "a" ), Url( 9, "b" ), Url( 9, "c" ) );
			CaptureThread capture = new CaptureThread( ref settings, 100 );
			capture.SignalNewCam();

			for ( int i = 0; i < 30; ++i )
			{
				WebCam shown = capture.WebCam;
				capture.SignalNewCam();
				Assert.NotSame( shown, capture.WebCam );
			}
		}

		[Fact]
		public void QuadModeFillsTheFourPlacesWithFourDifferentCams()
		{
			int port = Helpers.StartServer();
			// Five cams give recentCams a size of 5 - 1 = 4.
			NewUserSettings settings = Cams( true, Url( port, "a" ), Url( port, "b" ), Url( port, "c" ), Url( port, "d" ), Url( port, "e" ) );
			CaptureThread capture = new CaptureThread( ref settings, 100 );
			capture.SignalNewCam();

			HashSet<string> descriptions = new HashSet<string>();
			for ( int i = 0; i < 4; ++i )
				descriptions.Add( capture.GetQuadDescription( i ) );
			Assert.Equal( 4, descriptions.Count );
			// SignalNewCam sets EraseQuad only in quad mode.
			Assert.True( capture.EraseQuad );

			BlockingCollection<int> places = Run( capture );
			HashSet<int> filled = new HashSet<int>();
			int place;
			// nextPlace steps 0, 1, 2, 3 only after a download of the cam still in that place.
			// Four events covering all four places therefore mean each place got an image. A
			// ten-second silence ends the wait early.
			while ( filled.Count < 4 && places.TryTake( out place, 10000 ) )
				filled.Add( place );
			capture.QuitThread();
			Assert.Equal( 4, filled.Count );
		}

		[Fact]
		public void ACamThatDoesNotAnswerIsPassedOver()
		{
			int port = Helpers.StartServer();
			// This listener is started but never accepts. The connection opens, but the request
			// gets no answer, so Download waits for its timeout instead of failing at once as it
			// would on a closed port.
			TcpListener silent = new TcpListener( IPAddress.Loopback, 0 );
			silent.Start();
			string dead = Url( ( ( IPEndPoint )silent.LocalEndpoint ).Port, "dead" );
			NewUserSettings settings = Cams( false, dead, Url( port, "live" ) );
			CaptureThread capture = new CaptureThread( ref settings, 100 );
			capture.SignalNewCam();
			// With two cams recentCams has size 1, so a second pick differs from the first. That
			// makes the dead cam the one shown, whichever cam was picked first.
			if ( capture.WebCam.Url != dead )
				capture.SignalNewCam();
			BlockingCollection<int> places = Run( capture );

			// It gives up after WebTimeout seconds, raises nothing, and goes on to the next cam
			int place;
			// 2.5 s covers more than one try of one second each, plus the 100 ms waits. Every try
			// fails, and no event is raised.
			Assert.False( places.TryTake( out place, 2500 ) );
			// Swapping in the live cam wakes the loop through wakeUp. An image from a dead
			// download still in flight would be dropped, because its cam no longer holds place 0.
			capture.SignalNewCam();
			Assert.True( places.TryTake( out place, 5000 ) );
			capture.QuitThread();
			silent.Stop();
			Assert.Equal( Url( port, "live" ), capture.WebCam.Url );
		}
	}
}
