/*
 * Keeps a panel's two scroll bars and the position of one inner control in step, mapping bar
 * values on a 0 to 100 scale to negative Left and Top offsets through UsingScrollBarsConverter.
 * User scrolling on either bar and the mouse wheel on the vertical axis move the inner control,
 * and WhenCoordinatesChanged scrolls so that a given inner-control point comes into view. The two
 * static handlers decide from the ratio of inner size to visible panel area whether each bar is
 * enabled and how large its steps are, keeping the current offset when the inner control resizes
 * and returning to the origin when the panel resizes.
 */
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

using Microsoft.VisualBasic.Devices;

using DorraBex;

namespace TypeStream
{
    internal class UsingScrollBars
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="panel"></param>
        /// <param name="innerControl"></param>
        /// <param name="hScrollBar"></param>
        /// <param name="vScrollBar"></param>
        public UsingScrollBars(Control panel, Control innerControl, HScrollBar hScrollBar, VScrollBar vScrollBar)
        {
            // The four controls are stored and their events hooked here; this class never unhooks
            // or disposes them.
            _panel = panel;
            _innerControl = innerControl;
            _hScrollBar = hScrollBar;
            _vScrollBar = vScrollBar;

            // Both bars use a fixed 0 to 100 scale, and the converter maps 100 minus LargeChange
            // to the furthest offset.
            _hScrollBar.Minimum = 0;
            _hScrollBar.Maximum = 100;
            _hScrollBar.Scroll += HorizontalScrollBarMethod;

            _vScrollBar.Minimum = 0;
            _vScrollBar.Maximum = 100;
            _vScrollBar.Scroll += VerticalScrollBarMethod;

            // Proportion 100 sets LargeChange 2000 and SmallChange 1000; the size-change handlers
            // replace these with values from the real size ratio.
            SetVScrollBarSmallAndLargeChange(100, _vScrollBar);
            SetHScrollBarSmallAndLargeChange(100, _hScrollBar);

            _innerControlPadding = _innerControl.Padding;

            // The inner control starts offset from the panel's corner by its own left and top
            // padding.
            _innerControl.Left = _innerControlPadding.Value.Left;
            _innerControl.Top = _innerControlPadding.Value.Top;

            _panel.MouseWheel += MouseWheelMethod;
        }

        /// <summary>
        /// Both sizes are computed on every read, so they follow the controls' current sizes.
        /// </summary>
        protected Size InnerControl { get => GetInnerControlEffectiveSize(_innerControl, _panel, _vScrollBar, _hScrollBar); }
        protected Size PanelContent { get => GetPanelContentEffectiveSize(_panel, _vScrollBar, _hScrollBar); }

        /// <summary>
        /// Step sizes grow with how many panel heights the inner control spans: proportion 1.5
        /// gives LargeChange 30 and SmallChange 15, so value 70 (100 minus 30) is the furthest
        /// offset.
        /// </summary>
        static void SetVScrollBarSmallAndLargeChange(float verticalProportion, VScrollBar vScrollBar)
        {
            vScrollBar.LargeChange = (int)(verticalProportion * 20);
            vScrollBar.SmallChange = (int)(verticalProportion * 10);
        }

        static void SetHScrollBarSmallAndLargeChange(float horizontalProportion, HScrollBar hScrollBar)
        {
            hScrollBar.LargeChange = (int)(horizontalProportion * 20);
            hScrollBar.SmallChange = (int)(horizontalProportion * 10);
        }
        static Size GetInnerControlEffectiveSize(Control innerControl, Control panelContent, VScrollBar vScrollBar, HScrollBar hScrollBar)
        {
            return new Size(
                innerControl.Width,
                innerControl.Height);
        }

        /// <summary>
        /// The visible area is the panel minus one bar thickness on each axis, subtracted even when
        /// a bar is disabled, so the two axes are decided independently; a 417 by 525 panel with
        /// 17-pixel bars gives 400 by 508.
        /// </summary>
        static Size GetPanelContentEffectiveSize(Control panelContent, VScrollBar vScrollBar, HScrollBar hScrollBar)
        {
            return new Size(
                panelContent.Width - vScrollBar.Width,
                panelContent.Height - hScrollBar.Height);
        }

        /// <summary>
        /// With Ctrl held the wheel does not scroll, leaving that gesture to the zoom in
        /// TypeStreamControl.OnMouseWheel; otherwise each notch moves the vertical bar by
        /// SmallChange and sets Top from the new value.
        /// </summary>
        void MouseWheelMethod(object? sender, MouseEventArgs e)
        {
            Keyboard keyboard = new Keyboard();

            if (keyboard.CtrlKeyDown)
            {
            }
            else if (_vScrollBar.Enabled)
            {
                // A positive Delta, the wheel turned away from the user, scrolls up toward value
                // 0.
                var mouseDelta = e.Delta > 0 ? -_vScrollBar.SmallChange : _vScrollBar.SmallChange;

                // Only a step landing strictly between 0 and Maximum minus LargeChange is applied
                // as is; at or past either end the value is pinned to that end, e.g. with
                // SmallChange 15 and LargeChange 30, value 60 moving down would reach 75, past 70,
                // so it is pinned at 70.
                if (_vScrollBar.Value + mouseDelta > 0 && _vScrollBar.Value + mouseDelta < (_vScrollBar.Maximum - _vScrollBar.LargeChange))
                {
                    _vScrollBar.Value += mouseDelta;

                    // Setting Value in code does not raise Scroll, so the offset is set here
                    // directly.
                    var value = -UsingScrollBarsConverter.ConvertFromValue(PanelContent.Height, InnerControl.Height, _vScrollBar.Value, _vScrollBar.LargeChange);

                    // scrollbar is scrolling by hand
                    _innerControl.Top = value;
                }
                else if (_vScrollBar.Value + mouseDelta <= 0)
                {
                    _vScrollBar.Value = 0;
                    _innerControl.Top = 0;
                }
                else if (_vScrollBar.Value + mouseDelta >= (_vScrollBar.Maximum - _vScrollBar.LargeChange))
                {
                    _vScrollBar.Value = _vScrollBar.Maximum - _vScrollBar.LargeChange;
                    // At the furthest value the converter gives inner height minus panel height,
                    // e.g. value 70 with LargeChange 30, heights 600 and 400 gives 200, so Top is
                    // -200 and the inner bottom meets the view bottom.
                    _innerControl.Top = -UsingScrollBarsConverter.ConvertFromValue(PanelContent.Height, InnerControl.Height, _vScrollBar.Value, _vScrollBar.LargeChange);
                }
            }
        }

        /// <summary>
        /// Handles user scrolling on the horizontal bar, using NewValue, the position the bar is
        /// moving to.
        /// </summary>
        void HorizontalScrollBarMethod(object? sender, ScrollEventArgs e)
        {
            Debug.WriteLine("Horizontal new value : " + e.NewValue.ToString());

            // Negated because moving content left reveals its right part: panel 400, inner 1000,
            // LargeChange 50 and NewValue 25 give 25 * 600 / 50 = 300, so Left becomes -300.
            var value = -UsingScrollBarsConverter.ConvertFromValue(PanelContent.Width, InnerControl.Width, e.NewValue, _hScrollBar.LargeChange);

            Debug.WriteLine("Horizontal converted value : " + value.ToString());

            // scrollbar is scrolling by hand

            _innerControl.Left = value;
        }

        void VerticalScrollBarMethod(object? sender, ScrollEventArgs e)
        {
            Debug.WriteLine("Vertical new value : " + e.NewValue.ToString());

            var value = -UsingScrollBarsConverter.ConvertFromValue(PanelContent.Height, InnerControl.Height, e.NewValue, _vScrollBar.LargeChange);

            Debug.WriteLine("Vertical converted value : " + value.ToString());

            // scrollbar is scrolling by hand
            _innerControl.Top = value;
        }

        /// <summary>
        /// Scrolls so that the inner-control point (positionX, positionY) lies inside the view, one
        /// axis at a time; an axis whose bar is disabled, or whose point is already visible, is
        /// left as it is.
        /// </summary>
        public void WhenCoordinatesChanged(int positionX, int positionY)
        {
            Debug.WriteLine("WhenCoordinatesChanged :" + positionX.ToString() + "," + positionY.ToString());

            // Left edge of the current view in inner-control pixels, derived from the bar value
            // rather than read from Left.
            var viewPointX = UsingScrollBarsConverter.ConvertFromValue(PanelContent.Width, InnerControl.Width, _hScrollBar.Value, _hScrollBar.LargeChange);

            Debug.WriteLine("Evaluate position : " + (positionX - viewPointX).ToString() + ", ViewPoint : " + viewPointX.ToString() + ", Left : " + _innerControl.Left.ToString());

            // A point is out of view when it is left of the view or more than one panel width past
            // the view's left edge; exactly one panel width past still counts as visible.
            if (UsingScrollBarsConverter.VerifyIfNotViewed(InnerControl.Width, PanelContent.Width, viewPointX, positionX) && _hScrollBar.Enabled)
            {
                Debug.WriteLine("HScrollBar Value : " + _hScrollBar.Value.ToString());

                int valueToConvert;

                if (positionX < viewPointX)
                {
                    valueToConvert = positionX;
                }
                else
                {

                    valueToConvert = positionX;

                    // In both branches the point becomes the view's new left edge, except that a
                    // point beyond the furthest offset cannot, so the offset at the bar's furthest
                    // value is used instead.
                    if (valueToConvert > (InnerControl.Width - PanelContent.Width))
                    {
                        valueToConvert = UsingScrollBarsConverter.ConvertFromValue(PanelContent.Width, InnerControl.Width, _hScrollBar.Maximum - _hScrollBar.LargeChange, _hScrollBar.LargeChange);
                    }
                }

                // The int cast truncates, so the offset can land a little short of the target:
                // target 310 with panel 400, inner 1000 and LargeChange 50 gives value 25 and
                // offset 300, whose view 300 to 700 still contains 310.
                var result = UsingScrollBarsConverter.ConvertToValue(PanelContent.Width, InnerControl.Width, valueToConvert, _hScrollBar.LargeChange);

                Debug.WriteLine("HScrollBar Result :" + result.ToString());

                _hScrollBar.Value = result;

                // Left is recomputed from the stored bar value so that bar and offset agree after
                // truncation.
                var position = -UsingScrollBarsConverter.ConvertFromValue(PanelContent.Width, InnerControl.Width, _hScrollBar.Value, _hScrollBar.LargeChange);

                Debug.WriteLine("Horizontal converted value : " + position.ToString());

                _innerControl.Left = position;
            }

            // Top edge of the current view in inner-control pixels.
            var viewPointY = UsingScrollBarsConverter.ConvertFromValue(PanelContent.Height, InnerControl.Height, _vScrollBar.Value, _vScrollBar.LargeChange);

            Debug.WriteLine("Evaluate position : " + (positionY - viewPointY).ToString() + ", ViewPoint : " + viewPointY.ToString() + ", Top : " + _innerControl.Top.ToString());

            // Mirrors the horizontal pass: with panel 400, inner 600, LargeChange 30 and value 0
            // the view starts at 0, so point 450 is out of view because 450 - 0 > 400.
            if (UsingScrollBarsConverter.VerifyIfNotViewed(InnerControl.Height, PanelContent.Height, viewPointY, positionY) && _vScrollBar.Enabled)
            {
                Debug.WriteLine("VScrollBar Value : " + _vScrollBar.Value.ToString());

                int valueToConvert;

                if (positionY < viewPointY)
                {
                    valueToConvert = positionY;
                }
                else
                {
                    valueToConvert = positionY;

                    // Continuing the example, 450 exceeds 600 - 400 = 200, so the target becomes
                    // the offset at value 70, which is 200.
                    if (valueToConvert > (InnerControl.Height - PanelContent.Height))
                    {
                        valueToConvert = UsingScrollBarsConverter.ConvertFromValue(PanelContent.Height, InnerControl.Height, _vScrollBar.Maximum - _vScrollBar.LargeChange, _vScrollBar.LargeChange);
                    }
                }

                var result = UsingScrollBarsConverter.ConvertToValue(PanelContent.Height, InnerControl.Height, valueToConvert, _vScrollBar.LargeChange);

                Debug.WriteLine("VScrollBar Result :" + result.ToString());

                // Value 70 is stored and Top becomes -200, showing rows 200 to 600, which include
                // 450.
                _vScrollBar.Value = result;

                var position = -UsingScrollBarsConverter.ConvertFromValue(PanelContent.Height, InnerControl.Height, _vScrollBar.Value, _vScrollBar.LargeChange);

                Debug.WriteLine("Vertical converted value : " + position.ToString());

                _innerControl.Top = position;
            }

            Debug.WriteLine("WhenCoordinatesChanged end");

        }

        /// <summary>
        /// A bar is enabled only when the inner size is at least the panel area, and its value is
        /// rederived from the current Left or Top so the scroll offset is kept, up to the furthest
        /// offset; a disabled bar returns its axis to the origin.
        /// </summary>
        public static void WhenTheInnerControlSizeChanged(Control panel, Control innerControl, HScrollBar hScrollBar, VScrollBar vScrollBar, int positionX, int positionY, Padding? innerControlPadding = default)
        {
            Debug.WriteLine("WhenTheInnerControlSizeChanged :" + innerControl.Width.ToString() + "," + innerControl.Height.ToString());

            // The ratio of inner width to visible width decides the bar: 650 over 400 is 1.625,
            // which enables it with LargeChange 32 and SmallChange 16.
            var horizontalProportionValue =
                (float) GetInnerControlEffectiveSize(innerControl, panel, vScrollBar, hScrollBar).Width /
                GetPanelContentEffectiveSize(panel, vScrollBar, hScrollBar).Width;

            if (horizontalProportionValue >= 1.0f)
            {
                hScrollBar.Enabled = true;

                SetHScrollBarSmallAndLargeChange(horizontalProportionValue, hScrollBar);
            }
            else
            {
                hScrollBar.LargeChange = 100;
                hScrollBar.SmallChange = 100;

                hScrollBar.Enabled = false;

                // As on a panel resize, content that fits goes back to the origin.
                hScrollBar.Value = 0;
                innerControl.Left = 0;
            }

            if (hScrollBar.Enabled)
            {
                Debug.WriteLine("HScrollBar Value : " + hScrollBar.Value.ToString());

                // The kept offset goes no further than the furthest one the bar can show.
                innerControl.Left = -Math.Min(
                    -innerControl.Left,
                    GetInnerControlEffectiveSize(innerControl, panel, vScrollBar, hScrollBar).Width -
                    GetPanelContentEffectiveSize(panel, vScrollBar, hScrollBar).Width);

                // Continuing with Left at -300: the clamp gives min(300, 250) = 250, so Left is
                // -250, and ConvertToValue(400, 650, 250, 32) gives 250 / 250 * 68 = 68, the bar's
                // furthest value.
                hScrollBar.Value =
                    UsingScrollBarsConverter.ConvertToValue(
                        GetPanelContentEffectiveSize(panel, vScrollBar, hScrollBar).Width,
                        GetInnerControlEffectiveSize(innerControl, panel, vScrollBar, hScrollBar).Width,
                        -innerControl.Left,
                        hScrollBar.LargeChange);

                Debug.WriteLine("HScrollBar New Value : " + hScrollBar.Value.ToString());
            }

            // The vertical ratio uses the same fixed visible area, so it does not depend on what
            // the horizontal pass just enabled or disabled.
            var verticalProportionValue =
                (float) GetInnerControlEffectiveSize(innerControl, panel, vScrollBar, hScrollBar).Height /
                GetPanelContentEffectiveSize(panel, vScrollBar, hScrollBar).Height;

            if (verticalProportionValue >= 1.0f)
            {
                vScrollBar.Enabled = true;

                SetVScrollBarSmallAndLargeChange(verticalProportionValue, vScrollBar);
            }
            else
            {
                vScrollBar.LargeChange = 100;
                vScrollBar.SmallChange = 100;

                vScrollBar.Enabled = false;

                vScrollBar.Value = 0;
                innerControl.Top = 0;
            }

            if (vScrollBar.Enabled)
            {
                Debug.WriteLine("VScrollBar Value : " + vScrollBar.Value.ToString());

                innerControl.Top = -Math.Min(
                    -innerControl.Top,
                    GetInnerControlEffectiveSize(innerControl, panel, vScrollBar, hScrollBar).Height -
                    GetPanelContentEffectiveSize(panel, vScrollBar, hScrollBar).Height);

                vScrollBar.Value =
                    UsingScrollBarsConverter.ConvertToValue(
                        GetPanelContentEffectiveSize(panel, vScrollBar, hScrollBar).Height,
                        GetInnerControlEffectiveSize(innerControl, panel, vScrollBar, hScrollBar).Height,
                        -innerControl.Top,
                        vScrollBar.LargeChange);

                Debug.WriteLine("VScrollBar New Value : " + vScrollBar.Value.ToString());
            }
        }

        /// <summary>
        /// Unlike the inner-size handler, this keeps no scroll offset: on every panel resize both
        /// bars return to value 0 and the inner control to the origin, and only the enabled state
        /// and step sizes follow the new ratio, e.g. a 417-wide panel with a 17-pixel bar and a
        /// 1000-wide inner control gives 2.5, so LargeChange 50 and SmallChange 25.
        /// </summary>
        public static void WhenThePanelControlSizeChanged(Control panel, Control innerControl, HScrollBar hScrollBar, VScrollBar vScrollBar, Padding? innerControlPadding = default)
        {
            var horizontalProportionValue =
                (float) GetInnerControlEffectiveSize(innerControl, panel, vScrollBar, hScrollBar).Width /
                GetPanelContentEffectiveSize(panel, vScrollBar, hScrollBar).Width;


            if (horizontalProportionValue >= 1.0f)
            {
                hScrollBar.Enabled = true;

                SetHScrollBarSmallAndLargeChange(horizontalProportionValue, hScrollBar);

                hScrollBar.Value = 0;
                innerControl.Left = 0;

            }
            else
            {
                hScrollBar.LargeChange = 100;
                hScrollBar.SmallChange = 100;

                hScrollBar.Enabled = false;

                hScrollBar.Value = 0;
                innerControl.Left = 0;
            }


            Debug.WriteLine("HScrollBar Enabled : " + hScrollBar.Enabled.ToString());
            Debug.WriteLine("HScrollBar LargeChange :" + hScrollBar.LargeChange.ToString());
            Debug.WriteLine("HScrollBar SmallChange :" + hScrollBar.SmallChange.ToString());



            var verticalProportionValue =
                (float) GetInnerControlEffectiveSize(innerControl, panel, vScrollBar, hScrollBar).Height /
                GetPanelContentEffectiveSize(panel, vScrollBar, hScrollBar).Height;

            if (verticalProportionValue >= 1.0f)
            {
                vScrollBar.Enabled = true;

                SetVScrollBarSmallAndLargeChange(verticalProportionValue, vScrollBar);

                vScrollBar.Value = 0;
                innerControl.Top = 0;
            }
            else
            {
                vScrollBar.LargeChange = 100;
                vScrollBar.SmallChange = 100;

                vScrollBar.Enabled = false;

                vScrollBar.Value = 0;
                innerControl.Top = 0;
            }


            Debug.WriteLine("VScrollBar Enabled : " + vScrollBar.Enabled.ToString());
            Debug.WriteLine("VScrollBar LargeChange :" + vScrollBar.LargeChange.ToString());
            Debug.WriteLine("VScrollBar SmallChange :" + vScrollBar.SmallChange.ToString());
        }

        private Control _panel;
        private Control _innerControl;
        /// <summary>
        /// Read once at construction and used there to place the inner control.
        /// </summary>
        private Padding? _innerControlPadding;
        private HScrollBar _hScrollBar;
        private VScrollBar _vScrollBar;

        int? _hScrollBarPreviousValue;
        int? _vScrollBarPreviousValue;
    }
}
