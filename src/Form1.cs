/*
 * Creates the native bridge in a raw block from Module1.@new, then builds a column of controls
 * whose change handlers each forward one value to that bridge. Each forwarding handler is also
 * added to sendStartingValues, so OnLoad can push every starting value in one pass after the
 * viewport's window handle is attached. Activation and deactivation toggle the bridge's active
 * state, left-button drags over the viewport build up a rotation, and Dispose releases the bridge
 * only after the window is gone.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace VolViz
{
    /// <summary>
    /// The main window: a viewport that the native core renders into and one column of labelled
    /// controls beside it, which reach the core only through Module1's bridge methods.
    /// </summary>
    public unsafe class Form1 : Form
    {
        /// <summary>
        /// The bridge is set in the constructor and released in Dispose, and every Module1 call in
        /// this class receives it.
        /// </summary>
        private GUIAppBridge* bridge;
        private FlowLayoutPanel column;
        internal Panel viewport;
        internal ComboBox axisBox, viewBox, raycastBox;
        internal Label axisLabel;
        internal TrackBar sliceBar, luminanceBar, thresholdBar, stepSizeBar;
        internal NumericUpDown pointBox, valueBox, alphaBox;
        internal Button resetButton;
        /// <summary>
        /// The handlers are collected in the order the controls are added, and this delegate is
        /// invoked only once, from OnLoad.
        /// </summary>
        private EventHandler sendStartingValues;
        private Point dragStart;
        /// <summary>
        /// The rotations are in degrees, build up across drags and are never wrapped.
        /// </summary>
        private float xRotation, yRotation;

        public Form1()
        {
            // Every handler reads this field when it runs, so it must be set before
            // InitializeComponent wires up controls whose events can fire.
            bridge = Module1.CreateViewerBridge((GUIAppBridge*)Module1.@new((uint)sizeof(GUIAppBridge)));
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            Text = "VolViz";
            ClientSize = new Size(900, 640);
            viewport = new Panel { Dock = DockStyle.Fill, BackColor = Color.Black };
            column = new FlowLayoutPanel { Dock = DockStyle.Right, Width = 180, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
            axisBox = AddBox("Axis directions", typeof(axisDirections), AxisChanged);
            axisLabel = AddLabeled("", new Label { AutoSize = true });
            sliceBar = AddBar("Slice", 0, 0, 0, (s, e) => Module1.SetSliceNumber(bridge, sliceBar.Value));
            viewBox = AddBox("View mode", typeof(viewMode), (s, e) => Module1.SetViewMode(bridge, (viewMode)viewBox.SelectedIndex));
            raycastBox = AddBox("Raycast mode", typeof(RaycastMode), (s, e) => Module1.SetRaycastMode(bridge, (RaycastMode)raycastBox.SelectedIndex));
            luminanceBar = AddBar("Luminance", 0, 200, 100, (s, e) => Module1.SetLuminance(bridge, luminanceBar.Value / 100f));
            thresholdBar = AddBar("Threshold", 0, 100, 50, (s, e) => Module1.SetThreshold(bridge, thresholdBar.Value / 100f));
            stepSizeBar = AddBar("Step size", 1, 100, 10, (s, e) => Module1.SetStepSize(bridge, stepSizeBar.Value / 100f));
            pointBox = AddLabeled("Transfer point", new NumericUpDown { Maximum = 7 });
            EventHandler pointChanged = (s, e) => Module1.SetTransferIndex(bridge, (int)pointBox.Value);
            pointBox.ValueChanged += pointChanged;
            sendStartingValues += pointChanged;
            valueBox = AddLabeled("Value", new NumericUpDown { Maximum = 255 });
            alphaBox = AddLabeled("Alpha", new NumericUpDown { Maximum = 255, Value = 255 });
            AddLabeled("", new Button { Text = "Colour..." }).Click += ColourClicked;
            resetButton = AddLabeled("", new Button { Text = "Reset" });
            resetButton.Click += (s, e) => Module1.ResetTransferFunction(bridge);
            viewport.Resize += (s, e) => Module1.SetViewportSize(bridge, viewport.Width, viewport.Height);
            viewport.MouseDown += (s, e) => dragStart = e.Location;
            viewport.MouseMove += ViewportDragged;
            Controls.Add(viewport);
            Controls.Add(column);
        }

        private T AddLabeled<T>(string text, T control) where T : Control
        {
            // Controls given empty text, such as axisLabel and the buttons, get no caption label.
            if (text != "")
            {
                column.Controls.Add(new Label { Text = text, AutoSize = true });
            }
            column.Controls.Add(control);
            return control;
        }

        /// <summary>
        /// The handler is added after the starting value is set, and OnLoad sends the starting
        /// values through it once the viewport is attached.
        /// </summary>
        private TrackBar AddBar(string text, int minimum, int maximum, int value, EventHandler changed)
        {
            TrackBar bar = AddLabeled(text, new TrackBar { Minimum = minimum, Maximum = maximum, Value = value, TickStyle = TickStyle.None });
            bar.ValueChanged += changed;
            sendStartingValues += changed;
            return bar;
        }

        private ComboBox AddBox(string text, Type values, EventHandler changed)
        {
            ComboBox box = AddLabeled(text, new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
            box.Items.AddRange(Enum.GetNames(values));
            // The index is set before the handler is attached, so nothing reaches the core until
            // OnLoad.
            box.SelectedIndex = 0;
            box.SelectedIndexChanged += changed;
            sendStartingValues += changed;
            return box;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Reading Handle creates the native window if needed. A failed attach only shows a
            // message, and loading continues.
            if (!Module1.AttachViewport(bridge, (void*)viewport.Handle, viewport.Width, viewport.Height))
            {
                MessageBox.Show(this, "The viewport could not be attached.", Text);
            }
            // The transfer function starts with two points, index 0 with all zeros and index 1
            // with all 255s, before the stored handlers run.
            Module1.SetTransferPoint(bridge, 0, 0, 0, 0, 0, 0);
            Module1.SetTransferPoint(bridge, 1, 255, 255, 255, 255, 255);
            // The handlers run in the order they were added. So AxisChanged sets the slice maximum
            // before the slice number is sent.
            sendStartingValues(this, e);
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            Module1.SetActive(bridge, true);
        }

        protected override void OnDeactivate(EventArgs e)
        {
            base.OnDeactivate(e);
            Module1.SetActive(bridge, false);
        }

        /// <summary>
        /// Destroying the window still deactivates it through the bridge, so the bridge is
        /// released only after base.Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Teardown goes in reverse order of setup: detach the viewport, dispose the bridge,
            // then free the block allocated in the constructor.
            Module1.DetachViewport(bridge);
            Module1.DisposeViewerBridge(bridge);
            Module1.delete(bridge);
        }

        private void AxisChanged(object sender, EventArgs e)
        {
            Module1.SetAxisDirections(bridge, (axisDirections)axisBox.SelectedIndex);
            // Each axis index must be 0, 1 or 2 to pick a letter. For example, YZX gives "Across
            // Y, up Z, through X".
            axisLabel.Text = "Across " + "XYZ"[Module1.GetAxisIndexX(bridge)] + ", up " + "XYZ"[Module1.GetAxisIndexY(bridge)] + ", through " + "XYZ"[Module1.GetAxisIndexZ(bridge)];
            // A count of 128 slices gives a maximum of 127.
            sliceBar.Maximum = Module1.GetSliceCount(bridge) - 1;
        }

        /// <summary>
        /// One degree a pixel: horizontal movement turns about y, vertical movement about x.
        /// </summary>
        private void ViewportDragged(object sender, MouseEventArgs e)
        {
            // Moves without the left button leave dragStart unchanged, and the next MouseDown
            // resets it.
            if (e.Button != MouseButtons.Left)
            {
                return;
            }
            // For example, a press at (10,10) and a move to (40,5) add 30 to yRotation and -5 to
            // xRotation.
            yRotation += e.X - dragStart.X;
            xRotation += e.Y - dragStart.Y;
            dragStart = e.Location;
            Module1.SetRotation(bridge, xRotation, yRotation);
        }

        private void ColourClicked(object sender, EventArgs e)
        {
            using (ColorDialog dialog = new ColorDialog())
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    Color c = dialog.Color;
                    // Cancelling the dialog sends nothing. The channels come from the dialog,
                    // while alpha and the value come from the boxes.
                    Module1.SetTransferColor(bridge, c.R, c.G, c.B, (byte)alphaBox.Value, (int)valueBox.Value);
                }
            }
        }
    }
}
