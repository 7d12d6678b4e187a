using System;
using System.Windows.Forms;

namespace TorlaTo.Tests
{
    /// <summary>
    /// Runs one job of Form1 in a process of its own, for jobs that end the program:
    /// TorlaTo.Tests.exe "channel line" method. A menu handler (…_Click) runs in the window's own message
    /// loop (Application.Run), once the window is shown. Prints lblStatus with the text of each message box,
    /// then, if the job returns, the tray icon's and kftimer's state.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // UTF-8 output keeps the Chinese status and box text intact for the parent test that
            // reads this process's stdout.
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            Form1 form = Behind.NewForm();
            Behind.Board(args[0]);
            Action job = () => Behind.Call(form, args[1]);
            // Handlers named …_Click are raised from Shown, so they run inside Application.Run's
            // loop; any other job is called directly.
            if (args[1].EndsWith("_Click"))
            {
                form.Shown += (s, e) => Behind.Call(form, args[1], null, EventArgs.Empty);
                job = () => Application.Run(form);
            }
            // Each box prints as "status|box text", e.g. "USB断开|设备连接断开…".
            Behind.Boxes(job, text => Console.WriteLine(Behind.Get<Label>(form, "lblStatus").Text + "|" + text));
            // Reached only if the job returns, so a job that ends the program leaves "returned"
            // out of the output.
            Console.WriteLine("returned " + Behind.Get<NotifyIcon>(form, "notifyIcon1").Visible + " " + Behind.Get<System.Timers.Timer>(form, "kftimer").Enabled);
            return 0;
        }
    }
}
