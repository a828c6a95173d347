namespace TypeStream;

/// <summary>
/// Must run before the first window exists, because SetCompatibleTextRenderingDefault throws once
/// one has been created.
/// </summary>
static class ApplicationConfiguration
{
    /// <summary>
    ///  Initializes the application configuration
    /// </summary>
    public static void Initialize()
    {
        // Enable visual styles of the OS
        Application.EnableVisualStyles();

        // Enables text rendering compatible with GDI
        Application.SetCompatibleTextRenderingDefault(false);

        //Set high DPI settings
#if NET
        Application.SetHighDpiMode(HighDpiMode.SystemAware);
#endif
    }
}
