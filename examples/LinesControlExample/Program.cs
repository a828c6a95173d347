using DorraBex;

namespace LinesControlExample
{
    /// <summary>
    /// Exemple : une fenêtre qui accueille un LinesControl ; AutoScroll laisse atteindre les zones
    /// quand le contrôle grandit.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            var form = new Form { Text = "LinesControl", ClientSize = new Size(900, 600), AutoScroll = true };
            form.Controls.Add(new LinesControl());
            Application.Run(form);
        }
    }
}
