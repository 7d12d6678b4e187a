using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using MySql.Data.MySqlClient;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TorlaTo.Tests
{
    /// <summary>
    /// Tests begin behind the licence: Form1 is built (its constructor only builds the window) and what the
    /// licensed part of mainpageload sets is set by reflection.
    /// </summary>
    public static class Behind
    {
        /// <summary>
        /// NewForm and Clean assign this to MyEnum.DBDB each time, because a test may point it
        /// elsewhere (ModemFaultTests uses port 1).
        /// </summary>
        public const string ConnectionString = "server=127.0.0.1;port=3306;database=RENROVELTalk;uid=RENROVEL;pwd=<db-password>;charset=utf8;";
        public static readonly Type Tools = typeof(Form1).Assembly.GetType("TorlaTo.ToolsForm");
        public static readonly string Dir = Path.Combine(Path.GetTempPath(), "torlato-tests");
        public static readonly string Top = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
        /// <summary>
        /// Every form built is kept here so that the next NewForm can stop its timers.
        /// </summary>
        static readonly List<Form1> Forms = new List<Form1>();

        /// <summary>
        /// The tests' working folder (log/, com10, the stand-ins' files), apart from the program's files.
        /// System.Web's runtime, which the program's URL encoding starts, puts a web configuration in place
        /// of the application's; in the test host's application domain that one does not find the test's
        /// App.config (the program's settings), so the application's is put back.
        /// </summary>
        public static readonly string Work = EnterWorkingFolder();

        static string EnterWorkingFolder()
        {
            Directory.CreateDirectory(Path.Combine(Dir, "work"));
            // Relative paths used by the tests (log/, inbox.txt, outbox.txt, com10) resolve
            // against this folder.
            Directory.SetCurrentDirectory(Path.Combine(Dir, "work"));
            // Order matters. The configuration system is read before the first URL encoding,
            // because that call replaces it.
            FieldInfo system = typeof(System.Configuration.ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
            object application = system.GetValue(null);
            // This encodes once here, so the replacement happens now and not partway through a
            // test after settings were read.
            System.Web.HttpUtility.UrlEncode("中");
            system.SetValue(null, application);
            return Directory.GetCurrentDirectory();
        }

        /// <summary>A 4-line licence on board model 10: channels 0 to 7 scanned, call_status numbered by GetStatusNo.</summary>
        public static Form1 NewForm(int lines = 4)
        {
            MyEnum.DBDB.ConnectionString = ConnectionString;
            // Timers of earlier forms are stopped so that their Elapsed handlers do not run
            // against a later test's rows or files.
            foreach (Form1 old in Forms)
            {
                // This finds only System.Timers.Timer fields declared on Form1 itself.
                foreach (FieldInfo timer in typeof(Form1).GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Where(f => f.FieldType == typeof(System.Timers.Timer)))
                {
                    ((System.Timers.Timer)timer.GetValue(old)).Stop();
                }
            }
            Form1 form = new Form1();
            Forms.Add(form);
            Set(form, "nLine", lines);
            // Up to 4 lines there are two channels per line, so 4 lines give 8 (channels 0 to 7).
            // From 5 lines up there is one channel per line, so 8 lines give 8.
            Set(form, "X1", lines < 5 ? lines * 2 : lines);
            Set(form, "X2", 1);
            Set(form, "Enterid", 1);
            Set(form, "vocPath", Folder("voc") + "/");
            return form;
        }

        /// <summary>
        /// The folder is deleted and made again, so whatever an earlier test left in it is gone.
        /// </summary>
        public static string Folder(string name)
        {
            string path = Path.Combine(Dir, name);
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>The board stand-in with these channels ("channel type state callerid" each).</summary>
        public static void Board(params string[] channels)
        {
            string dir = Path.Combine(Dir, "board");
            Directory.CreateDirectory(dir);
            // MaxCh is always the number of channel lines written just below.
            File.WriteAllText(Path.Combine(dir, "ShConfig.ini"), "[Board]\nSerialNo=1001\nModel=10\nMaxCh=" + channels.Length + "\n");
            File.WriteAllText(Path.Combine(dir, "ShChannels.txt"), string.Join("\n", channels) + "\n");
            // A board that fails to start stops the test here, not later at some channel call.
            Assert.Equal(0, Form1.SsmStartCti(Path.Combine(dir, "ShConfig.ini"), Path.Combine(dir, "ShIndex.ini")));
        }

        static FieldInfo Field(Type type, string name)
        {
            // The base types are walked because GetField never answers private fields declared on
            // a base class.
            for (; type != null; type = type.BaseType)
            {
                FieldInfo f = type.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
                if (f != null)
                {
                    return f;
                }
            }
            // This throws instead of answering null, so a renamed field fails with its name.
            throw new MissingFieldException(name);
        }

        public static void Set(object o, string name, object value) => Field(o.GetType(), name).SetValue(o, value);

        public static T Get<T>(object o, string name) => (T)Field(o.GetType(), name).GetValue(o);

        public static object Call(object o, string name, params object[] args) => Invoke(o.GetType(), o, name, args);

        public static object Static(Type type, string name, params object[] args) => Invoke(type, null, name, args);

        static object Invoke(Type type, object o, string name, object[] args)
        {
            // The method is picked by name and parameter count only. With overloads of equal count
            // the first found wins, and with no match First throws.
            MethodInfo m = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)
                .First(x => x.Name == name && x.GetParameters().Length == args.Length);
            try
            {
                return m.Invoke(o, args);
            }
            catch (TargetInvocationException e)
            {
                // Callers and asserts see the method's own exception rather than the reflection
                // wrapper.
                throw e.InnerException;
            }
        }

        /// <summary>Sets a field of one element of a channel array (ChState, Chbind, ChInfo).</summary>
        public static void SetCh(Form1 form, string array, int ch, string field, object value)
        {
            Array a = Get<Array>(form, array);
            object item = a.GetValue(ch);
            // For a value-type element GetValue answers a boxed copy. The changed copy must be
            // written back, or the change is lost.
            item.GetType().GetField(field).SetValue(item, value);
            a.SetValue(item, ch);
        }

        public static object Ch(Form1 form, string array, int ch, string field)
        {
            object item = Get<Array>(form, array).GetValue(ch);
            return item.GetType().GetField(field).GetValue(item);
        }

        public static int Sql(string sql, params MySqlParameter[] p) => MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, sql, p);

        public static DataTable Rows(string sql) => MyEnum.DBDB.ExecuteQuery(CommandType.Text, sql).Tables[0];

        public static string Gb(string column) => MyCode.iso8859_gb2312(column);

        public static void Clean(params string[] tables)
        {
            MyEnum.DBDB.ConnectionString = ConnectionString;
            foreach (string t in tables)
            {
                // This deletes every row, one statement per table, in the order given.
                Sql("delete from " + t);
            }
        }

        /// <summary>Runs the action; each message box it shows is closed and its text kept.</summary>
        public static List<string> Boxes(Action action, Action<string> onBox = null)
        {
            List<string> texts = new List<string>();
            // This is a Windows Forms timer. Its Tick runs on the UI thread inside the modal
            // message box's loop, which is why it can close the box that blocks the action.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // ToList comes first because closing a form changes OpenForms while it is being
                // enumerated.
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(x => x.GetType().Name == "MessageBoxForm").ToList())
                {
                    texts.Add((string)Field(f.GetType(), "msgbox_text").GetValue(f));
                    onBox?.Invoke(texts.Last());
                    f.Close();
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                // The timer is stopped even when the action throws, so that no later tick closes
                // another test's boxes.
                timer.Stop();
            }
            return texts;
        }

        /// <summary>Sets an appSetting of the test's App.config (a copy of the program's) for this run.</summary>
        public static void Setting(string key, string value)
        {
            System.Collections.Specialized.NameValueCollection settings = System.Web.Configuration.WebConfigurationManager.AppSettings;
            // AppSettings is read-only, so its flag is cleared to allow writing. The change is
            // held only in memory and lasts for the process, so callers set the value back.
            typeof(System.Collections.Specialized.NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(settings, false);
            settings[key] = value;
        }

        /// <summary>Runs a job in a process of its own (see Program) and answers what it printed.</summary>
        public static string Child(string args)
        {
            // CodeBase is a URI, so LocalPath turns it into a file path for mono.
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + new Uri(typeof(Program).Assembly.CodeBase).LocalPath + "\" " + args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8,
            };
            using (Process p = Process.Start(info))
            {
                // Output is read to the end before waiting, so a full output pipe cannot block the
                // child. The wait is capped at 60 seconds.
                string output = p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(60000));
                return output;
            }
        }

        public static string Log()
        {
            // The log is named ServerLog plus today's yyyyMMdd. Before any log is written this
            // answers "".
            string path = Path.Combine("log", "ServerLog" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
            return File.Exists(path) ? File.ReadAllText(path, Encoding.UTF8) : "";
        }
    }
}
