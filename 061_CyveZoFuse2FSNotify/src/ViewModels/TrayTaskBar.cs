using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using CyveZo.Fuse2.MessageService.Support;

namespace CyveZo.Fuse2.FSNotify.ViewModels
{
    /// <summary>
    /// Tray Task Bar calculation.
    /// </summary>
    /// <remarks>
    /// Offsets the tray and popup controls to handle all the various permutations.
    /// </remarks>
    internal class TrayTaskBar
    {
        #region constants

        const int ABM_GETTASKBARPOS = 0x00000005;

        /// <summary>
        /// Which screen edge the Windows taskbar is docked to.
        /// </summary>
        internal enum Edge
        {
            /// <summary>
            /// The edge could not be determined.
            /// </summary>
            Undefined = -1,
            /// <summary>
            /// Docked left.
            /// </summary>
            Left,
            /// <summary>
            /// Docked top.
            /// </summary>
            Top,
            /// <summary>
            /// Docked right.
            /// </summary>
            Right,
            /// <summary>
            /// Docked bottom.
            /// </summary>
            Bottom
        }
        #endregion

        #region properties
        /// <summary>
        /// This TrayTaskBar screen rectangle.
        /// </summary>
        internal NativeMethods.RECT TrayScreenRect { get; private set; }
        
        /// <summary>
        /// The Tray TaskBar edge it is docked on.
        /// </summary>
        internal Edge TrayTaskBarEdge { get; private set; }
        /// <summary>
        /// The TrayTaskBar Rectangle.
        /// </summary>
        internal NativeMethods.RECT TrayTaskBarRect { get; private set; }
        #endregion

        #region constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="T:TrayTaskBar"/> class.
        /// </summary>
        internal TrayTaskBar()
        {
            this.Initialize();
        }
        #endregion

        #region methods
        /// <summary>
        /// Initializes the <see cref="T:TrayTaskBar"/> class.
        /// </summary>
        private void Initialize()
        {
            this.TrayTaskBarRect = new NativeMethods.RECT();
            this.TrayTaskBarEdge = Edge.Undefined;

            NativeMethods.APPBARDATA tray =
                new NativeMethods.APPBARDATA();

            // The shell reads cbSize to know the structure's layout, so it must be set before the
            // call.
            tray.cbSize = Marshal.SizeOf(tray);

            IntPtr x = NativeMethods.SHAppBarMessage(
            ABM_GETTASKBARPOS, ref tray);

            // A zero return means the query failed. The rectangle then stays empty and the edge
            // stays Undefined.
            if (x != IntPtr.Zero)
            {
                this.TrayTaskBarRect = tray.rc;
                // Edge's values 0 to 3 follow the shell's ABE_LEFT to ABE_BOTTOM order. Any other
                // uEdge leaves the edge Undefined.
                if (Enum.IsDefined(typeof(Edge), (int)tray.uEdge))
                {
                    this.TrayTaskBarEdge = (Edge)tray.uEdge;
                }
            }

            this.TrayScreenRect = this.GetScreenRect(this.TrayTaskBarRect);
        }

        /// <summary>
        /// Gets the screen rectangle.
        /// </summary>
        /// <param name="taskBarRect">The task bar rect.</param>
        /// <returns>A NativeMethods.RECT of the current screen.</returns>
        private NativeMethods.RECT GetScreenRect(NativeMethods.RECT taskBarRect)
        {
            // The taskbar's centre picks its screen. For example, left 0, right 1920, top 1040 and
            // bottom 1080 give the point (960, 1060).
            System.Drawing.Point deskCenter = new System.Drawing.Point(
            (int)((taskBarRect.left + taskBarRect.right) / 2.0)
            , (int)((taskBarRect.top + taskBarRect.bottom) / 2.0));

            System.Windows.Forms.Screen screen =
                System.Windows.Forms.Screen.FromPoint(deskCenter);

            System.Drawing.Rectangle screenRect = screen.Bounds;

            NativeMethods.RECT rect = new NativeMethods.RECT();

            rect.left = screenRect.Left;
            rect.top = screenRect.Top;
            rect.right = screenRect.Right;
            rect.bottom = screenRect.Bottom;

            return rect;
        }

        /// <summary>
        /// Check to see if a point in screen cooridates is inside a rect.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <param name="rect">The rect.</param>
        /// <returns>True of false if the point is inside the rect.</returns>
        internal static bool IsPointInsideRect(System.Windows.Point point , NativeMethods.RECT rect)
        {
            // All four bounds are inclusive, so a point on the right or bottom edge counts as
            // inside.
            return  (
                    (point.X >= rect.left) &&
                    (point.X <= rect.right) &&
                    (point.Y >= rect.top) &&
                    (point.Y <= rect.bottom)
                    );
        }

        /// <summary>
        /// The size, in screen pixels, of a framework element.
        /// </summary>
        /// <param name="control">The element.</param>
        /// <returns>A Size.</returns>
        internal static Size ElementPixelsSize(FrameworkElement control)
        {
            // Mapping both corners to the screen gives the size in device pixels, with DPI scaling
            // and transforms included. For example, 200x100 at 150% scaling measures 300x150.
            Point controlPointPixel = control.PointToScreen(
                new Point(0,0));

            Point controlSizePixel = control.PointToScreen(
                new Point(
                    control.ActualWidth,
                    control.ActualHeight
                    ));

            return new Size(
              controlSizePixel.X - controlPointPixel.X,
                controlSizePixel.Y - controlPointPixel.Y
                );
        }

        /// <summary>
        /// Calculates the popu offsets.
        /// </summary>
        /// <param name="popup">The popup.</param>
        /// <param name="offset">The offset.</param>
        /// <returns>A boolean; true if succeeded, otherwise false.</returns>
        internal static bool CalculatePopupOffsets(Popup popup , Point offset)
        {

            if(!(popup?.Child is FrameworkElement popupContent))
            {
                return false;
            }

            // The taskbar is queried on every call, so a moved or redocked taskbar is picked up.
            TrayTaskBar taskBar = new TrayTaskBar();

            if(taskBar.TrayTaskBarEdge == Edge.Undefined)
            {
                return false;
            }

            NativeMethods.RECT rcTray = taskBar.TrayTaskBarRect;
            NativeMethods.RECT rcTrayScreen = taskBar.TrayScreenRect;

            // A click on another screen returns false, and the popup is left unchanged.
            if(!IsPointInsideRect(offset , rcTrayScreen))
            {
                return false;
            }

            // Offsets are reset before measuring so that PointToScreen shows where the content
            // sits with no offset applied.
            popup.Placement = PlacementMode.Absolute;
            popup.HorizontalOffset = 0.0;
            popup.VerticalOffset = 0.0;

            Size popupSizePixel = ElementPixelsSize(popupContent);

            double halfPopupWidthPixel = popupSizePixel.Width / 2;
            double halfPopupHeightPixel = popupSizePixel.Height / 2;


            switch (taskBar.TrayTaskBarEdge) {                
                case Edge.Left:               
                case Edge.Right:                    
                    // A left taskbar puts the popup just right of it. A right taskbar puts the
                    // popup's right edge against the taskbar's left side.
                    offset.X = taskBar.TrayTaskBarEdge ==  Edge.Left ? rcTray.right : rcTray.left - popupSizePixel.Width;

                    // The popup is centred on the click unless that would cross the screen edge;
                    // then it is flush with that edge. For example, with height 200, Y 50 and top
                    // 0, 50 - 100 < 0, so Y becomes 0.
                    if(offset.Y - halfPopupHeightPixel < rcTrayScreen.top)
                    {
                        offset.Y = rcTrayScreen.top;
                    }
                    else if(offset.Y + halfPopupHeightPixel > rcTrayScreen.bottom)
                    {
                        offset.Y = rcTrayScreen.bottom - popupSizePixel.Height;
                    }
                    else
                    {
                        offset.Y -= halfPopupHeightPixel;
                    }
                    break;
                case Edge.Top:
                case Edge.Bottom:
                    // This is the same clamp as the vertical case, done along the width for top or
                    // bottom taskbars.
                    if(offset.X - halfPopupWidthPixel < rcTrayScreen.left)
                    {
                        offset.X = rcTrayScreen.left;
                    }
                    else if(offset.X + halfPopupWidthPixel > rcTrayScreen.right)
                    {
                        offset.X = rcTrayScreen.right - popupSizePixel.Width;
                    }
                    else
                    {
                        offset.X -= halfPopupWidthPixel;
                    }

                    // A top taskbar puts the popup below it. A bottom taskbar puts the popup's
                    // bottom edge on the taskbar's top.
                    offset.Y =  taskBar.TrayTaskBarEdge == Edge.Top ?  rcTray.bottom :  rcTray.top - popupSizePixel.Height;
                    break;
            }
            
            // The screen-pixel target is mapped back into the popup content's own coordinates.
            offset = popupContent.PointFromScreen(offset);

            popup.HorizontalOffset = offset.X;
            popup.VerticalOffset = offset.Y;

            return true;
        }
        
        #endregion
    }
}
