/*
 * Runs the whole NewUI window on its own STA thread and feeds it a script of events through a temp
 * file named by CPMONITOR_EVENTS. Each test waits until a label shows the effect of its last
 * scripted event, then reads private controls through reflection. Menu clicks and control changes
 * go through Invoke on the window so they run on its thread. Dispose closes the window and joins
 * the thread, so each test starts with a fresh window.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CPMonitor;
using Xunit;

// CPMonitor as MainClass runs it, on a UI thread of its own, its events played by the stand-in
// for CPMonitorEvents.dll from a file.
public class CPMonitorTests : IDisposable
{
    /// <summary>
    /// Assigned on the UI thread and read from the test thread.
    /// </summary>
    NewUI ui;
    Thread uiThread;

    static object Get(object o, string field)
    {
        return o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
    }

    static string Value(object control, int row)
    {
        // Each panel keeps its displayed values in a private Label array, indexed by row.
        return ((Label[])Get(control, "_values"))[row].Text;
    }

    static string LicenseValue(object control, int row)
    {
        // License rows live in a nested License_Panel that has its own _values array.
        return Value(Get(control, "License_Panel"), row);
    }

    void Start(string events)
    {
        string file = null;
        if (events != null)
        {
            file = Path.GetTempFileName();
            File.WriteAllText(file, events);
        }
        // Passing null removes the variable, so Start(null) runs with no events file at all.
        Environment.SetEnvironmentVariable("CPMONITOR_EVENTS", file);
        ManualResetEvent shown = new ManualResetEvent(false);
        Exception failure = null;
        // An exception while building or running the window is stored and also sets `shown`, so
        // Start stops waiting and the Assert.Null below reports it.
        uiThread = new Thread(() =>
        {
            try
            {
                ui = new NewUI();
                ui.Shown += (s, e) => shown.Set();
                Application.Run(ui);
            }
            catch (Exception e)
            {
                failure = e;
                shown.Set();
            }
        });
        // Windows Forms needs a single-threaded apartment thread to host its controls.
        uiThread.SetApartmentState(ApartmentState.STA);
        // As a background thread, a window that never closes cannot keep the test process alive.
        uiThread.IsBackground = true;
        uiThread.Start();
        // Start(null) does not wait for Shown, because that test waits for its message box
        // instead.
        if (events != null)
            Assert.True(shown.WaitOne(10000));
        Assert.Null(failure);
    }

    void OnUi(Action action)
    {
        // Invoke returns only after the action has run on the UI thread, so the next assertion
        // sees its effect.
        ui.Invoke(action);
    }

    void Click(string menuItem)
    {
        OnUi(() => ((MenuItem)Get(ui, menuItem)).PerformClick());
    }

    static void WaitFor(Func<bool> condition)
    {
        // Polls every 50 ms for up to about 10 seconds, then asserts once more so a timeout fails
        // the test.
        for (int i = 0; i < 200 && !condition(); i++)
            Thread.Sleep(50);
        Assert.True(condition());
    }

    TabControl Tabs
    {
        get { return (TabControl)Get(ui, "TabControl"); }
    }

    Hashtable Graphs
    {
        // Graph panels are keyed by a uint graph number, so lookups use 7u, not 7.
        get { return (Hashtable)Get(ui, "_tabCollection"); }
    }

    public void Dispose()
    {
        // BeginInvoke only posts Close, so a busy UI thread cannot block Dispose. The join then
        // gives it up to 10 seconds to finish.
        if (ui != null && !ui.IsDisposed)
            ui.BeginInvoke((Action)ui.Close);
        uiThread.Join(10000);
    }

    [Fact]
    public void StartShowsTheCoppPageTheRenderSideAndTheConnectors()
    {
        Start("C 5 1\nC 0 0\n");
        Assert.Equal("COPP Status", Tabs.TabPages[0].Text);
        Assert.Contains(Get(ui, "_renderSideMonitor"), ui.Controls.Cast<Control>());
        // The two "C" lines become the two connector entries, in script order.
        Assert.Equal(new object[] { "HDMI: 0x1", "VGA: 0x0" }, ((ListBox)Get(Get(ui, "_coppStatus"), "Connectors_ListBox")).Items.Cast<object>());
    }

    [Fact]
    public void WithoutTheServiceTheRegistrationMessageShows()
    {
        Start(null);
        Form box = null;
        // Reads the private msgbox_text of the message form that opens when no events source is
        // available.
        WaitFor(() => (box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm")) != null);
        Assert.Contains("The ehMonitor service is not registered properly", (string)Get(box, "msgbox_text"));
        Assert.Contains("REGDB_E_CLASSNOTREG (0x80040154)", (string)Get(box, "msgbox_text"));
        box.Invoke((Action)box.Close);
        // The main window is created only after the message box closes.
        WaitFor(() => ui != null && ui.IsHandleCreated);
    }

    [Fact]
    public void CaptureEventsMakeOnePagePerGraph()
    {
        Start("0 0x02000003 7 5 6 0 0\n0 0x04000000 9 0 0 0 0\n1 0x00020301 1 7 0 0 0\n2 3 1 2 3 4 5\n2 1 5 0 0 0 0\n6 1 1 1 0 0 0\n");
        object render = Get(ui, "_renderSideMonitor");
        // Render row 7 is filled by the final type-6 line, so once it has a value every earlier
        // line has been applied.
        WaitFor(() => Value(render, 7) != "");
        Assert.Equal(new[] { "COPP Status", "Graph 1", "Graph 2" }, Tabs.TabPages.Cast<TabPage>().Select(p => p.Text));
        object graph7 = Graphs[7u], graph9 = Graphs[9u];
        // Graph 7's rows hold its number, the CCI, 0x5 and 0x6 from its type-0 line, the rating
        // from the type-1 line, and the type-2 values.
        Assert.Equal(new[] { "7", "0x02000003", "0x5", "0x6", "TV-G-V", "3 1 2 3 4 5" }, Enumerable.Range(0, 6).Select(i => Value(graph7, i)));
        Assert.Equal("CN APS(0,0) Unsecure", LicenseValue(graph7, 0));
        Assert.Equal("-1", LicenseValue(graph9, 1));
        Assert.Equal("3 1 2 3 4 5", Value(graph9, 5));
        // The same type-2 values appear on both graphs and on the render side.
        Assert.Equal("3 1 2 3 4 5", Value(render, 2));
    }

    [Fact]
    public void RenderSideShowsItsEvents()
    {
        Start("4 1 0 0 0 0 0\n5 2 0 0 0 0 0\n3 5 1 2 3 4 0\n7 0x01000084 0 0 0 0 0\n6 720 480 60 0 0 0\n1 0x00000102 0 0 0 0 0\n1 255 0 0 0 0 0\n3 4 0 0 0 0 0\n");
        object render = Get(ui, "_renderSideMonitor");
        // The last line, type 3 with value 4, sets row 5 to "DVI". The wait therefore also covers
        // the earlier type-3 line it replaces.
        WaitFor(() => Value(render, 5) == "DVI");
        // In the type-6 line, 720 and 480 show as a size and 60 in hex as 0x3C.
        Assert.Equal(new[] { "0x01000084", "Canadian_English-C", "", "0x1", "0x2", "DVI", "0x0 0x0", "720 x 480 (0x3C)" }, Enumerable.Range(0, 8).Select(i => Value(render, i)));
        Assert.Equal("MV AGC Secure", LicenseValue(render, 0));
    }

    [Fact]
    public void CoppPageShowsStatusLevelsAndFailures()
    {
        Start("3 5 1 2 3 4 0\n8 4 0 0 0 0 0\n9 1 2 0 0 0 0\n");
        object copp = Get(ui, "_coppStatus");
        WaitFor(() => Value(copp, 2) != "");
        // Type 3 fills row 0 with its five values, type 8 fills row 1 and type 9 fills row 2.
        Assert.Equal(new[] { "0x5 0x1 0x2 0x3 0x4", "0x4", "0x1 0x2" }, Enumerable.Range(0, 3).Select(i => Value(copp, i)));
    }

    [Fact]
    public void CciMonitorsDecodeCaptureAndRenderCci()
    {
        Start(string.Concat(Enumerable.Repeat("117 0 0 0 0 0 0\n", 10)) + "0 0x040000D3 3 0 0 0 0\n7 0x02000001 0 0 0 0 0\n");
        Click("CCIMonitor_MenuItem");
        Click("menuItem5");
        CCIMonitor capture = (CCIMonitor)Get(ui, "_cciMonitor"), render = (CCIMonitor)Get(ui, "_renderCCIMon");
        Assert.Equal("Render-side CCI Monitor", render.Text);
        WaitFor(() => ((Label)Get(render, "CPMethod_Label")).Text == "2 (CGMS-A)");
        // 0x040000D3 gives method 4, and byte0_label shows 0xD3 lowest bit first as 11001011.
        Assert.Equal("4 (Digital Cable)", ((Label)Get(capture, "CPMethod_Label")).Text);
        Assert.Equal("11001011", ((Label)Get(capture, "byte0_label")).Text);
    }

    [Fact]
    public void EventMonitorListsChosenEventsAndPauses()
    {
        // More events than the box holds, so the list scrolls.
        Start(string.Concat(Enumerable.Repeat("117 0 0 0 0 0 0\n", 10)) + "7 0x10 0 0 0 0 0\n6 1 2 3 0 0 0\n6 4 5 6 0 0 0\n" + string.Concat(Enumerable.Repeat("6 7 8 9 0 0 0\n", 30)) + "6 10 11 12 0 0 0\n");
        Click("ViewEventMonitor_menuItem");
        EventMonitor monitor = (EventMonitor)Get(ui, "_eventMonitor");
        RichTextBox text = (RichTextBox)Get(monitor, "textBox1");
        // Invoke would wait for the whole click handler, so the click is posted with BeginInvoke
        // and the test then looks for the settings form it opens.
        OnUi(() => ((Button)Get(monitor, "Settings_Button")).BeginInvoke((Action)(() => ((Button)Get(monitor, "Settings_Button")).PerformClick())));
        EventMonitorSettings settings = null;
        WaitFor(() => (settings = Application.OpenForms.OfType<EventMonitorSettings>().FirstOrDefault()) != null);
        // With resolution events turned on, type-6 lines are written and the type-7 line is not.
        settings.Invoke((Action)(() => { settings.ResolutionEvent = true; ((Button)Get(settings, "OK_Button")).PerformClick(); }));

        WaitFor(() => text.Text.Contains("type 6: dw1=0x1, dw2=0x2, dw3=0x3"));
        Assert.DoesNotContain("type 7", text.Text);
        OnUi(() => ((Button)Get(monitor, "Pause_Button")).PerformClick());
        string paused = text.Text;
        // While paused, the text stays the same for 400 ms even though more events are still
        // arriving.
        Thread.Sleep(400);
        Assert.Equal(paused, text.Text);
        OnUi(() => ((Button)Get(monitor, "Pause_Button")).PerformClick());
        // Checked at once, with no wait: resuming writes the held events right away.
        Assert.True(text.Text.Length > paused.Length);
        WaitFor(() => text.Text.Contains("dw1=0xA, dw2=0xB, dw3=0xC"));
        OnUi(() => ((Button)Get(monitor, "Clear_Button")).PerformClick());
        Assert.DoesNotContain("dw1=0x1,", text.Text);
        OnUi(() => ((Button)Get(monitor, "Close_Button")).PerformClick());
        Assert.False(monitor.Visible);
    }

    [Fact]
    public void ShowLicenseHidesTheLicensePartsAndResizesTheWindow()
    {
        Start("0 0x04000000 2 0 0 0 0\n");
        WaitFor(() => Graphs.Count == 1);
        UserControl render = (UserControl)Get(ui, "_renderSideMonitor"), graph = (UserControl)Graphs[2u];
        int renderHeight = render.Height, graphHeight = graph.Height;
        Click("ShowLisence_menuItem");
        // Hiding the license parts shrinks the window from 647 to 397. Both the render panel and
        // each graph panel lose the same 250 pixels.
        Assert.Equal(397, ui.Height);
        Assert.Equal(334, Tabs.Height);
        Assert.Equal(renderHeight - 250, render.Height);
        Assert.Equal(graphHeight - 250, graph.Height);
        Assert.False(((Control)Get(graph, "License_Panel")).Visible);
        Click("ShowLisence_menuItem");
        Assert.Equal(647, ui.Height);
        Assert.True(((Control)Get(render, "License_Panel")).Visible);
    }

    [Fact]
    public void HelpAddsTabsAndRemoveTabKeepsTheCoppPage()
    {
        Start("# no events\n");
        // This menu item adds graph 1, whose CCI row starts at 0x00000000.
        Click("menuItem2");
        Assert.Equal(new object[] { 1u }, Graphs.Keys.Cast<object>());
        Assert.Equal("0x00000000", Value(Graphs[1u], 1));
        Click("Test_AddTab_MenuItem");
        Assert.Equal(new[] { "COPP Status", "Graph 1", "Graph 2" }, Tabs.TabPages.Cast<TabPage>().Select(p => p.Text));

        OnUi(() => { Tabs.SelectedIndex = 1; ((MenuItem)Get(ui, "RemoveTab_contextMenuItem")).PerformClick(); });
        // Removing "Graph 1" leaves only key 0, which belongs to the page added by
        // Test_AddTab_MenuItem.
        Assert.Equal(new object[] { 0u }, Graphs.Keys.Cast<object>());
        // Removing while the COPP page is selected leaves the pages unchanged.
        OnUi(() => { Tabs.SelectedIndex = 0; ((MenuItem)Get(ui, "RemoveTab_contextMenuItem")).PerformClick(); });
        Assert.Equal(new[] { "COPP Status", "Graph 2" }, Tabs.TabPages.Cast<TabPage>().Select(p => p.Text));
    }

    [Fact]
    public void ExitSavesTheSettingsThatTheNextStartLoads()
    {
        // The settings file sits in the working directory, so it is deleted first to prove that
        // Exit writes it.
        File.Delete("CPMonitor.xml");
        Start("# no events\n");
        Click("Exit_MenuItem");
        // Exit ends the message loop, so the UI thread finishes without Dispose having to close
        // the window.
        Assert.True(uiThread.Join(10000));
        Assert.True(File.Exists("CPMonitor.xml"));
        CPSettings saved = new CPSettings();
        saved.COPPData[1][2] = true;
        // The parameterless Save writes the file that the next Start loads, as the COPPData[1][2]
        // check confirms.
        saved.Save();
        Start("# no events\n");
        Assert.True(((CPSettings)Get(ui, "_settings")).COPPData[1][2]);
    }
}
