using System;
using System.Windows.Forms;

namespace PrintService
{
    static class Program
    {
        /// <summary>
        /// Logging is configured from the program's config file before the window opens.
        /// </summary>
        [STAThread]
        static void Main()
        {
            log4net.Config.XmlConfigurator.Configure();
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }
    }
}
