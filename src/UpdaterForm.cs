/*
 * Shows an UpdaterInfoControl in a fixed-size window and hands it the updater passed to the
 * constructor.
 */
using System.Windows.Forms;

namespace telmeren.Updater
{
    /// <summary>
    /// Form wrapper for UpdaterInfoControl.
    /// </summary>
    public class UpdaterForm : Form
    {
        /// <summary>
        /// ctor to initialize form.
        /// </summary>
        public UpdaterForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ctor to initialize form with an updater.
        /// </summary>
        public UpdaterForm(AutoUpdater updater) : this()
        {
            // Runs after InitializeComponent through this(), so it replaces the null Updater set
            // there.
            _updaterControl.Updater = updater;
        }

        /// <summary>
        /// Dispose form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Managed members are released only when called with disposing true and _components is
            // set. Base cleanup runs in every case.
            if (disposing && (_components != null))
            {
                _components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this._updaterControl = new UpdaterInfoControl();
            SuspendLayout();

            _updaterControl.Font = new System.Drawing.Font(
               h.cf(-320494970),9.75F, 
               System.Drawing.FontStyle.Regular,
               System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            _updaterControl.Location = new System.Drawing.Point(12, 12);
            _updaterControl.Name = h.cf(-320494951);
            _updaterControl.Size = new System.Drawing.Size(492, 278);
            _updaterControl.TabIndex = 0;
            _updaterControl.Updater = null;
            _updaterControl.UpdaterInfo = null;

            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(517, 303);
            Controls.Add(this._updaterControl);
            Name = h.cf(-320494861);
            Text = h.cf(-320494861);
            ResumeLayout(false);
        }

        private System.ComponentModel.IContainer _components;
        private UpdaterInfoControl _updaterControl;
    }
}
