using MParserLibrary;
using Microsoft.VisualBasic.Devices;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Layout;
using DorraBex;

namespace TypeStream
{
    /// <summary>
    /// Panel that scrolls a VellarixControl by setting its Left and Top from two scroll bars it lays out
    /// itself.
    /// </summary>
    public class TypeStreamControl : UserControl
    {
        /// <summary>
        /// Constructor of the class.
        /// Creates a KernPad control with a KernPad object.
        /// </summary>
        public TypeStreamControl()
        {
            // Create the control
            vellarixControl = new VellarixControl();
            // initialize padding of the control
            vellarixControl.Padding = new Padding(0);

            //  link the function to the the event «SizeChanged»
            vellarixControl.SizeChanged += SizeChangedMethod;

            // Raised with the typing position, so the view can scroll to keep it visible.
            vellarixControl.ScrollAdjustement += ScrollAdjustementMethod;

            // The scroll bars exist only after this call, so UsingScrollBars must be built
            // afterwards.
            InitializeComponent();


            _usingScrollBars = new UsingScrollBars(this, vellarixControl, hScrollBar1, vScrollBar1);

            // Add the control inside the default control
            Controls.Add(vellarixControl);

            // Zoom starts at 100%.
            _scaleFactor = 1.0f;

            // Last typing position in inner-control pixels; it stays at the origin until
            // ScrollAdjustement fires.
            _positionX = 0;
            _positionY = 0;
        }

        /// <summary>
        /// Ctrl with the wheel zooms here; plain wheel scrolling is handled by UsingScrollBars
        /// through the MouseWheel event.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            // check if the key Control is activated
            Keyboard keyboard = new Keyboard();

            // Each notch adds or subtracts 0.1 and the factor accumulates, e.g. three notches up
            // from 1.0 give about 1.3, and it goes no lower than 0.1. Text controls receive it
            // through Zoom, and other children, which Control.Scale scales from their current
            // size, the change from the previous factor.
            if (keyboard.CtrlKeyDown)
            {
                float previousScaleFactor = _scaleFactor;
                // update scale factor value
                _scaleFactor = Math.Max(0.1f, _scaleFactor + (e.Delta > 0 ? 0.1f : -0.1f));

                Debug.WriteLine("Scale factor : " + _scaleFactor.ToString());

                // browse each control contain by the NormeMex
                foreach (Control childControl in vellarixControl.Controls)
                {
                    // check if the type is a KernPad specific control
                    if (childControl is TextControl textControl)
                    {
                        // update the scale factor value
                        textControl.Zoom(_scaleFactor);
                    }
                    else
                    {
                        // Update the scale factor value
                        childControl.Scale(new SizeF(_scaleFactor / previousScaleFactor, _scaleFactor / previousScaleFactor));
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private UsingScrollBars _usingScrollBars;
        private float _scaleFactor;
        private int _positionX;
        private int _positionY;

        /// <summary>
        /// Custom control
        /// </summary>
        private VellarixControl vellarixControl;

        #region Code généré par le Concepteur de composants

        /// <summary> 
        /// Variable nécessaire au concepteur.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Méthode requise pour la prise en charge du concepteur - ne modifiez pas 
        /// le contenu de cette méthode avec l'éditeur de code.
        /// </summary>
        private void InitializeComponent()
        {
            hScrollBar1 = new HScrollBar();
            label1 = new Label();
            vScrollBar1 = new VScrollBar();
            SuspendLayout();
            // 
            // hScrollBar1
            // 
            hScrollBar1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            hScrollBar1.Location = new Point(0, 508);
            hScrollBar1.Name = "hScrollBar1";
            hScrollBar1.Size = new Size(745, 17);
            hScrollBar1.TabIndex = 0;
            // 
            // label1
            // 
            label1.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            label1.Location = new Point(745, 508);
            label1.Name = "label1";
            label1.Size = new Size(18, 17);
            label1.TabIndex = 1;
            // 
            // vScrollBar1
            // 
            vScrollBar1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            vScrollBar1.Location = new Point(745, 0);
            vScrollBar1.Name = "vScrollBar1";
            vScrollBar1.Size = new Size(17, 508);
            vScrollBar1.TabIndex = 2;
            // 
            // TypeStreamControl
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.Control;
            Controls.Add(vScrollBar1);
            Controls.Add(label1);
            Controls.Add(hScrollBar1);
            Name = "TypeStreamControl";
            Size = new Size(763, 525);
            ResumeLayout(false);
        }

        /// <summary>
        /// The SizeF carries the typing position in inner-control pixels; fractions are truncated.
        /// </summary>
        private void ScrollAdjustementMethod(object? sender, SizeF e)
        {
            _positionX = (int)e.Width;
            _positionY = (int)e.Height;
            _usingScrollBars.WhenCoordinatesChanged(_positionX, _positionY);
            // Paints invalidated areas now rather than waiting for the message loop.
            Update();
        }

        /// <summary>
        /// Recomputes bar steps and enablement for the new inner size while keeping the current
        /// scroll offset.
        /// </summary>
        private void SizeChangedMethod(object? sender, EventArgs e)
        {
            Debug.WriteLine("Inner control size changed : " + vellarixControl.Width.ToString() + "x" + vellarixControl.Height.ToString());

            Action whenTheInnerControlSizeChanged = () => UsingScrollBars.WhenTheInnerControlSizeChanged(this, vellarixControl, hScrollBar1, vScrollBar1, _positionX, _positionY, vellarixControl.Padding);

            // Mono puts back a position set while the inner control is being resized, so once the
            // window exists the bars and the offset are set after the resize.
            if (IsHandleCreated) BeginInvoke(whenTheInnerControlSizeChanged); else whenTheInnerControlSizeChanged();

            // to force the update
            Update();
        }

        /// <summary>
        /// Overriding the «OnResize» event to update the information of the scroll bar
        /// </summary>
        /// <param name="e"></param>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            // A panel resize resets both bars and the inner control to the origin.
            UsingScrollBars.WhenThePanelControlSizeChanged(this, vellarixControl, hScrollBar1, vScrollBar1, vellarixControl.Padding);
        }

        #endregion


        private HScrollBar hScrollBar1;
        private Label label1;
        private VScrollBar vScrollBar1;
    }
}
