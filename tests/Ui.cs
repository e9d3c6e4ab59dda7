using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

// Runs Windows Forms code on one UI thread (under the Xvfb display of build.sh), reaches a form's
// private members, answers the message boxes that the code shows, and reads a program's window.
static class Ui
{
    static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

    static Ui()
    {
        Thread thread = new Thread(() => { foreach (Action a in queue.GetConsumingEnumerable()) a(); }) { IsBackground = true };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
    }

    public static T Run<T>(Func<T> f)
    {
        T result = default(T);
        ExceptionDispatchInfo error = null;
        using (ManualResetEventSlim done = new ManualResetEventSlim())
        {
            queue.Add(() => { try { result = f(); } catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); } done.Set(); });
            done.Wait();
        }
        error?.Throw();
        return result;
    }

    public static void Run(Action a)
    {
        Run(() => { a(); return 0; });
    }

    // Runs the action (on the UI thread) and closes each message box that it shows; returns "caption: text" of each.
    public static List<string> Answer(Action act)
    {
        List<string> shown = new List<string>();
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
        timer.Tick += (s, e) =>
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
            {
                shown.Add(f.Text + ": " + f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
                f.Close();
            }
        };
        timer.Start();
        try { act(); }
        finally { timer.Dispose(); }
        return shown;
    }

    public static T Get<T>(object o, string name)
    {
        return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(o);
    }

    public static void Call(object o, string name, params object[] args)
    {
        o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).Invoke(o, args);
    }

    // The name and width of the first window of a program started with these arguments (xdotool).
    public static string[] WindowOf(string exe, string arguments)
    {
        using (StandIn program = new StandIn("mono", exe + " " + arguments))
        {
            string id = Xdotool("search --sync --onlyvisible --maxdepth 1 --name .").Split('\n')[0];   // top-level: Mono names child windows too
            return new[] { Xdotool("getwindowname " + id), Xdotool("getwindowgeometry " + id) };
        }
    }

    // Waits for the window with this name and sends it the key.
    public static void Key(string window, string key)
    {
        string id = Xdotool("search --sync --onlyvisible --name \"" + window + "\"").Split('\n')[0];
        Xdotool("windowfocus --sync " + id);
        Xdotool("key " + key);
    }

    // Waits for the window with this name and clicks it.
    public static void Click(string window)
    {
        string id = Xdotool("search --sync --onlyvisible --name \"" + window + "\"").Split('\n')[0];
        Xdotool("mousemove --sync --window " + id + " 5 5 click 1");
    }

    // Shows the control's form and clicks with the mouse into the middle of the area (the control's own
    // coordinates); the UI thread then handles the click as the program's message loop would. Returns the
    // message boxes that the click shows, as Answer does.
    public static List<string> ClickIn(Control control, Func<System.Drawing.Rectangle> area)
    {
        System.Drawing.Point point = Run(() =>
        {
            control.FindForm().Show();
            HandleEvents();
            System.Drawing.Rectangle r = area();
            return control.PointToScreen(new System.Drawing.Point(r.X + r.Width / 2, r.Y + r.Height / 2));
        });
        ClickAt(point.X, point.Y, 1, 1);
        return Run(() => Answer(HandleEvents));
    }

    static void HandleEvents()
    {
        for (int i = 0; i < 50; i++)
        {
            Application.DoEvents();
            Thread.Sleep(10);
        }
    }

    // A system tray (trayer) at the top left of the screen, where a program's NotifyIcon then shows.
    public static StandIn Tray()
    {
        StandIn tray = new StandIn("trayer", "--edge top --align left --widthtype pixel --width 200 --height 32");
        Thread.Sleep(1000);
        return tray;
    }

    // Double-clicks the icon in the tray (an icon has no name to be found by).
    public static void DoubleClickTrayIcon()
    {
        ClickAt(12, 12, 1, 2);
    }

    // Chooses the first entry of the tray icon's menu.
    public static void TrayMenuFirstEntry()
    {
        ClickAt(12, 12, 3, 1);
        ClickAt(70, 24, 1, 1);
    }

    static void ClickAt(int x, int y, int button, int repeat)
    {
        Xdotool("mousemove --sync " + x + " " + y + " click --repeat " + repeat + " --delay 80 " + button);
        Thread.Sleep(1000);
    }

    static string Xdotool(string arguments)
    {
        Process p = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false, RedirectStandardOutput = true });
        if (!p.WaitForExit(60000))
            p.Kill();                                                  // a window that never came: the test fails instead of waiting forever
        return p.StandardOutput.ReadToEnd().Trim();
    }
}
