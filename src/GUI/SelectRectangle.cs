/*
 * Shows a maximized, half-transparent borderless overlay on which the user drags out a screen
 * rectangle with the left mouse button, then moves it or resizes it by its edges and corners, and
 * confirms it with S or a double click. The mouse handlers share the corner points, the cached
 * width and height, and the current action. A press picks the action from where the pointer sits,
 * each move applies that action, and the release ends it. All drawing goes straight through one
 * Graphics made in the constructor: each change first redraws the old outline in white to erase
 * it, then draws the new one in red. When visual styles are on and the OS reports major version 6
 * or later, the rectangle's interior is painted magenta, the form's transparency key, so the
 * selected area shows through.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ZensaLix.GUI
{
    internal sealed class SelectRectangle : Form
    {
        /// <summary>
        /// Drawn over the last outline to erase it, which works because the form's BackColor is
        /// also white, as set in InitializeComponent.
        /// </summary>
        private readonly Pen eraserPen = new Pen(Color.White, 2);
        private readonly Pen pen = new Pen(Color.Red, 2);

        /// <summary>
        /// What the current left-button press is doing; SetClickAction sets it on press from the
        /// CursPos under the pointer, and it returns to NoClick on release.
        /// </summary>
        private enum ClickAction { NoClick, Dragging, Outside, TopSizing, BottomSizing, LeftSizing, TopLeftSizing, BottomLeftSizing, RightSizing, TopRightSizing, BottomRightSizing }
        /// <summary>
        /// Where the pointer sits relative to the selection, as worked out by CursorPosition using
        /// a 10-pixel band around each edge and corner.
        /// </summary>
        private enum CursPos { WithinSelectionArea, OutsideSelectionArea, TopLine, BottomLine, LeftLine, RightLine, TopLeft, TopRight, BottomLeft, BottomRight }

        /// <summary>
        /// Graphics for the form, made once in the constructor; every outline and fill is drawn
        /// directly through it and not in a paint handler.
        /// </summary>
        private readonly Graphics g;
        private ClickAction currentAction;
        /// <summary>
        /// True while the left button is held; its only use is to let the first drag draw the
        /// rectangle.
        /// </summary>
        private bool leftButtonDown;
        /// <summary>
        /// Becomes true on the first left release and stays true. It switches mouse moves from
        /// drawing a new rectangle to moving or resizing this one, and S and double click save only
        /// once it is set.
        /// </summary>
        private bool rectangleDrawn;
        /// <summary>
        /// Screen point of the last left press; during the first drag it is the fixed corner the
        /// rectangle grows from.
        /// </summary>
        private Point clickPoint;

        private Rectangle selectedArea = Rectangle.Empty;
        /// <summary>
        /// The selection's corners in screen coordinates, as read from Cursor.Position.
        /// DrawSelection orders them so the top-left is never right of or below the bottom-right,
        /// and the resize guards keep that order.
        /// </summary>
        private Point currentTopLeft;
        private Point currentBottomRight;

        /// <summary>
        /// Offset from the selection's top-left corner to the point where a drag started, so the
        /// same spot of the rectangle stays under the pointer while it moves.
        /// </summary>
        private Point dragClickRelative;
        /// <summary>
        /// Size of the outline last drawn, refreshed on each press and after each change. The
        /// eraser pass uses it, so it must match what is on screen or a stale red line is left
        /// behind.
        /// </summary>
        private int rectangleHeight;
        private int rectangleWidth;
        /// <summary>
        /// Set when visual styles are on for a version 6 or later system; it turns on the magenta
        /// fill that makes the inside of the selection see-through.
        /// </summary>
        private bool isThemed;

        private System.ComponentModel.IContainer components;

        internal SelectRectangle()
        {
            // These styles govern the form's own painting; the selection outlines are drawn
            // separately through g.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer,true);
            InitializeComponent();
            MouseDown += MouseClickEvent;
            MouseDoubleClick += MouseDClick;
            MouseUp += MouseUpEvent;
            MouseMove += MouseMoveEvent;
            KeyDown += KeyPressEvent;
            // Kept for the form's lifetime and shared by DrawSelection, DragSelection and
            // ResizeSelection.
            g = CreateGraphics();

            // TopMost is raised once the form is shown, placing the overlay above other windows.
            Shown += (a,b) =>
            {
                TopMost = true;
                BringToFront();
            };

            // Queries the OS version; if the call made with the first structure size returns zero,
            // it is repeated with the smaller size before DWMajorVersion is read.
            NativeMethods.Osversioninfoex osVersionInfo = new NativeMethods.Osversioninfoex
            {
                DwosVersionInfoSize = 156
            };
            if (NativeMethods.GetVersionEX(ref osVersionInfo) == 0)
            {
                osVersionInfo.DwosVersionInfoSize = 148;
                NativeMethods.GetVersionEX(ref osVersionInfo);
            }

            // Windows Vista and newer support transparent overlays
            if (osVersionInfo.DWMajorVersion >= 6)
            {
                // Are visual styles enabled?
                var property = typeof(Application).GetProperty("RenderWithVisualStyles");
                // Without the property the constructor stops here; the handlers are already wired,
                // so selection still works, only without the transparent interior.
                if (property == null)
                    return;

                // Read through reflection; the property is static, so no instance is passed.
                isThemed = (bool)property.GetValue(null, null);

                if (isThemed)
                {
                    // Magenta is used as the mask color. Therefore, the interior of the
                    // rectangle is rendered in magenta and rendered transparently.
                    TransparencyKey = Color.Magenta;
                }
            }
        }

        /// <summary>
        /// Rectangle.Empty unless the selection was saved by S or a double click; Escape closes the
        /// form and leaves it empty.
        /// </summary>
        internal Rectangle SelectedArea
        {
            get { return selectedArea; }
        }

        private void SaveSelection()
        {
            // Width and height come from the corners; for example, corners (100,50) and (300,200)
            // give a 200 by 150 rectangle at (100,50).
            selectedArea = new Rectangle(currentTopLeft.X, currentTopLeft.Y, currentBottomRight.X - currentTopLeft.X, currentBottomRight.Y - currentTopLeft.Y);
            // OK tells the caller to read SelectedArea, and it is set before Close so the result
            // is in place when the form goes away.
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Escape closes at any time, while S saves only after the first rectangle exists.
        /// </summary>
        private void KeyPressEvent(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                Close();
            }
            else if (e.KeyCode == Keys.S && rectangleDrawn)
            {
                SaveSelection();
            }
        }

        private void MouseDClick(object sender, MouseEventArgs e)
        {
            if (!rectangleDrawn)
                return;
            // A double click on an edge or corner is ignored, so resizing clicks do not save; one
            // inside the rectangle or anywhere off it saves.
            if (CursorPosition() == CursPos.WithinSelectionArea || CursorPosition() == CursPos.OutsideSelectionArea)
                SaveSelection();
        }

        /// <summary>
        /// The action is chosen from the pointer's place against the current corners before
        /// anything changes. For an existing rectangle, the size and grab offset are stored here
        /// for the moves that follow.
        /// </summary>
        private void MouseClickEvent(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;
            SetClickAction();
            leftButtonDown = true;
            // Screen coordinates, matching the Cursor.Position reads used elsewhere.
            clickPoint = new Point(MousePosition.X, MousePosition.Y);
            if (!rectangleDrawn)
                return;
            rectangleHeight = currentBottomRight.Y - currentTopLeft.Y;
            rectangleWidth = currentBottomRight.X - currentTopLeft.X;

            // Example: with the top-left at (100,100), a press at (150,130) gives an offset of
            // (50,30).
            dragClickRelative.X = Cursor.Position.X - currentTopLeft.X;
            dragClickRelative.Y = Cursor.Position.Y - currentTopLeft.Y;
        }

        private void MouseUpEvent(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;
            // Any left release marks the rectangle as drawn, even a click without movement; after
            // it, moves edit the rectangle and never start a new one.
            rectangleDrawn = true;
            leftButtonDown = false;
            currentAction = ClickAction.NoClick;
        }

        /// <summary>
        /// While the first rectangle is being drawn only DrawSelection runs. After that, each move
        /// refreshes the cursor shape and then applies the action chosen on press; with NoClick,
        /// ResizeSelection matches no branch and draws nothing.
        /// </summary>
        private void MouseMoveEvent(object sender, MouseEventArgs e)
        {
            if (leftButtonDown && !rectangleDrawn)
                DrawSelection();
            if (!rectangleDrawn)
                return;
            // Called here only to set the cursor shape; the returned position is not used.
            CursorPosition();
            if (currentAction == ClickAction.Dragging)
                DragSelection();
            if (currentAction != ClickAction.Dragging && currentAction != ClickAction.Outside)
                ResizeSelection();
        }

        /// <summary>
        /// Tests run in a fixed order and the first match wins, and each match also sets the cursor
        /// shape. Edge tests leave out a 10-pixel zone at each end, so near a corner the corner
        /// test takes over. Example with corners (100,100) and (300,200): (105,150) is LeftLine;
        /// (105,105) fails the left-line Y range, which needs Y above 110, and becomes TopLeft;
        /// (200,150) is WithinSelectionArea; (50,50) is OutsideSelectionArea.
        /// </summary>
        private CursPos CursorPosition()
        {
            //Left line resize
            if (Cursor.Position.X > currentTopLeft.X - 10 && Cursor.Position.X < currentTopLeft.X + 10)
            {
                if (Cursor.Position.Y > currentTopLeft.Y + 10 && Cursor.Position.Y < currentBottomRight.Y - 10)
                {
                    Cursor = Cursors.SizeWE;
                    return CursPos.LeftLine;
                }
            }

            //Top Left corner resize
            if (Cursor.Position.X >= currentTopLeft.X - 10 && Cursor.Position.X <= currentTopLeft.X + 10)
            {
                if (Cursor.Position.Y >= currentTopLeft.Y - 10 && Cursor.Position.Y <= currentTopLeft.Y + 10)
                {
                    Cursor = Cursors.SizeNWSE;
                    return CursPos.TopLeft;
                }
            }

            //Bottom Left corner resize
            if (Cursor.Position.X >= currentTopLeft.X - 10 && Cursor.Position.X <= currentTopLeft.X + 10)
            {
                if (Cursor.Position.Y >= currentBottomRight.Y - 10 && Cursor.Position.Y <= currentBottomRight.Y + 10)
                {
                    Cursor = Cursors.SizeNESW;
                    return CursPos.BottomLeft;
                }
            }

            //Right line resize
            if (Cursor.Position.X > currentBottomRight.X - 10 && Cursor.Position.X < currentBottomRight.X + 10)
            {
                if (Cursor.Position.Y > currentTopLeft.Y + 10 && Cursor.Position.Y < currentBottomRight.Y - 10)
                {
                    Cursor = Cursors.SizeWE;
                    return CursPos.RightLine;
                }
            }

            //Top right corner resize
            if (Cursor.Position.X >= currentBottomRight.X - 10 && Cursor.Position.X <= currentBottomRight.X + 10)
            {
                if (Cursor.Position.Y >= currentTopLeft.Y - 10 && Cursor.Position.Y <= currentTopLeft.Y + 10)
                {
                    Cursor = Cursors.SizeNESW;
                    return CursPos.TopRight;
                }
            }

            //Bottom right corner resize
            if (Cursor.Position.X >= currentBottomRight.X - 10 && Cursor.Position.X <= currentBottomRight.X + 10)
            {
                if (Cursor.Position.Y >= currentBottomRight.Y - 10 && Cursor.Position.Y <= currentBottomRight.Y + 10)
                {
                    Cursor = Cursors.SizeNWSE;
                    return CursPos.BottomRight;
                }
            }

            //Top line resize
            if (Cursor.Position.Y > currentTopLeft.Y - 10 && Cursor.Position.Y < currentTopLeft.Y + 10)
            {
                if (Cursor.Position.X > currentTopLeft.X + 10 && Cursor.Position.X < currentBottomRight.X - 10)
                {
                    Cursor = Cursors.SizeNS;
                    return CursPos.TopLine;
                }
            }

            //Bottom line resize
            if (Cursor.Position.Y > currentBottomRight.Y - 10 && Cursor.Position.Y < currentBottomRight.Y + 10)
            {
                if (Cursor.Position.X > currentTopLeft.X + 10 && Cursor.Position.X < currentBottomRight.X - 10)
                {
                    Cursor = Cursors.SizeNS;
                    return CursPos.BottomLine;
                }
            }

            //Drag selection
            if (Cursor.Position.X >= currentTopLeft.X + 10 && Cursor.Position.X <= currentBottomRight.X - 10)
            {
                // The inner zone starts 10 pixels in from each side, so a selection narrower or
                // shorter than 20 pixels has no inside to grab.
                if (Cursor.Position.Y >= currentTopLeft.Y + 10 && Cursor.Position.Y <= currentBottomRight.Y - 10)
                {
                    Cursor = Cursors.Hand;
                    return CursPos.WithinSelectionArea;
                }
            }

            // Anything farther than 10 pixels from the rectangle's lines, and any point the tests
            // above did not match.
            Cursor = Cursors.No;
            return CursPos.OutsideSelectionArea;
        }

        /// <summary>
        /// Maps each CursPos to its ClickAction one to one, and every CursPos value has a case.
        /// </summary>
        private void SetClickAction()
        {
            switch (CursorPosition())
            {
                case CursPos.BottomLine:
                    currentAction = ClickAction.BottomSizing;
                    break;
                case CursPos.TopLine:
                    currentAction = ClickAction.TopSizing;
                    break;
                case CursPos.LeftLine:
                    currentAction = ClickAction.LeftSizing;
                    break;
                case CursPos.TopLeft:
                    currentAction = ClickAction.TopLeftSizing;
                    break;
                case CursPos.BottomLeft:
                    currentAction = ClickAction.BottomLeftSizing;
                    break;
                case CursPos.RightLine:
                    currentAction = ClickAction.RightSizing;
                    break;
                case CursPos.TopRight:
                    currentAction = ClickAction.TopRightSizing;
                    break;
                case CursPos.BottomRight:
                    currentAction = ClickAction.BottomRightSizing;
                    break;
                case CursPos.WithinSelectionArea:
                    currentAction = ClickAction.Dragging;
                    break;
                case CursPos.OutsideSelectionArea:
                    currentAction = ClickAction.Outside;
                    break;
            }
        }

        /// <summary>
        /// Moves only the edges tied to currentAction to the pointer, erasing the old outline first
        /// and drawing the new one after. Each guard keeps the moved edge more than 10 pixels from
        /// the opposite edge, and a move past that leaves the rectangle unchanged. Example: with
        /// the right edge at 300, dragging the left edge to X 295 is ignored, while X 250 sets the
        /// width to 50.
        /// </summary>
        private void ResizeSelection()
        {
            if (currentAction == ClickAction.LeftSizing)
            {
                if (Cursor.Position.X < currentBottomRight.X - 10)
                {
                    g.DrawRectangle(eraserPen, currentTopLeft.X, currentTopLeft.Y, rectangleWidth, rectangleHeight);

                    currentTopLeft.X = Cursor.Position.X;
                    rectangleWidth = currentBottomRight.X - currentTopLeft.X;
                    g.DrawRectangle(pen, currentTopLeft.X, currentTopLeft.Y, rectangleWidth, rectangleHeight);
                }
            }

            if (currentAction == ClickAction.TopLeftSizing)
            {
                if (Cursor.Position.X < currentBottomRight.X - 10)
                {
                    if (Cursor.Position.Y < currentBottomRight.Y - 10)
                    {
                        g.DrawRectangle(eraserPen, currentTopLeft.X, currentTopLeft.Y, rectangleWidth, rectangleHeight);

                        currentTopLeft.X = Cursor.Position.X;
                        currentTopLeft.Y = Cursor.Position.Y;

                        rectangleWidth = currentBottomRight.X - currentTopLeft.X;
                        rectangleHeight = currentBottomRight.Y - currentTopLeft.Y;

                        g.DrawRectangle(pen, currentTopLeft.X, currentTopLeft.Y, rectangleWidth, rectangleHeight);
                    }
                }
            }
            // Bottom-left moves the left edge and the bottom edge, so the width is recomputed from
            // the new left and the height from the new bottom.
            if (currentAction == ClickAction.BottomLeftSizing)
            {
                if (Cursor.Position.X < currentBottomRight.X - 10)
                {
                    if (Cursor.Position.Y > currentTopLeft.Y + 10)
                    {
                        g.DrawRectangle(eraserPen, currentTopLeft.X, currentTopLeft.Y, rectangleWidth, rectangleHeight);
                        currentTopLeft.X = Cursor.Position.X;
                        currentBottomRight.Y = Cursor.Position.Y;

                        rectangleWidth = currentBottomRight.X - currentTopLeft.X;
                        rectangleHeight = currentBottomRight.Y - currentTopLeft.Y;

                        g.DrawRectangle(pen, currentTopLeft.X, currentTopLeft.Y, rectangleWidth, rectangleHeight);
                    }
                }
            }

            if (currentAction == ClickAction.RightSizing)
            {
                if (Cursor.Position.X > currentTopLeft.X + 10)
                {
                    g.DrawRectangle(eraserPen, currentTopLeft.X, currentTopLeft.Y, rectangleWidth, rectangleHeight);

                    currentBottomRight.X = Cursor.Position.X;
                    rectangleWidth = currentBottomRight.X - currentTopLeft.X;

                    g.DrawRectangle(pen, currentTopLeft.X, currentTopLeft.Y, rectangleWidth, rectangleHeight);
                }
            }
            if (currentAction == ClickAction.TopRightSizing)
            {
                if (Cursor.Position.X > currentTopLeft.X + 10)
                {
                    if (Cursor.Position.Y < currentBottomRight.Y - 10)
                    {
                        g.DrawRectangle(eraserPen, currentTopLeft.X, currentTopLeft.Y, rectangleWidth, rectangleHeight);

                        currentBottomRight.X = Cursor.Position.X;
                        currentTopLeft.Y = Cursor.Position.Y;

                        rectangleWidth = currentBottomRight.X - currentTopLeft.X;
                        rectangleHeight = currentBottomRight.Y - currentTopLeft.Y;
                        g.DrawRectangle(pen, currentTopLeft.X, currentTopLeft.Y, rectangleWidth, rectangleHeight);
                    }
                }
            }
            if (currentAction == ClickAction.BottomRightSizing)
            {
                if (Cursor.Position.X > currentTopLeft.X + 10)
                {
                    if (Cursor.Position.Y > currentTopLeft.Y + 10)
                    {
                        g.DrawRectangle(eraserPen, currentTopLeft.X, currentTopLeft.Y, rectangleWidth, rectangleHeight);

                        currentBottomRight.X = Cursor.Position.X;
                        currentBottomRight.Y = Cursor.Position.Y;

                        rectangleWidth = currentBottomRight.X - currentTopLeft.X;
                        rectangleHeight = currentBottomRight.Y - currentTopLeft.Y;

                        g.DrawRectangle(pen, currentTopLeft.X, currentTopLeft.Y, rectangleWidth, rectangleHeight);
                    }
                }
            }

            if (currentAction == ClickAction.TopSizing)
            {
                if (Cursor.Position.Y < currentBottomRight.Y - 10)
                {
                    g.DrawRectangle(eraserPen, currentTopLeft.X, currentTopLeft.Y, rectangleWidth, rectangleHeight);

                    currentTopLeft.Y = Cursor.Position.Y;
                    rectangleHeight = currentBottomRight.Y - currentTopLeft.Y;

                    g.DrawRectangle(pen, currentTopLeft.X, currentTopLeft.Y, rectangleWidth, rectangleHeight);
                }
            }

            if (currentAction == ClickAction.BottomSizing)
            {
                if (Cursor.Position.Y > currentTopLeft.Y + 10)
                {
                    g.DrawRectangle(eraserPen, currentTopLeft.X, currentTopLeft.Y, rectangleWidth, rectangleHeight);
                    currentBottomRight.Y = Cursor.Position.Y;
                    rectangleHeight = currentBottomRight.Y - currentTopLeft.Y;

                    g.DrawRectangle(pen, currentTopLeft.X, currentTopLeft.Y, rectangleWidth, rectangleHeight);
                }
            }
        }

        /// <summary>
        /// Moves the whole rectangle at a fixed size so the grab offset stays under the pointer,
        /// clamping it inside the primary screen's bounds on each axis. Example: with width 200,
        /// screen width 1920, pointer X 1900 and offset 50, the left edge would be 1850, but 1850
        /// plus 200 passes 1920, so it is set to 1720. A pointer X of 40 gives -10, which becomes
        /// 0.
        /// </summary>
        private void DragSelection()
        {
            g.DrawRectangle(eraserPen, currentTopLeft.X, currentTopLeft.Y, rectangleWidth, rectangleHeight);

            if (Cursor.Position.X - dragClickRelative.X > 0)
            {
                if (Cursor.Position.X - dragClickRelative.X + rectangleWidth < Screen.PrimaryScreen.Bounds.Width)
                {
                    currentTopLeft.X = Cursor.Position.X - dragClickRelative.X;
                    currentBottomRight.X = currentTopLeft.X + rectangleWidth;
                }
                else
                {
                    currentTopLeft.X = Screen.PrimaryScreen.Bounds.Width - rectangleWidth;
                    currentBottomRight.X = currentTopLeft.X + rectangleWidth;
                }
            }
            else
            {
                currentTopLeft.X = 0;
                currentBottomRight.X = currentTopLeft.X + rectangleWidth;
            }


            if (Cursor.Position.Y - dragClickRelative.Y > 0)
            {
                if (Cursor.Position.Y - dragClickRelative.Y + rectangleHeight < Screen.PrimaryScreen.Bounds.Height)
                {
                    currentTopLeft.Y = Cursor.Position.Y - dragClickRelative.Y;
                    currentBottomRight.Y = currentTopLeft.Y + rectangleHeight;
                }
                else
                {
                    currentTopLeft.Y = Screen.PrimaryScreen.Bounds.Height - rectangleHeight;
                    currentBottomRight.Y = currentTopLeft.Y + rectangleHeight;
                }
            }
            else
            {
                currentTopLeft.Y = 0;
                currentBottomRight.Y = currentTopLeft.Y + rectangleHeight;
            }

            g.DrawRectangle(pen, currentTopLeft.X, currentTopLeft.Y, rectangleWidth, rectangleHeight);
        }

        /// <summary>
        /// Rebuilds the rectangle from clickPoint and the pointer, taking the smaller coordinate as
        /// the top-left on each axis, so dragging up or left works as well as down or right. The
        /// old outline is erased with the white pen and, when themed, the old magenta interior is
        /// painted back to white before the new outline and fill are drawn.
        /// </summary>
        private void DrawSelection()
        {
            Cursor = Cursors.Arrow;
            g.DrawRectangle(eraserPen, currentTopLeft.X, currentTopLeft.Y, currentBottomRight.X - currentTopLeft.X, currentBottomRight.Y - currentTopLeft.Y);
            if (isThemed)
                g.FillRectangle(Brushes.White, currentTopLeft.X, currentTopLeft.Y, currentBottomRight.X - currentTopLeft.X, currentBottomRight.Y - currentTopLeft.Y);

            // Example: a press at (300,200) with the pointer at (250,260) gives top-left (250,200)
            // and bottom-right (300,260).
            if (Cursor.Position.X < clickPoint.X)
            {
                currentTopLeft.X = Cursor.Position.X;
                currentBottomRight.X = clickPoint.X;
            }
            else
            {
                currentTopLeft.X = clickPoint.X;
                currentBottomRight.X = Cursor.Position.X;
            }
            if (Cursor.Position.Y < clickPoint.Y)
            {
                currentTopLeft.Y = Cursor.Position.Y;
                currentBottomRight.Y = clickPoint.Y;
            }
            else
            {
                currentTopLeft.Y = clickPoint.Y;
                currentBottomRight.Y = Cursor.Position.Y;
            }

            g.DrawRectangle(pen, currentTopLeft.X, currentTopLeft.Y, currentBottomRight.X - currentTopLeft.X, currentBottomRight.Y - currentTopLeft.Y);

            //Fill the interior with the transparency key
            if (isThemed)
            {
                // The brush colour has to match the TransparencyKey set in the constructor for the
                // fill to turn see-through.
                SolidBrush b = new SolidBrush(Color.Magenta);
                g.FillRectangle(b, currentTopLeft.X, currentTopLeft.Y, currentBottomRight.X - currentTopLeft.X, currentBottomRight.Y - currentTopLeft.Y);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// White background at half opacity, no border or control box, maximized and kept off the
        /// taskbar, so the overlay covers the screen while a selection is made.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.White;
            ClientSize = new Size(518, 416);
            ControlBox = false;
            Cursor = Cursors.Arrow;
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            Name = "Form1";
            Opacity = 0.5;
            Text = "Form1";
            WindowState = FormWindowState.Maximized;
            ResumeLayout(false);
            Text = "SelectRectangle";
        }
    }
}
