using System.Windows;
namespace PCAudioMixer
{
    public class PCMessageBox
    {
        /// <summary>
        /// Shows the message in a modal message box.
        /// </summary>
        public static void ShowPCMessage(string message)
        {
            MessageBox.Show(message);
        }
    }
}
