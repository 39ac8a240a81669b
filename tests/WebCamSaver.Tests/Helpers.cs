using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Policy;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// Every test works on the one settings store of this process
[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace WebCamSaver.Tests
{
	static class Helpers
	{
		// Starts every test that reads settings from no settings, as a first run does. The store is
		// the one that the program's code gets: of this domain and of the program's assembly.
		public static void ClearStore()
		{
			IsolatedStorageFile store = Store();
			foreach ( string name in new string[] { "WebCamSaver.xml", "WebCamSaver.cfg" } )
			{
				if ( store.GetFileNames( name ).Length > 0 )
					store.DeleteFile( name );
			}
		}

		public static IsolatedStorageFile Store()
		{
			return IsolatedStorageFile.GetStore( IsolatedStorageScope.User | IsolatedStorageScope.Domain | IsolatedStorageScope.Assembly,
				UrlOf( AppDomain.CurrentDomain.Evidence ), UrlOf( typeof( NewUserSettings ).Assembly.Evidence ) );
		}

		private static Url UrlOf( Evidence evidence )
		{
			IEnumerator items = evidence.GetHostEnumerator();
			while ( items.MoveNext() )
			{
				if ( items.Current is Url )
					return ( Url )items.Current;
			}
			return null;
		}

		// Calls a private method of an object, or of a type when the target is a type
		public static object Call( object target, string name, params object[] args )
		{
			Type type = target as Type ?? target.GetType();
			MethodInfo method = type.GetMethod( name, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance );
			return method.Invoke( target is Type ? null : target, args );
		}

		public static T Field<T>( object target, string name )
		{
			return ( T )target.GetType().GetField( name, BindingFlags.NonPublic | BindingFlags.Instance ).GetValue( target );
		}

		// The stand-in of stubs/ on a free port of 127.0.0.1
		public static int StartServer()
		{
			TcpListener listener = new TcpListener( IPAddress.Loopback, 0 );
			listener.Start();
			new Thread( () => CamServer.Program.Serve( listener ) ) { IsBackground = true }.Start();
			return ( ( IPEndPoint )listener.LocalEndpoint ).Port;
		}

		// A port of 127.0.0.1 where nothing listens
		public static int DeadPort()
		{
			TcpListener listener = new TcpListener( IPAddress.Loopback, 0 );
			listener.Start();
			int port = ( ( IPEndPoint )listener.LocalEndpoint ).Port;
			listener.Stop();
			return port;
		}

		// Runs the program from a folder, with its settings in config unless that is null, where no
		// cam answers
		public static void RunProgram( string folder, string mode, string config )
		{
			ProcessStartInfo start = new ProcessStartInfo( "mono", "WebCamSaver.exe " + mode );
			start.UseShellExecute = false;
			start.WorkingDirectory = folder;
			start.EnvironmentVariables[ "MONO_IOMAP" ] = "all";
			start.EnvironmentVariables[ "http_proxy" ] = "http://127.0.0.1:" + DeadPort();
			if ( config != null )
				start.EnvironmentVariables[ "XDG_CONFIG_HOME" ] = config;
			using ( Process program = Process.Start( start ) )
			{
				Assert.True( program.WaitForExit( 60000 ) );
			}
		}

		public static string NewFolder()
		{
			string folder = Path.Combine( Path.GetTempPath(), Path.GetRandomFileName() );
			Directory.CreateDirectory( folder );
			return folder;
		}

		// Acts on the dialog of type T as soon as a modal loop shows it
		public static void WhenOpen<T>( Action<T> act ) where T : Form
		{
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				foreach ( Form form in Application.OpenForms )
				{
					if ( form is T && form.Visible )
					{
						timer.Dispose();
						act( ( T )form );
						return;
					}
				}
			};
			timer.Start();
		}

		public static void Click( Form form, string button )
		{
			( ( Button )form.Controls[ button ] ).PerformClick();
		}
	}
}
