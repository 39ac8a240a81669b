// Stand-in for the program's outside servers: the web cams (any http URL that answers with a
// picture) and the vendor's site, whose update link answers with a cam list. It listens on
// 127.0.0.1 at the port given on its command line and is reached through the http_proxy setting,
// so every request line holds the whole URL. The update link answers with update.wcl; any other URL
// with a JPEG drawn for that request: the URL and a frame number that counts up.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CamServer
{
	public class Program
	{
		private static int frame = 0;

		public static void Main( string[] args )
		{
			TcpListener listener = new TcpListener( IPAddress.Loopback, Convert.ToInt32( args[ 0 ] ) );
			listener.Start();
			Console.WriteLine( "Serving on 127.0.0.1:" + args[ 0 ] );
			Serve( listener );
		}

		public static void Serve( TcpListener listener )
		{
			while ( true )
			{
				TcpClient client = listener.AcceptTcpClient();
				ThreadPool.QueueUserWorkItem( delegate { Answer( client ); } );
			}
		}

		private static void Answer( TcpClient client )
		{
			try
			{
				using ( client )
				{
					NetworkStream stream = client.GetStream();
					StreamReader reader = new StreamReader( stream, Encoding.ASCII );
					string url = reader.ReadLine().Split( ' ' )[ 1 ];
					while ( reader.ReadLine().Length > 0 )
					{
					}

					byte[] body;
					string type;
					if ( url.EndsWith( "/link?link=7001" ) )
					{
						body = File.ReadAllBytes( Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "update.wcl" ) );
						type = "text/xml";
					}
					else
					{
						body = DrawFrame( url, Interlocked.Increment( ref frame ) );
						type = "image/jpeg";
					}

					byte[] head = Encoding.ASCII.GetBytes( "HTTP/1.1 200 OK\r\nContent-Type: " + type +
						"\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n" );
					stream.Write( head, 0, head.Length );
					stream.Write( body, 0, body.Length );
				}
			}
			catch ( Exception e )
			{
				Console.Error.WriteLine( e.Message );
			}
		}

		private static byte[] DrawFrame( string url, int number )
		{
			using ( Bitmap bitmap = new Bitmap( 640, 480 ) )
			using ( Graphics graphics = Graphics.FromImage( bitmap ) )
			using ( Font font = new Font( FontFamily.GenericSansSerif, 20 ) )
			{
				// each URL gets a colour of its own, so that the cams differ at a glance
				int hash = url.GetHashCode();
				graphics.Clear( Color.FromArgb( 64 + ( hash & 127 ), 64 + ( ( hash >> 8 ) & 127 ), 64 + ( ( hash >> 16 ) & 127 ) ) );
				graphics.DrawString( url, font, Brushes.White, 20, 200 );
				graphics.DrawString( "frame " + number, font, Brushes.White, 20, 240 );

				MemoryStream jpeg = new MemoryStream();
				bitmap.Save( jpeg, ImageFormat.Jpeg );
				return jpeg.ToArray();
			}
		}
	}
}
