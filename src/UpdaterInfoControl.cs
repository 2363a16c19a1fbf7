/*
 * A WinForms panel that shows the shared AutoUpdater.Settings object and writes user edits
 * straight back to it. The constructor fills the interval list, subscribes to the updater's
 * detection and check-finished events, then renders once. While UpdateValues copies updater state
 * into the controls, it raises formLoading so the change handlers skip writing those values back.
 * Buttons set flags on the updater before awaiting StartAt, and Save persists the settings.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace telmeren.Updater
{
	public class UpdaterInfoControl : UserControl
	{
		/// <summary>The updater whose settings the panel shows and edits.</summary>
		public AutoUpdater Updater { get; set; }
		public UpdaterInfo UpdaterInfo { get; set; }
		/// <summary>
		/// True only while UpdateValues sets controls; each checkbox and interval handler returns
		/// early while it is set.
		/// </summary>
		private bool formLoading = false;
		public UpdaterInfoControl()
		{
			InitializeComponent();
			// Inside a designer host, the panel skips binding to the updater singleton and
			// subscribing to its events.
			if (System.ComponentModel.LicenseManager.UsageMode != System.ComponentModel.LicenseUsageMode.Designtime)
			{
				// Add combobox items
				ComboIntervals.Items.AddRange(Enum.GetNames(typeof(UpdateIntervals)));

				// Get settings from singleton
				Updater = AutoUpdater.Settings;

				// Subscribe to future updates
				Updater.NewUpdateDetected += UpdateValues;
				// Check results arrive through this event; Dispose removes both subscriptions.
				Updater.UpdateCheckFinished += CheckSuccesLabelUpdate;

				// Do initial rendering
				UpdateValues();
			}
		}

		/// <summary>
		/// An error replaces any earlier text with the exception message in red; success shows the
		/// event message in black.
		/// </summary>
		private void CheckSuccesLabelUpdate(object sender, UpdateInfoEventArgs e)
		{
			if (e.Error)
			{
				labelCheckMessage.Text = "";
				labelCheckMessage.Text += "" + e.Exception.Message;
				labelCheckMessage.ForeColor = System.Drawing.Color.Red;
			}
			else
			{
				labelCheckMessage.Text = e.Message;
				labelCheckMessage.ForeColor = System.Drawing.Color.Black;
			}
		}

		/// <summary>
		/// Adapter with the event signature, so the parameterless refresh can subscribe to
		/// NewUpdateDetected.
		/// </summary>
		private void UpdateValues(object source, UpdateInfoEventArgs args)
		{
			UpdateValues();
		}
		private void UpdateValues()
		{
			this.formLoading = true;


			// Update Labels
			labelLastCheck.Text = "Last check successful: " + Updater.LastCheckSucces.ToString();
			labelSkipUpdate.Text = "Skip Update: " + ((Updater.SkipVersion == null || Updater.SkipVersion.ToString(false) == "0.0.0.0") ? "No" : Updater.SkipVersion.ToString(false));
			// Inverted on purpose: checked means automatic checks are enabled, so CheckDisabled is
			// false.
			checkDisableAutomaticCheck.Checked = !Updater.CheckDisabled;
			checkForBeta.Checked = Updater.CheckForBeta;
			checkForAlpha.Checked = Updater.CheckForAlpha;
			textBoxPackageName.Text = Updater.PackageName;

			// Update Controls
			ComboIntervals.Text = Updater.UpdateInterval.ToString();

			this.formLoading = false;
		}

		/// <summary>
		/// Enabling checks awaits a new check at once; disabling cancels a running one.
		/// </summary>
		private async void DisableAutomaticCheck_CheckChanged(object sender, EventArgs e)
		{
			if (formLoading)
			{
				return;
			}
			Updater.CheckDisabled = !checkDisableAutomaticCheck.Checked;
			if (!Updater.CheckDisabled)
			{
				await Updater.StartAt();// Enables a check when user activates it
			}
			else
			{
				Updater.CancelCheck();// Cancels a check when user disables it
			}

		}
		private void SetUpdateIntervall(object sender, EventArgs e)
		{
			if (formLoading)
			{
				return;
			}
			// This runs on SelectedIndexChanged, so Text is one of the enum names added in the
			// constructor and Parse maps it back.
			Updater.UpdateInterval = (UpdateIntervals)Enum.Parse(typeof(UpdateIntervals), ComboIntervals.Text);
		}

		private void BetaCheck_CheckChanged(object sender, EventArgs e)
		{
			if (formLoading)
			{
				return;
			}

			Updater.CheckForBeta = checkForBeta.Checked;
		}

		/// <summary>
		/// The rollback flag is set before StartAt so the run it starts sees it.
		/// </summary>
		private async void ResetSkipVersion(object sender, System.EventArgs e)
		{
			if (Updater != null)
			{
				Updater.RollbackLatestRelease = true;
				await Updater.StartAt();
			}

		}

		/// <summary>
		/// Save failures are shown in a message box instead of escaping the click handler.
		/// </summary>
		private void SaveSettings(object sender, EventArgs e)
		{
			try
			{
				AutoUpdater.SaveSettings();
			}
			catch (Exception exception)
			{
				MessageBox.Show("Error while saving settings: " + exception.Message);
			}
		}

		/// <summary>
		/// Blocks until the dialog closes; the popup grows to fit the panel and never shrinks.
		/// </summary>
		public static void ShowPopup(Form parent)
		{
			using Form popup = new();
			popup.AutoSize = true;
			popup.AutoSizeMode = AutoSizeMode.GrowOnly;

			// Each popup builds a new panel, which subscribes to the updater again until the
			// popup is disposed on return.
			UpdaterInfoControl control = new();
			control.Location = new Point(0, 0);
			popup.Controls.Add(control);

			popup.ShowDialog(parent);
		}

		/// <summary>
		/// The typed package name reaches the updater only here, just before a forced run.
		/// </summary>
		private async void TriggerUpdateProcess(object sender, EventArgs e)
		{
			if (Updater != null)
			{
				Updater.PackageName = textBoxPackageName.Text;
				Updater.ForceUpdate = true;
				await Updater.StartAt();
			}
		}

		private void AlphaCheck_CheckChanged(object sender, EventArgs e)
		{
			if (formLoading)
			{
				return;
			}

			Updater.CheckForAlpha = checkForAlpha.Checked;
		}

		#region DesignerPartJustForFormEditing
		private System.ComponentModel.IContainer components = null;
		private Label labelLastCheck;
		private Label labelSkipUpdate;
		private Label labelInterval;
		private ComboBox ComboIntervals;
		private Button buttonForceUpdate;
		private CheckBox checkDisableAutomaticCheck;
		private CheckBox checkForBeta;
		private Label labelCheckMessage;
		private Button buttonResetSkipVersion;
		private Button buttonSave;
		private CheckBox checkForAlpha;
		private Label labelPackageName;
		private TextBox textBoxPackageName;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			// Matches the constructor's design-time test, so only instances that subscribed remove
			// their handlers.
			if (disposing && System.ComponentModel.LicenseManager.UsageMode != System.ComponentModel.LicenseUsageMode.Designtime)
			{
				AutoUpdater.Settings.NewUpdateDetected -= UpdateValues;
				AutoUpdater.Settings.UpdateCheckFinished -= CheckSuccesLabelUpdate;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Creates, positions and wires the child controls; it must run before the constructor
		/// touches any of them.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UpdaterInfoControl));
			this.labelLastCheck = new Label();
			this.labelSkipUpdate = new Label();
			this.labelInterval = new Label();
			this.ComboIntervals = new ComboBox();
			this.buttonForceUpdate = new Button();
			this.checkDisableAutomaticCheck = new CheckBox();
			this.checkForBeta = new CheckBox();
			this.labelCheckMessage = new Label();
			this.buttonResetSkipVersion = new Button();
			this.buttonSave = new Button();
			this.checkForAlpha = new CheckBox();
			this.labelPackageName = new Label();
			this.textBoxPackageName = new TextBox();
			this.SuspendLayout();
			// 
			// labelLastCheck
			// 
			this.labelLastCheck.AutoSize = true;
			this.labelLastCheck.Location = new Point(9, 82);
			this.labelLastCheck.Name = "labelLastCheck";
			this.labelLastCheck.Size = new Size(79, 16);
			this.labelLastCheck.TabIndex = 8;
			this.labelLastCheck.Text = "Last check successful: ";
			// 
			// labelSkipUpdate
			// 
			this.labelSkipUpdate.AutoSize = true;
			this.labelSkipUpdate.Location = new Point(9, 144);
			this.labelSkipUpdate.Name = "labelSkipUpdate";
			this.labelSkipUpdate.Size = new Size(110, 16);
			this.labelSkipUpdate.TabIndex = 7;
			this.labelSkipUpdate.Text = "";
			// 
			// labelInterval
			// 
			this.labelInterval.AutoSize = true;
			this.labelInterval.Location = new Point(9, 55);
			this.labelInterval.Name = "labelInterval";
			this.labelInterval.Size = new Size(50, 16);
			this.labelInterval.TabIndex = 6;
			this.labelInterval.Text = "";
			// 
			// ComboIntervals
			// 
			this.ComboIntervals.FormattingEnabled = true;
			this.ComboIntervals.Location = new Point(66, 52);
			this.ComboIntervals.Name = "ComboIntervals";
			this.ComboIntervals.Size = new Size(145, 24);
			this.ComboIntervals.TabIndex = 5;
			this.ComboIntervals.SelectedIndexChanged += new EventHandler(this.SetUpdateIntervall);
			// 
			// buttonForceUpdate
			// 
			this.buttonForceUpdate.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.buttonForceUpdate.Location = new Point(303, 11);
			this.buttonForceUpdate.Name = "buttonForceUpdate";
			this.buttonForceUpdate.Size = new Size(178, 28);
			this.buttonForceUpdate.TabIndex = 8;
			this.buttonForceUpdate.Text = "";
			this.buttonForceUpdate.UseVisualStyleBackColor = true;
			this.buttonForceUpdate.Click += new EventHandler(this.TriggerUpdateProcess);
			// 
			// checkDisableAutomaticCheck
			// 
			this.checkDisableAutomaticCheck.AutoSize = true;
			this.checkDisableAutomaticCheck.Checked = true;
			this.checkDisableAutomaticCheck.CheckState = CheckState.Checked;
			this.checkDisableAutomaticCheck.Location = new Point(12, 11);
			this.checkDisableAutomaticCheck.Name = "checkDisableAutomaticCheck";
			this.checkDisableAutomaticCheck.Size = new Size(167, 20);
			this.checkDisableAutomaticCheck.TabIndex = 7;
			this.checkDisableAutomaticCheck.Text = "";
			this.checkDisableAutomaticCheck.UseVisualStyleBackColor = true;
			this.checkDisableAutomaticCheck.CheckedChanged += new EventHandler(this.DisableAutomaticCheck_CheckChanged);
			// 
			// checkForBeta
			// 
			this.checkForBeta.AutoSize = true;
			this.checkForBeta.Location = new Point(12, 31);
			this.checkForBeta.Name = "checkForBeta";
			this.checkForBeta.Size = new Size(100, 20);
			this.checkForBeta.TabIndex = 10;
			this.checkForBeta.Text = "";
			this.checkForBeta.UseVisualStyleBackColor = true;
			this.checkForBeta.CheckedChanged += new EventHandler(this.BetaCheck_CheckChanged);
			// 
			// labelCheckMessage
			// 
			this.labelCheckMessage.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.labelCheckMessage.Location = new Point(10, 160);
			this.labelCheckMessage.Name = "labelCheckMessage";
			this.labelCheckMessage.Size = new Size(472, 100);
			this.labelCheckMessage.TabIndex = 12;
			this.labelCheckMessage.Text = "";
			// 
			// buttonResetSkipVersion
			// 
			this.buttonResetSkipVersion.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.buttonResetSkipVersion.Location = new Point(303, 43);
			this.buttonResetSkipVersion.Name = "buttonResetSkipVersion";
			this.buttonResetSkipVersion.Size = new Size(178, 43);
			this.buttonResetSkipVersion.TabIndex = 13;
			this.buttonResetSkipVersion.Text = "";
			this.buttonResetSkipVersion.UseVisualStyleBackColor = true;
			this.buttonResetSkipVersion.Click += new EventHandler(this.ResetSkipVersion);
			// 
			// buttonSave
			// 
			this.buttonSave.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.buttonSave.Image = (Image)resources.GetObject("buttonSave.Image");
			this.buttonSave.Location = new Point(430, 215);
			this.buttonSave.Name = "buttonSave";
			this.buttonSave.Size = new Size(52, 45);
			this.buttonSave.TabIndex = 14;
			this.buttonSave.UseVisualStyleBackColor = true;
			this.buttonSave.Click += new EventHandler(this.SaveSettings);
			// 
			// checkForAlpha
			// 
			this.checkForAlpha.AutoSize = true;
			this.checkForAlpha.Location = new Point(118, 31);
			this.checkForAlpha.Name = "checkForAlpha";
			this.checkForAlpha.Size = new Size(107, 20);
			this.checkForAlpha.TabIndex = 15;
			this.checkForAlpha.Text = "";
			this.checkForAlpha.UseVisualStyleBackColor = true;
			this.checkForAlpha.CheckedChanged += new EventHandler(this.AlphaCheck_CheckChanged);
			// 
			// labelPackageName
			// 
			this.labelPackageName.AutoSize = true;
			this.labelPackageName.Location = new Point(9, 109);
			this.labelPackageName.Name = "labelPackageName";
			this.labelPackageName.Size = new Size(108, 16);
			this.labelPackageName.TabIndex = 16;
			this.labelPackageName.Text = "";
			// 
			// textBoxPackageName
			// 
			this.textBoxPackageName.BorderStyle = BorderStyle.FixedSingle;
			this.textBoxPackageName.Location = new Point(125, 106);
			this.textBoxPackageName.Name = "textBoxPackageName";
			this.textBoxPackageName.Size = new Size(247, 22);
			this.textBoxPackageName.TabIndex = 17;
			// 
			// UpdaterInfoControl
			// 
			this.AutoScaleMode = AutoScaleMode.None;
			this.Controls.Add(this.textBoxPackageName);
			this.Controls.Add(this.labelPackageName);
			this.Controls.Add(this.checkForAlpha);
			this.Controls.Add(this.buttonSave);
			this.Controls.Add(this.buttonResetSkipVersion);
			this.Controls.Add(this.labelCheckMessage);
			this.Controls.Add(this.checkForBeta);
			this.Controls.Add(this.labelSkipUpdate);
			this.Controls.Add(this.labelLastCheck);
			this.Controls.Add(this.buttonForceUpdate);
			this.Controls.Add(this.labelInterval);
			this.Controls.Add(this.ComboIntervals);
			this.Controls.Add(this.checkDisableAutomaticCheck);
			this.Font = new Font("", 9.75f, FontStyle.Regular, GraphicsUnit.Point);
			this.MinimumSize = new Size(492, 273);
			this.Name = "UpdaterInfoControl";
			this.Size = new Size(492, 273);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
