/*
 * Starts the Windows Forms app with visual styles on and runs AdjustorRZMainForm until it closes.
 */
using System;
using System.Windows.Forms;


namespace AdjustorRZ
{
    static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new AdjustorRZMainForm());
        }
    }
}
