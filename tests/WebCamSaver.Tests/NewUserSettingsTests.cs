/*
 * Tests how NewUserSettings loads, saves, converts and merges settings. Every test starts from an
 * emptied isolated store; the assembly attribute in Helpers keeps tests from running at once,
 * since they share that store. One test runs the whole program under mono with XDG_CONFIG_HOME set
 * to a new folder and reads the file it writes; the others work in process. UpdateCamListFromXML
 * is fed both cam lists and settings documents, and the tests check its merge modes and the lower
 * bounds it applies.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using Xunit;

namespace WebCamSaver.Tests
{
	public class NewUserSettingsTests
	{
		public NewUserSettingsTests()
		{
			// xUnit creates a new instance for each test, so this runs before every one of them.
			Helpers.ClearStore();
		}

		[Fact]
		public void AFirstStartLoadsTheDefaultCamsAndSavesThemWithTheInstallDate()
		{
			// The program itself, from no settings: no cam answers, so /s only loads the settings
			string config = Helpers.NewFolder();
			Helpers.RunProgram( AppDomain.CurrentDomain.BaseDirectory, "/s", config );

			// The settings file is searched for at any depth below config. stored[0] throws if no
			// file was written.
			string[] stored = Directory.GetFiles( config, "WebCamSaver.xml", SearchOption.AllDirectories );
			NewUserSettings settings = new NewUserSettings( false );
			// The stored settings are read back with UpdateCamListFromXML, the same reader that
			// takes cam lists.
			settings.UpdateCamListFromXML( File.ReadAllText( stored[ 0 ] ) );

			Assert.Equal( 4, settings.CamList.Count );
			// InstallDate is expected to be the day of the run.
			Assert.Equal( DateTime.Today, settings.InstallDate );
		}

		[Fact]
		public void EverySettingComesBackFromStorage()
		{
			// Each setting gets its own distinct value, so a field that the save drops, or that
			// another field overwrites, fails its own assertion.
			NewUserSettings saved = NewUserSettings.LoadSettings();
			saved.CamList.Add( new WebCam( "Pier", "http://cams.example/pier.jpg", WebCam.WebCamType.WebCamTypeInvalid ) );
			saved.DisplayDescription	= true;
			saved.DisplayAlternative	= true;
			saved.AutoUpdate			= true;
			saved.QuadMode				= true;
			saved.AlternativePath		= "/opt/other.scr";
			saved.ChangeCamInterval		= 5;
			saved.WebTimeout			= 12;
			saved.RefreshScreenInterval	= 3;
			// This pair is expected to register, since UserEmail and UserKey come back with these
			// values.
			saved.RegisterUser( "someone@example.com", 1234 );
			saved.InstallDate			= new DateTime( 2026, 1, 2 );
			saved.UpdateDate			= new DateTime( 2026, 3, 4 );
			// The font is compared by name, point size and style, because the loaded font is a
			// different object.
			saved.TextFont				= new Font( "DejaVu Serif", 20, FontStyle.Bold );
			saved.TextColor				= Color.FromArgb( 255, 10, 20, 30 );
			saved.SaveUserSettings();

			NewUserSettings loaded = NewUserSettings.LoadSettings();
			WebCam cam = ( WebCam )loaded.CamList[ 0 ];
			Assert.Equal( "Pier", cam.Description );
			Assert.Equal( "http://cams.example/pier.jpg", cam.Url );
			Assert.Equal( WebCam.WebCamType.WebCamTypeInvalid, cam.Type );
			Assert.True( loaded.DisplayDescription && loaded.DisplayAlternative && loaded.AutoUpdate && loaded.QuadMode );
			Assert.Equal( "/opt/other.scr", loaded.AlternativePath );
			Assert.Equal( 5, loaded.ChangeCamInterval );
			Assert.Equal( 12, loaded.WebTimeout );
			Assert.Equal( 3, loaded.RefreshScreenInterval );
			Assert.Equal( "someone@example.com", loaded.UserEmail );
			Assert.Equal( 1234, loaded.UserKey );
			Assert.Equal( new DateTime( 2026, 1, 2 ), loaded.InstallDate );
			Assert.Equal( new DateTime( 2026, 3, 4 ), loaded.UpdateDate );
			Assert.Equal( saved.TextFont.Name, loaded.TextFont.Name );
			Assert.Equal( 20, loaded.TextFont.SizeInPoints );
			Assert.Equal( FontStyle.Bold, loaded.TextFont.Style );
			Assert.Equal( Color.FromArgb( 255, 10, 20, 30 ), loaded.TextColor );
		}

		[Fact]
		public void OldBinarySettingsAreConvertedOnceAndDeleted()
		{
			// Nothing in this program fills an old cam list: this stands for a file of the old version
			UserSettings old = new UserSettings();
			// Reflection sets the private camList field before Serialize writes the old format
			// into the store.
			ArrayList cams = new ArrayList();
			cams.Add( new WebCam( "Pier", "http://cams.example/pier.jpg", WebCam.WebCamType.WebCamTypeVB ) );
			typeof( UserSettings ).GetField( "camList", BindingFlags.NonPublic | BindingFlags.Instance ).SetValue( old, cams );
			old.ChangeCamInterval = 7;
			old.TextFont = new Font( "DejaVu Sans", 14 );
			// The email is in mixed case; the converted settings are expected to hold it in lower
			// case.
			old.RegisterUser( "Someone@Example.com", 1234 );
			old.Serialize();
			// A settings file that a failed save cut short is passed over as well
			using ( StreamWriter file = new StreamWriter( Helpers.Store().CreateFile( "WebCamSaver.xml" ) ) )
				file.Write( "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<newusersettings>\n  <changeCamInterval setting=\"3\" />\n  <webT" );

			// LoadSettings is expected to pass over the cut-off XML, take the old file's values
			// and delete that file.
			NewUserSettings converted = NewUserSettings.LoadSettings();

			Assert.Equal( "Pier", ( ( WebCam )converted.CamList[ 0 ] ).Description );
			Assert.Equal( 7, converted.ChangeCamInterval );
			Assert.Equal( "someone@example.com", converted.UserEmail );
			// DeSerialize throwing shows that the old file is gone. The second load still gives 7,
			// so the converted values were saved in the new form.
			Assert.ThrowsAny<Exception>( () => UserSettings.DeSerialize() );
			Assert.Equal( 7, NewUserSettings.LoadSettings().ChangeCamInterval );
		}

		[Fact]
		public void ACamListAppendsUpdatesRemovesAndKeepsUserCams()
		{
			NewUserSettings settings = new NewUserSettings( false );
			// First list: A and B are appended, and C is a user cam.
			settings.UpdateCamListFromXML( "<webcamlist>" +
				"<webcam description='A' url='http://cams.example/a.jpg' type='0' mode='append'/>" +
				"<webcam description='B' url='http://cams.example/b.jpg' type='0' mode='append'/>" +
				"<webcam description='C' url='http://cams.example/c.jpg' type='0' mode='user'/>" +
				"</webcamlist>" );
			// Second list, traced: A2 matches A by URL in any letter case and replaces it. D is an
			// update for a URL not in the list and is not added. B is removed. C2, with C's URL,
			// leaves only C2, though it says append. E, marked user, is added. That leaves A2, C2
			// and E.
			settings.UpdateCamListFromXML( "<webcamlist>" +
				"<webcam description='A2' url='HTTP://CAMS.EXAMPLE/A.JPG' type='0' mode='update'/>" +
				"<webcam description='D' url='http://cams.example/d.jpg' type='0' mode='update'/>" +
				"<webcam description='B' url='http://cams.example/b.jpg' type='0' mode='remove'/>" +
				"<webcam description='C2' url='http://cams.example/c.jpg' type='0' mode='append'/>" +
				"<webcam description='E' url='http://cams.example/e.jpg' type='0' mode='user'/>" +
				"</webcamlist>" );

			string[] descriptions = new string[ settings.CamList.Count ];
			for ( int i = 0; i < descriptions.Length; ++i )
				descriptions[ i ] = ( ( WebCam )settings.CamList[ i ] ).Description;
			// Sorted because the test checks only which cams remain, not their order.
			Array.Sort( descriptions );
			Assert.Equal( new string[] { "A2", "C2", "E" }, descriptions );
		}

		[Fact]
		public void ReadIntervalsAreRaisedToTheirLowerBounds()
		{
			NewUserSettings settings = new NewUserSettings( false );
			// 0 and -5 are raised to 1, and 0.1 is raised to 0.25.
			settings.UpdateCamListFromXML( "<newusersettings><changeCamInterval setting='0'/>" +
				"<webTimeout setting='-5'/><refreshScreenInterval setting='0.1'/></newusersettings>" );

			Assert.Equal( 1, settings.ChangeCamInterval );
			Assert.Equal( 1, settings.WebTimeout );
			Assert.Equal( 0.25, settings.RefreshScreenInterval );
		}

		[Fact]
		public void AWrongKeyOrAnEmptyEmailRegistersNobody()
		{
			NewUserSettings settings = new NewUserSettings( false );

			// 123456 is a wrong key for this email, and an empty email fails too. A false result
			// leaves nobody registered.
			Assert.False( settings.RegisterUser( "someone@example.com", 123456 ) );
			Assert.False( settings.RegisterUser( "", 123456 ) );
			Assert.False( settings.IsUserRegistered() );
		}
	}
}
