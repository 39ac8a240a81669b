/*
 * Drives the Settings window through its buttons and the dialogs they open, then reloads the
 * stored settings to check what was saved. Each test starts from a cleared store seeded with one
 * cam, so CamList index 0 is that cam and new cams follow it. Handlers for the CamSettings and
 * Register dialogs are set with Helpers.WhenOpen before the click that opens them. Each test
 * clicks the window's OK before reading the saved settings.
 */
using System;
using System.Windows.Forms;
using Xunit;

namespace WebCamSaver.Tests
{
	public class SettingsWindowTests : IDisposable
	{
		private Settings window;

		public SettingsWindowTests()
		{
			// The Pier cam is saved before the window is created, so the window starts with it as
			// its first item.
			Helpers.ClearStore();
			NewUserSettings settings = NewUserSettings.LoadSettings();
			settings.CamList.Add( new WebCam( "Pier", "http://cams.example/pier.jpg", WebCam.WebCamType.WebCamTypeVB ) );
			settings.SaveUserSettings();
			window = new Settings();
			window.Show();
		}

		public void Dispose()
		{
			window.Dispose();
		}

		/// <summary>
		/// Sets the text of two named controls on the dialog, then clicks the named button, which
		/// may be OK or Cancel.
		/// </summary>
		private static void Fill( Form dialog, string first, string firstText, string second, string secondText, string button )
		{
			dialog.Controls[ first ].Text = firstText;
			dialog.Controls[ second ].Text = secondText;
			Helpers.Click( dialog, button );
		}

		[Fact]
		public void AddingACamThroughCamSettingsFillsTheNewCam()
		{
			Helpers.WhenOpen<CamSettings>( dialog => Fill( dialog, "txtDescription", "Lighthouse", "txtUrl", "http://cams.example/lighthouse.jpg", "btnOK" ) );
			Helpers.Click( window, "btnAdd" );
			Helpers.Click( window, "btnOK" );

			// Index 1 because the seeded Pier cam sits at index 0.
			WebCam added = ( WebCam )NewUserSettings.LoadSettings().CamList[ 1 ];
			Assert.Equal( "Lighthouse", added.Description );
			Assert.Equal( "http://cams.example/lighthouse.jpg", added.Url );
		}

		[Fact]
		public void EditingChangesTheCamInPlaceAndCancelChangesNothing()
		{
			ListView cams = ( ListView )window.Controls[ "lvwCams" ];
			string shown = null;
			cams.Items[ 0 ].Selected = true;
			Helpers.WhenOpen<CamSettings>( dialog =>
			{
				shown = dialog.Controls[ "txtUrl" ].Text;
				Fill( dialog, "txtDescription", "Old Pier", "txtUrl", "http://cams.example/old-pier.jpg", "btnOK" );
			} );
			Helpers.Click( window, "btnEdit" );
			// The item is selected again before the second edit, which closes with Cancel so its
			// values must not be kept.
			cams.Items[ 0 ].Selected = true;
			Helpers.WhenOpen<CamSettings>( dialog => Fill( dialog, "txtDescription", "Lost", "txtUrl", "http://cams.example/lost.jpg", "btnCancel" ) );
			Helpers.Click( window, "btnEdit" );
			Helpers.Click( window, "btnOK" );

			// The first dialog showed the Pier URL, so Edit fills the dialog from the selected
			// cam.
			Assert.Equal( "http://cams.example/pier.jpg", shown );
			Assert.Equal( "Old Pier", cams.Items[ 0 ].Text );
			NewUserSettings stored = NewUserSettings.LoadSettings();
			Assert.Equal( "http://cams.example/old-pier.jpg", ( ( WebCam )Assert.Single( stored.CamList ) ).Url );
		}

		[Fact]
		public void RegisterWithAWrongKeyOrNoEmailOrNoNumberRegistersNobody()
		{
			// Three cases: an email with 123456 as key, the same key with an empty email, and a
			// key that is not a number.
			foreach ( string[] entry in new string[][] { new string[] { "someone@example.com", "123456" }, new string[] { "", "123456" }, new string[] { "someone@example.com", "key" } } )
			{
				Helpers.WhenOpen<Register>( dialog => Fill( dialog, "txtEmail", entry[ 0 ], "txtKey", entry[ 1 ], "btnOK" ) );
				Helpers.Click( window, "btnRegister" );
				// The Register button staying visible shows that no registration took effect.
				Assert.True( window.Controls[ "btnRegister" ].Visible );
			}
			Helpers.Click( window, "btnOK" );

			NewUserSettings stored = NewUserSettings.LoadSettings();
			Assert.False( stored.IsUserRegistered() );
			Assert.Equal( 123456, stored.UserKey );
		}

		[Fact]
		public void OkStoresTheBoxesAndAnEmptyChangeBoxFallsBackToTenMinutes()
		{
			( ( CheckBox )window.Controls[ "chkDescription" ] ).Checked = true;
			( ( CheckBox )window.Controls[ "chkUpdate" ] ).Checked = true;
			window.Controls[ "txtChange" ].Text = "";
			window.Controls[ "txtRefresh" ].Text = "3";
			Helpers.Click( window, "btnOK" );

			NewUserSettings stored = NewUserSettings.LoadSettings();
			Assert.True( stored.DisplayDescription );
			Assert.True( stored.AutoUpdate );
			// The empty change box is stored as 10, while the refresh box keeps the typed 3.
			Assert.Equal( 10, stored.ChangeCamInterval );
			Assert.Equal( 3, stored.RefreshScreenInterval );
			// Clicking OK also disposes the window.
			Assert.True( window.IsDisposed );
		}
	}
}
