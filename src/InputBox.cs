/*
 * Shows a modal prompt for one line of text and reports whether it ended with OK, along with the
 * box's text. Show fills in the prompt, caption and default text, stores the delegate and waits in
 * ShowDialog. OK or Enter passes the text to the delegate, and setting Cancel keeps the dialog
 * open. Cancel or Escape closes it without calling the delegate.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace InputBoxSample
{
	/// <summary>
	/// Modal prompt for one line of text. OK hands the text to the validating handler first,
	/// and the dialog stays open with the handler's message while it cancels.
	/// </summary>
	public class InputBox : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblPrompt;
		private System.Windows.Forms.TextBox txtInput;
		private System.Windows.Forms.Label lblError;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private InputBoxValidatingHandler validator;

		public InputBox()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.lblPrompt = new System.Windows.Forms.Label();
			this.txtInput = new System.Windows.Forms.TextBox();
			this.lblError = new System.Windows.Forms.Label();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblPrompt
			// 
			this.lblPrompt.Location = new System.Drawing.Point(8, 8);
			this.lblPrompt.Name = "lblPrompt";
			this.lblPrompt.Size = new System.Drawing.Size(280, 16);
			// 
			// txtInput
			// 
			this.txtInput.Location = new System.Drawing.Point(8, 28);
			this.txtInput.Name = "txtInput";
			this.txtInput.Size = new System.Drawing.Size(280, 20);
			this.txtInput.TabIndex = 0;
			// 
			// lblError
			// 
			this.lblError.ForeColor = System.Drawing.Color.Red;
			this.lblError.Location = new System.Drawing.Point(8, 52);
			this.lblError.Name = "lblError";
			this.lblError.Size = new System.Drawing.Size(280, 16);
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(132, 72);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 1;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(213, 72);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "Cancel";
			// 
			// InputBox
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(296, 104);
			this.Controls.Add(this.lblPrompt);
			this.Controls.Add(this.txtInput);
			this.Controls.Add(this.lblError);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "InputBox";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
		}

		public static InputBoxResult Show(string prompt, string title, string defaultResponse, InputBoxValidatingHandler validator)
		{
			using (InputBox inputBox = new InputBox())
			{
				inputBox.lblPrompt.Text = prompt;
				inputBox.Text = title;
				inputBox.txtInput.Text = defaultResponse;
				inputBox.validator = validator;
				InputBoxResult result = new InputBoxResult();
				// ShowDialog returns once DialogResult is set. The controls can still be read
				// afterwards because the using block disposes the form only after the result is
				// built.
				result.OK = inputBox.ShowDialog() == DialogResult.OK;
				// The typed text is returned even when the dialog was cancelled, so callers must
				// check OK first.
				result.Text = inputBox.txtInput.Text;
				return result;
			}
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			InputBoxValidatingArgs args = new InputBoxValidatingArgs();
			args.Text = txtInput.Text;
			validator(this, args);
			if (args.Cancel)
			{
				// No DialogResult is set here, so the dialog stays open with the handler's message
				// shown in red under the box.
				lblError.Text = args.Message;
				txtInput.Focus();
			}
			else
			{
				this.DialogResult = DialogResult.OK;
			}
		}
	}

	public class InputBoxResult
	{
		public bool OK;
		public string Text;
	}

	public class InputBoxValidatingArgs : System.EventArgs
	{
		public string Text;
		public string Message;
		public bool Cancel;
	}

	public delegate void InputBoxValidatingHandler(object sender, InputBoxValidatingArgs e);
}
