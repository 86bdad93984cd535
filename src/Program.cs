/*
 * Runs a CSimplePiano form, given "SimplePiano", as the application's main window.
 */
using System.Windows.Forms;

namespace SimplePiano
{
    static class Program
    {
        static void Main()
        {
            Application.Run(new CSimplePiano("SimplePiano"));
        }
    }
}
