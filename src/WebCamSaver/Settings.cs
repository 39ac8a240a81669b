/*
 * A settings dialog loads the user settings object when it is built and copies its values into
 * check boxes, text boxes, a list of web cams and a combo box of screen savers found in the system
 * directory. The cam list view mirrors the settings' cam list: each row's Tag holds the index of
 * its cam in that list, and the add, edit and delete handlers reach the underlying object through
 * that Tag. Font, color, cam list changes and imports act on the settings object right away. Check
 * box and interval values are copied back only when OK is pressed, just before the save call. Cams
 * can also be exported to an XML list file.
 */
namespace WebCamSaver
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Diagnostics;
	using System.Xml;
	using System.IO;
	using System.Text;

	/// <summary>
	/// Summary description for Settings.
	/// </summary>
	public class Settings : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.ListView lvwCams;

		private System.Windows.Forms.Button btnAdd;
		private System.Windows.Forms.Button btnEdit;
		private System.Windows.Forms.Button btnDelete;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Button btnRegister;
		private System.Windows.Forms.CheckBox chkDescription;
		private System.Windows.Forms.CheckBox chkAlternative;
		private System.Windows.Forms.ComboBox cboAlternative;
		private System.Windows.Forms.TextBox txtChange;
		private System.Windows.Forms.TextBox txtRefresh;
		private System.Windows.Forms.Button btnLoad;
		private System.Windows.Forms.Button btnSave;
		private System.Windows.Forms.Button btnFont;
		private System.Windows.Forms.CheckBox chkUpdate;
		private System.Windows.Forms.Button btnColor;

		/// <summary>
		/// Loaded in the constructor and shared by every handler; it is passed by reference to the
		/// register dialog, so that dialog can reassign this field.
		/// </summary>
		private NewUserSettings userSettings;
		private System.Windows.Forms.LinkLabel linkLabel1;
		private System.Windows.Forms.Label lblCopy;
		private System.Windows.Forms.Button btnHelp;
		private System.Windows.Forms.LinkLabel lnkMore;
		private System.Windows.Forms.CheckBox chkQuad;

		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Constructor
		/// </summary>
		public Settings()
		{
			// This must run first, because every statement below touches controls that it creates.
			InitializeComponent();

			// set the label that says the version number
			try
			{
				FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(Application.ExecutablePath);
				string version;
				version = "Version " + fvi.ProductMajorPart.ToString() + "." +
					fvi.ProductMinorPart.ToString("00") + "." +
					fvi.ProductBuildPart.ToString("0000") + " " +
					fvi.LegalCopyright;

				lblCopy.Text = version;
			}
			catch (Exception)
			{
				lblCopy.Text = "(c)copyright Renterix Software";
			}

			// set up the web cams list view
			this.lvwCams.Columns.Add("Description", 200,HorizontalAlignment.Left);
			// PopulateCamList fills these two columns in this order: description, then URL as a
			// sub item.
			this.lvwCams.Columns.Add("URL", 250,HorizontalAlignment.Left);

			// get the settings
			userSettings = NewUserSettings.LoadSettings();

			// hide the register button if already registered
			if(userSettings.IsUserRegistered())
			{
				this.btnRegister.Visible = false;
			}

			this.chkUpdate.Checked = userSettings.AutoUpdate;
			this.chkDescription.Checked = userSettings.DisplayDescription;
			this.chkAlternative.Checked = userSettings.DisplayAlternative;
			// Setting Checked to false when it is already false raises no CheckedChanged, so the
			// combo box is disabled explicitly here; afterwards the handler keeps the two in step.
			if(!userSettings.DisplayAlternative)
				this.cboAlternative.Enabled = false;
			// The intervals are shown as plain text and parsed back in btnOK_Click, each with its
			// own fallback value.
			this.txtChange.Text = userSettings.ChangeCamInterval.ToString ();
			this.txtRefresh.Text = userSettings.RefreshScreenInterval.ToString ();

			// The cam list is filled before UpdateListButtons runs, and PopulateCamList also sets
			// the quad mode box.
			PopulateCamList ();
			PopulateScreenSaverList ();

			UpdateListButtons ();

			// Setting chkDescription.Checked above raises CheckedChanged only if the value
			// changed, so this call covers the unchanged case.
			DoFontColorState ();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.lvwCams = new System.Windows.Forms.ListView();
			this.btnAdd = new System.Windows.Forms.Button();
			this.btnEdit = new System.Windows.Forms.Button();
			this.btnDelete = new System.Windows.Forms.Button();
			this.txtChange = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.txtRefresh = new System.Windows.Forms.TextBox();
			this.chkAlternative = new System.Windows.Forms.CheckBox();
			this.cboAlternative = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.chkDescription = new System.Windows.Forms.CheckBox();
			this.label4 = new System.Windows.Forms.Label();
			this.btnRegister = new System.Windows.Forms.Button();
			this.btnLoad = new System.Windows.Forms.Button();
			this.btnSave = new System.Windows.Forms.Button();
			this.btnFont = new System.Windows.Forms.Button();
			this.chkUpdate = new System.Windows.Forms.CheckBox();
			this.btnColor = new System.Windows.Forms.Button();
			this.linkLabel1 = new System.Windows.Forms.LinkLabel();
			this.lblCopy = new System.Windows.Forms.Label();
			this.btnHelp = new System.Windows.Forms.Button();
			this.lnkMore = new System.Windows.Forms.LinkLabel();
			this.chkQuad = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// btnOK
			// 
			this.btnOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnOK.Location = new System.Drawing.Point(472, 8);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 18;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnCancel.Location = new System.Drawing.Point(472, 40);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 19;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// lvwCams
			// 
			this.lvwCams.FullRowSelect = true;
			this.lvwCams.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.lvwCams.HideSelection = false;
			this.lvwCams.Location = new System.Drawing.Point(8, 240);
			this.lvwCams.MultiSelect = false;
			this.lvwCams.Name = "lvwCams";
			this.lvwCams.Size = new System.Drawing.Size(456, 168);
			this.lvwCams.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.lvwCams.TabIndex = 15;
			this.lvwCams.View = System.Windows.Forms.View.Details;
			this.lvwCams.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lvwCams_KeyDown);
			this.lvwCams.DoubleClick += new System.EventHandler(this.lvwCams_DoubleClick);
			this.lvwCams.SelectedIndexChanged += new System.EventHandler(this.lvwCams_SelectedIndexChanged);
			// 
			// btnAdd
			// 
			this.btnAdd.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnAdd.Location = new System.Drawing.Point(472, 240);
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.TabIndex = 22;
			this.btnAdd.Text = "&Add";
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			// 
			// btnEdit
			// 
			this.btnEdit.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnEdit.Location = new System.Drawing.Point(472, 272);
			this.btnEdit.Name = "btnEdit";
			this.btnEdit.TabIndex = 23;
			this.btnEdit.Text = "&Edit";
			this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
			// 
			// btnDelete
			// 
			this.btnDelete.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnDelete.Location = new System.Drawing.Point(472, 304);
			this.btnDelete.Name = "btnDelete";
			this.btnDelete.TabIndex = 24;
			this.btnDelete.Text = "&Delete";
			this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
			// 
			// txtChange
			// 
			this.txtChange.Location = new System.Drawing.Point(176, 144);
			this.txtChange.Name = "txtChange";
			this.txtChange.TabIndex = 10;
			this.txtChange.Text = "";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(0, 144);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(176, 20);
			this.label1.TabIndex = 9;
			this.label1.Text = "Change WebCam (minutes):";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(0, 176);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(176, 20);
			this.label2.TabIndex = 11;
			this.label2.Text = "Refresh screensaver (seconds):";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// txtRefresh
			// 
			this.txtRefresh.Location = new System.Drawing.Point(176, 176);
			this.txtRefresh.Name = "txtRefresh";
			this.txtRefresh.TabIndex = 12;
			this.txtRefresh.Text = "";
			// 
			// chkAlternative
			// 
			this.chkAlternative.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkAlternative.Location = new System.Drawing.Point(8, 80);
			this.chkAlternative.Name = "chkAlternative";
			this.chkAlternative.Size = new System.Drawing.Size(400, 24);
			this.chkAlternative.TabIndex = 6;
			this.chkAlternative.Text = "Display alternative screensaver when not connected to the Internet:";
			this.chkAlternative.CheckedChanged += new System.EventHandler(this.chkAlternative_CheckedChanged);
			// 
			// cboAlternative
			// 
			this.cboAlternative.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboAlternative.Location = new System.Drawing.Point(176, 104);
			this.cboAlternative.Name = "cboAlternative";
			this.cboAlternative.Size = new System.Drawing.Size(264, 21);
			this.cboAlternative.TabIndex = 8;
			this.cboAlternative.SelectedIndexChanged += new System.EventHandler(this.cboAlternative_SelectedIndexChanged);
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(0, 104);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(176, 21);
			this.label3.TabIndex = 7;
			this.label3.Text = "Alternative screensaver:";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// chkDescription
			// 
			this.chkDescription.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkDescription.Location = new System.Drawing.Point(8, 8);
			this.chkDescription.Name = "chkDescription";
			this.chkDescription.Size = new System.Drawing.Size(176, 24);
			this.chkDescription.TabIndex = 1;
			this.chkDescription.Text = "Display web cam description:";
			this.chkDescription.CheckedChanged += new System.EventHandler(this.chkDescription_CheckedChanged);
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(8, 216);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(100, 16);
			this.label4.TabIndex = 13;
			this.label4.Text = "Web cams:";
			// 
			// btnRegister
			// 
			this.btnRegister.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnRegister.Location = new System.Drawing.Point(472, 104);
			this.btnRegister.Name = "btnRegister";
			this.btnRegister.Size = new System.Drawing.Size(75, 46);
			this.btnRegister.TabIndex = 21;
			this.btnRegister.Text = "&Register";
			this.btnRegister.Click += new System.EventHandler(this.btnRegister_Click);
			// 
			// btnLoad
			// 
			this.btnLoad.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnLoad.Location = new System.Drawing.Point(472, 352);
			this.btnLoad.Name = "btnLoad";
			this.btnLoad.TabIndex = 25;
			this.btnLoad.Text = "&Import";
			this.btnLoad.Click += new System.EventHandler(this.btnLoad_Click);
			// 
			// btnSave
			// 
			this.btnSave.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnSave.Location = new System.Drawing.Point(472, 384);
			this.btnSave.Name = "btnSave";
			this.btnSave.TabIndex = 26;
			this.btnSave.Text = "E&xport";
			this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
			// 
			// btnFont
			// 
			this.btnFont.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnFont.Location = new System.Drawing.Point(192, 8);
			this.btnFont.Name = "btnFont";
			this.btnFont.TabIndex = 2;
			this.btnFont.Text = "&Font";
			this.btnFont.Click += new System.EventHandler(this.btnFont_Click);
			// 
			// chkUpdate
			// 
			this.chkUpdate.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkUpdate.Location = new System.Drawing.Point(8, 56);
			this.chkUpdate.Name = "chkUpdate";
			this.chkUpdate.Size = new System.Drawing.Size(400, 24);
			this.chkUpdate.TabIndex = 5;
			this.chkUpdate.Text = "Automatically download web cam updates from www.renterix.net";
			// 
			// btnColor
			// 
			this.btnColor.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnColor.Location = new System.Drawing.Point(272, 8);
			this.btnColor.Name = "btnColor";
			this.btnColor.TabIndex = 3;
			this.btnColor.Text = "&Color";
			this.btnColor.Click += new System.EventHandler(this.btnColor_Click);
			// 
			// linkLabel1
			// 
			this.linkLabel1.Location = new System.Drawing.Point(344, 424);
			this.linkLabel1.Name = "linkLabel1";
			this.linkLabel1.Size = new System.Drawing.Size(120, 16);
			this.linkLabel1.TabIndex = 17;
			this.linkLabel1.TabStop = true;
			this.linkLabel1.Text = "http://www.renterix.net/";
			this.linkLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
			// 
			// lblCopy
			// 
			this.lblCopy.Location = new System.Drawing.Point(8, 424);
			this.lblCopy.Name = "lblCopy";
			this.lblCopy.Size = new System.Drawing.Size(328, 16);
			this.lblCopy.TabIndex = 16;
			this.lblCopy.Text = "Version x.xx.xxxx (c)copyright xxxx Renterix Software";
			this.lblCopy.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// btnHelp
			// 
			this.btnHelp.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnHelp.Location = new System.Drawing.Point(472, 72);
			this.btnHelp.Name = "btnHelp";
			this.btnHelp.TabIndex = 20;
			this.btnHelp.Text = "Online &Help";
			this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
			// 
			// lnkMore
			// 
			this.lnkMore.Location = new System.Drawing.Point(336, 216);
			this.lnkMore.Name = "lnkMore";
			this.lnkMore.Size = new System.Drawing.Size(128, 16);
			this.lnkMore.TabIndex = 14;
			this.lnkMore.TabStop = true;
			this.lnkMore.Text = "Find more web cams";
			this.lnkMore.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.lnkMore.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkMore_LinkClicked);
			// 
			// chkQuad
			// 
			this.chkQuad.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkQuad.Location = new System.Drawing.Point(8, 32);
			this.chkQuad.Name = "chkQuad";
			this.chkQuad.Size = new System.Drawing.Size(400, 24);
			this.chkQuad.TabIndex = 4;
			this.chkQuad.Text = "&Quad mode (display four web cams)";
			// 
			// Settings
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(554, 448);
			this.Controls.Add(this.chkQuad);
			this.Controls.Add(this.lnkMore);
			this.Controls.Add(this.btnHelp);
			this.Controls.Add(this.lblCopy);
			this.Controls.Add(this.linkLabel1);
			this.Controls.Add(this.btnColor);
			this.Controls.Add(this.btnFont);
			this.Controls.Add(this.chkUpdate);
			this.Controls.Add(this.btnSave);
			this.Controls.Add(this.btnLoad);
			this.Controls.Add(this.btnRegister);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.chkDescription);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.cboAlternative);
			this.Controls.Add(this.chkAlternative);
			this.Controls.Add(this.txtRefresh);
			this.Controls.Add(this.txtChange);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.btnDelete);
			this.Controls.Add(this.btnEdit);
			this.Controls.Add(this.btnAdd);
			this.Controls.Add(this.lvwCams);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Settings";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Text = "Renterix WebCamSaver Settings";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Quad mode is offered only when at least four cams are listed; with three or fewer the
		/// box is unchecked and disabled. Each call reloads the check state from the saved setting,
		/// so a change made in the box since the last save is replaced.
		/// </summary>
		private void UpdateQuadMode ()
		{
			if(lvwCams.Items.Count >= 4)
			{
				this.chkQuad.Checked = userSettings.QuadMode;
				chkQuad.Enabled = true;
			}
			else 
			{
				this.chkQuad.Checked = false;
				chkQuad.Enabled = false;
			}
		}

		/// <summary>
		/// The control values are copied into the settings, each risky conversion with its own
		/// fallback, then saved before the dialog closes.
		/// </summary>
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// save the settings
			userSettings.DisplayDescription = this.chkDescription.Checked;
			userSettings.DisplayAlternative = this.chkAlternative.Checked;
			userSettings.AutoUpdate = chkUpdate.Checked;
			userSettings.QuadMode = chkQuad.Checked;

			try
			{
				// With nothing selected, SelectedItem is null and reading FullPath throws. The
				// catch then turns alternative display off and clears the path, whatever the check
				// box says.
				CboItem item = (CboItem) cboAlternative.SelectedItem;
				userSettings.AlternativePath = item.FullPath;
			}
			catch(Exception)
			{
				userSettings.DisplayAlternative = false;
				userSettings.AlternativePath = "";
			}

			try
			{
				// Text such as "abc", an empty box or a number too large for an int falls back to
				// 10; zero or negative values are kept as typed.
				userSettings.ChangeCamInterval = Convert.ToInt32 (this.txtChange.Text);
			}
			catch(Exception)
			{
				userSettings.ChangeCamInterval = 10;
			}

			try
			{
				// Parsed as a double with the current culture, so fractional seconds are allowed;
				// text that fails to parse gives 0.25.
				userSettings.RefreshScreenInterval = Convert.ToDouble (this.txtRefresh.Text);
			}
			catch(Exception)
			{
				userSettings.RefreshScreenInterval = 0.25;
			}

			userSettings.SaveUserSettings ();

			this.Close ();
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			this.Close ();
		}

		/// <summary>
		/// Rebuilds every row from CamList and tags each with its list position. The list view
		/// sorts by description, so row order differs from list order, which is why handlers use
		/// Tag rather than the row index.
		/// </summary>
		private void PopulateCamList ()
		{
			this.lvwCams.Items.Clear ();
			for(int i=0;i<userSettings.CamList.Count;i++)
			{
				WebCam cam = (WebCam) userSettings.CamList [i];

				ListViewItem lvi = new ListViewItem (cam.Description);
				lvi.SubItems.Add (cam.Url);
				lvi.Tag = i;
				
				this.lvwCams.Items.Add (lvi);

			}

			// The cam count may have changed, so quad mode availability is rechecked.
			UpdateQuadMode ();

		}

		/// <summary>
		/// The system directory is scanned for .scr files, and each is labelled with the
		/// description from its version resource. The saved path is reselected by case-sensitive
		/// string comparison. Any exception clears the combo box, leaving nothing selectable, so OK
		/// will switch alternative display off.
		/// </summary>
		private void PopulateScreenSaverList ()
		{
			try 
			{
				DirectoryInfo winDir = new DirectoryInfo(Environment.SystemDirectory);
				FileInfo[] scrs = winDir.GetFiles("*.scr");
				foreach(FileInfo scr in scrs)
				{
					FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(scr.FullName);
					CboItem item = new CboItem (scr.FullName, fvi.FileDescription);
					int index = cboAlternative.Items.Add (item);

					if(item.FullPath == userSettings.AlternativePath)
						this.cboAlternative.SelectedIndex = index;
				}
			} 
			catch (Exception) 
			{
				this.cboAlternative.Items.Clear ();
			}

		}

		/// <summary>
		/// MultiSelect is off, so the count is zero or one; Edit and Delete need a selected row.
		/// </summary>
		private void UpdateListButtons ()
		{
			if(1 == lvwCams.SelectedItems.Count)
			{
				btnEdit.Enabled = true;
				btnDelete.Enabled = true;
			}
			else
			{
				btnEdit.Enabled = false;
				btnDelete.Enabled = false;
			}
		}

		/// <summary>
		/// The dialog receives the new cam by reference, and false marks it as user created. Only
		/// on OK is it appended; Add returns its index at the end of the list, which keeps the
		/// existing Tags valid.
		/// </summary>
		private void btnAdd_Click(object sender, System.EventArgs e)
		{
			WebCam cam = new WebCam ();
			CamSettings camSettings = new CamSettings (false, ref cam);	// flag it as a user created cam
			if(DialogResult.OK == camSettings.ShowDialog (this))
			{
				int i = userSettings.CamList.Add (cam);
				ListViewItem lvi = new ListViewItem (cam.Description);
				lvi.SubItems.Add (cam.Url);
				lvi.Tag = i;
				this.lvwCams.Items.Add (lvi);
				UpdateQuadMode ();
			}

		}

		private void btnEdit_Click(object sender, System.EventArgs e)
		{
			if(1 == lvwCams.SelectedItems.Count)
			{
				// The Tag gives the cam's position in CamList. After OK, the row is removed and
				// re-added so the sorted view places it by its new description, keeping the same
				// index.
				int index = (int) lvwCams.SelectedItems [0].Tag;
				WebCam cam = (WebCam) userSettings.CamList [index];
				CamSettings camSettings = new CamSettings (true, ref cam);		// flag as edit
				if(DialogResult.OK == camSettings.ShowDialog (this))
				{
					// remove the listviewitem
					lvwCams.SelectedItems [0].Remove ();

					// make a new, updated listview item
					ListViewItem lvi = new ListViewItem (cam.Description);
					lvi.SubItems.Add (cam.Url);
					lvi.Tag = index;
					this.lvwCams.Items.Add (lvi);
				}
			}
		}

		/// <summary>
		/// RemoveAt shifts every later cam down by one, so the remaining rows' Tags go stale. For
		/// example, deleting index 1 of three moves the cam at 2 to 1. PopulateCamList rebuilds all
		/// rows with fresh indexes.
		/// </summary>
		private void btnDelete_Click(object sender, System.EventArgs e)
		{
			if(1 == lvwCams.SelectedItems.Count)
			{
				int index = (int) lvwCams.SelectedItems [0].Tag;
				lvwCams.SelectedItems [0].Remove ();
				userSettings.CamList.RemoveAt (index);
				PopulateCamList ();
			}
		}

		private void lvwCams_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			UpdateListButtons ();
		}

		/// <summary>
		/// A double click behaves like Edit, which does nothing when no row is selected.
		/// </summary>
		private void lvwCams_DoubleClick(object sender, System.EventArgs e)
		{
			btnEdit_Click(sender, e);
		}

		private void chkAlternative_CheckedChanged(object sender, System.EventArgs e)
		{
			if(true == chkAlternative.Checked)
				cboAlternative.Enabled = true;
			else
				cboAlternative.Enabled = false;
		}

		/// <summary>
		/// The chosen font is stored in the settings object as soon as the dialog returns OK, not
		/// when this form's OK is pressed.
		/// </summary>
		private void btnFont_Click(object sender, System.EventArgs e)
		{
			FontDialog dlg = new FontDialog ();
			dlg.ShowColor = false;
			dlg.ShowEffects = false;
			dlg.FontMustExist = true;
			dlg.Font = userSettings.TextFont;
			if(dlg.ShowDialog (this) == DialogResult.OK)
			{
				userSettings.TextFont = dlg.Font;
			}

		}

		private void btnColor_Click(object sender, System.EventArgs e)
		{
			ColorDialog dlg = new ColorDialog ();
			dlg.Color = userSettings.TextColor;
			dlg.AllowFullOpen = true;
			dlg.FullOpen = true;
			dlg.AnyColor = true;
			// SolidColorOnly limits the choice to solid colors, and FullOpen shows the custom
			// color section at once.
			dlg.SolidColorOnly = true;
			if(dlg.ShowDialog (this) == DialogResult.OK)
			{
				userSettings.TextColor = dlg.Color;
			}

		}

		/// <summary>
		/// The whole chosen file is read as text and passed to UpdateCamListFromXML, then the view
		/// is rebuilt from the updated CamList.
		/// </summary>
		private void btnLoad_Click(object sender, System.EventArgs e)
		{
			// import a list of cams from a user specified file
			OpenFileDialog openFileDialog1 = new OpenFileDialog();

			openFileDialog1.Filter = "Web Cam List files (*.wcl)|*.wcl|All files (*.*)|*.*" ;
			openFileDialog1.RestoreDirectory = true;

			openFileDialog1.CheckFileExists = true;
			openFileDialog1.CheckPathExists = true;

			if(DialogResult.OK == openFileDialog1.ShowDialog (this))
			{
				Cursor = Cursors.WaitCursor;
				Stream myStream;
				if((myStream = openFileDialog1.OpenFile())!=null)
				{
					StreamReader streamReader = new StreamReader (myStream);
					string contents = streamReader.ReadToEnd ();
					streamReader.Close ();

					userSettings.UpdateCamListFromXML (contents);
					PopulateCamList ();
				}
				Cursor = Cursors.Default;
			}

		}

		/// <summary>
		/// Writes a webcamlist root with one webcam element per cam in list order, with
		/// description, url, type and a fixed "user" mode attribute, encoded as UTF-8.
		/// </summary>
		private void btnSave_Click(object sender, System.EventArgs e)
		{
			// export a user specified list of cams to a file
			SaveFileDialog dlg = new SaveFileDialog ();
			dlg.Filter = "Web Cam List files (*.wcl)|*.wcl|All files (*.*)|*.*" ;
			dlg.RestoreDirectory = true;
			dlg.OverwritePrompt = true;

			if(DialogResult.OK == dlg.ShowDialog (this))
			{
				Cursor = Cursors.WaitCursor;
				Stream myStream;
				if((myStream = dlg.OpenFile())!=null)
				{
					UTF8Encoding utf8 = new UTF8Encoding ();
					XmlTextWriter xmlWriter = new XmlTextWriter (myStream, utf8);
					xmlWriter.Formatting = Formatting.Indented;

					xmlWriter.WriteStartDocument ();
					xmlWriter.WriteStartElement ("webcamlist");

					// iterate through the cams, writing each one to our xml file
					for(int i=0;i<userSettings.CamList.Count;i++)
					{
						WebCam cam = (WebCam) userSettings.CamList [i];
						// The enum is cast so that the type attribute holds its numeric value.
						int type = (int) cam.Type;

						xmlWriter.WriteStartElement ("webcam");
						xmlWriter.WriteAttributeString ("description", cam.Description);
						xmlWriter.WriteAttributeString ("url", cam.Url);
						xmlWriter.WriteAttributeString ("type", type.ToString ());

						// really, here we want to assume "user" because if cams came from a WCL file they'll
						// get written out again with "user".  But we don't lose anything by writing the mode attribute
						xmlWriter.WriteAttributeString ("mode", "user");
						xmlWriter.WriteEndElement ();
					}
					
	
					xmlWriter.WriteEndElement ();
					xmlWriter.WriteEndDocument ();
					xmlWriter.Close ();


					myStream.Close();
				}
				Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// The link's own text is handed to the shell, which opens it with the default handler.
		/// </summary>
		private void linkLabel1_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			System.Diagnostics.Process.Start (this.linkLabel1.Text);
		}

		private void btnHelp_Click(object sender, System.EventArgs e)
		{
			System.Diagnostics.Process.Start ("http://www.renterix.net/link/?link=7003");
		}

		private void btnRegister_Click(object sender, System.EventArgs e)
		{
			// The register button is hidden only if the dialog returns OK and the settings then
			// report the user as registered.
			Register dlg = new Register (ref userSettings);
			if(System.Windows.Forms.DialogResult.OK == dlg.ShowDialog (this))
			{

				if(userSettings.IsUserRegistered ())
				{
					// user has been registered, so hide the register button
					this.btnRegister.Visible = false;

				}
			}
		}

		/// <summary>
		/// Turn on and off the font and color buttons, depending 
		/// on whether the user wants text overlays on the screensaver.
		/// </summary>
		private void DoFontColorState ()
		{
			if(true == chkDescription.Checked)
			{
				this.btnFont.Enabled = true;
				this.btnColor.Enabled = true;
			}
			else 
			{
				this.btnFont.Enabled = false;
				this.btnColor.Enabled = false;
			}
		}
		
		private void chkDescription_CheckedChanged(object sender, System.EventArgs e)
		{
			DoFontColorState ();
		}

		private void lnkMore_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			System.Diagnostics.Process.Start ("http://www.renterix.net/link/?link=7005");
		}

		private void cboAlternative_SelectedIndexChanged(object sender, System.EventArgs e)
		{

		}

		/// <summary>
		/// Pressing D in the list, with or without modifier keys, asks for confirmation and then
		/// empties the whole CamList before rebuilding the view.
		/// </summary>
		private void lvwCams_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(e.KeyCode == Keys.D)
			{
				// delete all cams
				DialogResult dr = MessageBox.Show (this, "Do you want to remove all web cams?", "Renterix WebCamSaver", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
				if(dr == DialogResult.Yes)
				{
					userSettings.CamList.Clear ();
					PopulateCamList ();
				}
			}
			
		}

		/// <summary>
		/// Simple holder class for combobox items
		/// </summary>
		public class CboItem
		{
			private string fullPath;
			private string description;

			/// <summary>
			/// Ctor that takes the items fullpath (or alternative screensaver)
			/// and the description which is extracted by reading screensaver 
			/// resource data
			/// </summary>
			public CboItem (string fullPath, string description)
			{
				this.FullPath = fullPath;
				this.Description = description;
			}

			/// <summary>
			/// Return the fully qualified path for this alternative screen saver
			/// </summary>
			public String FullPath
			{
				set 
				{
					this.fullPath = value;
				}
				get 
				{
					return this.fullPath;
				}
			}

			/// <summary>
			/// Return the description of this alternative screen saver.
			/// This is read from the version resource inside the scr file.
			/// </summary>
			public String Description
			{
				set 
				{
					this.description = value;
				}
				get 
				{
					return this.description;
				}
			}

			/// <summary>
			/// Override ToString to return the description so that 
			/// the combobox looks nicer
			/// </summary>
			/// <returns></returns>
			public override string ToString()
			{
				// The combo box shows each item by calling ToString, so users see the description
				// while FullPath is used for matching and saving.
				return Description;
			}

		}
	}
}
