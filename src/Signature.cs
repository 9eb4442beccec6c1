/*
 * Takes a handwritten signature on a touch pad and saves it as a BMP file. SignatureView clamps
 * each touch to a pixel of its 400 x 160 pad and keeps the points as strokes. OnDraw draws these
 * strokes on screen, and GetBitmap rasterises the same segments into an ink grid and encodes it.
 * The activity checks IsBlank before it asks for the bitmap, so an empty pad never writes a file.
 * The result is set before every Finish so the caller always receives an explicit answer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Logistik.Common.Helpers;

namespace Logistik
{
    /// <summary>
    /// The customer signs on the pad. Saving writes the signature as a bitmap to
    /// ShellHelper.GetExternalStorageImagePath(Defs.deliveryImageName) and answers Ok; cancelling,
    /// or saving an empty pad, answers Canceled.
    /// </summary>
    [Activity(Label = "@string/Signature")]
    public class Signature : Activity
    {
        /// <summary>
        /// Assigned in OnCreate; all three button handlers and the back handling read it.
        /// </summary>
        private SignatureView signaturePad;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.Signature);

            signaturePad = FindViewById<SignatureView>(Resource.Id.signaturePad);
            // Clear empties the stroke list, so a save without new strokes after clearing answers
            // Canceled.
            FindViewById<Button>(Resource.Id.clearSignatureBtn).Click += delegate { signaturePad.Clear(); };
            FindViewById<Button>(Resource.Id.cancelSignatureBtn).Click += delegate
            {
                SetResult(Result.Canceled);
                Finish();
            };
            FindViewById<Button>(Resource.Id.saveSignatureBtn).Click += delegate
            {
                if (signaturePad.IsBlank)
                {
                    SetResult(Result.Canceled);
                }
                else
                {
                    // WriteAllBytes creates the file or replaces an earlier signature at the same
                    // path.
                    File.WriteAllBytes(ShellHelper.GetExternalStorageImagePath(Defs.deliveryImageName, this), signaturePad.GetBitmap());
                    SetResult(Result.Ok);
                }
                Finish();
            };
        }

        /// <summary>
        /// The result is set before the default handling finishes the activity.
        /// </summary>
        public override void OnBackPressed()
        {
            SetResult(Result.Canceled);
            base.OnBackPressed();
        }
    }

    /// <summary>
    /// A pad that records the strokes drawn on it, draws them as they are made, and gives them as a
    /// black-on-white BMP image of PadWidth x PadHeight pixels.
    /// </summary>
    public class SignatureView : View
    {
        /// <summary>
        /// Touch points are clamped to these bounds, and GetBitmap's ink grid and BMP header use
        /// the same numbers. A change here resizes the saved image.
        /// </summary>
        private const int PadWidth = 400, PadHeight = 160;
        /// <summary>
        /// Each inner list is one stroke, from a touch-down until the next down. Its points are
        /// integer pixels already inside the pad.
        /// </summary>
        private readonly List<List<(int X, int Y)>> strokes = new List<List<(int X, int Y)>>();
        private readonly Paint pen = new Paint { Color = Color.Black, StrokeWidth = 3 };

        public SignatureView(Context context) : base(context)
        {
        }

        /// <summary>
        /// False from the first touch event on; only Clear makes it true again.
        /// </summary>
        public bool IsBlank => strokes.Count == 0;

        public void Clear()
        {
            strokes.Clear();
            Invalidate();
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            // Clamping keeps every point inside the grid, and the cast truncates. For example, a
            // touch at (450.7, -3.2) becomes (399, 0).
            var point = ((int)Math.Clamp(e.GetX(), 0, PadWidth - 1), (int)Math.Clamp(e.GetY(), 0, PadHeight - 1));
            // A Down starts a stroke. The Count check also opens one when a move or up arrives
            // before any stroke exists, so the indexing below never fails.
            if (e.Action == MotionEventActions.Down || strokes.Count == 0)
            {
                strokes.Add(new List<(int X, int Y)>());
            }
            strokes[strokes.Count - 1].Add(point);
            // Invalidate schedules OnDraw for the new point. Returning true keeps the move and up
            // events of the gesture coming to this view.
            Invalidate();
            return true;
        }

        /// <summary>The strokes as in the saved image: a line from each point to the one before.</summary>
        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            foreach (var stroke in strokes)
            {
                for (int i = 0; i < stroke.Count; i++)
                {
                    // For the first point, from is the point itself, so a lone tap gives a
                    // zero-length line.
                    var from = stroke[Math.Max(0, i - 1)];
                    canvas.DrawLine(from.X, from.Y, stroke[i].X, stroke[i].Y, pen);
                }
            }
        }

        public byte[] GetBitmap()
        {
            var ink = new bool[PadWidth, PadHeight];
            foreach (var stroke in strokes)
            {
                for (int i = 0; i < stroke.Count; i++)
                {
                    var from = stroke[Math.Max(0, i - 1)];
                    var to = stroke[i];
                    // Steps is the longer axis distance, at least 1, so no pixel along the segment
                    // is skipped. For example, (10,10) to (14,12) gives 4 steps.
                    int steps = Math.Max(1, Math.Max(Math.Abs(to.X - from.X), Math.Abs(to.Y - from.Y)));
                    for (int s = 0; s <= steps; s++)
                    {
                        // Integer division places the points. In the example above they are
                        // (10,10), (11,10), (12,11), (13,11) and (14,12).
                        int x = from.X + (to.X - from.X) * s / steps, y = from.Y + (to.Y - from.Y) * s / steps;
                        // A pen three pixels wide.
                        for (int dx = -1; dx <= 1; dx++)
                            for (int dy = -1; dy <= 1; dy++)
                                if (x + dx >= 0 && x + dx < PadWidth && y + dy >= 0 && y + dy < PadHeight)
                                    ink[x + dx, y + dy] = true;
                    }
                }
            }

            // A 24-bit BMP: file header, info header, rows bottom-up padded to four bytes.
            int rowSize = (PadWidth * 3 + 3) & ~3;
            // With a width of 400, a row is 1200 bytes, already a multiple of four. The pixel data
            // is therefore 1200 * 160 = 192000 bytes.
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                // BinaryWriter writes its ints and shorts little-endian, which the BMP format
                // expects.
                writer.Write((byte)'B');
                writer.Write((byte)'M');
                // File size: 54 header bytes plus 192000 pixel bytes, 192054 in all.
                writer.Write(54 + rowSize * PadHeight);
                // The two reserved 16-bit fields, written together as one zero int.
                writer.Write(0);
                // Pixel data starts after the 14-byte file header and the 40-byte info header.
                writer.Write(54);
                // Size of the info header.
                writer.Write(40);
                writer.Write(PadWidth);
                // A positive height means the rows are stored bottom-up, which the row loop
                // follows.
                writer.Write(PadHeight);
                // One colour plane at 24 bits per pixel.
                writer.Write((short)1);
                writer.Write((short)24);
                // No compression, then the size of the pixel data.
                writer.Write(0);
                writer.Write(rowSize * PadHeight);
                // Horizontal and vertical resolution, in pixels per metre.
                writer.Write(2835);
                writer.Write(2835);
                // Zero palette colours and zero important colours: a 24-bit image has no palette.
                writer.Write(0);
                writer.Write(0);
                // Bottom-up order, so the pad's last row is written first.
                for (int y = PadHeight - 1; y >= 0; y--)
                {
                    var row = new byte[rowSize];
                    for (int x = 0; x < PadWidth; x++)
                    {
                        byte shade = ink[x, y] ? (byte)0 : (byte)255;
                        // Blue, green and red get the same value, so each pixel is pure black or
                        // pure white. Any padding bytes stay zero.
                        row[x * 3] = row[x * 3 + 1] = row[x * 3 + 2] = shade;
                    }
                    writer.Write(row);
                }
                writer.Flush();
                // Flush empties the writer's buffer into the stream before ToArray copies the
                // bytes.
                return stream.ToArray();
            }
        }
    }
}
