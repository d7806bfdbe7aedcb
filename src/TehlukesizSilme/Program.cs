/*
 * Entry point: runs MainForm through Ky.Run on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace ObleRio.TehlukesizSilme
{
    static class Program
    {
        [STAThread]
        static void Main() { Ky.Run(() => new MainForm()); }
    }
}
