/*
 * Implements an owner-drawn, multi-line text editor with syntax colouring for command, menu and
 * script text. The document is a list of lines, and each line's text normally ends in '\n'. The
 * caret (caretLine/caretChar) and an optional selection anchor (selectionEndLine/selectionEndChar,
 * -1 when absent) make up the selection state. Keyboard, mouse and public APIs all change that
 * state through InternalSelect. Every edit goes through the SelectedText setter, which deletes the
 * selection, inserts the new text, records undo data and then refreshes the gutter, scrollbars,
 * caret and repaint. Painting draws into a BufferedGraphics back buffer through its HDC with GDI
 * or Uniscribe calls. Lines above the view are scanned only to track comment and brace state.
 * CreateFont sets the font metrics and remeasures every line; until it runs, the field defaults
 * apply.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Color = System.Drawing.Color;
using System.Text;
using System.Windows.Forms;
using ZensaLix.IRC.Scripting;
using ZensaLix.Options;
using Shortcuts = ZensaLix.Options.Shortcuts;
using ZensaLix.Properties;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;

namespace ZensaLix.GUI.Controls
{
  /// <summary>
  /// The only child controls added are the two scrollbars; all text, the gutter, the selection and
  /// the caret position are produced by the painting and measuring code below.
  /// </summary>
  internal sealed class EditControl : Control
  {
    /// <summary>
    /// Pixel gap between the left edge of the text area and column 0. It is added to LeftPos in
    /// painting, in hit-testing and in caret placement.
    /// </summary>
    private const int BorderLeft = 1;
    /// <summary>
    /// Caret width in pixels, passed to CreateCaret when the control gains focus and when a font is
    /// created.
    /// </summary>
    private const int CaretWidth = 1;
    /// <summary>
    /// The standard Win32 IDC_HAND cursor resource id, loaded in WndProc when the control's Cursor
    /// is the hand cursor.
    /// </summary>
    private const int IdcHand = 32649;

    /// <summary>
    /// Static, so every instance shares it. The first constructor call fills it with command names
    /// that start with '/'. Only the keys are read (by IsKeyword); the values are empty strings.
    /// </summary>
    private static readonly Dictionary<string, string> Commands = new Dictionary<string, string>();
    /// <summary>
    /// Owns the back buffer memory. MaximumBuffer starts at 1x1 and is raised to the message-area
    /// size in ResizeClientArea, before each reallocation.
    /// </summary>
    private readonly BufferedGraphicsContext bufferedGraphicsContext;

    /// <summary>
    /// The document model. Text normally carries a trailing '\n', so LineLength is Text.Length - 1.
    /// Width is the cached pixel width, which SetScrollbar uses for the horizontal range and
    /// GetPointFromChar uses for the end-of-line x. MissingGlyphs selects the Uniscribe fallback
    /// path when measuring and painting.
    /// </summary>
    private readonly List<LineStruct> lines = new List<LineStruct>();
    /// <summary>
    /// Chooses which prefix rules OnPaint, ParseHiddenLine and CountBrackets apply (Command, Menu
    /// or Script handling).
    /// </summary>
    private readonly EditType editType;
    private readonly HScrollBar hscrollBar;
    /// <summary>
    /// Undo and redo are stacks of UndoItem. SaveUndo pushes to undoList and empties redoList; Undo
    /// and Redo move items between the two.
    /// </summary>
    private readonly Stack<UndoItem> redoList = new Stack<UndoItem>();
    private readonly StringFormat stringFormat = new StringFormat(StringFormat.GenericTypographic);
    private readonly Stack<UndoItem> undoList = new Stack<UndoItem>();
    private readonly VScrollBar vscrollBar;
    /// <summary>
    /// Client size minus any visible scrollbar, clamped to at least 1 in ResizeClientArea.
    /// messageWidth also serves as the default width limit for MeasureString.
    /// </summary>
    private int messageHeight;
    private int messageWidth;

    /// <summary>
    /// Recreated by every ResizeClientArea call. Its Graphics supplies the HDC for all GDI
    /// measuring and drawing, so GetHdc/ReleaseHdc pairs appear throughout.
    /// </summary>
    private BufferedGraphics bufferedGraphics;

    /// <summary>
    /// Records whether HideCaret was last called, so that SetCaretPos alternates HideCaret and
    /// ShowCaret without repeating either.
    /// </summary>
    private bool caretVisible = true;
    /// <summary>
    /// The caret is one end of the selection. caretChar is an index into the line's Text and may
    /// sit one past the last visible character, because InternalSelect allows up to LineLength + 1.
    /// </summary>
    private int caretLine;
    private int caretChar;

    /// <summary>
    /// The selection anchor; -1 in both fields means no selection. HasSelection also requires the
    /// anchor to differ from the caret.
    /// </summary>
    private int selectionEndLine = -1;
    private int selectionEndChar = -1;

    /// <summary>
    /// Both are set in CreateFont. reallineheight is the font height + 1 and drives scrolling,
    /// caret y and selection rows. lineHeight adds (height / 2) * spacing and drives painted rows.
    /// Example: tmHeight 16 with spacing 1 gives reallineheight 17 and lineHeight 25.
    /// </summary>
    private int lineHeight = 8;
    private int reallineheight = 8;
    /// <summary>
    /// Number of whole rows that fit, computed as messageHeight / reallineheight in
    /// ResizeClientArea.
    /// </summary>
    private int shownLines;

    private int maxCharacterWidth;
    /// <summary>
    /// Average glyph width from the text metrics. MeasureString uses it as the per-character width
    /// on the fixed-width path, and Shift+wheel uses it as the horizontal step in pixels.
    /// </summary>
    private int avgCharacterWidth = 9;
    private string font = "Verdana";
    private int fontSize = 9;

    private bool click;
    private Point lastClick = new Point(-1, -1);
    /// <summary>
    /// Point offset added to the requested size in CreateFont. MessageFontSize subtracts it again,
    /// so the zoom keys can recreate the font from the unzoomed size.
    /// </summary>
    private int zoom;

    /// <summary>
    /// Set from the font name in CreateFont. On the fixed-width path they make MeasureString add
    /// extra pixels for italic text.
    /// </summary>
    private bool fixedsys;
    private bool fixedsysExcel;
    /// <summary>
    /// MemoryCleanup releases a font only after CreateFont has run at least once.
    /// </summary>
    private bool fontCreated;
    private FontStyle fontStyle;
    private bool useCustomFont;
    /// <summary>
    /// Multiplier for the half-height extra leading that CreateFont adds to lineHeight.
    /// </summary>
    private int spacing;

    private DateTime lastDoubleClick = DateTime.Now;
    /// <summary>
    /// Snapshot of Text taken when IsEdited is set to false. IsEdited compares the current Text
    /// against it.
    /// </summary>
    private string orgString = string.Empty;
    /// <summary>
    /// Set while Undo or Redo replays edits, so that the SelectedText setter does not push new undo
    /// items.
    /// </summary>
    private bool undoing;
    private bool redoing;

    /// <summary>
    /// Set by a double-click and read by the following click, to detect a triple-click that selects
    /// the whole line.
    /// </summary>
    private bool doubleclick;

    /// <summary>
    /// When true, OnKeyDown handles Return (auto-indent), Tab and Shift+Tab (two-space indent) and
    /// Shift+Backspace (remove one indent) itself.
    /// </summary>
    private bool useSpaces = true;
    /// <summary>
    /// Set in CreateFont for fixed-pitch fonts. MeasureString then computes width as characters
    /// times avgCharacterWidth instead of asking GDI.
    /// </summary>
    private bool fixedwidth;

    /// <summary>
    /// Pixel width of the line-number gutter. It is recomputed only when the number of digits in
    /// the line count changes.
    /// </summary>
    private int lineColumnWidth = 30;
    private bool showLineNumbers = true;
    /// <summary>
    /// Value returned by EM_SETEVENTMASK in StopRepaint, handed back in StartRepaint.
    /// </summary>
    private IntPtr eventMask = IntPtr.Zero;
    /// <summary>
    /// Digit count of the line count used for the last gutter measurement. Comparing against it
    /// avoids remeasuring on every edit.
    /// </summary>
    private int lineColumnSize = 1;
    /// <summary>
    /// Column remembered across Up, Down, PageUp and PageDown, so the caret returns to it after
    /// passing over shorter lines.
    /// </summary>
    private int preferredCaretChar;

    /// <summary>
    /// Pixel width of one space in the current font, measured in CreateFont.
    /// </summary>
    private int spaceWidth = 9;
    /// <summary>
    /// Word range from the last double-click, packed as ExtractWord builds it: X is the line, Y the
    /// start char, Width the line again, Height the end char.
    /// </summary>
    private Rectangle lastDoubleClickWord = Rectangle.Empty;
    private bool showIndentLines;

    /// <summary>
    /// Builds both scrollbars, switches off framework double buffering in favour of the control's
    /// own BufferedGraphics, allocates an initial buffer and fills the shared Commands table on
    /// first use. No font is created here; the caller has to call CreateFont.
    /// </summary>
    internal EditControl(EditType editType)
    {
      this.editType = editType;
      // MeasureTrailingSpaces and NoWrap are added to the typographic format this field was
      // created from.
      stringFormat.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
      stringFormat.FormatFlags |= StringFormatFlags.NoWrap;

      // The menu's items are rebuilt in ContextMenuStripOnOpening each time it opens, so that
      // enabled states reflect the current undo and selection state.
      ContextMenuStrip = new CustomContextMenu();
      ContextMenuStrip.Opening += ContextMenuStripOnOpening;
      Dock = DockStyle.Fill;
      TabStop = false;

      // Both scrollbars start hidden with a range of 1..1. SetScrollbar sizes them and shows them
      // once content exceeds the view.
      hscrollBar = new HScrollBar();
      hscrollBar.CausesValidation = false;
      hscrollBar.Dock = DockStyle.Bottom;
      hscrollBar.LargeChange = 1;
      hscrollBar.Maximum = 1;
      hscrollBar.Minimum = 1;
      hscrollBar.Value = 1;
      hscrollBar.Height = SystemInformation.HorizontalScrollBarHeight;
      hscrollBar.Visible = false;
      hscrollBar.MouseMove += ScrollBarOnMouseMove;
      // Both scrollbars share VscrollBarVscroll, which moves the Win32 caret to the scrolled
      // position and repaints.
      hscrollBar.ValueChanged += VscrollBarVscroll;
      Controls.Add(hscrollBar);
      
      vscrollBar = new VScrollBar();
      vscrollBar.CausesValidation = false;
      vscrollBar.Dock = DockStyle.Right;
      vscrollBar.LargeChange = 1;
      vscrollBar.Maximum = 1;
      vscrollBar.Minimum = 1;
      vscrollBar.Value = 1;
      vscrollBar.Width = SystemInformation.VerticalScrollBarWidth;
      vscrollBar.Visible = false;
      vscrollBar.MouseMove += ScrollBarOnMouseMove;
      vscrollBar.ValueChanged += VscrollBarVscroll;
      Controls.Add(vscrollBar);
     
      // The control paints opaquely into its own buffer. Framework double buffering is turned off
      // and OnPaintBackground is empty, so nothing erases the window between buffer renders.
      DoubleBuffered = false;
      SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint, true);
      SetStyle(ControlStyles.OptimizedDoubleBuffer, false);
      SetStyle(ControlStyles.DoubleBuffer, false);
      UpdateStyles();
      AllowDrop = true;

      BackColor = Color.White;
      ForeColor = Color.Black;

      // Provisional sizes that still include the scrollbar sizes. ResizeClientArea recomputes them
      // from the scrollbars that are actually visible.
      messageWidth = ClientRectangle.Width - vscrollBar.Width;
      messageHeight = ClientRectangle.Height - hscrollBar.Height;
      vscrollBar.SmallChange = 1;

      // The 1x1 MaximumBuffer is enough for this first allocation. ResizeClientArea raises it to
      // the message area before each later allocation.
      bufferedGraphicsContext = new BufferedGraphicsContext();
      bufferedGraphicsContext.MaximumBuffer = new Size(1, 1);
      using (Graphics graphics = CreateGraphics())
      {
        bufferedGraphics = bufferedGraphicsContext.Allocate(graphics, ClientRectangle);
        Drawing.ResetGraphics(bufferedGraphics.Graphics);
      }

      Cursor = Cursors.IBeam;

      // needs to be done only once 
      if (Commands.Count == 0)
      {
        // InitCommands fills the list. "/on" and "/menu" are then added explicitly so that script
        // headers and menu blocks highlight as commands.
        var commands = new List<string>();
        ZensaLix.Options.Options.InitCommands(commands, true, false);
        commands.Add("/on");
        commands.Add("/menu");
        commands.Sort();
        for (var i = 0; i < commands.Count; i++)
        {
          var command = commands[i];
          // The ContainsKey check skips duplicates, because Dictionary.Add throws on a repeated
          // key.
          if (!Commands.ContainsKey(command))
          {
            Commands.Add(command, string.Empty);
          }
        }
      }
    }

    internal event EventHandler OnTextChanged;
    internal event EventHandler OnSelectionChanged;

    /// <summary>
    /// No clamping happens here. Callers that need a valid line go through InternalSelect, which
    /// clamps into 0..lines.Count - 1.
    /// </summary>
    internal int CaretLine
    {
      get { return caretLine; }
      set {
        caretLine = value;
      }
    }

    internal int CaretChar
    {
      get { return caretChar; }
      set
      {
        // The value is stored before the check, so a negative value stays in caretChar even though
        // the exception is thrown.
        caretChar = value; 
        if (value < 0)
        {
          throw new Exception("Caret char is " + value.ToString());
        }
      }
    }

    /// <summary>
    /// Changing the gutter changes LineColumnWidth, so OnResize re-runs layout and scrollbar
    /// sizing.
    /// </summary>
    internal bool ShowLineNumbers
    {
      get { return showLineNumbers; }
      set {
        if (value != showLineNumbers)
        {
          showLineNumbers = value;
          OnResize(EventArgs.Empty);
        }
      }
    }

    internal bool ShowIndentLines
    {
      get { return showIndentLines; }
      set {
        if (value != showIndentLines)
        {
          showIndentLines = value;
          Invalidate();
        }
      }
    }

    /// <summary>
    /// Returns 0 when the gutter is hidden, so every x calculation that adds it then ignores the
    /// gutter.
    /// </summary>
    private int LineColumnWidth
    {
      get
      {
        if (!showLineNumbers)
        {
          return 0;
        }
        return lineColumnWidth;
      }
    }

    /// <summary>
    /// The finalizer calls Dispose(false), which skips the buffer disposal but still runs
    /// MemoryCleanup.
    /// </summary>
    ~EditControl()
    {
      Dispose(false);
    }

    public override string Text
    {
      get
      {
        // Each line already carries its '\n', so concatenating them rebuilds the text. Dropping
        // the final '\n' makes the text round-trip: lines "a\n" and "b\n" join to "a\nb\n" and are
        // returned as "a\nb".
        StringBuilder sb = new StringBuilder();
        for (var i = 0; i < lines.Count; i++)
        {
          sb.Append(lines[i].Text);
        }

        // remove the trailing newline
        if (sb.Length > 0 && sb[sb.Length - 1] == '\n')
        {
          sb.Length--;
        }

        return sb.ToString();
      }
      set
      {
        lines.Clear();

        // One HDC serves all glyph checks and measurements of the new lines; it is released after
        // the gutter has been sized.
        IntPtr hdc = bufferedGraphics.Graphics.GetHdc();

        // CRLF, CR and LF each end a line. An empty string still yields one empty line, so the
        // document never becomes zero lines through this setter.
        var array = value.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);

        for (var i = 0; i < array.Length; i++)
        {
          var text = array[i];
          int chars;
          // The glyph check runs on each line's text. The result chooses the Uniscribe fallback
          // path in MeasureString and is stored on the line for painting.
          bool missingGlyph = !Fonts.DoesGlyphExist(text, Fonts.GetFontHandle(font, fontSize, fontStyle), hdc);
          lines.Add(new LineStruct(text + "\n", MeasureString(array[i] + "\n", hdc, messageWidth, out chars, fontStyle, missingGlyph).Width, missingGlyph));
        }

        // The gutter is sized for one digit more than the line count needs, plus 1 pixel. Example:
        // 120 lines have 3 digits, so the width of "9999" is measured.
        int lineSize = lines.Count.ToString().Length;
        if (lineSize < 1)
        {
          lineSize = 1;
        }
        if (lineSize != lineColumnSize)
        {
          lineColumnSize = lineSize;
          int chars;
          lineColumnWidth = MeasureString(new string('9', lineColumnSize + 1), hdc, messageWidth, out chars, fontStyle, true).Width + 1;
        }
        bufferedGraphics.Graphics.ReleaseHdc(hdc);

        // This setter records no undo item and raises no OnTextChanged. It only rebuilds the lines
        // and refreshes the scrollbars and the view.
        SetScrollbar();
        Invalidate();
      }
    }

    /// <summary>
    /// Reading compares the current Text with the snapshot. Setting false takes a new snapshot and
    /// raises OnTextChanged; setting true does nothing.
    /// </summary>
    internal bool IsEdited
    {
      get { return !Strings.Compare(orgString, Text, false); }
      set
      {
        if (!value)
        {
          orgString = Text;
          if (OnTextChanged != null)
          {
            OnTextChanged(this, EventArgs.Empty);
          }
        }
      }
    }

    /// <summary>
    /// The scrollbar is 1-based (Minimum 1). A value of 0 passes the range check but is rejected by
    /// the scrollbar, and the catch below swallows that, so the position stays unchanged.
    /// </summary>
    internal int VerticalScrollPos
    {
      get
      {
        return vscrollBar.Value;
      }
      set
      {
        try
        {
          if (value > -1 && value < vscrollBar.Maximum)
          {
            vscrollBar.Value = value;
          }
        }
        catch
        {
          // do nothing could still be set to something invalid because it hasn't been 
          // calculated yet, but will in a second or two if there's a big buffer
        }
      }
    }

    internal int HorizontalScrollPos
    {
      get
      {
        return hscrollBar.Value;
      }
      set
      {
        try
        {
          if (value > -1 && value < hscrollBar.Maximum)
          {
            hscrollBar.Value = value;
          }
        }
        catch
        {
          // do nothing could still be set to something invalid because it hasn't been 
          // calculated yet, but will in a second or two if there's a big buffer
        }
      }
    }

    /// <summary>
    /// Sums the line lengths and subtracts the last line's trailing '\n', so the result equals
    /// Text.Length. Example: "ab\n" and "c\n" give 3 + 2 - 1 = 4, the length of "ab\nc".
    /// </summary>
    internal int TextLength
    {
      get
      {
        var length = 0;
        for (var i = 0; i < lines.Count; i++)
        {
          var line = lines[i];
          length += line.Text.Length;
          if (i == lines.Count - 1 && line.Text.Length > 0 && line.Text[line.Text.Length - 1] == '\n')
          {
            length--;
          }
        }
        return length;
      }
    }

    /// <summary>
    /// X offset of text column 0 before BorderLeft is added. Example: with a gutter of 30 and a
    /// horizontal scroll of 50, it is -20, so text starts left of the visible area.
    /// </summary>
    private int LeftPos
    {
      get { return LineColumnWidth - (hscrollBar.Visible ? hscrollBar.Value : 0); }
    }

    /// <summary>
    /// Returns the absolute index of whichever end comes first. On the same line that is the
    /// smaller column; when the anchor's line is earlier, it is the anchor. Otherwise the caret is
    /// the start.
    /// </summary>
    internal int SelectionStart
    {
      get
      {
        if (selectionEndLine > -1)
        {
          if (CaretLine == selectionEndLine)
          {
            return GetRealCharPosition(CaretLine, Math.Min(CaretChar, selectionEndChar));
          }
          if (CaretLine > selectionEndLine)
          {
            return GetRealCharPosition(selectionEndLine, selectionEndChar);
          }
        }
        return GetRealCharPosition(CaretLine, CaretChar);
      }
      set
      {
        if (value < 0) return;
        int length = value + 1;
        int prevLineLength = 0;
        for (var i = 0; i < lines.Count; i++)
        {
          if (prevLineLength + lines[i].Text.Length >= length)
          {
            InternalSelect(i, length - prevLineLength - 1, -1, -1);
            SetCaretPos(false);
            EnsureVisible(CaretLine, CaretChar);
            Invalidate();
            return;
          }
          prevLineLength += lines[i].Text.Length;
        }

        // An index past the end lands on the last line, with a column equal to the total length.
        // InternalSelect then clamps that column to the line's length + 1.
        InternalSelect(lines.Count - 1, prevLineLength, -1, -1);
        SetCaretPos(false);
        EnsureVisible(CaretLine, CaretChar);
        Invalidate();
      }
    }

    /// <summary>
    /// On one line the length is the column difference; across lines it is the difference of the
    /// two absolute positions, whichever end comes first.
    /// </summary>
    internal int SelectionLength
    {
      get
      {
        if (!HasSelection())
        {
          return 0;
        }
        if (CaretLine == selectionEndLine)
        {
          return Math.Abs(CaretChar - selectionEndChar);
        }
        return Math.Abs(GetRealCharPosition(CaretLine, CaretChar) - GetRealCharPosition(selectionEndLine, selectionEndChar));
      }
      // Zero drops the anchor and keeps the caret. Otherwise the caret stays where it is and the
      // anchor goes at SelectionStart + value, which is why Select sets the start before the
      // length.
      set
      {
        if (value < 0) return;
        if (value == 0)
        {
          InternalSelect(CaretLine, CaretChar, -1, -1);
          SetCaretPos(false);
          EnsureVisible(CaretLine, CaretChar);
          Invalidate();
          return;
        }

        // The end index is located with >= and no +1. An end that falls exactly on a line's total
        // length therefore stays on that line, after its '\n'.
        int endChar = SelectionStart + value;

        int prevLineLength = 0;
        for (var i = 0; i < lines.Count; i++)
        {
          if (prevLineLength + lines[i].Text.Length >= endChar)
          {
            InternalSelect(CaretLine, CaretChar, i, endChar - prevLineLength);
            SetCaretPos(false);
            EnsureVisible(selectionEndLine, selectionEndChar);
            Invalidate();
            return;
          }
          prevLineLength += lines[i].Text.Length;
        }

        InternalSelect(CaretLine, CaretChar, lines.Count - 1, prevLineLength);
        SetCaretPos(false);
        EnsureVisible(selectionEndLine, selectionEndChar);
        Invalidate();
      }
    }

    internal string MessageFont
    {
      get { return font; }
    }

    internal int MessageFontSize
    {
      get { return fontSize - zoom; }
    }

    internal FontStyle MessageFontStyle
    {
      get { return fontStyle; }
    }

    /// <summary>
    /// Builds a new array from all lines on each read, with the '\n' removed. OnKeyDown reads it
    /// several times per key, and each read walks the whole document.
    /// </summary>
    internal string[] Lines
    {
      get
      {
        List<string> output = new List<string>();
        for (var i = 0; i < lines.Count; i++)
        {
          output.Add(lines[i].Text.TrimEnd(new[] { '\n' }));
        }
        return output.ToArray();
      }
    }

    internal int LineHeight
    {
      get { return lineHeight; }
    }

    /// <summary>
    /// Orders the two ends: the start column comes from the earlier line and the end column from
    /// the later one, or min and max on a single line. Example: lines "abc\n" and "de\n" with caret
    /// (0,1) and anchor (1,1) give "bc\n" + "d".
    /// </summary>
    internal string SelectedText
    {
      get
      {
        if (!HasSelection())
        {
          return string.Empty;
        }
        int fromLine = Math.Min(CaretLine, selectionEndLine);
        int toLine = Math.Max(CaretLine, selectionEndLine);

        int fromChar = selectionEndLine <= CaretLine ? selectionEndChar : CaretChar;
        int toChar = selectionEndLine >= CaretLine ? selectionEndChar : CaretChar;
        if (fromLine == toLine)
        {
          fromChar = Math.Min(CaretChar, selectionEndChar);
          toChar = Math.Max(CaretChar, selectionEndChar);
        }
        if (toChar < 0)
        {
          selectionEndLine--;
        }

        // On a single line, the selection is a plain substring between the two columns.
        if (fromLine == toLine)
        {
          return lines[fromLine].Text.Substring(fromChar, toChar - fromChar);
        }
        
        // Across lines, the text is the tail of the first line from fromChar (with its '\n'), then
        // every middle line whole, then the head of the last line up to toChar.
        var sb = new StringBuilder();
        for (var i = fromLine; i < toLine + 1; i++)
        {
          if (i != fromLine && i != toLine)
          {
            sb.Append(lines[i].Text);
          }

          if (i == fromLine)
          {
            sb.Append(lines[i].Text.Substring(fromChar, lines[i].Text.Length - fromChar));
          }

          if (i == toLine)
          {
            sb.Append(lines[i].Text.Substring(0, toChar));
          }
        }
        return sb.ToString();
      }
      // Replaces the selection with the value; an empty value deletes. It records an undo item,
      // deletes the ordered range, inserts the value at the caret, resizes the gutter, saves undo
      // unless replaying, then clears the selection, updates scrollbars and caret, repaints and
      // raises OnTextChanged.
      set
      {
        // The undo item is created before anything changes, so its Text holds exactly the text
        // being replaced.
        var undoItem = new UndoItem(SelectedText, CaretLine, CaretChar, vscrollBar.Value, hscrollBar.Value, CaretLine, CaretChar, selectionEndLine, selectionEndChar);
        // One HDC is held for every measurement in this setter and released after the gutter
        // update; the selection itself is read and changed without it.
        IntPtr hdc = bufferedGraphics.Graphics.GetHdc();
        int chars;

        if (HasSelection())
        {
          int fromLine = Math.Min(CaretLine, selectionEndLine);
          int toLine = Math.Max(CaretLine, selectionEndLine);

          int fromChar = selectionEndLine <= CaretLine ? selectionEndChar : CaretChar;
          int toChar = selectionEndLine >= CaretLine ? selectionEndChar : CaretChar;
          if (fromLine == toLine)
          {
            fromChar = Math.Min(CaretChar, selectionEndChar);
            toChar = Math.Max(CaretChar, selectionEndChar);
          }
          if (toChar < 0)
          {
            selectionEndLine--;
          }

          // The undo item stores the ordered range (start before end) rather than caret/anchor
          // order, so Undo can reselect the same span.
          undoItem.SelectionStartLine = fromLine;
          undoItem.SelectionStartChar = fromChar;
          undoItem.SelectionEndLine = toLine;
          undoItem.SelectionEndChar = toChar;

          // A collapsed range (same line, same column) skips deletion and goes straight to
          // insertion.
          if (fromLine != toLine || fromChar != toChar)
          {
            bool missingGlyph;
            if (fromLine == toLine)
            {
              var line = lines[fromLine];

              missingGlyph = !Fonts.DoesGlyphExist(line.Text, Fonts.GetFontHandle(font, fontSize, fontStyle), hdc);
              line.Text = line.Text.Remove(fromChar, toChar - fromChar);
              line.Width = MeasureString(line.Text, hdc, messageWidth, out chars, fontStyle, missingGlyph).Width;
              line.MissingGlyphs = missingGlyph;

              // If the line became empty, which means its '\n' was removed too, the line is
              // deleted. The caret moves to the end of the previous line, or to column 0 when this
              // was the first line.
              if (string.IsNullOrEmpty(lines[fromLine].Text))
              {
                if (caretLine - 1 > -1)
                {
                  caretLine--;
                  CaretChar = LineLength(caretLine);
                }
                else
                {
                  CaretChar = 0;
                }
                lines.RemoveAt(fromLine);
              }
              else if (!line.Text.EndsWith("\n", StringComparison.Ordinal))
              {
                // The range included this line's '\n', so the next line is joined on. Example:
                // deleting columns 1..3 of "ab\n" leaves "a", and joining "cd\n" gives "acd\n". On
                // the last line a '\n' is re-added so that every line stays terminated.
                if (fromLine + 1 < lines.Count)
                {
                  missingGlyph = !Fonts.DoesGlyphExist(line.Text, Fonts.GetFontHandle(font, fontSize, fontStyle), hdc);
                  line.Text += lines[fromLine + 1].Text;
                  line.Width = MeasureString(line.Text, hdc, messageWidth, out chars, fontStyle, missingGlyph).Width;
                  line.MissingGlyphs = missingGlyph;
                  lines.RemoveAt(fromLine + 1);
                }
                else
                {
                  line.Text = line.Text + "\n";
                }
              }
              else
              {
                // The range left the '\n' in place, so the caret simply moves to the start of the
                // deleted span.
                CaretChar = fromChar;
              }
            }
            else
            {
              // For a multi-line range the loop walks from toLine down to fromLine. RemoveAt then
              // only shifts lines the loop has already passed.
              int currentLine = CaretLine;
              int currentChar = CaretChar;

              for (var i = toLine; i > fromLine - 1; i--)
              {
                if (i > -1 && i < lines.Count)
                {
                  var line = lines[i];
                  // The last line of the range loses its first toChar characters. If that took its
                  // '\n', the following line is joined on, or a '\n' is re-added at the document
                  // end.
                  if (i == toLine)
                  {
                    var rest = line.Text.Substring(0, toChar);
                    line.Text = line.Text.Remove(0, toChar);
                    missingGlyph = !Fonts.DoesGlyphExist(line.Text, Fonts.GetFontHandle(font, fontSize, fontStyle), hdc);
                    line.Width = MeasureString(line.Text, hdc, messageWidth, out chars, fontStyle, missingGlyph).Width;
                    line.MissingGlyphs = missingGlyph;

                    if (currentLine == i)
                    {
                      currentChar -= rest.Length;
                    }

                    if (!line.Text.EndsWith("\n", StringComparison.Ordinal))
                    {
                      if (i + 1 < lines.Count)
                      {
                        rest = lines[i + 1].Text;
                        line.Text += rest;
                        missingGlyph = !Fonts.DoesGlyphExist(line.Text, Fonts.GetFontHandle(font, fontSize, fontStyle), hdc);
                        line.Width = MeasureString(line.Text, hdc, messageWidth, out chars, fontStyle, missingGlyph).Width;
                        line.MissingGlyphs = missingGlyph;
                        lines.RemoveAt(i + 1);
                        currentLine--;
                      }
                      else
                      {
                        line.Text = line.Text + "\n";
                      }
                    }
                  }
                  else if (i == fromLine)
                  {
                    // By the time the first line is reached the middle lines are gone, so lines[i
                    // + 1] is what remains of toLine. Cutting from fromChar through the '\n' and
                    // joining that remainder merges the two ends into one line.
                    var rest = line.Text.Substring(fromChar, line.Text.Length - fromChar);
                    line.Text = lines[i].Text.Remove(fromChar, line.Text.Length - fromChar);

                    missingGlyph = !Fonts.DoesGlyphExist(line.Text, Fonts.GetFontHandle(font, fontSize, fontStyle), hdc);
                    line.Width = MeasureString(line.Text, hdc, messageWidth, out chars, fontStyle, missingGlyph).Width;
                    line.MissingGlyphs = missingGlyph;

                    if (currentLine == i)
                    {
                      currentChar -= rest.Length;
                    }

                    if (!line.Text.EndsWith("\n", StringComparison.Ordinal))
                    {
                      if (i + 1 < lines.Count)
                      {
                        rest = lines[i + 1].Text;
                        line.Text += rest;
                        missingGlyph = !Fonts.DoesGlyphExist(line.Text, Fonts.GetFontHandle(font, fontSize, fontStyle), hdc);
                        line.Width = MeasureString(line.Text, hdc, messageWidth, out chars, fontStyle, missingGlyph).Width;
                        line.MissingGlyphs = missingGlyph;
                        lines.RemoveAt(i + 1);
                        currentLine--;
                      }
                      else
                      {
                        // With no following line to join, the cut first line is removed outright.
                        lines.RemoveAt(i);
                      }
                    }
                  }
                  else
                  {
                    // Lines strictly between the two ends are removed whole.
                    currentChar = 0;
                    currentLine--;
                    lines.RemoveAt(i);
                  }
                }
              }
              // After a multi-line delete the caret sits at the start of the deleted range.
              caretLine = fromLine;
              CaretChar = fromChar;
            }
          }
        }

        // AddItem describes the insertion that follows. Its end position is filled in after
        // insertion, so Undo can select and delete exactly the inserted span.
        undoItem.AddItem = new UndoItem(value, CaretLine, CaretChar, vscrollBar.Value, hscrollBar.Value, CaretLine, CaretChar, -1, -1);

        if (!string.IsNullOrEmpty(value))
        {
          var textToAdd = value;
          // An empty document is rebuilt from the split value the same way the Text setter builds
          // it, and the caret goes to the end of the last new line.
          if (lines.Count == 0)
          {
            var array = textToAdd.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
            lines.Capacity += array.Length;
            for (var i = 0; i < array.Length; i++)
            {
              var text = array[i];
              bool missingGlyph = !Fonts.DoesGlyphExist(text, Fonts.GetFontHandle(font, fontSize, fontStyle), hdc);
              lines.Add(new LineStruct(text + "\n", MeasureString(text + "\n", hdc, messageWidth, out chars, fontStyle, missingGlyph).Width, missingGlyph));
            }
            caretLine = array.Length  - 1;
            // caretLine was set to the last split index, so the caret lands after the final
            // inserted fragment.
            CaretChar = lines.Count > 0 ? LineLength(caretLine) : 0;
          }
          else
          {
            // The column is clamped to the line length so that the Insert and Substring calls
            // below stay in range after the joins above.
            var currLineLen = LineLength(caretLine);
            if (currLineLen < 0)
            {
              currLineLen = 0;
            }
            if (CaretChar > currLineLen)
            {
              CaretChar = currLineLen;
            }
            // newChar is the insertion column on the current line. sb collects characters until
            // the next line break, so a run of plain text goes in with one Insert.
            var newChar = CaretChar;
            var sb = new StringBuilder();
            for (var i = 0; i < textToAdd.Length; i++)
            {
              // CR, LF and CRLF each count as one break; the CRLF case skips its LF. Each break
              // splits the current line at newChar.
              if (textToAdd[i] == '\r' || textToAdd[i] == '\n')
              {
                if (textToAdd[i] == '\r' && i + 1 < textToAdd.Length && textToAdd[i+1] == '\n')
                {
                  i++;
                }

                // A caret at or past the end of the list gets a fresh empty line appended. Its
                // width of 0 and glyph flag of true stay until something remeasures it.
                if (CaretLine + 1 > lines.Count)
                {
                  lines.Add(new LineStruct("\n", 0, true));
                }
                else
                {
                  // Otherwise a new line is inserted after the caret line, and everything after
                  // newChar except the '\n' moves onto it. Example: "abcd\n" at column 2 splits
                  // into "ab\n" and "cd\n".
                  lines.Insert(CaretLine + 1, new LineStruct("\n", 0, true));
                  var line = lines[CaretLine];
                  string rest = line.Text.Substring(newChar, line.Text.Length - newChar - (line.Text.EndsWith("\n", StringComparison.Ordinal) ? 1 : 0));
                  line.Text = line.Text.Remove(newChar, rest.Length);
                  bool missingGlyph = !Fonts.DoesGlyphExist(line.Text, Fonts.GetFontHandle(font, fontSize, fontStyle), hdc);
                  line.Width = MeasureString(line.Text, hdc, messageWidth, out chars, fontStyle, missingGlyph).Width;
                  line.MissingGlyphs = missingGlyph;

                  var nextLine = lines[CaretLine + 1];
                  nextLine.Text = nextLine.Text.Insert(0, rest);
                  missingGlyph = !Fonts.DoesGlyphExist(nextLine.Text, Fonts.GetFontHandle(font, fontSize, fontStyle), hdc);
                  nextLine.Width = MeasureString(nextLine.Text, hdc, messageWidth, out chars, fontStyle, missingGlyph).Width;
                  nextLine.MissingGlyphs = missingGlyph;
                }

                // Pending text goes in at newChar, before the break just made. Example: pasting
                // "X\nY" at column 2 of "abcd\n" gives "abX\n" and "Ycd\n", with the caret at
                // column 1 of the second line.
                if (sb.Length > 0)
                {
                  var line = lines[CaretLine];
                  line.Text = line.Text.Insert(newChar, sb.ToString());
                  bool missingGlyph = !Fonts.DoesGlyphExist(line.Text, Fonts.GetFontHandle(font, fontSize, fontStyle), hdc);
                  line.Width = MeasureString(line.Text, hdc, messageWidth, out chars, fontStyle, missingGlyph).Width;
                  line.MissingGlyphs = missingGlyph;
                  newChar = newChar + sb.Length;
                  sb.Length = 0;
                }
                // The field is advanced directly, so that each later break splits the line the
                // caret has just moved to, starting at column 0.
                caretLine++;
                newChar = 0;
              }
              else
              {
                sb.Append(textToAdd[i]);
              }
            }

            // Text after the last break (or the whole value when it has no break) is inserted on
            // the current line, and the caret ends just after it.
            if (sb.Length > 0)
            {
              var line = lines[CaretLine];
              line.Text = line.Text.Insert(newChar, sb.ToString());
              bool missingGlyph = !Fonts.DoesGlyphExist(line.Text, Fonts.GetFontHandle(font, fontSize, fontStyle), hdc);
              line.Width = MeasureString(line.Text, hdc, messageWidth, out chars, fontStyle, missingGlyph).Width;
              line.MissingGlyphs = missingGlyph;
              newChar = newChar + sb.Length;
            }

            CaretChar = newChar;
          }
        }

        // The insertion end is stored now, so AddItem spans from the insertion start to the
        // caret's final position.
        undoItem.AddItem.SelectionEndLine = CaretLine;
        undoItem.AddItem.SelectionEndChar = CaretChar;

        // Same gutter sizing as the Text setter, so adding or removing lines past a power of ten
        // widens or narrows the line-number column.
        int lineSize = lines.Count.ToString().Length;
        if (lineSize < 1)
        {
          lineSize = 1;
        }
        if (lineSize != lineColumnSize)
        {
          lineColumnSize = lineSize;
          lineColumnWidth = MeasureString(new string('9', lineColumnSize + 1), hdc, messageWidth, out chars, fontStyle, true).Width + 1;
        }
        bufferedGraphics.Graphics.ReleaseHdc();

        // During Undo or Redo the stacks are handled by those methods themselves, so nothing is
        // pushed here.
        if (!undoing && !redoing)
        {
          SaveUndo(undoItem);
        }
        // ClearSelection drops the anchor, invalidates and raises OnSelectionChanged. Then the
        // caret is placed and scrolled into view.
        ClearSelection();
        SetScrollbar();
        SetCaretPos(false);
        EnsureVisible(CaretLine, CaretChar);
        Invalidate();
        if (OnTextChanged != null)
        {
          OnTextChanged(this, EventArgs.Empty);
        }
      }
    }

    internal bool CanUndo
    {
      get { return undoList.Count > 0; }
    }

    internal bool CanRedo
    {
      get { return redoList.Count > 0; }
    }

    /// <summary>
    /// Converts a client point into an absolute character index by finding the line under y and the
    /// column under x.
    /// </summary>
    internal int GetCharIndexFromPosition(Point p)
    {
      int line = GetLineFromPoint(p.Y);
      int ch = GetCharFromPoint(line, p.X);
      return GetFirstCharIndexFromLine(line) + ch;
    }

    /// <summary>
    /// Sums the lengths of earlier lines, each including its '\n'. lines.Count itself is accepted
    /// and returns the total length; anything beyond it returns -1.
    /// </summary>
    internal int GetFirstCharIndexFromLine(int line)
    {
      if (line < 0 || line > lines.Count)
      {
        return -1;
      }

      int ch = 0;
      for (var i = 0; i < lines.Count; i++)
      {
        if (i == line) break;
        ch += lines[i].Text.Length;
      }

      return ch;
    }

    internal int GetLineFromCharIndex(int index)
    {
      if (index < 0)
      {
        return 0;
      }
      var chars = 0;
      for (var i = 0; i < lines.Count; i++)
      {
        chars += lines[i].Text.Length;
        if (chars > index)
        {
          return i;
        }
      }

      return Math.Max(lines.Count - 1, 0);
    }

    internal Point GetPositionFromCharIndex(int index)
    {
      int line = GetLineFromCharIndex(index);
      int ch = GetFirstCharIndexFromLine(line);
      return new Point(GetPointFromChar(index - ch, line, true),(line - vscrollBar.Value) * LineHeight);
    }

    /// <summary>
    /// The start must be set first: the length setter keeps the caret and places the anchor
    /// relative to SelectionStart.
    /// </summary>
    internal void Select(int start, int length)
    {
      SelectionStart = start;
      SelectionLength = length;
    }

    /// <summary>
    /// Rebuilds the whole document through the Text setter, so every line is remeasured and no undo
    /// item is recorded.
    /// </summary>
    internal void AppendText(string text)
    {
      Text = Text + text;
    }

    /// <summary>
    /// The one place the caret and anchor are assigned together. The line is clamped into range,
    /// and both columns to at most LineLength + 1. Passing -1 for the end clears the selection. The
    /// method raises OnSelectionChanged; callers must still call SetCaretPos and Invalidate.
    /// </summary>
    private void InternalSelect(int line, int c, int endLine, int endChar)
    {
      // A line of -1 when the document is empty is handled by the lines.Count == 0 branch just
      // below.
      if (line < 0) line = 0;
      if (line > lines.Count - 1) line = lines.Count - 1;
      if (c < 0) c = 0;

      if (lines.Count == 0)
      {
        caretLine = 0;
        caretChar = 0;
        selectionEndLine = -1;
        selectionEndChar = -1;
        if (OnSelectionChanged != null)
        {
          OnSelectionChanged(this, EventArgs.Empty);
        }
        return;
      }

      caretLine = line;
      // The upper bound LineLength + 1 equals Text.Length, so a column may point just past the
      // line's '\n'.
      caretChar = Math.Min(c, LineLength(line) + 1);
      if (endLine > -1 && endChar > -1)
      {
        if (endLine > lines.Count - 1)
        {
          endLine = lines.Count - 1;
        }
        selectionEndLine = endLine;
        selectionEndChar = Math.Min(endChar, LineLength(endLine) + 1);
      }
      else
      {
        selectionEndLine = -1;
        selectionEndChar = -1;
      }

      if (OnSelectionChanged != null)
      {
        OnSelectionChanged(this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// Searches the substring [start, end) of Text. Only the Reverse and MatchCase flags are read;
    /// the comparison is ordinal, case-insensitive unless MatchCase is set. A hit is selected and
    /// its absolute index returned; otherwise -1.
    /// </summary>
    internal int Find(string str, int start, int end, RichTextBoxFinds options)
    {
      var find = Text.Substring(start, end - start);

      if ((options & RichTextBoxFinds.Reverse) == RichTextBoxFinds.Reverse)
      {
        // In Reverse mode the last match inside the window is found; otherwise the first.
        var index = find.LastIndexOf(str, ((options & RichTextBoxFinds.MatchCase) == RichTextBoxFinds.MatchCase) ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
        if (index > -1)
        {
          Select(start + index, str.Length);
          return start + index;
        }
      }
      else
      {
        var index = find.IndexOf(str, ((options & RichTextBoxFinds.MatchCase) == RichTextBoxFinds.MatchCase) ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
        if (index > -1)
        {
          Select(start + index, str.Length);
          return start + index;
        }
      }

      return -1;
    }

    /// <summary>
    /// Recreates the font, reads its metrics, decides on the fixed-width measuring path, re-lays
    /// out and remeasures every line, then recreates the caret at the new height. The zoom offset
    /// is added to the requested size here.
    /// </summary>
    internal void CreateFont(string font, int size, FontStyle fontStyle)
    {
      // The previously created font entry is released before the name, size and style fields are
      // overwritten.
      MemoryCleanup();
      fontCreated = true;

      this.font = font;
      fontSize = size + zoom;
      this.fontStyle = fontStyle;

      // Fonts.CreateFont receives the zoomed size, and the same font, size and style key is later
      // used with GetFontHandle and DestoryFont.
      IntPtr fntHandle = Fonts.CreateFont(this.font, fontSize, fontStyle, bufferedGraphics.Graphics);
      fixedsys = Strings.Compare("FixedSys", font, true);
      fixedsysExcel = font.StartsWith("FixedSys Excel", StringComparison.OrdinalIgnoreCase);
      IntPtr hdc = bufferedGraphics.Graphics.GetHdc();

      NativeMethods.SelectObject(hdc, fntHandle);

      // The metrics are read after selecting the new font into the HDC, so they describe that
      // font.
      NativeMethods.GetTextMetrics(hdc, out NativeMethods.Textmetric textmetric);
      maxCharacterWidth = textmetric.tmMaxCharWidth;
      avgCharacterWidth = textmetric.tmAveCharWidth;
      reallineheight = textmetric.tmHeight + 1;
      // Example: tmHeight 16 with spacing 0 gives lineHeight 17, which equals reallineheight.
      // Spacing 2 adds 2 * 8 = 16 more pixels.
      lineHeight = textmetric.tmHeight + ((textmetric.tmHeight / 2) * spacing) + 1;
      // In TEXTMETRIC a clear low bit of tmPitchAndFamily means fixed pitch. Under Wine or with MS
      // Gothic the GDI measuring path is kept anyway.
      fixedwidth = !Sysinfo.Wine && (textmetric.tmPitchAndFamily & 1) == 0 && !Strings.Compare(MessageFont, "MS Gothic", true);
      spaceWidth = MeasureString(" ", hdc, messageWidth, out _, this.fontStyle, false).Width;

      bufferedGraphics.Graphics.ReleaseHdc();

      ResizeClientArea();
      SetScrollbar();
      // The cached widths and glyph flags belong to the old font, so every line is remeasured
      // before the view uses them.
      RemeasureLines();

      // The caret's height depends on lineHeight, so it is recreated for the new metrics.
      NativeMethods.CreateCaret(Handle, IntPtr.Zero, CaretWidth, lineHeight - 2);
      NativeMethods.ShowCaret(Handle);
    }

    /// <summary>
    /// Drops only the anchor; the caret stays where it was.
    /// </summary>
    internal void ClearSelection()
    {
      selectionEndLine = -1;
      selectionEndChar = -1;

      Invalidate();
      if (OnSelectionChanged != null)
      {
        OnSelectionChanged(this, EventArgs.Empty);
      }
    }
    
    /// <summary>
    /// Empties the document only. Caret, undo stacks and the gutter width are left unchanged, and
    /// OnResize refreshes the layout and scrollbar ranges.
    /// </summary>
    internal void Clear()
    {
      lines.Clear();
      OnResize(EventArgs.Empty);
    }

    /// <summary>
    /// Scrolls one line up. The value is clamped to the last useful top line, lines.Count + 1 -
    /// shownLines, and to the bar's range. Example: 50 lines with 20 shown allow values up to 31.
    /// </summary>
    internal void ScrollUp()
    {
      if (lines.Count == 0)
      {
        return;
      }

      // The scrollbar value is the 1-based index of the top visible line.
      int val = vscrollBar.Value - 1;
      if (val > lines.Count + 1 - shownLines)
      {
        val = lines.Count + 1 - shownLines;
      }
      if (val < vscrollBar.Minimum)
      {
        val = vscrollBar.Minimum;
      }
      if (val > vscrollBar.Maximum)
      {
        val = vscrollBar.Maximum;
      }

      vscrollBar.Value = val;
      Invalidate();
    }

    internal void ScrollDown()
    {
      if (lines.Count == 0)
      {
        return;
      }

      // The same upper limit applies. Example: 50 lines and 20 shown at value 31 gives 32, which
      // is clamped back to 31.
      int val = vscrollBar.Value + 1;
      if (val > lines.Count + 1 - shownLines)
      {
        val = lines.Count + 1 - shownLines;
      }
      if (val < vscrollBar.Minimum)
      {
        val = vscrollBar.Minimum;
      }

      vscrollBar.Value = val;
      Invalidate();
    }

    /// <summary>
    /// Scrolls horizontally by one average character width. The upper clamp, Maximum - LargeChange
    /// + 1, is the largest value a user can reach by scrolling a WinForms scrollbar.
    /// </summary>
    internal void MouseShiftScrollUp()
    {
      if (!hscrollBar.Visible)
      {
        return;
      }

      int val = hscrollBar.Value - avgCharacterWidth;
      if (val > hscrollBar.Maximum - hscrollBar.LargeChange + 1)
      {
        val = hscrollBar.Maximum - hscrollBar.LargeChange + 1;
      }
      if (val < hscrollBar.Minimum)
      {
        val = hscrollBar.Minimum;
      }

      hscrollBar.Value = val;
    }

    internal void MouseShiftScrollDown()
    {
      if (!hscrollBar.Visible)
      {
        return;
      }

      int val = hscrollBar.Value + avgCharacterWidth;
      if (val > hscrollBar.Maximum - hscrollBar.LargeChange + 1)
      {
        val = hscrollBar.Maximum - hscrollBar.LargeChange + 1;
      }
      if (val < hscrollBar.Minimum)
      {
        val = hscrollBar.Minimum;
      }

      hscrollBar.Value = val;
    }

    /// <summary>
    /// Moves the caret a page up, using LargeChange (the visible line count) as the page and the
    /// remembered column. InternalSelect clamps the line and EnsureVisible scrolls to it.
    /// </summary>
    internal void ScrollPageUp()
    {
      if (lines.Count == 0)
      {
        return;
      }

      InternalSelect(CaretLine - vscrollBar.LargeChange, preferredCaretChar, -1, -1);
      SetCaretPos(false);
      EnsureVisible(CaretLine, CaretChar);
      Invalidate();
    }

    internal void ScrollPageDown()
    {
      if (lines.Count == 0)
      {
        return;
      }

      InternalSelect(CaretLine + vscrollBar.LargeChange, preferredCaretChar, -1, -1);
      SetCaretPos(false);
      EnsureVisible(CaretLine, CaretChar);
      Invalidate();
    }

    /// <summary>
    /// Ctrl+Home: scrolls to the top and puts the caret at the very start with no selection.
    /// </summary>
    internal void ScrollHome()
    {
      if (lines.Count == 0)
      {
        return;
      }

      if (vscrollBar.Visible)
      {
        vscrollBar.Value = 1;
      }
      InternalSelect(0, 0, -1, -1);
      SetCaretPos(false);
      Invalidate();
    }

    internal void ScrollEnd()
    {
      if (lines.Count == 0)
      {
        return;
      }

      if (vscrollBar.Visible)
      {
        // The top line is set so that the last shownLines lines fill the view; the caret goes to
        // the end of the last line.
        vscrollBar.Value = lines.Count - shownLines;
      }
      InternalSelect(lines.Count - 1, LineLength(lines.Count - 1), -1, -1);
      SetCaretPos(false);
      Invalidate();
    }

    /// <summary>
    /// Scrolls far enough to reveal the column left or right of the caret without moving the caret.
    /// Drag selection uses these near the edges.
    /// </summary>
    internal void ScrollLeft()
    {
      int newchar = CaretChar > 0 ? CaretChar - 1 : CaretChar;
      EnsureVisible(CaretLine, newchar);
      Invalidate();
    }

    internal void ScrollRight()
    {
      int len = LineLength(CaretLine);

      int newchar = CaretChar < len ? CaretChar + 1 : CaretChar;
      EnsureVisible(CaretLine, newchar);
      Invalidate();
    }

    /// <summary>
    /// Recomputes the text area from the visible scrollbars, reallocates the back buffer at that
    /// size and recomputes how many rows fit. OnResize calls it, as do CreateFont and SetScrollbar
    /// when a scrollbar's visibility changes.
    /// </summary>
    internal void ResizeClientArea()
    {
      if (IsDisposed || bufferedGraphicsContext == null)
      {
        return;
      }

      // Hidden scrollbars take no space, so the message area grows when a bar disappears.
      messageWidth = ClientRectangle.Width - (vscrollBar.Visible ? vscrollBar.Width : 0);
      messageHeight = ClientRectangle.Height - (hscrollBar.Visible ? hscrollBar.Height : 0);
      if (messageWidth < 1)
      {
        messageWidth = 1;
      }
      if (messageHeight < 1)
      {
        messageHeight = 1;
      }

      // The old buffer is disposed before the new one is allocated, since each allocation owns its
      // own memory.
      if (bufferedGraphics != null)
      {
        bufferedGraphics.Dispose();
      }
      var re = new Rectangle
      {
        X = 0,
        Y = 0,
        Width = messageWidth,
        Height = messageHeight
      };
      
      bufferedGraphicsContext.MaximumBuffer = new Size(messageWidth, messageHeight);
      using (Graphics graphics = CreateGraphics())
      {
        bufferedGraphics = bufferedGraphicsContext.Allocate(graphics, re);
        Drawing.ResetGraphics(bufferedGraphics.Graphics);
      }

      // Example: a 200-pixel area with reallineheight 17 gives 11 whole rows.
      shownLines = messageHeight / reallineheight;
      Invalidate();
    }

    /// <summary>
    /// Unicode text is preferred over ANSI text. Pasting goes through SelectedText, so it replaces
    /// the selection and can be undone. Nothing happens unless the clipboard object is a
    /// DataObject.
    /// </summary>
    internal void Paste()
    {
      if (Clipboard.GetDataObject() is DataObject obj)
      {
        if (obj.GetDataPresent(DataFormats.UnicodeText))
        {
          SelectedText = (string) obj.GetData(DataFormats.UnicodeText);
        }
        else if (obj.GetDataPresent(DataFormats.Text))
        {
          SelectedText = (string) obj.GetData(DataFormats.Text);
        }
      }
    }

    /// <summary>
    /// Copies first, then deletes the selection through SelectedText, so the deletion goes on the
    /// undo stack.
    /// </summary>
    internal void Cut()
    {
      Copy();
      SelectedText = string.Empty;
    }

    /// <summary>
    /// Lines are stored with bare '\n', which is converted to CRLF for the clipboard. With no
    /// selection nothing is copied.
    /// </summary>
    internal void Copy()
    {
      if (HasSelection())
      {
        // The false argument goes to ClipBoard.Copy as shown; its meaning is defined there.
        ClipBoard.Copy(SelectedText.Replace("\n", "\r\n"), false);
      }
    }

    /// <summary>
    /// Reverts the newest edit and moves it to the redo stack. The inserted text is deleted first,
    /// then the original text is put back at the original start and the original range reselected.
    /// Setting undoing stops these SelectedText calls from pushing new items.
    /// </summary>
    internal void Undo()
    {
      if (!CanUndo)
      {
        return;
      }

      // The flag must be set before the first SelectedText assignment below and cleared at the
      // end.
      undoing = true;
      UndoItem undoItem = undoList.Pop();
      redoList.Push(undoItem);

      var data = undoItem;

      if (data.AddItem != null)
      {
        // The setter turned CRLF and CR into single line breaks, so the stored insert text is
        // normalised the same way to get the inserted span's true length.
        string lineAdded = data.AddItem.Text.Replace("\r\n", "\n").Replace("\r", "\n");
        caretLine = data.AddItem.SelectionStartLine;
        caretChar = data.AddItem.SelectionStartChar;
        // The end of the inserted span is its start position plus the normalised length, converted
        // back into a line and column for the anchor. Example: "X\r\nY" inserted at index 10 spans
        // 3 characters, so the anchor goes at index 13.
        int start = GetRealCharPosition(caretLine, caretChar) + lineAdded.Length;
        selectionEndLine = GetLineFromCharIndex(start);
        selectionEndChar = start - GetFirstCharIndexFromLine(selectionEndLine);
        SelectedText = string.Empty;
      }

      // With no anchor, this SelectedText assignment is a pure insertion of the original text at
      // the original start.
      caretLine = data.SelectionStartLine;
      caretChar = data.SelectionStartChar;
      selectionEndLine = -1;
      selectionEndChar = -1;
      SelectedText = data.Text;

      // Reselects the range that was replaced, matching what the user had selected before the
      // edit.
      InternalSelect(data.SelectionStartLine, data.SelectionStartChar, data.SelectionEndLine, data.SelectionEndChar);

      // Only positive values are restored, because the bars' Minimum is 1.
      if (data.VScrollPos > 0)
      {
        vscrollBar.Value = data.VScrollPos;
      }

      if (data.HScrollPos > 0)
      {
        hscrollBar.Value = data.HScrollPos;
      }
      Invalidate();
      undoing = false;
    }

    /// <summary>
    /// Re-applies a popped edit: the stored original range is selected and replaced with the
    /// inserted text again. An item without AddItem only moves back to the undo stack.
    /// </summary>
    internal void Redo()
    {
      if (!CanRedo)
      {
        return;
      }

      redoing = true;
      UndoItem undoItem = redoList.Pop();
      undoList.Push(undoItem);
      var data = undoItem;

      // The caret and anchor are assigned directly to the stored ordered range, with no clamping,
      // before SelectedText replaces it.
      if (data.AddItem != null)
      {
        CaretLine = data.SelectionStartLine;
        CaretChar = data.SelectionStartChar;
        selectionEndLine = data.SelectionEndLine;
        selectionEndChar = data.SelectionEndChar;
        SelectedText = data.AddItem.Text;

        if (data.VScrollPos > 0)
        {
          vscrollBar.Value = data.VScrollPos;
        }

        if (data.HScrollPos > 0)
        {
          hscrollBar.Value = data.HScrollPos;
        }
        Invalidate();
      }

      redoing = false;
    }

    /// <summary>
    /// Does nothing while the control is disposing or disposed.
    /// </summary>
    internal void ResetUndo()
    {
      if (Disposing || IsDisposed)
      {
        return;
      }

      undoList.Clear();
      redoList.Clear();
    }

    /// <summary>
    /// Makes Tab and the arrow keys, with or without Shift, reach OnKeyDown instead of moving
    /// focus.
    /// </summary>
    protected override bool IsInputKey(Keys keyData)
    {
      switch (keyData)
      {
        case Keys.Tab:
        case Keys.Left:
        case Keys.Up:
        case Keys.Right:
        case Keys.Down:
        // These are Keys bit combinations: LButton|Back is 1|8 = 9, which is Keys.Tab, so this is
        // Shift+Tab. The next lines are 37, 38, 39 and 40 with Shift, which are Shift+Left,
        // Shift+Up, Shift+Right and Shift+Down.
        case Keys.LButton | Keys.Back | Keys.Shift:
        case Keys.LButton | Keys.MButton | Keys.Space | Keys.Shift:
        case Keys.RButton | Keys.MButton | Keys.Space | Keys.Shift:
        case Keys.LButton | Keys.RButton | Keys.MButton | Keys.Space | Keys.Shift:
        case Keys.Back | Keys.Space | Keys.Shift:
          return true;
      }
      return base.IsInputKey(keyData);
    }

    /// <summary>
    /// OnResize does nothing while hidden, so layout is redone when the control becomes visible.
    /// </summary>
    protected override void OnVisibleChanged(EventArgs e)
    {
      base.OnVisibleChanged(e);
      OnResize(EventArgs.Empty);
    }

    /// <summary>
    /// Exceptions from disposing the buffers are swallowed. MemoryCleanup runs on both the dispose
    /// path and the finalizer path, so the font entry is released either way.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        lines.Clear();
        try
        {
          bufferedGraphics?.Dispose();
          bufferedGraphicsContext?.Dispose();
        }
        catch (Exception)
        {
          // do nothing
        }
      }

      MemoryCleanup();
      base.Dispose(disposing);
    }

    /// <summary>
    /// A hidden control keeps its old buffer and scrollbar state until it becomes visible again.
    /// </summary>
    protected override void OnResize(EventArgs e)
    {
      base.OnResize(e);
      if (!Visible)
      {
        return;
      }
      ResizeClientArea();
      SetScrollbar();
    }

    /// <summary>
    /// A Win32 caret belongs to the focused window, so it is created and shown on focus and
    /// destroyed in OnLostFocus.
    /// </summary>
    protected override void OnGotFocus(EventArgs e)
    {
      NativeMethods.CreateCaret(Handle, IntPtr.Zero, CaretWidth, lineHeight - 2);
      NativeMethods.ShowCaret(Handle);

      SetCaretPos(true);
      ResetClicks();
      base.OnGotFocus(e);
    }

    /// <summary>
    /// Destroying the caret on focus loss pairs with the CreateCaret in OnGotFocus; the
    /// triple-click state is reset too.
    /// </summary>
    protected override void OnLostFocus(EventArgs e)
    {
      NativeMethods.DestroyCaret();
      ResetClicks();
      base.OnLostFocus(e);
    }

    /// <summary>
    /// Shows an arrow over the gutter and an I-beam over text. While the left button drags after a
    /// mouse down, it extends the selection and auto-scrolls near the edges.
    /// </summary>
    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove(e);

      if (e.X <= LineColumnWidth)
      {
        if (Cursor != Cursors.Arrow)
        {
          Cursor = Cursors.Arrow;
        }
      }
      else if (Cursor != Cursors.IBeam)
      {
        Cursor = Cursors.IBeam;
      }

      // Only a drag that started in this control (click set by OnMouseDown, mouse captured, left
      // button) changes the selection.
      if (!Capture || !click || e.Button != MouseButtons.Left)
      {
        return;
      }

      var mousePos = PointToClient(Cursor.Position);
      if (mousePos == lastClick)
      {
        return;
      }

      // The anchor stays fixed during a drag: it is the existing anchor, or the caret position
      // from the mouse down when there is none yet.
      var endLine = selectionEndLine > -1 ? selectionEndLine : CaretLine;
      var endChar = selectionEndChar > -1 ? selectionEndChar : CaretChar;

      // The caret follows the mouse. The column argument is read from CaretLine before
      // InternalSelect changes it.
      InternalSelect(GetLineFromPoint(mousePos.Y), GetCharFromPoint(CaretLine, mousePos.X), endLine, endChar);
      // Scrolls one line when the pointer is within half a row of the top or bottom edge and there
      // is room to scroll that way.
      if (mousePos.Y < reallineheight / 2 && vscrollBar.Visible && vscrollBar.Value > vscrollBar.Minimum)
      {
        ScrollUp();
      }
      else if (mousePos.Y > messageHeight - reallineheight / 2 && vscrollBar.Visible && vscrollBar.Value < vscrollBar.Maximum - shownLines + 1)
      {
        ScrollDown();
      }

      if (hscrollBar.Visible)
      {
        // Horizontal auto-scroll starts within 5 pixels of either side of the text area.
        if (mousePos.X < BorderLeft + LineColumnWidth + 5 && hscrollBar.Value > hscrollBar.Minimum)
        {
          ScrollLeft();
        }
        else if (mousePos.X > messageWidth - 5 && hscrollBar.Value < hscrollBar.Maximum)
        {
          ScrollRight();
        }
      }

      SetCaretPos(false);
      Invalidate();
    }

    /// <summary>
    /// A plain left click moves the caret and clears the selection. Shift+click keeps the caret and
    /// sets the anchor at the clicked position. The click column becomes the remembered column for
    /// vertical moves.
    /// </summary>
    protected override void OnMouseDown(MouseEventArgs e)
    {
      click = true;
      
      base.OnMouseDown(e);
      if (e.Button != MouseButtons.Left)
      {
        return;
      }

      var mousePos = PointToClient(Cursor.Position);
      var line = GetLineFromPoint(mousePos.Y);
      var ch = GetCharFromPoint(line, mousePos.X);

      if ((ModifierKeys & Keys.Shift) == Keys.Shift)
      {
        InternalSelect(CaretLine, CaretChar, line, ch);
      }
      else
      {
        InternalSelect(line, ch, -1, -1);
      }
      preferredCaretChar = ch;
      SetCaretPos(false);
      Invalidate();
      // The press location is stored so that OnMouseMove ignores moves still at that exact point.
      lastClick = e.Location;
    }

    /// <summary>
    /// Releasing the button ends drag selection.
    /// </summary>
    protected override void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);
      lastClick = new Point(-1, -1);
      if (!click)
      {
        return;
      }

      click = false;
    }

    /// <summary>
    /// A click soon after a double-click on the same word (within the system double-click time)
    /// selects the whole line, which is how a triple-click behaves. Lines are only selected when
    /// they are not the last one.
    /// </summary>
    protected override void OnMouseClick(MouseEventArgs e)
    {
      if (doubleclick && ExtractWord() == lastDoubleClickWord && (DateTime.Now - lastDoubleClick).TotalMilliseconds < SystemInformation.DoubleClickTime)
      {
        if (CaretLine > -1 && CaretLine < lines.Count - 1 && lines.Count > 0)
        {
          InternalSelect(CaretLine, 0, CaretLine, LineLength(CaretLine));
          SetCaretPos(false);
          Invalidate();
        }
      }
      else
      {
        base.OnMouseClick(e);
      }
      doubleclick = false;
    }

    /// <summary>
    /// Selects the word under the caret, which OnMouseDown has already moved to the click point,
    /// and stores its range for triple-click detection.
    /// </summary>
    protected override void OnMouseDoubleClick(MouseEventArgs e)
    {
      doubleclick = true;
      lastDoubleClick = DateTime.Now;

      base.OnMouseDoubleClick(e);

      // ExtractWord returns Rectangle.Empty for an empty line or a caret outside the document; the
      // selection is left alone then.
      Rectangle extractWord = ExtractWord();
      if (extractWord != Rectangle.Empty)
      {
        lastDoubleClickWord = extractWord;
        InternalSelect(extractWord.X, extractWord.Y, extractWord.Width, extractWord.Height);
        SetCaretPos(false);
        Invalidate();
      }
    }

    /// <summary>
    /// Finds the word around the caret and packs it as Rectangle(line, start, line, end), or
    /// Rectangle.Empty. The caret column is clamped into the line through the CaretChar property.
    /// </summary>
    private Rectangle ExtractWord()
    {
      Rectangle result = Rectangle.Empty;
      if (CaretLine > -1 && CaretLine < lines.Count && lines.Count > 0)
      {
        var text = lines[CaretLine].Text;
        var length = LineLength(CaretLine);
        if (CaretChar < 0)
        {
          CaretChar = 0;
        }
        if (CaretChar > length)
        {
          CaretChar = length;
        }

        if (length > 0)
        {
          int i = 0;
          int j = length;

          // A non-alphanumeric character under the caret is selected on its own, for example a
          // single '(' or '$'.
          if (CaretChar > -1 && CaretChar < length && !char.IsLetterOrDigit(text[CaretChar]))
          {
            // if we are on a non alphanumeric char select the single char only
            i = CaretChar;
            j = CaretChar + 1;
          }
          else
          {
            // Scans left from the caret to the nearest non-alphanumeric character. Example: "foo
            // bar" with the caret on 'a' (column 5) stops at the space at 3, so the start is 4.
            if (CaretChar > 0 && CaretChar <= length)
            {
              for (int k = CaretChar; k > -1; k--)
              {
                if (!char.IsLetterOrDigit(text[k]))
                {
                  i = k + 1;
                  break;
                }
              }
            }

            // Scans right to the next non-alphanumeric character. A space there is included in the
            // word: "foo bar" with the caret at 1 selects columns 0..4, that is "foo ".
            for (int l = i + 1; l < length; l++)
            {
              if (!char.IsLetterOrDigit(text[l]))
              {
                j = text[l] == ' ' ? l + 1 : l;
                break;
              }
            }
          }

          result = new Rectangle(CaretLine, i, CaretLine, j);
        }
      }
      return result;
    }

    /// <summary>
    /// Leaving the control resets triple-click tracking, so a click after returning is not taken as
    /// a third click.
    /// </summary>
    protected override void OnMouseLeave(EventArgs e)
    {
      ResetClicks();
      base.OnMouseLeave(e);
    }

    /// <summary>
    /// Ctrl+wheel scrolls one line per notch. When the system wheel setting is -1 (scroll a page),
    /// the wheel pages the caret. Otherwise it scrolls MouseWheelScrollLines steps, horizontally
    /// when Shift is held.
    /// </summary>
    protected override void OnMouseWheel(MouseEventArgs e)
    {
      base.OnMouseWheel(e);

      // An exact comparison: Ctrl together with any other modifier falls through to the normal
      // wheel handling.
      if (ModifierKeys == Keys.Control)
      {
        if (e.Delta > 0)
        {
          ScrollUp();
        }
        else if (e.Delta < 0)
        {
          ScrollDown();
        }
      }
      else
      {
        if (SystemInformation.MouseWheelScrollLines == -1)
        {
          if (e.Delta > 0)
          {
            ScrollPageUp();
          }
          else if (e.Delta < 0)
          {
            ScrollPageDown();
          }
        }
        else
        {
          // Each step is one line vertically, or one average character width horizontally.
          for (int i = 0; i < SystemInformation.MouseWheelScrollLines; i++)
          {
            if (e.Delta > 0)
            {
              if ((ModifierKeys & Keys.Shift) == Keys.Shift)
              {
                MouseShiftScrollUp();
              }
              else
              {
                ScrollUp();
              }
            }
            else if (e.Delta < 0)
            {
              if ((ModifierKeys & Keys.Shift) == Keys.Shift)
              {
                MouseShiftScrollDown();
              }
              else
              {
                ScrollDown();
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Clears the back buffer, draws the gutter, then walks every line from the first down to the
    /// last visible one. Lines above the view only update comment and brace state; visible lines
    /// are tokenised and painted with their line numbers. The selection is painted on top and the
    /// buffer is rendered to the screen.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
    {
      if (!Visible)
      {
        return;
      }

      if (messageWidth < 2 || messageHeight < 2 || bufferedGraphics == null || bufferedGraphics.Graphics == null)
      {
        return;
      }

      // The whole buffer is cleared to BackColor because OnPaintBackground does nothing.
      bufferedGraphics.Graphics.Clear(BackColor);

      // The gutter background and border are drawn with GDI+ before the HDC is taken, because GDI+
      // drawing on a Graphics fails while its HDC is held.
      if (showLineNumbers)
      {
        // paint line number area
        using (var brush = new SolidBrush(ColorOptions.GetColor(ColorOptions.LineNumbers.Background)))
        {
          bufferedGraphics.Graphics.FillRectangle(brush, 0, 0, LineColumnWidth, ClientSize.Height);
        }
        using (Brush brush = new SolidBrush(ColorOptions.GetColor(ColorOptions.LineNumbers.Border)))
        using (var pen = new Pen(brush))
        {
          bufferedGraphics.Graphics.DrawLine(pen, LineColumnWidth - 1, 0, LineColumnWidth - 1, ClientSize.Height);
        }
      }

      // get the hdc for the graphics so we can use the GDI api
      var hdc = bufferedGraphics.Graphics.GetHdc();

      var pt = new Rectangle(BorderLeft + LeftPos, 0, ClientSize.Width, ClientSize.Height);

      // The first index is the 0-based top visible line; the loop runs one past the last full row
      // so a partial row at the bottom is drawn. Example: value 11 with 20 rows shows indexes
      // 10..30.
      var lineStartIndex = vscrollBar.Value - 1;
      var lineEndIndex = vscrollBar.Value - 1 + shownLines + 1;

      // Buffers plain-coloured text. Each helper calls ClearPaintBuffer before drawing a coloured
      // token, so runs of ordinary text are drawn in one call.
      StringBuilder changes = new StringBuilder();
      bool multiComment = false;

      // Brace depth and the current script keyword also carry across lines; they decide whether
      // the next line's start is a top-level header.
      int brackets = 0;
      string keyword = string.Empty;

      for (var i = 0; i < lineEndIndex; i++)
      {
        if (i > -1 && i < lines.Count)
        {
          var line = lines[i];
          var text = line.Text.TrimEnd(new[] { '\n' });

          if (!multiComment && line.Text.Trim(' ').StartsWith("/*", StringComparison.Ordinal))
          {
            multiComment = true;
          }

          if (i < lineStartIndex)
          {
            // only check hidden lines for brackets
            if (!multiComment && (editType == EditType.Menu || editType == EditType.Command || editType == EditType.Script))
            {
              // For menu, command and script editors, hidden lines update bracket depth with the
              // same rules ParseLine applies to visible lines.
              ParseHiddenLine(text, ref brackets, ref keyword);
            }
          }
          else
          {
            pt.X = BorderLeft + LeftPos;

            if (multiComment)
            {
              PaintMeasureString(hdc, text, pt.X, pt.Y, fontStyle, BackColor, ColorOptions.GetColor(ColorOptions.Keywords.Comments.MultiLine), line.MissingGlyphs, false);
            }
            else
            {
              var j = 0;
              var firstCharacter = true;
              var commentLine = false;

              // At depth 0 a line is a header or statement start, so the keyword from the previous
              // block is cleared.
              if (brackets == 0)
              {
                keyword = string.Empty;

                // In the command editor the first word is the command name being defined. It is
                // buffered as plain text and the rest of the line is parsed. Example: "  greet
                // /msg x" buffers "  greet" and parses " /msg x".
                if (editType == EditType.Command)
                {
                  // Leading spaces and dots are ignored when detecting a ';' comment line.
                  if (text.TrimStart(new[] { ' ', '.' }).StartsWith(";", StringComparison.Ordinal))
                  {
                    PaintSingleComment(text, ref j, ref changes, hdc, line, ref pt, true);
                    commentLine = true;
                  }
                  else
                  {
                    while (j < text.Length && text[j] == ' ')
                    {
                      j++;
                    }

                    var position = text.IndexOf(' ', j);
                    if (position > j)
                    {
                      changes.Append(text.Substring(0, position));
                      text = text.Substring(position, text.Length - position);
                    }
                    else
                    {
                      changes.Append(text);
                      text = string.Empty;
                    }
                  }
                }
                else if (editType != EditType.Script)
                {
                  // Outside the script editor (the menu editor), the text before the first ':' is
                  // a label. It is parsed without command highlighting, and the ':' is buffered
                  // before the rest is parsed.
                  var labelCheck = text.IndexOf(':');
                  if (labelCheck > -1)
                  {
                    var hiddenCharacter = 0;
                    if (text.TrimStart(new[] { ' ', '.' }).StartsWith(";", StringComparison.Ordinal))
                    {
                      PaintSingleComment(text, ref j, ref changes, hdc, line, ref pt, true);
                      commentLine = true;
                    }
                    else
                    {
                      ParseLine(text.Substring(0, labelCheck), changes, hdc, line, ref pt, ref hiddenCharacter, false);
                      ClearPaintBuffer(ref changes, hdc, line, ref pt);
                      changes.Length = 0;
                      changes.Append(':');
                      labelCheck++;
                      text = text.Substring(labelCheck, text.Length - labelCheck);
                    }
                  }
                  else
                  {
                    // A line without ':' has no label, so its first word is not taken as a
                    // command.
                    firstCharacter = false;
                  }
                }
                else if (editType == EditType.Script)
                {
                  // In the script editor the first word is the event keyword. For raw/ctcp, and
                  // for on as far as Parser.EventParamLength decides, the ':'-separated header
                  // fields are painted separately from the body.
                  while (j < text.Length && text[j] == ' ')
                  {
                    j++;
                  }

                  var check = text.IndexOf(' ', j);
                  if (check > j)
                  {
                    keyword = text.Substring(j, check - j);

                    int hiddenParams = 0;
                    string[] split = new string[0];
                    // For raw or ctcp the header is the keyword part plus two more fields.
                    // Example: "ctcp 1:PING:*:{ reply }" splits into 4 parts; the first 3 form the
                    // header and "{ reply }" is the body.
                    if (Strings.Compare(keyword, "raw", true) || Strings.Compare(keyword, "ctcp", true))
                    {
                      split = text.Split(new[] { ':' });
                      hiddenParams = 2;
                    }
                    else if (Strings.Compare(keyword, "on", true))
                    {
                      split = text.Split(':');
                      if (split.Length > 1)
                      {
                        hiddenParams = Parser.EventParamLength(split[1], 0, false, null);
                      }
                    }

                    // The +1 counts the keyword part itself. A header that takes every part leaves
                    // no body, so the line is parsed whole.
                    if (hiddenParams > 0)
                    {
                      hiddenParams++;
                      if (hiddenParams < split.Length)
                      {
                        var hiddenCharacters = 0;
                        // A local counter is passed in place of brackets, so braces inside the
                        // header never change the block depth.
                        ParseLine(string.Join(":", split, 0, hiddenParams), changes, hdc, line, ref pt, ref hiddenCharacters, true);
                        ClearPaintBuffer(ref changes, hdc, line, ref pt);
                        changes.Length = 0;
                        changes.Append(':');
                        text = string.Join(":", split, hiddenParams, split.Length - hiddenParams);
                      }
                    }
                  }
                }
              }
              else if (editType == EditType.Script && brackets == 1 && Strings.Compare(keyword, "menu", true))
              {
                // Inside a script's menu block at depth 1, each line's label before ':' is handled
                // as in the menu editor.
                var labelCheck = text.IndexOf(':');
                if (labelCheck > -1)
                {
                  var ignoreChars = 0;
                  if (text.TrimStart(new[] { ' ', '.' }).StartsWith(";", StringComparison.Ordinal))
                  {
                    PaintSingleComment(text, ref j, ref changes, hdc, line, ref pt, true);
                    commentLine = true;
                  }
                  else
                  {
                    ParseLine(text.Substring(0, labelCheck), changes, hdc, line, ref pt, ref ignoreChars, false);
                    ClearPaintBuffer(ref changes, hdc, line, ref pt);
                    changes.Length = 0;
                    changes.Append(':');
                    labelCheck++;
                    text = text.Substring(labelCheck, text.Length - labelCheck);
                  }
                }
                else
                {
                  firstCharacter = false;
                }
              }

              // ParseLine returns true when a helper drew to the end of the line. Otherwise any
              // buffered plain text still has to be drawn.
              if (!commentLine && !ParseLine(text, changes, hdc, line, ref pt, ref brackets, firstCharacter))
              {
                ClearPaintBuffer(ref changes, hdc, line, ref pt);
              }
            }

            if (showLineNumbers)
            {
              // Line numbers are right-aligned 6 pixels from the gutter edge. The current line
              // uses the highlight colours.
              var size = MeasureString((i + 1).ToString(), hdc, LineColumnWidth, out int _, fontStyle, false);
              
              // The HDC is released around the GDI+ fill and line and then taken again, because
              // GDI+ calls fail while the HDC is held.
              bufferedGraphics.Graphics.ReleaseHdc(hdc);
              using (var brush = new SolidBrush(i == CaretLine ? ColorOptions.GetColor(ColorOptions.LineNumbers.CurrentLineNumberBackground) : ColorOptions.GetColor(ColorOptions.LineNumbers.Background)))
              {
                bufferedGraphics.Graphics.FillRectangle(brush, 0, pt.Y, LineColumnWidth - 1, LineHeight);
              }
              using (Brush brush = new SolidBrush(ColorOptions.GetColor(ColorOptions.LineNumbers.Border)))
              using (var pen = new Pen(brush))
              {
                bufferedGraphics.Graphics.DrawLine(pen, LineColumnWidth - 1, pt.Y, LineColumnWidth - 1, LineHeight);
              }
              hdc = bufferedGraphics.Graphics.GetHdc();
              if (i == CaretLine)
              {
                PaintString(hdc, (i + 1).ToString(), LineColumnWidth - 5 - 1, LineColumnWidth - size.Width - 5 - 1, pt.Y, fontStyle, ColorOptions.GetColor(ColorOptions.LineNumbers.CurrentLineNumberBackground), ColorOptions.GetColor(ColorOptions.LineNumbers.CurrentLineNumberText), false);
              }
              else
              {
                PaintString(hdc, (i + 1).ToString(), LineColumnWidth - 5 - 1, LineColumnWidth - size.Width - 5 - 1, pt.Y, fontStyle, ColorOptions.GetColor(ColorOptions.LineNumbers.Background), ColorOptions.GetColor(ColorOptions.LineNumbers.Text), false);
              }
            }

            // Rows advance by lineHeight, which includes any extra spacing.
            pt.Y += lineHeight;
          }

          if (multiComment && text.TrimEnd(' ').EndsWith("*/",StringComparison.Ordinal))
          {
            multiComment = false;
          }
        }
      }

      // Invert selection rectangle
      if (HasSelection())
      {
        // The selection is drawn after the text, so the highlighted runs cover the normally
        // coloured ones.
        PaintSelection(hdc);
      }
      
      // finished use hdc direct we can now release it
      bufferedGraphics.Graphics.ReleaseHdc(hdc);

      // render the buffer (double buffered graphics)
      bufferedGraphics.Render(e.Graphics);
    }

    /// <summary>
    /// Updates brace depth and keyword for a line above the view without drawing it. It applies the
    /// same prefix rules as OnPaint, so a visible line's starting depth matches what painting from
    /// the top would give.
    /// </summary>
    private void ParseHiddenLine(string text, ref int brackets, ref string keyword)
    {
      var i = 0;
      // The command editor counts braces on every line except ';' comment lines.
      if (editType == EditType.Command)
      {
        if (text.TrimStart(new[] { ' ', '.' }).StartsWith(";", StringComparison.Ordinal))
        {
          return;
        }
        CountBrackets(text, ref brackets);
      }
      else
      {
        // For the menu and script editors, only lines at depth 0, or a script menu block at depth
        // 1, are examined. Lines at any other depth leave brackets unchanged here.
        if (brackets == 0)
        {
          keyword = string.Empty;

          // Menu lines count braces only after the first ':'; a line without ':' does not change
          // the depth.
          if (editType == EditType.Menu)
          {
            var label = text.IndexOf(':');
            if (label > -1)
            {
              if (text.TrimStart(new[] { ' ', '.' }).StartsWith(";", StringComparison.Ordinal))
              {
                return;
              }
              label++;
              text = text.Substring(label, text.Length - label);
              CountBrackets(text, ref brackets);
            }
          }
          else if (editType == EditType.Script)
          {
            // For scripts, braces are counted only in the body after the event header, split off
            // by the same rules OnPaint uses.
            while (i < text.Length && text[i] == ' ')
            {
              i++;
            }

            var check = text.IndexOf(' ', i);
            if (check > i)
            {
              keyword = text.Substring(i, check - i);

              int hiddenParams = 0;
              string[] split = new string[0];
              if (Strings.Compare(keyword, "raw", true) || Strings.Compare(keyword, "ctcp", true))
              {
                split = text.Split(new[] { ':' });
                hiddenParams = 2;
              }
              else if (Strings.Compare(keyword, "on", true))
              {
                split = text.Split(':');
                if (split.Length > 1)
                {
                  hiddenParams = Parser.EventParamLength(split[1], 0, false, null);
                }
              }

              if (hiddenParams > 0)
              {
                hiddenParams++;
                if (hiddenParams < split.Length)
                {
                  text = string.Join(":", split, hiddenParams, split.Length - hiddenParams);
                  CountBrackets(text, ref brackets);
                }
              }
            }
          }
        }
        else if (editType == EditType.Script && brackets == 1 && Strings.Compare(keyword, "menu", true))
        {
          // Labels inside a script menu block count braces after their first ':' only.
          var label = text.IndexOf(':');
          if (label > -1)
          {
            if (text.TrimStart(new[] { ' ', '.' }).StartsWith(";", StringComparison.Ordinal))
            {
              return;
            }
            label++;
            text = text.Substring(label, text.Length - label);
            CountBrackets(text, ref brackets);
          }
        }
      }
    }

    /// <summary>
    /// Adds or subtracts depth only for braces that stand alone as tokens, so "${x}" or "a{b" do
    /// not count. Example: "if (x) { echo }" gives +1 then -1, leaving 0.
    /// </summary>
    private void CountBrackets(string text, ref int brackets)
    {
      for (var i = 0; i < text.Length; i++)
      {
        switch (text[i])
        {
          case '{': // Open Bracket
            // '{' counts at line start, after a space, or after ':' outside the command editor,
            // and only when a space or the line end follows.
            if (i == 0 || text[i - 1] == ' ' || (editType != EditType.Command && text[i - 1] == ':'))
            {
              if (i + 1 >= text.Length || text[i + 1] == ' ')
              {
                brackets++;
              }
            }
            break;
          case '}': // Close Bracket
            // '}' counts at line start or after a space, when a space, '\n' or the line end
            // follows.
            if (i == 0 || text[i - 1] == ' ')
            {
              if (i + 1 >= text.Length || text[i + 1] == ' ' || text[i + 1] == '\n')
              {
                brackets--;
              }
            }
            break;
        }
      }
    }

    /// <summary>
    /// Scans one line, buffering plain characters and handing special tokens to Paint* helpers that
    /// draw them and advance point.X. firstCharacter marks a statement start, where commands are
    /// checked when commands is true. It returns true only when a helper drew through the line end;
    /// brackets is updated by reference.
    /// </summary>
    private bool ParseLine(string text, StringBuilder stringBuilder, IntPtr hdc, LineStruct lineStruct, ref Rectangle point, ref int brackets, bool commands)
    {
      var firstCharacter = true;
      var firstWord = true;

      var parentheseCount = 0;
      var contentConditional = false;
      var containsVariable = false;

      for (var i = 0; i < text.Length; i++)
      {
        if (firstCharacter)
        {
          // Leading spaces at a statement start are buffered so they keep their width; the
          // character after them is examined as the statement's first.
          while (i < text.Length && text[i] == ' ')
          {
            stringBuilder.Append(' ');
            i++;
          }

          if (i >= text.Length)
          {
            break;
          }
        }

        switch (text[i])
        {
          // Operators are coloured only inside a condition (after if, elseif or while) or on a
          // line that has used $iif. Elsewhere a space is plain text.
          case ' ': // operator
            if (!firstCharacter && (contentConditional || containsVariable))
            {
              if (PaintOperator(text, ref i, ref stringBuilder, hdc, lineStruct, ref point))
              {
                continue;
              }
            }
            break;
          case '#': // Group Chat 
            // A '#' at a script statement start begins a group section, drawn up to the next " | "
            // or the line end.
            if (editType == EditType.Script && firstCharacter)
            {
              if (PaintGroup(text, ref i, ref stringBuilder, hdc, lineStruct, ref point))
              {
                return true;
              }
              firstWord = false;
              firstCharacter = false;
              continue;
            }
            break;
          case ':': // Goto / From - Labels
            if (editType == EditType.Script && firstCharacter)
            {
              if (PaintGotoLabel(text, ref i, ref stringBuilder, hdc, lineStruct, ref point))
              {
                return true;
              }
              firstWord = false;
              firstCharacter = false;
              continue;
            }
            break;
          case ';': // Single Line Comment
            // ';' starts a comment at a statement start or right after "{ " or "} ".
            if (firstCharacter || (i > 1 && text[i - 1] == ' ' && (text[i - 2] == '}' || text[i - 2] == '{')))
            {
              if (PaintSingleComment(text, ref i, ref stringBuilder, hdc, lineStruct, ref point, firstWord))
              {
                return true;
              }
              firstWord = false;
              firstCharacter = false;
              continue;
            }
            break;
          case '{': // Open Bracket
            // A standalone '{' opens a block. The next word is then a new statement, and any
            // condition ends.
            if (i == 0 || text[i - 1] == ' ' || (editType != EditType.Command && text[i - 1] == ':'))
            {
              if (i + 1 >= text.Length || text[i + 1] == ' ')
              {
                PaintCurlyBracketStart(ref stringBuilder, hdc, lineStruct, ref point);
                firstWord = false;
                contentConditional = false;
                firstCharacter = true;
                brackets++;
                continue;
              }
            }
            break;
          case '}': // close bracket
            if (i == 0 || text[i - 1] == ' ')
            {
              if (i + 1 >= text.Length || text[i + 1] == ' '  || text[i + 1] == '\n')
              {
                PaintCurlyBracketEnd(ref stringBuilder, hdc, lineStruct, ref point);
                firstWord = false;
                firstCharacter = false;
                brackets--;
                continue;
              }
            }
            break;
          case '[':
            // '[' is coloured only as a separate token followed by a space, for example "[ $me ]".
            if (i == 0 || text[i - 1] == ' ')
            {
              if (i + 1 < text.Length)
              {
                if (text[i + 1] == ' ' || i + 1 >= text.Length)
                {
                  PaintSquareBracketStart(ref stringBuilder, hdc, lineStruct, ref point);
                  firstWord = false;
                  firstCharacter = false;
                  continue;
                }
              }
            }
            break;
          case ']':
            if (i == 0 || text[i - 1] == ' ')
            {
              if (i + 1 >= text.Length || text[i + 1] == ' ')
              {
                PaintSquareBracketEnd(ref stringBuilder, hdc, lineStruct, ref point);
                firstWord = false;
                firstCharacter = false;
                continue;
              }
            }
            break;
          case '(':
            // Parentheses are always coloured. The count tracks nesting, so only the outermost ')'
            // of a condition can end it.
            parentheseCount++;
            PaintParentheseStart(ref stringBuilder, hdc, lineStruct, ref point);
            firstWord = false;
            firstCharacter = false;
            continue;
          case ')':
            parentheseCount--;
            PaintParentheseEnd(ref stringBuilder, hdc, lineStruct, ref point);
            firstWord = false;
            firstCharacter = false;

            // After a condition's last ')', unless " && " or " || " continues it, the next word
            // starts a new statement. Example: in "if (%x) echo hi", "echo" is coloured as a
            // command.
            if (contentConditional && parentheseCount == 0)
            {
              string nextChar = Strings.SafeSubstring(text, i + 1, 4);
              if (!Strings.Compare(nextChar, " && ", false) && !Strings.Compare(nextChar, " || ", false))
              {
                contentConditional = false;
                firstCharacter = true;
              }
            }
            continue;
          case '%': // Variable
          case '&':
            // '%' and '&' start a variable after a space, comma, '!', '(', ':' or '.'. A doubled
            // "&&" is left alone, so the logical operator is not mistaken for a variable.
            if (i == 0 || text[i - 1] == ' ' || text[i - 1] == ',' || text[i - 1] == '!' || text[i - 1] == '(' || text[i - 1] == ':' || text[i - 1] == '.')
            {
              if (i + 1 < text.Length && !(text[i] == '&' && i + 1 < text.Length && text[i + 1] == '&'))
              {
                PaintVariable(text, ref i, ref stringBuilder, hdc, lineStruct, ref point);
                firstWord = false;
                firstCharacter = false;
                continue;
              }
            }
            break;
          case '$': // Identifier
            // '$' starts an identifier after the same separators or a '#'. PaintIdentifier returns
            // true only for $iif, which turns on operator colouring.
            if (i == 0 || text[i - 1] == ' ' || text[i - 1] == ',' || text[i - 1] == '(' || text[i - 1] == '!' || text[i - 1] == ':' || text[i - 1] == '.' || text[i - 1] == '#')
            {
              if (PaintIdentifier(text, ref i, ref stringBuilder, hdc, lineStruct, ref point))
              {
                containsVariable = true;
              }
              firstWord = false;
              firstCharacter = false;
              continue;
            }
            break;
          case '.': // Property
            // A '.' straight after ')' starts a property, as in "$x().len".
            if (i > 0 && text[i - 1] == ')')
            {
              PaintProperty(text, ref i, ref stringBuilder, hdc, lineStruct, ref point);
              firstWord = false;
              firstCharacter = false;
              continue;
            }
            break;
          case '|': // Start of Group Chat Line
            if (i > 0 && text[i - 1] == ' ' && i + 1 < text.Length && text[i + 1] == ' ')
            {
              firstWord = false;
              firstCharacter = true;
              stringBuilder.Append("| ");
              i++;

              if (i + 4 >= text.Length)
              {
                continue;
              }

              var commentStart = i;
              while (commentStart < text.Length && text[commentStart] == ' ')
              {
                commentStart++;
              }

              // SafeSubstring avoids an exception when fewer than 3 characters remain.
              if (Strings.SafeSubstring(text, commentStart, 3) != "/* ")
              {
                continue;
              }

              i = commentStart;
              if (PaintMultiComment(text, ref i, ref stringBuilder, hdc, lineStruct, ref point))
              {
                return true;
              }
              continue;
            }
            break;
        }

        // Commands
        if (firstCharacter && commands)
        {
          // The word runs to the next space. Leading " .!/&" characters are stripped, and the rest
          // is lowercased and prefixed with '/'. Example: "!.Echo" becomes "/echo".
          var wordStart = i;
          while (wordStart < text.Length && text[wordStart] != ' ')
          {
            wordStart++;
          }
          var word = text.Substring(i, wordStart - i);
          // The painted word keeps its original prefix characters and case; only the lookup key is
          // normalised.
          var keyword = "/" + word.TrimStart(new[] { ' ', '.', '!', '/', '&' }).ToLower();
          if (IsKeyword(keyword))
          {
            // "else if" is painted as one keyword. wordStart moves past " if" and the key becomes
            // "/elseif", so the condition that follows is still handled.
            if (Strings.Compare(keyword, "/else", true))
            {
              if (wordStart + 4 < text.Length && Strings.Compare(text.Substring(wordStart, 4), " if ", true))
              {
                wordStart += 3;
                word = text.Substring(i, wordStart - i);
                keyword = "/elseif";
              }
            }

            // These keywords open a condition, which enables operator colouring until its closing
            // parenthesis.
            contentConditional = Strings.Compare(keyword, "/if", true) || Strings.Compare(keyword, "/elseif", true) || Strings.Compare(keyword, "/while", true);

            ClearPaintBuffer(ref stringBuilder, hdc, lineStruct, ref point);
            var size = PaintMeasureString(hdc, word, point.X, point.Y, fontStyle, BackColor, ColorOptions.GetColor(ColorOptions.Keywords.Command), lineStruct.MissingGlyphs, false);
            // update bounding box
            point.X += size;

            i = wordStart - 1;
            firstWord = false;
            firstCharacter = false;
            // After "else", whatever follows on the line is again a statement start, so "else
            // echo" colours "echo" as a command.
            if (i + 1 < text.Length && Strings.Compare(keyword, "/else", true))
            {
              firstCharacter = true;
            }
            continue;
          }
        }

        // Any other character ends the statement-start state and is buffered as plain text.
        firstWord = false;
        firstCharacter = false;
        stringBuilder.Append(text[i]);
      }
      return false;
    }

    /// <summary>
    /// Left empty because OnPaint clears and fills the whole buffer itself. Erasing here would
    /// cause flicker between frames.
    /// </summary>
    protected override void OnPaintBackground(PaintEventArgs e)
    {
    }

    /// <summary>
    /// A first else-if chain handles editing, indentation, clipboard, undo and caret movement. A
    /// second, independent chain handles zoom, Alt+X and selection wrapping. Handled branches set
    /// Handled and SuppressKeyPress so that OnKeyPress does not also insert a character.
    /// </summary>
    protected override void OnKeyDown(KeyEventArgs e)
    {
      // Return with auto-indent: the new line gets the spaces that lead the current line, counting
      // only those before the caret.
      if (useSpaces && e.Modifiers == 0 && e.KeyCode == Keys.Return)
      {
        e.Handled = true;
        e.SuppressKeyPress = true;

        // SelectionStart is the absolute index where the newline will go.
        var select = SelectionStart;

        var line = GetLineFromCharIndex(select);
        var firstChar = GetFirstCharIndexFromLine(line);

        var leadingSpaces = 0;
        var linesNum = Lines.Length;
        if (line > -1 && linesNum > 0 && line < linesNum)
        {
          var lineContent = Lines[line];
          // Counting stops at the first non-space or at the caret. Example: for "    echo" with
          // the caret after "  ", only 2 spaces are copied.
          for (int i = 0; i < lineContent.Length; i++)
          {
            if (lineContent[i] != ' ' || firstChar + i == select)
            {
              break;
            }
            leadingSpaces++;
          }
        }

        // A caret at the document start or right after a line break is at column 0, so no indent
        // is added.
        if (select < 1 || (select > 0 && Text[select - 1] == '\n'))
        {
          leadingSpaces = 0;
        }

        // Environment.NewLine becomes a single line break in the setter, which is why the caret
        // goes to select + 1 + leadingSpaces.
        SelectedText = Environment.NewLine + Strings.Repeat(" ", leadingSpaces);
        Select(select + 1 + leadingSpaces, 0);
        preferredCaretChar = CaretChar;
      }
      else if (useSpaces && e.Modifiers == Keys.Shift && e.KeyCode == Keys.Back)
      {
        // Shift+Backspace removes up to two spaces before the caret. If no space precedes it, one
        // character is removed, as with Backspace. Example: "    x" with the caret at column 4
        // loses two spaces.
        var select = SelectionStart;

        var line = GetLineFromCharIndex(select);
        var firstChar = GetFirstCharIndexFromLine(line);

        var linesNum = Lines.Length;
        var checkIndex = select - 1;
        var spaceCount = 0;
        if (line > -1 && linesNum > 0 && line < linesNum)
        {
          e.Handled = true;
          e.SuppressKeyPress = true;
          string lineContent = Lines[line];
          if (lineContent.Length > 0)
          {
            // The loop stops before the line's first character (i > firstChar), so only spaces at
            // columns 1 and later are counted.
            for (int i = select - 1; i > firstChar; i--)
            {
              if (i - firstChar < 0 || i - firstChar >= lineContent.Length || lineContent[i - firstChar] != ' ')
              {
                break;
              }
              checkIndex--;

              spaceCount++;
              if (spaceCount == 2)
              {
                break;
              }
            }
          }

          // checkIndex starts at select - 1, so at least one character is selected and deleted
          // even when no space was found.
          if (checkIndex > -1)
          {
            Select(checkIndex, select - checkIndex);
            SelectedText = string.Empty;
            preferredCaretChar = CaretChar;
          }
        }
      }
      else if (useSpaces && e.Modifiers == 0 && e.KeyCode == Keys.Tab && !Tools.IsAltGrPressed)
      {
        // Tab with no selection inserts two spaces at the caret. A selection on one line is
        // replaced by two spaces. A multi-line selection is widened to whole lines, each line is
        // indented, and the block is reselected.
        e.Handled = true;
        e.SuppressKeyPress = true;
        var selection = SelectionStart;
        var textLen = SelectionLength;

        // With nothing selected, SelectedText is empty, so this inserts just the two spaces.
        if (textLen == 0)
        { 
          SelectedText = "  " + SelectedText;
        }
        else
        {
          int firstLine = GetLineFromCharIndex(selection);
          int lastLine = GetLineFromCharIndex(selection + textLen);

          if (firstLine == lastLine)
          {
            SelectedText = "  ";
          }
          else
          {
            var numLines = Lines.Length;

            // A selection that ends with '\n' already ends at a line start, so that last line is
            // left out (add = 0).
            var add = 1;
            if (SelectedText.EndsWith("\n", StringComparison.Ordinal))
            {
              add = 0;
            }

            // The span is widened from the first line's start to just after the last included
            // line's '\n', so the replacement covers whole lines.
            var firstChar = GetFirstCharIndexFromLine(firstLine);
            var lastChar = firstChar;
            for (int i = firstLine; i < lastLine + add; i++)
            {
              if (i >= 0 && i < numLines)
              {
                lastChar += Lines[i].Length + 1;
              }
            }

            Select(firstChar, lastChar - firstChar);

            // Each line is rebuilt with two leading spaces and a '\n'. The SelectedText assignment
            // below is one undoable edit.
            var addedLines = new StringBuilder();
            for (int i = firstLine; i < lastLine + add; i++)
            {
              if (i >= 0 && i < numLines)
              {
                addedLines.Append("  ");
                addedLines.Append(Lines[i]);
                addedLines.Append('\n');
              }
            }

            SelectedText = addedLines.ToString();
            Select(firstChar, addedLines.Length);
          }
        }
        preferredCaretChar = CaretChar;
      }
      else if (useSpaces && e.Modifiers == Keys.Shift && e.KeyCode == Keys.Tab && !Tools.IsAltGrPressed)
      {
        // Shift+Tab removes one two-space indent: from the caret line when nothing is selected, or
        // from every whole line of a multi-line selection.
        e.Handled = true;
        e.SuppressKeyPress = true;
        var selection = SelectionStart;
        var textLen = SelectionLength;

        if (textLen == 0)
        {
          var line = GetLineFromCharIndex(selection);
          var firstChar = GetFirstCharIndexFromLine(line);
          var linesNum = Lines.Length;
          if (line > -1 && line < linesNum && linesNum > 0)
          {
            var length = Lines[line].Length;
            // With the caret at the line start, all but the last character are selected and
            // replaced by the same span minus its first two characters. Example: "  ab" becomes
            // "ab".
            if (selection == firstChar)
            {
              // The first two characters must both be spaces.
              if (length > 1 && Strings.Compare(Text.Substring(firstChar, 2), "  ", false))
              {
                Select(firstChar, length - 1);
                SelectedText = Lines[line].Substring(2, length - 3);
                Select(firstChar, 0);
              }
            }
            else
            {
              // When only spaces precede the caret and there are at least two, the whole line is
              // replaced without its first two characters, and the caret moves two columns left.
              var preCharsText = Text.Substring(firstChar, selection - firstChar);
              if (string.IsNullOrEmpty(preCharsText.Replace(" ", string.Empty)) && preCharsText.IndexOf("  ", StringComparison.Ordinal) > -1)
              {
                Select(firstChar, length);
                SelectedText = Lines[line].Substring(2, length - 2);
                Select(selection - 2, 0);
              }
            }
          }
        }
        else
        {
          // Same whole-line widening and end-of-line rule as Tab. Each line starting with two
          // spaces loses them; other lines are kept unchanged.
          var add = 1;
          if (SelectedText.EndsWith("\n", StringComparison.Ordinal))
          {
            add = 0;
          }

          int firstLine = GetLineFromCharIndex(selection);
          int lastLine = GetLineFromCharIndex(selection + textLen);
          var numLines = Lines.Length;
          if (numLines > 0 && firstLine != lastLine)
          {
            var firstChar = GetFirstCharIndexFromLine(firstLine);
            var lastChar = firstChar;
            for (int i = firstLine; i < lastLine + add; i++)
            {
              if (i >= 0 && i < numLines)
              {
                lastChar += Lines[i].Length + 1;
              }
            }

            Select(firstChar, lastChar - firstChar);

            var removedLines = new StringBuilder();
            for (int i = firstLine; i < lastLine + add; i++)
            {
              if (i >= 0 && i < numLines)
              {
                var line = Lines[i];
                removedLines.Append(line.StartsWith("  ", StringComparison.Ordinal) ? line.Substring(2) : line);
                removedLines.Append('\n');
              }
            }

            SelectedText = removedLines.ToString();
            Select(firstChar, removedLines.Length);
          }
        }

        preferredCaretChar = CaretChar;
      }
      else if (e.Modifiers == Keys.Control && e.KeyCode == Keys.Space)
      {
        if (e.Handled || e.SuppressKeyPress)
        {
          return;
        }

        // Ctrl+Space opens the context menu at the caret, unless an earlier handler already took
        // the key.
        e.Handled = true;
        e.SuppressKeyPress = true;
        ContextMenuStrip.Show(this, GetPositionFromCharIndex(SelectionStart));
      }
      else if (e.Modifiers == Keys.Control && e.KeyCode == Keys.Y)
      {
        // Standard shortcuts: Ctrl+Y redoes; Ctrl+Z or Alt+Backspace undoes; Ctrl+X or
        // Shift+Delete cuts; Ctrl+V or Shift+Insert pastes; Ctrl+C or Ctrl+Insert copies.
        e.Handled = true;
        e.SuppressKeyPress = true;
        Redo();
      }
      else if (e.Modifiers == Keys.Control && e.KeyCode == Keys.Z || e.Modifiers == Keys.Alt && e.KeyCode == Keys.Back)
      {
        e.Handled = true;
        e.SuppressKeyPress = true;
        Undo();
      }
      else if (e.Modifiers == Keys.Control && e.KeyCode == Keys.X)
      {
        e.Handled = true;
        e.SuppressKeyPress = true;
        Cut();
      }
      else if (e.Modifiers == Keys.Shift && e.KeyCode == Keys.Delete)
      {
        e.Handled = true;
        e.SuppressKeyPress = true;
        Cut();
      }
      else if (e.Modifiers == Keys.Control && e.KeyCode == Keys.V)
      {
        e.Handled = true;
        e.SuppressKeyPress = true;
        Paste();
      }
      else if (e.Modifiers == Keys.Shift && e.KeyCode == Keys.Insert)
      {
        e.Handled = true;
        e.SuppressKeyPress = true;
        Paste();
      }
      else if (e.Modifiers == Keys.Control && e.KeyCode == Keys.C)
      {
        e.Handled = true;
        e.SuppressKeyPress = true;
        Copy();
      }
      else if (e.Modifiers == Keys.Control && e.KeyCode == Keys.Insert)
      {
        e.Handled = true;
        e.SuppressKeyPress = true;
        Copy();
      }
      else if (e.Modifiers == Keys.Control && e.KeyCode == Keys.Home)
      {
        e.Handled = true;
        e.SuppressKeyPress = true;
        ScrollHome();
      }
      else if (e.Modifiers == Keys.Control && e.KeyCode == Keys.End)
      {
        e.Handled = true;
        e.SuppressKeyPress = true;
        ScrollEnd();
      }
      else if (e.Modifiers == Keys.Control && e.KeyCode == Keys.Up)
      {
        e.Handled = true;
        e.SuppressKeyPress = true;
        ScrollUp();
      }
      else if (e.Modifiers == Keys.Control && e.KeyCode == Keys.Down)
      {
        e.Handled = true;
        e.SuppressKeyPress = true;
        ScrollDown();
      }
      else if (e.Modifiers == Keys.Control && e.KeyCode == Keys.A)
      {
        e.Handled = true;
        e.SuppressKeyPress = true;
        SelectAll();
      }
      else if (e.Modifiers == 0 && e.KeyCode == Keys.Prior)
      {
        e.Handled = true;
        e.SuppressKeyPress = true;
        ScrollPageUp();
      }
      else if (e.Modifiers == 0 && e.KeyCode == Keys.Next)
      {
        e.Handled = true;
        e.SuppressKeyPress = true;
        ScrollPageDown();
      }
      else if (e.Modifiers == 0 && e.KeyCode == Keys.Home)
      {
        // Home and End move to column 0 or to the line end with no selection, and store that
        // column for vertical moves.
        e.Handled = true;
        e.SuppressKeyPress = true;
        InternalSelect(CaretLine, 0, -1, -1);
        preferredCaretChar = 0;
        SetCaretPos(false);
        EnsureVisible(CaretLine, CaretChar);
        Invalidate();
      }
      else if (e.Modifiers == 0 && e.KeyCode == Keys.End)
      {
        e.Handled = true;
        e.SuppressKeyPress = true;
        int ch = LineLength(CaretLine);
        InternalSelect(CaretLine, ch, -1, -1);
        preferredCaretChar = ch;
        SetCaretPos(false);
        EnsureVisible(CaretLine, CaretChar);
        Invalidate();
      }
      else if (e.Modifiers == 0 && e.KeyCode == Keys.Up)
      {
        // Up first collapses any selection (the branches choose which end to keep). Then, unless
        // the caret is on the first line, it moves one line up at preferredCaretChar, clamped to
        // that line's length.
        e.Handled = true;
        e.SuppressKeyPress = true;
        if (HasSelection())
        {
          if (selectionEndLine == CaretLine)
          {
            InternalSelect(CaretLine - 1, Math.Min(selectionEndChar, CaretChar), -1, -1);
          }
          else if (selectionEndLine < CaretLine)
          {
            InternalSelect(selectionEndLine - 1, selectionEndChar, -1, -1);
          }
          else
          {
            InternalSelect(CaretLine, CaretChar, -1, -1);
          }
          preferredCaretChar = CaretChar;
        }
        else
        {
          InternalSelect(CaretLine, CaretChar, -1, -1);
        }

        // Clamping to the target line's length keeps the column valid; preferredCaretChar itself
        // is unchanged, so a later move can return to the wider column.
        if (CaretLine > 0)
        {
          InternalSelect(CaretLine - 1, Math.Min(preferredCaretChar, LineLength(CaretLine - 1)), -1, -1);
        }
        EnsureVisible(CaretLine, CaretChar);
        SetCaretPos(false);
        Invalidate();
      }
      else if (e.Modifiers == 0 && e.KeyCode == Keys.Down)
      {
        // Down mirrors Up: it collapses any selection, then moves one line down at the remembered
        // column unless the caret is on the last line.
        e.Handled = true;
        e.SuppressKeyPress = true;
        if (HasSelection())
        {
          if (selectionEndLine == CaretLine)
          {
            InternalSelect(CaretLine, Math.Max(selectionEndChar, CaretChar), -1, -1);
          }
          else if (selectionEndLine > CaretLine)
          {
            InternalSelect(selectionEndLine, selectionEndChar, -1, -1);
          }
          else
          {
            InternalSelect(CaretLine, CaretChar, -1, -1);
          }
          preferredCaretChar = CaretChar;
        }
        else
        {
          InternalSelect(CaretLine, CaretChar, -1, -1);
        }

        if (CaretLine < lines.Count - 1)
        {
          InternalSelect(CaretLine + 1, Math.Min(preferredCaretChar, LineLength(CaretLine + 1)), -1, -1);
        }
        EnsureVisible(CaretLine, CaretChar);
        SetCaretPos(false);
        Invalidate();
      }
      else if (e.Modifiers == 0 && e.KeyCode == Keys.Right)
      {
        // Right collapses a selection to its later end. Otherwise it moves one column, wrapping to
        // the next line's start at a line end; on the last line it only clears the selection.
        e.Handled = true;
        e.SuppressKeyPress = true;
        if (HasSelection())
        {
          if (selectionEndLine == CaretLine)
          {
            InternalSelect(CaretLine, Math.Max(selectionEndChar, CaretChar), -1, -1);
          }
          else if (selectionEndLine > CaretLine)
          {
            InternalSelect(selectionEndLine, selectionEndChar, -1, -1);
          }
          else
          {
            InternalSelect(CaretLine, CaretChar, -1, -1);
          }
        }
        else if (CaretChar >= LineLength(CaretLine))
        {
          if (CaretLine < lines.Count - 1)
          {
            InternalSelect(CaretLine + 1, 0, -1, -1);
          }
          else
          {
            ClearSelection();
          }
        }
        else
        {
          InternalSelect(CaretLine, CaretChar + 1, -1, -1);
        }
        preferredCaretChar = CaretChar;
        EnsureVisible(CaretLine, CaretChar);
        SetCaretPos(false);
        Invalidate();
      }
      else if ((e.Modifiers == Keys.Control && e.KeyCode == Keys.Left) || (e.Modifiers == (Keys.Shift | Keys.Control) && e.KeyCode == Keys.Left))
      {
        // Ctrl+Left jumps to the previous word start. With Shift the anchor is left in place, so
        // the selection grows. Only plain Ctrl clears it first.
        if (e.Modifiers == Keys.Control)
        {
          ClearSelection();
        }
        // Runs only when the caret is not on the last line. This branch does not set Handled.
        if (CaretLine > -1 && CaretLine < lines.Count - 1 && lines.Count > 0)
        {
          var text = lines[CaretLine].Text;
          var length = LineLength(CaretLine);
          if (CaretChar < 0)
          {
            CaretChar = 0;
          }
          if (CaretChar > length)
          {
            CaretChar = length;
          }

          // At column 0 (or on an empty line), the caret moves to the end of the previous line.
          if (length == 0 || CaretChar == 0)
          {
            if(CaretLine > 0)
            {
              CaretLine--;
              CaretChar = LineLength(CaretLine);
            }
          }
          else
          {
            // Spaces directly left of the caret are skipped first. The scan then stops where
            // alphanumeric and other characters meet. Example: "foo bar" at column 7 goes to 4,
            // and from 4 to 0.
            var position = 0;
            var whiteSpaceMode = text[CaretChar - 1] == ' ';
            var isCharOrDigit = whiteSpaceMode || char.IsLetterOrDigit(text[CaretChar - 1]) || CaretChar == length;

            for (var i = CaretChar - 1; i > -1; i--)
            {
              var c = text[i];

              if (whiteSpaceMode && c == ' ')
              {
                continue;
              }

              if (whiteSpaceMode)
              {
                isCharOrDigit = char.IsLetterOrDigit(c);
                whiteSpaceMode = false;
              }

              // position is set to i + 1, the first character after the boundary, so the caret
              // lands at the word start.
              if ((c == ' ') || (!char.IsLetterOrDigit(c) && isCharOrDigit) || (char.IsLetterOrDigit(c) && !isCharOrDigit))
              {
                if (i == length - 1)
                {
                  position = i;
                  break;
                }
                
                if (c == ' ')
                {
                  position = i + 1;
                  break;
                }

                position = i + 1;
                break;
              }
            }
            CaretChar = position;
          }
          preferredCaretChar = CaretChar;
          EnsureVisible(CaretLine, CaretChar);
          SetCaretPos(true);
          Invalidate();
        }
      }
      else if ((e.Modifiers == Keys.Control && e.KeyCode == Keys.Right) || (e.Modifiers == (Keys.Shift | Keys.Control) && e.KeyCode == Keys.Right))
      {
        // Ctrl+Right jumps to the next word start. Shift keeps the anchor; plain Ctrl clears the
        // selection first. It also runs only when the caret is not on the last line.
        if (e.Modifiers == Keys.Control)
        {
          ClearSelection();
        }
        if (CaretLine > -1 && CaretLine < lines.Count - 1 && lines.Count > 0)
        {
          var text = lines[CaretLine].Text;
          var length = LineLength(CaretLine);
          if (CaretChar < 0)
          {
            CaretChar = 0;
          }
          if (CaretChar > length)
          {
            CaretChar = length;
          }

          // At the line end (or on an empty line), the caret moves to the next line's column 0.
          if (length == 0 || CaretChar == length)
          {
            if (CaretLine < lines.Count - 1)
            {
              CaretLine++;
              CaretChar = 0;
            }
          }
          else
          {
            // position defaults to the line length, so with no boundary found the caret goes to
            // the line end.
            var position = length;
            var whiteSpaceMode = text[CaretChar] == ' ' || char.IsLetterOrDigit(text[CaretChar]) || CaretChar == length;
            var ignoredWhiteSpaces = false;

            // Once a space has been passed, the next non-space ends the scan. Example: "foo bar"
            // from column 0 stops at 'b', column 4.
            for (var i = CaretChar; i < length; i++)
            {
              var c = text[i];

              if (c == ' ')
              {
                whiteSpaceMode = true;
                ignoredWhiteSpaces = true;
              }
              else if (ignoredWhiteSpaces || (!char.IsLetterOrDigit(c) && whiteSpaceMode) || (char.IsLetterOrDigit(c) && !whiteSpaceMode))
              {
                if (i == length - 1)
                {
                  position = i;
                  break;
                }
                
                if (c == ' ')
                {
                  position = i + 1;
                  break;
                }

                position = i;
                break;
              }
            }
            CaretChar = position;
          }
          preferredCaretChar = CaretChar;
          EnsureVisible(CaretLine, CaretChar);
          SetCaretPos(true);
          Invalidate();
        }
      }
      else if (e.Modifiers == 0 && e.KeyCode == Keys.Left)
      {
        // Left collapses a selection to its earlier end. Otherwise it moves one column, wrapping
        // to the end of the previous line from column 0.
        e.Handled = true;
        e.SuppressKeyPress = true;
        if (HasSelection())
        {
          if (selectionEndLine == CaretLine)
          {
            InternalSelect(caretLine, Math.Min(selectionEndChar, CaretChar), -1, -1);
          }
          else if (selectionEndLine < CaretLine)
          {
            InternalSelect(selectionEndLine, selectionEndChar, -1, -1);
          }
          else
          {
            InternalSelect(CaretLine, CaretChar, -1, -1);
          }
        }
        else if (CaretChar <= 0)
        {
          if (CaretLine > 0)
          {
            InternalSelect(CaretLine - 1, LineLength(CaretLine - 1), -1, -1);
          }
        }
        else
        {
          InternalSelect(CaretLine, CaretChar - 1, -1, -1);
        }
        preferredCaretChar = CaretChar;
        EnsureVisible(CaretLine, CaretChar);
        SetCaretPos(false);
        Invalidate();
      }
      else if (e.Modifiers == Keys.Shift && e.KeyCode == Keys.Home)
      {
        // Shift+Home moves the caret to column 0. The anchor is the previous caret, or the
        // existing anchor when a selection exists.
        e.Handled = true;
        e.SuppressKeyPress = true;
        if (!HasSelection())
        {
          InternalSelect(CaretLine, 0, CaretLine, CaretChar);
        }
        else
        {
          InternalSelect(CaretLine, 0, selectionEndLine, selectionEndChar);
        }

        EnsureVisible(CaretLine, CaretChar);
        SetCaretPos(false);
        Invalidate();
      }
      else if (e.Modifiers == Keys.Shift && e.KeyCode == Keys.End)
      {
        // Shift+End moves the caret to the line end with the same anchor rule.
        e.Handled = true;
        e.SuppressKeyPress = true;
        if (!HasSelection())
        {
          InternalSelect(CaretLine, LineLength(CaretLine), CaretLine, CaretChar);
        }
        else
        {
          InternalSelect(CaretLine, LineLength(CaretLine), selectionEndLine, selectionEndChar);
        }

        EnsureVisible(CaretLine, CaretChar);
        SetCaretPos(false);
        Invalidate();
      }
      else if (e.Modifiers == Keys.Shift && e.KeyCode == Keys.Up)
      {
        // Shift+Up creates an anchor at the caret if none exists, then moves the caret up a line,
        // clamped to that line's length. preferredCaretChar is not consulted here.
        e.Handled = true;
        e.SuppressKeyPress = true;
        if (!HasSelection())
        {
          InternalSelect(CaretLine, CaretChar, CaretLine, CaretChar);
        }

        if (CaretLine > 0)
        {
          InternalSelect(CaretLine - 1, Math.Min(CaretChar, LineLength(CaretLine - 1)), selectionEndLine, selectionEndChar);
        }

        EnsureVisible(CaretLine, CaretChar);
        SetCaretPos(false);
        Invalidate();
      }
      else if (e.Modifiers == Keys.Shift && e.KeyCode == Keys.Down)
      {
        // Shift+Down does the same downward. On the last line the caret goes to the line end
        // instead.
        e.Handled = true;
        e.SuppressKeyPress = true;
        if (!HasSelection())
        {
          InternalSelect(CaretLine, CaretChar, CaretLine, CaretChar);
        }

        if (CaretLine < lines.Count - 1)
        {
          InternalSelect(CaretLine + 1, Math.Min(CaretChar, LineLength(CaretLine + 1)), selectionEndLine, selectionEndChar);
        }
        else if (CaretLine == lines.Count - 1)
        {
          // Math.Max with the line length puts the caret at or past the line end; InternalSelect
          // caps it at LineLength + 1.
          InternalSelect(CaretLine, Math.Max(CaretChar, LineLength(CaretLine)), selectionEndLine, selectionEndChar);
        }

        EnsureVisible(CaretLine, CaretChar);
        SetCaretPos(false);
        Invalidate();
      }
      else if (e.Modifiers == Keys.Shift && e.KeyCode == Keys.Right)
      {
        // Shift+Right and Shift+Left keep the anchor and move the caret one column, wrapping
        // across line ends. The new column is remembered for vertical moves.
        e.Handled = true;
        e.SuppressKeyPress = true;
        if (!HasSelection())
        {
          InternalSelect(CaretLine, CaretChar, CaretLine, CaretChar);
        }

        if (CaretChar >= LineLength(CaretLine))
        {
          if (CaretLine < lines.Count - 1)
          {
            InternalSelect(CaretLine + 1, 0, selectionEndLine, selectionEndChar);
          }
        }
        else
        {
          InternalSelect(CaretLine, CaretChar + 1, selectionEndLine, selectionEndChar);
        }

        preferredCaretChar = CaretChar;

        EnsureVisible(CaretLine, CaretChar);
        SetCaretPos(false);
        Invalidate();
      }
      else if (e.Modifiers == Keys.Shift && e.KeyCode == Keys.Left)
      {
        e.Handled = true;
        e.SuppressKeyPress = true;
        if (!HasSelection())
        {
          InternalSelect(CaretLine, CaretChar, CaretLine, CaretChar);
        }

        if (CaretChar <= 0)
        {
          if (CaretLine > 0)
          {
            InternalSelect(CaretLine - 1, LineLength(CaretLine - 1), selectionEndLine, selectionEndChar);
          }
        }
        else
        {
          InternalSelect(CaretLine, CaretChar - 1, selectionEndLine, selectionEndChar);
        }

        preferredCaretChar = CaretChar;

        EnsureVisible(CaretLine, CaretChar);
        SetCaretPos(false);
        Invalidate();
      }
      else if (e.Modifiers == 0 && e.KeyCode == Keys.Delete)
      {
        // Delete removes the selection, or the character after the caret. At a line end it removes
        // the '\n' by selecting up to the next line's column 0, which joins the two lines.
        e.Handled = true;
        e.SuppressKeyPress = true;
        if (!HasSelection())
        {
          if (CaretChar < LineLength(CaretLine))
          {
            // remove next char
            InternalSelect(CaretLine, CaretChar, CaretLine, CaretChar + 1);
            SelectedText = string.Empty;
          }
          else if (CaretLine < lines.Count - 1)
          {
            InternalSelect(CaretLine, CaretChar, CaretLine + 1, 0);
            SelectedText = string.Empty;
          }
        }
        else
        {
          SelectedText = string.Empty;
        }
      }
      else if (e.Modifiers == 0 && e.KeyCode == Keys.Back)
      {
        // Backspace removes the selection, the character before the caret, or the previous line's
        // '\n' when the caret is at column 0. Each case selects the span first and clears it
        // through SelectedText, so it can be undone.
        e.Handled = true;
        e.SuppressKeyPress = true;
        if (!HasSelection())
        {
          // The anchor goes one column before the caret, so the selected span is that single
          // character.
          if (CaretChar - 1 > 0)
          {
            InternalSelect(CaretLine, CaretChar, CaretLine, CaretChar - 1);
            SelectedText = string.Empty;
          }
          else if (CaretChar == 0)
          {
            if (CaretLine > 0)
            {
              InternalSelect(CaretLine - 1, LineLength(CaretLine - 1), CaretLine, 0);
              SelectedText = string.Empty;
            }
          }
          else if (CaretChar == 1)
          {
            InternalSelect(CaretLine, 0, CaretLine, 1);
            SelectedText = string.Empty;
          }
          else
          {
            InternalSelect(CaretLine, 0, CaretLine, 1);
            SelectedText = string.Empty;
          }
        }
        else
        {
          SelectedText = string.Empty;
        }

        EnsureVisible(CaretLine, CaretChar);
        Invalidate();
      }
      else if (e.Modifiers == 0 && e.KeyCode == Keys.Return)
      {
        // Return without auto-indent inserts a bare line break. The caret is then at column 0 of
        // the new line, so CaretChar - 1 is -1 here and InternalSelect clamps it to 0.
        e.Handled = true;
        e.SuppressKeyPress = true;
        SelectedText = "\n";
        InternalSelect(CaretLine, CaretChar - 1, -1, -1);
        SetCaretPos(false);
        Invalidate();
      }
      else if ((e.Modifiers == Keys.Control) && (e.KeyCode == Keys.D1 || e.KeyCode == Keys.D2) && !Tools.IsAltGrPressed && Shortcuts.FindShortcut(e.KeyData) == Shortcuts.GlobalShortcutsEnum.None)
      {
        // handle these in MdiMain instead
        e.Handled = true;
        // Returning here lets base.OnKeyDown run with the key already marked handled, so the
        // control itself does nothing with it.
        e.SuppressKeyPress = true;
      }
      else if ((e.Modifiers == Keys.Control) && (e.KeyCode == Keys.J) && Shortcuts.FindShortcut(e.KeyData) == Shortcuts.GlobalShortcutsEnum.None)
      {
        // handle these in MdiMain instead
        e.Handled = true;
        e.SuppressKeyPress = true;
      }
      else if ((e.Modifiers == Keys.Control) && (e.KeyCode == Keys.L) && Shortcuts.FindShortcut(e.KeyData) == Shortcuts.GlobalShortcutsEnum.None)
      {
        // handle these in MdiMain instead
        e.Handled = true;
        e.SuppressKeyPress = true;
      }
      else if ((e.Modifiers == Keys.Control) && (e.KeyCode == Keys.R) && Shortcuts.FindShortcut(e.KeyData) == Shortcuts.GlobalShortcutsEnum.None)
      {
        // handle these in MdiMain instead
        e.Handled = true;
        e.SuppressKeyPress = true;
      }
      else if ((e.Modifiers == Keys.Control) && (e.KeyCode == Keys.T) && Shortcuts.FindShortcut(e.KeyData) == Shortcuts.GlobalShortcutsEnum.None)
      {
        // handle these in MdiMain instead
        e.Handled = true;
        e.SuppressKeyPress = true;
      }
      else if ((e.Modifiers == Keys.Control) && (e.KeyCode == Keys.OemOpenBrackets) && Shortcuts.FindShortcut(e.KeyData) == Shortcuts.GlobalShortcutsEnum.None)
      {
        // handle these in MdiMain instead
        e.Handled = true;
        e.SuppressKeyPress = true;
      }
      else if ((e.Modifiers == Keys.Control) && (e.KeyCode == Keys.OemCloseBrackets) && Shortcuts.FindShortcut(e.KeyData) == Shortcuts.GlobalShortcutsEnum.None)
      {
        // handle these in MdiMain instead
        e.Handled = true;
        e.SuppressKeyPress = true;
      }
      else if ((e.Control) && (e.Shift) && !e.Alt && (e.KeyCode == Keys.T) && Shortcuts.FindShortcut(e.KeyData) == Shortcuts.GlobalShortcutsEnum.None)
      {
        // handle these in MdiMain instead
        e.Handled = true;
        e.SuppressKeyPress = true;
      }
      else if ((e.Control) && (e.Shift) && !e.Alt && (e.KeyCode == Keys.L) && Shortcuts.FindShortcut(e.KeyData) == Shortcuts.GlobalShortcutsEnum.None)
      {
        // handle these in MdiMain instead
        e.Handled = true;
        e.SuppressKeyPress = true;
      }
      else if ((e.Control) && (e.Shift) && !e.Alt && (e.KeyCode == Keys.N) && Shortcuts.FindShortcut(e.KeyData) == Shortcuts.GlobalShortcutsEnum.None)
      {
        // handle these in MdiMain instead
        e.Handled = true;
        e.SuppressKeyPress = true;
      }
      else if (e.Modifiers == Keys.Control && e.KeyCode == Keys.Oemplus && Shortcuts.FindShortcut(e.KeyData) == Shortcuts.GlobalShortcutsEnum.None)
      {
        // handle these in MdiMain instead
        e.Handled = true;
        e.SuppressKeyPress = true;
      }
      else if ((e.Control) && (e.Shift) && !e.Alt && (e.KeyCode == Keys.Oemplus) && Shortcuts.FindShortcut(e.KeyData) == Shortcuts.GlobalShortcutsEnum.None)
      {
        // handle these in MdiMain instead
        e.Handled = true;
        e.SuppressKeyPress = true;
      }

      // This chain is checked after the first one, even when that one already handled the key.
      // Zoom keys still act when the first chain passed them through.
      if (!e.Alt && ((e.Control && e.KeyCode == Keys.Oemplus) || (e.Control && e.KeyCode == Keys.Add)))
      {
        e.Handled = true;
        e.SuppressKeyPress = true;
        // The size is read without the zoom (fontSize - zoom), so CreateFont adds the new zoom to
        // the base size. Example: base 9 with zoom 0 becomes 10 after Ctrl+plus.
        int size = MessageFontSize;
        zoom++;
        CreateFont(MessageFont, size, fontStyle);
      }
      else if (!e.Alt && ((e.Control && e.KeyCode == Keys.OemMinus) || (e.Control && e.KeyCode == Keys.Subtract)))
      {
        e.Handled = true;
        e.SuppressKeyPress = true;
        int size = MessageFontSize;
        zoom--;
        CreateFont(MessageFont, size, fontStyle);
      }
      else if (e.Modifiers == Keys.Control && (e.KeyCode == Keys.D0 || e.KeyCode == Keys.NumPad0))
      {
        e.Handled = true;
        e.SuppressKeyPress = true;
        int size = MessageFontSize;
        zoom = 0;
        CreateFont(MessageFont, size, fontStyle);
      }
      else if (e.Modifiers == Keys.Alt && e.KeyCode == Keys.X)
      {
        // Alt+X selects the run of digits directly left of the caret. Example: "abc123" with the
        // caret at 6 selects "123". It does nothing on the last line or when no digit precedes the
        // caret.
        e.Handled = true;
        e.SuppressKeyPress = true;
        if (CaretLine > -1 && CaretLine < lines.Count - 1 && lines.Count > 0)
        {
          var text = lines[CaretLine].Text;
          var length = LineLength(CaretLine);
          var character = CaretChar;
          if (character < 0)
          {
            character = 0;
          }
          if (character > length)
          {
            character = length;
          }

          if (length != 0 && character != 0)
          {
            var position = character;
            for (var i = character - 1; i > -1; i--)
            {
              if (!char.IsNumber(text[i]))
              {
                break;
              }
              position = i;
            }

            if (position != character)
            {
              Select(position, character - position);
            }
          }
        }
      }
      else if (Options.WindowOptions.AutoCompleteTags && SelectionLength > 0)
      {
        // With wrapping enabled and text selected, typing a quote or bracket-like character wraps
        // the selection in the matching pair. Example: selecting "abc" and typing '(' gives
        // "(abc)".
        var startChar = string.Empty;
        var endChar = string.Empty;

        // The key is translated to a character with the Shift and AltGr state (Ctrl together with
        // Alt), so layout-dependent characters map to their pairs.
        switch (Strings.GetCharsFromKeys(e.KeyValue, e.Shift, e.Control && e.Alt))
        {
          case '\"':
            startChar = "\"";
            endChar = "\"";
            break;
          case '\'':
            startChar = "'";
            endChar = "'";
            break;
          case '(':
            startChar = "(";
            endChar = ")";
            break;
          case '<':
            startChar = "<";
            endChar = ">";
            break;
          case '[':
            startChar = "[";
            endChar = "]";
            break;
          case '{':
            startChar = "{";
            endChar = "}";
            break;
          case '*':
            startChar = "*";
            endChar = "*";
            break;
          case '`':
            startChar = "`";
            endChar = "`";
            break;
          case '~':
            startChar = "~";
            endChar = "~";
            break;
          case '_':
            startChar = "_";
            endChar = "_";
            break;
          case '-':
            startChar = "-";
            endChar = "-";
            break;
        }

        if (!string.IsNullOrEmpty(startChar))
        {
          e.Handled = true;
          e.SuppressKeyPress = true;
          // The whole wrap is one SelectedText assignment, so a single undo reverts it.
          SelectedText = startChar + SelectedText + endChar;
        }
      }
      // The base handler runs for every key, handled or not, so subscribers still see KeyDown.
      base.OnKeyDown(e);
    }

    /// <summary>
    /// Inserts typed printable characters through SelectedText, so typing replaces the selection
    /// and can be undone.
    /// </summary>
    protected override void OnKeyPress(KeyPressEventArgs e)
    {
      // Keys already handled, line breaks and all control characters go to the base handler
      // without being inserted; Return and Backspace are handled in OnKeyDown.
      if (e.Handled || e.KeyChar == 0 || e.KeyChar == 19 || e.KeyChar == 27 || e.KeyChar == '\n' || e.KeyChar == '\r' ||
          char.IsControl(e.KeyChar))
      {
        base.OnKeyPress(e);
        return;
      }

      // Handled is set before base.OnKeyPress runs, so subscribers see the key as already
      // consumed.
      e.Handled = true;
      base.OnKeyPress(e);
      SelectedText = e.KeyChar.ToString();
    }

    /// <summary>
    /// Takes focus on a mouse activation. On WM_SETCURSOR it shows the system hand cursor while the
    /// control's Cursor is the hand; all other messages go to the default handler.
    /// </summary>
    protected override void WndProc(ref Message m)
    {
      // If the control receives a MouseActivate message and it's not focused, focus it.
      if (m.Msg == NativeMethods.WM_MOUSEACTIVATE && CanFocus && !Focused)
      {
        Focus();
      }

      // Setting the cursor directly and returning 0 replaces the default WM_SETCURSOR processing
      // for the hand case.
      if (m.Msg == NativeMethods.WM_SETCURSOR)
      {
        if (Cursor == Cursors.Hand)
        {
          NativeMethods.SetCursor(NativeMethods.LoadCursor(0, IdcHand));
          m.Result = IntPtr.Zero;
        }
        else
        {
          base.WndProc(ref m);
        }
      }
      else
      {
        base.WndProc(ref m);
      }
    }

    /// <summary>
    /// Any word starting with "/timer" counts, so "/timer1" matches. Other words need an exact key
    /// in Commands, which is why ParseLine lowercases before calling.
    /// </summary>
    private static bool IsKeyword(string word)
    {
      return word.StartsWith("/timer", StringComparison.OrdinalIgnoreCase) || Commands.ContainsKey(word);
    }

    /// <summary>
    /// j is the index of a space. Parser.Operator reports a stop index for an operator word that
    /// starts after it. If a space follows the word, the space is buffered and the operator
    /// painted; j moves so the main loop resumes at the space after it.
    /// </summary>
    private bool PaintOperator(string text, ref int j, ref StringBuilder stringBuilder, IntPtr hdc, LineStruct lineStruct, ref Rectangle point)
    {
      // A negative stop index means no operator was recognised, and the space is left for normal
      // buffering.
      var stopChar = Parser.Operator(text, j + 1, true);
      if (stopChar > -1)
      {
        if (stopChar < text.Length && text[stopChar] == ' ')
        {
          stringBuilder.Append(' ');
          ClearPaintBuffer(ref stringBuilder, hdc, lineStruct, ref point);
          string word = text.Substring(j + 1, stopChar - j - 1);
          int size = PaintMeasureString(hdc, word, point.X, point.Y, fontStyle, BackColor, ColorOptions.GetColor(ColorOptions.Keywords.Operators), lineStruct.MissingGlyphs, false);
          point.X += size;
          j = stopChar - 1;
          return true;
        }
        // An operator directly followed by ')' is coloured only if it is one of the listed is*
        // tests or their '!' negations, as in "(%x isnum)".
        if (stopChar < text.Length && text[stopChar] == ')')
        {
          string word = text.Substring(j + 1, stopChar - j - 1);
          if (Strings.Compare(word, "isnum", true) || Strings.Compare(word, "isalnum", true)
            || Strings.Compare(word, "isalpha", true) || Strings.Compare(word, "islower", true)
            || Strings.Compare(word, "isupper", true) || Strings.Compare(word, "isletter", true)
            || Strings.Compare(word, "ischan", true) || Strings.Compare(word, "isaop", true)
            || Strings.Compare(word, "isavoice", true) || Strings.Compare(word, "isprotect", true)
            || Strings.Compare(word, "isignore", true) || Strings.Compare(word, "isnotify", true)
            || Strings.Compare(word, "isurl", true) || Strings.Compare(word, "!isnum", true)
            || Strings.Compare(word, "!isalnum", true) || Strings.Compare(word, "!isalpha", true)
            || Strings.Compare(word, "!islower", true) || Strings.Compare(word, "!isupper", true)
            || Strings.Compare(word, "!isletter", true) || Strings.Compare(word, "!ischan", true)
            || Strings.Compare(word, "!isaop", true) || Strings.Compare(word, "!isavoice", true)
            || Strings.Compare(word, "!isprotect", true) || Strings.Compare(word, "!isignore", true)
            || Strings.Compare(word, "!isnotify", true) || Strings.Compare(word, "!isurl", true))
          {
            stringBuilder.Append(' ');
            ClearPaintBuffer(ref stringBuilder, hdc, lineStruct, ref point);
            int size = PaintMeasureString(hdc, word, point.X, point.Y, fontStyle, BackColor, ColorOptions.GetColor(ColorOptions.Keywords.Operators), lineStruct.MissingGlyphs, false);
            point.X += size;
            j = stopChar - 1;
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Draws from j to the next " | " separator, or to the line end, in the group colour. It
    /// returns false when it stopped at a separator, leaving j on the space before the '|' so
    /// ParseLine's '|' case handles it next.
    /// </summary>
    private bool PaintGroup(string text, ref int j, ref StringBuilder stringBuilder, IntPtr hdc, LineStruct lineStruct, ref Rectangle point)
    {
      ClearPaintBuffer(ref stringBuilder, hdc, lineStruct, ref point);
      var position = j;
      while (position < text.Length && text[position] != '|')
      {
        position++;
      }

      string word;
      var firstCharacter = true;
      // The '|' must have a space on each side to count as a separator; otherwise the rest of the
      // line belongs to the group.
      if (position < text.Length && text[position] == '|' && text[position - 1] == ' ' && position + 1 < text.Length && text[position + 1] == ' ')
      {
        word = text.Substring(j, position - j);
        firstCharacter = false;
        j = position - 1;
      }
      else
      {
        word = text.Substring(j, text.Length - j);
      }
      int size = PaintMeasureString(hdc, word, point.X, point.Y, fontStyle, BackColor, ColorOptions.GetColor(ColorOptions.Keywords.Group), lineStruct.MissingGlyphs, false);
      point.X += size;
      return firstCharacter;
    }

    /// <summary>
    /// Same scanning as PaintGroup, but in the label colour.
    /// </summary>
    internal bool PaintGotoLabel(string text, ref int j, ref StringBuilder stringBuilder, IntPtr hdc, LineStruct lineStruct, ref Rectangle point)
    {
      ClearPaintBuffer(ref stringBuilder, hdc, lineStruct, ref point);
      var position = j;
      while (position < text.Length && text[position] != '|')
      {
        position++;
      }

      string word;
      var firstCharacter = true;
      if (position < text.Length && text[position] == '|' && text[position - 1] == ' ' && position + 1 < text.Length && text[position + 1] == ' ')
      {
        word = text.Substring(j, position - j);
        firstCharacter = false;
        j = position - 1;
      }
      else
      {
        word = text.Substring(j, text.Length - j);
      }
      int size = PaintMeasureString(hdc, word, point.X, point.Y, fontStyle, BackColor, ColorOptions.GetColor(ColorOptions.Keywords.Label), lineStruct.MissingGlyphs, false);
      point.X += size;
      return firstCharacter;
    }

    /// <summary>
    /// At a statement's first word the comment runs to the line end. Otherwise it stops at a " | "
    /// separator and returns false, so the statement after the separator is still parsed.
    /// </summary>
    private bool PaintSingleComment(string text, ref int j, ref StringBuilder stringBuilder, IntPtr hdc, LineStruct lineStruct, ref Rectangle point, bool firstCharacter)
    {
      ClearPaintBuffer(ref stringBuilder, hdc, lineStruct, ref point);
      var firstWord = true;
      string word;
      // The firstCharacter parameter receives the caller's firstWord flag.
      if (!firstCharacter)
      {
        var position = j;
        while (position < text.Length && text[position] != '|')
        {
          position++;
        }
        if (position < text.Length && text[position] == '|' && text[position - 1] == ' ' && position + 1 < text.Length && text[position + 1] == ' ')
        {
          word = text.Substring(j, position - j);
          firstWord = false;
          j = position - 1;
        }
        else
        {
          word = text.Substring(j, text.Length - j);
        }
      }
      else
      {
        word = text.Substring(j, text.Length - j);
      }
      int size = PaintMeasureString(hdc, word, point.X, point.Y, fontStyle, BackColor, ColorOptions.GetColor(ColorOptions.Keywords.Comments.SingleLine), lineStruct.MissingGlyphs, false);
      point.X += size;
      return firstWord;
    }

    private bool PaintMultiComment(string text, ref int j, ref StringBuilder stringBuilder, IntPtr hdc, LineStruct lineStruct, ref Rectangle point)
    {
      ClearPaintBuffer(ref stringBuilder, hdc, lineStruct, ref point);
      bool firstWord = true;
      string word;

      int i = j;
      bool sawClosingComment = false;
      for (; i < text.Length; i++)
      {
        // Only a '|' with a space on each side counts as a separator.
        if (text[i] == '|' && i > 0 && text[i - 1] == ' ' && i + 1 < text.Length && text[i + 1] == ' ')
        {
          if (sawClosingComment)
          {
            firstWord = false;
            i--;
            break;
          }
          else
          {
            while (i < text.Length && text[i] != ' ')
            {
              i++;
            }

            if (i < text.Length && text[i] == ' ')
            {
              i++;
            }

            if (Strings.SafeSubstring(text, i, 3) == "*/ ")
            {
              sawClosingComment = true;
              i += 2;
            }
          }
        }
      }

      // SafeSubstring avoids an exception when i has moved past the text, for example when the
      // loop ended at the line end.
      word = Strings.SafeSubstring(text, j, i - j);

      if (i < text.Length)
      {
        j = i - 1;
      }

      var size = PaintMeasureString(hdc, word, point.X, point.Y, fontStyle, BackColor, ColorOptions.GetColor(ColorOptions.Keywords.Comments.SingleLine), lineStruct.MissingGlyphs, false);
      point.X += size;
      return firstWord;
    }

    /// <summary>
    /// The bracket helpers all flush the plain-text buffer first, so text before the bracket is
    /// drawn to its left. Each then draws one character in its colour and advances x by its width.
    /// </summary>
    private void PaintCurlyBracketStart(ref StringBuilder stringBuilder, IntPtr hdc, LineStruct lineStruct, ref Rectangle point)
    {
      ClearPaintBuffer(ref stringBuilder, hdc, lineStruct, ref point);
      int size = PaintMeasureString(hdc, "{", point.X, point.Y, fontStyle, BackColor, ColorOptions.GetColor(ColorOptions.Keywords.CurlyBrackets), lineStruct.MissingGlyphs, false);
      point.X += size;
    }

    private void PaintCurlyBracketEnd(ref StringBuilder stringBuilder, IntPtr hdc, LineStruct lineStruct, ref Rectangle point)
    {
      ClearPaintBuffer(ref stringBuilder, hdc, lineStruct, ref point);
      int size = PaintMeasureString(hdc, "}", point.X, point.Y, fontStyle, BackColor, ColorOptions.GetColor(ColorOptions.Keywords.CurlyBrackets), lineStruct.MissingGlyphs, false);
      point.X += size;
    }

    private void PaintSquareBracketStart(ref StringBuilder stringBuilder, IntPtr hdc, LineStruct lineStruct, ref Rectangle point)
    {
      ClearPaintBuffer(ref stringBuilder, hdc, lineStruct, ref point);
      int size = PaintMeasureString(hdc, "[", point.X, point.Y, fontStyle, BackColor, ColorOptions.GetColor(ColorOptions.Keywords.SquareBrackets), lineStruct.MissingGlyphs, false);
      point.X += size;
    }

    private void PaintSquareBracketEnd(ref StringBuilder stringBuilder, IntPtr hdc, LineStruct lineStruct, ref Rectangle point)
    {
      ClearPaintBuffer(ref stringBuilder, hdc, lineStruct, ref point);
      int size = PaintMeasureString(hdc, "]", point.X, point.Y, fontStyle, BackColor, ColorOptions.GetColor(ColorOptions.Keywords.SquareBrackets), lineStruct.MissingGlyphs, false);
      point.X += size;
    }

    /// <summary>
    /// Parentheses use their own colour key; the nesting count is kept by ParseLine, not here.
    /// </summary>
    private void PaintParentheseStart(ref StringBuilder stringBuilder, IntPtr hdc, LineStruct lineStruct, ref Rectangle point)
    {
      ClearPaintBuffer(ref stringBuilder, hdc, lineStruct, ref point);
      int size = PaintMeasureString(hdc, "(", point.X, point.Y, fontStyle, BackColor, ColorOptions.GetColor(ColorOptions.Keywords.Parenthesis), lineStruct.MissingGlyphs, false);
      point.X += size;
    }

    private void PaintParentheseEnd(ref StringBuilder stringBuilder, IntPtr hdc, LineStruct lineStruct, ref Rectangle point)
    {
      ClearPaintBuffer(ref stringBuilder, hdc, lineStruct, ref point);
      int size = PaintMeasureString(hdc, ")", point.X, point.Y, fontStyle, BackColor, ColorOptions.GetColor(ColorOptions.Keywords.Parenthesis), lineStruct.MissingGlyphs, false);
      point.X += size;
    }

    /// <summary>
    /// Takes the token from j up to the first space, comma, parenthesis or colon. Example: in
    /// "%x,1" the variable is "%x".
    /// </summary>
    private void PaintVariable(string text, ref int j, ref StringBuilder stringBuilder, IntPtr hdc, LineStruct lineStruct, ref Rectangle point)
    {
      var originalj = j;
      j++;
      while (j < text.Length)
      {
        if (text[j] == ' ' || text[j] == ',' || text[j] == ')' || text[j] == '(' || text[j] == ':')
        {
          break;
        }
        j++;
      }

      ClearPaintBuffer(ref stringBuilder, hdc, lineStruct, ref point);
      int size = PaintMeasureString(hdc, text.Substring(originalj, j - originalj), point.X, point.Y, fontStyle, BackColor, ColorOptions.GetColor(ColorOptions.Keywords.Variable), lineStruct.MissingGlyphs, false);
      point.X += size;

      // j ends on the token's last character because ParseLine's loop increments it next.
      j--;
    }

    /// <summary>
    /// Same token rule as PaintVariable, in the identifier colour.
    /// </summary>
    private bool PaintIdentifier(string text, ref int j, ref StringBuilder stringBuilder, IntPtr hdc, LineStruct lineStruct, ref Rectangle point)
    {
      var originalj = j;
      j++;
      while (j < text.Length)
      {
        if (text[j] == ' ' || text[j] == ',' || text[j] == ')' || text[j] == '(' || text[j] == ':')
        {
          break;
        }
        j++;
      }

      ClearPaintBuffer(ref stringBuilder, hdc, lineStruct, ref point);
      var word = text.Substring(originalj, j - originalj);
      int size = PaintMeasureString(hdc, word, point.X, point.Y, fontStyle, BackColor, ColorOptions.GetColor(ColorOptions.Keywords.Identifier), lineStruct.MissingGlyphs, false);
      point.X += size;

      j--;
      // Only $iif reports true; ParseLine then colours operators on the rest of the line.
      return Strings.Compare(word, "$iif", true);
    }

    /// <summary>
    /// The token starts at the '.' and uses the same stop characters.
    /// </summary>
    private void PaintProperty(string text, ref int j, ref StringBuilder stringBuilder, IntPtr hdc, LineStruct lineStruct, ref Rectangle point)
    {
      var originalj = j;
      j++;
      while (j < text.Length)
      {
        if (text[j] == ' ' || text[j] == ',' || text[j] == ')' || text[j] == '(' || text[j] == ':')
        {
          break;
        }
        j++;
      }

      ClearPaintBuffer(ref stringBuilder, hdc, lineStruct, ref point);
      int size = PaintMeasureString(hdc, text.Substring(originalj, j - originalj), point.X, point.Y, fontStyle, BackColor, ColorOptions.GetColor(ColorOptions.Keywords.Property), lineStruct.MissingGlyphs, false);
      point.X += size;

      j--;
    }

    /// <summary>
    /// Draws any buffered plain text in ForeColor and advances x by its width. Helpers must call
    /// this before drawing their own token, or the on-screen order would differ from the text.
    /// </summary>
    private void ClearPaintBuffer(ref StringBuilder stringBuilder, IntPtr hdc, LineStruct lineStruct, ref Rectangle point)
    {
      if (stringBuilder.Length <= 0)
      {
        return;
      }

      int size = PaintMeasureString(hdc, stringBuilder.ToString(), point.X, point.Y, fontStyle, BackColor, ForeColor, lineStruct.MissingGlyphs, false);
      stringBuilder.Length = 0;

      // update bounding box
      point.X += size;
    }

    /// <summary>
    /// Rebuilds the menu on every opening, so the enabled states match the current undo, redo and
    /// selection state.
    /// </summary>
    private void ContextMenuStripOnOpening(object sender, CancelEventArgs e)
    {
      e.Cancel = false;

      // Old items are removed, and the items built below are added in one AddRange at the end.
      ContextMenuStrip.Items.Clear();

      var items = new List<ToolStripItem>();

      var menuitem = new CustomMenuItem();
      menuitem.Text = Language.Undo;
      menuitem.ShortcutKeyDisplayString = Resources.Ctrl_Z;
      menuitem.Enabled = CanUndo;
      menuitem.Click += delegate { Undo(); };
      items.Add(menuitem);

      menuitem = new CustomMenuItem();
      menuitem.Text = Language.Redo;
      menuitem.ShortcutKeyDisplayString = Resources.Ctrl_Y;
      menuitem.Enabled = CanRedo;
      menuitem.Click += delegate { Redo(); };
      items.Add(menuitem);

      items.Add(new ToolStripSeparator());

      menuitem = new CustomMenuItem();
      menuitem.Text = Language.Cut;
      menuitem.ShortcutKeyDisplayString = Resources.Ctrl_X;
      menuitem.Enabled = SelectionLength > 0;
      menuitem.Click += delegate { Cut(); };
      items.Add(menuitem);

      menuitem = new CustomMenuItem();
      menuitem.Text = Language.Copy;
      menuitem.ShortcutKeyDisplayString = Resources.Ctrl_C;
      menuitem.Enabled = SelectionLength > 0;
      menuitem.Click += delegate
                            {
                              if (SelectionLength > 0)
                              {
                                // This menu copy turns every line break form into
                                // Environment.NewLine, whereas Copy() converts only '\n' to CRLF.
                                ClipBoard.Copy(SelectedText.Replace("\r\n", Environment.NewLine)
                                                    .Replace("\r", Environment.NewLine)
                                                    .Replace("\n", Environment.NewLine), false);
                              }
                            };
      items.Add(menuitem);

      menuitem = new CustomMenuItem();
      menuitem.Text = Language.Paste;
      menuitem.ShortcutKeyDisplayString = Resources.Ctrl_V;
      menuitem.Click += delegate { Paste(); };
      items.Add(menuitem);

      menuitem = new CustomMenuItem();
      menuitem.Text = Language.Delete;
      menuitem.ShortcutKeyDisplayString = Resources.Del;
      menuitem.Enabled = SelectionLength > 0;
      menuitem.Click += delegate { SelectedText = string.Empty; };
      items.Add(menuitem);

      items.Add(new ToolStripSeparator());

      menuitem = new CustomMenuItem();
      menuitem.Text = Language.SelectAll;
      menuitem.ShortcutKeyDisplayString = Resources.Ctrl_A;
      menuitem.Enabled = TextLength > 0;
      menuitem.Click += delegate { SelectAll(); };
      items.Add(menuitem);

      // The bracket check item appears only when the hosting form is an EditForm with UseBrackets
      // turned on.
      var form = FindForm();
      if (form != null)
      {
        var editForm = form as EditForm;
        if (editForm != null && editForm.UseBrackets)
        {
          items.Add(new ToolStripSeparator());

          menuitem = new CustomMenuItem();
          menuitem.Text = Language.CheckBrackets;
          menuitem.ShortcutKeyDisplayString = Resources.Ctrl_H;
          menuitem.Enabled = TextLength > 0;
          menuitem.Click += delegate { editForm.CheckBrackets(); };
          items.Add(menuitem);
        }
      }

      ContextMenuStrip.Items.AddRange(items.ToArray());
    }

    /// <summary>
    /// Puts the caret at the end of the last line and the anchor at (0,0), so after Select All the
    /// caret is at the document end.
    /// </summary>
    internal void SelectAll()
    {
      if (lines.Count <= 0)
      {
        return;
      }

      // On an empty document nothing is selected, because the check above returns first.
      InternalSelect(lines.Count - 1, LineLength(lines.Count - 1), 0, 0);
      SetCaretPos(false);
      Invalidate();
    }

    /// <summary>
    /// Pushes an edit onto the undo stack. Any new edit empties the redo stack, because redoing
    /// after a different change would apply it out of order.
    /// </summary>
    private void SaveUndo(UndoItem undoItem)
    {
      // Only the first item pushed while both stacks are empty gets Mark set.
      if (undoList.Count == 0 && redoList.Count == 0)
      {
        undoItem.Mark = true;
      }

      undoList.Push(undoItem);
      if (redoList.Count > 0)
      {
        redoList.Clear();
      }
    }

    /// <summary>
    /// True only with lines present, both anchor fields set, and the anchor at a different position
    /// from the caret.
    /// </summary>
    internal bool HasSelection()
    {
      return lines.Count > 0 && selectionEndLine > -1 && selectionEndChar > -1 && (CaretLine != selectionEndLine || CaretChar != selectionEndChar);
    }

    /// <summary>
    /// The control-level cursor becomes an arrow while the pointer is over a scrollbar; OnMouseMove
    /// sets the I-beam back over the text.
    /// </summary>
    private void ScrollBarOnMouseMove(object sender, MouseEventArgs e)
    {
      if (Cursor != Cursors.Arrow)
      {
        Cursor = Cursors.Arrow;
      }
    }

    /// <summary>
    /// Visible length of a line, without its '\n'. Out-of-range lines return 0, as does a line that
    /// is just "\n".
    /// </summary>
    private int LineLength(int line)
    {
      if (line < 0 || line > lines.Count - 1)
      {
        return 0;
      }

      return lines[line].Text.Length - 1;
    }

    /// <summary>
    /// Redraws the selected runs of visible lines in highlight colours over the painted text. The
    /// ends are ordered the same way as in SelectedText, and rows advance by reallineheight.
    /// </summary>
    private void PaintSelection(IntPtr hdc)
    {
      var startLine = Math.Min(CaretLine, selectionEndLine);
      var endLine = Math.Max(CaretLine, selectionEndLine);

      // The start column comes from the end on the earlier line and the end column from the later
      // one. On a single line they are the min and max of the two columns.
      var startChar = selectionEndLine <= CaretLine ? selectionEndChar : CaretChar;
      var endChar = selectionEndLine >= CaretLine ? selectionEndChar : CaretChar;
      if (startLine == endLine)
      {
        startChar = Math.Min(CaretChar, selectionEndChar);
        endChar = Math.Max(CaretChar, selectionEndChar);
      }
      if (endChar < 0) selectionEndLine--;

      if (startLine == endLine && startChar == endChar)
      {
        return;
      }

      // A negative start is treated as column 0.
      if (startChar < 0)
      {
        startChar = 0;
      }

      int height = 0;
      // Only visible rows are visited, and the loop stops after the last selected line.
      var lineStartIndex = vscrollBar.Value - 1;
      var lineEndIndex = vscrollBar.Value - 1 + shownLines + 1;

      for (var i = lineStartIndex; i < lineEndIndex; i++)
      {
        if (i > endLine)
        {
          break;
        }

        if (i > -1 && i < lines.Count)
        {
          // Visible lines above the selection only advance the row position.
          if (i < startLine)
          {
            height += reallineheight;
          }
          else
          {
            var pt = BorderLeft + LeftPos;
            var line = lines[i];
            var text = line.Text;

            // Middle lines are fully highlighted, including their '\n' character.
            if (i > startLine && i < endLine && i != startLine && i != endLine)
            {
              PaintMeasureString(hdc, text, pt, height, fontStyle, ThemeColors.Highlight, ThemeColors.HighlightText, line.MissingGlyphs, true);
            }
            else if (i == startLine)
            {
              int j;
              // The empty loop only sets j to the smaller of the start column and the text length.
              for (j = 0; j < text.Length && j < startChar; j++)
              {
              }

              if (j > 0)
              {
                // x advances by the width of the unselected prefix, so the highlight starts at the
                // start column.
                pt += MeasureString(text.Substring(0, j), hdc, messageWidth, out int _, fontStyle, line.MissingGlyphs).Width;
              }

              if (j < text.Length)
              {
                if (startLine == endLine)
                {
                  // point at the same line, partial highlight
                  var startPoint = j;
                  for (; j < text.Length && j < endChar; j++)
                  {
                  }

                  PaintMeasureString(hdc, text.Substring(startPoint, j - startPoint), pt, height, fontStyle, ThemeColors.Highlight, ThemeColors.HighlightText, line.MissingGlyphs, false);
                }
                else
                {
                  PaintMeasureString(hdc, text.Substring(j, text.Length - j), pt, height, fontStyle, ThemeColors.Highlight, ThemeColors.HighlightText, line.MissingGlyphs, true);
                }
              }
            }
            else
            {
              // On the last selected line the highlight runs from column 0 to the end column, with
              // j again clamped to the text length.
              int j = 0;
              for (; j < text.Length && j < endChar; j++)
              {
              }

              // end point
              PaintMeasureString(hdc, text.Substring(0, j), pt, height, fontStyle, ThemeColors.Highlight, ThemeColors.HighlightText, line.MissingGlyphs, text.Length == j);
            }

            // The gutter cell of each selected visible line is redrawn the same way OnPaint draws
            // it, with the HDC released around the GDI+ calls.
            if (showLineNumbers)
            {
              var size = MeasureString((i + 1).ToString(), hdc, LineColumnWidth, out int _, fontStyle, false);
              
              bufferedGraphics.Graphics.ReleaseHdc(hdc);
              using (var brush = new SolidBrush(i == CaretLine ? ColorOptions.GetColor(ColorOptions.LineNumbers.CurrentLineNumberBackground) : ColorOptions.GetColor(ColorOptions.LineNumbers.Background)))
              {
                bufferedGraphics.Graphics.FillRectangle(brush, 0, height, LineColumnWidth - 1, LineHeight);
              }
              using (Brush brush = new SolidBrush(ColorOptions.GetColor(ColorOptions.LineNumbers.Border)))
              using (var pen = new Pen(brush))
              {
                bufferedGraphics.Graphics.DrawLine(pen, LineColumnWidth - 1, height, LineColumnWidth - 1, LineHeight);
              }
              hdc = bufferedGraphics.Graphics.GetHdc();
              if (i == CaretLine)
              {
                PaintString(hdc, (i + 1).ToString(), LineColumnWidth - 5 - 1, LineColumnWidth - size.Width - 5 - 1, height, fontStyle, ColorOptions.GetColor(ColorOptions.LineNumbers.CurrentLineNumberBackground), ColorOptions.GetColor(ColorOptions.LineNumbers.CurrentLineNumberText), false);
              }
              else
              {
                PaintString(hdc, (i + 1).ToString(), LineColumnWidth - 5 - 1, LineColumnWidth - size.Width - 5 - 1, height, fontStyle, ColorOptions.GetColor(ColorOptions.LineNumbers.Background), ColorOptions.GetColor(ColorOptions.LineNumbers.Text), false);
              }
            }

            // The row position advances by reallineheight, matching the caret and hit-testing, not
            // lineHeight.
            height += reallineheight;
          }
        }
      }
    }

    /// <summary>
    /// Shared by both scrollbars. Scrolling moves the caret on screen, so it is repositioned and
    /// OnSelectionChanged is raised.
    /// </summary>
    private void VscrollBarVscroll(object sender, EventArgs e)
    {
      SetCaretPos(true);
      Invalidate();
    }

    /// <summary>
    /// Scrolls just enough to show a line and column. A line above the view becomes the top line; a
    /// line below becomes the bottom line. A column off either side is brought to the nearest edge.
    /// </summary>
    private void EnsureVisible(int line, int c)
    {
      // Pixel y of the line relative to the top visible row; negative means above the view.
      var top = line * reallineheight - ((vscrollBar.Value - 1) * reallineheight);

      if (vscrollBar.Visible)
      {
        if (top < 0 && vscrollBar.Value > vscrollBar.Minimum)
        {
          // The scrollbar is 1-based, so line + 1 makes this line the top row.
          vscrollBar.Value = line + 1;
        }
        else if (top + reallineheight > messageHeight && vscrollBar.Value < vscrollBar.Maximum - shownLines + 1)
        {
          vscrollBar.Value = line - shownLines + 2;
        }
      }

      if (hscrollBar.Visible)
      {
        if (c > -1)
        {
          // x of the column without gutter or scroll offset, plus 2 pixels so the caret itself is
          // inside the view.
          var point = GetPointFromChar(c, line, false) + 2;
          var barwidth = messageWidth - LineColumnWidth;
          var endPos = hscrollBar.Value + barwidth;

          // Past the right edge, the view is scrolled so the column sits at the right edge.
          // Targets outside the bar's range leave the scroll unchanged.
          if (point > endPos)
          {
            point -= barwidth;
            if (point < 0 || point > hscrollBar.Maximum)
            {
              return;
            }
            hscrollBar.Value = point;
          }
          else if (point > 0 && point < hscrollBar.Value)
          {
            // Left of the view, the column is placed just inside the left edge, never below 0.
            hscrollBar.Value = Math.Max(0, point - 1 - 2);
          }
        }
      }
    }

    /// <summary>
    /// Stops window redraw and saves the event mask returned by EM_SETEVENTMASK. Must be paired
    /// with StartRepaint, which restores both and repaints.
    /// </summary>
    internal void StopRepaint()
    {
      eventMask = NativeMethods.SendMessage(Handle, NativeMethods.EM_SETEVENTMASK, IntPtr.Zero, IntPtr.Zero);
      NativeMethods.SendMessage(Handle, NativeMethods.WM_SETREDRAW, IntPtr.Zero, IntPtr.Zero);
    }

    /// <summary>
    /// Turns redraw back on, restores the saved event mask and invalidates so that changes made
    /// meanwhile appear.
    /// </summary>
    internal void StartRepaint()
    {
      NativeMethods.SendMessage(Handle, NativeMethods.WM_SETREDRAW, (IntPtr)1, IntPtr.Zero);
      NativeMethods.SendMessage(Handle, NativeMethods.EM_SETEVENTMASK, IntPtr.Zero, eventMask);
      Invalidate();
    }

    /// <summary>
    /// Draws text clipped between x = width on the left and endwidth on the right, used for gutter
    /// numbers. Above OS major version 4 it uses GDI ExtTextOut, or Uniscribe with font fallback
    /// for missing glyphs; otherwise TextRenderer.
    /// </summary>
    private void PaintString(IntPtr hdc, string text, int endwidth, int width, int height, FontStyle fontStyle, Color backColor, Color frontColor, bool missingGlyphs)
    {
      if (Sysinfo.OSVersion.Version.Major > 4)
      {
        IntPtr hFont = Fonts.GetFontHandle(font, fontSize, fontStyle);
        NativeMethods.SelectObject(hdc, hFont);

        // The background is left transparent only when a background image exists and the requested
        // colour equals BackColor, so the image shows through.
        if (BackgroundImage != null && backColor == BackColor)
        {
          NativeMethods.SetBkMode(hdc, NativeMethods.TRANSPARENT);
        }
        else
        {
          NativeMethods.SetBkMode(hdc, NativeMethods.OPAQUE);
          NativeMethods.SetBkColor(hdc, (uint)ColorTranslator.ToWin32(backColor));
        }
        NativeMethods.SetTextColor(hdc, (uint)ColorTranslator.ToWin32(frontColor));

        // An opaque fill is requested only for colours other than BackColor, since the buffer was
        // already cleared to BackColor.
        var option = (uint)(backColor != BackColor ? NativeMethods.ETO_CLIPPED_OPAQUE : NativeMethods.ETO_CLIPPED);
        var point = new NativeMethods.Rect { Left = width, Right = endwidth, Top = height, Bottom = height + lineHeight };

        if (missingGlyphs)
        {
          // Before Uniscribe analysis, U+001D and U+001F are replaced with spaces and tabs with
          // four spaces, the same substitutions MeasureString makes.
          text = text.Replace('\u001D', ' ').Replace('\u001F',' ').Replace("\t", "    ");
          IntPtr pssa = IntPtr.Zero;
          var hr = NativeMethods.ScriptStringAnalyse(hdc, text, text.Length, 0, -1, NativeMethods.ScripStringAnalyseOptions.FALLBACK | NativeMethods.ScripStringAnalyseOptions.GLYPHS, width, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, ref pssa);
          if (hr == 0)
          {
            NativeMethods.ScriptStringOut(pssa, width, height, option, ref point, 0, 0, false);
            NativeMethods.ScriptStringFree(ref pssa);
          }
        }
        else
        {
          NativeMethods.ExtTextOut(hdc, width, height, option, ref point, text, (uint) text.Length, null);
        }
      }
      else
      {
        // The fallback path creates a temporary Graphics and Font for each call and disposes them
        // at the end of the using blocks.
        using (Graphics g = Graphics.FromHdc(hdc))
        using (var textFont = new Font(Font.FontFamily, Font.Size, fontStyle))
        {
          TextRenderer.DrawText(g, text, textFont, new Point(width, height), frontColor, backColor);
        }
      }
    }

    /// <summary>
    /// Draws text starting at leftPos and returns the total pixel width drawn; callers add it to
    /// their x. Text is drawn in chunks of at most 1024 characters, each placed after the previous
    /// one.
    /// </summary>
    private int PaintMeasureString(IntPtr hdc, string text, int leftPos, int topPos, FontStyle fontStyle, Color backColor, Color frontColor, bool missingGlyphs, bool newline)
    {
      int size = 0;
      if (Sysinfo.OSVersion.Version.Major > 4)
      {
        IntPtr hFont = Fonts.GetFontHandle(font, fontSize, fontStyle);
        NativeMethods.SelectObject(hdc, hFont);

        if (BackgroundImage != null && backColor == BackColor)
        {
          NativeMethods.SetBkMode(hdc, NativeMethods.TRANSPARENT);
        }
        else
        {
          NativeMethods.SetBkMode(hdc, NativeMethods.OPAQUE);
          NativeMethods.SetBkColor(hdc, (uint)ColorTranslator.ToWin32(backColor));
        }
        NativeMethods.SetTextColor(hdc, (uint)ColorTranslator.ToWin32(frontColor));

        var option = (uint)(backColor != BackColor ? NativeMethods.ETO_CLIPPED_OPAQUE : NativeMethods.ETO_CLIPPED);

        // Chunking matches MeasureString, so the width measured for each chunk equals the space it
        // is drawn in.
        List<string> strings = Strings.SplitByLen(text, 1024);
        for (int i = 0; i < strings.Count; i++)
        {
          int chars;
          var txt = strings[i];
          Size txtSize = MeasureString(txt, hdc, messageWidth, out chars, this.fontStyle, missingGlyphs);
          size += txtSize.Width;

          var rect = new NativeMethods.Rect
          {
            Left = leftPos,
            Right = leftPos + txtSize.Width,
            Top = topPos,
            Bottom = topPos + lineHeight
          };

          if (missingGlyphs)
          {
            txt = txt.Replace('\u001D', ' ').Replace('\u001F', ' ').Replace("\t", "    ");
            IntPtr pssa = IntPtr.Zero;
            var hr = NativeMethods.ScriptStringAnalyse(hdc, txt, txt.Length, 0, -1, NativeMethods.ScripStringAnalyseOptions.FALLBACK | NativeMethods.ScripStringAnalyseOptions.GLYPHS, leftPos, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, ref pssa);
            if (hr == 0)
            {
              NativeMethods.ScriptStringOut(pssa, leftPos, topPos, option, ref rect, 0, 0, false);
              NativeMethods.ScriptStringFree(ref pssa);
            }
          }
          else
          {
            NativeMethods.ExtTextOut(hdc, leftPos, topPos, option, ref rect, txt, (uint) txt.Length, null);
          }

          // Each chunk starts where the previous one ended.
          leftPos += txtSize.Width;
        }
      }
      else
      {
        int chars;
        size = MeasureString(text, hdc, messageWidth, out chars, this.fontStyle, missingGlyphs).Width;
        using (Graphics g = Graphics.FromHdc(hdc))
        using (var textFont = new Font(Font.FontFamily, Font.Size, fontStyle))
        {
          TextRenderer.DrawText(g, text, textFont, new Point(leftPos, topPos), frontColor, backColor);
        }
      }
      return size;
    }

    /// <summary>
    /// Returns the pixel width of the text. chars receives how many characters fit within width,
    /// which hit-testing uses. Long text is handled in 1024-character chunks, and the remaining
    /// width shrinks after each chunk so the fit count spans chunks.
    /// </summary>
    private Size MeasureString(string text, IntPtr hdc, int width, out int chars, FontStyle fontStyle, bool missingGlyphs)
    {
      // The font for the given style is selected into the HDC so that the GDI and Uniscribe calls
      // measure with it.
      IntPtr hFont = Fonts.GetFontHandle(font, fontSize, fontStyle);
      NativeMethods.SelectObject(hdc, hFont);

      Size computedSize = Size.Empty;
      chars = 0;

      // GetTextExtentExPointW uses a WORD area to store the string size
      List<string> strings = Strings.SplitByLen(text, 1024);
      for (int i = 0; i < strings.Count; i++)
      {
        var txt = strings[i];
        // Missing glyphs use Uniscribe with font fallback. A clipped analysis counts the
        // characters that fit, and a second, unclipped analysis gives the full width.
        if (missingGlyphs)
        {
          txt = txt.Replace('\u001D', ' ').Replace('\u001F', ' ').Replace("\t", "    ");
          IntPtr pssa = IntPtr.Zero;
          // Analysis results are freed only when the call returned 0 (success); on failure that
          // chunk adds nothing.
          var hr = NativeMethods.ScriptStringAnalyse(hdc, txt, txt.Length, 0, -1, NativeMethods.ScripStringAnalyseOptions.CLIP | NativeMethods.ScripStringAnalyseOptions.FALLBACK | NativeMethods.ScripStringAnalyseOptions.GLYPHS, width, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, ref pssa);
          if (hr == 0)
          {
            chars += Fonts.GetPcOutChars(pssa);
            NativeMethods.ScriptStringFree(ref pssa);
          }
          hr = NativeMethods.ScriptStringAnalyse(hdc, txt, txt.Length, 0, -1, NativeMethods.ScripStringAnalyseOptions.FALLBACK | NativeMethods.ScripStringAnalyseOptions.GLYPHS, width, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, ref pssa);
          if (hr == 0)
          {
            var size = Fonts.GetScriptStringExtent(pssa).Width;
            computedSize.Width += size;
            width -= size;
            NativeMethods.ScriptStringFree(ref pssa);
          }
        }
        else if (fixedwidth)
        {
          // The fixed-width path multiplies length by the average width, falling back to 9 when
          // the metric is below 1. Example: 10 characters at 8 pixels with width 45 give 5 fitting
          // characters and 80 pixels.
          var tmp = avgCharacterWidth;
          if (tmp < 1)
          {
            tmp = 9;
          }
          var chars2 = width / tmp;
          var len = txt.Length;

          if (chars2 > len)
          {
            chars2 = len;
          }
          if (chars2 < 0)
          {
            chars2 = 0;
          }
          chars += chars2;
          computedSize.Width += len * tmp;
          width -= len * tmp;

          // Italic FixedSys text gets 8 extra pixels, and FixedSys Excel 6, added on each chunk of
          // the calculation.
          if (computedSize.Width > 0 && fixedsys && (fontStyle & FontStyle.Italic) == FontStyle.Italic)
          {
            computedSize.Width += 8;
          }

          if (computedSize.Width > 0 && fixedsysExcel && (fontStyle & FontStyle.Italic) == FontStyle.Italic)
          {
            computedSize.Width += 6;
          }
        }
        else
        {
          // GetTextExtentExPointW returns both the fitting character count and the full extent of
          // the chunk.
          NativeMethods.GetTextExtentExPointW(hdc, txt, txt.Length, width, out int chars2, null, out Size charSize);
          chars += chars2;
          computedSize.Width += charSize.Width;
          width -= charSize.Width;
        }
      }
      return computedSize;
    }

    /// <summary>
    /// Moves the Win32 caret to the caret's line and column. The caret is hidden while its x falls
    /// on or left of the gutter edge (scrolled out) and shown again otherwise. With triggerSelect,
    /// OnSelectionChanged is raised too.
    /// </summary>
    private void SetCaretPos(bool triggerSelect)
    {
      int x = GetPointFromChar(CaretChar, CaretLine, true);
      // y is relative to the top visible row and uses reallineheight, matching EnsureVisible and
      // PaintSelection.
      int y = caretLine * reallineheight - ((vscrollBar.Value - 1) * reallineheight);

      // caretVisible keeps HideCaret and ShowCaret from being called twice in a row.
      if (x <= LineColumnWidth + 1 && caretVisible)
      {
        caretVisible = false;
        NativeMethods.HideCaret(Handle);
      }
      else if (!caretVisible)
      {
        caretVisible = true;
        NativeMethods.ShowCaret(Handle);
      }
      NativeMethods.SetCaretPos(x, y);

      if (triggerSelect && OnSelectionChanged != null)
      {
        OnSelectionChanged(this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// Converts a line and column to an absolute index: the sum of earlier line lengths plus the
    /// column, capped at TextLength. Example: lines "ab\n" and "cd\n" at (1,1) give 3 + 1 = 4.
    /// </summary>
    private int GetRealCharPosition(int line, int c)
    {
      if (line < 0 || c < 0 || lines.Count == 0)
      {
        return 0;
      }

      var value = 0;
      // The column is not clamped to its line, so an oversized column can spill into later lines
      // before the final cap.
      for (var i = 0; i < line + 1; i++)
      {
        if (i == line)
        {
          value += c;
          break;
        }

        if (i >= lines.Count)
        {
          break;
        }

        value += lines[i].Text.Length;
      }

      // The cap keeps an index past the end within the text length.
      return Math.Min(value, TextLength);
    }

    /// <summary>
    /// Finds the line under a client y. It walks visible rows until a row's bottom edge reaches y:
    /// the first row's bottom is reallineheight, and each later row adds lineHeight.
    /// </summary>
    private int GetLineFromPoint(int y)
    {
      // Only the Y of this rectangle is used; it starts at the first row's bottom edge.
      var pt = new Rectangle(BorderLeft + LeftPos, reallineheight, 0, 0);
      var startline = vscrollBar.Value - 1;
      var lineEndIndex = lines.Count;
      for (var i = startline; i < lineEndIndex; i++)
      {
        if (pt.Y >= y)
        {
          return i;
        }
        pt.Y += lineHeight;
      }

      // point was below the last line
      if (startline == lineEndIndex - shownLines)
      {
        // Below the last row while scrolled to the bottom, the last line is returned.
        return (lines.Count - 1);
      }

      // When the document is shorter than the view, a point below the text maps to the last line;
      // other misses return 0.
      if (y > 0 && shownLines > lines.Count)
      {
        return (lines.Count - 1);
      }

      return 0;
    }

    /// <summary>
    /// Finds the column under a client x by measuring the line text (without '\n') with x as the
    /// width limit. The number of characters that fit becomes the column, so a click inside a
    /// character lands before it.
    /// </summary>
    private int GetCharFromPoint(int line, int x)
    {
      x -= (BorderLeft + LeftPos);
      if (line < 0 || line > lines.Count - 1 || x < 0 || bufferedGraphics == null || bufferedGraphics.Graphics == null)
      {
        return 0;
      }

      IntPtr hdc = bufferedGraphics.Graphics.GetHdc();
      LineStruct lineStruct = lines[line];
      // The fit count comes from MeasureString's chars output; the returned size is not needed.
      MeasureString(lineStruct.Text.Substring(0, lines[line].Text.Length - 1), hdc, x, out var charFitCount, fontStyle, lineStruct.MissingGlyphs);
      bufferedGraphics.Graphics.ReleaseHdc(hdc);

      return charFitCount;
    }

    /// <summary>
    /// Pixel x of a column, plus the gutter and scroll offset when leftPad is set. Column 0 gets
    /// one extra pixel. Columns inside the line measure their prefix, and columns at or past the
    /// end use the cached line width.
    /// </summary>
    private int GetPointFromChar(int c, int line, bool leftPad)
    {
      var x = leftPad ? (BorderLeft + LeftPos) : 0;

      if (line < 0 || line > lines.Count - 1)
      {
        return x;
      }

      if (bufferedGraphics == null || bufferedGraphics.Graphics == null)
      {
        return x;
      }

      IntPtr hdc = bufferedGraphics.Graphics.GetHdc();
      LineStruct lineStruct = lines[line];
      // An empty Text or column 0 gives a 1-pixel offset, keeping the caret off the text area's
      // edge.
      if (c <= 0 || lineStruct.Text.Length == 0)
      {
        x++;
      }
      else if (c > 0 && c < lineStruct.Text.Length)
      {
        // The width limit passed is x; the returned width is the full prefix width in every path
        // except the fixed-width one.
        x += MeasureString(lineStruct.Text.Substring(0, c), hdc, x, out var _, fontStyle, lineStruct.MissingGlyphs).Width;
      }
      else
      {
        // At or beyond the end the cached Width is used, which must stay current: every edit and
        // RemeasureLines update it.
        x += lineStruct.Width;
      }

      bufferedGraphics.Graphics.ReleaseHdc(hdc);
      return x;
    }

    /// <summary>
    /// Releases the font entry for the current name, size and style. It must run before CreateFont
    /// changes those fields, or the old entry's key is lost.
    /// </summary>
    private void MemoryCleanup()
    {
      if (fontCreated)
      {
        Fonts.DestoryFont(font, fontSize, fontStyle);
      }
    }

    /// <summary>
    /// Clears triple-click tracking so that the next click is treated as a normal click.
    /// </summary>
    private void ResetClicks()
    {
      doubleclick = false;
      lastDoubleClick = DateTime.Now;
      lastDoubleClickWord = Rectangle.Empty;
    }

    /// <summary>
    /// Sizes both scrollbars from the content. If either bar's visibility changed, the message area
    /// changes too, so ResizeClientArea recomputes the buffer and visible row count.
    /// </summary>
    private void SetScrollbar()
    {
      // The vertical range is 1..lines.Count and a page is the visible row count. Example: 3 lines
      // with 11 rows gives LargeChange 3, Maximum 3, and a hidden bar.
      vscrollBar.LargeChange = shownLines <= lines.Count ? shownLines : lines.Count;
      vscrollBar.Maximum = lines.Count;
      vscrollBar.Minimum = 1;

      var layoutChanged = false;
      // The vertical bar appears only when there are more lines than rows.
      var showBar = lines.Count > shownLines;
      if (showBar != vscrollBar.Visible)
      {
        layoutChanged = true;
        vscrollBar.Visible = showBar;
      }

      // The horizontal range covers the widest line plus the vertical bar's width when it is
      // visible. A page is the client width minus the gutter, and SmallChange is the ratio of the
      // two, at least 1.
      var totalmax = GetMaxWidth();
      if (messageWidth > 1 && totalmax > messageWidth - LineColumnWidth)
      {
        hscrollBar.Maximum = totalmax + (vscrollBar.Visible ? vscrollBar.Width : 0);
        hscrollBar.LargeChange = ClientSize.Width - LineColumnWidth;

        hscrollBar.SmallChange = Math.Max(1, hscrollBar.Maximum / hscrollBar.LargeChange);
      }
      else
      {
        hscrollBar.Maximum = 0;
      }

      showBar = totalmax > (messageWidth - LineColumnWidth);
      if (showBar != hscrollBar.Visible)
      {
        layoutChanged = true;
        hscrollBar.Visible = showBar;
      }

      // Showing or hiding a bar changes the area available for text, so the buffer is reallocated
      // for the new size.
      if (layoutChanged)
      {
        ResizeClientArea();
      }
    }

    /// <summary>
    /// Recomputes every line's glyph flag and cached width with the current font; CreateFont calls
    /// it after the metrics change.
    /// </summary>
    private void RemeasureLines()
    {
      IntPtr hdc = bufferedGraphics.Graphics.GetHdc();
      for (var i = 0; i < lines.Count; i++)
      {
        var lineStruct = lines[i];
        bool missingGlyph = !Fonts.DoesGlyphExist(lineStruct.Text, Fonts.GetFontHandle(font, fontSize, fontStyle), hdc);
        lineStruct.Width = MeasureString(lineStruct.Text, hdc, messageWidth, out int _, fontStyle, missingGlyph).Width;
        lineStruct.MissingGlyphs = missingGlyph;
      }
      bufferedGraphics.Graphics.ReleaseHdc(hdc);
    }

    /// <summary>
    /// Returns the widest cached line width plus 1 pixel. SetScrollbar compares it with the text
    /// area width to decide whether horizontal scrolling is needed.
    /// </summary>
    private int GetMaxWidth()
    {
      var max = 0;
      for (var i = 0; i < lines.Count; i++)
      {
        if (lines[i].Width > max)
        {
          max = lines[i].Width;
        }
      }
      return max + 1;
    }
  }
}
