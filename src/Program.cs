using System;
using System.Windows.Forms;
using ZENNEVEL.util;

namespace ZENNEVEL
{
    static class Program
    {
        /// <summary>
        /// The first argument is the brand id (0-3, default 0); a second argument "freecard" turns
        /// on the free card.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length > 0)
                BrandUtil.brandId = int.Parse(args[0]);
            if (args.Length > 1)
                BrandUtil.freeCard = args[1] == "freecard";
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Under Mono the form may already load, and close, while it is built.
            frmPreferences form = new frmPreferences();
            if (!form.IsDisposed)
                Application.Run(form);
        }
    }
}
