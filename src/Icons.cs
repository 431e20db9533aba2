/*
 * Draws the 24-by-24 component icons at run time with GDI+, one static Bitmap property per icon.
 * Every getter follows the same steps: allocate a new Bitmap, open a Graphics on it, turn on
 * antialiasing, clear to transparent, then paint fills first and outlines or accents after so
 * later strokes sit on top. It then disposes the Graphics and returns the bitmap. A shared palette
 * of read-only colors keeps the set consistent, and two private Graphics extension methods built
 * on one path helper supply the rounded rectangles. No field changes after type initialization, so
 * the getters are independent and can be read in any order.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace RobotExporterGH
{
    /// <summary>
    /// 3D style icons for the RobotExporter Grasshopper components.
    /// </summary>
    public static class Icons
    {
        #region Color Scheme

        /// <summary>
        /// Palette shared by the icons; each color uses the three-argument FromArgb, so alpha is
        /// 255 and every palette color is fully opaque. Changing a value recolors every icon that
        /// refers to it.
        /// </summary>
        private static readonly Color RobotBlue = Color.FromArgb(70, 130, 180);
        private static readonly Color RobotOrange = Color.FromArgb(255, 140, 0);
        private static readonly Color RobotGreen = Color.FromArgb(60, 179, 113);
        private static readonly Color RobotPurple = Color.FromArgb(138, 43, 226);
        private static readonly Color RobotRed = Color.FromArgb(220, 80, 80);
        private static readonly Color RobotTeal = Color.FromArgb(0, 139, 139);
        /// <summary>
        /// DarkGray is the outline color of most icons and the dot color of several; LightGray
        /// fills joint discs and eyes.
        /// </summary>
        private static readonly Color DarkGray = Color.FromArgb(60, 60, 60);
        private static readonly Color LightGray = Color.FromArgb(180, 180, 180);

        #endregion

        #region Component Icons

        /// <summary>Material icon - 3D cube outline</summary>
        public static Bitmap Material
        {
            // Builds a new bitmap on every read, and nothing is cached. Each access therefore
            // allocates, and the caller owns the returned Bitmap and must dispose it.
            get
            {
                // A Bitmap created from width and height alone uses a 32-bit ARGB format, which is
                // what lets the Clear below give real transparency instead of an opaque
                // background.
                var bmp = new Bitmap(24, 24);
                // Only the Graphics is disposed by this using block; the Bitmap outlives it
                // because it is handed to the caller.
                using (var g = Graphics.FromImage(bmp))
                {
                    // Antialiasing smooths diagonals and arcs at this small size; it only affects
                    // drawing calls made after it is set, so it must come first.
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    // Clearing to Color.Transparent gives every pixel zero alpha, so anything left
                    // unpainted lets the host background show through.
                    g.Clear(Color.Transparent);
                    
                    // 3D Cube isometric projection
                    Point[] pts = new Point[]
                    {
                        new Point(4, 8), new Point(12, 4), new Point(20, 8),
                        new Point(20, 16), new Point(12, 20), new Point(4, 16)
                    };
                    
                    // Fill faces with gradients
                    using (var brush = new LinearGradientBrush(pts[0], pts[4], RobotOrange, Color.FromArgb(200, 100, 0)))
                    {
                        // Left face of the cube: the quad from the left corner (4,8) over the apex
                        // (12,4), down the center edge to (12,20) and back to (4,16). The gradient
                        // runs along the diagonal from pts[0] to pts[4], so the face darkens
                        // toward its lower right.
                        g.FillPolygon(brush, new Point[] { pts[0], pts[1], pts[4], pts[5] });
                    }
                    using (var brush = new LinearGradientBrush(pts[1], pts[3], Color.FromArgb(255, 180, 60), RobotOrange))
                    {
                        // Right face: apex (12,4), right corners (20,8) and (20,16), and bottom
                        // (12,20). Its lighter ramp, from the apex to pts[3], makes it read as the
                        // lit side against the darker left face.
                        g.FillPolygon(brush, new Point[] { pts[1], pts[2], pts[3], pts[4] });
                    }
                    using (var brush = new SolidBrush(Color.FromArgb(255, 200, 100)))
                    {
                        g.FillPolygon(brush, new Point[] { pts[0], pts[1], new Point(12, 4), new Point(4, 8) });
                    }
                    
                    // Outline
                    using (var pen = new Pen(DarkGray, 1.5f))
                    {
                        // DrawPolygon closes the six-point outline itself; the line from pts[1] to
                        // pts[4] is the vertical edge at x 12 that separates the two faces.
                        g.DrawPolygon(pen, pts);
                        g.DrawLine(pen, pts[1], pts[4]);
                        g.DrawLine(pen, pts[0], pts[1]);
                    }
                }
                // Returned after the using block, so the Graphics is already released while the
                // Bitmap stays alive.
                return bmp;
            }
        }

        /// <summary>Link icon - link/rod shape</summary>
        public static Bitmap Link
        {
            get
            {
                var bmp = new Bitmap(24, 24);
                using (var g = Graphics.FromImage(bmp))
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.Clear(Color.Transparent);
                    
                    // The gradient rectangle (2,6,20,12) is larger than the rod it fills
                    // (4,8,16,8), so only the middle band of the blue-to-dark ramp shows. A brush
                    // rectangle smaller than the fill would make the gradient tile and repeat.
                    using (var brush = new LinearGradientBrush(new Rectangle(2, 6, 20, 12), RobotBlue, Color.FromArgb(40, 80, 120), LinearGradientMode.Vertical))
                    {
                        g.FillRoundedRectangle(brush, 4, 8, 16, 8, 2);
                    }
                    using (var pen = new Pen(Color.FromArgb(120, 180, 220), 1f))
                    {
                        // A one-pixel light stroke at y 9, just under the rod's top edge at y 8,
                        // gives a highlight along the top.
                        g.DrawLine(pen, 6, 9, 18, 9);
                    }
                    using (var brush = new SolidBrush(LightGray))
                    {
                        // End eyes are 6-pixel circles at x 2 and 16, centered at (5,12) and
                        // (19,12), overlapping the rod ends at x 4 and x 20.
                        g.FillEllipse(brush, 2, 9, 6, 6);
                        g.FillEllipse(brush, 16, 9, 6, 6);
                    }
                    using (var brush = new SolidBrush(DarkGray))
                    {
                        // The 2-pixel dots at (4,11) and (18,11) have centers (5,12) and (19,12),
                        // the same as the eyes, so moving an eye means moving its dot by the same
                        // amount.
                        g.FillEllipse(brush, 4, 11, 2, 2);
                        g.FillEllipse(brush, 18, 11, 2, 2);
                    }
                    // Outlines come last so they stay on top of every fill; the rod outline goes
                    // before the eye outlines, matching the fill order.
                    using (var pen = new Pen(DarkGray, 1.2f))
                    {
                        g.DrawRoundedRectangle(pen, 4, 8, 16, 8, 2);
                        g.DrawEllipse(pen, 2, 9, 6, 6);
                        g.DrawEllipse(pen, 16, 9, 6, 6);
                    }
                }
                return bmp;
            }
        }

        /// <summary>Joint icon - circle with arrows</summary>
        public static Bitmap Joint
        {
            get
            {
                var bmp = new Bitmap(24, 24);
                using (var g = Graphics.FromImage(bmp))
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.Clear(Color.Transparent);
                    
                    // The brush rectangle and the disc are both (6,6,12,12), so the diagonal
                    // gradient runs exactly from the disc's top-left to its bottom-right; the disc
                    // is centered at (12,12).
                    using (var brush = new LinearGradientBrush(new Rectangle(6, 6, 12, 12), LightGray, Color.FromArgb(100, 100, 100), LinearGradientMode.ForwardDiagonal))
                    {
                        g.FillEllipse(brush, 6, 6, 12, 12);
                    }
                    using (var brush = new SolidBrush(RobotGreen))
                    {
                        // Green hub of 6 pixels at (9,9), centered on the same point (12,12).
                        g.FillEllipse(brush, 9, 9, 6, 6);
                    }
                    using (var pen = new Pen(RobotGreen, 2f) { StartCap = LineCap.Round, EndCap = LineCap.ArrowAnchor })
                    {
                        // Arrows ride on a 20-pixel circle around the same center (12,12). GDI+
                        // measures angles in degrees clockwise from the positive x axis with y
                        // pointing down, so this arc starts at 200, sweeps 80 to 280 and puts the
                        // arrowhead near the top.
                        g.DrawArc(pen, 2, 2, 20, 20, 200, 80);
                    }
                    using (var pen = new Pen(RobotGreen, 2f) { StartCap = LineCap.Round, EndCap = LineCap.ArrowAnchor })
                    {
                        // The second arc is the first turned by 180 degrees (20 to 100), ending
                        // near the bottom, so both arrows turn the same way around the joint.
                        g.DrawArc(pen, 2, 2, 20, 20, 20, 80);
                    }
                    using (var pen = new Pen(DarkGray, 1.2f))
                    {
                        // Outlining the disc last keeps its edge on top of the gradient fill.
                        g.DrawEllipse(pen, 6, 6, 12, 12);
                    }
                }
                return bmp;
            }
        }

        /// <summary>Mimic joint icon - two joints with link</summary>
        public static Bitmap Mimic
        {
            get
            {
                var bmp = new Bitmap(24, 24);
                using (var g = Graphics.FromImage(bmp))
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.Clear(Color.Transparent);
                    
                    // Two stacked usings share one scope; the discs centered at (6,11) and (18,11)
                    // are filled first and then outlined with the same pen.
                    using (var brush = new SolidBrush(LightGray))
                    using (var pen = new Pen(DarkGray, 1.1f))
                    {
                        g.FillEllipse(brush, 3, 8, 6, 6);
                        g.FillEllipse(brush, 15, 8, 6, 6);
                        g.DrawEllipse(pen, 3, 8, 6, 6);
                        g.DrawEllipse(pen, 15, 8, 6, 6);
                    }
                    
                    using (var pen = new Pen(RobotPurple, 2f) { StartCap = LineCap.Round, EndCap = LineCap.ArrowAnchor })
                    {
                        // Purple arc around the left disc: its box (1,4,10,14) is centered on
                        // (6,11) like the disc. It starts at 220 degrees and sweeps 220 clockwise
                        // to 440, which is 80 degrees, below the disc where the arrowhead lands.
                        g.DrawArc(pen, 1, 4, 10, 14, 220, 220);
                    }
                    using (var pen = new Pen(RobotOrange, 2f) { StartCap = LineCap.Round, EndCap = LineCap.ArrowAnchor })
                    {
                        // The orange arc is the left one moved 12 pixels right and rotated by 180
                        // degrees: box centered on (18,11), start 40 instead of 220, same 220
                        // sweep.
                        g.DrawArc(pen, 13, 4, 10, 14, 40, 220);
                    }
                    using (var pen = new Pen(RobotGreen, 1.6f) { DashStyle = DashStyle.Dash })
                    {
                        // The dashed link spans x 9 to 15, from the right edge of the left disc (3
                        // plus 6) to the left edge of the right disc.
                        g.DrawLine(pen, 9, 11, 15, 11);
                    }
                    using (var brush = new SolidBrush(DarkGray))
                    {
                        // Two overlapping rectangles form a plus sign centered at (12,6): a 4-by-2
                        // bar across and a 2-by-4 bar down.
                        g.FillRectangle(brush, 10, 5, 4, 2);
                        g.FillRectangle(brush, 11, 4, 2, 4);
                    }
                }
                return bmp;
            }
        }

        /// <summary>Link Dynamics Override icon - link with dynamics parameters</summary>
        public static Bitmap DynamicsOverride
        {
            get
            {
                var bmp = new Bitmap(24, 24);
                using (var g = Graphics.FromImage(bmp))
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.Clear(Color.Transparent);
                    
                    // Here the gradient rectangle matches the rod (3,8,12,8) exactly, unlike Link,
                    // so the full ramp from blue to dark is visible.
                    using (var brush = new LinearGradientBrush(new Rectangle(3, 8, 12, 8), RobotBlue, Color.FromArgb(40, 80, 120), LinearGradientMode.Vertical))
                    {
                        g.FillRoundedRectangle(brush, 3, 8, 12, 8, 2);
                    }
                    using (var pen = new Pen(DarkGray, 1.1f))
                    {
                        g.DrawRoundedRectangle(pen, 3, 8, 12, 8, 2);
                    }
                    
                    // Dynamic markers
                    using (var brush = new SolidBrush(RobotOrange))
                    {
                        // Markers are 6-pixel circles centered at (18,7) and (18,17), stacked to
                        // the right of the rod, which ends at x 15.
                        g.FillEllipse(brush, 15, 4, 6, 6);
                        g.FillEllipse(brush, 15, 14, 6, 6);
                    }
                    using (var pen = new Pen(DarkGray, 1f))
                    {
                        g.DrawEllipse(pen, 15, 4, 6, 6);
                        g.DrawEllipse(pen, 15, 14, 6, 6);
                    }
                    
                    // Link arrows
                    using (var pen = new Pen(RobotGreen, 1.8f) { EndCap = LineCap.ArrowAnchor })
                    {
                        // Arrows fan out from (12,12) on the rod to (18,8) and (18,16), just
                        // inside each marker; they are drawn last so they cross over the rod and
                        // the marker outlines.
                        g.DrawLine(pen, 12, 12, 18, 8);
                        g.DrawLine(pen, 12, 12, 18, 16);
                    }
                }
                return bmp;
            }
        }

        /// <summary>Collision matrix icon - matrix with X marks</summary>
        public static Bitmap CollisionMatrix
        {
            get
            {
                var bmp = new Bitmap(24, 24);
                using (var g = Graphics.FromImage(bmp))
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.Clear(Color.Transparent);
                    
                    // Links as ellipses
                    using (var brush = new SolidBrush(RobotBlue))
                    {
                        // Blue circles fill the left column (x 3) and orange ones the right column
                        // (x 16), top row at y 4 and bottom row at y 15, centered at x 5.5 or 18.5
                        // and y 6.5 or 17.5.
                        g.FillEllipse(brush, 3, 4, 5, 5);
                        g.FillEllipse(brush, 3, 15, 5, 5);
                    }
                    using (var brush = new SolidBrush(RobotOrange))
                    {
                        g.FillEllipse(brush, 16, 4, 5, 5);
                        g.FillEllipse(brush, 16, 15, 5, 5);
                    }
                    using (var pen = new Pen(DarkGray, 1f))
                    {
                        g.DrawEllipse(pen, 3, 4, 5, 5);
                        g.DrawEllipse(pen, 3, 15, 5, 5);
                        g.DrawEllipse(pen, 16, 4, 5, 5);
                        g.DrawEllipse(pen, 16, 15, 5, 5);
                    }
                    
                    // Exclusion markers
                    using (var pen = new Pen(RobotRed, 1.4f))
                    {
                        // Red lines join the four circles: horizontals at y 6 and 17, verticals at
                        // x 5 and 18.
                        g.DrawLine(pen, 7, 6, 16, 6);
                        g.DrawLine(pen, 7, 17, 16, 17);
                        g.DrawLine(pen, 5, 9, 5, 15);
                        g.DrawLine(pen, 18, 9, 18, 15);
                        // The two diagonals, (7,6) to (16,17) and (7,17) to (16,6), cross at
                        // (11.5,11.5) and form the X in the middle of the grid.
                        g.DrawLine(pen, 7, 6, 16, 17);
                        g.DrawLine(pen, 7, 17, 16, 6);
                    }
                }
                return bmp;
            }
        }

        /// <summary>Joint calibration icon</summary>
        public static Bitmap JointCalibration
        {
            get
            {
                var bmp = new Bitmap(24, 24);
                using (var g = Graphics.FromImage(bmp))
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.Clear(Color.Transparent);
                    
                    // A 10-pixel disc centered at (10,10), leaving the right side free for the
                    // plus sign; its brush rectangle equals its bounds, so the gradient spans it
                    // exactly.
                    using (var brush = new LinearGradientBrush(new Rectangle(5, 5, 10, 10), LightGray, Color.FromArgb(110, 110, 110), LinearGradientMode.ForwardDiagonal))
                    {
                        g.FillEllipse(brush, 5, 5, 10, 10);
                    }
                    using (var pen = new Pen(DarkGray, 1f))
                    {
                        g.DrawEllipse(pen, 5, 5, 10, 10);
                    }
                    using (var brush = new SolidBrush(RobotGreen))
                    {
                        g.FillEllipse(brush, 8, 8, 4, 4);
                    }
                    using (var pen = new Pen(RobotOrange, 2f) { EndCap = LineCap.ArrowAnchor })
                    {
                        // The orange arrow follows a circle of radius 8 around the same center
                        // (10,10), from 210 to 310 degrees: across the top of the disc, with the
                        // head at the upper right.
                        g.DrawArc(pen, 2, 2, 16, 16, 210, 100);
                    }
                    using (var brush = new SolidBrush(RobotPurple))
                    using (var pen = new Pen(DarkGray, 1f))
                    {
                        // The purple plus sign is two overlapping bars, 5-by-2 across at (16,7)
                        // and 2-by-6 down at (18,5), crossing near (19,8). Only the horizontal bar
                        // gets an outline.
                        g.FillRectangle(brush, 16, 7, 5, 2);
                        g.FillRectangle(brush, 18, 5, 2, 6);
                        g.DrawRectangle(pen, 16, 7, 5, 2);
                    }
                }
                return bmp;
            }
        }

        /// <summary>Assembler icon - blocks with connections</summary>
        public static Bitmap Assembler
        {
            get
            {
                var bmp = new Bitmap(24, 24);
                using (var g = Graphics.FromImage(bmp))
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.Clear(Color.Transparent);
                    
                    // Four colored blocks sit left, right, top and bottom around a dark square
                    // from (9,9) to (15,15). Each brace-less using disposes its brush right after
                    // its single fill.
                    using (var brush = new SolidBrush(RobotBlue))
                        g.FillRectangle(brush, 2, 10, 6, 4);
                    using (var brush = new SolidBrush(RobotGreen))
                        g.FillRectangle(brush, 16, 10, 6, 4);
                    using (var brush = new SolidBrush(RobotOrange))
                        g.FillRectangle(brush, 10, 2, 4, 6);
                    using (var brush = new SolidBrush(RobotPurple))
                        g.FillRectangle(brush, 10, 16, 4, 6);
                    
                    using (var brush = new SolidBrush(DarkGray))
                        g.FillRectangle(brush, 9, 9, 6, 6);
                    
                    using (var pen = new Pen(DarkGray, 1.5f) { EndCap = LineCap.ArrowAnchor })
                    {
                        // Each arrow is 2 pixels long and points from a block toward the center
                        // square: the left block ends at x 8 and the square starts at x 9, hence 7
                        // to 9. The other three mirror this around (12,12).
                        g.DrawLine(pen, 7, 12, 9, 12);
                        g.DrawLine(pen, 17, 12, 15, 12);
                        g.DrawLine(pen, 12, 7, 12, 9);
                        g.DrawLine(pen, 12, 17, 12, 15);
                    }
                    
                    using (var pen = new Pen(DarkGray, 1f))
                    {
                        // Block outlines are drawn after the arrows, so each arrow's tail lies
                        // under its block's border.
                        g.DrawRectangle(pen, 2, 10, 6, 4);
                        g.DrawRectangle(pen, 16, 10, 6, 4);
                        g.DrawRectangle(pen, 10, 2, 4, 6);
                        g.DrawRectangle(pen, 10, 16, 4, 6);
                    }
                }
                return bmp;
            }
        }

        /// <summary>Assembly icon - box with mechanism</summary>
        public static Bitmap Assembly
        {
            get
            {
                var bmp = new Bitmap(24, 24);
                using (var g = Graphics.FromImage(bmp))
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.Clear(Color.Transparent);
                    
                    // A pale container 20 by 16 at (2,4) with corner radius 3; its vertical
                    // gradient goes from near-white at the top to LightGray at the bottom.
                    using (var brush = new LinearGradientBrush(new Rectangle(2, 4, 20, 16), Color.FromArgb(245, 245, 245), LightGray, LinearGradientMode.Vertical))
                    {
                        g.FillRoundedRectangle(brush, 2, 4, 20, 16, 3);
                    }
                    using (var pen = new Pen(DarkGray, 1.2f))
                    {
                        g.DrawRoundedRectangle(pen, 2, 4, 20, 16, 3);
                    }
                    
                    using (var brush = new SolidBrush(RobotBlue))
                    {
                        // Three inner parts: blue and green on the left at y 6 and y 13, and
                        // purple on the right at (13,9), spanning y 9 to 15 between them.
                        g.FillRoundedRectangle(brush, 4, 6, 8, 5, 2);
                    }
                    using (var brush = new SolidBrush(RobotGreen))
                    {
                        g.FillRoundedRectangle(brush, 4, 13, 8, 5, 2);
                    }
                    using (var brush = new SolidBrush(RobotPurple))
                    {
                        g.FillRoundedRectangle(brush, 13, 9, 7, 6, 2);
                    }
                    using (var pen = new Pen(DarkGray, 1.2f) { StartCap = LineCap.Round, EndCap = LineCap.Round })
                    {
                        // Short round-capped strokes link the left parts to the purple one: from
                        // (12,8) down to (13,11) and from (12,15) up to (13,13).
                        g.DrawLine(pen, 12, 8, 13, 11);
                        g.DrawLine(pen, 12, 15, 13, 13);
                    }
                    using (var brush = new SolidBrush(DarkGray))
                    {
                        // The dots at (11,7) and (11,14) are centered on the left stroke ends
                        // (12,8) and (12,15); the other two sit just right of the strokes' right
                        // ends.
                        g.FillEllipse(brush, 11, 7, 2, 2);
                        g.FillEllipse(brush, 11, 14, 2, 2);
                        g.FillEllipse(brush, 13, 11, 2, 2);
                        g.FillEllipse(brush, 13, 13, 2, 2);
                    }
                }
                return bmp;
            }
        }

        /// <summary>Attach assemblies icon - two containers with link</summary>
        public static Bitmap Attach
        {
            get
            {
                var bmp = new Bitmap(24, 24);
                using (var g = Graphics.FromImage(bmp))
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.Clear(Color.Transparent);
                    
                    // Blue container at x 2 to 10 and green one at x 14 to 22, both 8 pixels
                    // square at y 8; each gradient rectangle equals its box.
                    using (var brush = new LinearGradientBrush(new Rectangle(2, 8, 8, 8), RobotBlue, Color.FromArgb(40, 80, 120), LinearGradientMode.Vertical))
                        g.FillRoundedRectangle(brush, 2, 8, 8, 8, 2);
                    using (var brush = new LinearGradientBrush(new Rectangle(14, 8, 8, 8), RobotGreen, Color.FromArgb(40, 120, 80), LinearGradientMode.Vertical))
                        g.FillRoundedRectangle(brush, 14, 8, 8, 8, 2);
                    
                    using (var pen = new Pen(DarkGray, 1f))
                    {
                        g.DrawRoundedRectangle(pen, 2, 8, 8, 8, 2);
                        g.DrawRoundedRectangle(pen, 14, 8, 8, 8, 2);
                    }
                    
                    // The orange arrow bridges the 4-pixel gap from x 10 to x 14 at y 12.
                    using (var pen = new Pen(RobotOrange, 2f) { StartCap = LineCap.Round, EndCap = LineCap.ArrowAnchor })
                        g.DrawLine(pen, 10, 12, 14, 12);
                    
                    // The gray hub at (9,10) is painted after the arrow, so it sits on top of the
                    // shaft; swapping these steps would draw the arrow over the hub.
                    using (var brush = new SolidBrush(LightGray))
                        g.FillEllipse(brush, 9, 10, 5, 5);
                    using (var pen = new Pen(DarkGray, 1f))
                        g.DrawEllipse(pen, 9, 10, 5, 5);
                    // A 1-pixel dark dot at (11,12) marks the hub center.
                    using (var brush = new SolidBrush(DarkGray))
                        g.FillEllipse(brush, 11, 12, 1, 1);
                }
                return bmp;
            }
        }

        /// <summary>Export/Save icon - document with arrow</summary>
        public static Bitmap Export
        {
            get
            {
                var bmp = new Bitmap(24, 24);
                using (var g = Graphics.FromImage(bmp))
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.Clear(Color.Transparent);
                    
                    // The page rectangle is kept in a variable so the gradient brush, the fill and
                    // the outline all use the same bounds: x 3 to 15, y 4 to 20.
                    var rect = new Rectangle(3, 4, 12, 16);
                    using (var brush = new LinearGradientBrush(rect, Color.FromArgb(250, 250, 250), Color.FromArgb(210, 210, 210), LinearGradientMode.Vertical))
                    {
                        g.FillRoundedRectangle(brush, rect.X, rect.Y, rect.Width, rect.Height, 2);
                    }
                    using (var pen = new Pen(DarkGray, 1.1f))
                    {
                        g.DrawRoundedRectangle(pen, rect.X, rect.Y, rect.Width, rect.Height, 2);
                    }
                    
                    // Corner fold
                    using (var brush = new SolidBrush(Color.FromArgb(230, 230, 230)))
                        g.FillPolygon(brush, new Point[] { new Point(11, 4), new Point(15, 8), new Point(15, 4) });
                    using (var pen = new Pen(DarkGray, 1f))
                    {
                        // These two lines draw the fold's diagonal and its top edge; the
                        // triangle's right edge lies on the page outline already drawn at x 15.
                        g.DrawLine(pen, 11, 4, 15, 8);
                        g.DrawLine(pen, 11, 4, 15, 4);
                    }
                    
                    using (var pen = new Pen(RobotOrange, 2.2f) { StartCap = LineCap.Round, EndCap = LineCap.ArrowAnchor })
                    {
                        // The arrow starts inside the page at x 8 and runs out past its right edge
                        // at x 15 to x 22, leaving little room before the 24-pixel edge of the
                        // bitmap.
                        g.DrawLine(pen, 8, 12, 22, 12);
                    }
                }
                return bmp;
            }
        }

        /// <summary>Sensor icon - 3D camera</summary>
        public static Bitmap Sensor
        {
            get
            {
                var bmp = new Bitmap(24, 24);
                using (var g = Graphics.FromImage(bmp))
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.Clear(Color.Transparent);
                    
                    // The body's gradient rectangle (3,6,14,12) extends one pixel above and below
                    // the filled body (3,7,14,10), so the fill shows slightly less than the full
                    // ramp.
                    using (var brush = new LinearGradientBrush(new Rectangle(3, 6, 14, 12), Color.FromArgb(80, 80, 80), DarkGray, LinearGradientMode.Vertical))
                    {
                        g.FillRoundedRectangle(brush, 3, 7, 14, 10, 2);
                    }
                    using (var brush = new LinearGradientBrush(new Rectangle(15, 8, 6, 8), RobotTeal, Color.FromArgb(0, 100, 100), LinearGradientMode.Horizontal))
                    {
                        // The lens, centered at (18,12), overlaps the body's right edge at x 17;
                        // its horizontal gradient rectangle starts at x 15, one pixel right of the
                        // circle.
                        g.FillEllipse(brush, 14, 8, 8, 8);
                    }
                    // The highlight uses alpha 100 of 255, so the teal lens shows through it.
                    using (var brush = new SolidBrush(Color.FromArgb(100, 255, 255, 255)))
                        g.FillEllipse(brush, 16, 10, 3, 3);
                    // The pupil shares the lens center, (18,12).
                    using (var brush = new SolidBrush(DarkGray))
                        g.FillEllipse(brush, 17, 11, 2, 2);
                    
                    // An arc on a 6-by-12 box to the right of the lens, from -60 to 60 degrees,
                    // draws a right-facing curve; a negative start angle counts counterclockwise
                    // from the positive x axis.
                    using (var pen = new Pen(RobotTeal, 1.2f))
                        g.DrawArc(pen, 18, 6, 6, 12, -60, 120);
                    
                    using (var pen = new Pen(DarkGray, 1.2f))
                    {
                        // Outlines follow the fills, so the lens outline is drawn over the body
                        // outline where the two meet.
                        g.DrawRoundedRectangle(pen, 3, 7, 14, 10, 2);
                        g.DrawEllipse(pen, 14, 8, 8, 8);
                    }
                    // The small box on top, y 4 to 7, is added after the outlines and meets the
                    // body's top edge at y 7.
                    using (var brush = new SolidBrush(Color.FromArgb(100, 100, 100)))
                        g.FillRectangle(brush, 6, 4, 6, 3);
                    using (var pen = new Pen(DarkGray, 1f))
                        g.DrawRectangle(pen, 6, 4, 6, 3);
                }
                return bmp;
            }
        }

        /// <summary>Joint Type icon</summary>
        public static Bitmap JointType
        {
            get
            {
                var bmp = new Bitmap(24, 24);
                using (var g = Graphics.FromImage(bmp))
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.Clear(Color.Transparent);
                    
                    // The star is computed rather than listed: centered at (9,12), with tips at
                    // radius 7 and notches at radius 5. Six tips give 12 vertices.
                    float centerX = 9f, centerY = 12f;
                    float outerRadius = 7f, innerRadius = 5f;
                    int numPoints = 6;
                    int pointCount = numPoints * 2;
                    
                    PointF[] points = new PointF[pointCount];
                    for (int i = 0; i < pointCount; i++)
                    {
                        // Consecutive vertices are pi/6, or 30 degrees, apart, starting at -pi/2.
                        // Because y grows downward, -pi/2 points straight up, so vertex 0 is (9,
                        // 12-7) = (9,5); vertex 1, at -60 degrees with radius 5, is about
                        // (11.5,7.7).
                        float angle = (float)(i * Math.PI / numPoints - Math.PI / 2);
                        // Even indices take the outer radius and odd ones the inner, so tips and
                        // notches alternate around the star.
                        float r = i % 2 == 0 ? outerRadius : innerRadius;
                        points[i] = new PointF(centerX + r * (float)Math.Cos(angle), centerY + r * (float)Math.Sin(angle));
                    }
                    
                    // The brush rectangle (2,5,14,14) is the outer circle's bounding box, centerX
                    // minus 7 and centerY minus 7 with a side of 14, so the diagonal gradient
                    // spans the whole star.
                    using (var brush = new LinearGradientBrush(new Rectangle(2, 5, 14, 14), RobotGreen, Color.FromArgb(40, 120, 80), LinearGradientMode.ForwardDiagonal))
                        g.FillPolygon(brush, points);
                    using (var pen = new Pen(DarkGray, 1.2f))
                        g.DrawPolygon(pen, points);
                    
                    // The hub (7,10,4,4) is centered on the star center (9,12).
                    using (var brush = new SolidBrush(Color.FromArgb(200, 200, 200)))
                        g.FillEllipse(brush, 7, 10, 4, 4);
                    using (var pen = new Pen(DarkGray, 1f))
                        g.DrawEllipse(pen, 7, 10, 4, 4);
                    
                    using (var pen = new Pen(DarkGray, 1.5f) { StartCap = LineCap.Round, EndCap = LineCap.Round })
                    {
                        // Four list lines at y 6, 10, 14 and 18; each bullet below is a 2-pixel
                        // dot at y 5, 9, 13 or 17, so it is centered on its line's y.
                        g.DrawLine(pen, 17, 6, 22, 6);
                        g.DrawLine(pen, 17, 10, 22, 10);
                        g.DrawLine(pen, 17, 14, 22, 14);
                        g.DrawLine(pen, 17, 18, 22, 18);
                    }
                    using (var brush = new SolidBrush(RobotGreen))
                    {
                        // Bullets at x 14 are centered on x 15, two pixels left of where the lines
                        // start at x 17.
                        g.FillEllipse(brush, 14, 5, 2, 2);
                        g.FillEllipse(brush, 14, 9, 2, 2);
                        g.FillEllipse(brush, 14, 13, 2, 2);
                        g.FillEllipse(brush, 14, 17, 2, 2);
                    }
                }
                return bmp;
            }
        }

        /// <summary>Motor icon</summary>
        public static Bitmap Motor
        {
            get
            {
                var bmp = new Bitmap(24, 24);
                using (var g = Graphics.FromImage(bmp))
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.Clear(Color.Transparent);
                    
                    // Same star construction as JointType, with 7 tips (14 vertices) around
                    // (10,12) and a shallower notch radius of 5.2.
                    float centerX = 10f, centerY = 12f;
                    float outerRadius = 7f, innerRadius = 5.2f;
                    int numPoints = 7;
                    int pointCount = numPoints * 2;
                    
                    PointF[] points = new PointF[pointCount];
                    for (int i = 0; i < pointCount; i++)
                    {
                        // Steps are pi/7, about 25.7 degrees; vertex 0 again points straight up,
                        // at (10,5).
                        float angle = (float)(i * Math.PI / numPoints - Math.PI / 2);
                        float r = i % 2 == 0 ? outerRadius : innerRadius;
                        points[i] = new PointF(centerX + r * (float)Math.Cos(angle), centerY + r * (float)Math.Sin(angle));
                    }
                    
                    // Brush bounds (3,5,14,14) again equal the outer circle's box: 10 minus 7, 12
                    // minus 7 and a side of 2 times 7.
                    using (var brush = new LinearGradientBrush(new Rectangle(3, 5, 14, 14), RobotOrange, Color.FromArgb(200, 90, 40), LinearGradientMode.ForwardDiagonal))
                        g.FillPolygon(brush, points);
                    using (var pen = new Pen(DarkGray, 1.2f))
                        g.DrawPolygon(pen, points);
                    
                    // A light hub (8,10,4,4) centered on (10,12).
                    using (var brush = new SolidBrush(Color.FromArgb(230, 230, 230)))
                        g.FillEllipse(brush, 8, 10, 4, 4);
                    using (var pen = new Pen(DarkGray, 1f))
                        g.DrawEllipse(pen, 8, 10, 4, 4);
                    
                    using (var brush = new SolidBrush(RobotBlue))
                    {
                        // Six-point bolt shape; the same coordinates are repeated in the outline
                        // below, so an edit must change both lists.
                        Point[] bolt = new Point[] {
                            new Point(17, 6), new Point(14, 13), new Point(17, 13),
                            new Point(15, 18), new Point(21, 10), new Point(18, 10)
                        };
                        g.FillPolygon(brush, bolt);
                    }
                    using (var pen = new Pen(DarkGray, 1f))
                    {
                        g.DrawPolygon(pen, new Point[] {
                            new Point(17, 6), new Point(14, 13), new Point(17, 13),
                            new Point(15, 18), new Point(21, 10), new Point(18, 10)
                        });
                    }
                }
                return bmp;
            }
        }

        /// <summary>Sensor Type icon</summary>
        public static Bitmap SensorType
        {
            get
            {
                var bmp = new Bitmap(24, 24);
                using (var g = Graphics.FromImage(bmp))
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.Clear(Color.Transparent);
                    
                    // Teal body at (2,8,10,8); its brush rectangle extends one pixel above and
                    // below the fill.
                    using (var brush = new LinearGradientBrush(new Rectangle(2, 7, 10, 10), RobotTeal, Color.FromArgb(0, 100, 100), LinearGradientMode.ForwardDiagonal))
                        g.FillRoundedRectangle(brush, 2, 8, 10, 8, 2);
                    using (var pen = new Pen(DarkGray, 1f))
                        g.DrawRoundedRectangle(pen, 2, 8, 10, 8, 2);
                    
                    // The lens circle at (8,9,6,6), centered at (11,12), overhangs the body's
                    // right edge at x 12; the 2-pixel pupil at (10,11) shares that center.
                    using (var brush = new SolidBrush(Color.FromArgb(200, 200, 200)))
                        g.FillEllipse(brush, 8, 9, 6, 6);
                    using (var brush = new SolidBrush(DarkGray))
                        g.FillEllipse(brush, 10, 11, 2, 2);
                    using (var pen = new Pen(DarkGray, 1f))
                        g.DrawEllipse(pen, 8, 9, 6, 6);
                    
                    using (var pen = new Pen(DarkGray, 1.5f) { StartCap = LineCap.Round, EndCap = LineCap.Round })
                    {
                        // Same four-line list as JointType, but with teal bullets, so the two
                        // icons differ mainly in the shape on the left.
                        g.DrawLine(pen, 17, 6, 22, 6);
                        g.DrawLine(pen, 17, 10, 22, 10);
                        g.DrawLine(pen, 17, 14, 22, 14);
                        g.DrawLine(pen, 17, 18, 22, 18);
                    }
                    using (var brush = new SolidBrush(RobotTeal))
                    {
                        g.FillEllipse(brush, 14, 5, 2, 2);
                        g.FillEllipse(brush, 14, 9, 2, 2);
                        g.FillEllipse(brush, 14, 13, 2, 2);
                        g.FillEllipse(brush, 14, 17, 2, 2);
                    }
                }
                return bmp;
            }
        }

        /// <summary>Collision Filter icon</summary>
        public static Bitmap CollisionFilter
        {
            get
            {
                var bmp = new Bitmap(24, 24);
                using (var g = Graphics.FromImage(bmp))
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.Clear(Color.Transparent);
                    
                    // Two boxes, blue at x 2 to 10 and green at x 14 to 22, both spanning y 6 to
                    // 18.
                    using (var brush = new SolidBrush(RobotBlue))
                        g.FillRoundedRectangle(brush, 2, 6, 8, 12, 2);
                    using (var pen = new Pen(DarkGray, 1f))
                        g.DrawRoundedRectangle(pen, 2, 6, 8, 12, 2);
                    
                    using (var brush = new SolidBrush(RobotGreen))
                        g.FillRoundedRectangle(brush, 14, 6, 8, 12, 2);
                    using (var pen = new Pen(DarkGray, 1f))
                        g.DrawRoundedRectangle(pen, 14, 6, 8, 12, 2);
                    
                    using (var pen = new Pen(RobotRed, 2f))
                    {
                        // The red circle centered at (12,12) with radius 4 spans x 8 to 16 and
                        // overlaps both boxes. The slash from (9,15) to (15,9) passes through its
                        // center, making a prohibition sign between them.
                        g.DrawEllipse(pen, 8, 8, 8, 8);
                        g.DrawLine(pen, 9, 15, 15, 9);
                    }
                }
                return bmp;
            }
        }

        /// <summary>Validator icon</summary>
        public static Bitmap Validator
        {
            get
            {
                var bmp = new Bitmap(24, 24);
                using (var g = Graphics.FromImage(bmp))
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.Clear(Color.Transparent);
                    
                    using (var pen = new Pen(LightGray, 3f) { StartCap = LineCap.Round, EndCap = LineCap.Round })
                    {
                        // Gray connector through the three nodes drawn next: (4,18) to (10,10) to
                        // (18,6), near the node centers (4.5,18.5), (10.5,10.5) and (18.5,6.5).
                        g.DrawLine(pen, 4, 18, 10, 10);
                        g.DrawLine(pen, 10, 10, 18, 6);
                    }
                    
                    using (var brush = new SolidBrush(RobotBlue))
                    {
                        // Nodes are filled after the connector, so they cover its ends and its
                        // bend.
                        g.FillEllipse(brush, 2, 16, 5, 5);
                        g.FillEllipse(brush, 8, 8, 5, 5);
                        g.FillEllipse(brush, 16, 4, 5, 5);
                    }
                    
                    using (var pen = new Pen(RobotGreen, 2.5f) { StartCap = LineCap.Round, EndCap = LineCap.Round })
                    {
                        // Green check mark: down-right from (14,14) to (17,18), then up to
                        // (22,10).
                        g.DrawLine(pen, 14, 14, 17, 18);
                        g.DrawLine(pen, 17, 18, 22, 10);
                    }
                    // Orange quarter arc on an 8-pixel box centered at (10,10), from 180 to 270
                    // degrees, which is the upper-left quarter around the middle node.
                    using (var pen = new Pen(RobotOrange, 1.5f))
                        g.DrawArc(pen, 6, 6, 8, 8, 180, 90);
                }
                return bmp;
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Extension method the getters call as g.FillRoundedRectangle. It builds the path, fills
        /// it and disposes the path when the using block ends, so callers never hold the
        /// GraphicsPath.
        /// </summary>
        private static void FillRoundedRectangle(this Graphics g, Brush brush, int x, int y, int width, int height, int radius)
        {
            using (var path = CreateRoundedRectanglePath(x, y, width, height, radius))
            {
                g.FillPath(brush, path);
            }
        }

        /// <summary>
        /// Outline counterpart built on the same path helper, so a fill and a draw with the same
        /// arguments trace exactly the same shape.
        /// </summary>
        private static void DrawRoundedRectangle(this Graphics g, Pen pen, int x, int y, int width, int height, int radius)
        {
            using (var path = CreateRoundedRectanglePath(x, y, width, height, radius))
            {
                g.DrawPath(pen, path);
            }
        }

        /// <summary>
        /// Builds a closed rounded rectangle from four corner arcs, each in a square with a side of
        /// twice the radius, added clockwise: top-left 180 to 270, top-right 270 to 360,
        /// bottom-right 0 to 90, bottom-left 90 to 180.
        /// </summary>
        private static GraphicsPath CreateRoundedRectanglePath(int x, int y, int width, int height, int radius)
        {
            var path = new GraphicsPath();
            // d is the corner diameter. For Link's rod (x 4, y 8, width 16, height 8, radius 2), d
            // is 4 and the corner squares sit at (4,8), (16,8), (16,12) and (4,12).
            int d = radius * 2;
            // Within one figure, AddArc joins each new arc to the end of the previous one with a
            // straight segment, which draws the straight sides without any AddLine calls.
            path.AddArc(x, y, d, d, 180, 90);
            path.AddArc(x + width - d, y, d, d, 270, 90);
            path.AddArc(x + width - d, y + height - d, d, d, 0, 90);
            path.AddArc(x, y + height - d, d, d, 90, 90);
            // CloseFigure adds the left side from the last arc back to the first and marks the
            // figure closed, so DrawPath strokes a complete outline.
            path.CloseFigure();
            // The caller owns the returned path and must dispose it, as both helpers above do.
            return path;
        }

        #endregion
    }
}
