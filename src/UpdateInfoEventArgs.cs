namespace telmeren.Updater
{
    using System;

    /// <summary>The result of one update check.</summary>
    public class UpdateInfoEventArgs : EventArgs
    {
        /// <summary>Gets or sets a value indicating whether the check failed; Exception then says why.</summary>
        public bool Error { get; set; }

        public Exception Exception { get; set; }

        /// <summary>Gets or sets the text shown to the user: the new build, or that there is none.</summary>
        public string Message { get; set; }
    }
}
