namespace TypeStream
{
    /// <summary>
    /// Configuration runs before any window is created, so the text-rendering default can still be
    /// set.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        ///  The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // To customize application configuration such as set high DPI settings or default font,
            // see https://aka.ms/applicationconfiguration.
            ApplicationConfiguration.Initialize();
            // Blocks on the message loop until the main window closes.
            Application.Run(new Form1());
        }
    }
}
