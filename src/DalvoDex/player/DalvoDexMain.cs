using System;
using System.Windows.Forms;

namespace DalvoDex.player
{
    static class DalvoDexMain
    {
        [STAThread]
        static void Main()
        {
        }
    }
}
