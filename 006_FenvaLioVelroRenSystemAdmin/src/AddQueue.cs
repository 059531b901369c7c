/*
 * A dialog that collects a queue name, an email address and four status pictures: online, back in
 * 5, out for lunch and away. The constructor decodes the incoming byte arrays into image fields.
 * The modify buttons replace those images through a file picker, and SyncView recomputes which
 * buttons are enabled after every change. When the default-images box is still checked as Add is
 * clicked, pictures embedded in the assembly overwrite the fields. Callers then read the results
 * through the internal properties, which encode each image back to bytes.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;
using System.IO;


namespace FenvaLio.VelroRen.SystemAdmin
{
	/// <summary>
	/// Dialog for adding or editing a queue.
	/// </summary>
	public class AddQueue : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelQueueName;
		private System.Windows.Forms.Label labelQueueEmailAddress;
		private System.Windows.Forms.TextBox textBoxQueueName;
		private System.Windows.Forms.TextBox textBoxQueueEmailAddress;
		private System.Windows.Forms.Label labelOutForLunchImage;
		private System.Windows.Forms.Label labelAwayImage;
		private System.Windows.Forms.Label labelOnlineImage;
		private System.Windows.Forms.Label labelBackIn5Image;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Button buttonAdd;
		private System.Windows.Forms.Button buttonImageOnlineModify;
		private System.Windows.Forms.Button buttonImageOnlineView;
		private System.Windows.Forms.Button buttonImageBackIn5View;
		private System.Windows.Forms.Button buttonImageBackIn5Modify;
		private System.Windows.Forms.Button buttonImageOutToLunchView;
		private System.Windows.Forms.Button buttonImageOutForLunchModify;
		private System.Windows.Forms.Button buttonImageAwayModify;
		private System.Windows.Forms.Button buttonImageAwayView;
		private System.Windows.Forms.GroupBox groupBox;
		private int _siteID;
		/// <summary>
		/// Decoded pictures for the four states; null means no picture is set, and SyncView relies
		/// on that to enable the matching View button.
		/// </summary>
		private System.Drawing.Image _ImageOnline;
		private System.Drawing.Image _ImageAway;
		private System.Drawing.Image _ImageBackIn5;
		private System.Drawing.Image _ImageOutForLunch;
		private System.Windows.Forms.CheckBox checkBoxUseDefaultImages;


		/// <summary>
		/// Add mode: empty texts, no pictures, and the designer-checked default box stays on, so
		/// the Add button waits only for a name and an email address.
		/// </summary>
		public AddQueue(int siteID) : this(siteID, "", "", null, null, null, null, false)
		{}


		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;


		public AddQueue(int siteID, string queueName, string emailAddress, Byte[] onlineImage,
			Byte[] backIn5Image, Byte[] outForLunchImage, Byte[] awayImage, bool editQueue)
		{
			// Must run first, because every following step reads or writes controls created here.
			InitializeComponent();
			
			_siteID = siteID;

			textBoxQueueName.Text = queueName;
			textBoxQueueEmailAddress.Text = emailAddress;

			// A null array becomes a null field, so a queue edited without stored pictures starts
			// with its View buttons disabled.
			_ImageOnline      = BytesToImage(onlineImage);
			_ImageBackIn5     = BytesToImage(backIn5Image);
			_ImageOutForLunch = BytesToImage(outForLunchImage);
			_ImageAway        = BytesToImage(awayImage);

			if(editQueue)
			{
				// Changing Checked raises CheckedChanged, whose handler enables the four modify
				// buttons and re-syncs, letting the existing pictures be viewed or replaced.
				this.checkBoxUseDefaultImages.Checked = false;
				Text = "Edit queue";
				buttonAdd.Text = "&Save";
			}

			// Sets the initial button state, for example Add stays disabled until both text boxes
			// hold text.
			SyncView();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}


		/// <summary>
		/// Gets the queue name provided by the user.
		/// </summary>
		internal string QueueName
		{
			get { return textBoxQueueName.Text; }
		}

		/// <summary>
		/// Gets the email address provided by the user.
		/// </summary>
		internal string QueueEmailAddress
		{
			get { return textBoxQueueEmailAddress.Text; }
		}

		/// <summary>
		/// Gets the online state image as a byte array.
		/// </summary>
		internal Byte[] ImageOnline
		{
			// Each read encodes the current picture again and returns a new array.
			get { return ImageToBytes(_ImageOnline); }
		}

		/// <summary>
		/// Gets the out for lunch state image as a byte array.
		/// </summary>
		internal Byte[] ImageOutForLunch
		{
			get { return ImageToBytes(_ImageOutForLunch); }
		}

		/// <summary>
		/// Gets the back in 5 state image as a byte array.
		/// </summary>
		internal Byte[] ImageBackIn5
		{
			get { return ImageToBytes(_ImageBackIn5); }
		}

		/// <summary>
		/// Gets the away state image as a byte array.
		/// </summary>
		internal Byte[] ImageAway
		{
			get { return ImageToBytes(_ImageAway); }
		}


		/// <summary>
		/// Utility method to Save an image to a byte array.
		/// </summary>
		private Byte[] ImageToBytes(System.Drawing.Image image)
		{
			MemoryStream imageStream = new MemoryStream();

			// Saving in the picture's own RawFormat keeps a GIF, JPEG or PNG in the format it was
			// loaded in instead of converting it.
			image.Save(imageStream, image.RawFormat);
			return imageStream.ToArray();
		}


		/// <summary>
		/// Utility method to Load an image from a byte array.
		/// </summary>
		private System.Drawing.Image BytesToImage(Byte[] image)
		{
			System.Drawing.Image imageReturn = null;
			if (image != null)
				imageReturn = System.Drawing.Image.FromStream(new System.IO.MemoryStream(image));
			return imageReturn;
		}


		/// <summary>
		/// Handles the TextChanged event.
		/// </summary>
		private void TextChangedHandler(object sender, System.EventArgs args)
		{
			SyncView();
		}


		/// <summary>
		/// Updates the enabled state of the view and add buttons.
		/// </summary>
		private void SyncView()
		{
			// A View button is usable only when its picture exists and custom pictures are in use.
			if (_ImageOnline != null && checkBoxUseDefaultImages.Checked == false)
				this.buttonImageOnlineView.Enabled      = true;
			else
				this.buttonImageOnlineView.Enabled      = false;

			if (_ImageBackIn5 != null && checkBoxUseDefaultImages.Checked == false)
				this.buttonImageBackIn5View.Enabled     = true;
			else
				this.buttonImageBackIn5View.Enabled     = false;

			if (_ImageOutForLunch != null && checkBoxUseDefaultImages.Checked == false)
				this.buttonImageOutToLunchView.Enabled  = true;
			else
				this.buttonImageOutToLunchView.Enabled  = false;

			if (_ImageAway != null && checkBoxUseDefaultImages.Checked == false)
				this.buttonImageAwayView.Enabled        = true;
			else
				this.buttonImageAwayView.Enabled        = false;

			// Add needs both texts non-empty and either the default box checked or all four View
			// buttons enabled, that is, all four pictures present; with defaults off and only
			// three pictures chosen, Add stays disabled.
			if (0 < textBoxQueueName.Text.Length &&
				0 < textBoxQueueEmailAddress.Text.Length &&
				(checkBoxUseDefaultImages.Checked || (this.buttonImageOnlineView.Enabled &&
					this.buttonImageBackIn5View.Enabled &&
					this.buttonImageOutToLunchView.Enabled &&
					this.buttonImageAwayView.Enabled))
				)
			{
				buttonAdd.Enabled = true;
				return;
			}
			buttonAdd.Enabled = false;
		}

		/// <summary>
		/// Builds and places the controls; both text boxes report every change to SyncView, and the
		/// Add and modify buttons start disabled while the default box starts checked.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AddQueue));
			this.labelQueueName = new System.Windows.Forms.Label();
			this.labelQueueEmailAddress = new System.Windows.Forms.Label();
			this.textBoxQueueName = new System.Windows.Forms.TextBox();
			this.textBoxQueueEmailAddress = new System.Windows.Forms.TextBox();
			this.labelOnlineImage = new System.Windows.Forms.Label();
			this.labelBackIn5Image = new System.Windows.Forms.Label();
			this.labelOutForLunchImage = new System.Windows.Forms.Label();
			this.labelAwayImage = new System.Windows.Forms.Label();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonAdd = new System.Windows.Forms.Button();
			this.buttonImageOnlineModify = new System.Windows.Forms.Button();
			this.buttonImageOnlineView = new System.Windows.Forms.Button();
			this.buttonImageBackIn5View = new System.Windows.Forms.Button();
			this.buttonImageBackIn5Modify = new System.Windows.Forms.Button();
			this.buttonImageOutToLunchView = new System.Windows.Forms.Button();
			this.buttonImageOutForLunchModify = new System.Windows.Forms.Button();
			this.buttonImageAwayModify = new System.Windows.Forms.Button();
			this.buttonImageAwayView = new System.Windows.Forms.Button();
			this.groupBox = new System.Windows.Forms.GroupBox();
			this.checkBoxUseDefaultImages = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// labelQueueName
			// 
			this.labelQueueName.Location = new System.Drawing.Point(8, 8);
			this.labelQueueName.Name = "labelQueueName";
			this.labelQueueName.Size = new System.Drawing.Size(120, 23);
			this.labelQueueName.TabIndex = 0;
			this.labelQueueName.Text = "Queue name:";
			// 
			// labelQueueEmailAddress
			// 
			this.labelQueueEmailAddress.Location = new System.Drawing.Point(8, 32);
			this.labelQueueEmailAddress.Name = "labelQueueEmailAddress";
			this.labelQueueEmailAddress.Size = new System.Drawing.Size(120, 23);
			this.labelQueueEmailAddress.TabIndex = 2;
			this.labelQueueEmailAddress.Text = "Queue email address:";
			// 
			// textBoxQueueName
			// 
			this.textBoxQueueName.Location = new System.Drawing.Point(136, 8);
			this.textBoxQueueName.Name = "textBoxQueueName";
			this.textBoxQueueName.Size = new System.Drawing.Size(200, 20);
			this.textBoxQueueName.TabIndex = 1;
			this.textBoxQueueName.Text = "";
			this.textBoxQueueName.TextChanged += new EventHandler(TextChangedHandler);
			// 
			// textBoxQueueEmailAddress
			// 
			this.textBoxQueueEmailAddress.Location = new System.Drawing.Point(136, 32);
			this.textBoxQueueEmailAddress.Name = "textBoxQueueEmailAddress";
			this.textBoxQueueEmailAddress.Size = new System.Drawing.Size(200, 20);
			this.textBoxQueueEmailAddress.TabIndex = 3;
			this.textBoxQueueEmailAddress.Text = "";
			this.textBoxQueueEmailAddress.TextChanged += new EventHandler(TextChangedHandler);
			// 
			// labelOnlineImage
			// 
			this.labelOnlineImage.Location = new System.Drawing.Point(16, 80);
			this.labelOnlineImage.Name = "labelOnlineImage";
			this.labelOnlineImage.Size = new System.Drawing.Size(192, 23);
			this.labelOnlineImage.TabIndex = 5;
			this.labelOnlineImage.Text = "Online";
			// 
			// labelBackIn5Image
			// 
			this.labelBackIn5Image.Location = new System.Drawing.Point(16, 112);
			this.labelBackIn5Image.Name = "labelBackIn5Image";
			this.labelBackIn5Image.Size = new System.Drawing.Size(192, 23);
			this.labelBackIn5Image.TabIndex = 8;
			this.labelBackIn5Image.Text = "Back in 5";
			// 
			// labelOutForLunchImage
			// 
			this.labelOutForLunchImage.Location = new System.Drawing.Point(16, 144);
			this.labelOutForLunchImage.Name = "labelOutForLunchImage";
			this.labelOutForLunchImage.Size = new System.Drawing.Size(192, 23);
			this.labelOutForLunchImage.TabIndex = 11;
			this.labelOutForLunchImage.Text = "Out for lunch";
			// 
			// labelAwayImage
			// 
			this.labelAwayImage.Location = new System.Drawing.Point(16, 176);
			this.labelAwayImage.Name = "labelAwayImage";
			this.labelAwayImage.Size = new System.Drawing.Size(192, 23);
			this.labelAwayImage.TabIndex = 14;
			this.labelAwayImage.Text = "Away";
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(296, 224);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.TabIndex = 18;
			this.buttonCancel.Text = "&Cancel";
			// 
			// buttonAdd
			// 
			this.buttonAdd.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonAdd.Enabled = false;
			this.buttonAdd.Location = new System.Drawing.Point(216, 224);
			this.buttonAdd.Name = "buttonAdd";
			this.buttonAdd.TabIndex = 17;
			this.buttonAdd.Text = "&Add";
			this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
			// 
			// buttonImageOnlineModify
			// 
			this.buttonImageOnlineModify.Enabled = false;
			this.buttonImageOnlineModify.Location = new System.Drawing.Point(296, 80);
			this.buttonImageOnlineModify.Name = "buttonImageOnlineModify";
			this.buttonImageOnlineModify.TabIndex = 7;
			this.buttonImageOnlineModify.Text = "Add";
			this.buttonImageOnlineModify.Click += new System.EventHandler(this.buttonImageOnlineModify_Click);
			// 
			// buttonImageOnlineView
			// 
			this.buttonImageOnlineView.Enabled = false;
			this.buttonImageOnlineView.Location = new System.Drawing.Point(216, 80);
			this.buttonImageOnlineView.Name = "buttonImageOnlineView";
			this.buttonImageOnlineView.TabIndex = 6;
			this.buttonImageOnlineView.Text = "View";
			this.buttonImageOnlineView.Click += new System.EventHandler(this.buttonImageOnlineView_Click);
			// 
			// buttonImageBackIn5View
			// 
			this.buttonImageBackIn5View.Enabled = false;
			this.buttonImageBackIn5View.Location = new System.Drawing.Point(216, 112);
			this.buttonImageBackIn5View.Name = "buttonImageBackIn5View";
			this.buttonImageBackIn5View.TabIndex = 9;
			this.buttonImageBackIn5View.Text = "View";
			this.buttonImageBackIn5View.Click += new System.EventHandler(this.buttonImageBackIn5View_Click);
			// 
			// buttonImageBackIn5Modify
			// 
			this.buttonImageBackIn5Modify.Enabled = false;
			this.buttonImageBackIn5Modify.Location = new System.Drawing.Point(296, 112);
			this.buttonImageBackIn5Modify.Name = "buttonImageBackIn5Modify";
			this.buttonImageBackIn5Modify.TabIndex = 10;
			this.buttonImageBackIn5Modify.Text = "Add";
			this.buttonImageBackIn5Modify.Click += new System.EventHandler(this.buttonImageBackIn5Modify_Click);
			// 
			// buttonImageOutToLunchView
			// 
			this.buttonImageOutToLunchView.Enabled = false;
			this.buttonImageOutToLunchView.Location = new System.Drawing.Point(216, 144);
			this.buttonImageOutToLunchView.Name = "buttonImageOutToLunchView";
			this.buttonImageOutToLunchView.TabIndex = 12;
			this.buttonImageOutToLunchView.Text = "View";
			this.buttonImageOutToLunchView.Click += new System.EventHandler(this.buttonImageOutToLunchView_Click);
			// 
			// buttonImageOutForLunchModify
			// 
			this.buttonImageOutForLunchModify.Enabled = false;
			this.buttonImageOutForLunchModify.Location = new System.Drawing.Point(296, 144);
			this.buttonImageOutForLunchModify.Name = "buttonImageOutForLunchModify";
			this.buttonImageOutForLunchModify.TabIndex = 13;
			this.buttonImageOutForLunchModify.Text = "Add";
			this.buttonImageOutForLunchModify.Click += new System.EventHandler(this.buttonImageOutForLunchModify_Click);
			// 
			// buttonImageAwayModify
			// 
			this.buttonImageAwayModify.Enabled = false;
			this.buttonImageAwayModify.Location = new System.Drawing.Point(296, 176);
			this.buttonImageAwayModify.Name = "buttonImageAwayModify";
			this.buttonImageAwayModify.TabIndex = 16;
			this.buttonImageAwayModify.Text = "Add";
			this.buttonImageAwayModify.Click += new System.EventHandler(this.buttonImageAwayModify_Click);
			// 
			// buttonImageAwayView
			// 
			this.buttonImageAwayView.Enabled = false;
			this.buttonImageAwayView.Location = new System.Drawing.Point(216, 176);
			this.buttonImageAwayView.Name = "buttonImageAwayView";
			this.buttonImageAwayView.TabIndex = 15;
			this.buttonImageAwayView.Text = "View";
			this.buttonImageAwayView.Click += new System.EventHandler(this.buttonImageAwayView_Click);
			// 
			// groupBox
			// 
			this.groupBox.Location = new System.Drawing.Point(8, 56);
			this.groupBox.Name = "groupBox";
			this.groupBox.Size = new System.Drawing.Size(376, 152);
			this.groupBox.TabIndex = 19;
			this.groupBox.TabStop = false;
			// 
			// checkBoxUseDefaultImages
			// 
			this.checkBoxUseDefaultImages.Checked = true;
			this.checkBoxUseDefaultImages.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxUseDefaultImages.Location = new System.Drawing.Point(16, 48);
			this.checkBoxUseDefaultImages.Name = "checkBoxUseDefaultImages";
			this.checkBoxUseDefaultImages.Size = new System.Drawing.Size(128, 24);
			this.checkBoxUseDefaultImages.TabIndex = 4;
			this.checkBoxUseDefaultImages.Text = "Use Default Images";
			this.checkBoxUseDefaultImages.CheckedChanged += new System.EventHandler(this.checkBoxUseDefaultImages_CheckedChanged);
			// 
			// AddQueue
			// 
			this.AcceptButton = this.buttonAdd;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(386, 255);
			this.Controls.Add(this.textBoxQueueEmailAddress);
			this.Controls.Add(this.checkBoxUseDefaultImages);
			this.Controls.Add(this.buttonImageAwayView);
			this.Controls.Add(this.buttonImageAwayModify);
			this.Controls.Add(this.buttonImageOutForLunchModify);
			this.Controls.Add(this.buttonImageOutToLunchView);
			this.Controls.Add(this.buttonImageBackIn5Modify);
			this.Controls.Add(this.buttonImageBackIn5View);
			this.Controls.Add(this.buttonImageOnlineView);
			this.Controls.Add(this.buttonImageOnlineModify);
			this.Controls.Add(this.buttonAdd);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.labelAwayImage);
			this.Controls.Add(this.labelOutForLunchImage);
			this.Controls.Add(this.labelBackIn5Image);
			this.Controls.Add(this.labelOnlineImage);
			this.Controls.Add(this.textBoxQueueName);
			this.Controls.Add(this.labelQueueEmailAddress);
			this.Controls.Add(this.labelQueueName);
			this.Controls.Add(this.groupBox);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "AddQueue";
			this.Text = "Add Queue";
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Returns null when the user cancels, when the file is not a GIF, JPEG or PNG, or when it
		/// cannot be decoded at all.
		/// </summary>
		private System.Drawing.Image AquireImageFromUser()
		{
			System.Drawing.Image imageUser = null;
			OpenFileDialog dlgOpenFile = new OpenFileDialog();
			dlgOpenFile.Filter = "Image files (*.gif; *.jpg; *.png)|*.gif;*.jpg;*.png";

			if (dlgOpenFile.ShowDialog() == DialogResult.OK)
			{
				System.IO.FileStream stream = null;
				try
				{
					stream = (System.IO.FileStream)dlgOpenFile.OpenFile();
					System.Drawing.Image image = System.Drawing.Image.FromStream(stream);
					// The file filter only limits what the picker shows, so the decoded format
					// GUID is checked against the three allowed formats.
					if (System.Drawing.Imaging.ImageFormat.Gif.Guid != image.RawFormat.Guid &&
						System.Drawing.Imaging.ImageFormat.Jpeg.Guid != image.RawFormat.Guid &&
						System.Drawing.Imaging.ImageFormat.Png.Guid != image.RawFormat.Guid)
					{
						MessageBox.Show("Selected image must be a JPEG, GIF, or PNG. Please select another file.",
							"Invalid image type", MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
					else
						imageUser = image;
				}
				catch (System.ArgumentException)
				{
					MessageBox.Show("Invalid image file must be a JPEG, GIF, or PNG.",
						"Invalid image type", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			return imageUser;
		}


		/// <summary>
		/// Displays the given image in a modal dialog.
		/// </summary>
		/// <param name="image">The image to display.</param>
		private void DisplayImage(System.Drawing.Image image)
		{
			Form imageForm = new Form();
			PictureBox pictureBox = new PictureBox();
			pictureBox.Image = image;
			pictureBox.SizeMode = PictureBoxSizeMode.AutoSize;
			// The AutoSize picture box takes the image's size, and the form adds room for borders
			// and caption; a 32 by 32 picture gives a 40 by 56 form.
			imageForm.Size = new Size(pictureBox.Size.Width + 8, pictureBox.Size.Height + 24);
			imageForm.Controls.Add(pictureBox);
			imageForm.MaximizeBox = false;
			imageForm.MinimizeBox = false;
			imageForm.FormBorderStyle = FormBorderStyle.FixedSingle;
			imageForm.StartPosition = FormStartPosition.CenterParent;

			// Modal, so the queue dialog is blocked until the picture window is closed.
			imageForm.ShowDialog();
		}


		private void buttonImageOnlineModify_Click(object sender, System.EventArgs e)
		{
			// Cancelling or picking a rejected file returns null, and the previous picture is
			// then kept.
			System.Drawing.Image image = AquireImageFromUser();
			if (image != null)
				_ImageOnline = image;
			SyncView();
		}


		private void buttonImageBackIn5Modify_Click(object sender, System.EventArgs e)
		{
			// Same pattern as the online handler, applied to the back in 5 slot.
			System.Drawing.Image image = AquireImageFromUser();
			if (image != null)
				_ImageBackIn5 = image;
			SyncView();
		}


		private void buttonImageOutForLunchModify_Click(object sender, System.EventArgs e)
		{
			System.Drawing.Image image = AquireImageFromUser();
			if (image != null)
				_ImageOutForLunch = image;
			SyncView();
		}


		private void buttonImageAwayModify_Click(object sender, System.EventArgs e)
		{
			System.Drawing.Image image = AquireImageFromUser();
			if (image != null)
				_ImageAway = image;
			SyncView();
		}


		private void buttonImageOnlineView_Click(object sender, System.EventArgs e)
		{
			// The View buttons are enabled only when their picture is non-null, so a real image is
			// shown.
			DisplayImage(_ImageOnline);
		}


		private void buttonImageBackIn5View_Click(object sender, System.EventArgs e)
		{
			DisplayImage(_ImageBackIn5);
		}


		private void buttonImageOutToLunchView_Click(object sender, System.EventArgs e)
		{
			DisplayImage(_ImageOutForLunch);
		}


		private void buttonImageAwayView_Click(object sender, System.EventArgs e)
		{
			DisplayImage(_ImageAway);
		}

		private void checkBoxUseDefaultImages_CheckedChanged(object sender, System.EventArgs e)
		{
			// Checked means defaults are used, so the pickers are disabled; unchecking re-enables
			// them, and SyncView then updates View and Add.
			if(checkBoxUseDefaultImages.Checked == true)
			{
				buttonImageOnlineModify.Enabled = false;
				buttonImageBackIn5Modify.Enabled = false;
				buttonImageOutForLunchModify.Enabled = false;
				buttonImageAwayModify.Enabled = false;
			}
			else
			{
				buttonImageOnlineModify.Enabled = true;
				buttonImageBackIn5Modify.Enabled = true;
				buttonImageOutForLunchModify.Enabled = true;
				buttonImageAwayModify.Enabled = true;
			}
			SyncView();
		}

		private void buttonAdd_Click(object sender, System.EventArgs e)
		{
			// The Add button carries DialogResult.OK, so the dialog closes after this handler;
			// loading defaults here replaces every picture before the caller reads the properties.
			if(checkBoxUseDefaultImages.Checked==true)
			{
				LoadDefaultImages();
			
			}
		}

		private void LoadDefaultImages()
		{
			// Each lookup returns null when no embedded resource name ends with the given file
			// name.
			_ImageOnline = GetImageEmbeddedImage("ImageOnline.gif");
			_ImageAway = GetImageEmbeddedImage("ImageAway.gif");
			_ImageBackIn5 = GetImageEmbeddedImage("ImageBackIn5.gif");
			_ImageOutForLunch = GetImageEmbeddedImage("ImageOutToLunch.gif");
		}

		public Image GetImageEmbeddedImage(string FileName)
		{
			Image embeddedImage = null;
			// Both sides are lowercased, so the suffix match ignores case; a resource named with
			// any namespace prefix ending in imageaway.gif matches ImageAway.gif.
			FileName = FileName.ToLower();
			Assembly assembly = GetType().Assembly;
			Stream imageStream;
			foreach (string sRes in assembly.GetManifestResourceNames())
			{
				if (sRes.ToLower().EndsWith(FileName))
				{
					imageStream = assembly.GetManifestResourceStream(sRes);
					embeddedImage = Image.FromStream(imageStream);
					// The first matching resource wins, and the rest are not examined.
					break;
				}
			}
			return embeddedImage;
		}
	}
}
