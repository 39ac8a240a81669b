/*
 * Modal dialog that edits the description and URL of one WebCam. The constructor keeps the
 * caller's cam and, in edit mode, copies its two fields into the text boxes. Only the OK button's
 * click handler writes the boxes back into that same cam. Cancel, Escape and closing the window
 * leave the cam as it was.
 */
namespace WebCamSaver
{
	using System;
	using System.Windows.Forms;

	/// <summary>
	/// Dialog that adds a web cam or edits one.
	/// </summary>
	public class CamSettings : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox txtDescription;
		private System.Windows.Forms.TextBox txtUrl;

		/// <summary>
		/// btnOK_Click writes the two boxes into this object, not into a copy made by the dialog.
		/// </summary>
		private WebCam cam;

		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Constructor: edit fills the boxes from the cam, else a new cam is added
		/// </summary>
		public CamSettings(bool edit, ref WebCam cam)
		{
			InitializeComponent();

			this.cam = cam;
			// In add mode the boxes stay empty and the cam's fields are never read.
			if(edit)
			{
				this.Text = "Edit Web Cam";
				this.txtDescription.Text = cam.Description;
				this.txtUrl.Text = cam.Url;
			}
			else
			{
				this.Text = "Add Web Cam";
			}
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
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.txtDescription = new System.Windows.Forms.TextBox();
			this.txtUrl = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnOK.Location = new System.Drawing.Point(392, 8);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 4;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnCancel.Location = new System.Drawing.Point(392, 40);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 5;
			this.btnCancel.Text = "Cancel";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(0, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(80, 20);
			this.label1.TabIndex = 0;
			this.label1.Text = "Description:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// txtDescription
			// 
			this.txtDescription.Location = new System.Drawing.Point(80, 8);
			this.txtDescription.Name = "txtDescription";
			this.txtDescription.Size = new System.Drawing.Size(304, 20);
			this.txtDescription.TabIndex = 1;
			this.txtDescription.Text = "";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(0, 40);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(80, 20);
			this.label2.TabIndex = 2;
			this.label2.Text = "URL:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// txtUrl
			// 
			this.txtUrl.Location = new System.Drawing.Point(80, 40);
			this.txtUrl.Name = "txtUrl";
			this.txtUrl.Size = new System.Drawing.Size(304, 20);
			this.txtUrl.TabIndex = 3;
			this.txtUrl.Text = "";
			// 
			// CamSettings
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(474, 72);
			this.Controls.Add(this.txtUrl);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.txtDescription);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CamSettings";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Web Cam";
			this.ResumeLayout(false);

		}
		#endregion

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// This also runs when Enter triggers OK as the AcceptButton. Empty boxes are stored as
			// empty strings, with no check.
			cam.Description = this.txtDescription.Text;
			cam.Url = this.txtUrl.Text;
		}
	}
}
