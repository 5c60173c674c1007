/*
 * Declares an interface for message boxes and open and save file dialogs, plus enums for the
 * button result and the icon, so callers depend only on these types.
 */
namespace BelroLia.UI.Views.Services
{
    public enum MessageDialogResult
    {
        OK,
        Cancel,
        Yes,
        No,
    }

    public enum MessageIcon
    {
        Error,
        Exclamation,
        Information,
        Question,
        Stop,
        Warning
    }

    public interface IMessageDialogService
    {
        MessageDialogResult ShowAlertDialog(string text, string title, MessageIcon icon);
        MessageDialogResult ShowOkCancel(string text, string title, MessageIcon icon);
        /// <summary>
        /// The filter takes description|pattern pairs separated by pipes, and the default matches
        /// every file.
        /// </summary>
        string ShowOpenFile(string title, string filter = "All files (*.*)|*.*");
        MessageDialogResult ShowYesNoCancel(string text, string title, MessageIcon icon);
        MessageDialogResult ShowYesNoDialog(string text, string title, MessageIcon icon);
        MessageDialogResult ShowShutdown(string text, string title, MessageIcon icon);
        string ShowSaveFile(string title, string defaultExt, string filter = "All files (*.*)|*.*", string defaultFileName = "");
    }
}
