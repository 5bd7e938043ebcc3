/*
 * Takes one copy of every screen in the constructor and keeps a shaded copy beside it; the form
 * covers the virtual screen, so form coordinates and bitmap pixels match. Mouse handlers drive
 * _dragMode: a first drag sets the selection, later drags move or resize it, or, with a tool
 * chosen, draw a shape that becomes an OperateObject on release. OnPaint redraws everything from
 * this state each time, and FinishCapture renders the same operate list onto a crop of the clean
 * copy. Text is typed in a hidden TextBox and becomes an operate through CommitText.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Client.Controls.ScreenCapture
{
    /// <summary>
    /// 截图工具: shows a frozen shot of all screens with the outside of the selection darkened.
    /// Drag to select a region, then move or resize it; the toolbar draws rectangles, ellipses,
    /// arrows, lines and text in a chosen colour. Finishing (toolbar or double-click) gives Image
    /// and DialogResult.OK; Esc, right-click or the cancel button give Cancel.
    /// </summary>
    public class CaptureImageTool : Form
    {
        /// <summary>
        /// The gesture in progress: set in OnMouseDown, read by OnMouseMove, reset to None on each
        /// left-button release.
        /// </summary>
        private enum DragMode { None, Selecting, Moving, Resizing, Drawing }

        /// <summary>
        /// One toolbar entry. Text is null for colour swatches, and width, layout and drawing all
        /// branch on that; PlaceToolbar fills in Bounds.
        /// </summary>
        private class ToolButton
        {
            public Rectangle Bounds;
            public string Text;
            public DrawStyle Style;
            public Color Color;
            public Action Click;
        }

        private const int HandleSize = 6;
        private const int ToolbarHeight = 30;

        /// <summary>
        /// One swatch button per colour is added after the text buttons, in this order.
        /// </summary>
        private static readonly Color[] Colors = { Color.Red, Color.Yellow, Color.LimeGreen, Color.DodgerBlue, Color.Black, Color.White };

        /// <summary>
        /// The untouched shot; _darkScreen is the same shot shaded. Both match the form's client
        /// area pixel for pixel.
        /// </summary>
        private readonly Bitmap _screen;
        private readonly Bitmap _darkScreen;
        /// <summary>
        /// Finished drawings in the order made; painting replays them in that order and Undo
        /// removes the last.
        /// </summary>
        private readonly List<OperateObject> _operates = new List<OperateObject>();
        private readonly List<ToolButton> _buttons = new List<ToolButton>();
        private readonly Font _textFont = new Font("Microsoft YaHei", 12f);
        private readonly Font _toolFont = new Font("Microsoft YaHei", 9f);
        /// <summary>
        /// One shared editor for the Text tool, so only one text is edited at a time.
        /// </summary>
        private readonly TextBox _textBox;

        private Image _image;
        /// <summary>
        /// In form coordinates; _hasSelection turns true only after a drag leaves both sides above
        /// 2 px.
        /// </summary>
        private Rectangle _selection;
        private bool _hasSelection;
        private DragMode _dragMode;
        /// <summary>
        /// Index into Handles() of the handle being dragged.
        /// </summary>
        private int _resizeHandle;
        /// <summary>
        /// The press point, the selection as it was at the press, and the clamped current end of a
        /// stroke.
        /// </summary>
        private Point _dragStart;
        private Rectangle _selectionAtDragStart;
        private Point _strokeEnd;
        private DrawStyle _drawStyle = DrawStyle.None;
        private Color _color = Color.Red;
        private Rectangle _toolbar;

        public CaptureImageTool()
        {
            // The virtual screen spans all monitors and its origin can be negative; copying it to
            // the bitmap's (0,0) and giving the form the same bounds makes a form point and a
            // bitmap pixel the same.
            Rectangle virtualScreen = SystemInformation.VirtualScreen;
            _screen = new Bitmap(virtualScreen.Width, virtualScreen.Height);
            using (Graphics g = Graphics.FromImage(_screen))
            {
                g.CopyFromScreen(virtualScreen.Location, Point.Empty, virtualScreen.Size);
            }
            // The shaded copy is what shows outside the selection; OnPaint draws the clean copy
            // back over the selection only.
            _darkScreen = new Bitmap(_screen);
            using (Graphics g = Graphics.FromImage(_darkScreen))
            using (SolidBrush shade = new SolidBrush(Color.FromArgb(120, 0, 0, 0)))
            {
                g.FillRectangle(shade, 0, 0, _darkScreen.Width, _darkScreen.Height);
            }

            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            Bounds = virtualScreen;
            TopMost = true;
            ShowInTaskbar = false;
            // KeyPreview lets Escape reach OnKeyDown even while the text box has focus.
            KeyPreview = true;
            DoubleBuffered = true;
            Cursor = Cursors.Cross;

            _textBox = new TextBox { Multiline = true, BorderStyle = BorderStyle.FixedSingle, Font = _textFont, Visible = false };
            // The box grows with its text; FitTextBox sets its size.
            _textBox.TextChanged += (s, e) => FitTextBox();
            _textBox.KeyDown += TextBox_KeyDown;
            Controls.Add(_textBox);

            // Text buttons come first and swatches after; PlaceToolbar lays them out left to right
            // in list order, and the click test takes the first match.
            AddToolButton("矩形", DrawStyle.Rectangle, null);
            AddToolButton("椭圆", DrawStyle.Ellipse, null);
            AddToolButton("箭头", DrawStyle.Arrow, null);
            AddToolButton("直线", DrawStyle.Line, null);
            AddToolButton("文字", DrawStyle.Text, null);
            AddToolButton("撤销", DrawStyle.None, Undo);
            AddToolButton("取消", DrawStyle.None, CancelCapture);
            AddToolButton("完成", DrawStyle.None, FinishCapture);
            foreach (Color color in Colors)
            {
                Color c = color;
                // A swatch sets the colour for new drawings and recolours text being typed,
                // without committing it.
                _buttons.Add(new ToolButton { Color = c, Click = () => { _color = c; _textBox.ForeColor = c; } });
            }
        }

        /// <summary>
        /// The selected region with the drawings on it; null until the capture is finished.
        /// </summary>
        public Image Image
        {
            get { return _image; }
        }

        private void AddToolButton(string text, DrawStyle style, Action click)
        {
            // Buttons without an action of their own select their drawing style.
            _buttons.Add(new ToolButton { Text = text, Style = style, Click = click ?? (() => SelectTool(style)) });
        }

        private void SelectTool(DrawStyle style)
        {
            CommitText();
            // Text typed with the old tool is committed first. Choosing the active tool again
            // turns it off; with no tool, the mouse moves and resizes the selection instead.
            _drawStyle = _drawStyle == style ? DrawStyle.None : style;
        }

        /// <summary>
        /// DrawStyle and OperateType list Text and Line in a different order, so they are mapped by name.
        /// </summary>
        private static OperateType ToOperateType(DrawStyle style)
        {
            switch (style)
            {
                case DrawStyle.Rectangle: return OperateType.DrawRectangle;
                case DrawStyle.Ellipse: return OperateType.DrawEllipse;
                case DrawStyle.Arrow: return OperateType.DrawArrow;
                case DrawStyle.Line: return OperateType.DrawLine;
                case DrawStyle.Text: return OperateType.DrawText;
                default: return OperateType.None;
            }
        }

        #region Mouse and keys

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Right-click cancels at any stage, even in the middle of a drag.
            if (e.Button == MouseButtons.Right)
            {
                CancelCapture();
                return;
            }
            if (e.Button != MouseButtons.Left)
            {
                return;
            }
            // _toolbar is empty before a selection exists, so toolbar clicks need one. The click
            // goes to the first button whose bounds hold the point, or to none when it falls
            // between buttons.
            if (_hasSelection && _toolbar.Contains(e.Location))
            {
                foreach (ToolButton button in _buttons)
                {
                    if (button.Bounds.Contains(e.Location))
                    {
                        button.Click();
                        break;
                    }
                }
                Invalidate();
                return;
            }
            // Any other press first fixes text being typed, so the new gesture neither loses nor
            // moves it.
            CommitText();
            _dragStart = e.Location;
            // Move and resize deltas are applied to this copy rather than to the live selection,
            // so the rectangle doesn't drift across move events.
            _selectionAtDragStart = _selection;
            if (!_hasSelection)
            {
                // With no selection, every press starts a new one, anywhere on screen.
                _dragMode = DragMode.Selecting;
                _selection = new Rectangle(e.Location, Size.Empty);
            }
            else if (_drawStyle != DrawStyle.None)
            {
                // With a tool chosen, presses outside the selection do nothing, and the selection
                // can't be moved or resized until the tool is turned off.
                if (!_selection.Contains(e.Location))
                {
                    return;
                }
                if (_drawStyle == DrawStyle.Text)
                {
                    StartText(e.Location);
                    return;
                }
                _dragMode = DragMode.Drawing;
                _strokeEnd = e.Location;
            }
            else
            {
                // Handles are tested before the interior, so a press on a handle inside the
                // rectangle resizes instead of moving. A press on neither leaves _dragMode at
                // None.
                _resizeHandle = HitHandle(e.Location);
                if (_resizeHandle >= 0)
                {
                    _dragMode = DragMode.Resizing;
                }
                else if (_selection.Contains(e.Location))
                {
                    _dragMode = DragMode.Moving;
                }
            }
            Invalidate();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Point p = e.Location;
            // Deltas are measured from the press, not from the last move event.
            int dx = p.X - _dragStart.X;
            int dy = p.Y - _dragStart.Y;
            Rectangle r = _selectionAtDragStart;
            switch (_dragMode)
            {
                case DragMode.Selecting:
                    // Normalize lets the drag go in any direction.
                    _selection = Normalize(_dragStart, p);
                    break;
                case DragMode.Moving:
                    // Clamped so the whole rectangle stays on the form: on a 1920-wide form a
                    // 400-wide selection stops at X = 1520.
                    r.X = Math.Max(0, Math.Min(r.X + dx, ClientSize.Width - r.Width));
                    r.Y = Math.Max(0, Math.Min(r.Y + dy, ClientSize.Height - r.Height));
                    _selection = r;
                    break;
                case DragMode.Resizing:
                    // Each handle moves only its own edges; handle 2, top right, moves top and
                    // right. Normalize swaps edges when one is dragged past the opposite one, so
                    // the rectangle flips instead of going negative.
                    int left = r.Left, top = r.Top, right = r.Right, bottom = r.Bottom;
                    if (_resizeHandle == 0 || _resizeHandle == 3 || _resizeHandle == 5) left += dx;
                    if (_resizeHandle == 2 || _resizeHandle == 4 || _resizeHandle == 7) right += dx;
                    if (_resizeHandle == 0 || _resizeHandle == 1 || _resizeHandle == 2) top += dy;
                    if (_resizeHandle == 5 || _resizeHandle == 6 || _resizeHandle == 7) bottom += dy;
                    _selection = Normalize(new Point(left, top), new Point(right, bottom));
                    break;
                case DragMode.Drawing:
                    // The stroke's end is clamped into the selection; its start is the press
                    // point, already inside.
                    _strokeEnd = new Point(Math.Max(_selection.Left, Math.Min(p.X, _selection.Right)),
                        Math.Max(_selection.Top, Math.Min(p.Y, _selection.Bottom)));
                    break;
                default:
                    // Only hovering with no gesture updates the cursor, and it doesn't repaint.
                    UpdateCursor(p);
                    return;
            }
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button != MouseButtons.Left)
            {
                return;
            }
            if (_dragMode == DragMode.Selecting)
            {
                // A click or a drag of 2 px or less leaves no selection, so the next press starts
                // a new one.
                _hasSelection = _selection.Width > 2 && _selection.Height > 2;
                if (!_hasSelection)
                {
                    _selection = Rectangle.Empty;
                }
            }
            else if (_dragMode == DragMode.Drawing)
            {
                // Strokes that move 2 px or less on both axes are dropped, so a stray click with a
                // tool draws nothing.
                if (Math.Abs(_strokeEnd.X - _dragStart.X) > 2 || Math.Abs(_strokeEnd.Y - _dragStart.Y) > 2)
                {
                    _operates.Add(new OperateObject(ToOperateType(_drawStyle), _color, StrokeData(_drawStyle, _dragStart, _strokeEnd)));
                }
            }
            _dragMode = DragMode.None;
            // The toolbar is placed again after each gesture, so it follows a moved or resized
            // selection; OnPaint hides it while dragging.
            PlaceToolbar();
            Invalidate();
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            // Finishes only with no tool chosen, inside the selection and off the toolbar, which
            // can lie inside the selection when placed at its top.
            if (e.Button == MouseButtons.Left && _hasSelection && _selection.Contains(e.Location)
                && !_toolbar.Contains(e.Location) && _drawStyle == DrawStyle.None)
            {
                FinishCapture();
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Escape)
            {
                // Escape first discards text being typed without committing it; only a second
                // Escape cancels the capture.
                if (_textBox.Visible)
                {
                    _textBox.Visible = false;
                    Invalidate();
                }
                else
                {
                    CancelCapture();
                }
            }
        }

        private void UpdateCursor(Point p)
        {
            // Before a selection exists the cross shows where one will start; over the toolbar the
            // default cursor shows.
            if (!_hasSelection || _toolbar.Contains(p))
            {
                Cursor = _hasSelection ? Cursors.Default : Cursors.Cross;
                return;
            }
            if (_drawStyle != DrawStyle.None)
            {
                Cursor = _selection.Contains(p) ? (_drawStyle == DrawStyle.Text ? Cursors.IBeam : Cursors.Cross) : Cursors.Default;
                return;
            }
            int handle = HitHandle(p);
            // Indexed like Handles(): corners get diagonal arrows, top and bottom middles
            // vertical, left and right middles horizontal.
            Cursor[] cursors = { Cursors.SizeNWSE, Cursors.SizeNS, Cursors.SizeNESW, Cursors.SizeWE, Cursors.SizeWE, Cursors.SizeNESW, Cursors.SizeNS, Cursors.SizeNWSE };
            Cursor = handle >= 0 ? cursors[handle] : (_selection.Contains(p) ? Cursors.SizeAll : Cursors.Default);
        }

        #endregion

        #region Text

        private void StartText(Point location)
        {
            _textBox.ForeColor = _color;
            _textBox.Text = string.Empty;
            // The box's top-left is the press point in form coordinates, which is also where the
            // committed text is drawn.
            _textBox.Location = location;
            FitTextBox();
            _textBox.Visible = true;
            _textBox.Focus();
        }

        private void FitTextBox()
        {
            // Two spaces of slack plus padding keep the box a little wider than its text; it is
            // capped at the selection's right and bottom edges but kept at least 20 px. At x = 900
            // with the selection ending at 1000, the width is at most 100.
            Size size = TextRenderer.MeasureText(_textBox.Text + "  ", _textFont);
            int maxWidth = Math.Max(20, _selection.Right - _textBox.Left);
            int maxHeight = Math.Max(20, _selection.Bottom - _textBox.Top);
            _textBox.Size = new Size(Math.Min(size.Width + 8, maxWidth), Math.Min(size.Height + 6, maxHeight));
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Shift+Enter falls through and adds a line in the multiline box; SuppressKeyPress
            // stops a committing Enter from also inserting a newline.
            if (e.KeyCode == Keys.Enter && !e.Shift)
            {
                e.SuppressKeyPress = true;
                CommitText();
                Invalidate();
            }
        }

        /// <summary>
        /// Turns the text being typed into a fixed text drawing.
        /// </summary>
        private void CommitText()
        {
            if (!_textBox.Visible)
            {
                return;
            }
            // Hidden first, so any later call finds nothing to commit.
            _textBox.Visible = false;
            // Text of only whitespace is dropped.
            if (_textBox.Text.Trim().Length > 0)
            {
                // The box's bounds are stored; DrawOperate draws the string 2 px in from their
                // corner.
                DrawTextData data = new DrawTextData(_textBox.Text, _textFont, _textBox.Bounds);
                data.Completed = true;
                _operates.Add(new OperateObject(OperateType.DrawText, _textBox.ForeColor, data));
            }
            // Keyboard focus goes back to the form once the box is hidden.
            Focus();
        }

        #endregion

        #region Actions

        private void Undo()
        {
            // Text being typed is committed first, so Undo removes that text rather than an
            // earlier drawing.
            CommitText();
            if (_operates.Count > 0)
            {
                _operates.RemoveAt(_operates.Count - 1);
            }
        }

        private void CancelCapture()
        {
            // Setting DialogResult closes a form shown with ShowDialog.
            DialogResult = DialogResult.Cancel;
        }

        private void FinishCapture()
        {
            // With no selection there is nothing to crop, so finishing does nothing and the form
            // stays open.
            if (!_hasSelection)
            {
                return;
            }
            CommitText();
            Bitmap result = new Bitmap(_selection.Width, _selection.Height);
            using (Graphics g = Graphics.FromImage(result))
            {
                // The crop comes from the clean shot. Shifting the origin by the selection's
                // corner puts operates, stored in form coordinates, in place: with the selection
                // at (100,50), a rectangle at (120,70) lands at (20,20).
                g.DrawImage(_screen, new Rectangle(Point.Empty, _selection.Size), _selection, GraphicsUnit.Pixel);
                g.TranslateTransform(-_selection.X, -_selection.Y);
                DrawOperates(g);
            }
            // An image from an earlier finish is released before it is replaced.
            if (_image != null)
            {
                _image.Dispose();
            }
            _image = result;
            DialogResult = DialogResult.OK;
        }

        #endregion

        #region Painting

        /// <summary>
        /// Left empty: OnPaint covers the whole client area with the shaded shot, so no background
        /// erase is needed.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.DrawImage(_darkScreen, new Rectangle(Point.Empty, _darkScreen.Size));
            // Until a drag begins there is only the shaded screen.
            if (_selection.Width <= 0 || _selection.Height <= 0)
            {
                return;
            }
            // Same source and destination rectangle, because the form and the shot share
            // coordinates.
            g.DrawImage(_screen, _selection, _selection, GraphicsUnit.Pixel);

            g.SmoothingMode = SmoothingMode.AntiAlias;
            // Clipped so drawings and the stroke in progress never spill outside the selection.
            g.SetClip(_selection);
            DrawOperates(g);
            // The stroke being dragged is built from the same data it will be stored with, so what
            // shows before release matches what is kept.
            if (_dragMode == DragMode.Drawing)
            {
                DrawOperate(g, new OperateObject(ToOperateType(_drawStyle), _color, StrokeData(_drawStyle, _dragStart, _strokeEnd)));
            }
            g.ResetClip();
            g.SmoothingMode = SmoothingMode.None;

            using (Pen border = new Pen(Color.DeepSkyBlue))
            {
                g.DrawRectangle(border, _selection);
                // Handles show only with no drawing tool, the same case in which they can be
                // dragged.
                if (_drawStyle == DrawStyle.None)
                {
                    foreach (Rectangle handle in Handles())
                    {
                        g.FillRectangle(Brushes.DeepSkyBlue, handle);
                    }
                }
            }

            // The toolbar is hidden during any gesture and before a selection exists.
            if (_hasSelection && _dragMode == DragMode.None)
            {
                DrawToolbar(g);
            }
        }

        private void DrawOperates(Graphics g)
        {
            foreach (OperateObject operate in _operates)
            {
                DrawOperate(g, operate);
            }
        }

        /// <summary>
        /// Line and arrow keep their direction as two points; rectangle and ellipse get a
        /// normalised rectangle, so any drag direction works. DrawOperate casts Data back to the
        /// matching type.
        /// </summary>
        private static object StrokeData(DrawStyle style, Point start, Point end)
        {
            if (style == DrawStyle.Arrow || style == DrawStyle.Line)
            {
                return new[] { start, end };
            }
            return Normalize(start, end);
        }

        private static void DrawOperate(Graphics g, OperateObject operate)
        {
            // The caller's smoothing mode is restored at the end.
            SmoothingMode mode = g.SmoothingMode;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            using (Pen pen = new Pen(operate.Color, 2f))
            {
                switch (operate.OperateType)
                {
                    case OperateType.DrawRectangle:
                        g.DrawRectangle(pen, (Rectangle)operate.Data);
                        break;
                    case OperateType.DrawEllipse:
                        g.DrawEllipse(pen, (Rectangle)operate.Data);
                        break;
                    case OperateType.DrawLine:
                    case OperateType.DrawArrow:
                        Point[] points = (Point[])operate.Data;
                        // The filled cap is attached only for arrows; lines use the same pen
                        // without it.
                        using (AdjustableArrowCap cap = new AdjustableArrowCap(4f, 5f, true))
                        {
                            if (operate.OperateType == OperateType.DrawArrow)
                            {
                                pen.CustomEndCap = cap;
                            }
                            g.DrawLine(pen, points[0], points[1]);
                        }
                        break;
                    case OperateType.DrawText:
                        DrawTextData text = (DrawTextData)operate.Data;
                        using (SolidBrush brush = new SolidBrush(operate.Color))
                        {
                            Rectangle r = text.TextRect;
                            // Shifted 2 px so the text sits where it appeared inside the text box.
                            g.DrawString(text.Text, text.Font, brush, new RectangleF(r.X + 2, r.Y + 2, r.Width, r.Height));
                        }
                        break;
                }
            }
            g.SmoothingMode = mode;
        }

        /// <summary>
        /// Places the toolbar below the frame (Bottom), or just above it (BottomUp) when there is no
        /// room below, or inside its top edge (Top) when neither fits; right-aligned to the frame.
        /// </summary>
        private void PlaceToolbar()
        {
            // Width is 8 px plus 40 per text button and 20 per swatch: 448 px for the 8 text
            // buttons and 6 swatches.
            int width = 8;
            foreach (ToolButton button in _buttons)
            {
                width += button.Text != null ? 40 : 20;
            }
            // Right-aligned to the selection but kept on screen: with the selection's right edge
            // at 1000 on a 1920-wide form, x = 552.
            int x = Math.Max(0, Math.Min(_selection.Right - width, ClientSize.Width - width));
            // On a 1080-high form, a selection ending at 1050 has no room below (1050 + 34 >
            // 1080), so the bar goes above when the selection's top is at least 34.
            DrawToolsDockStyle dock = _selection.Bottom + 4 + ToolbarHeight <= ClientSize.Height ? DrawToolsDockStyle.Bottom
                : _selection.Top - 4 - ToolbarHeight >= 0 ? DrawToolsDockStyle.BottomUp : DrawToolsDockStyle.Top;
            int y;
            switch (dock)
            {
                case DrawToolsDockStyle.Bottom:
                    y = _selection.Bottom + 4;
                    break;
                case DrawToolsDockStyle.BottomUp:
                    y = _selection.Top - 4 - ToolbarHeight;
                    break;
                default:
                    y = _selection.Top + 4;
                    break;
            }
            // Without a selection the toolbar is empty, which rules out toolbar clicks and the
            // toolbar case in UpdateCursor.
            _toolbar = _hasSelection ? new Rectangle(x, y, width, ToolbarHeight) : Rectangle.Empty;

            int left = _toolbar.X + 4;
            foreach (ToolButton button in _buttons)
            {
                if (button.Text != null)
                {
                    // Text buttons are 38 px wide in 40 px slots; swatches are 16 px squares
                    // centred in 20 px slots.
                    button.Bounds = new Rectangle(left, _toolbar.Y + 3, 38, ToolbarHeight - 6);
                    left += 40;
                }
                else
                {
                    button.Bounds = new Rectangle(left + 2, _toolbar.Y + 7, 16, 16);
                    left += 20;
                }
            }
        }

        private void DrawToolbar(Graphics g)
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            using (GraphicsPath path = CreateRoundPath(_toolbar, 6, RoundStyle.All))
            using (SolidBrush back = new SolidBrush(Color.FromArgb(240, 250, 250, 250)))
            {
                g.FillPath(back, path);
                g.DrawPath(Pens.Gray, path);
            }
            int textButtons = 0;
            foreach (ToolButton button in _buttons)
            {
                if (button.Text != null)
                {
                    // Only the button of the current tool is highlighted; action buttons have
                    // style None and never are.
                    bool active = button.Style != DrawStyle.None && button.Style == _drawStyle;
                    if (active)
                    {
                        RoundStyle corners = textButtons == 0 ? RoundStyle.Left : RoundStyle.All;
                        using (GraphicsPath path = CreateRoundPath(button.Bounds, 4, corners))
                        {
                            g.FillPath(Brushes.LightSkyBlue, path);
                        }
                    }
                    TextRenderer.DrawText(g, button.Text, _toolFont, button.Bounds, Color.Black,
                        TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
                    textButtons++;
                }
                else
                {
                    using (SolidBrush swatch = new SolidBrush(button.Color))
                    {
                        g.FillRectangle(swatch, button.Bounds);
                    }
                    // The current colour's swatch gets a black outline, the others grey.
                    g.DrawRectangle(button.Color == _color ? Pens.Black : Pens.Gray, button.Bounds);
                }
            }
            g.SmoothingMode = SmoothingMode.None;
        }

        private static GraphicsPath CreateRoundPath(Rectangle r, int radius, RoundStyle style)
        {
            bool tl = style == RoundStyle.All || style == RoundStyle.Left || style == RoundStyle.Top;
            bool tr = style == RoundStyle.All || style == RoundStyle.Right || style == RoundStyle.Top;
            bool br = style == RoundStyle.All || style == RoundStyle.Right || style == RoundStyle.Bottom;
            bool bl = style == RoundStyle.All || style == RoundStyle.Left || style == RoundStyle.Bottom;
            int d = radius * 2;
            GraphicsPath path = new GraphicsPath();
            // A square corner gets a zero-length line at the corner point, so the figure still
            // passes through it; CloseFigure joins the last corner to the first.
            if (tl) path.AddArc(r.Left, r.Top, d, d, 180, 90); else path.AddLine(r.Left, r.Top, r.Left, r.Top);
            if (tr) path.AddArc(r.Right - d, r.Top, d, d, 270, 90); else path.AddLine(r.Right, r.Top, r.Right, r.Top);
            if (br) path.AddArc(r.Right - d, r.Bottom - d, d, d, 0, 90); else path.AddLine(r.Right, r.Bottom, r.Right, r.Bottom);
            if (bl) path.AddArc(r.Left, r.Bottom - d, d, d, 90, 90); else path.AddLine(r.Left, r.Bottom, r.Left, r.Bottom);
            path.CloseFigure();
            return path;
        }

        #endregion

        #region Geometry

        private static Rectangle Normalize(Point a, Point b)
        {
            // Corners may come in any order: (50,80) and (10,20) give X 10, Y 20, width 40, height
            // 60.
            return Rectangle.FromLTRB(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Max(a.X, b.X), Math.Max(a.Y, b.Y));
        }

        /// <summary>
        /// The eight resize handles: 0-2 top row left to right, 3 and 4 left and right middle, 5-7 bottom row.
        /// </summary>
        private Rectangle[] Handles()
        {
            Rectangle s = _selection;
            int h = HandleSize;
            // Edge midpoints use integer halves; each handle is a HandleSize square centred on its
            // point.
            int[] xs = { s.Left, s.Left + s.Width / 2, s.Right };
            int[] ys = { s.Top, s.Top + s.Height / 2, s.Bottom };
            List<Rectangle> handles = new List<Rectangle>();
            for (int row = 0; row < 3; row++)
            {
                for (int col = 0; col < 3; col++)
                {
                    // The centre point is skipped, leaving eight handles.
                    if (row != 1 || col != 1)
                    {
                        handles.Add(new Rectangle(xs[col] - h / 2, ys[row] - h / 2, h, h));
                    }
                }
            }
            return handles.ToArray();
        }

        private int HitHandle(Point p)
        {
            Rectangle[] handles = Handles();
            for (int i = 0; i < handles.Length; i++)
            {
                Rectangle hit = handles[i];
                // The hit area is 3 px larger on each side than the drawn handle, 12 px square;
                // the first match wins, so on a tiny selection lower-numbered handles take
                // priority.
                hit.Inflate(3, 3);
                if (hit.Contains(p))
                {
                    return i;
                }
            }
            return -1;
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _screen.Dispose();
                _darkScreen.Dispose();
                _textFont.Dispose();
                _toolFont.Dispose();
                // Image is released with the form, so a caller must use or copy it before
                // disposing the form.
                if (_image != null)
                {
                    _image.Dispose();
                    _image = null;
                }
            }
            base.Dispose(disposing);
        }
    }
}
