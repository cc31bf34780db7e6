using System;

namespace TransferUtility
{
    /// <summary>
    /// Implemented by the progress view so the transfer can report progress, show errors and check
    /// for cancel without knowing the UI.
    /// </summary>
    public interface IProgressingFormHandler
    {
        /// <summary>
        /// Set the display text for the progressing label (user can use this method to do localization also).
        /// </summary>
        /// <param name="libName"></param>
        /// <param name="current"></param>
        /// <param name="total"></param>
        void SetLibraryLabelText(string libName, int current, int total);

        /// <summary>
        /// Set the display text for the progressing label (user can use this method to do localization also).
        /// </summary>
        /// <param name="famName"></param>
        /// <param name="current"></param>
        /// <param name="total"></param>
        void SetFamilyLabelText(string famName, int current, int total);

        /// <summary>
        /// Set the display text for the progressing label (user can use this method to do localization also).
        /// </summary>
        /// <param name="libName"></param>
        /// <param name="current"></param>
        /// <param name="total"></param>
        void SetPostProcessLibLabelText(string libName, int current, int total);

        /// <summary>
        /// Set the display text for the progressing label (user can use this method to do localization also).
        /// </summary>
        /// <param name="famName"></param>
        /// <param name="current"></param>
        /// <param name="total"></param>
        void SetPostProcessFamilyLabelText(string famName, int current, int total);

        /// <summary>
        /// Initial the progress bar according to the number of families.
        /// </summary>
        /// <param name="families"></param>
        void InitProgressBar(int families);

        /// <summary>
        /// For calling to update the progress bar. After the progress bar is updated, this method should
        /// process the UI events in queue.
        /// </summary>
        void UpdateFamilyStep();

        /// <summary>
        /// For calling the progress bar when progressing Library Category.
        /// </summary>
        /// <param name="step"></param>
        void UpdateLibCatStep(int step);

        /// <summary>
        /// For display the exception in the dialog.
        /// </summary>
        /// <param name="ex"></param>
        string DisplayErrorDialog(TransferCommand.TransferState state, string libName, string entityName, Exception ex);

        /// <summary>
        /// For confirming if user want to stop progressing.
        /// </summary>
        /// <returns>True if yes, otherwise no.</returns>
        bool CancelConfirm();

        /// <summary>
        /// To check if the user has click the "Cancel" button
        /// </summary>
        bool Canceled { get; set; }

    }

}
