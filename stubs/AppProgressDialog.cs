// Stand-in for the maker's SDK (Obretor.Net.Tools.SDK.WinControls.GenericDialogs), which is not
// available here: a small progress window with the members that SendMail calls.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Obretor.Net.Tools.SDK.WinControls.GenericDialogs
{
	public class AppProgressDialog : Form
	{
		private readonly Label _CurrentActionLabel;
		private readonly Label _Line1Label;
		private readonly Label _Line2Label;
		private readonly Button _CloseDialogButton;

		public event EventHandler CloseDialogRequested;

		public AppProgressDialog(string title)
		{
			Text = title;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterScreen;
			ClientSize = new Size(380, 120);
			_CurrentActionLabel = AddLabel(10, new Font(Font, FontStyle.Bold));
			_Line1Label = AddLabel(40, Font);
			_Line2Label = AddLabel(62, Font);
			_CloseDialogButton = new Button { Text = "Chiudi", Location = new Point(290, 88), Visible = false };
			_CloseDialogButton.Click += (sender, e) => CloseDialogRequested?.Invoke(this, EventArgs.Empty);
			Controls.Add(_CloseDialogButton);
		}

		public bool CloseDialogButtonVisible
		{
			set { _CloseDialogButton.Visible = value; }
		}

		public void Show(IWin32Window owner, bool topMost, bool closeDialogButtonVisible)
		{
			TopMost = topMost;
			CloseDialogButtonVisible = closeDialogButtonVisible;
			Show(owner);
		}

		/// <summary>
		/// A null text leaves its line as it is.
		/// </summary>
		public void ReportProgress(string currentAction, string line1, string line2)
		{
			if (currentAction != null)
				_CurrentActionLabel.Text = currentAction;
			if (line1 != null)
				_Line1Label.Text = line1;
			if (line2 != null)
				_Line2Label.Text = line2;
		}

		/// <summary>
		/// The last value is the state icon of the maker's dialog, which this one does not draw.
		/// </summary>
		public void ReportProgress(string currentAction, string line1, string line2, int stateIcon)
		{
			ReportProgress(currentAction, line1, line2);
		}

		private Label AddLabel(int top, Font font)
		{
			var label = new Label { Location = new Point(12, top), Size = new Size(356, 20), Font = font };
			Controls.Add(label);
			return label;
		}
	}
}
