/*
 * Drives the deltaTimer forms through reflection to check the countdown, count-up and alarm
 * behaviour, the saved settings, the registry file, the dial and arrow keys, the sound file
 * browser and the About form's link. Each test gets a fresh temporary folder, and the registry
 * file is pointed inside it, so stored settings never leak from one test to the next. Private
 * fields and event handlers are reached by name through Field and Call. Timer handlers are invoked
 * by hand instead of waiting on real timers, so every step of a countdown runs at once and in a
 * fixed order.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using deltaTimer;
using Xunit;

// The registry file is named by an environment variable and the forms share one display, so the
// tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class DeltaTimerTests : IDisposable
{
    /// <summary>
    /// NonPublic is included because the controls, the timers and their handlers are private
    /// members of the forms.
    /// </summary>
    private const BindingFlags Members = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets its own random folder name.
    /// </summary>
    private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

    public DeltaTimerTests()
    {
        Directory.CreateDirectory(dir);
        // Setting this before any form is built makes every registry read and write in the test
        // use the empty file inside the test's own folder.
        Environment.SetEnvironmentVariable("COREDLL_REGISTRY", Path.Combine(dir, "registry"));
    }

    public void Dispose()
    {
        // Removes the folder recursively, taking the registry file and any files a test wrote with
        // it.
        Directory.Delete(dir, true);
    }

    private static T Field<T>(object o, string name)
    {
        return (T)o.GetType().GetField(name, Members).GetValue(o);
    }

    private static void Call(object o, string name, params object[] args)
    {
        o.GetType().GetMethod(name, Members).Invoke(o, args);
    }

    private static void Tick(DeltaTimer dt, string timer, int times)
    {
        // Each call runs the handler once, so times equals the number of elapsed intervals, for
        // example 2 ticks of tTick for a 2-second countdown.
        for (int i = 0; i < times; i++)
            Call(dt, timer + "_Tick", dt, EventArgs.Empty);
    }

    private static string Shown(DeltaTimer dt)
    {
        return Field<Label>(dt, "lClock").Text;
    }

    private static string Mode(DeltaTimer dt)
    {
        // The mode's name as text, so tests compare against "Idle", "CountingDown" and the like.
        return Field<object>(dt, "opMode").ToString();
    }

    /// <summary>
    /// A shown DeltaTimer with the settings applied, started with the given time on the dial.
    /// </summary>
    private static DeltaTimer Started(int seconds, Action<Config> settings)
    {
        DeltaTimer dt = new DeltaTimer();
        // The settings go onto the form's own Config instance before the form is shown; the time
        // is set and Go is clicked only after it is shown.
        settings(Field<Config>(dt, "config"));
        dt.Show();
        Field<Clock>(dt, "clock").setTime(seconds);
        Field<Button>(dt, "btnGo").PerformClick();
        return dt;
    }

    [Fact]
    public void StartShowsZeroAndIsIdle()
    {
        DeltaTimer dt = new DeltaTimer();
        Assert.Equal("00:00:00", Shown(dt));
        Assert.Equal("Idle", Mode(dt));
        Assert.Equal("Start", Field<Button>(dt, "btnGo").Text);
    }

    [Fact]
    public void SettingsWrittenOnCloseAreReadBack()
    {
        Config config = new Config();
        Field<TextBox>(config, "tbFile").Text = "/sounds/ring.wav";
        Field<NumericUpDown>(config, "udRepeatInterval").Value = 7;
        Field<NumericUpDown>(config, "udAlarmRepetitions").Value = 3;
        Field<CheckBox>(config, "cbAutoRestart").Checked = true;
        Field<CheckBox>(config, "cbExpandRange").Checked = true;
        config.Show();
        // Closing the settings form is what writes the values into the registry file that the next
        // Config reads.
        config.Close();

        Config read = new Config();
        Assert.Equal("/sounds/ring.wav", read.alarmFile);
        Assert.Equal(7, read.alarmInterval);
        Assert.Equal(3, read.alarmRepetitions);
        Assert.True(read.autoRestart);
        Assert.True(read.extendRange);

        DeltaTimer dt = new DeltaTimer();
        // The repeat interval of 7 is expected to come back as 7 × 1000 = 7000 ms on the alarm
        // timer.
        Assert.Equal(7000, Field<System.Windows.Forms.Timer>(dt, "tAlarm").Interval);
        Assert.True(Field<Clock>(dt, "clock").ExtendRange);
    }

    [Fact]
    public void RegistryKeepsValuesByType()
    {
        // The registry file starts empty, so the key does not exist until OpenCreate makes it.
        Assert.Null(RegistryKey.Open(RegistryKey.HKEY_CURRENT_USER, "Software\\deltaTimer"));
        RegistryKey reg = RegistryKey.OpenCreate(RegistryKey.HKEY_CURRENT_USER, "Software\\deltaTimer");
        reg.Set("number", 300);
        reg.Set("flag", true);
        reg.Set("text", "abc");

        reg = RegistryKey.Open(RegistryKey.HKEY_CURRENT_USER, "Software\\deltaTimer");
        int number = 0;
        bool flag = false;
        string text = null;
        byte low = 0;
        reg.Get("number", ref number);
        reg.Get("flag", ref flag);
        reg.Get("text", ref text);
        // Reading the int 300 into a byte is expected to keep only the low byte: 300 − 256 = 44.
        reg.Get("number", ref low);
        Assert.Equal(300, number);
        Assert.True(flag);
        Assert.Equal("abc", text);
        Assert.Equal(44, low);

        // A string stored the usual way, with its terminating null, reads without it.
        File.AppendAllText(Path.Combine(dir, "registry"), "80000001\tSoftware\\deltaTimer\tstored\t1\t6100620063000000\n");
        reg.Get("stored", ref text);
        Assert.Equal("abc", text);

        int missing = 5;
        int wrongType = 6;
        string notText = "kept";
        // A missing name, a value of another type, or a number read as a string each leave the
        // caller's variable as it was.
        reg.Get("missing", ref missing);
        reg.Get("text", ref wrongType);
        reg.Get("number", ref notText);
        Assert.Equal(5, missing);
        Assert.Equal(6, wrongType);
        Assert.Equal("kept", notText);
    }

    [Fact]
    public void DialFollowsTheMouse()
    {
        DeltaTimer dt = new DeltaTimer();
        PictureBox dial = Field<PictureBox>(dt, "pbClock");
        MethodInfo down = typeof(Control).GetMethod("OnMouseDown", Members);
        MethodInfo move = typeof(Control).GetMethod("OnMouseMove", Members);

        // A single press, with no move, already sets the dial; this point is expected to give
        // 00:15:00.
        down.Invoke(dial, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 140, 72, 0) });
        Assert.Equal("00:15:00", Shown(dt));

        // Over the top from 1:02 back to 0:58 with the 24-hour range.
        Clock clock = Field<Clock>(dt, "clock");
        clock.ExtendRange = true;
        // 3720 s = 62 min, shown as 1:02:00.
        clock.setTime(3720);
        down.Invoke(dial, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 84, 13, 0) });
        // Moving left across the top is expected to step back 4 minutes to 0:58 rather than wrap
        // around to the far end of the range.
        move.Invoke(dial, new object[] { new MouseEventArgs(MouseButtons.Left, 0, 60, 13, 0) });
        Assert.Equal("00:58:00", Shown(dt));
    }

    [Fact]
    public void CountdownSoundsTheAlarmThenReturnsToTheStartTime()
    {
        DeltaTimer dt = Started(2, config => config.alarmRepetitions = 2);
        Assert.Equal("CountingDown", Mode(dt));

        // Two ticks bring the 2-second countdown to zero, which starts the alarm and turns the
        // button into OK.
        Tick(dt, "tTick", 2);
        Assert.Equal("SoundingAlarm", Mode(dt));
        Assert.Equal("OK", Field<Button>(dt, "btnGo").Text);

        // Each alarm tick uses one repetition; after the second of 2 the timer goes idle and the
        // dial shows the starting time again.
        Tick(dt, "tAlarm", 1);
        Assert.Equal("SoundingAlarm", Mode(dt));
        Tick(dt, "tAlarm", 1);
        Assert.Equal("Idle", Mode(dt));
        Assert.Equal("00:00:02", Shown(dt));
    }

    [Fact]
    public void CountdownEndsByTheSettings()
    {
        // With no repetitions, reaching zero goes straight to Idle without sounding.
        DeltaTimer quiet = Started(2, config => config.alarmRepetitions = 0);
        Tick(quiet, "tTick", 2);
        Assert.Equal("Idle", Mode(quiet));

        // With auto-restart the countdown begins again from its 2 seconds instead of stopping.
        DeltaTimer again = Started(2, config => config.autoRestart = true);
        Tick(again, "tTick", 2);
        Assert.Equal("CountingDown", Mode(again));
        Assert.Equal("00:00:02", Shown(again));

        Tick(again, "tTick", 1);
        // Clicking during a countdown stops it and keeps the remaining 1 second on the dial.
        Field<Button>(again, "btnGo").PerformClick();
        Assert.Equal("Idle", Mode(again));
        Assert.Equal("00:00:01", Shown(again));
    }

    [Fact]
    public void CountsUpFromZero()
    {
        DeltaTimer dt = Started(0, config => { });
        Assert.Equal("CountingUp", Mode(dt));
        Tick(dt, "tTick", 3);
        Assert.Equal("00:00:03", Shown(dt));
        Field<Button>(dt, "btnGo").PerformClick();
        Assert.Equal("Idle", Mode(dt));
        Assert.Equal("00:00:03", Shown(dt));
    }

    [Fact]
    public void ArrowKeysSetTheDialOnlyWhileIdle()
    {
        DeltaTimer dt = new DeltaTimer();
        dt.Show();
        Button go = Field<Button>(dt, "btnGo");
        Action<Keys> press = key =>
        {
            // A key-down message for the Go button, routed through PreProcessMessage the way a
            // real key press is handled before the button sees it.
            Message m = Message.Create(go.Handle, 0x100, (IntPtr)(int)key, IntPtr.Zero);
            go.PreProcessMessage(ref m);
        };

        press(Keys.Up);
        press(Keys.Up);
        press(Keys.Right);
        // Two Up presses and one Right press are expected to give 00:02:01.
        Assert.Equal("00:02:01", Shown(dt));

        go.PerformClick();
        // Once started, the arrow keys no longer change the dial.
        press(Keys.Up);
        Assert.Equal("00:02:01", Shown(dt));
    }

    [Fact]
    public void FileBrowserListsFoldersAndWaves()
    {
        Directory.CreateDirectory(Path.Combine(dir, "sub"));
        File.WriteAllText(Path.Combine(dir, "sub", "ring.wav"), "");
        File.WriteAllText(Path.Combine(dir, "notes.txt"), "");

        FileBrowser root = new FileBrowser("/", "*.wav");
        // At the root folder the first entry is not "..", since there is no parent to go up to.
        Assert.NotEqual("..", Field<ListView>(root, "lvBrowser").Items[0].Text);

        FileBrowser fb = new FileBrowser(dir, "*.wav");
        fb.Show();
        ListView list = Field<ListView>(fb, "lvBrowser");
        // Only folders and files matching *.wav are listed, so notes.txt is left out.
        Assert.Equal(new[] { "..", "sub" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));

        // Selecting a folder opens it and lists its contents; selecting a file, as on the next
        // selection, makes it the chosen file name.
        list.Items[1].Selected = true;
        Assert.Equal(new[] { "..", "ring.wav" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));

        list.Items[1].Selected = true;
        Assert.Equal(Path.Combine(dir, "sub", "ring.wav"), fb.GetFileName());
    }

    [Fact]
    public void VisitOnlineOpensTheBrowser()
    {
        string opened = Path.Combine(dir, "opened");
        string browser = Path.Combine(dir, "iexplore.exe");
        // A small shell script that writes its first argument to a file, standing in for the
        // browser the About form starts.
        File.WriteAllText(browser, "#!/bin/sh\necho \"$1\" > " + opened + "\n");
        System.Diagnostics.Process.Start("chmod", "+x " + browser).WaitForExit();
        string path = Environment.GetEnvironmentVariable("PATH");
        // Putting the folder first on PATH, with the ':' separator, makes the About form find this
        // script before any other program of that name.
        Environment.SetEnvironmentVariable("PATH", dir + ":" + path);
        try
        {
            About about = new About();
            about.Show();
            Field<Button>(about, "btnVisit").PerformClick();
            // Polls for up to 50 × 100 ms = 5 s, because the script runs in its own process and
            // may not have written the file yet.
            for (int i = 0; i < 50 && !(File.Exists(opened) && new FileInfo(opened).Length > 0); i++)
                Thread.Sleep(100);
            Assert.Equal("http://www.timer-author.example/users/jdoe/deltaTimer/", File.ReadAllText(opened).Trim());
        }
        finally
        {
            // Restores PATH even when the assertion fails, so later tests run with the normal
            // search path.
            Environment.SetEnvironmentVariable("PATH", path);
        }
    }
}
