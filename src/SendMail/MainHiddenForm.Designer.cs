namespace SendMail
{
    [global::Microsoft.VisualBasic.CompilerServices.DesignerGenerated()]
    public partial class MainHiddenForm : global::System.Windows.Forms.Form
    {
        // Form overrides dispose to clean up the component list.
        [global::System.Diagnostics.DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && components is not null)
                {
                    components.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        // Required by the Windows Form Designer
        private global::System.ComponentModel.IContainer components;

        // NOTE: The following procedure is required by the Windows Form Designer
        // It can be modified using the Windows Form Designer.  
        // Do not modify it using the code editor.
        [global::System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            var resources = new global::System.ComponentModel.ComponentResourceManager(typeof(MainHiddenForm));
            SuspendLayout();
            AutoScaleDimensions = new global::System.Drawing.SizeF(6.0f, 13.0f);
            AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new global::System.Drawing.Size(121, 38);
            FormBorderStyle = global::System.Windows.Forms.FormBorderStyle.None;
            Icon = (global::System.Drawing.Icon)resources.GetObject("$this.Icon");
            Name = "MainHiddenForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = global::System.Windows.Forms.FormStartPosition.Manual;
            Text = "MainHiddenForm";
            WindowState = global::System.Windows.Forms.FormWindowState.Minimized;
            ResumeLayout(false);
        }
    }
}
