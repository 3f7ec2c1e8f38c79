// Stand-in for the ELLATRASoft POS program that the tray menu's "Start Software" starts: it says
// that it started and shows a small window titled after itself.
using System;
using System.Windows.Forms;

namespace ELLATRASoft
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Console.WriteLine("ELLATRASoft started");
            Application.Run(new Form { Text = "ELLATRASoft", Width = 300, Height = 120 });
        }
    }
}
