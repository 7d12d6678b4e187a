using System;
using System.Windows.Forms;

namespace TorlaTo.Tests
{
    /// <summary>
    /// Runs one job of Form1 in a process of its own, for jobs that end the process:
    /// TorlaTo.Tests.exe "channel line" method. Prints lblStatus and the text of each message box.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            Form1 form = Behind.NewForm();
            Behind.Board(args[0]);
            Behind.Boxes(() => Behind.Call(form, args[1]), text => Console.WriteLine(Behind.Get<Label>(form, "lblStatus").Text + "|" + text));
            Console.WriteLine("returned");
            return 0;
        }
    }
}
