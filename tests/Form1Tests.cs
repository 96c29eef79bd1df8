/*
 * Each test points CORE_LOG at a fresh temp file, constructs and shows Form1, and drives its
 * internal controls. It then reads the log back to check which core commands were written, in what
 * order and with what arguments. Showing the form runs OnLoad, so the attach and the starting
 * values are already logged before a test acts. Dispose closes the form, which writes the teardown
 * lines, and then deletes the file.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using VolViz;
using Xunit;

/// <summary>
/// Each test opens the main window and reads the lines that the core stand-in writes to CORE_LOG.
/// </summary>
public class Form1Tests : IDisposable
{
    private readonly string log = Path.GetTempFileName();
    private readonly Form1 form;

    public Form1Tests()
    {
        // The variable must be set before the form is constructed, because the constructor creates
        // the bridge.
        Environment.SetEnvironmentVariable("CORE_LOG", log);
        form = new Form1();
        form.Show();
    }

    public void Dispose()
    {
        // Closing disposes the form, so the detach and destruct lines are written before the file
        // is removed.
        form.Close();
        File.Delete(log);
    }

    private string[] Lines()
    {
        return File.ReadAllLines(log);
    }

    [Fact]
    public void OpeningAttachesAndSendsStartingValuesAndClosingDetachesAndDestroys()
    {
        // The size is captured while the form is still open, before Close disposes it.
        string size = "SetViewportSize " + form.viewport.Width + " " + form.viewport.Height;
        form.Close();
        string[] lines = Lines();
        Assert.Equal("ConstructCore", lines[0]);
        Assert.Contains(lines, l => l.StartsWith("AttachViewport 0x"));
        // The luminance bar's starting value of 100 reaches the core as 100/100.
        Assert.Contains("SetLuminance 1", lines);
        Assert.Contains(size, lines);
        // The last two lines follow Dispose's order, so the detach comes before the destruction.
        Assert.Equal("DetachViewport", lines[lines.Length - 2]);
        Assert.Equal("DestructCore", lines[lines.Length - 1]);
    }

    [Fact]
    public void ActivationSetsActive()
    {
        // Reflection calls the protected overrides directly, so the test does not depend on real
        // window focus.
        typeof(Form).GetMethod("OnActivated", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { EventArgs.Empty });
        typeof(Form).GetMethod("OnDeactivate", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { EventArgs.Empty });
        string[] lines = Lines();
        Assert.Equal("SetActive true", lines[lines.Length - 2]);
        Assert.Equal("SetActive false", lines[lines.Length - 1]);
    }

    [Fact]
    public void AxisDirectionsSetTheLabelAndTheSliceRange()
    {
        // YZX is index 3, and AxisChanged runs synchronously on the change.
        form.axisBox.SelectedIndex = (int)axisDirections.YZX;
        Assert.Contains("SetAxisDirections 3", Lines());
        Assert.Equal("Across Y, up Z, through X", form.axisLabel.Text);
        // A maximum of 127 means the core reports 128 slices for this axis order.
        Assert.Equal(127, form.sliceBar.Maximum);
    }

    [Fact]
    public void SliceBarSetsTheSlice()
    {
        // A value of 5 is accepted only because OnLoad's AxisChanged has already widened the range
        // from 0 to 0.
        form.sliceBar.Value = 5;
        Assert.Contains("SetSliceNumber 5", Lines());
    }

    [Fact]
    public void ModeBoxesSetTheModes()
    {
        form.viewBox.SelectedIndex = (int)viewMode.Raycast;
        form.raycastBox.SelectedIndex = (int)RaycastMode.Isosurface;
        Assert.Contains("SetViewMode 1", Lines());
        Assert.Contains("SetRaycastMode 2", Lines());
    }

    [Fact]
    public void BarsSendTheirValueInHundredths()
    {
        form.luminanceBar.Value = 75;
        form.thresholdBar.Value = 20;
        // A value of 1 is the step bar's minimum and sends 0.01.
        form.stepSizeBar.Value = 1;
        Assert.Contains("SetLuminance 0.75", Lines());
        Assert.Contains("SetThreshold 0.2", Lines());
        Assert.Contains("SetStepSize 0.01", Lines());
    }

    [Fact]
    public void LeftDragRotatesOneDegreeAPixel()
    {
        MethodInfo raise = typeof(Control).GetMethod("OnMouseMove", BindingFlags.NonPublic | BindingFlags.Instance);
        typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form.viewport, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0) });
        // From the press at (10,10), this move adds 30 to the y rotation and -5 to the x rotation.
        raise.Invoke(form.viewport, new object[] { new MouseEventArgs(MouseButtons.Left, 0, 40, 5, 0) });
        // With no button held this move is ignored, so the rotation from the previous move stays
        // the last line.
        raise.Invoke(form.viewport, new object[] { new MouseEventArgs(MouseButtons.None, 0, 90, 90, 0) });
        Assert.Equal("SetRotation -5 30", Lines().Last());
    }

    [Fact]
    public void TransferFunctionStartsTwoPointsAndTakesIndexAndReset()
    {
        // The starting points come from OnLoad, while the index and the reset are logged here.
        form.pointBox.Value = 3;
        form.resetButton.PerformClick();
        Assert.Contains("SetTransferPoint 0 0 0 0 0 0", Lines());
        Assert.Contains("SetTransferPoint 1 255 255 255 255 255", Lines());
        Assert.Contains("SetTransferIndex 3", Lines());
        // The reset happens after the index change, so it must be the final line.
        Assert.Equal("ResetTransferFunction", Lines().Last());
    }
}
