/*
 * Builds a Star printer receipt for a delivered order and sends it to the default printer saved in
 * SQLite. PrintReceipt feeds everything into one ICommandBuilder in this order: head block, rule,
 * column header, order rows, rule, signature caption, signature image, closing rule, then a paper
 * cut. The helper methods each return a StringBuilder of plain text, and PrintReceipt encodes it
 * as Windows-1252 before appending it. The text layout assumes 32 columns, which the rule line,
 * header and rows all fill exactly.
 */
using Android.Content;
using ScannerLib;
using StarIoWrapper;
using System;
using System.Text;

namespace Logistik.Controllers
{
    public class PrinterController
    {
        #region [Methods]

        /// <summary>
        /// Returns true both after sending and when no printer name is stored, so true does not
        /// mean anything was printed. Exceptions from building or sending are rethrown to the
        /// caller.
        /// </summary>
        public static bool PrintReceipt(Models.OrderModel order, Context context)
        {
            try
            {
                char padChar = ' ';
                ICommandBuilder builder = StarIoWrapper.Extension.CreateCommandBuilder(StarIoExtEmulation.StarPRNT);

                // Null when the context is not an Activity; the missing-signature toast is then
                // skipped through the null-conditional call.
                var _context = context as Android.App.Activity;

                StringBuilder stringBuilder = null;

                var _testPrinter = SQLiteController.GetDefaultPrinter();

                var _printer = _testPrinter.PrinterName;

                // With an empty printer name no commands are built or sent.
                if (!String.IsNullOrEmpty(_printer))
                {
                    builder.BeginDocument();

                    // This byte encoding must match the Cp1252 code page set on the printer, or
                    // characters such as ä and ö print as the wrong glyphs.
                    var encoding = Encoding.GetEncoding("Windows-1252");

                    builder.AppendCodePage(CodePageType.Cp1252);
                    builder.AppendInternational(InternationalType.Sweden);

                    builder.AppendCharacterSpace(0);

                    builder.AppendAlignment(AlignmentPosition.Left);

                    builder.Append(encoding.GetBytes("\n"));

                    builder.Append(encoding.GetBytes("\n"));

                    builder.Append(encoding.GetBytes("\n"));

                    stringBuilder = PrintOrderHead(order, context);

                    builder.Append(encoding.GetBytes(stringBuilder.ToString()));

                    stringBuilder = PrintLine();

                    builder.Append(encoding.GetBytes(stringBuilder.ToString()));

                    stringBuilder = PrintOrderLineHeader();

                    builder.Append(encoding.GetBytes(stringBuilder.ToString()));

                    stringBuilder = PrintOrderRow(order, padChar);

                    builder.Append(encoding.GetBytes(stringBuilder.ToString()));

                    stringBuilder = PrintLine();

                    builder.Append(encoding.GetBytes(stringBuilder.ToString()));

                    // The PrintLine builder has already been encoded and appended, so it is
                    // emptied and reused for the caption.
                    stringBuilder.Clear();

                    stringBuilder.AppendLine("Leverans godkänd av\n");

                    builder.Append(encoding.GetBytes(stringBuilder.ToString()));

                    // The signature is read from a fixed image file in external storage; if no
                    // file exists there, extra blank lines are printed in its place.
                    var path = Common.Helpers.ShellHelper.GetExternalStorageImagePath(Defs.deliveryImageName, context);

                    if (System.IO.File.Exists(path))
                    {
                        var bitmap = Android.Graphics.BitmapFactory.DecodeFile(path);

                        using (var stream = new System.IO.MemoryStream())
                        {
                            // PNG is lossless, so the quality value of 100 has no effect here.
                            bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Png, 100, stream);

                            builder.AppendBitmap(stream, false, 300, true);
                        }

                        builder.Append(encoding.GetBytes("\n"));

                        builder.Append(encoding.GetBytes("\n"));
                    }
                    else
                    {
                        // The toast is posted to the UI thread because this method may run on a
                        // background thread.
                        _context?.RunOnUiThread(() =>
                        {
                            Android.Widget.Toast.MakeText(context, "Skriva ut kvittot: signaturen är inte sparat.", Android.Widget.ToastLength.Long).Show();
                        });

                        builder.Append(encoding.GetBytes("\n"));

                        builder.Append(encoding.GetBytes("\n"));

                        builder.Append(encoding.GetBytes("\n"));


                    }

                    stringBuilder = PrintLine();

                    builder.Append(encoding.GetBytes(stringBuilder.ToString()));

                    // The cut is added before EndDocument so it is part of the same command
                    // buffer.
                    builder.AppendCutPaper(CutPaperAction.PartialCutWithFeed);

                    builder.EndDocument();



                    try
                    {
                        var portName = _printer;
                        var portSettings = "mini";
                        Action<StarMicronicsCommunicationResult> callback = data => { };


                        var val = StarMicronicsCommunication.SendCommands(builder.Commands, portName, portSettings, 10000, callback, context);
                    }
                    catch (Exception)
                    {
                        throw;
                    }

                }

                return true;
            }
            catch (Exception exc)
            {
                _ = exc.Message;

                throw;
            }
        }

        /// <summary>
        /// The company lines appear only when CompanyInfo is set. The timestamp is the moment of
        /// printing, not any date stored on the order.
        /// </summary>
        static StringBuilder PrintOrderHead(Models.OrderModel order, Context context)
        {
            try
            {
                StringBuilder builder = new StringBuilder();

                if (OOApplication.OOApplicationData.Instance.CompanyInfo != null)
                {
                    builder.AppendLine(OOApplication.OOApplicationData.Instance.CompanyInfo.CompanyName);

                    builder.AppendLine("Orgnr: " + OOApplication.OOApplicationData.Instance.CompanyInfo.Orgnr);

                    builder.AppendLine("Tel: " + OOApplication.OOApplicationData.Instance.CompanyInfo.TelephoneNr);
                }

                builder.AppendLine("Chaufför: " + order.Dispatcher);

                builder.AppendLine(context.Resources.GetString(Resource.String.lblCustomerNo) + " " + order.CustomerNo);

                builder.AppendLine(context.Resources.GetString(Resource.String.lblPrintOrderOrderNo) + " " + order.OrderNo);

                builder.AppendLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm"));

                return builder;

            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// The column widths add up to 32: 5 + 5 + 9 + 8 + 5, which places "Benämning" at column 10
        /// and "Antal" at column 27, matching PrintOrderRow.
        /// </summary>
        static StringBuilder PrintOrderLineHeader()
        {
            var _stringBuilder = new StringBuilder();

            _stringBuilder.Append("Artnr");

            _stringBuilder.Append(PrintWhiteSpaces(5));

            _stringBuilder.Append("Benämning");

            _stringBuilder.Append(PrintWhiteSpaces(8));

            _stringBuilder.Append("Antal\n");
            
            return _stringBuilder;
        }

        /// <summary>
        /// Builds a string of v spaces; zero or a negative count gives an empty string.
        /// </summary>
        static string PrintWhiteSpaces(int v)
        {
            string _tmpStr = string.Empty;

            for (int i = 0; i < v; i++)
            {
                _tmpStr += " ";
            }

            return _tmpStr;
        }

        /// <summary>
        /// Each field is cut or padded to a fixed width (7, 15 and 5, with gaps of 3 and 2), giving
        /// 32 characters that line up under the header. For example, a product number of
        /// "ABC123456" becomes "ABC1234", and "AB" becomes "AB" followed by five pad characters.
        /// </summary>
        static StringBuilder PrintOrderRow(Models.OrderModel order, char pad)
        {
            var _stringBuilder = new StringBuilder();

            try
            {
                foreach (var row in order.OrderRows)
                {
                    if (row.ProductNo.Length > 7)
                        _stringBuilder.Append(row.ProductNo.Substring(0,7));
                    else
                        _stringBuilder.Append(row.ProductNo.PadRight(7, pad));

                    _stringBuilder.Append(PrintWhiteSpaces(3));

                    if(row.ProductName.Length > 15)
                        _stringBuilder.Append(row.ProductName.Substring(0,15));
                    else
                        _stringBuilder.Append(row.ProductName.PadRight(15, pad));

                    _stringBuilder.Append(PrintWhiteSpaces(2));

                    // The quantity is first turned into text and then cut to five characters, so a
                    // value such as 123456 prints as 12345.
                    if (row.QtyDeliveredOriginal.ToString().Length > 5)
                        _stringBuilder.Append(row.QtyDeliveredOriginal.ToString().Substring(0,5));
                    else
                        _stringBuilder.Append(row.QtyDeliveredOriginal.ToString().PadRight(5, pad));
                }
            }
            catch (Exception exc)
            {
                Android.Util.Log.Error("PrintOrderRow", exc.Message);
                throw;
            }


            return _stringBuilder;
        }

        /// <summary>
        /// Returns 32 dashes, the full width that the header and rows are laid out for.
        /// </summary>
        static StringBuilder PrintLine()
        {
            var _stringBuilder = new StringBuilder();

            for (int i = 0; i < 32; i++)
            {
                _stringBuilder.Append("-");
            }

            return _stringBuilder;
        }
        #endregion
    }
}
