// Stands in for WPF's message box (PresentationFramework) where WPF is absent, as under Mono:
// the caption and the text go to standard error.
namespace System.Windows
{
    public static class MessageBox
    {
        /// <summary>
        /// Returns nothing here, unlike WPF, whose Show returns a MessageBoxResult.
        /// </summary>
        public static void Show(string messageBoxText, string caption)
        {
            Console.Error.WriteLine(caption);
            Console.Error.WriteLine(messageBoxText);
        }
    }
}
