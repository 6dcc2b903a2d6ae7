/*
 * Gives a static entry point that shows MessageBoxForm as a modal dialog and returns the result
 * the form recorded. Before showing it, an owner is chosen. It takes the given form if it is still
 * alive, otherwise the active form, otherwise the first open form. Disposed forms and other
 * message boxes are always skipped as owners. The chosen owner sets both the size limits and the
 * centring of the dialog.
 */
using System.Windows.Forms;

namespace telneno.SystemConfigApp
{
    /// <summary>
    /// Generic custom message box
    /// </summary>
    public static class CustomMessageBox
    {
        /// <summary>
        /// Shows a custom message box.
        /// </summary>
        /// <param name="sText">Message text.</param>
        /// <param name="sCaption">Caption text.</param>
        /// <param name="eButton">Buttons to display.</param>
        /// <param name="eIcon">Icon to display.</param>
        /// <returns>Button clicked by the user.</returns>
        public static System.Windows.Forms.DialogResult Show(string? sText, string? sCaption, MessageBoxButtons eButton, MessageBoxIcon eIcon)
        {
            // No owner is given, so ResolveOwner searches the active and open forms.
            return Show(null, sText, sCaption, eButton, eIcon);
        }

        /// <summary>
        /// Shows a custom message box.
        /// </summary>
        /// <param name="oOwner">Message box owner.</param>
        /// <param name="sText">Message text.</param>
        /// <param name="sCaption">Caption text.</param>
        /// <param name="eButton">Buttons to display.</param>
        /// <param name="eIcon">Icon to display.</param>
        /// <returns>Button clicked by the user.</returns>
        public static System.Windows.Forms.DialogResult Show(IWin32Window? oOwner, string? sText, string? sCaption, MessageBoxButtons eButton, MessageBoxIcon eIcon)
        {
            Form? oResolvedOwner = ResolveOwner(oOwner);

            // The using block disposes the form only after Result has been read.
            using (MessageBoxForm oForm = new MessageBoxForm(sText!, sCaption!, eButton, eIcon))
            {
                oForm.ShowDialog(oResolvedOwner);
                return oForm.Result;
            }
        }

        /// <summary>
        /// Resolves a valid message box owner.
        /// </summary>
        /// <param name="oOwner">Requested owner.</param>
        /// <returns>Usable owner window or null.</returns>
        private static Form? ResolveOwner(IWin32Window? oOwner)
        {
            // Only a live Form is taken directly; any other IWin32Window falls through to the
            // search.
            if (oOwner is Form oForm && !oForm.IsDisposed)
            {
                return oForm;
            }

            if (Form.ActiveForm is not null && IsUsableOwner(Form.ActiveForm))
            {
                return Form.ActiveForm;
            }

            // Takes the first usable form in the order they appear in OpenForms.
            foreach (Form oOpenForm in Application.OpenForms)
            {
                if (IsUsableOwner(oOpenForm))
                {
                    return oOpenForm;
                }
            }

            // A null owner makes the dialog fit and centre on its own screen's work area.
            return null;
        }

        /// <summary>
        /// Checks whether a form can be used as a message box owner.
        /// </summary>
        /// <param name="oForm">Form candidate.</param>
        /// <returns>True if the form can own dialogs; otherwise, false.</returns>
        private static bool IsUsableOwner(Form oForm)
        {
            return !oForm.IsDisposed && oForm is not MessageBoxForm;
        }
    }
}
