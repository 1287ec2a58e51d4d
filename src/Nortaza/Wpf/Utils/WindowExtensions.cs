/*
 * Extension methods on Window that show modal message boxes owned by that window, each with a
 * fixed set of buttons and icon. A further method shows every MessageBoxImage name in turn.
 */
using System.Windows;

namespace Nortaza.Wpf.Utils
{
    public static class WindowExtensions
    {
        /// <summary>
        /// Hand is the same enum value that the Error and Stop names carry, so this box shows the
        /// error icon.
        /// </summary>
        public static MessageBoxResult ShowErrorBox(this Window owner, string messageBoxText, string caption)
        {
            return MessageBox.Show(
                owner,
                messageBoxText,
                caption,
                MessageBoxButton.OK,
                MessageBoxImage.Hand,
                MessageBoxResult.OK);
        }

        /// <summary>
        /// Asterisk shares its value with Information, so this box shows the information icon.
        /// </summary>
        public static MessageBoxResult ShowInformationBox(this Window owner, string messageBoxText, string caption)
        {
            return MessageBox.Show(
                owner,
                messageBoxText,
                caption,
                MessageBoxButton.OK,
                MessageBoxImage.Asterisk,
                MessageBoxResult.OK);
        }

        /// <summary>
        /// Callers must handle Yes, No and Cancel; No is the default button, so pressing Enter
        /// right away answers No.
        /// </summary>
        public static MessageBoxResult ShowQuestionBox(this Window owner, string messageBoxText, string caption)
        {
            return MessageBox.Show(
                owner,
                messageBoxText,
                caption,
                MessageBoxButton.YesNoCancel,
                MessageBoxImage.Question,
                MessageBoxResult.No);
        }

        /// <summary>
        /// Shows nine boxes one after another, each blocking until it is dismissed. Error, Hand and
        /// Stop share one enum value, as do Asterisk and Information, and Exclamation and Warning.
        /// So only five distinct icons appear, and appending the enum to each label shows which
        /// name that shared value prints as.
        /// </summary>
        public static void TestMessageBoxImages(this Window owner)
        {
            const string caption = "MessageBoxImage test";

            MessageBox.Show(owner, "Asterisk /" + MessageBoxImage.Asterisk, caption, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
            MessageBox.Show(owner, "Error /" + MessageBoxImage.Hand, caption, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
            MessageBox.Show(owner, "Exclamation /" + MessageBoxImage.Exclamation, caption, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
            MessageBox.Show(owner, "Hand /" + MessageBoxImage.Hand, caption, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
            MessageBox.Show(owner, "Information /" + MessageBoxImage.Asterisk, caption, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
            MessageBox.Show(owner, "None /" + MessageBoxImage.None, caption, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK);
            MessageBox.Show(owner, "Question /" + MessageBoxImage.Question, caption, MessageBoxButton.OK, MessageBoxImage.Question, MessageBoxResult.OK);
            MessageBox.Show(owner, "Stop /" + MessageBoxImage.Hand, caption, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
            MessageBox.Show(owner, "Warning /" + MessageBoxImage.Exclamation, caption, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
        }
    }
}
