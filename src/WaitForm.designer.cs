using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace CyvaRia
{
	internal class WaitForm : Form
	{
		private ProgressBar progressBar;
		private Button cancelButton;
		private ProgressBarStyle nonAutoStyle;
		private Wait.CancelRequest cancelEvent;

		public WaitForm()
		{
			this.InitializeComponent();
			progressBar.Minimum = 0;
			progressBar.Maximum = 100;
			progressBar.Step = 1;
			nonAutoStyle = progressBar.Style;
		}

		public bool CancelEnabled
		{
			set
			{
				cancelButton.Enabled = value;
				if (cancelButton.Enabled)
				{
					cancelButton.Show();
				}
				else
				{
					cancelButton.Hide();
				}
			}
			get
			{
				return cancelButton.Enabled;
			}
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		// Required method for Designer support - do not modify 
		// the contents of this method with the code editor.
		private void InitializeComponent()
		{
			this.progressBar = new ProgressBar();
			this.cancelButton = new Button();
			this.SuspendLayout();
			// 
			// progressBar
			// 
			this.progressBar.Cursor = Cursors.WaitCursor;
			this.progressBar.Location = new Point(24, 24);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new Size(240, 23);
			this.progressBar.Step = 1;
			this.progressBar.TabIndex = 0;
			// 
			// cancelButton
			// 
			this.cancelButton.Cursor = Cursors.Hand;
			this.cancelButton.FlatStyle = FlatStyle.System;
			this.cancelButton.Location = new Point(107, 64);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new Size(75, 23);
			this.cancelButton.TabIndex = 1;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.Click += new EventHandler(cancelButton_Click);
			// 
			// WaitForm
			// 
			this.AutoScaleBaseSize = new Size(5, 13);
			this.ClientSize = new Size(288, 96);
			this.ControlBox = false;
			this.Controls.Add(cancelButton);
			this.Controls.Add(this.progressBar);
			this.Cursor = Cursors.WaitCursor;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.Name = "WaitForm";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = SizeGripStyle.Hide;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Please wait...";
			this.ResumeLayout(false);
		}

		public bool IsSteppingUp
		{
			get
			{
				return progressBar.Step > 0;
			}
			set
			{
				progressBar.Step = (value ? 1 : -1) * Math.Abs(progressBar.Step);
			}
		}

		public int Min
		{
			set
			{
				progressBar.Minimum = value;
			}
			get
			{
				return progressBar.Minimum;
			}
		}

		public int Max
		{
			set
			{
				progressBar.Maximum = value;
			}
			get
			{
				return progressBar.Maximum;
			}
		}

		public int Step
		{
			set
			{
				progressBar.Step = value;
			}
			get
			{
				return progressBar.Step;
			}
		}

		public int Inc()
		{
			progressBar.PerformStep();
			return progressBar.Value;
		}

		public void Auto(bool start)
		{
			if (start)
			{
				nonAutoStyle = progressBar.Style;
				progressBar.Style = ProgressBarStyle.Marquee;
			}
			else
			{
				progressBar.Style = nonAutoStyle;
			}
		}

		public void Reset()
		{
			progressBar.Value = progressBar.Minimum;
		}

		//Events
		public event Wait.CancelRequest CancelEvent
		{
			add
			{
				cancelEvent += value;
			}
			remove
			{
				cancelEvent -= value;
			}
		}

		//Cancel button event handler
		private void cancelButton_Click(object sender, EventArgs e)
		{
			if (cancelEvent != null)
			{
				cancelEvent();
			}
		}
	}
}
