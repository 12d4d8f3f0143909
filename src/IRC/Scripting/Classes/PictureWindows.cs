/*
 * Implements the script side of picture windows: identifiers that measure text, test points
 * against shapes, read stored clicks and pixels, and the /draw commands that paint into a window's
 * off-screen bitmap. The commands take a string array whose element 0 is the command itself, read
 * an optional leading token of '-' switch letters, then a window name resolved through
 * WindowControl.GetFormWindow, and stop with a script error when that window is missing or is not
 * a picture window. Painting goes through a memory DC that holds the bitmap from
 * FormWindow.Bitmap, and each GDI object is restored and deleted before ReleaseHdc. Changes reach
 * the screen either through a second draw on the window's own DC or through RefreshBitmap, and the
 * -n switch skips that step. ImageCache and TransImageCache are the only data kept between calls;
 * DrawPic fills them and clears them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using Color = System.Drawing.Color;
using ZensaLix.Options;
using ZensaLix.IRC.Client;
using ZensaLix.GUI;

namespace ZensaLix.IRC.Scripting.Classes
{
    /// <summary>
    /// Keeps no per-window data of its own. Everything about a window is read from or written to
    /// the FormWindow found by name, so two calls naming the same window act on the same bitmap,
    /// click list and font.
    /// </summary>
    static class PictureWindows
    {
        /// <summary>
        /// Bitmaps that DrawPic loaded with -c and without -t, keyed by the resolved file path with
        /// the icon index appended as text, so "pic.ico" with index 2 is stored as "pic.ico2". A
        /// stored bitmap has already been flattened onto the Background event colour, and it is
        /// handed out again as the same object on later calls. This is why DrawPic disposes its
        /// image only when caching is off.
        /// </summary>
        internal static Dictionary<string, Bitmap> ImageCache = new Dictionary<string, Bitmap>();
        /// <summary>
        /// Same role as ImageCache for DrawPic -t. The two are kept apart because a bitmap stored
        /// here has had MakeTransparent applied with the script's colour, while the other cache
        /// holds opaque, flattened bitmaps; one key can therefore map to a different bitmap in each
        /// cache.
        /// </summary>
        internal static Dictionary<string, Bitmap> TransImageCache = new Dictionary<string, Bitmap>();

        // INTERNAL FUNCTIONS
        internal static string Height(List<string> parameters)
        {
            // Arguments are text, font name and size, then optional bold and strip flags. The call
            // returns an empty string when the text is empty or when the font or size is blank
            // after trimming spaces. The text itself is not trimmed, so a string of spaces is
            // still measured.
            if (string.IsNullOrEmpty(parameters[0]) || string.IsNullOrEmpty(parameters[1].Trim(' ')) || string.IsNullOrEmpty(parameters[2].Trim(' ')))
                return string.Empty;

            // Both flags start off, so a call with exactly three arguments measures regular-weight
            // text with its control codes left in.
            var bold = false;
            var strip = false;
            // A fourth argument that is present but blank makes the whole call return empty
            // instead of being treated as false.
            if (parameters.Count > 3)
            {
                if (string.IsNullOrEmpty(parameters[3].Trim()))
                    return string.Empty;

                // Any value other than "0" or "$false" turns bold on, so "1", "yes" and "$true"
                // all select FontStyle.Bold.
                bold = !Strings.Compare(parameters[3], "0", false) && !Strings.Compare(parameters[3], "$false", true);
            }

            if (parameters.Count > 4)
            {
                if (string.IsNullOrEmpty(parameters[4].Trim()))
                    return string.Empty;

                // Stripping follows the same rule as bold: a present but blank fifth argument
                // returns empty, and any value other than "0" or "$false" enables it.
                strip = !Strings.Compare(parameters[4], "0", false) && !Strings.Compare(parameters[4], "$false", true);
            }

            var text = parameters[0];
            var font = parameters[1];
            // ExtractNumber takes the numeric part of the size argument, and 9 is passed as the
            // fallback for Num.ToInt when that part does not convert.
            var pointSize = Num.ToInt(Num.ExtractNumber(parameters[2]), 9);
            // Stripping happens before measuring, so control codes in the text add nothing to the
            // reported size when strip is on.
            if (strip)
                text = Strings.StripAll(text);

            Size result;

            // The 1×1 bitmap exists only to supply a Graphics for Fonts.MeasureString. Its width
            // and height are also passed as the layout bounds, and the restOfString output is
            // discarded.
            using (var bitmap = new Bitmap(1, 1))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    int restOfString;
                    result = Fonts.MeasureString(IntPtr.Zero, graphics, text, font, pointSize, bold ? FontStyle.Bold : FontStyle.Regular, bitmap.Width, bitmap.Height, out restOfString);
                }
            }
            // Only the height of the measured Size is returned, as a decimal string.
            return result.Height.ToString();
        }

        internal static string Width(List<string> parameters)
        {
            // Argument handling is identical to Height line for line, and only the returned
            // dimension differs; a change to the parsing has to be repeated in both methods.
            if (string.IsNullOrEmpty(parameters[0]) || string.IsNullOrEmpty(parameters[1].Trim(' ')) || string.IsNullOrEmpty(parameters[2].Trim(' ')))
                return string.Empty;

            var bold = false;
            var strip = false;
            if (parameters.Count > 3)
            {
                if (string.IsNullOrEmpty(parameters[3].Trim()))
                    return string.Empty;

                bold = !Strings.Compare(parameters[3], "0", false) && !Strings.Compare(parameters[3], "$false", true);
            }

            if (parameters.Count > 4)
            {
                if (string.IsNullOrEmpty(parameters[4].Trim()))
                    return string.Empty;

                strip = !Strings.Compare(parameters[4], "0", false) && !Strings.Compare(parameters[4], "$false", true);
            }

            var text = parameters[0];
            var font = parameters[1];
            var pointSize = Num.ToInt(Num.ExtractNumber(parameters[2]), 9);
            if (strip)
                text = Strings.StripAll(text);

            Size result;

            using (var bitmap = new Bitmap(1, 1))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    int restOfString;
                    result = Fonts.MeasureString(IntPtr.Zero, graphics, text, font, pointSize, bold ? FontStyle.Bold : FontStyle.Regular, bitmap.Width, bitmap.Height, out restOfString);
                }
            }
            // The width of the same measurement is returned, so calling Width and Height with
            // equal arguments gives the two sides of one box.
            return result.Width.ToString();
        }

        internal static string Click(List<string> parameters, string property)
        {
            // parameters[0] names the window and parameters[1] is N. An unknown window yields an
            // empty string.
            var formWindow = WindowControl.GetFormWindow(parameters[0]);
            if (formWindow == null)
                return string.Empty;

            // Zero, or any value that falls back to 0, asks for the number of stored clicks
            // instead of one of them.
            var n = Num.ToInt(parameters[1], 0);
            if (n == 0)
                return formWindow.Clicks.Count.ToString();

            // N is 1-based for scripts. With three stored clicks, N = 3 becomes index 2 and reads
            // the last click, while N = 4 becomes 3 and fails the range test below.
            n--;
            if (formWindow.Clicks.Count <= 0 || n >= formWindow.Clicks.Count)
                return string.Empty;

            // With no property the click is returned as "X Y", for example "40 17".
            if (string.IsNullOrEmpty(property))
                return formWindow.Clicks[n].X + " " + formWindow.Clicks[n].Y;

            // The property is lower-cased, so ".X" and ".x" both select the X coordinate; any
            // other property yields an empty string.
            switch (property.ToLower())
            {
                case ".x":
                    return formWindow.Clicks[n].X.ToString();
                case ".y":
                    return formWindow.Clicks[n].Y.ToString();
                default:
                    return string.Empty;
            }
        }

        internal static string InEllipse(List<string> parameters)
        {
            // Arguments are the point x and y, then the left, top, width and height of the
            // ellipse's bounding rectangle. Each value that does not parse falls back to 1.
            var x = (float)Num.ToDouble(parameters[0], 1);
            var y = (float)Num.ToDouble(parameters[1], 1);
            var ex = (float)Num.ToDouble(parameters[2], 1);
            var ey = (float)Num.ToDouble(parameters[3], 1);
            var width = (float)Num.ToDouble(parameters[4], 1);
            var height = (float)Num.ToDouble(parameters[5], 1);
            // The ellipse is the one inscribed in this rectangle, so its axes are width and height
            // and its centre is at (ex + width / 2, ey + height / 2).
            var rectangle = new RectangleF(ex, ey, width, height);
            using (var graphicsPath = new GraphicsPath())
            {
                graphicsPath.AddEllipse(rectangle);
                // Returns the script booleans "$true" or "$false". For a bounding box of 0 0 10
                // 10, the point 5,5 gives $true, while the corner 0,0 gives $false because a
                // corner lies outside the inscribed ellipse.
                return graphicsPath.IsVisible(new PointF(x, y)) ? "$true" : "$false";
            }
        }

        internal static string Inrect(List<string> parameters)
        {
            // Same argument layout as InEllipse: point first, then rectangle left, top, width and
            // height, each falling back to 1.
            var x = (float)Num.ToDouble(parameters[0], 1);
            var y = (float)Num.ToDouble(parameters[1], 1);
            var rx = (float)Num.ToDouble(parameters[2], 1);
            var ry = (float)Num.ToDouble(parameters[3], 1);
            var width = (float)Num.ToDouble(parameters[4], 1);
            var height = (float)Num.ToDouble(parameters[5], 1);
            var rect = new RectangleF(rx, ry, width, height);
            // RectangleF.Contains counts the left and top edges as inside and the right and bottom
            // edges as outside. For the rectangle 0 0 10 10, the point 0,0 gives $true and 10,5
            // gives $false.
            return rect.Contains(new PointF(x, y)) ? "$true" : "$false";
        }

        internal static string InRoundRect(List<string> parameters)
        {
            // Each value is parsed as a double and then truncated toward zero to an int for the
            // GDI region calls, so 4.9 becomes 4. The last two arguments, ew and eh, are the width
            // and height of the ellipse that rounds the corners.
            var x = (int)Num.ToDouble(parameters[0], 1);
            var y = (int)Num.ToDouble(parameters[1], 1);
            var rx = (int)Num.ToDouble(parameters[2], 1);
            var ry = (int)Num.ToDouble(parameters[3], 1);
            var width = (int)Num.ToDouble(parameters[4], 1);
            var height = (int)Num.ToDouble(parameters[5], 1);
            int ew = (int)Num.ToDouble(parameters[6], 1);
            int eh = (int)Num.ToDouble(parameters[7], 1);
            // CreateRoundRectRgn takes the right and bottom corner coordinates rather than a size,
            // so width and height are added to the origin. A rectangle at 10,10 of size 50×20
            // becomes the corners 10,10 and 60,30.
            var roundRect = NativeMethods.CreateRoundRectRgn(rx, ry, width + rx, height + ry, ew, eh);
            var result = NativeMethods.PtInRegion(roundRect, x, y);
            // The region handle is a GDI object, so it is deleted as soon as PtInRegion has
            // answered, before the result is turned into a script boolean.
            NativeMethods.DeleteObject(roundRect);
            return result ? "$true" : "$false";
        }

        internal static string Intersect(List<string> parameters, Script script, int line)
        {
            // Parameters are two lines given as four points: A = (a1,a2) and B = (b1,b2) for the
            // first line, and C = (c1,c2) and D = (d1,d2) for the second. A value that does not
            // parse becomes 0.
            float a1 = Num.ToFloat(parameters[0], 0);
            float a2 = Num.ToFloat(parameters[1], 0);
            float b1 = Num.ToFloat(parameters[2], 0);
            float b2 = Num.ToFloat(parameters[3], 0);
            float c1 = Num.ToFloat(parameters[4], 0);
            float c2 = Num.ToFloat(parameters[5], 0);
            float d1 = Num.ToFloat(parameters[6], 0);
            float d2 = Num.ToFloat(parameters[7], 0);

            // Despite the names, the bot_ pair holds the differences along the first line, A to B,
            // and the top_ pair those along the second line, C to D, with the dy variables holding
            // first-coordinate differences and the dx variables second-coordinate ones.
            float bot_dx = b2 - a2;
            float bot_dy = b1 - a1;
            float top_dx = d2 - c2;
            float top_dy = d1 - c1;

            // The two denominators are the same cross product with opposite signs, so the test
            // below is really a single condition: zero means the lines are parallel, or one of
            // them has zero length.
            float bot_denominator = top_dx * bot_dy - top_dy * bot_dx;
            float top_denominator = top_dy * bot_dx - top_dx * bot_dy;

            // Parallel or degenerate lines return an empty string rather than a point.
            if (bot_denominator == 0 || top_denominator == 0) return string.Empty;

            // top_t is the position of the crossing along A to B, where 0 is A and 1 is B, and
            // bot_t is its position along C to D. For A = (0,0), B = (10,10), C = (0,10) and D =
            // (10,0), top_denominator is 200 and both values come out as 0.5.
            float top_t = (top_dx * (a1 - c1) + top_dy * (c2 - a2)) / top_denominator;
            float bot_t = (bot_dx * (c1 - a1) + bot_dy * (a2 - c2)) / bot_denominator;

            bool intersects = false;

            // The optional ninth argument picks how each line is bounded, first letter for A to B
            // and second for C to D. "r" lets a line run on from its first point, so only t >= 0
            // is required, while "l" holds it to its two end points, 0 <= t <= 1. "rl", "lr" and
            // "rr" are matched here.
            if ((parameters.Count > 8) && (Strings.Compare(parameters[8], "rl", true)))
            {
                if (top_t >= 0 && bot_t >= 0 && bot_t <= 1) intersects = true;
            }
            else if ((parameters.Count > 8) && (Strings.Compare(parameters[8], "lr", true)))
            {
                if (bot_t >= 0 && top_t >= 0 && top_t <= 1) intersects = true;
            }
            else if ((parameters.Count > 8) && (Strings.Compare(parameters[8], "rr", true)))
            {
                if (top_t >= 0 && bot_t >= 0) intersects = true;
            }
            else
            {
                // Any other ninth argument, or none at all, treats both lines as bounded segments.
                if ((top_t >= 0 && top_t <= 1) && (bot_t >= 0 && bot_t <= 1)) intersects = true;
            }

            if (intersects)
            {
                // The crossing point is A + top_t × (B − A), with each coordinate rounded half
                // away from zero. The example above gives "5 5", and a coordinate of 2.5 would
                // become 3.
                return Math.Round((a1 + top_t * bot_dy), MidpointRounding.AwayFromZero) + " " + Math.Round((a2 + top_t * bot_dx), MidpointRounding.AwayFromZero);
            }

            return string.Empty;
        }

        internal static string InPoly(List<string> parameters, Script script, int line)
        {
            // Exactly two arguments is a point with no polygon, which is outside by definition.
            if (parameters.Count == 2)
                return "$false";

            // An odd count means a vertex lacks its y, which is reported as a script error with an
            // empty result.
            if ((parameters.Count % 2) != 0)
            {
                Scripting.ShowScriptError(script, "Invalid parameters: $inpoly", line);
                return string.Empty;
            }

            // The first pair is the point under test. Each coordinate goes through ExtractNumber
            // and falls back to 1 when it does not parse.
            var xpos = (float)Num.ToDouble(Num.ExtractNumber(parameters[0]), 1);
            var ypos = (float)Num.ToDouble(Num.ExtractNumber(parameters[1]), 1);
            var point = new PointF(xpos, ypos);
            var points = new List<PointF>();
            for (var n = 2; n < parameters.Count; n += 2)
            {
                points.Add(new PointF((float)Num.ToDouble(Num.ExtractNumber(parameters[n]), 1), (float)Num.ToDouble(Num.ExtractNumber(parameters[n + 1]), 1)));
            }

            var inside = false;
            // Fewer than three vertices encloses no area, so the answer is $false whatever the
            // point.
            if (points.Count < 3)
                return "$false";

            // The walk starts with the closing edge from the last vertex to the first, so the
            // polygon is always treated as closed.
            var oldPoint = new PointF(points[points.Count - 1].X, points[points.Count - 1].Y);
            for (var i = 0; i < points.Count; i++)
            {
                var newPoint = new PointF(points[i].X, points[i].Y);
                PointF p1;
                PointF p2;

                // p1 is the end of the current edge with the smaller X and p2 the other end, so
                // that p2.X − p1.X is never negative in the slope comparison below.
                if (newPoint.X > oldPoint.X)
                {
                    p1 = oldPoint;
                    p2 = newPoint;
                }
                else
                {
                    p1 = newPoint;
                    p2 = oldPoint;
                }

                // The first half is true only when point.X lies in the half-open X range spanned
                // by the edge, which keeps a vertex shared by two edges from being counted twice.
                // The second half, with its positive X difference, is true when the point's Y is
                // smaller than the edge's Y at that X. Each such edge toggles inside, so an odd
                // count means the point is enclosed.
                if (((newPoint.X < point.X) == (point.X <= oldPoint.X)) && ((point.Y - (long)p1.Y) * (p2.X - p1.X) < (p2.Y - (long)p1.Y) * (point.X - p1.X)))
                    inside = !inside;

                oldPoint = newPoint;
            }

            // Trace for the square (0,0) (10,0) (10,10) (0,10) and the point 5,5: only the edges
            // along y = 0 and y = 10 span X = 5, and only the y = 10 edge passes the slope test,
            // since −50 < 0. One toggle gives $true.
            if (inside == false)
                return "$false";

            return "$true";
        }

        internal static string OnPoly2(List<string> parameters, Script script, int line)
        {
            var np1 = (int)Num.ToDouble(Num.ExtractNumber(parameters[0]), 1);
            var np2 = (int)Num.ToDouble(Num.ExtractNumber(parameters[1]), 1);
            var count1 = 0;
            var count2 = 0;

            var path1Lines = new List<PointF>();
            var path2Lines = new List<PointF>();

            if ((np1 + np2) * 2 + 2 > parameters.Count)
            {
                Scripting.ShowScriptError(script, "Invalid parameters: $onpoly", line);
                return string.Empty;
            }

            for (var x = 2; x < parameters.Count; x += 2)
            {
                if (count1 < np1)
                {
                    count1++;
                    path1Lines.Add(new PointF((float)Num.ToDouble(Num.ExtractNumber(parameters[x]), 1), (float)Num.ToDouble(Num.ExtractNumber(parameters[x + 1]), 1)));
                }
                else
                {
                    if (count2 < np2)
                    {
                        count2++;
                        path2Lines.Add(new PointF((float)Num.ToDouble(Num.ExtractNumber(parameters[x]), 1), (float)Num.ToDouble(Num.ExtractNumber(parameters[x + 1]), 1)));
                    }
                }
            }

            return string.Empty;
        }

        internal static bool InLine() { return false; }

        internal static string OnPoly(List<string> parameters, Script script, int line)
        {
            // parameters[0] and [1] are the vertex counts np1 and np2. They are followed by np1
            // x,y pairs for the first shape and np2 pairs for the second.
            var np1 = (int)Num.ToDouble(Num.ExtractNumber(parameters[0]), 1);
            var np2 = (int)Num.ToDouble(Num.ExtractNumber(parameters[1]), 1);
            var count1 = 0;
            var count2 = 0;
            var path1 = new List<PointF>();
            var path2 = new List<PointF>();
            bool retval;
            // At least (np1 + np2) × 2 + 2 arguments are needed; np1 = 3 with np2 = 2 needs 12.
            // Shorter lists are a script error, and extra pairs beyond np1 + np2 are read past
            // without being stored.
            if ((np1 + np2) * 2 + 2 > parameters.Count)
            {
                Scripting.ShowScriptError(script, "Invalid parameters: $onpoly", line);
                return string.Empty;
            }

            for (var n = 2; n < parameters.Count; n += 2)
            {
                if (count1 < np1)
                {
                    count1++;
                    path1.Add(new PointF((float)Num.ToDouble(Num.ExtractNumber(parameters[n]), 1), (float)Num.ToDouble(Num.ExtractNumber(parameters[n + 1]), 1)));
                }
                else
                {
                    if (count2 < np2)
                    {
                        count2++;
                        path2.Add(new PointF((float)Num.ToDouble(Num.ExtractNumber(parameters[n]), 1), (float)Num.ToDouble(Num.ExtractNumber(parameters[n + 1]), 1)));
                    }
                }
            }

            // Two points on each side means two line segments, which are tested exactly with
            // parametric coordinates instead of regions. Because path1 then has two points, the
            // loop body runs once.
            if ((count1 == 2) && (count2 == 2))
            {
                // lines
                for (var i = 0; i < path1.Count; i += 2)
                {
                    // The denominator is the cross product of the two direction vectors; zero
                    // means parallel or zero-length segments, which count as not touching,
                    // collinear overlaps included.
                    var denominator = ((path1[i + 1].X - path1[i].X) * (path2[i + 1].Y - path2[i].Y)) - ((path1[i + 1].Y - path1[i].Y) * (path2[i + 1].X - path2[i].X));
                    if (denominator.Equals(0F)) continue; // parallel lines
                    // u1 is the crossing's position along the first segment and u2 along the
                    // second. Segments (0,0)-(10,10) and (0,10)-(10,0) give 0.5 for both, so the
                    // answer is $true.
                    var u1 = (((path1[i].Y - path2[i].Y) * (path2[i + 1].X - path2[i].X)) - ((path1[i].X - path2[i].X) * (path2[i + 1].Y - path2[i].Y))) / denominator;
                    var u2 = (((path1[i].Y - path2[i].Y) * (path1[i + 1].X - path1[i].X)) - ((path1[i].X - path2[i].X) * (path1[i + 1].Y - path1[i].Y))) / denominator;
                    if ((u1 < 0 || u1 > 1) || (u2 < 0 || u2 > 1)) continue; // outside line segments
                    return "$true";
                }
                return "$false";
            }

            // Any other pair of counts is handled with GDI+ regions. Successive AddLine calls in
            // one figure are joined end to start, so each path runs through all its points in
            // order, and Region treats it as a filled, closed shape.
            using (var graphicsPath = new GraphicsPath())
            using (var graphicsPath2 = new GraphicsPath())
            {
                for (var i = 0; i < path1.Count; i += 2)
                {
                    // A trailing point without a partner is left out of the path, so a five-point
                    // shape is built from its first four points.
                    if (i + 1 >= path1.Count) break;
                    graphicsPath.AddLine(path1[i], path1[i + 1]);
                }

                for (var i = 0; i < path2.Count; i += 2)
                {
                    if (i + 1 >= path2.Count) break;
                    graphicsPath2.AddLine(path2[i], path2[i + 1]);
                }

                // The region starts as the first shape and is cut down to the area it shares with
                // the second; a scan list of length zero means the two areas have nothing in
                // common.
                var region = new Region(graphicsPath);
                region.Intersect(graphicsPath2);
                retval = region.GetRegionScans(new Matrix()).Length != 0;
                // Region.Intersect compares filled areas, so a non-empty result already covers
                // overlapping interiors. When it is empty, the vertex tests below try once more,
                // checking whether points of one shape fall inside the other shape's region.
                if (!retval)
                {
                    // not intersecting, but maybe one polygon inside the other
                    var region2 = new Region(graphicsPath);
                    // The second shape's points are tried against the first shape only when the
                    // first path holds at least as many path points. The reverse test below runs
                    // whenever nothing has been found yet.
                    if (graphicsPath.PointCount >= graphicsPath2.PointCount)
                    {
                        for (var i = 0; i < path2.Count; i++)
                        {
                            // Vertex coordinates are truncated to int for Region.IsVisible, so 3.9
                            // is tested as 3.
                            if (!region2.IsVisible((int)path2[i].X, (int)path2[i].Y)) continue;
                            retval = true;
                            break;
                        }
                    }

                    if (retval == false)
                    {
                        region2 = new Region(graphicsPath2);
                        for (var i = 0; i < path1.Count; i++)
                        {
                            if (!region2.IsVisible((int)path1[i].X, (int)path1[i].Y)) continue;
                            retval = true;
                            break;
                        }
                    }
                }
            }

            if (retval == false)
                return "$false";

            return "$true";
        }

        internal static string GetDot(List<string> parameters)
        {
            // Arguments are the window name followed by x and y, which fall back to 1. The pixel
            // is read from the window's stored bitmap, not from the screen.
            var formWindowName = parameters[0];
            var x = Num.ToInt(Num.ExtractNumber(parameters[1]), 1);
            var y = Num.ToInt(Num.ExtractNumber(parameters[2]), 1);
            var pw = WindowControl.GetFormWindow(formWindowName);
            // A window that is missing or not a picture window yields an empty string.
            if (pw == null || !pw.PictureWindow)
                return string.Empty;

            // Coordinates outside 0 .. size − 1 return 4294967295, the largest 32-bit unsigned
            // value. No real pixel can produce it, since the packed form below tops out at
            // 16777215.
            if (x < 0 || y < 0 || x > (pw.BitmapSize.Width - 1) || y > (pw.BitmapSize.Height - 1))
                return "4294967295";

            Color colour;
            using (var graphics = pw.CreateGraphics())
            {
                // The stored bitmap is selected into a memory DC compatible with the window's DC
                // so GetPixel can read it. The previous selection is put back and the DC deleted
                // before the HDC is released to the Graphics.
                var hdc = graphics.GetHdc();
                var destDC = NativeMethods.CreateCompatibleDC(hdc);
                var hSrcBitmap = NativeMethods.SelectObject(destDC, pw.Bitmap(hdc));
                colour = NativeMethods.GetPixel(destDC, x, y).GetColor();
                NativeMethods.SelectObject(destDC, hSrcBitmap);
                NativeMethods.DeleteDC(destDC);
                graphics.ReleaseHdc();
            }

            // The colour is packed as blue × 65536 + green × 256 + red, the Win32 COLORREF layout
            // with red in the low byte. Pure red gives 255 and pure blue gives 16711680.
            return ((colour.B * 65536) + (colour.G * 256) + (colour.R)).ToString();
        }

        internal static string LineHeight(List<string> parameters)
        {
            // Arguments are the font name and the point size, which falls back to 9.
            var font = parameters[0];
            var pointSize = Num.ToInt(Num.ExtractNumber(parameters[1]), 9);
            int height;
            using (var bitmap = new Bitmap(1, 1))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    // Points are converted to pixels at the vertical DPI of a scratch bitmap: 9 pt
                    // at 96 DPI is 96 × 9 / 72 = 12, and 10 pt gives 13.33, rounded to 13.
                    var fontSize = (int)Math.Round(graphics.DpiY * pointSize / 72);
                    var hdc = graphics.GetHdc();
                    // The pixel size is passed negated. As a Win32 font height, a negative value
                    // asks for that character height rather than that cell height.
                    var hfont = Fonts.CreateFontObject(font, false, false, false, false, -fontSize);
                    var previousFont = NativeMethods.SelectObject(hdc, hfont);
                    // The font has to be selected into the DC before GetTextMetrics, because the
                    // metrics describe the currently selected font. tmHeight is ascent plus
                    // descent, the full line height.
                    NativeMethods.GetTextMetrics(hdc, out var tm);
                    height = tm.tmHeight;
                    // The previous font goes back into the DC before the created font is deleted,
                    // so a font is never deleted while still selected. The HDC is then released
                    // before the Graphics is disposed.
                    NativeMethods.SelectObject(hdc, previousFont);
                    NativeMethods.DeleteObject(hfont);
                    graphics.ReleaseHdc();
                }
            }

            return height.ToString();
        }

        internal static string Pic(List<string> parameters, string property)
        {
            // The property picks what is reported about the file in parameters[0], which is
            // resolved through Files.FindPath; the match ignores case.
            switch (property.ToLower())
            {
                case ".width":
                    // The image is loaded only to read a dimension and is disposed when the using
                    // block ends; a file that does not load as an image reports "0".
                    using (var image = Files.ImageFromFile(Files.FindPath(parameters[0])))
                    {
                        if (image == null)
                            return "0";

                        return image.Width.ToString();
                    }
                case ".height":
                    using (var image = Files.ImageFromFile(Files.FindPath(parameters[0])))
                    {
                        if (image == null)
                            return "0";

                        return image.Height.ToString();
                    }
                default:
                    try
                    {
                        // Any other property, an empty one included, returns the file's length in
                        // bytes. A missing or unreadable file, or any other exception, gives "0".
                        var info = new System.IO.FileInfo(Files.FindPath(parameters[0]));
                        return info.Length.ToString();
                    }
                    catch (Exception)
                    {
                        return "0";
                    }
            }
        }
        internal static void DrawCopy(string[] param, Script script, int line)
        {
            // m is the read position in param; element 0 is the command itself, so parsing starts
            // at 1. The layout is: [switches] firstWindow [colour if -t] x y w h secondWindow x y
            // [w h].
            int m = 1;
            var transparent = false;
            var pause = false;
            var highlight = false;
            var mode = false;
            var inverse = false;

            if ((m < param.Length) && (!string.IsNullOrEmpty(param[m])))
            {
                // Only a token that starts with '-' is a switch group. n suppresses the screen
                // update, h highlights, m selects halftone stretching, i uses MERGEPAINT, and t
                // reads a transparent colour; unknown letters are ignored.
                if (param[m][0] == '-')
                {
                    for (var i = 0; i < param[m].Length; i++)
                    {
                        switch (param[m][i])
                        {
                            case 'n':
                                pause = true;
                                break;
                            case 'h':
                                highlight = true;
                                break;
                            case 'm':
                                mode = true;
                                break;
                            case 'i':
                                inverse = true;
                                break;
                            case 't':
                                transparent = true;
                                break;
                        }
                    }
                    m++;
                }
            }

            // A switch group with nothing after it leaves no window name, which is reported as
            // missing parameters.
            if (m >= param.Length)
            {
                Scripting.ShowScriptError(script, "/drawcopy: " + Language.InsufficientParameters, line);
                return;
            }

            var n = param[m];
            m++;
            // Despite the names, the window read here is the one pixels are read from, and the
            // window read later as pwSource is the one written to; the blits below bear this out.
            var pw = WindowControl.GetFormWindow(n);
            if (pw == null || !pw.PictureWindow)
            {
                Scripting.ShowScriptError(script, "/drawcopy: " + Language.InvalidWindow, line);
                return;
            }
            // Naming only the window repaints it from its stored bitmap, which is how changes
            // drawn with -n are later shown.
            if (m >= param.Length)
            {
                //requested drawcopy on no params just refresh the image
                pw.RefreshBitmap();
                return;
            }

            var colour = "0";
            // The transparent colour is read only under -t. Otherwise it stays "0", and its parsed
            // value is never used for drawing.
            if (transparent && (m < param.Length))
            {
                colour = param[m];
                m++;
            }

            int x2;
            int y2;
            int w2;
            int h2;

            if (m < param.Length)
            {
                // The first rectangle, x2 y2 w2 h2, is the area read from the first window; each
                // of its values falls back to −1 when it does not parse.
                x2 = Num.ToInt(Num.ExtractNumber(param[m]), -1);
                m++;
            }
            else
            {
                Scripting.ShowScriptError(script, "/drawcopy: " + Language.InsufficientParameters, line);
                return;
            }

            if (m < param.Length)
            {
                y2 = Num.ToInt(Num.ExtractNumber(param[m]), -1);
                m++;
            }
            else
            {
                Scripting.ShowScriptError(script, "/drawcopy: " + Language.InsufficientParameters, line);
                return;
            }

            if (m < param.Length)
            {
                w2 = Num.ToInt(Num.ExtractNumber(param[m]), -1);
                m++;
            }
            else
            {
                Scripting.ShowScriptError(script, "/drawcopy: " + Language.InsufficientParameters, line);
                return;
            }

            if (m < param.Length)
            {
                h2 = Num.ToInt(Num.ExtractNumber(param[m]), -1);
                m++;
            }
            else
            {
                Scripting.ShowScriptError(script, "/drawcopy: " + Language.InsufficientParameters, line);
                return;
            }

            if (m >= param.Length)
            {
                Scripting.ShowScriptError(script, "/drawcopy: " + Language.InsufficientParameters, line);
                return;
            }

            // The second window must also be an open picture window, and it may be the same window
            // as the first.
            var pwSource = WindowControl.GetFormWindow(param[m]);
            m++;
            if (pwSource == null || !pwSource.PictureWindow)
            {
                Scripting.ShowScriptError(script, "/drawcopy: " + Language.InvalidWindow, line);
                return;
            }
            int x;
            int y;
            int ws = -1;
            int hs = -1;
            bool sw = false;
            bool sh = false;

            if (m < param.Length)
            {
                // x and y place the copy in the second window and fall back to 0.
                x = Num.ToInt(Num.ExtractNumber(param[m]), 0);
                m++;
            }
            else
            {
                Scripting.ShowScriptError(script, "/drawcopy: " + Language.InsufficientParameters, line);
                return;
            }

            if (m < param.Length)
            {
                y = Num.ToInt(Num.ExtractNumber(param[m]), 0);
                m++;
            }
            else
            {
                Scripting.ShowScriptError(script, "/drawcopy: " + Language.InsufficientParameters, line);
                return;
            }

            // A target width, and then a height, are optional. sw and sh record whether each was
            // given; when neither is, the copy keeps the source size w2 × h2.
            if (m < param.Length)
            {
                sw = true;
                ws = Num.ToInt(Num.ExtractNumber(param[m]), -1);
                m++;

                if (m < param.Length)
                {
                    sh = true;
                    hs = Num.ToInt(Num.ExtractNumber(param[m]), -1);
                }
            }

            // The transparent colour is read as RGB text, not as a palette index, because GetColor
            // is called with rgb set.
            var transColour = GetColor(colour, true);

            if (transparent)
            {
                // The masked copy has two variants: one where both rectangles live in one bitmap,
                // and one that reads from the first window's bitmap and writes into the second's.
                // A target size given only in part takes the missing side from the source.
                if (pw == pwSource)
                {
                    DrawTransparentSameWindow(pw, transColour, x2, y2, w2, h2, x, y, sw ? ws : w2, sh ? hs : h2, mode);
                }
                else
                {
                    DrawTransparentFromWindow(pw, pwSource, transColour, x2, y2, w2, h2, x, y, sw ? ws : w2, sh ? hs : h2, mode, pause);
                }
            }
            else
            {
                // The opaque copy selects the first window's stored bitmap into destDC, which
                // serves as the read side for every blit below.
                using (var ptrGraphicsDest = pw.CreateGraphics())
                {
                    var hdcDest = ptrGraphicsDest.GetHdc();
                    var destDC = NativeMethods.CreateCompatibleDC(hdcDest);
                    var hSrcBitmapDest = NativeMethods.SelectObject(destDC, pw.Bitmap(hdcDest));

                    // In one window the blits read and write the same DC. StretchBlt is used only
                    // when both target sizes were given; otherwise BitBlt copies at 1:1 with the
                    // source size.
                    if (pw == pwSource)
                    {
                        // The stretch mode and brush origin are set before stretching. With -m,
                        // HALFTONE averages pixels, and the brush origin has to be reset after
                        // changing to that mode.
                        NativeMethods.SetStretchBltMode(destDC, mode ? NativeMethods.STRETCH_HALFTONE : NativeMethods.STRETCH_DELETESCANS);
                        NativeMethods.SetBrushOrgEx(destDC, 0, 0, IntPtr.Zero);

                        if (sw && sh)
                        {
                            NativeMethods.StretchBlt(destDC, x, y, ws, hs, destDC, x2, y2, w2, h2,
                                inverse ? NativeMethods.TernaryRasterOperations.MERGEPAINT : NativeMethods.TernaryRasterOperations.SRCCOPY);
                        }
                        else
                        {
                            NativeMethods.BitBlt(destDC, x, y, w2, h2, destDC, x2, y2,
                                inverse ? NativeMethods.TernaryRasterOperations.MERGEPAINT : NativeMethods.TernaryRasterOperations.SRCCOPY);
                        }

                        // Without -n the same copy is repeated directly on the window's screen DC,
                        // so no RefreshBitmap is needed for the opaque copy.
                        if (!pause)
                        {
                            NativeMethods.SetStretchBltMode(hdcDest, mode ? NativeMethods.STRETCH_HALFTONE : NativeMethods.STRETCH_DELETESCANS);
                            NativeMethods.SetBrushOrgEx(hdcDest, 0, 0, IntPtr.Zero);

                            if (sw && sh)
                            {
                                NativeMethods.StretchBlt(hdcDest, x, y, ws, hs, hdcDest, x2, y2, w2, h2,
                                    inverse ? NativeMethods.TernaryRasterOperations.MERGEPAINT : NativeMethods.TernaryRasterOperations.SRCCOPY);
                            }
                            else
                            {
                                NativeMethods.BitBlt(hdcDest, x, y, w2, h2, hdcDest, x2, y2,
                                    inverse ? NativeMethods.TernaryRasterOperations.MERGEPAINT : NativeMethods.TernaryRasterOperations.SRCCOPY);
                            }
                        }
                    }
                    else
                    {
                        // For two windows, the second window's stored bitmap is selected into
                        // sourceDC, which receives the pixels despite its name, while destDC keeps
                        // the first window's bitmap as the read side.
                        using (var ptrGraphicsSource = pwSource.CreateGraphics())
                        {
                            var hdcSource = ptrGraphicsSource.GetHdc();
                            var sourceDC = NativeMethods.CreateCompatibleDC(hdcSource);
                            var hSrcBitmapSource = NativeMethods.SelectObject(sourceDC, pwSource.Bitmap(hdcSource));

                            NativeMethods.SetStretchBltMode(sourceDC, mode ? NativeMethods.STRETCH_HALFTONE : NativeMethods.STRETCH_DELETESCANS);
                            NativeMethods.SetBrushOrgEx(sourceDC, 0, 0, IntPtr.Zero);

                            if (sw && sh)
                            {
                                NativeMethods.StretchBlt(sourceDC, x, y, ws, hs, destDC, x2, y2, w2, h2,
                                    inverse ? NativeMethods.TernaryRasterOperations.MERGEPAINT : NativeMethods.TernaryRasterOperations.SRCCOPY);
                            }
                            else
                            {
                                NativeMethods.BitBlt(sourceDC, x, y, w2, h2, destDC, x2, y2,
                                    inverse ? NativeMethods.TernaryRasterOperations.MERGEPAINT : NativeMethods.TernaryRasterOperations.SRCCOPY);
                            }

                            // The screen of the second window is updated from the first window's
                            // stored bitmap, not from its own, so the result is the same as what
                            // went into its bitmap.
                            if (!pause)
                            {
                                NativeMethods.SetStretchBltMode(hdcSource, mode ? NativeMethods.STRETCH_HALFTONE : NativeMethods.STRETCH_DELETESCANS);
                                NativeMethods.SetBrushOrgEx(hdcSource, 0, 0, IntPtr.Zero);

                                if (sw && sh)
                                {
                                    NativeMethods.StretchBlt(hdcSource, x, y, ws, hs, destDC, x2, y2, w2, h2,
                                        inverse ? NativeMethods.TernaryRasterOperations.MERGEPAINT : NativeMethods.TernaryRasterOperations.SRCCOPY);
                                }
                                else
                                {
                                    NativeMethods.BitBlt(hdcSource, x, y, w2, h2, destDC, x2, y2,
                                        inverse ? NativeMethods.TernaryRasterOperations.MERGEPAINT : NativeMethods.TernaryRasterOperations.SRCCOPY);
                                }
                            }

                            NativeMethods.SelectObject(sourceDC, hSrcBitmapSource);
                            NativeMethods.DeleteDC(sourceDC);
                            ptrGraphicsSource.ReleaseHdc();
                        }
                    }

                    // Cleanup runs in reverse order of setup: the original bitmap goes back into
                    // the memory DC, the DC is deleted, and the HDC borrowed from the Graphics is
                    // released before the using block disposes it.
                    NativeMethods.SelectObject(destDC, hSrcBitmapDest);
                    NativeMethods.DeleteDC(destDC);
                    ptrGraphicsDest.ReleaseHdc();
                }
            }

            // Only the masked copy is finished with a refresh of the second window, since its
            // helpers write only to stored bitmaps; the opaque copy has already painted the
            // screen. With -n both leave the screen alone until a later refresh.
            if (!pause & transparent)
            {
                pwSource.RefreshBitmap();
            }

            // Highlighting marks the first-named window, the one read from, not the window that
            // received the pixels.
            if (highlight)
            {
                Highlight(pw);
            }
        }

        internal static void DrawReplace(string[] param, Script script, int line)
        {
            // Layout: [-rn] window replaceColour fillColour [x y w h]. With -r both colours are
            // read as RGB text; otherwise they are palette indices.
            var mirc = false;
            int m = 1;
            var paused = false;
            if ((m < param.Length) && (!string.IsNullOrEmpty(param[m])))
            {
                if (param[m][0] == '-')
                {
                    for (var x = 0; x < param[m].Length; x++)
                    {
                        switch (param[m][x])
                        {
                            case 'r':
                                mirc = true;
                                break;
                            case 'n':
                                paused = true;
                                break;
                        }
                    }
                    m++;
                }
            }

            if (m >= param.Length)
            {
                Scripting.ShowScriptError(script, "/drawreplace: " + Language.InsufficientParameters, line);
                return;
            }

            var n = param[m];
            m++;
            var pw = WindowControl.GetFormWindow(n);

            if (pw == null || !pw.PictureWindow)
            {
                Scripting.ShowScriptError(script, "/drawreplace: " + Language.InvalidWindow, line);
                return;
            }

            // Naming only the window repaints it, as in the other draw commands.
            if (m >= param.Length)
            {
                pw.RefreshBitmap();
                return;
            }

            var colorReplace = param[m];
            m++;
            if (m >= param.Length)
            {
                Scripting.ShowScriptError(script, "/drawreplace: " + Language.InsufficientParameters, line);
                return;
            }
            var colorFill = param[m];
            m++;
            var colorReplace2 = GetColor(colorReplace, mirc);
            var colorFill2 = GetColor(colorFill, mirc);
            var X = 0;
            var Y = 0;
            var W = pw.BitmapSize.Width;
            var H = pw.BitmapSize.Height;

            // The area is read only when all four numbers are present. With three or fewer, the
            // whole bitmap is used and the extra values are ignored. Each value that does not
            // parse keeps its whole-bitmap default.
            if (m + 3 < param.Length)
            {
                X = Num.ToInt(Num.ExtractNumber(param[m]), X); m++;
                Y = Num.ToInt(Num.ExtractNumber(param[m]), Y); m++;
                W = Num.ToInt(Num.ExtractNumber(param[m]), W); m++;
                H = Num.ToInt(Num.ExtractNumber(param[m]), H);
            }
            // ReplaceColor changes only the stored bitmap, so the screen is refreshed afterwards
            // unless -n was given; this command has no highlight switch.
            ReplaceColor(pw, X, Y, W, H, colorReplace2, colorFill2);

            if (!paused)
            {
                pw.RefreshBitmap();
            }
        }

        internal static void DrawSave(string[] param, Script script, int line)
        {
            // Needs at least the command plus one argument; the rest is checked after the switches
            // are read.
            if (param.Length < 2)
            {
                Scripting.ShowScriptError(script, "/drawsave: " + Language.InsufficientParameters, line);
                return;
            }

            // The arguments after the command are joined and re-split with Strings.SplitQuotes, so
            // a quoted file path containing spaces stays a single token.
            var m = Strings.SplitQuotes(string.Join(" ", param, 1, param.Length - 1), false);
            var i = 0;
            var depth = 24;
            long quality = 100;
            var section = false;
            var isvar = false;
            var type = -1;

            // Switches: B saves into a binary variable, S reads an area, bN sets colour depth, qN
            // sets quality, and FN picks a format by number. The digits after b, q or F are read
            // into the value; the loop then visits those digits too, but no case matches them.
            if ((i < m.Count) && (!string.IsNullOrEmpty(m[i])))
            {
                if (m[i][0] == '-')
                {
                    for (var x = 0; x < m[i].Length; x++)
                    {
                        switch (m[i][x])
                        {
                            case 'B':
                                {
                                    isvar = true;
                                    break;
                                }

                            case 'S':
                                {
                                    section = true;
                                    break;
                                }
                            case 'b':
                                {
                                    var end = x + 1;
                                    while ((end < m[i].Length) && (char.IsDigit(m[i][end])))
                                    {
                                        end++;
                                    }
                                    // "-b" with no digits parses an empty string, which falls back
                                    // to 0; 0 is not an accepted depth, so no colour-depth
                                    // parameter is sent.
                                    depth = Num.ToInt(m[i].Substring(x + 1, end - (x + 1)), 0);
                                    break;
                                }
                            case 'q':
                                {
                                    var end = x + 1;
                                    while ((end < m[i].Length) && (char.IsDigit(m[i][end])))
                                    {
                                        end++;
                                    }
                                    quality = Num.ToLong(m[i].Substring(x + 1, end - (x + 1)), 0);
                                    break;
                                }
                            case 'F':
                                {
                                    var end = x + 1;
                                    while ((end < m[i].Length) && (char.IsDigit(m[i][end])))
                                    {
                                        end++;
                                    }
                                    // Format numbers are mapped further down: 1 JPEG, 2 BMP, 3
                                    // EMF, 4 EXIF, 5 GIF, 6 Icon, 7 TIFF, 8 WMF; anything else
                                    // keeps PNG.
                                    type = Num.ToInt(m[i].Substring(x + 1, end - (x + 1)), 0);
                                    break;
                                }
                        }
                    }
                    i++;
                }
            }

            if (i >= m.Count)
            {
                Scripting.ShowScriptError(script, "/drawsave: " + Language.InsufficientParameters, line);
                return;
            }

            var n = m[i];
            i++;
            var pw = WindowControl.GetFormWindow(n);
            if (pw == null || !pw.PictureWindow)
            {
                Scripting.ShowScriptError(script, "/drawsave: " + Language.InvalidWindow, line);
                return;
            }

            // The saved area defaults to the whole stored bitmap.
            int X = 0, Y = 0, W = pw.BitmapSize.Width, H = pw.BitmapSize.Height;
            if (section)
            {
                // With -S, four numbers and a target must follow the window, so i + 5 tokens are
                // needed; fewer is an error.
                if (m.Count < i + 5)
                {
                    Scripting.ShowScriptError(script, "/drawsave: " + Language.InsufficientParameters, line);
                    return;
                }
                X = Num.ToInt(Num.ExtractNumber(m[i]), X); i++;
                Y = Num.ToInt(Num.ExtractNumber(m[i]), Y); i++;
                W = Num.ToInt(Num.ExtractNumber(m[i]), W); i++;
                H = Num.ToInt(Num.ExtractNumber(m[i]), H); i++;
            }

            // A command that names a window, with -S coordinates if requested, but no target
            // returns without an error message and saves nothing.
            if (i >= m.Count)
                return;

            // With -B the token is used as a variable name and must start with '&'; otherwise it
            // is resolved as a file path with Files.FindPath.
            var path = isvar ? m[i] : Files.FindPath(m[i]);

            if (script == null || (isvar && !path.StartsWith("&", StringComparison.Ordinal)))
            {
                Scripting.ShowScriptError(script, "/drawsave: " + Language.InvalidParameters, line);
                return;
            }

            try
            {
                // An existing file at the target is deleted before the format is chosen, so it is
                // gone by the time an unknown extension or a failed encode is reported.
                if (System.IO.File.Exists(path))
                {
                    System.IO.File.Delete(path);
                }
                var bitmap = false;
                var format = ImageFormat.Png;
                // An explicit -F number takes precedence over the file extension.
                if (type > -1)
                {
                    switch (type)
                    {
                        case 1:
                            format = ImageFormat.Jpeg;
                            break;
                        case 2:
                            format = ImageFormat.Bmp;
                            break;
                        case 3:
                            format = ImageFormat.Emf;
                            break;
                        case 4:
                            format = ImageFormat.Exif;
                            break;
                        case 5:
                            format = ImageFormat.Gif;
                            break;
                        case 6:
                            format = ImageFormat.Icon;
                            break;
                        case 7:
                            format = ImageFormat.Tiff;
                            break;
                        case 8:
                            format = ImageFormat.Wmf;
                            break;
                    }
                }
                else if (!isvar) //var file type has to be controlled by script, default is png
                {
                    if (path.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase) ||
                        path.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase))
                    {
                        format = ImageFormat.Jpeg;
                    }
                    else if (path.EndsWith(".bmp", StringComparison.OrdinalIgnoreCase) ||
                             path.EndsWith(".bitmap", StringComparison.OrdinalIgnoreCase))
                    {
                        format = ImageFormat.Bmp;
                    }
                    else if (path.EndsWith(".emf", StringComparison.OrdinalIgnoreCase))
                    {
                        format = ImageFormat.Emf;
                    }
                    else if (path.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                    {
                        format = ImageFormat.Png;
                    }
                    else if (path.EndsWith(".exif", StringComparison.OrdinalIgnoreCase))
                    {
                        format = ImageFormat.Exif;
                    }
                    else if (path.EndsWith(".gif", StringComparison.OrdinalIgnoreCase))
                    {
                        format = ImageFormat.Gif;
                    }
                    else if (path.EndsWith(".icon", StringComparison.OrdinalIgnoreCase) ||
                             path.EndsWith(".ico", StringComparison.OrdinalIgnoreCase))
                    {
                        format = ImageFormat.Icon;
                    }
                    else if (path.EndsWith(".tiff", StringComparison.OrdinalIgnoreCase))
                    {
                        format = ImageFormat.Tiff;
                    }
                    else if (path.EndsWith(".wmf", StringComparison.OrdinalIgnoreCase))
                    {
                        format = ImageFormat.Wmf;
                    }
                    else
                    {
                        // An unrecognised extension is reported as a save error and nothing is
                        // written.
                        Scripting.ShowScriptError(script, string.Format("/drawsave: " + Language.ErrrorSaving0_, path), line);
                        return;
                    }
                }

                // Only the standard depths 1, 4, 8, 16, 24 and 32 add a colour-depth parameter;
                // other values are dropped silently. The default is 24.
                switch (depth)
                {
                    case 1:
                    case 4:
                    case 8:
                    case 16:
                    case 24:
                    case 32:
                        bitmap = true;
                        break;
                }

                // The parameter array is sized to its contents: quality only, or quality plus
                // depth. Both values are passed as long, the type these encoder parameters carry.
                var parms = new EncoderParameters(bitmap ? 2 : 1);
                parms.Param[0] = new EncoderParameter(Encoder.Quality, quality);

                if (bitmap)
                {
                    parms.Param[1] = new EncoderParameter(Encoder.ColorDepth, (long)depth);
                }
                // For -B the encoder is always PNG, whatever -F said.
                var info = GetEncoder(isvar ? ImageFormat.Png : format);

                if (isvar)
                {
                    Image image;
                    if (pw.PictureWindow)
                    {
                        // GetBitmap copies the chosen area out of the stored bitmap, so a section
                        // save writes only that area.
                        image = pw.GetBitmap(X, Y, W, H);
                    }
                    else
                    {
                        image = pw.BackgroundImage;
                    }
                    // The image is encoded in memory, converted to base64 text, and the UTF-8
                    // bytes of that text are appended to the variable. Saving 3 bytes of image
                    // data adds 4 characters. Existing contents are kept, and the variable is
                    // created when absent.
                    using (var ms = new System.IO.MemoryStream())
                    {
                        image.Save(ms, info, parms);

                        if (!script.BinaryVariables.ContainsKey(path))
                        {
                            var newVar = new UserVariable(path);
                            script.BinaryVariables.Add(path, newVar);
                        }
                        script.BinaryVariables[path].Bvalue.AddRange(
                            System.Text.Encoding.UTF8.GetBytes(Convert.ToBase64String(ms.ToArray())));
                    }
                }
                else
                {
                    if (pw.PictureWindow)
                    {
                        // The file is written directly with the chosen encoder and parameters.
                        pw.GetBitmap(X, Y, W, H).Save(path, info, parms);
                    }
                    else // saving background image
                    {
                        pw.BackgroundImage.Save(path, info, parms);
                    }
                    
                }
            }
            catch (Exception e)
            {
                // Any failure, from deleting the old file through encoding, is logged with its
                // message and shown to the script as a save error naming the path.
                Tools.SDebug("DrawSave: " + path + " " + e.Message);
                Scripting.ShowScriptError(script, string.Format("/drawsave: " + Language.ErrrorSaving0_, path), line);
                return;
            }
        }

        internal static void DrawText(string[] param, Script script, int line)
        {
            // Layout after re-splitting: [switches] window colour [background if -b] [font [size]]
            // x y [w h if -c] text. Switches: b background, r RGB colours, p parse control codes,
            // n no screen update, o bold, c clip, h highlight, v text from a binary variable.
            var s = Strings.SplitQuotes(string.Join(" ", param, 1, param.Length - 1), true);
            var n = 0;
            var rgb = false;
            var bParseMirc = false;
            var background = false;
            var pause = false;
            var bold = false;
            var clip = false;
            var highlight = false;
            var varoutput = false;

            if ((n < s.Count) && (!string.IsNullOrEmpty(s[n])))
            {
                if (s[n][0] == '-')
                {
                    for (var i = 0; i < s[n].Length; i++)
                    {
                        switch (s[n][i])
                        {
                            case 'b':
                                {
                                    background = true;
                                    break;
                                }

                            case 'r':
                                {
                                    rgb = true;
                                    break;
                                }
                            case 'p':
                                {
                                    bParseMirc = true;
                                    break;
                                }
                            case 'n':
                                {
                                    pause = true;
                                    break;
                                }
                            case 'o':
                                {
                                    bold = true;
                                    break;
                                }
                            case 'c':
                                {
                                    clip = true;
                                    break;
                                }
                            case 'h':
                                {
                                    highlight = true;
                                    break;
                                }
                            case 'v':
                                {
                                    varoutput = true;
                                    break;
                                }
                        }
                    }
                    n++;
                }
            }

            if (n >= s.Count)
            {
                Scripting.ShowScriptError(script, "/drawtext: " + Language.InsufficientParameters, line);
                return;
            }

            var name = s[n];
            n++;
            var pw = WindowControl.GetFormWindow(name);

            if (pw == null || !pw.PictureWindow)
            {
                Scripting.ShowScriptError(script, "/drawtext: " + Language.InvalidWindow, line);
                return;
            }

            // Naming only the window repaints it from its stored bitmap.
            if (n >= s.Count)
            {
                pw.RefreshBitmap();
                return;
            }
            // The foreground colour is kept as text here and parsed with GetColor later, using the
            // -r setting.
            var colorForeground = s[n];
            n++;
            var colorBackground = string.Empty;

            if (background)
            {
                colorBackground = s[n];
                n++;
            }

            // The window's own font and size are used unless the next token is a font name.
            var fontName = pw.WindowFont;
            float fontSize = pw.WindowFontSize;

            // A non-numeric token at this position is taken as the font name, with quotes removed
            // by Strings.NoQt, and a numeric token right after it as the size. A numeric token
            // here is taken as X instead, and the window's font is kept.
            if ((n < s.Count) && !Num.IsNumeric(s[n]))
            {
                fontName = Strings.NoQt(s[n]);
                n++;

                if ((n < s.Count) && (Num.IsNumeric(s[n])))
                {
                    fontSize = (float)Num.ToDouble(Num.ExtractNumber(s[n]), -1);
                    // A negative size is converted from points to pixels at the main form's DPI:
                    // −12 at 96 DPI gives 96 × 12 / 72 = 16. If the DPI cannot be read, the size
                    // stays negative.
                    if (fontSize < 0)
                    {
                        try
                        {
                            using (var form = ZensaLix.Options.Options.MainForm.CreateGraphics())
                            {
                                fontSize = (float)Math.Round(form.DpiY * Math.Abs(fontSize) / 72, MidpointRounding.AwayFromZero);
                            }
                        }
                        catch
                        {
                        }

                    }
                    n++;
                }
            }
            // X and Y are required. w and h are read only under -c and only when numeric,
            // otherwise they stay 0, so the first non-numeric token starts the text.
            float X = 0, Y = 0, w = 0, h = 0;

            if (n < s.Count)
            {
                X = (float)Num.ToDouble(Num.ExtractNumber(s[n]), -1);
                n++;
            }
            else
            {
                Scripting.ShowScriptError(script, "/drawtext: " + Language.InsufficientParameters, line);
                return;
            }

            if (n < s.Count)
            {
                Y = (float)Num.ToDouble(Num.ExtractNumber(s[n]), -1);
                n++;

                if (clip)
                {
                    if ((n < s.Count) && (Num.IsNumeric(s[n])))
                    {
                        w = (float)Num.ToDouble(Num.ExtractNumber(s[n]), -1);
                        n++;
                    }
                    if ((n < s.Count) && (Num.IsNumeric(s[n])))
                    {
                        h = (float)Num.ToDouble(Num.ExtractNumber(s[n]), -1);
                        n++;
                    }
                }
            }

            // Every remaining token is joined with single spaces to form the text, so the text may
            // contain spaces without being quoted.
            var sb = new System.Text.StringBuilder();
            for (var i = n; i < s.Count; i++)
            {
                sb.Append(s[i]);
                if (i + 1 < s.Count)
                {
                    sb.Append(' ');
                }
            }

            var text = sb.ToString();
            if (string.IsNullOrEmpty(text))
            {
                Scripting.ShowScriptError(script, "/drawtext: " + Language.InsufficientParameters, line);
                return;
            }

            // With -v the first word of the text names a binary variable, and its bytes decoded as
            // UTF-8 replace the text entirely. Any further words are ignored, and an unknown
            // variable is an error.
            if (varoutput) // output binary variable
            {
                var param2 = text.Split(' ');
                if ((param2.Length < 1) || (!script.BinaryVariables.ContainsKey(param2[0])))
                {
                    Scripting.ShowScriptError(script, "/drawtext: " + Language.InvalidParameters, line);
                    return;
                }
                text = System.Text.Encoding.UTF8.GetString(script.BinaryVariables[param2[0]].Bvalue.ToArray());
            }
            // The stored bitmap is selected into destDC for the whole drawing, so every text run
            // goes into the bitmap and, unless -n, also to the window DC through the DrawString
            // helper.
            using (Graphics ptrGraphicsDest = pw.CreateGraphics())
            {
                var hdcDest = ptrGraphicsDest.GetHdc();
                var destDC = NativeMethods.CreateCompatibleDC(hdcDest);
                var hSrcBitmapDest = NativeMethods.SelectObject(destDC, pw.Bitmap(hdcDest));

                Color backColor;
                // Without -b, Color.Empty is passed on as the background for every run.
                if (!string.IsNullOrEmpty(colorBackground))
                {
                    backColor = GetColor(colorBackground, rgb);
                }
                else
                {
                    backColor = Color.Empty;
                }

                // Parsing cuts the text into runs at each control code. Before a code changes the
                // style, the pending run is drawn at X and X is advanced by its measured width, so
                // the next run starts right after it. Y never changes, so everything is drawn on
                // one line.
                if (bParseMirc)
                {
                    #region mIRC style parsing.

                    // The starting background is remembered, so a reset code or a bare colour code
                    // can restore it after colour codes changed it.
                    var cachedBackColor = backColor;

                    var defaultTextColor = GetColor(colorForeground, rgb);
                    var textColor = GetColor(colorForeground, rgb);
                    var bBold = false;
                    var bItalic = false;
                    var bUnderline = false;
                    var bStrikethrough = false;
                    // The style starts from the -o switch and is then changed by the toggle codes
                    // below.
                    var fs = bold ? FontStyle.Bold : FontStyle.Regular;
                    var bExtendedColor = false;
                    var highlightedColor = false;
                    var reverse = false;

                    // parse codes
                    var bText = new System.Text.StringBuilder();
                    for (var i = 0; i < text.Length; i++)
                    {
                        switch (text[i])
                        {
                            // Reverse swaps in the configured Background event colour as the text
                            // colour and the Normal event colour as the background, for every run
                            // drawn while it is on. A second reverse code turns it off.
                            case Constants.ReverseChar: // mirc reverse color
                                {
                                    if (bText.Length > 0)
                                    {
                                        DrawString(hdcDest, destDC, bText.ToString(), fontName, fontSize, fs,
                                            reverse ? ColorOptions.GetRealEventColor(EventNameColors.Background) : textColor,
                                            reverse ? ColorOptions.GetRealEventColor(EventNameColors.Normal) : backColor, X, Y, pause);
                                        // The run is measured with the same style it was drawn
                                        // with, before any toggle below changes fs, so X lands at
                                        // its right edge.
                                        SizeF sz = (SizeF)Fonts.MeasureString(destDC, null, bText.ToString(), fontName, fontSize, fs,
                                            pw.BitmapSize.Width, pw.BitmapSize.Height, out int off);
                                        X += sz.Width;
                                        bText.Length = 0;
                                    }

                                    reverse = !reverse;
                                    break;
                                }
                            // The reset code flushes the pending run and returns every setting to
                            // its starting value, bold from -o included.
                            case Constants.StopTags: //mIRC normal (reset all)
                                {
                                    if (bText.Length > 0)
                                    {
                                        DrawString(hdcDest, destDC, bText.ToString(), fontName, fontSize, fs,
                                            reverse ? ColorOptions.GetRealEventColor(EventNameColors.Background) : textColor,
                                            reverse ? ColorOptions.GetRealEventColor(EventNameColors.Normal) : backColor, X, Y, pause);
                                        SizeF sz = (SizeF)Fonts.MeasureString(destDC, null, bText.ToString(), fontName, fontSize, fs,
                                            pw.BitmapSize.Width, pw.BitmapSize.Height, out int off);
                                        X += sz.Width;
                                        bText.Length = 0;
                                    }

                                    fs = bold ? FontStyle.Bold : FontStyle.Regular;
                                    bBold = false;
                                    bItalic = false;
                                    bUnderline = false;
                                    bStrikethrough = false;
                                    textColor = defaultTextColor;
                                    backColor = cachedBackColor;
                                    bExtendedColor = false;
                                    highlightedColor = false;
                                    reverse = false;
                                    break;
                                }
                            case Constants.BoldChar: //mIRC bold toggle
                                {
                                    if (bText.Length > 0)
                                    {
                                        DrawString(hdcDest, destDC, bText.ToString(), fontName, fontSize, fs,
                                            reverse ? ColorOptions.GetRealEventColor(EventNameColors.Background) : textColor,
                                            reverse ? ColorOptions.GetRealEventColor(EventNameColors.Normal) : backColor, X, Y, pause);
                                        SizeF sz = (SizeF)Fonts.MeasureString(destDC, null, bText.ToString(), fontName, fontSize, fs,
                                            pw.BitmapSize.Width, pw.BitmapSize.Height, out int off);
                                        X += sz.Width;
                                        bText.Length = 0;
                                    }
                                    // bBold tracks bold codes separately from -o. With -o, the
                                    // first code leaves fs bold and sets bBold, and the second
                                    // clears bold through the XOR, so text after two bold codes is
                                    // regular.
                                    if (bBold) // toggle bold
                                    {
                                        fs ^= FontStyle.Bold;
                                        bBold = false;
                                    }
                                    else
                                    {
                                        fs |= FontStyle.Bold;
                                        bBold = true;
                                    }
                                    break;
                                }
                            case Constants.UnderLineChar: //mIRC underline toggle
                                {
                                    if (bText.Length > 0)
                                    {
                                        DrawString(hdcDest, destDC, bText.ToString(), fontName, fontSize, fs,
                                            reverse ? ColorOptions.GetRealEventColor(EventNameColors.Background) : textColor,
                                            reverse ? ColorOptions.GetRealEventColor(EventNameColors.Normal) : backColor, X, Y, pause);
                                        SizeF sz = (SizeF)Fonts.MeasureString(destDC, null, bText.ToString(), fontName, fontSize, fs,
                                            pw.BitmapSize.Width, pw.BitmapSize.Height, out int off);
                                        X += sz.Width;
                                        bText.Length = 0;
                                    }
                                    // Underline, italic and strikethrough below use the same
                                    // toggle pattern: OR sets the style bit, and XOR on the next
                                    // code clears it.
                                    if (bUnderline) // toggle Underline
                                    {
                                        fs ^= FontStyle.Underline;
                                        bUnderline = false;
                                    }
                                    else
                                    {
                                        fs |= FontStyle.Underline;
                                        bUnderline = true;
                                    }
                                    break;
                                }
                            case Constants.ItalicChar: //mIRC italic toggle
                                {
                                    if (bText.Length > 0)
                                    {
                                        DrawString(hdcDest, destDC, bText.ToString(), fontName, fontSize, fs,
                                            reverse ? ColorOptions.GetRealEventColor(EventNameColors.Background) : textColor,
                                            reverse ? ColorOptions.GetRealEventColor(EventNameColors.Normal) : backColor, X, Y, pause);
                                        SizeF sz = (SizeF)Fonts.MeasureString(destDC, null, bText.ToString(), fontName, fontSize, fs,
                                            pw.BitmapSize.Width, pw.BitmapSize.Height, out int off);
                                        X += sz.Width;
                                        bText.Length = 0;
                                    }
                                    if (bItalic) // toggle italic
                                    {
                                        fs ^= FontStyle.Italic;
                                        bItalic = false;
                                    }
                                    else
                                    {
                                        fs |= FontStyle.Italic;
                                        bItalic = true;
                                    }
                                    break;
                                }
                            case Constants.StrikeChar: //mIRC strikethrough toggle
                                {
                                    if (bText.Length > 0)
                                    {
                                        DrawString(hdcDest, destDC, bText.ToString(), fontName, fontSize, fs,
                                            reverse ? ColorOptions.GetRealEventColor(EventNameColors.Background) : textColor,
                                            reverse ? ColorOptions.GetRealEventColor(EventNameColors.Normal) : backColor, X, Y, pause);
                                        SizeF sz = (SizeF)Fonts.MeasureString(destDC, null, bText.ToString(), fontName, fontSize, fs,
                                            pw.BitmapSize.Width, pw.BitmapSize.Height, out int off);
                                        X += sz.Width;
                                        bText.Length = 0;
                                    }
                                    if (bStrikethrough) // toggle strikethrough
                                    {
                                        fs ^= FontStyle.Strikeout;
                                        bStrikethrough = false;
                                    }
                                    else
                                    {
                                        fs |= FontStyle.Strikeout;
                                        bStrikethrough = true;
                                    }
                                    break;
                                }
                            // The two extended colour codes take six hex digits, optionally
                            // followed by ',' and six more for the background. Each hex colour is
                            // turned into a palette index by Messages.CacheColor, which returns −1
                            // when it cannot.
                            case Constants.ColorChar2: //extended color parsing
                            case Constants.ColorChar3: //extended mIRC color parsing
                                {
                                    if (bText.Length > 0)
                                    {
                                        DrawString(hdcDest, destDC, bText.ToString(), fontName, fontSize, fs,
                                            reverse ? ColorOptions.GetRealEventColor(EventNameColors.Background) : textColor,
                                            reverse ? ColorOptions.GetRealEventColor(EventNameColors.Normal) : backColor, X, Y, pause);
                                        SizeF sz = (SizeF)Fonts.MeasureString(destDC, null, bText.ToString(), fontName, fontSize, fs,
                                            pw.BitmapSize.Width, pw.BitmapSize.Height, out int off);
                                        X += sz.Width;
                                        bText.Length = 0;
                                    }

                                    // A colour set by an earlier colour code is cleared to the
                                    // default first, so a code with no valid colour after it ends
                                    // the colour.
                                    if (bExtendedColor) // reset color to default
                                    {
                                        textColor = defaultTextColor;
                                        bExtendedColor = false;
                                    }

                                    short foreIndex = -1;
                                    short backIndex = -1;
                                    // The bound check requires all six digits to exist after the
                                    // code; a shorter tail is left to be drawn as ordinary text.
                                    if (i + 6 < text.Length)
                                    {
                                        var s2 = text.Substring(i + 1, 6);

                                        if (Strings.IsHex(s2))
                                        {
                                            i++; // only increment if got this far
                                            bExtendedColor = true;
                                            foreIndex = Messages.CacheColor(s2);
                                            if (foreIndex == -1)
                                            {
                                                bExtendedColor = false;
                                            }

                                            // The two steps leave i on the last foreground digit.
                                            // For code + "AABBCC,DDEEFF" + "x" at index 0, i
                                            // becomes 6, the ',' is at 7, the background digits
                                            // are at 8 to 13, i ends at 13, and the loop resumes
                                            // at "x".
                                            i += 6 - 1; // we incremented past the last number
                                            if (i + 7 < text.Length && text[i + 1] == ',')
                                            {
                                                s2 = text.Substring(i + 2, 6);
                                                if (Strings.IsHex(s2))
                                                {
                                                    highlightedColor = true;
                                                    backIndex = Messages.CacheColor(s2);
                                                    if (backIndex == -1)
                                                    {
                                                        highlightedColor = false;
                                                    }
                                                    i += 7;
                                                }
                                            }
                                        }
                                    }

                                    // A foreground sets textColor; a background, if given,
                                    // also sets backColor.
                                    if (foreIndex > -1)
                                    {
                                        textColor =
                                            Messages.OrgMessageColors[foreIndex];

                                        if (backIndex > -1)
                                        {
                                            backColor = Messages.OrgMessageColors[backIndex];
                                        }
                                    }

                                    break;
                                }
                            // The classic colour code takes one or two decimal digits for the
                            // foreground and optionally ',' with one or two more for the
                            // background. Digits are read by position, and i is left on the last
                            // digit consumed.
                            case Constants.ColorChar: //mIRC color parsing
                                {
                                    if (bText.Length > 0)
                                    {
                                        DrawString(hdcDest, destDC, bText.ToString(), fontName, fontSize, fs,
                                            reverse ? ColorOptions.GetRealEventColor(EventNameColors.Background) : textColor,
                                            reverse ? ColorOptions.GetRealEventColor(EventNameColors.Normal) : backColor, X, Y, pause);
                                        SizeF sz = (SizeF)Fonts.MeasureString(destDC, null, bText.ToString(), fontName, fontSize, fs,
                                            pw.BitmapSize.Width, pw.BitmapSize.Height, out int off);
                                        X += sz.Width;
                                        bText.Length = 0;
                                    }

                                    if (bExtendedColor) // reset color to default
                                    {
                                        textColor = defaultTextColor;
                                        bExtendedColor = false;
                                    }

                                    /* --- PARSE COLOR INDEX --- */
                                    var foreIndex = -1;
                                    var backIndex = -1;
                                    // For code + "4,12x" the foreground is 4, i then skips the ','
                                    // onto '1', reads 12 as the background, stops on '2', and
                                    // drawing resumes at 'x'. A ',' not followed by a digit stays
                                    // in the text.
                                    if ((i + 1 < text.Length) && (char.IsNumber(text[i + 1])))
                                    {
                                        bExtendedColor = true;
                                        i++;

                                        //check if number is 2 chars long
                                        if (i + 1 < text.Length && (char.IsNumber(text[i + 1])))
                                        {
                                            if (!int.TryParse(text[i].ToString() + text[i + 1].ToString(), out foreIndex))
                                                foreIndex = -1;
                                            i++;
                                        }
                                        else if (!int.TryParse(text[i].ToString(), out foreIndex))
                                            foreIndex = -1;

                                        if ((i + 1 < text.Length) && text[i + 1] == ',')
                                        {
                                            if ((i + 2 < text.Length) && char.IsNumber(text[i + 2]))
                                            {
                                                i++;
                                                highlightedColor = true;
                                                i++;

                                                if (i + 1 < text.Length && (char.IsNumber(text[i + 1])))
                                                {
                                                    if (!int.TryParse(text[i].ToString() + text[i + 1].ToString(), out backIndex))
                                                        backIndex = -1;
                                                    i++;
                                                }
                                                else if (!int.TryParse(text[i].ToString(), out backIndex))
                                                    backIndex = -1;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A bare colour code with no digits restores the starting
                                        // background if a colour code had set one. The text colour
                                        // was already reset above when an earlier code had changed
                                        // it.
                                        if (highlightedColor)
                                        {
                                            highlightedColor = false;
                                            backColor = cachedBackColor;
                                        }
                                    }

                                    // Palette indices look up Messages.OrgMessageColors. A
                                    // background is applied only when a foreground was also
                                    // parsed.
                                    if (foreIndex > -1)
                                    {
                                        textColor = Messages.OrgMessageColors[foreIndex];

                                        if (backIndex > -1)
                                        {
                                            backColor = Messages.OrgMessageColors[backIndex];
                                        }
                                    }
                                    break;
                                }
                            default:
                                {
                                    bText.Append(text[i]);
                                    break;
                                }
                        }
                    }

                    //draw whatever left over
                    if (bText.Length > 0)
                    {
                        // The last run is drawn after the loop. X is not advanced, since nothing
                        // follows it.
                        DrawString(hdcDest, destDC, bText.ToString(), fontName, fontSize, fs,
                            reverse ? ColorOptions.GetRealEventColor(EventNameColors.Background) : textColor,
                            reverse ? ColorOptions.GetRealEventColor(EventNameColors.Normal) : backColor, X, Y, pause);
                    }
                    #endregion
                }
                else //drawing text with mirc style controls stripped out first before drawing
                {
                    // Without -p, control codes are stripped first and the text is drawn in one
                    // call. -c hands X, Y, w and h, truncated to int, to the clipped drawing
                    // routine, with w and h being 0 when they were not given.
                    if (clip)
                    {
                        Fonts.DrawClippedString(destDC, null, Strings.StripAll(text), fontName,
                            fontSize, bold ? FontStyle.Bold : FontStyle.Regular, GetColor(colorForeground, rgb),
                             backColor, (int)X, (int)Y, (int)w, (int)h);

                        // The clipped text is drawn into the bitmap first, and then again on the
                        // window DC unless -n.
                        if (!pause)
                        {
                            Fonts.DrawClippedString(hdcDest, null, Strings.StripAll(text), fontName,
                                fontSize, bold ? FontStyle.Bold : FontStyle.Regular, GetColor(colorForeground, rgb),
                                 backColor, (int)X, (int)Y, (int)w, (int)h);
                        }
                    }
                    else
                    {
                        DrawString(hdcDest, destDC, Strings.StripAll(text), fontName, fontSize,
                            bold ? FontStyle.Bold : FontStyle.Regular, GetColor(colorForeground, rgb),
                            backColor, X, Y, pause);
                    }
                }
                // cleanup
                NativeMethods.SelectObject(destDC, hSrcBitmapDest);
                NativeMethods.DeleteDC(destDC);
                ptrGraphicsDest.ReleaseHdc();
            }

            // Highlighting runs only after the drawing is complete.
            if (highlight)
            {
                Highlight(pw);
            }
        }

        private static void DrawString(IntPtr hdc, IntPtr hdcMem, string text, string font, float fontsize, FontStyle fontStyle, Color frontColor, Color backColor, float X, float Y, bool pause)
        {
            // The bitmap copy is always drawn, so a later RefreshBitmap shows the text even when
            // -n skipped the screen.
            Fonts.DrawString(hdcMem, null, text, font, fontsize, fontStyle, frontColor, backColor, X, Y, true);
            if (!pause)
            {
                // The second call draws the same text with the same arguments directly on the
                // window DC, which is what makes the text appear without a refresh.
                Fonts.DrawString(hdc, null, text, font, fontsize, fontStyle, frontColor, backColor, X, Y, true);
            }
        }

        internal static void DrawFill(string[] param, Script script, int line)
        {
            // Layout: [-rnshi] window fillColour borderColour x y. The single-letter locals are b
            // (read index), y (the -r switch), h and col (the two colour tokens), and fl and fh
            // (the start point).
            var b = 1;
            var m = "";
            var y = false;
            var pause = false;
            var sur = false;
            var highlight = false;
            var usrop = false;

            // Switches: r reads the colours as RGB, n skips the refresh, s fills by surface
            // colour, h highlights, and i uses the NOTXORPEN mix mode.
            if ((b < param.Length) && (!string.IsNullOrEmpty(param[b])))
            {
                if (param[b][0] == '-')
                {
                    for (var x = 0; x < param[b].Length; x++)
                    {
                        switch (param[b][x])
                        {
                            case 'r':
                                {
                                    y = true;
                                    break;
                                }
                            case 'n':
                                {
                                    pause = true;
                                    break;
                                }
                            case 's':
                                {
                                    sur = true;
                                    break;
                                }
                            case 'h':
                                {
                                    highlight = true;
                                    break;
                                }
                            case 'i':
                                {
                                    usrop = true;
                                    break;
                                }
                        }
                    }
                    b++;
                }
            }
            if (b >= param.Length)
            {
                Scripting.ShowScriptError(script, "/drawfill: " + Language.InsufficientParameters, line);
                return;
            }

            var f = param[b];
            b++;
            var pw = WindowControl.GetFormWindow(f);

            if (pw == null || !pw.PictureWindow)
            {
                Scripting.ShowScriptError(script, "/drawfill: " + Language.InvalidWindow, line);
                return;
            }

            // Naming only the window repaints it.
            if (b >= param.Length)
            {
                pw.RefreshBitmap();
                return;
            }

            // Four tokens must follow the window name: two colours and the start point.
            if (b + 3 >= param.Length)
            {
                Scripting.ShowScriptError(script, "/drawfill: " + Language.InsufficientParameters, line);
                return;
            }

            var h = param[b];
            b++;
            var col = param[b];
            b++;
            // The start point falls back to 0,0 when it does not parse.
            var fl = Num.ToInt(Num.ExtractNumber(param[b]), 0);
            b++;
            var fh = Num.ToInt(Num.ExtractNumber(param[b]), 0);
            m = h;
            var fc = GetColor(m, y);
            var fc2 = GetColor(col, y);

            using (var ptrGraphic = pw.CreateGraphics())
            {
                var hdc = ptrGraphic.GetHdc();
                var destDC = NativeMethods.CreateCompatibleDC(hdc);
                var hSrcBitmapDest = NativeMethods.SelectObject(destDC, pw.Bitmap(hdc));
                // The previous mix mode is saved so it can be put back after the fill.
                var ptrCurrentBrush = (NativeMethods.BinaryRasterOperations)NativeMethods.SetROP2(destDC, usrop ? NativeMethods.BinaryRasterOperations.R2_NOTXORPEN : NativeMethods.BinaryRasterOperations.R2_COPYPEN);
                // The fill uses a solid brush of the first colour, selected into the DC because
                // ExtFloodFill paints with the currently selected brush.
                var hBrush = NativeMethods.CreateSolidBrush((uint)ColorTranslator.ToWin32(fc));
                var hPrev = NativeMethods.SelectObject(destDC, hBrush);
                // Fill type 0 is FLOODFILLBORDER, which spreads from the start point until it
                // meets the second colour. With -s, type 1 is FLOODFILLSURFACE, which fills every
                // connected pixel of the second colour.
                NativeMethods.ExtFloodFill(destDC, fl, fh, (uint)ColorTranslator.ToWin32(fc2), (uint)(sur ? 1 : 0));
                // The previous brush is reselected before the created brush is deleted, so a GDI
                // object is never deleted while it is still selected.
                NativeMethods.SelectObject(destDC, hPrev);
                NativeMethods.DeleteObject(hBrush);
                NativeMethods.SetROP2(destDC, ptrCurrentBrush);
                NativeMethods.SelectObject(destDC, hSrcBitmapDest);
                NativeMethods.DeleteDC(destDC);
                ptrGraphic.ReleaseHdc();
            }

            // The fill touches only the stored bitmap, so without -n the window is refreshed to
            // show it.
            if (!pause)
            {
                pw.RefreshBitmap();
            }

            if (highlight)
            {
                Highlight(pw);
            }
        }

        internal static void DrawRect(string[] param, Script script, int line)
        {
            // Layout: [-rnfecdhi] window colour lineWidth then groups of x y w h; with -d each
            // group may carry two more numbers for the corner ellipse. Switches: r RGB, n no
            // refresh, f fill, e ellipse, c dotted focus box, d rounded corners, h highlight, i
            // NOTXORPEN mix.
            int x = 1;
            var fill = false;
            var ellipse = false;
            var pause = false;
            var rgb = false;
            var focus = false;
            var highlight = false;
            var inverse = false;
            var rounded = false;

            if ((x < param.Length) && (!string.IsNullOrEmpty(param[x])))
            {
                if (param[x][0] == '-')
                {
                    for (var a = 0; a < param[x].Length; a++)
                    {
                        switch (param[x][a])
                        {
                            case 'r':
                                {
                                    rgb = true;
                                    break;
                                }
                            case 'n':
                                {
                                    pause = true;
                                    break;
                                }
                            case 'f':
                                {
                                    fill = true;
                                    break;
                                }
                            case 'e':
                                {
                                    ellipse = true;
                                    break;
                                }
                            case 'c':
                                {
                                    focus = true;
                                    break;
                                }
                            case 'h':
                                {
                                    highlight = true;
                                    break;
                                }
                            case 'i':
                                {
                                    inverse = true;
                                    break;
                                }
                            case 'd':
                                {
                                    rounded = true;
                                    break;
                                }
                        }
                    }
                    x++;
                }
            }

            if (x >= param.Length)
            {
                Scripting.ShowScriptError(script, "/drawrect: " + Language.InsufficientParameters, line);
                return;
            }

            var name = param[x];
            x++;
            var pw = WindowControl.GetFormWindow(name);

            if (pw == null || !pw.PictureWindow)
            {
                Scripting.ShowScriptError(script, "/drawrect: " + Language.InvalidWindow, line);
                return;
            }

            if (x >= param.Length)
            {
                pw.RefreshBitmap();
                return;
            }

            // At least a colour, a line width and one full group of four must follow the window.
            if (x + 5 >= param.Length)
            {
                Scripting.ShowScriptError(script, "/drawrect: " + Language.InsufficientParameters, line);
                return;
            }
            var col = param[x];
            x++;

            // A line width that does not parse becomes −1 and is passed on to CreatePen as is.
            var lw = Num.ToInt(Num.ExtractNumber(param[x]), -1);
            x++;

            var penColor = GetColor(col, rgb);
            // Rec figures
            for (var xy = x; xy < param.Length; xy += 4)
            {
                // Each group is read from xy onwards. A missing w or h stays 0, so a trailing
                // partial group still draws a shape.
                var l = Num.ToInt(Num.ExtractNumber(param[xy]), -1);
                var t = 0;
                var w = 0;
                var hh = 0;
                // The x2 and y2 copies move the origin by half the line width, and w2 and h2
                // shrink by the full width unless filling. Math.Round rounds halves to even: width
                // 4 shifts by 2, width 3 by 2, and width 5 also by 2.
                var x2 = Num.ToInt(Num.ExtractNumber(param[xy]), -1) + (int)Math.Round((double)lw / 2);
                var y2 = 0;
                var w2 = 0;
                var h2 = 0;

                if (xy + 1 < param.Length)
                {
                    t = Num.ToInt(Num.ExtractNumber(param[xy + 1]), -1);
                    y2 = Num.ToInt(Num.ExtractNumber(param[xy + 1]), -1) + (int)Math.Round((double)lw / 2);
                }

                if (xy + 2 < param.Length)
                {
                    w = Num.ToInt(Num.ExtractNumber(param[xy + 2]), -1);
                    w2 = Num.ToInt(Num.ExtractNumber(param[xy + 2]), -1) - (fill ? 0 : lw);
                }
                if (xy + 3 < param.Length)
                {
                    hh = Num.ToInt(Num.ExtractNumber(param[xy + 3]), -1);
                    h2 = Num.ToInt(Num.ExtractNumber(param[xy + 3]), -1) - (fill ? 0 : lw);
                }

                var x2D = 25;
                // With -d the corner width and then the height are read right after the group. xy
                // is advanced once for each value read, so together with the loop's step of 4 the
                // next group starts right after them.
                if (rounded && xy + 4 < param.Length)
                {
                    x2D = Num.ToInt(Num.ExtractNumber(param[xy + 4]), 15);
                    xy++;
                }

                var y2D = 15;
                if (rounded && xy + 4 < param.Length)
                {
                    y2D = Num.ToInt(Num.ExtractNumber(param[xy + 4]), 15);
                    xy++;
                }

                // Corner sizes are kept at least 1. The defaults are 25 and 15 when absent, and 15
                // for a value that does not parse.
                if (x2D < 1)
                {
                    x2D = 1;
                }
                if (y2D < 1)
                {
                    y2D = 1;
                }

                // The focus box is drawn with GDI+ onto a full copy of the stored bitmap, which is
                // then copied back whole without touching the screen. The refresh at the end makes
                // it visible.
                if (focus)
                {
                    using (Bitmap fc = pw.GetBitmap(0, 0, pw.BitmapSize.Width, pw.BitmapSize.Height))
                    {
                        using (Graphics g = Graphics.FromImage(fc))
                        {
                            DrawFocus(g, new Rectangle(x2, y2, w2, h2), penColor, lw);
                        }

                        DrawBitmap(pw, fc, 0, 0, pw.BitmapSize.Width, pw.BitmapSize.Height, 0, 0, pw.BitmapSize.Width, pw.BitmapSize.Height, false, inverse, false);
                    }
                }
                else if (rounded && fill)
                {
                    // Each GDI branch below has the same shape: select the bitmap, set the mix
                    // mode, select a brush and pen, draw, then undo each selection in reverse
                    // order and delete what was created.
                    using (System.Drawing.Graphics ptrGraphic = pw.CreateGraphics())
                    {
                        var hdc = ptrGraphic.GetHdc();
                        var destDC = NativeMethods.CreateCompatibleDC(hdc);
                        var hSrcBitmapDest = NativeMethods.SelectObject(destDC, pw.Bitmap(hdc));
                        var ptrCurrentBrushDest = (NativeMethods.BinaryRasterOperations)NativeMethods.SetROP2(destDC, inverse ? NativeMethods.BinaryRasterOperations.R2_NOTXORPEN : NativeMethods.BinaryRasterOperations.R2_COPYPEN);
                        var hBrushDest = NativeMethods.CreateSolidBrush((uint)ColorTranslator.ToWin32(penColor));
                        var brushDest = NativeMethods.SelectObject(destDC, hBrushDest);
                        var hPenDest = NativeMethods.CreatePen(NativeMethods.PenStyle.PS_SOLID, lw, (uint)ColorTranslator.ToWin32(penColor));
                        var penDest = NativeMethods.SelectObject(destDC, hPenDest);

                        var rect = new Rectangle(l, t, w, hh);
                        // RoundRect, like Rectangle and Ellipse below, takes corner coordinates;
                        // Rectangle.Right and Bottom are l + w and t + hh, so a group 10 10 50 20
                        // draws from 10,10 to 60,30.
                        NativeMethods.RoundRect(destDC, rect.Left, rect.Top, rect.Right, rect.Bottom, x2D, y2D);
                        NativeMethods.SetROP2(destDC, ptrCurrentBrushDest);
                        NativeMethods.SelectObject(destDC, brushDest);
                        NativeMethods.DeleteObject(hBrushDest);
                        NativeMethods.SelectObject(destDC, penDest);
                        NativeMethods.DeleteObject(hPenDest);
                        NativeMethods.SelectObject(destDC, hSrcBitmapDest);
                        NativeMethods.DeleteDC(destDC);
                        ptrGraphic.ReleaseHdc();
                    }
                }
                else if (rounded)
                {
                    using (System.Drawing.Graphics ptrGraphic = pw.CreateGraphics())
                    {
                        var hdc = ptrGraphic.GetHdc();
                        var destDC = NativeMethods.CreateCompatibleDC(hdc);
                        var hSrcBitmapDest = NativeMethods.SelectObject(destDC, pw.Bitmap(hdc));
                        var ptrCurrentBrushDest = (NativeMethods.BinaryRasterOperations)NativeMethods.SetROP2(destDC, inverse ? NativeMethods.BinaryRasterOperations.R2_NOTXORPEN : NativeMethods.BinaryRasterOperations.R2_COPYPEN);
                        // The stock hollow brush leaves the inside untouched, so only the pen
                        // outline is drawn.
                        IntPtr hBrushDest = NativeMethods.GetStockObject(NativeMethods.StockObjects.NULL_BRUSH);
                        var brushDest = NativeMethods.SelectObject(destDC, hBrushDest);
                        var hPenDest = NativeMethods.CreatePen(NativeMethods.PenStyle.PS_SOLID, lw, (uint)ColorTranslator.ToWin32(penColor));
                        var penDest = NativeMethods.SelectObject(destDC, hPenDest);

                        var rect = new Rectangle(l, t, w, hh);
                        NativeMethods.RoundRect(destDC, rect.Left, rect.Top, rect.Right, rect.Bottom, x2D, y2D);
                        NativeMethods.SetROP2(destDC, ptrCurrentBrushDest);
                        NativeMethods.SelectObject(destDC, brushDest);
                        NativeMethods.DeleteObject(hBrushDest);
                        NativeMethods.SelectObject(destDC, penDest);
                        NativeMethods.DeleteObject(hPenDest);
                        NativeMethods.SelectObject(destDC, hSrcBitmapDest);
                        NativeMethods.DeleteDC(destDC);
                        ptrGraphic.ReleaseHdc();
                    }
                }
                else if (ellipse && fill)
                {
                    using (System.Drawing.Graphics ptrGraphic = pw.CreateGraphics())
                    {
                        var hdc = ptrGraphic.GetHdc();
                        var destDC = NativeMethods.CreateCompatibleDC(hdc);
                        var hSrcBitmapDest = NativeMethods.SelectObject(destDC, pw.Bitmap(hdc));
                        var ptrCurrentBrushDest = (NativeMethods.BinaryRasterOperations)NativeMethods.SetROP2(destDC, inverse ? NativeMethods.BinaryRasterOperations.R2_NOTXORPEN : NativeMethods.BinaryRasterOperations.R2_COPYPEN);
                        var hBrushDest = NativeMethods.CreateSolidBrush((uint)ColorTranslator.ToWin32(penColor));
                        var brushDest = NativeMethods.SelectObject(destDC, hBrushDest);
                        var hPenDest = NativeMethods.CreatePen(NativeMethods.PenStyle.PS_SOLID, lw, (uint)ColorTranslator.ToWin32(penColor));
                        var penDest = NativeMethods.SelectObject(destDC, hPenDest);

                        var rect = new Rectangle(l, t, w, hh);
                        NativeMethods.Ellipse(destDC, rect.Left, rect.Top, rect.Right, rect.Bottom);
                        NativeMethods.SetROP2(destDC, ptrCurrentBrushDest);
                        NativeMethods.SelectObject(destDC, brushDest);
                        NativeMethods.DeleteObject(hBrushDest);
                        NativeMethods.SelectObject(destDC, penDest);
                        NativeMethods.DeleteObject(hPenDest);
                        NativeMethods.SelectObject(destDC, hSrcBitmapDest);
                        NativeMethods.DeleteDC(destDC);
                        ptrGraphic.ReleaseHdc();
                    }
                }
                else if (ellipse)
                {
                    using (System.Drawing.Graphics ptrGraphic = pw.CreateGraphics())
                    {
                        var hdc = ptrGraphic.GetHdc();
                        var destDC = NativeMethods.CreateCompatibleDC(hdc);
                        var hSrcBitmapDest = NativeMethods.SelectObject(destDC, pw.Bitmap(hdc));
                        var ptrCurrentBrushDest = (NativeMethods.BinaryRasterOperations)NativeMethods.SetROP2(destDC, inverse ? NativeMethods.BinaryRasterOperations.R2_NOTXORPEN : NativeMethods.BinaryRasterOperations.R2_COPYPEN);
                        var hPenDest = NativeMethods.CreatePen(NativeMethods.PenStyle.PS_SOLID, lw, (uint)ColorTranslator.ToWin32(penColor));
                        var penDest = NativeMethods.SelectObject(destDC, hPenDest);
                        IntPtr hBrushDest = NativeMethods.GetStockObject(NativeMethods.StockObjects.NULL_BRUSH);
                        var brushDest = NativeMethods.SelectObject(destDC, hBrushDest);

                        var rect = new Rectangle(l, t, w, hh);
                        NativeMethods.Ellipse(destDC, rect.Left, rect.Top, rect.Right, rect.Bottom);
                        NativeMethods.SetROP2(destDC, ptrCurrentBrushDest);
                        NativeMethods.SelectObject(destDC, brushDest);
                        NativeMethods.DeleteObject(hBrushDest);
                        NativeMethods.SelectObject(destDC, penDest);
                        NativeMethods.DeleteObject(hPenDest);
                        NativeMethods.SelectObject(destDC, hSrcBitmapDest);
                        NativeMethods.DeleteDC(destDC);
                        ptrGraphic.ReleaseHdc();
                    }
                }
                else if (fill)
                {
                    using (System.Drawing.Graphics ptrGraphic = pw.CreateGraphics())
                    {
                        var hdc = ptrGraphic.GetHdc();
                        var destDC = NativeMethods.CreateCompatibleDC(hdc);
                        var hSrcBitmapDest = NativeMethods.SelectObject(destDC, pw.Bitmap(hdc));
                        var ptrCurrentBrushDest = (NativeMethods.BinaryRasterOperations)NativeMethods.SetROP2(destDC, inverse ? NativeMethods.BinaryRasterOperations.R2_NOTXORPEN : NativeMethods.BinaryRasterOperations.R2_COPYPEN);
                        var hBrushDest = NativeMethods.CreateSolidBrush((uint)ColorTranslator.ToWin32(penColor));
                        var brushDest = NativeMethods.SelectObject(destDC, hBrushDest);
                        var hPenDest = NativeMethods.CreatePen(NativeMethods.PenStyle.PS_SOLID, lw, (uint)ColorTranslator.ToWin32(penColor));
                        var penDest = NativeMethods.SelectObject(destDC, hPenDest);

                        var rect = new Rectangle(l, t, w, hh);
                        NativeMethods.Rectangle(destDC, rect.Left, rect.Top, rect.Right, rect.Bottom);
                        NativeMethods.SetROP2(destDC, ptrCurrentBrushDest);
                        NativeMethods.SelectObject(destDC, brushDest);
                        NativeMethods.DeleteObject(hBrushDest);
                        NativeMethods.SelectObject(destDC, penDest);
                        NativeMethods.DeleteObject(hPenDest);
                        NativeMethods.SelectObject(destDC, hSrcBitmapDest);
                        NativeMethods.DeleteDC(destDC);
                        ptrGraphic.ReleaseHdc();
                    }
                }
                else
                {
                    using (System.Drawing.Graphics ptrGraphic = pw.CreateGraphics())
                    {
                        var hdc = ptrGraphic.GetHdc();
                        var destDC = NativeMethods.CreateCompatibleDC(hdc);
                        var hSrcBitmapDest = NativeMethods.SelectObject(destDC, pw.Bitmap(hdc));
                        var ptrCurrentBrushDest = (NativeMethods.BinaryRasterOperations)NativeMethods.SetROP2(destDC, inverse ? NativeMethods.BinaryRasterOperations.R2_NOTXORPEN : NativeMethods.BinaryRasterOperations.R2_COPYPEN);
                        var hPenDest = NativeMethods.CreatePen(NativeMethods.PenStyle.PS_SOLID, lw, (uint)ColorTranslator.ToWin32(penColor));
                        var penDest = NativeMethods.SelectObject(destDC, hPenDest);
                        IntPtr hBrushDest = NativeMethods.GetStockObject(NativeMethods.StockObjects.NULL_BRUSH);
                        var brushDest = NativeMethods.SelectObject(destDC, hBrushDest);

                        // The plain outline starts from the half-width-shifted x2,y2 but uses the
                        // full w and hh for its size, so its right and bottom edges sit at x2 + w
                        // and y2 + hh.
                        var rect = new Rectangle(x2, y2, w, hh);
                        NativeMethods.Rectangle(destDC, rect.Left, rect.Top, rect.Right, rect.Bottom);
                        NativeMethods.SetROP2(destDC, ptrCurrentBrushDest);
                        NativeMethods.SelectObject(destDC, brushDest);
                        NativeMethods.DeleteObject(hBrushDest);
                        NativeMethods.SelectObject(destDC, penDest);
                        NativeMethods.DeleteObject(hPenDest);
                        NativeMethods.SelectObject(destDC, hSrcBitmapDest);
                        NativeMethods.DeleteDC(destDC);
                        ptrGraphic.ReleaseHdc();
                    }
                }
            }

            // One refresh covers all shapes drawn by the loop.
            if (!pause)
            {
                pw.RefreshBitmap();
            }

            if (highlight)
            {
                Highlight(pw);
            }
        }

        /// <summary>
        /// Returns a GraphicsPath for a rounded rectangle, also accounts for border size.
        /// </summary>
        public static GraphicsPath RoundRect(int x, int y, int width, int height, int radius, int lw)
        {
            // Each corner arc lies in a square of side radius × 2. The start angles 180, 270, 360
            // and 90, each swept 90 degrees, trace the top-left, top-right, bottom-right and
            // bottom-left corners in order, and CloseFigure adds the final edge back to the first
            // arc.
            GraphicsPath gp = new GraphicsPath();
            int borderShift = radius * 2;
            gp.AddArc(x + lw, y, borderShift, borderShift, 180, 90);
            // The right-hand arcs are pulled in by the diameter and by lw. For x = 0, width 100,
            // radius 10 and lw 2, the left arc box starts at 2 and the right one at 100 − 20 − 2 =
            // 78; the top arcs are not offset by lw.
            gp.AddArc(x + (width - borderShift - lw), y, borderShift, borderShift, 270, 90);
            gp.AddArc(x + (width - borderShift - lw), y + (height - borderShift - lw), borderShift, borderShift, 360, 90);
            gp.AddArc(x + lw, y + (height - borderShift - lw), borderShift, borderShift, 90, 90);
            gp.CloseFigure();
            return gp;
        }

        internal static void DrawLine(string[] param, Script script, int line)
        {
            // Layout: [-rinh] window colour lineWidth x1 y1 x2 y2 [x3 y3 ...]. Switches: r RGB
            // colour, i NOTXORPEN mix, n no refresh, h highlight.
            var x = 1;
            var inverse = false;
            var rgb = false;
            var highlight = false;
            var pause = false;

            if ((x < param.Length) && (!string.IsNullOrEmpty(param[x])))
            {
                if (param[x][0] == '-')
                {
                    for (var i = 0; i < param[x].Length; i++)
                    {
                        switch (param[x][i])
                        {
                            case 'r':
                                {
                                    rgb = true;
                                    break;
                                }
                            case 'i':
                                {
                                    inverse = true;
                                    break;
                                }
                            case 'n':
                                {
                                    pause = true;
                                    break;
                                }
                            case 'h':
                                {
                                    highlight = true;
                                    break;
                                }
                        }
                    }
                    x++;
                }
            }

            if (x >= param.Length)
            {
                Scripting.ShowScriptError(script, "/drawline: " + Language.InsufficientParameters, line);
                return;
            }

            var name = param[x];
            x++;
            var pw = WindowControl.GetFormWindow(name);
            if (pw == null || !pw.PictureWindow)
            {
                Scripting.ShowScriptError(script, "/drawline: " + Language.InvalidWindow, line);
                return;
            }

            if (x >= param.Length)
            {
                pw.RefreshBitmap();
                return;
            }

            // Fewer than a colour, a width and two coordinates is an error. A colour, a width and
            // three coordinates returns silently without drawing.
            if (x + 3 >= param.Length)
            {
                Scripting.ShowScriptError(script, "/drawline: " + Language.InsufficientParameters, line);
                return;
            }

            if (x + 5 >= param.Length)
            {
                return;
            }

            var col = param[x];
            x++;
            // The width is parsed directly as a double without ExtractNumber and truncated;
            // anything below 1, a failed parse included, becomes 1.
            var lineWidth = (int)Num.ToDouble(param[x], -1);
            x++;
            var penColor = GetColor(col, rgb);
            if (lineWidth < 1)
            {
                lineWidth = 1;
            }

            using (var ptrGraphic = pw.CreateGraphics())
            {
                var hdc = ptrGraphic.GetHdc();
                var destDC = NativeMethods.CreateCompatibleDC(hdc);
                var hSrcBitmapDest = NativeMethods.SelectObject(destDC, pw.Bitmap(hdc));
                var ptrCurrentBrush = (NativeMethods.BinaryRasterOperations)NativeMethods.SetROP2(destDC, inverse ? NativeMethods.BinaryRasterOperations.R2_NOTXORPEN : NativeMethods.BinaryRasterOperations.R2_COPYPEN);
                var hPen = NativeMethods.CreatePen(NativeMethods.PenStyle.PS_SOLID, lineWidth, (uint)ColorTranslator.ToWin32(penColor));
                var hNewBrush = NativeMethods.SelectObject(destDC, hPen);
                var first = true;

                // The loop steps four values at a time but joins every point in sequence. For
                // points 0,0 10,0 10,10 the first pass moves to 0,0 and draws to 10,0, and the
                // second pass, finding only one point left, draws on to 10,10 and stops.
                for (var i = x; i < param.Length; i += 4)
                {
                    // A lone trailing x without its y is ignored.
                    if (i + 2 > param.Length)
                    {
                        break;
                    }
                    var y3 = (i + 4 > param.Length);
                    var x1 = (int)Num.ToDouble(param[i + 0], -1);
                    var y1 = (int)Num.ToDouble(param[i + 1], -1);
                    var x2 = 0;
                    var y2 = 0;

                    if (!y3)
                    {
                        x2 = (int)Num.ToDouble(param[i + 2], -1);
                        y2 = (int)Num.ToDouble(param[i + 3], -1);
                    }

                    // Every pass after the first draws a line to its first point before moving
                    // there, which is what chains one group of four onto the end of the previous
                    // group.
                    if (first)
                    {
                        NativeMethods.MoveToEx(destDC, x1, y1, IntPtr.Zero);
                    }
                    else
                    {
                        NativeMethods.LineTo(destDC, x1, y1);
                        NativeMethods.MoveToEx(destDC, x1, y1, IntPtr.Zero);
                    }

                    if (y3)
                    {
                        break;
                    }

                    NativeMethods.LineTo(destDC, x2, y2);
                    first = false;
                }
                // The pen is drawn only into the stored bitmap; the old pen and mix mode go back
                // before the DC is deleted.
                NativeMethods.SelectObject(destDC, hNewBrush);
                NativeMethods.DeleteObject(hPen);
                NativeMethods.SetROP2(destDC, ptrCurrentBrush);
                NativeMethods.SelectObject(destDC, hSrcBitmapDest);
                NativeMethods.DeleteDC(destDC);
                ptrGraphic.ReleaseHdc();
            }
            // The lines reach the screen only through the refresh, which -n skips.
            if (!pause)
            {
                pw.RefreshBitmap();
            }

            if (highlight)
            {
                Highlight(pw);
            }
        }

        internal static void DrawDot(string[] param, Script script, int line)
        {
            // Layout: [-rinh] window colour radius x y [x y ...], with switches as in DrawLine.
            var x = 1;
            var inverse = false;
            var rgb = false;
            var pause = false;
            var highlight = false;

            if ((x < param.Length) && (!string.IsNullOrEmpty(param[x])))
            {
                if (param[x][0] == '-')
                {
                    for (var i = 0; i < param[x].Length; i++)
                    {
                        switch (param[x][i])
                        {
                            case 'r':
                                {
                                    rgb = true;
                                    break;
                                }
                            case 'i':
                                {
                                    inverse = true;
                                    break;
                                }
                            case 'n':
                                {
                                    pause = true;
                                    break;
                                }
                            case 'h':
                                {
                                    highlight = true;
                                    break;
                                }
                        }
                    }
                    x++;
                }
            }

            if (x >= param.Length)
            {
                Scripting.ShowScriptError(script, "/drawdot: " + Language.InsufficientParameters, line);
                return;
            }

            var name = param[x];
            x++;
            var pw = WindowControl.GetFormWindow(name);

            if (pw == null || !pw.PictureWindow)
            {
                Scripting.ShowScriptError(script, "/drawdot: " + Language.InvalidWindow, line);
                return;
            }

            // The first dot drawn into a window sets FirstDraw and lets Application.DoEvents
            // process pending window messages once before any drawing.
            if (!pw.FirstDraw)
            {
                pw.FirstDraw = true;
                Application.DoEvents();
            }

            if (x >= param.Length)
            {
                pw.RefreshBitmap();
                return;
            }

            var colour = string.Empty;

            if (x < param.Length)
            {
                colour = param[x];
                x++;
            }

            int r;
            if (x < param.Length)
            {
                // The radius falls back to 1. A negative radius stops the command silently, before
                // the first point is read.
                r = Num.ToInt(Num.ExtractNumber(param[x]), 1);
                x++;
            }
            else
            {
                Scripting.ShowScriptError(script, "/drawdot: " + Language.InsufficientParameters, line);
                return;
            }

            if (r < 0)
            {
                return;
            }

            int x2;
            if (x < param.Length)
            {
                x2 = (int)Num.ToDouble(param[x], 0);
                x++;
            }
            else
            {
                Scripting.ShowScriptError(script, "/drawdot: " + Language.InsufficientParameters, line);
                return;
            }

            int y2;
            if (x < param.Length)
            {
                y2 = (int)Num.ToDouble(param[x], 0);
                x++;
            }
            else
            {
                Scripting.ShowScriptError(script, "/drawdot: " + Language.InsufficientParameters, line);
                return;
            }

            // A radius of 0 is raised to 1, which selects the single-pixel path below.
            if (r < 1)
            {
                r = 1;
            }

            var points = new List<Point>();
            points.Add(new Point(x2, y2));

            // Any further pairs add more dots of the same size and colour, and an unpaired
            // trailing value is ignored.
            for (var n = x; n < param.Length; n += 2)
            {
                if (n + 1 >= param.Length) break;
                points.Add(new Point((int)Num.ToDouble(Num.ExtractNumber(param[n]), 0), (int)Num.ToDouble(Num.ExtractNumber(param[n + 1]), 0)));
            }

            var c2 = GetColor(colour, rgb);

            if (points.Count > 0)
            {
                using (Graphics ptrGraphic = pw.CreateGraphics())
                {
                    var hdc = ptrGraphic.GetHdc();
                    var destDC = NativeMethods.CreateCompatibleDC(hdc);
                    var hSrcBitmap = NativeMethods.SelectObject(destDC, pw.Bitmap(hdc));
                    // Each dot is drawn twice: into the stored bitmap through destDC, and unless
                    // -n on the window DC, so this command never calls RefreshBitmap after
                    // drawing.
                    var ptrCurrentBrush = (NativeMethods.BinaryRasterOperations)NativeMethods.SetROP2(destDC, inverse ? NativeMethods.BinaryRasterOperations.R2_NOTXORPEN : NativeMethods.BinaryRasterOperations.R2_COPYPEN);
                    var hBrush = NativeMethods.CreateSolidBrush((uint)ColorTranslator.ToWin32(c2));
                    var hNewBrush = NativeMethods.SelectObject(destDC, hBrush);
                    // A one-pixel pen of the same colour outlines each ellipse, so its outline
                    // matches the fill.
                    var hPen = NativeMethods.CreatePen(NativeMethods.PenStyle.PS_SOLID, 1, (uint)ColorTranslator.ToWin32(c2));
                    var hNewPen = NativeMethods.SelectObject(destDC, hPen);

                    // The window DC gets the same mix mode and the same brush and pen, with the
                    // previous ones saved so they can be put back afterwards.
                    var ptrCurrentBrushV = (NativeMethods.BinaryRasterOperations)NativeMethods.SetROP2(hdc, inverse ? NativeMethods.BinaryRasterOperations.R2_NOTXORPEN : NativeMethods.BinaryRasterOperations.R2_COPYPEN);
                    var hBrushV = NativeMethods.CreateSolidBrush((uint)ColorTranslator.ToWin32(c2));
                    var hNewBrushV = NativeMethods.SelectObject(hdc, hBrush);
                    var hPenV = NativeMethods.CreatePen(NativeMethods.PenStyle.PS_SOLID, 1, (uint)ColorTranslator.ToWin32(c2));
                    var hNewPenV = NativeMethods.SelectObject(hdc, hPen);


                    for (var i = 0; i < points.Count; i++)
                    {
                        // A radius of 1 sets one pixel with SetPixel rather than drawing an
                        // ellipse.
                        if (r == 1)  // ellipse has issues with r = 1, so set single pixels
                        {
                            NativeMethods.SetPixel(destDC, points[i].X, points[i].Y, (uint)ColorTranslator.ToWin32(c2));
                            if (!pause)
                            {
                                NativeMethods.SetPixel(hdc, points[i].X, points[i].Y, (uint)ColorTranslator.ToWin32(c2));
                            }
                        }
                        else
                        {
                            // Larger dots are ellipses in the square from centre − r to centre +
                            // r. r = 3 at 10,10 spans 7,7 to 13,13, a diameter of 6.
                            var rect = new Rectangle(points[i].X - r, points[i].Y - r, r * 2, r * 2);
                            NativeMethods.Ellipse(destDC, rect.Left, rect.Top, rect.Right, rect.Bottom);
                            if (!pause)
                            {
                                NativeMethods.Ellipse(hdc, rect.Left, rect.Top, rect.Right, rect.Bottom);
                            }
                        }
                    }

                    // The window DC's previous mix mode, pen and brush are put back before the
                    // memory DC is cleaned up in the same reverse order.
                    NativeMethods.SetROP2(hdc, ptrCurrentBrushV);
                    NativeMethods.SelectObject(hdc, hNewPenV);
                    NativeMethods.DeleteObject(hPenV);
                    NativeMethods.SelectObject(hdc, hNewBrushV);
                    NativeMethods.DeleteObject(hBrushV);

                    NativeMethods.SetROP2(destDC, ptrCurrentBrush);
                    NativeMethods.SelectObject(destDC, hNewPen);
                    NativeMethods.DeleteObject(hPen);
                    NativeMethods.SelectObject(destDC, hNewBrush);
                    NativeMethods.DeleteObject(hBrush);
                    NativeMethods.SelectObject(destDC, hSrcBitmap);
                    NativeMethods.DeleteDC(destDC);
                    ptrGraphic.ReleaseHdc();
                }
            }

            if (highlight)
            {
                Highlight(pw);
            }
        }


        internal static void DrawScroll(string[] param, Script script, int line)
        {
            // Layout: [-nh] window followed by groups of six: dx dy x y w h. Each group moves the
            // area at x,y of size w×h by dx,dy.
            int x = 1;
            var pause = false;
            var highlight = false;

            if ((x < param.Length) && (!string.IsNullOrEmpty(param[x])))
            {
                if (param[x][0] == '-')
                {
                    for (var a = 0; a < param[x].Length; a++)
                    {
                        switch (param[x][a])
                        {
                            case 'n':
                                {
                                    pause = true;
                                    break;
                                }
                            case 'h':
                                {
                                    highlight = true;
                                    break;
                                }
                        }
                    }
                    x++;
                }
            }

            if (x >= param.Length)
            {
                Scripting.ShowScriptError(script, "/drawscroll: " + Language.InsufficientParameters, line);
                return;
            }

            var name = param[x];
            x++;
            var pw = WindowControl.GetFormWindow(name);

            if (pw == null || !pw.PictureWindow)
            {
                Scripting.ShowScriptError(script, "/drawscroll: " + Language.InvalidWindow, line);
                return;
            }

            if (x >= param.Length)
            {
                pw.RefreshBitmap();
                return;
            }

            while (x < param.Length)
            {
                // The command returns at the first group with fewer than six values; the groups
                // before it have already been drawn, and the highlight step below is not reached.
                if (x + 5 >= param.Length)
                {
                    return;
                }

                // Each value falls back to −1 when it does not parse.
                var dx = Num.ToInt(Num.ExtractNumber(param[x]), -1);
                var dy = Num.ToInt(Num.ExtractNumber(param[x + 1]), -1);
                var x2 = Num.ToInt(Num.ExtractNumber(param[x + 2]), -1);
                var y2 = Num.ToInt(Num.ExtractNumber(param[x + 3]), -1);
                var w = Num.ToInt(Num.ExtractNumber(param[x + 4]), -1);
                var h = Num.ToInt(Num.ExtractNumber(param[x + 5]), -1);

                using (Graphics ptrGraphice = pw.CreateGraphics())
                {
                    var hdc = ptrGraphice.GetHdc();
                    var destDC = NativeMethods.CreateCompatibleDC(hdc);
                    var hSrcBitmap = NativeMethods.SelectObject(destDC, pw.Bitmap(hdc));
                    // The area is copied within the stored bitmap to x + dx, y + dy. The group 5 0
                    // 0 0 100 20 moves a 100×20 strip five pixels to the right, and the pixels it
                    // leaves behind keep their old content.
                    NativeMethods.BitBlt(destDC, x2 + dx, y2 + dy, w, h, destDC, x2, y2, NativeMethods.TernaryRasterOperations.SRCCOPY);
                    if (!pause)
                    {
                        // Without -n the same move is done directly on the window DC, copying what
                        // is currently on screen.
                        NativeMethods.BitBlt(hdc, x2 + dx, y2 + dy, w, h, hdc, x2, y2, NativeMethods.TernaryRasterOperations.SRCCOPY);
                    }

                    NativeMethods.SelectObject(destDC, hSrcBitmap);
                    NativeMethods.DeleteDC(destDC);
                    ptrGraphice.ReleaseHdc();
                }
                // Each group gets its own Graphics and HDC, released before the next group starts.
                x = x + 6;
            }

            if (highlight)
            {
                Highlight(pw);
            }
        }

        internal static void DrawPic(string[] param, Script script, int line)
        {
            // Layout after re-splitting: [switches] window [colour if -t] x y [w h if -s] [srcX
            // srcY srcW srcH] [index if -o] file. Switches: c cache, t transparent colour, s
            // target size, o file index, n no screen update, h highlight, m halftone, gN icon
            // number, i MERGEPAINT.
            var m = Strings.SplitQuotes(string.Join(" ", param, 1, param.Length - 1), false);
            var i = 0;
            var trans = false;
            var pause = false;
            var strk = false;
            var hasIndex = false;
            var cache = false;
            var highlight = false;
            var composite = false;
            var inverse = false;
            var icon = -1;

            if ((i < m.Count) && (!string.IsNullOrEmpty(m[i])))
            {
                if (m[i][0] == '-')
                {
                    for (var x = 0; x < m[i].Length; x++)
                    {
                        switch (m[i][x])
                        {
                            case 'c':
                                {
                                    cache = true;
                                    break;
                                }
                            case 't':
                                {
                                    trans = true;
                                    break;
                                }
                            case 's':
                                {
                                    strk = true;
                                    break;
                                }
                            case 'o':
                                {
                                    hasIndex = true;
                                    break;
                                }
                            case 'n':
                                {
                                    pause = true;
                                    break;
                                }
                            case 'h':
                                {
                                    highlight = true;
                                    break;
                                }
                            case 'm':
                                {
                                    composite = true;
                                    break;
                                }
                            case 'g':
                                {
                                    var end = x + 1;
                                    while ((end < m[i].Length) && (char.IsDigit(m[i][end])))
                                    {
                                        end++;
                                    }
                                    // The digits after g are read as the icon number, and x jumps
                                    // to the last digit so they are not scanned as switches; "-g"
                                    // alone falls back to −1.
                                    icon = Num.ToInt(m[i].Substring(x + 1, end - (x + 1)), -1);
                                    x = end - 1;
                                    break;
                                }
                            case 'i':
                                {
                                    inverse = true;
                                    break;
                                }
                        }
                    }
                    i++;
                }
            }

            // "/drawpic -c" without a window empties both caches and reports nothing.
            if (i >= m.Count)
            {
                // /drawpic -c without a window clears the cache
                if (cache)
                {
                    ImageCache.Clear();
                    TransImageCache.Clear();
                    return;
                }
                Scripting.ShowScriptError(script, "/drawpic: " + Language.InsufficientParameters, line);
                return;
            }

            var n = m[i];
            i++;
            var pw = WindowControl.GetFormWindow(n);

            if (pw == null || !pw.PictureWindow)
            {
                Scripting.ShowScriptError(script, "/drawpic: " + Language.InvalidWindow, line);
                return;
            }

            if (i >= m.Count)
            {
                pw.RefreshBitmap();
                return;
            }

            var colour = string.Empty;

            // Under -t the token after the window is the transparent colour, read later as RGB
            // text.
            if (trans)
            {
                colour = m[i];
                i++;
            }

            // f1 and f2 place the image in the window, falling back to 0. f3 and f4 are the target
            // size, read only under -s and only when the token is an integer, with −1 meaning "use
            // the image size".
            int f1 = 0, f2 = 0, f3 = -1, f4 = -1;

            if (i < m.Count)
            {
                f1 = Num.ToInt(Num.ExtractNumber(m[i]), 0);
                i++;
            }
            if (i < m.Count)
            {
                f2 = Num.ToInt(Num.ExtractNumber(m[i]), 0);
                i++;
            }

            if (strk)
            {
                if (i < m.Count && Num.IsIntNumeric(m[i]))
                {
                    f3 = Num.ToInt(Num.ExtractNumber(m[i]), 0);
                    i++;
                }
                if (i < m.Count && Num.IsIntNumeric(m[i]))
                {
                    f4 = Num.ToInt(Num.ExtractNumber(m[i]), 0);
                    i++;
                }
            }

            int x1 = 0, y1 = 0, w1 = -1, h1 = -1;
            // The source area inside the image is read only when four numbers and at least one
            // more token follow, so the last token is always kept as the file name.
            if (i + 4 < m.Count)
            {
                x1 = Num.ToInt(Num.ExtractNumber(m[i]), 0);
                i++;
                y1 = Num.ToInt(Num.ExtractNumber(m[i]), 0);
                i++;
                w1 = Num.ToInt(Num.ExtractNumber(m[i]), 0);
                i++;
                h1 = Num.ToInt(Num.ExtractNumber(m[i]), 0);
                i++;
            }

            var index = 0;
            // Under -o an index is read before the file name, and it also becomes part of the
            // cache key.
            if (hasIndex && (i < m.Count))
            {
                index = Num.ToInt(Num.ExtractNumber(m[i]), 0);
                i++;
            }
            if (i >= m.Count)
            {
                Scripting.ShowScriptError(script, "/drawpic: " + Language.InvalidParameters, line);
                return;
            }
            // The file is resolved with Files.FindPath and has its quotes removed; combined with
            // the index, it forms the cache key.
            var file = Strings.NoQt(Files.FindPath(m[i]));

            Bitmap image;

            // A cached bitmap is used only when the -t setting matches the cache it came from.
            if (cache && !trans && ImageCache.ContainsKey(file + index))
            {
                image = ImageCache[file + index];
            }
            else if (cache && trans && TransImageCache.ContainsKey(file + index))
            {
                image = TransImageCache[file + index];
            }
            else
            {
          
                image = Files.ImageIconFromFile(file, index, icon);
    
                if (image == null)
                {
                    Scripting.ShowScriptError(script, "/drawpic: error loading '" + file + "'", line);
                    return;
                }


                 // Opaque pictures are flattened onto the Background event colour, so their
                 // transparent pixels show that colour. Transparent pictures have the -t colour
                 // keyed out instead.
                 if (!trans)
                {
                    image = ReplaceTransparency(image, ColorOptions.GetRealEventColor(EventNameColors.Background));
                }
                else
                {
                    image.MakeTransparent(GetColor(colour, true));
                }

                // Only freshly loaded bitmaps are stored, and a stored bitmap is never disposed
                // here, which is why disposal below is tied to -c.
                if (cache && !trans && !ImageCache.ContainsKey(file + index))
                {
                    ImageCache.Add(file + index, image);
                }
                else if (cache && trans && !TransImageCache.ContainsKey(file + index))
                {
                    TransImageCache.Add(file + index, image);
                }
            }

            if (image == null)
            {
                Scripting.ShowScriptError(script, "/drawpic: error loading '" + file + "'", line);
                return;
            }

            // The target rectangle is at f1,f2, with the -s size or else the image size.
            var rect = new Rectangle(f1, f2, f3 != -1 ? f3 : image.Width, f4 != -1 ? f4 : image.Height);
            // Without -s but with a source area, the target takes the source size, so the area is
            // drawn at 1:1. "/drawpic -s win 10 20 50 50 a.png" instead stretches the whole image
            // into 50×50 at 10,20.
            if (!strk && w1 != -1 && h1 != -1)
            {
                rect.Width = w1;
                rect.Height = h1;
            }

            // The source rectangle is the given area, or the whole image from srcX,srcY.
            var rect2 = new Rectangle(x1, y1, w1 != -1 ? w1 : image.Width, h1 != -1 ? h1 : image.Height);
            if (trans)
            {
                image.MakeTransparent(GetColor(colour, true));
                // Bitmap.GetHbitmap with no arguments fills transparent pixels with
                // Color.LightGray, which is 211,211,211, so that fixed colour is the one masked
                // out. DrawTransparentImage writes only to the stored bitmap, hence the refresh
                // below.
                DrawTransparentImage(image, pw, Color.FromArgb(211, 211, 211), x1, y1, rect2.Width, rect2.Height, f1, f2, rect.Width, rect.Height, composite);

                if (!pause)
                {
                    pw.RefreshBitmap();
                }
            }
            else
            {
                // The opaque copy is stretched into the stored bitmap and, unless -n, also onto
                // the window DC, so no refresh is needed.
                DrawBitmap(pw, image, x1, y1, rect2.Width, rect2.Height, f1, f2, rect.Width, rect.Height, composite, inverse, !pause);
            }
            if (!cache)
            {
                image.Dispose();
            }

            if (highlight)
            {
                Highlight(pw);
            }
        }

        internal static Bitmap ReplaceTransparency(Bitmap bitmap, Color color)
        {
            // The result is a new 24-bit bitmap with no alpha; the argument is not disposed here.
            var image = new Bitmap(bitmap.Width, bitmap.Height, PixelFormat.Format24bppRgb);
            using (var graphic = Graphics.FromImage(image))
            {
                // Filling with the colour first means that drawing the original over it blends any
                // transparent or partly transparent pixels onto that colour.
                graphic.Clear(color);
                try
                {
                    // If the draw fails, the error is swallowed and the caller gets a bitmap of
                    // solid colour.
                    graphic.DrawImageUnscaled(bitmap, 0, 0);
                }
                catch { }
            }
            return image;
        }

        internal static void DrawSize(string[] param, Script script, int line)
        {
            // Layout: window width height; anything shorter is an error.
            if (param.Length < 4)
            {
                Scripting.ShowScriptError(script, "/drawsize: " + Language.InsufficientParameters, line);
                return;
            }

            var pw = WindowControl.GetFormWindow(param[1]);
            if (pw == null || !pw.PictureWindow)
            {
                Scripting.ShowScriptError(script, "/drawsize: " + Language.InvalidWindow, line);
                return;
            }

            var ws = Num.ExtractNumber(param[2]);
            var hs = Num.ExtractNumber(param[3]);

            // A size whose numeric part is empty, or exactly "0", is rejected.
            if (string.IsNullOrEmpty(ws) || Strings.Compare(ws, "0", false) || string.IsNullOrEmpty(hs) || Strings.Compare(hs, "0", false))
            {
                Scripting.ShowScriptError(script, "/drawsize: " + Language.InvalidParameters, line);
                return;
            }

            // Only the window's minimum bitmap size is set; nothing is drawn here and no refresh
            // is done.
            pw.MinBitmapSize = new Size(Num.ToInt(ws, 1), Num.ToInt(hs, 1));
        }

        internal static void DrawRot(string[] param, Script script, int line)
        {
            // Layout: [-pnbfcmh] window [colour if -b] angle [x y w h]. Switches: p clip to the
            // original size, n no screen update, b background colour, f fit back into the area, c
            // centre, m halftone, h highlight.
            int m = 1;
            var pause = false;
            var useColor = false;
            var fit = false;
            var center = false;
            var mode = false;
            var clip = false;
            var highlight = false;

            if ((m < param.Length) && (!string.IsNullOrEmpty(param[m])))
            {
                if (param[m][0] == '-')
                {
                    for (var i = 0; i < param[m].Length; i++)
                    {
                        switch (param[m][i])
                        {
                            case 'p':
                                {
                                    clip = true;
                                    break;
                                }
                            case 'n':
                                {
                                    pause = true;
                                    break;
                                }
                            case 'b':
                                {
                                    useColor = true;
                                    break;
                                }
                            case 'f':
                                {
                                    fit = true;
                                    break;
                                }
                            case 'c':
                                {
                                    center = true;
                                    break;
                                }
                            case 'm':
                                {
                                    mode = true;
                                    break;
                                }
                            case 'h':
                                {
                                    highlight = true;
                                    break;
                                }
                        }
                    }
                    m++;
                }
            }

            if (m >= param.Length)
            {
                Scripting.ShowScriptError(script, "/drawrot: " + Language.InsufficientParameters, line);
                return;
            }

            var name = param[m];
            m++;
            var pw = WindowControl.GetFormWindow(name);

            if (pw == null || !pw.PictureWindow)
            {
                Scripting.ShowScriptError(script, "/drawrot: " + Language.InvalidWindow, line);
                return;
            }

            if (m >= param.Length)
            {
                pw.RefreshBitmap();
                return;
            }

            var color = string.Empty;

            if (useColor)
            {
                color = param[m];
                m++;
            }

            if (m >= param.Length)
            {
                Scripting.ShowScriptError(script, "/drawrot: " + Language.InvalidParameters, line);
                return;
            }

            // The angle is whole degrees and falls back to −1. GDI+ turns positive angles
            // clockwise on a y-down surface.
            var rot = Num.ToInt(Num.ExtractNumber(param[m]), -1);
            m++;
            int x1 = 0, y1 = 0, w1 = pw.BitmapSize.Width, h1 = pw.BitmapSize.Height;

            if (m < param.Length)
            {
                x1 = Num.ToInt(Num.ExtractNumber(param[m]), -1);
                m++;
                // Positive x and y are moved one pixel back and positive w and h one pixel larger,
                // so the area 10 10 50 50 is read from 9,9 as 51×51.
                if (x1 > 0) { x1--; }
                if (m < param.Length)
                {
                    y1 = Num.ToInt(Num.ExtractNumber(param[m]), -1);
                    m++;
                    if (y1 > 0) { y1--; }
                }
                if (m < param.Length)
                {
                    w1 = Num.ToInt(Num.ExtractNumber(param[m]), -1);
                    m++;
                    if (w1 > 0) { w1++; }
                }
                if (m < param.Length)
                {
                    h1 = Num.ToInt(Num.ExtractNumber(param[m]), -1);
                    if (h1 > 0) { h1++; }
                }
            }

            // Without -b the corners exposed by rotation take palette entry 0, since "0" is read
            // as a palette index.
            var col = useColor ? GetColor(color, true) : GetColor("0", false);

            // Width and height are capped at the bitmap size; the offset is not taken into account
            // in this cap.
            if (w1 > pw.BitmapSize.Width) { w1 = pw.BitmapSize.Width; }
            if (h1 > pw.BitmapSize.Height) { h1 = pw.BitmapSize.Height; }

            using (var ptrOrig = pw.GetBitmap(x1, y1, w1, h1))
            {
                // Clipping is skipped under -f, so fitting always works on the full rotated
                // bounding box.
                using (var ptrRot = RotateImage(ptrOrig, rot, col, clip && !fit))
                {
                    // -f stretches the rotated image back into the original area; -c keeps its
                    // size and centres it over that area; otherwise its top-left corner is placed
                    // at x1,y1.
                    if (fit)
                    {
                        DrawBitmap(pw, ptrRot, 0, 0, ptrRot.Width, ptrRot.Height, x1, y1, w1, h1, mode, false, !pause);
                    }
                    else if (center)
                    {
                        // Centring offsets by half the size difference, which is negative when
                        // rotation makes the image bigger. A 100×50 area turned 90 degrees becomes
                        // 50×100, giving offsets of 25 and −25.
                        var xold = (ptrOrig.Width - ptrRot.Width) / 2;
                        var yold = (ptrOrig.Height - ptrRot.Height) / 2;
                        DrawBitmap(pw, ptrRot, 0, 0, ptrRot.Width, ptrRot.Height, x1 + xold, y1 + yold, ptrRot.Width, ptrRot.Height, mode, false, !pause);
                    }
                    else
                    {
                        DrawBitmap(pw, ptrRot, 0, 0, ptrRot.Width, ptrRot.Height, x1, y1, ptrRot.Width, ptrRot.Height, mode, false, !pause);
                    }
                }
            }

            if (highlight)
            {
                Highlight(pw);
            }
        }

        private static ImageCodecInfo GetEncoder(ImageFormat format)
        {
            // The list is searched by format GUID, and null is returned when no entry matches.
            var codecs = ImageCodecInfo.GetImageDecoders();
            foreach (var codec in codecs)
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            return null;
        }

        internal static Color GetColor(string color, bool rgb)
        {
            // Anything after a '.' is dropped, and in palette mode anything after a ',' as well,
            // so "4.5" and "4,1" both become "4".
            if (color.IndexOf('.') > -1)
            {
                color = color.Split('.')[0];
            }
            else if (!rgb)
            {
                if (color.IndexOf(',') > -1)
                    color = color.Split(',')[0];
            }

            // In palette mode the number indexes Messages.OrgMessageColors, and a value that is
            // not a number or is out of range gives entry 0.
            if (!rgb)
            {
                var number = Num.ToInt(color, -1);
                if (number > -1 && number < Messages.OrgMessageColors.Count)
                {
                    return Messages.OrgMessageColors[number];
                }
                else
                {
                    return Messages.OrgMessageColors[0];
                }
            }

            // In RGB mode "R,G,B" with three parts builds the colour directly. A component outside
            // 0 to 255 makes Color.FromArgb throw, and the text then falls through to
            // Other.FromRgb.
            var bytes = color.Split(',');
            if (bytes.Length == 3)
            {
                try
                {
                    return Color.FromArgb(Num.ToInt(bytes[0], 0), Num.ToInt(bytes[1], 0), Num.ToInt(bytes[2], 0));

                }
                catch
                {
                }
            }
            // RGB text starting with '-' is treated as "0" before it is handed to Other.FromRgb.
            if (color.StartsWith("-", StringComparison.Ordinal))
            {
                color = "0";
            }
            return Other.FromRgb(color);
        }

        private static void DrawFocus(Graphics g, Rectangle rectangle, Color color, int size)
        {
            // A 2×2 tile with colour on one diagonal and transparency on the other; tiled by a
            // TextureBrush, it gives the alternating dotted look of a focus border.
            var image = new Bitmap(2, 2);
            var transClr = Color.Transparent;
            var lineClr = color;
            image.SetPixel(1, 0, lineClr);
            image.SetPixel(0, 1, lineClr);
            image.SetPixel(0, 0, transClr);
            image.SetPixel(1, 1, transClr);

            using (var tB = new TextureBrush(image))
            {
                using (var pen = new Pen(tB, size))
                {
                    // GDI+ draws a rectangle's right and bottom edges at x + width and y + height,
                    // so shrinking by one keeps the border inside the given area.
                    rectangle.Width--;
                    rectangle.Height--;
                    g.DrawRectangle(pen, rectangle);
                }
            }
        }
        private static void Highlight(FormWindow formWindow)
        {
            // The window counts as unseen when it is inactive, or when it is an MDI child while
            // the main form is inactive.
            if ((formWindow.IsMdiChild && !ZensaLix.Options.Options.MainForm.IsActive) || !formWindow.IsActive)
            {
                formWindow.UnreadMessages++;

                // The tab colour is raised to Message but never lowered, so a window already
                // marked with a higher level keeps it.
                if (formWindow.WindowColor < WindowColorEnum.Message)
                {
                    formWindow.WindowColor = WindowColorEnum.Message;
                }
            }
        }

        private static void DrawBitmap(FormWindow formWindow, Bitmap image, int x, int y, int w, int h, int x2, int y2, int w2, int h2, bool mode, bool inverse, bool realTime)
        {
            using (var ptrGraphics = formWindow.CreateGraphics())
            {
                // The window's stored bitmap goes into destDC, and a GDI copy of the GDI+ image
                // goes into sourceDC. Source area x,y,w,h is stretched onto target area
                // x2,y2,w2,h2.
                var hdcDest = ptrGraphics.GetHdc();
                var destDC = NativeMethods.CreateCompatibleDC(hdcDest);
                var hSrcBitmapDest = NativeMethods.SelectObject(destDC, formWindow.Bitmap(hdcDest));

                var sourceDC = NativeMethods.CreateCompatibleDC(hdcDest);
                var hBitmap = image.GetHbitmap();
                var hSrcBitmapSource = NativeMethods.SelectObject(sourceDC, hBitmap);

                // With -m, HALFTONE averages pixels when stretching, and the brush origin has to
                // be reset after selecting that mode.
                NativeMethods.SetStretchBltMode(destDC, mode ? NativeMethods.STRETCH_HALFTONE : NativeMethods.STRETCH_DELETESCANS);
                NativeMethods.SetBrushOrgEx(destDC, 0, 0, IntPtr.Zero);
                NativeMethods.StretchBlt(destDC, x2, y2, w2, h2, sourceDC, x, y, w, h, inverse ? NativeMethods.TernaryRasterOperations.MERGEPAINT : NativeMethods.TernaryRasterOperations.SRCCOPY);

                // realTime repeats the stretch on the window DC. SetStretchBltMode returns the
                // previous mode, or 0 on failure, and the previous mode is restored only when one
                // was returned.
                if (realTime)
                {
                    var bmp = NativeMethods.SetStretchBltMode(hdcDest, mode ? NativeMethods.STRETCH_HALFTONE : NativeMethods.STRETCH_DELETESCANS);
                    NativeMethods.SetBrushOrgEx(hdcDest, 0, 0, IntPtr.Zero);
                    NativeMethods.StretchBlt(hdcDest, x2, y2, w2, h2, sourceDC, x, y, w, h, inverse ? NativeMethods.TernaryRasterOperations.MERGEPAINT : NativeMethods.TernaryRasterOperations.SRCCOPY);
                    if (bmp != 0)
                    {
                        NativeMethods.SetStretchBltMode(hdcDest, bmp);
                    }
                }

                NativeMethods.SelectObject(sourceDC, hSrcBitmapSource);
                NativeMethods.DeleteDC(sourceDC);
                NativeMethods.DeleteObject(hBitmap);
                NativeMethods.SelectObject(destDC, hSrcBitmapDest);
                NativeMethods.DeleteDC(destDC);
                NativeMethods.DeleteObject(hBitmap);
                ptrGraphics.ReleaseHdc();
            }
        }

        private static void ReplaceColor(FormWindow formWindow, int x, int y, int w, int h, Color clrColorReplace, Color clrColorFill)
        {
            // Works on a w×h area at x,y of the stored bitmap and sets every pixel of one exact
            // colour to another, leaving all other pixels as they were.
            using (var ptrGraphics = formWindow.CreateGraphics())
            {
                var hdcDest = ptrGraphics.GetHdc();
                var destDC = NativeMethods.CreateCompatibleDC(hdcDest);
                var hSrcBitmapDest = NativeMethods.SelectObject(destDC, formWindow.Bitmap(hdcDest));
                var tempbitmap = NativeMethods.CreateBitmap(w, h, 1, 1, IntPtr.Zero); // temporary monochrome bitmap
                var destMask = NativeMethods.CreateCompatibleDC(destDC);
                var hOldBitmap = NativeMethods.SelectObject(destMask, tempbitmap);

                var rgbBack = NativeMethods.SetBkColor(destDC, (uint)ColorTranslator.ToWin32(clrColorReplace)); // make a mask from all clrColorReplace pixels
                // Copying colour to monochrome turns pixels that match the source DC's background
                // colour into 1 and all others into 0, so the mask marks exactly the pixels to
                // replace.
                NativeMethods.BitBlt(destMask, 0, 0, w, h, destDC, x, y, NativeMethods.TernaryRasterOperations.SRCCOPY);

                var hnewBitmap2 = NativeMethods.CreateCompatibleBitmap(destDC, w, h);
                var destMask2 = NativeMethods.CreateCompatibleDC(destDC);  // create a new dc to hold and manipulate mask's inverse
                var hOldBitmap2 = NativeMethods.SelectObject(destMask2, hnewBitmap2);
                var rgbBackFillColour = NativeMethods.SetBkColor(destMask2, (uint)ColorTranslator.ToWin32(clrColorFill));  // set highlight colour
                var foreColour = NativeMethods.SetTextColor(destMask2, (uint)ColorTranslator.ToWin32(Color.FromArgb(255, 255, 255)));  // set text colour
                // Copying the mask back to colour turns 1 bits into destMask2's background colour,
                // the fill colour, and 0 bits into its text colour, white.
                NativeMethods.BitBlt(destMask2, 0, 0, w, h, destMask, 0, 0, NativeMethods.TernaryRasterOperations.SRCCOPY);

                // ANDing leaves other pixels unchanged (P AND white = P) and turns replaced pixels
                // into replace AND fill.
                NativeMethods.BitBlt(destDC, x, y, w, h, destMask2, 0, 0, NativeMethods.TernaryRasterOperations.SRCAND);

                NativeMethods.SetTextColor(destMask2, (uint)ColorTranslator.ToWin32(Color.FromArgb(0, 0, 0)));  // reverse colours for picture part
                // Repeating the copy with black as the text colour leaves the fill colour on
                // replaced pixels and black everywhere else.
                NativeMethods.BitBlt(destMask2, 0, 0, w, h, destMask, 0, 0, NativeMethods.TernaryRasterOperations.SRCCOPY);
                // ORing finishes the swap: other pixels stay P OR black = P, and replaced pixels
                // become (replace AND fill) OR fill = fill.
                NativeMethods.BitBlt(destDC, x, y, w, h, destMask2, 0, 0, NativeMethods.TernaryRasterOperations.SRCPAINT);  // paint the picture

                NativeMethods.SetTextColor(destMask2, foreColour);  // restore colours to their original values
                NativeMethods.SetBkColor(destMask2, rgbBackFillColour);
                NativeMethods.SetBkColor(destDC, rgbBack);

                // Clean up garbage
                NativeMethods.SelectObject(destMask, hOldBitmap);
                NativeMethods.SelectObject(destMask2, hOldBitmap2);
                NativeMethods.DeleteDC(destMask);
                NativeMethods.DeleteDC(destMask2);
                NativeMethods.SelectObject(destDC, hSrcBitmapDest);
                NativeMethods.DeleteDC(destDC);
                NativeMethods.DeleteObject(tempbitmap);
                NativeMethods.DeleteObject(hnewBitmap2);
                ptrGraphics.ReleaseHdc();
            }
        }

        private static void DrawTransparentFromWindow(FormWindow formSource, FormWindow formTarget, Color crTransparent, int x, int y, int w, int h, int x2, int y2, int w2, int h2, bool mode, bool pause)
        {
            // The area x,y,w,h of formSource's bitmap is copied into formTarget's bitmap at
            // x2,y2,w2,h2, with pixels of crTransparent left out. Only stored bitmaps are touched.
            using (var ptrGraphicsDest = formTarget.CreateGraphics())
            {
                var hdcDest = ptrGraphicsDest.GetHdc();
                var hbmMask = NativeMethods.CreateCompatibleBitmap(hdcDest, w, h);
                var destDC = NativeMethods.CreateCompatibleDC(hdcDest);
                var hbmMaskOld = NativeMethods.SelectObject(destDC, hbmMask);
                var destDCM = NativeMethods.CreateCompatibleDC(hdcDest);
                var hDestBitmap = NativeMethods.SelectObject(destDCM, formTarget.Bitmap(hdcDest));

                using (var ptrGraphicsSource = formSource.CreateGraphics())
                {
                    var hdcSource = ptrGraphicsSource.GetHdc();
                    var sourceDC = NativeMethods.CreateCompatibleDC(hdcSource);
                    var hSrcBitmap = NativeMethods.SelectObject(sourceDC, formSource.Bitmap(hdcSource));
                    // The area is first copied into a private bitmap, so the masking steps below
                    // never modify the source window.
                    NativeMethods.BitBlt(destDC, 0, 0, w, h, sourceDC, x, y, NativeMethods.TernaryRasterOperations.SRCCOPY);
                    NativeMethods.SetStretchBltMode(destDCM, mode ? NativeMethods.STRETCH_HALFTONE : NativeMethods.STRETCH_DELETESCANS);
                    NativeMethods.SetBrushOrgEx(destDCM, 0, 0, IntPtr.Zero);

                    var maskDC = NativeMethods.CreateCompatibleDC(hdcSource);
                    var hbmMask2 = NativeMethods.CreateCompatibleBitmap(maskDC, w, h);  // create a new monochrome mask of the same size as the image
                    var hbmMask2Old = NativeMethods.SelectObject(maskDC, hbmMask2);

                    NativeMethods.SetBkColor(destDC, (uint)ColorTranslator.ToWin32(crTransparent));
                    // Pixels matching the transparent colour become 1 in the monochrome mask and
                    // all others 0.
                    NativeMethods.BitBlt(maskDC, 0, 0, w, h, destDC, 0, 0, NativeMethods.TernaryRasterOperations.SRCCOPY);

                    NativeMethods.SetBkColor(destDC, (uint)ColorTranslator.ToWin32(Color.Black));   // set source colors
                    NativeMethods.SetTextColor(destDC, (uint)ColorTranslator.ToWin32(Color.White));
                    // ANDing the mask back with black as background and white as text blacks out
                    // the transparent pixels in the private copy and leaves the rest unchanged.
                    NativeMethods.BitBlt(destDC, 0, 0, w, h, maskDC, 0, 0, NativeMethods.TernaryRasterOperations.SRCAND); //DSa

                    NativeMethods.SetBkColor(destDC, (uint)ColorTranslator.ToWin32(Color.White));
                    NativeMethods.SetTextColor(destDC, (uint)ColorTranslator.ToWin32(Color.Black));

                    NativeMethods.SetTextColor(destDCM, (uint)ColorTranslator.ToWin32(Color.Black));
                    NativeMethods.SetBkColor(destDCM, (uint)ColorTranslator.ToWin32(Color.White));		// set source colors
                    // With white as background and black as text, ANDing the mask keeps target
                    // pixels where the source is transparent and blacks out the area the source
                    // will cover.
                    NativeMethods.StretchBlt(destDCM, x2, y2, w2, h2, maskDC, 0, 0, w, h, NativeMethods.TernaryRasterOperations.SRCAND); //DSa
                    // ORing the blacked-out copy then adds the source pixels into that black area,
                    // and leaves the target untouched wherever the source was transparent.
                    NativeMethods.StretchBlt(destDCM, x2, y2, w2, h2, destDC, 0, 0, w, h, NativeMethods.TernaryRasterOperations.SRCPAINT); //DSo

                    if (!pause)
                    {
                        NativeMethods.SetTextColor(destDCM, (uint)ColorTranslator.ToWin32(Color.Black));
                        NativeMethods.SetBkColor(destDCM, (uint)ColorTranslator.ToWin32(Color.White));	// set source colors
                        NativeMethods.StretchBlt(destDCM, x2, y2, w2, h2, maskDC, 0, 0, w, h, NativeMethods.TernaryRasterOperations.SRCAND); //DSa
                        NativeMethods.StretchBlt(destDCM, x2, y2, w2, h2, destDC, 0, 0, w, h, NativeMethods.TernaryRasterOperations.SRCPAINT); //DSo
                    }

                    // Clean up garbage
                    NativeMethods.SelectObject(maskDC, hbmMask2Old);
                    NativeMethods.DeleteDC(maskDC);
                    NativeMethods.SelectObject(sourceDC, hSrcBitmap);
                    NativeMethods.DeleteDC(sourceDC);
                    NativeMethods.SelectObject(destDC, hbmMaskOld);
                    NativeMethods.DeleteDC(destDC);
                    NativeMethods.SelectObject(destDCM, hDestBitmap);
                    NativeMethods.DeleteDC(destDCM);
                    NativeMethods.DeleteObject(hbmMask);
                    NativeMethods.DeleteObject(hbmMask2);
                    ptrGraphicsSource.ReleaseHdc();
                }
                ptrGraphicsDest.ReleaseHdc();
            }
        }
        internal static IntPtr CreateBitmap(IntPtr hdc, int w, int h, ushort bitCount)
        {
            // Describes a w×h uncompressed DIB with bitCount bits per pixel. A positive height
            // makes the rows run bottom-up, as Win32 defines for DIBs.
            NativeMethods.BITMAPINFO info;
            info = new NativeMethods.BITMAPINFO();
            info.bmiHeader.Init();
            info.bmiHeader.biBitCount = bitCount;
            info.bmiHeader.biWidth = w;
            info.bmiHeader.biHeight = h;
            info.bmiHeader.biCompression = NativeMethods.BitmapCompressionMode.BI_RGB;
            info.bmiHeader.biPlanes = 1;

            var m_dc = NativeMethods.CreateCompatibleDC(hdc);
            var hbitmap = IntPtr.Zero;
            // The returned handle is the DIB section; the caller owns it and must delete it.
            // hbitmap receives the pointer to its pixel bits, which is not returned.
            var bmp = NativeMethods.CreateDIBSection(hdc, ref info, 0, out hbitmap, IntPtr.Zero, 0);
            var oldbmp = NativeMethods.SelectObject(m_dc, bmp);
            NativeMethods.SelectObject(m_dc, oldbmp);
            NativeMethods.DeleteDC(m_dc);
            return bmp;
        }

        /// <summary>
        /// Same masked copy as DrawTransparentFromWindow, with source and target in one window. The
        /// area is copied out into hbmMask before any write, so overlapping source and target areas
        /// still read the original pixels.
        /// </summary>
        private static void DrawTransparentSameWindow(FormWindow formSource, Color crTransparent, int x, int y, int w, int h, int x2, int y2, int w2, int h2, bool mode)
        {
            // Only the stored bitmap is changed. The caller refreshes the window when -n was not
            // given.
            using (var ptrGraphicsSource = formSource.CreateGraphics())
            {
                var hdcSource = ptrGraphicsSource.GetHdc();
                var hbmMask = NativeMethods.CreateCompatibleBitmap(hdcSource, w, h);
                var destDC = NativeMethods.CreateCompatibleDC(hdcSource);
                var hbmMaskOld = NativeMethods.SelectObject(destDC, hbmMask);
                var sourceDC = NativeMethods.CreateCompatibleDC(hdcSource);
                var hSrcBitmap = NativeMethods.SelectObject(sourceDC, formSource.Bitmap(hdcSource));

                // The source area is taken out before anything is written, since the target area
                // of the same bitmap may overlap it.
                NativeMethods.BitBlt(destDC, 0, 0, w, h, sourceDC, x, y, NativeMethods.TernaryRasterOperations.SRCCOPY);
                NativeMethods.SetStretchBltMode(sourceDC, mode ? NativeMethods.STRETCH_HALFTONE : NativeMethods.STRETCH_DELETESCANS);
                NativeMethods.SetBrushOrgEx(sourceDC, 0, 0, IntPtr.Zero);

                var maskDC = NativeMethods.CreateCompatibleDC(hdcSource);
                var hbmMask2 = NativeMethods.CreateCompatibleBitmap(maskDC, w, h);  // create a new monochrome mask of the same size as the image
                var hbmMask2Old = NativeMethods.SelectObject(maskDC, hbmMask2);

                NativeMethods.SetBkColor(destDC, (uint)ColorTranslator.ToWin32(crTransparent));
                NativeMethods.BitBlt(maskDC, 0, 0, w, h, destDC, 0, 0, NativeMethods.TernaryRasterOperations.SRCCOPY);

                NativeMethods.SetBkColor(destDC, (uint)ColorTranslator.ToWin32(Color.Black));   // set source colors
                NativeMethods.SetTextColor(destDC, (uint)ColorTranslator.ToWin32(Color.White));
                NativeMethods.BitBlt(destDC, 0, 0, w, h, maskDC, 0, 0, NativeMethods.TernaryRasterOperations.SRCAND); //DSa

                NativeMethods.SetBkColor(destDC, (uint)ColorTranslator.ToWin32(Color.White));
                NativeMethods.SetTextColor(destDC, (uint)ColorTranslator.ToWin32(Color.Black));

                NativeMethods.SetTextColor(sourceDC, (uint)ColorTranslator.ToWin32(Color.Black));
                NativeMethods.SetBkColor(sourceDC, (uint)ColorTranslator.ToWin32(Color.White));		// set source colors
                // The AND with the mask and the OR with the blacked-out copy composite the area as
                // in DrawTransparentFromWindow, this time reading from and writing to one window's
                // bitmap.
                NativeMethods.StretchBlt(sourceDC, x2, y2, w2, h2, maskDC, 0, 0, w, h, NativeMethods.TernaryRasterOperations.SRCAND); //DSa
                NativeMethods.StretchBlt(sourceDC, x2, y2, w2, h2, destDC, 0, 0, w, h, NativeMethods.TernaryRasterOperations.SRCPAINT); //DSo

                NativeMethods.SetTextColor(sourceDC, (uint)ColorTranslator.ToWin32(Color.Black));
                NativeMethods.SetBkColor(sourceDC, (uint)ColorTranslator.ToWin32(Color.White));	// set source colors

                // Clean up garbage
                NativeMethods.SelectObject(maskDC, hbmMask2Old);
                NativeMethods.DeleteDC(maskDC);
                NativeMethods.SelectObject(sourceDC, hSrcBitmap);
                NativeMethods.DeleteDC(sourceDC);
                NativeMethods.SelectObject(destDC, hbmMaskOld);
                NativeMethods.DeleteDC(destDC);
                NativeMethods.DeleteObject(hbmMask);
                NativeMethods.DeleteObject(hbmMask2);
                ptrGraphicsSource.ReleaseHdc();
            }
        }

        private static void DrawTransparentImage(Bitmap image, FormWindow formTarget, Color crTransparent, int x, int y, int w, int h, int x2, int y2, int w2, int h2, bool mode)
        {
            // The image area x,y,w,h is masked on crTransparent and stretched into formTarget's
            // stored bitmap at x2,y2,w2,h2; the screen is not touched.
            using (var ptrGraphics = formTarget.CreateGraphics())
            {
                var hdcDest = ptrGraphics.GetHdc();
                // The GDI copy of the image and every bitmap created below are deleted at the end,
                // after being deselected.
                var maskBitmap = image.GetHbitmap();
                var sourceDC = NativeMethods.CreateCompatibleDC(hdcDest);
                var hSrcBitmap = NativeMethods.SelectObject(sourceDC, maskBitmap);
                var destDCM = NativeMethods.CreateCompatibleDC(hdcDest);
                var hDestDCOld = NativeMethods.SelectObject(destDCM, formTarget.Bitmap(hdcDest));

                var destDC = NativeMethods.CreateCompatibleDC(sourceDC);
                var hbmMask = NativeMethods.CreateCompatibleBitmap(sourceDC, w, h);
                var hbmMaskOld = NativeMethods.SelectObject(destDC, hbmMask);

                // The area is copied into hbmMask, and sourceDC is then switched to that copy, so
                // the masking steps below work on a w×h bitmap starting at 0,0.
                NativeMethods.BitBlt(destDC, 0, 0, w, h, sourceDC, x, y, NativeMethods.TernaryRasterOperations.SRCCOPY);
                NativeMethods.SelectObject(destDC, hbmMaskOld);
                NativeMethods.SelectObject(sourceDC, hSrcBitmap);
                NativeMethods.SelectObject(sourceDC, hbmMask);

                // destDC is back on its original bitmap at this point, so the compatible bitmap
                // created from it is monochrome and can hold the mask.
                var hbmResult = NativeMethods.CreateCompatibleBitmap(destDC, w, h);  // create a new monochrome mask of the same size 
                hbmMaskOld = NativeMethods.SelectObject(destDC, hbmResult);

                NativeMethods.SetBkColor(sourceDC, (uint)ColorTranslator.ToWin32(crTransparent));
                // Matching pixels of the copy become 1 in the mask; the AND below then blacks them
                // out in the copy.
                NativeMethods.BitBlt(destDC, 0, 0, w, h, sourceDC, 0, 0, NativeMethods.TernaryRasterOperations.SRCCOPY);

                NativeMethods.SetBkColor(sourceDC, (uint)ColorTranslator.ToWin32(Color.Black));
                NativeMethods.SetTextColor(sourceDC, (uint)ColorTranslator.ToWin32(Color.White));
                NativeMethods.BitBlt(sourceDC, 0, 0, w, h, destDC, 0, 0, NativeMethods.TernaryRasterOperations.SRCAND);

                NativeMethods.SetBkColor(sourceDC, (uint)ColorTranslator.ToWin32(Color.White));
                NativeMethods.SetTextColor(sourceDC, (uint)ColorTranslator.ToWin32(Color.Black));
                NativeMethods.SetTextColor(destDCM, (uint)ColorTranslator.ToWin32(Color.Black));
                NativeMethods.SetBkColor(destDCM, (uint)ColorTranslator.ToWin32(Color.White));
                NativeMethods.SetStretchBltMode(destDCM, mode ? NativeMethods.STRETCH_HALFTONE : NativeMethods.STRETCH_DELETESCANS);
                NativeMethods.SetBrushOrgEx(destDCM, 0, 0, IntPtr.Zero);
                // The target keeps its pixels where the image was transparent and turns black
                // elsewhere; the OR with the copy then adds the image's pixels into that black
                // area.
                NativeMethods.StretchBlt(destDCM, x2, y2, w2, h2, destDC, 0, 0, w, h, NativeMethods.TernaryRasterOperations.SRCAND);
                NativeMethods.StretchBlt(destDCM, x2, y2, w2, h2, sourceDC, 0, 0, w, h, NativeMethods.TernaryRasterOperations.SRCPAINT);

                NativeMethods.SetTextColor(destDCM, (uint)ColorTranslator.ToWin32(Color.Black));
                NativeMethods.SetBkColor(destDCM, (uint)ColorTranslator.ToWin32(Color.White));
                NativeMethods.SelectObject(destDC, hbmMaskOld);
                NativeMethods.DeleteDC(destDC);
                NativeMethods.SelectObject(destDCM, hDestDCOld);
                NativeMethods.DeleteDC(destDCM);
                NativeMethods.SelectObject(sourceDC, hSrcBitmap);
                NativeMethods.DeleteDC(sourceDC);
                NativeMethods.DeleteObject(maskBitmap);
                NativeMethods.DeleteObject(hbmMask);
                NativeMethods.DeleteObject(hbmResult);
                ptrGraphics.ReleaseHdc();
            }
        }

        private static Bitmap RotateImage(Bitmap bmpSrc, float theta, Color color, bool clip)
        {
            // Clip mode keeps the source size, rotating about the centre on a canvas of the same
            // size, so corners that turn outside it are lost.
            if (clip)
            {
                var bmp = new Bitmap(bmpSrc.Width, bmpSrc.Height);
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    try
                    {
                        g.Clear(color);
                    }
                    catch
                    {
                    }
                    // The transform moves the origin to the centre, rotates, and moves it back, so
                    // the image turns about its own centre.
                    g.TranslateTransform(bmp.Width / 2f, bmp.Height / 2f);
                    g.RotateTransform(theta);
                    g.TranslateTransform(-bmp.Width / 2f, -bmp.Height / 2f);
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.DrawImage(bmpSrc, new Point(0, 0));
                }
                return bmp;
            }

            var mtrxRotate = new Matrix();

            // Without clipping, the matrix centres the image on the origin and then rotates it
            // there. The halves use integer division, so an odd width of 101 shifts by 50.
            mtrxRotate.Translate(bmpSrc.Width / -2, bmpSrc.Height / -2, MatrixOrder.Append);
            mtrxRotate.RotateAt(theta, new Point(0, 0), MatrixOrder.Append);

            using (var gp = new GraphicsPath())
            {
                // The three points are the top-left, top-right and bottom-left corners, the order
                // that DrawImage's parallelogram overload expects.
                gp.AddPolygon(new[] { new Point(0, 0),
                                  new Point(bmpSrc.Width, 0),
                                  new Point(0, bmpSrc.Height)});
                gp.Transform(mtrxRotate);
                PointF[] pts = gp.PathPoints;
                // The canvas size is the bounding box of the rotated corners: 100×50 turned 90
                // degrees gives 50×100.
                var bbox = BoundingBox(bmpSrc, mtrxRotate);
                var bmpDest = new Bitmap(bbox.Width, bbox.Height);
                using (Graphics g = Graphics.FromImage(bmpDest))
                {
                    try
                    {
                        g.Clear(color);
                    }
                    catch
                    {
                    }
                    var mtrxTransform = new Matrix();
                    // Moving the origin to the canvas centre places the image, rotated about its
                    // own centre, in the middle of the canvas.
                    mtrxTransform.Translate(bmpDest.Width / 2, bmpDest.Height / 2, MatrixOrder.Append);
                    g.Transform = mtrxTransform;
                    g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                    g.DrawImage(bmpSrc, pts);
                    // The new bitmap belongs to the caller, which DrawRot disposes through its
                    // using block.
                    return bmpDest;
                }
            }
        }

        private static Rectangle BoundingBox(Image img, Matrix matrix)
        {
            var gp = default(GraphicsUnit);
            // For a bitmap, GetBounds reports 0,0 to width,height in pixels, rounded here to whole
            // numbers.
            var boundingBox = Rectangle.Round(img.GetBounds(ref gp)); // W + H
            var topLeft = new Point(boundingBox.Left, boundingBox.Top);
            var topRight = new Point(boundingBox.Right, boundingBox.Top);
            var bottomRight = new Point(boundingBox.Right, boundingBox.Bottom);
            var bottomLeft = new Point(boundingBox.Left, boundingBox.Bottom);
            var gptemp = new GraphicsPath(new[] { topLeft, topRight, bottomRight, bottomLeft },
                                          new[] { (byte) PathPointType.Start, (byte) PathPointType.Line, (byte) PathPointType.Line, (byte) PathPointType.Line });
            // The four corners are run through the same matrix as the image, and the rounded
            // bounds of the result give the size a canvas needs to hold the transformed image.
            gptemp.Transform(matrix);
            return Rectangle.Round(gptemp.GetBounds());
        }
    }
}
