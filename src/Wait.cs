using System.Windows.Forms;

namespace CyvaRia
{
	/// <summary>
	/// A progress dialog with an optional Cancel button, shown while the caller's loop runs on
	/// the dialog's thread.
	/// </summary>
	public class Wait
	{
		public delegate void CancelRequest();

		private readonly WaitForm form = new WaitForm();

		public void Show()
		{
			form.Show();
		}

		public void Close()
		{
			form.Close();
		}

		public bool CancelEnabled
		{
			set { form.CancelEnabled = value; }
			get { return form.CancelEnabled; }
		}

		public bool IsSteppingUp
		{
			get { return form.IsSteppingUp; }
			set { form.IsSteppingUp = value; }
		}

		public int Min
		{
			set { form.Min = value; }
			get { return form.Min; }
		}

		public int Max
		{
			set { form.Max = value; }
			get { return form.Max; }
		}

		public int Step
		{
			set { form.Step = value; }
			get { return form.Step; }
		}

		/// <summary>
		/// Steps the bar, then lets the dialog repaint and take a click on Cancel.
		/// </summary>
		public int Inc()
		{
			int value = form.Inc();
			Application.DoEvents();
			return value;
		}

		public void Auto(bool start)
		{
			form.Auto(start);
		}

		public void Reset()
		{
			form.Reset();
		}

		public event CancelRequest CancelEvent
		{
			add { form.CancelEvent += value; }
			remove { form.CancelEvent -= value; }
		}
	}
}
