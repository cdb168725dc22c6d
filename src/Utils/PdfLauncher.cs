/*
 * Turns a downloaded course PDF into a marked copy and opens it in an external viewer.
 * processFileForWatermark reads the raw file from a per-phone-number folder. For documents over
 * two pages it passes the bytes through a chain of stages, each taking the previous stage's
 * output: diagonal and footer text, a faint text image, PdfRasterizer conversion, and downloaded
 * images on the first and last pages. It then writes the result to the processed folder and
 * deletes the raw file. LaunchViewerWithPdf serves the processed path over a named pipe to the
 * viewer it starts, and the finalizer stops that pipe server.
 */
using Microsoft.Extensions.Logging;
using PdfiumViewer;
using PdfSharp.Drawing;
using PdfSharp.Pdf.IO;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using LantaVia.ApiService.NetworkModels;
using LantaVia.Constants;
using LantaVia.Storage;
using LantaVia.ViewModels.FunctionalityInterfaces;
using LantaVia.Views.CorePages.CourseDetails;
using Color = System.Drawing.Color;
using Font = System.Drawing.Font;
using ImageFormat = System.Drawing.Imaging.ImageFormat;
using Point = System.Drawing.Point;
using SizeF = System.Drawing.SizeF;

namespace LantaVia.Utils
{

    public class PdfLauncher
    {

        /// <summary>
        /// Holds the task running the pipe server's StartServerAsync; it is stored but never
        /// awaited, so its faults are not observed by this class.
        /// </summary>
        private Task LauncherTask;
        private readonly ILogger<CourseDetails> logger;
        private ProcessLauncher launcher;
        /// <summary>
        /// Set only by LaunchViewerWithPdf and read by the finalizer; null whenever no viewer
        /// session has been started.
        /// </summary>
        private NamedPipeServer? pipeServer;
        private ISmallDataStorage storage;
        private IErrorLogReporter errorLogReporter;
        /// <summary>
        /// Supplies the sid used as watermark text and the QR and braille image URLs; when null or
        /// without a sid, no marking stage runs.
        /// </summary>
        private PersonalInfo? userInfo;
        public PdfLauncher(ISmallDataStorage storage,ILogger<CourseDetails> logger, IErrorLogReporter logReporter, PersonalInfo? userInfo) 
        { 
            this.storage = storage;
            this.logger = logger;
            this.userInfo = userInfo;
            errorLogReporter = logReporter;
        }

        /// <summary>
        /// Runs on the finalizer thread at a time chosen by the garbage collector, so the pipe
        /// server may outlive the last viewer launch for a while.
        /// </summary>
        ~PdfLauncher()
        {
            // Signal the named pipe server to stop
            if (pipeServer is not null)
            {
                pipeServer.StopServer();
            }
        }

        /// <summary>
        /// Any exception inside a marking stage is only printed and the earlier bytes are kept.
        /// Only a failure while writing the output is reported and logged.
        /// </summary>
        public async Task processFileForWatermark(string DocumentId, string courseId, WmData? wmData)
        {
            var phoneNumber = await storage.getPhoneNumber();
            // If a processed copy already exists, it wins: the leftover raw file is deleted and
            // nothing is reprocessed.
            if (File.Exists(Path.Combine(PlatformStorage.BASE_STUDY_MATERIAL_PATH, phoneNumber, courseId, $"{DocumentId}.pdf")) && File.Exists(Path.Combine(PlatformStorage.BASE_STUDY_MATERIAL_PROCESSED_PATH, phoneNumber, courseId, $"{DocumentId}.pdf")))
            {
                File.Delete(Path.Combine(PlatformStorage.BASE_STUDY_MATERIAL_PATH, phoneNumber, courseId, $"{DocumentId}.pdf"));
                return;
            }
            else if(!File.Exists(Path.Combine(PlatformStorage.BASE_STUDY_MATERIAL_PATH, phoneNumber, courseId, $"{DocumentId}.pdf")) && File.Exists(Path.Combine(PlatformStorage.BASE_STUDY_MATERIAL_PROCESSED_PATH, phoneNumber, courseId, $"{DocumentId}.pdf")))
            {
                return;
            }
            
            var filePath = Path.Combine(PlatformStorage.BASE_STUDY_MATERIAL_PATH, phoneNumber, courseId, $"{DocumentId}.pdf");
            
            // Neither copy exists, so there is nothing to process.
            if (!Path.Exists(filePath))
            {
                return;
            }


            // Blocks the calling thread for one second before reading the raw file, rather than
            // yielding with an await.
            Thread.Sleep(1000);
            byte[] processedPdf = ConvertPdfFileToByteArray(filePath);

            // Reads the phone number a second time. It is the fallback watermark text and also
            // names the output folder below, while the raw path uses phoneNumber.
            var identifier = await storage.getPhoneNumber();
            var originalPdfBytes = processedPdf;

            // Documents of two pages or fewer skip every stage and are written out unchanged. The
            // page count is read with PdfSharp outside any try, so an unreadable PDF throws out of
            // this method.
            if (!IsTwoPagesOrLess(processedPdf) && userInfo is not null && userInfo.sid is not null)
            {
                // Both the footer and center settings must be present even if only one is enabled,
                // because AddWatermarkToPdf reads the Enabled flag of each.
                if (wmData?.Sm_footer_wm is not null && wmData?.Sm_center_wm is not null && identifier is not null )
                {
                    try
                    {
                        // Each stage replaces processedPdf only when it returns. A throwing stage
                        // leaves the previous bytes in place, and the later stages still run on
                        // them.
                        processedPdf = await AddWatermarkToPdf(processedPdf, wmData.Sm_footer_wm,
                        wmData.Sm_center_wm, userInfo.sid.ToString() ?? identifier);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                }
                
                if (wmData?.Sm_invisible_wm?.Enabled == true && identifier is not null)
                {
                    try
                    {
                        processedPdf = await AddTextAsImageToPdf(processedPdf, userInfo.sid.ToString() ?? identifier);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                }

                // This runs before the braille and QR stages, so those images are drawn on top of
                // the converted pages rather than being converted with them.
                if (wmData?.Sm_text_to_image?.Enabled == true)
                {
                    try
                    {
                        processedPdf = await ConvertPdfToImageBasedPdf(processedPdf);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                }


                if (wmData?.Sm_br_wm?.Enabled == true) {
                    try
                    {
                        processedPdf = await AddBrailToPdf(processedPdf, wmData.Sm_br_wm);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                }


                // The QR image is stamped on the first and last pages, and then those two pages
                // may be re-rendered as page images.
                if (wmData?.Sm_qr_wm?.Enabled == true)
                {
                    try
                    {
                        processedPdf = await AddQrToPdf(processedPdf, wmData.Sm_qr_wm);

                        // A lifted comparison with null yields false, so the re-render happens
                        // only when Sm_text_to_image is present and explicitly disabled, not when
                        // it is missing.
                        if (wmData?.Sm_text_to_image?.Enabled == false)
                        {
                            processedPdf = await RasterizeFirstAndLastPageAsync(processedPdf);
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                }

                
            }

            try
            {
                // The output folder is keyed by identifier, which comes from the same storage call
                // as phoneNumber used for the raw path.
                var finalPath = Path.Combine(PlatformStorage.BASE_STUDY_MATERIAL_PROCESSED_PATH, identifier, courseId);
                Directory.CreateDirectory(finalPath);
                await File.WriteAllBytesAsync(Path.Combine(finalPath, $"{DocumentId}.pdf"), processedPdf);
                // The raw file is deleted only after the processed file is confirmed on disk. If
                // the write throws, the raw copy stays and a later call can retry.
                if(File.Exists(Path.Combine(PlatformStorage.BASE_STUDY_MATERIAL_PATH, phoneNumber, courseId, $"{DocumentId}.pdf")) && File.Exists(Path.Combine(PlatformStorage.BASE_STUDY_MATERIAL_PROCESSED_PATH, identifier, courseId, $"{DocumentId}.pdf")))
                {
                    File.Delete(Path.Combine(PlatformStorage.BASE_STUDY_MATERIAL_PATH,phoneNumber,courseId, $"{DocumentId}.pdf"));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                errorLogReporter.sendErrorEvents("error on processFileForWatermark:PdfLauncher.xaml.cs", ex.Message, ex?.StackTrace?.ToString() ?? "No stack trace generated");
                logger.LogWarning(ex, ": error while processing mizu");
            }
        }

        private static byte[] ConvertPdfFileToByteArray(string filePath)
        {
            return File.ReadAllBytes(filePath);
        }

        /// <summary>
        /// Measures the text on a 1x1 scratch bitmap, then draws it into a bitmap sized to that
        /// measurement. The returned bitmap is owned by the caller, which must dispose it.
        /// </summary>
        private static System.Drawing.Bitmap CreateImageFromText(string text)
        {
            using System.Drawing.Font font = new Font("Arial", 48, FontStyle.Bold, GraphicsUnit.Point);
            using (Bitmap bmp = new Bitmap(1, 1))
            using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bmp))
            {
                // Measure the size of the text
                SizeF textSize = graphics.MeasureString(text, font);

                // Create a bitmap with the size of the text
                Bitmap textBmp = new Bitmap((int)textSize.Width, (int)textSize.Height);

                using (System.Drawing.Graphics textGraphics = System.Drawing.Graphics.FromImage(textBmp))
                {
                    // A transparent background means only the glyphs carry colour once the bitmap
                    // is saved as PNG.
                    textGraphics.Clear(Color.Transparent);
                    // White at alpha 50 of 255, about 20% opacity, so the text is barely visible
                    // on a white page.
                    using (SolidBrush brush = new SolidBrush(Color.FromArgb(50, Color.White)))
                    {
                        textGraphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                        textGraphics.DrawString(text, font, brush, new Point(0, 0)); // Adjusted to (0,0) for alignment
                        // Returning inside the using blocks disposes the brush and graphics but
                        // not textBmp, which stays valid for the caller.
                        return textBmp;
                    }
                }
            }
        }

        /// <summary>
        /// Opens the bytes in Modify mode, draws on the interior pages and saves to a new array.
        /// The work runs on the thread pool.
        /// </summary>
        private static async Task<byte[]> AddWatermarkToPdf(byte[] originalPdfBytes, SmFooterWm footerWm, SmCenterWm centerWm, string identifier)
        {
            return await Task.Run(() =>
            {
                using var inputStream = new MemoryStream(originalPdfBytes);
                using var outputStream = new MemoryStream();

                // Load the existing PDF document for modification
                using var document = PdfReader.Open(inputStream, PdfDocumentOpenMode.Modify);

                // Ensure the PDF version supports transparency
                if (document.Version < 14)
                {
                    // Version 14 means PDF 1.4, the first PDF version with transparency, which the
                    // semi-transparent brushes below need.
                    document.SetRequiredVersion(14);
                }


                // Iterate over the pages of the document
                for (int pageIndex = 1; pageIndex < document.Pages.Count - 1; pageIndex++)
                {
                    // The loop starts at index 1 and stops before Count - 1, so the first and last
                    // pages never get text. For example, a 5-page document is marked on indices 1,
                    // 2 and 3.
                    PdfSharp.Pdf.PdfPage page = document.Pages[pageIndex];
                    using XGraphics gfx = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Append);

                    // Common font and brush
                    XFont font = new XFont("Arial", 40, XFontStyleEx.Regular);
                    // Opacity is treated as a 0–1 fraction and truncated to an alpha byte. For
                    // example, 0.3 * 255 = 76.5 gives alpha 76. The brush is built even when the
                    // center mark is disabled.
                    XBrush brush = new XSolidBrush(XColor.FromArgb((int)(centerWm.Opacity * 255), 0, 0, 0));

                    // Watermark in the center
                    if (centerWm.Enabled)
                    {
                        // The origin moves to the page centre and is rotated by -45 degrees, so
                        // the text starts at the centre and runs diagonally rather than being
                        // centred on it.
                        double centerX = page.Width.Point / 2;
                        double centerY = (page.Height.Point / 2);
                        // Save and Restore keep the translation and rotation from leaking into the
                        // footer drawing on the same XGraphics.
                        gfx.Save();
                        gfx.TranslateTransform(centerX, centerY);
                        gfx.RotateTransform(-45);
                        gfx.DrawString(identifier, font, brush, new XPoint(0, 0));
                        gfx.Restore();
                    }
                    // Optional footer watermark at the bottom right
                    if (footerWm.Enabled)
                    {
                        gfx.Save();
                        // The footer text starts 150 points left of the right edge with its
                        // baseline 20 points above the bottom. On an A4 page (595 x 842 points)
                        // that is (445, 822). Text wider than 150 points runs past the edge.
                        double footerX = page.Width.Point - 150;
                        double footerY = page.Height.Point -20;
                        XFont footerFont = new XFont("Arial", 20, XFontStyleEx.Regular);
                        XBrush footerBrush = new XSolidBrush(XColor.FromArgb((int)(footerWm.Opacity * 255), 0, 0, 0));
                        gfx.DrawString(identifier, footerFont, footerBrush, new XPoint(footerX, footerY));
                        gfx.Restore();
                    }
                }

                // Save the PDF document to the output memory stream
                document.Save(outputStream);

                // Return the updated PDF as a byte array
                return outputStream.ToArray();
            }
            );

        }

        /// <summary>
        /// Reports and logs failures instead of throwing. Returns early with an alert when a viewer
        /// process is already running.
        /// </summary>
        public async Task LaunchViewerWithPdf(string documentId, string documentTitle, string courseId)
        {

            // Any server from an earlier launch is stopped first, so only one pipe session exists
            // at a time.
            if (pipeServer is not null)
            {
                pipeServer.StopServer();
                pipeServer = null;
            }

            // Processes are matched by name only, so any running process with the viewer's name
            // blocks a new launch.
            if (Process.GetProcessesByName(AppConstants.VIEWER_NAME).Length > 0)
            {
                await Shell.Current.DisplayAlert("Warning", "A Study Material is already open", "OK");
                return;
            }

            string applicationPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PdfViewer", $"{AppConstants.VIEWER_NAME}.exe");

            try
            {
                // Retrieve phone number and define the path to the PDF document
                string phoneNumber = await storage.getPhoneNumber();
                // The processed copy's existence is not checked here, so the viewer receives the
                // path even if processFileForWatermark never wrote it.
                string filePath = Path.Combine(PlatformStorage.BASE_STUDY_MATERIAL_PROCESSED_PATH, phoneNumber, courseId,$"{documentId}.pdf");

                // Initialize launcher
                launcher = new ProcessLauncher();
                // Path and title are joined with '#'. For example, a file abc.pdf titled "Week 1"
                // gives ".../abc.pdf#Week 1", which is sent over the pipe rather than on the
                // command line.
                string arguments = $"{filePath}#{documentTitle}";

                // Always true here, because any earlier server was cleared at the top of the
                // method.
                if (pipeServer is null)
                {
                    // Ensure a single instance of the named pipe server is started
                    pipeServer = new NamedPipeServer("viewer");

                    // The server is started before the viewer process, so it is already listening
                    // when the viewer connects.
                    LauncherTask = Task.Run(() =>
                    {
                        return pipeServer.StartServerAsync(arguments);
                    });
                    
                }

                // ProcessLauncher receives explorer.exe with the viewer executable path as its
                // argument.
                launcher.StartProcess("explorer.exe", applicationPath);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                errorLogReporter.sendErrorEvents("error on LaunchViewerWithPdf:PdfLauncher.xaml.cs", ex.Message, ex?.StackTrace?.ToString() ?? "No stack trace generated");
    
                logger.LogWarning(ex, ": error while launching pdf");
            }
        }

        /// <summary>
        /// Exceptions cannot escape this async void, because everything is caught and printed. A
        /// relative or malformed path makes the Uri constructor throw, which is caught here.
        /// </summary>
        public async void OpenPdfWindow(string pdfPath)
        {
            try
            {
                await Browser.OpenAsync(new Uri(pdfPath).AbsoluteUri, BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Decodes image bytes into a Bitmap that does not depend on the stream. Invalid image data
        /// throws from the Bitmap constructor, and the caller must dispose the result.
        /// </summary>
        public static Bitmap ByteArrayToBitmap(byte[] byteArray)
        {
            // Validate input
            if (byteArray == null || byteArray.Length == 0)
            {
                throw new ArgumentException("Byte array cannot be null or empty.", nameof(byteArray));
            }

            // Use MemoryStream to convert byte array to Bitmap
            using (var stream = new MemoryStream(byteArray))
            using (var source = new Bitmap(stream))
            {
                // GDI+ needs a Bitmap's source stream to stay open, so the image is copied into a
                // Bitmap of its own before the stream is disposed here.
                return new Bitmap(source);
            }
        }

        /// <summary>
        /// Delegates to RasterizeFirstAndLastPageAsync. On any exception it reports the error and
        /// returns the input bytes unchanged, so callers always get a usable document.
        /// </summary>
        public async Task<byte[]> ConvertPdfToImageBasedPdfOnlyFirstAndLast(byte[] inputPdfbytes)
        {
            return await Task.Run(async () =>
            {
                try
                {
                    using (var ms = new MemoryStream(inputPdfbytes))
                    {
                        return await RasterizeFirstAndLastPageAsync(inputPdfbytes);
                    }
                }
                catch (Exception ex)
                {
                    errorLogReporter.sendErrorEvents("error on ConvertPdfToImageBasedPdf:PdfLauncher.xaml.cs", ex.Message, ex?.StackTrace?.ToString() ?? "No stack trace generated");
                    Console.WriteLine("Error processing PDF: " + ex?.Message);
                    return inputPdfbytes;
                }
            });

        }

        /// <summary>
        /// Whatever PdfRasterizer.RasterizePdf returns replaces the document. Any exception is
        /// reported and the original bytes are returned instead.
        /// </summary>
        public async Task<byte[]> ConvertPdfToImageBasedPdf(byte[] inputPdfbytes)
        {
            return await Task.Run(async () =>
            {
                try
                {
                    using (var ms = new MemoryStream(inputPdfbytes))
                    {
                        return await PdfRasterizer.RasterizePdf(inputPdfbytes);
                    }
                }
                catch (Exception ex)
                {
                    errorLogReporter.sendErrorEvents("error on ConvertPdfToImageBasedPdf:PdfLauncher.xaml.cs", ex.Message, ex?.StackTrace?.ToString() ?? "No stack trace generated");
                    Console.WriteLine("Error processing PDF: " + ex?.Message);
                    return inputPdfbytes;
                }
            });
            
        }

        /// <summary>
        /// Returns the input unchanged when the user has no QR image URL. Otherwise it downloads
        /// the image and stamps it on the first and last pages.
        /// </summary>
        public async Task<byte[]> AddQrToPdf(byte[] inputPdfBytes, SmQrWm qrText)
        {


            return await Task.Run(async () =>
            {
                if(userInfo?.wm_qr_img_url is not null)
                {
                    using var imgFromUrl = ByteArrayToBitmap(await PdfRasterizer.imageDownloaderByte(userInfo.wm_qr_img_url));

                    // The image is redrawn at three times the configured size with
                    // nearest-neighbour scaling, which keeps module edges hard. A white clear into
                    // a 24-bit bitmap removes any alpha before PNG encoding.
                    using (Bitmap tempBitmap = new Bitmap(qrText.Width * 3, qrText.Height * 3, PixelFormat.Format24bppRgb))
                    {
                        using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(tempBitmap))
                        {
                            g.Clear(Color.White); // Clear the background to avoid transparency issues
                            g.InterpolationMode = InterpolationMode.NearestNeighbor;
                            g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                            g.DrawImage(imgFromUrl, 0, 0, qrText.Width * 3, qrText.Height * 3);
                        }
                        using (MemoryStream ms = new MemoryStream())
                        {
                            tempBitmap.Save(ms, ImageFormat.Png); // Save to MemoryStream
                            // Rewind so XImage.FromStream reads the PNG from its start.
                            ms.Seek(0, SeekOrigin.Begin);

                            using (MemoryStream ms1 = new MemoryStream(inputPdfBytes))
                            using (PdfSharp.Pdf.PdfDocument document = PdfReader.Open(ms1, PdfDocumentOpenMode.Modify))
                            {
                                // Ensure the PDF version supports modern features
                                if (document.Version < 14)
                                {
                                    document.SetRequiredVersion(14);
                                }

                                // Page 0 and the last page are stamped. With a one-page document
                                // both indices are 0, so that page is stamped twice.
                                int lastPageIndex = document.Pages.Count - 1;
                                int[] pageIndices = { 0, lastPageIndex };

                                try
                                {
                                    foreach (var pageIndex in pageIndices)
                                    {
                                        PdfSharp.Pdf.PdfPage page = document.Pages[pageIndex];

                                        using (XGraphics gfx = XGraphics.FromPdfPage(page))
                                        {
                                            // A new XImage is read from the shared stream for each
                                            // page, which is why the stream is rewound after each
                                            // draw.
                                            using (var image = PdfSharp.Drawing.XImage.FromStream(ms))
                                            {
                                                // PixelWidth is already three times Width, so the
                                                // size scales with Width squared. With Width 40 the
                                                // pixels are 120, giving 120*40/96 = 50 points,
                                                // drawn at twice that, 100 points.
                                                double imageWidth = image.PixelWidth * qrText.Width / 96.0;
                                                double imageHeight = image.PixelHeight * qrText.Height / 96.0;
                                                // As their use in DrawImage shows, bottomRightX
                                                // holds the vertical coordinate and bottomRightY the
                                                // horizontal one. On an 842-point-high page with Top
                                                // 100 and image height 50, the top edge is 842-100-5
                                                // = 737, so the bottom sits 5 points above the page
                                                // edge.
                                                double bottomRightX = page.Height.Point * (qrText.Top / 100.0)- imageHeight*2 - 5; // 5 points margin from right
                                                double bottomRightY = page.Width.Point * (qrText.Left / 100.0) - imageWidth*2 - 5; // 5 points margin from bottom

                                                gfx.DrawImage(image, bottomRightY, bottomRightX, imageWidth*2, imageHeight*2);
                                                
                                                ms.Seek(0, SeekOrigin.Begin);
                                            }
                                        }

                                    }
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine(ex.Message);
                                }

                                using (var outputStream = new MemoryStream())
                                {
                                    document.Save(outputStream);
                                    return outputStream.ToArray();
                                }
                            }
                        }
                    }
                }
                return inputPdfBytes;
            });
        }

        /// <summary>
        /// Works like AddQrToPdf but with the braille image URL. The image is neither upscaled nor
        /// flattened, so its transparency is kept, and it is drawn at its computed size rather than
        /// doubled.
        /// </summary>
        public async Task<byte[]> AddBrailToPdf(byte[] inputPdfBytes, SmBrWm brText)
        {
            return await Task.Run(async () =>
            {
                if (userInfo?.wm_br_img_url is not null)
                {
                    using var imgFromUrl = ByteArrayToBitmap(await PdfRasterizer.imageDownloaderByte(userInfo.wm_br_img_url));

                    using (MemoryStream ms = new MemoryStream())
                    {
                        imgFromUrl.Save(ms, ImageFormat.Png); // Save to MemoryStream
                        ms.Seek(0, SeekOrigin.Begin);

                        using (MemoryStream ms1 = new MemoryStream(inputPdfBytes))
                        using (PdfSharp.Pdf.PdfDocument document = PdfReader.Open(ms1, PdfDocumentOpenMode.Modify))
                        {
                            // Ensure the PDF version supports modern features
                            if (document.Version < 14)
                            {
                                document.SetRequiredVersion(14);
                            }

                            int lastPageIndex = document.Pages.Count - 1;
                            int[] pageIndices = { 0, lastPageIndex };

                            try
                            {
                                foreach (var pageIndex in pageIndices)
                                {
                                    PdfSharp.Pdf.PdfPage page = document.Pages[pageIndex];

                                    using (XGraphics gfx = XGraphics.FromPdfPage(page))
                                    {
                                        using (var image = PdfSharp.Drawing.XImage.FromStream(ms))
                                        {
                                            // Pixels are scaled by Width/300. For example, a
                                            // 300-pixel-wide image with Width 50 gives 300*50/300
                                            // = 50 points.
                                            double imageWidth = image.PixelWidth * brText.Width / 300.0;
                                            double imageHeight = image.PixelHeight * brText.Height / 300.0;
                                            // Left and Top are percentages of the page, and the
                                            // image's bottom-right corner lands there. With both
                                            // at 100, the image sits 5 points in from the right
                                            // edge, flush with the bottom.
                                            double bottomRightX = page.Width.Point * (brText.Left / 100.0) - imageWidth - 5; // 5 points margin from right
                                            double bottomRightY = page.Height.Point * (brText.Top / 100.0) - imageHeight;

                                            gfx.DrawImage(image, bottomRightX, bottomRightY, imageWidth, imageHeight);

                                            ms.Seek(0, SeekOrigin.Begin);
                                        }
                                    }

                                }
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.Message);
                            }

                            using (var outputStream = new MemoryStream())
                            {
                                document.Save(outputStream);
                                return outputStream.ToArray();
                            }
                        }
                    }
                }
                return inputPdfBytes;
            });
        }

        /// <summary>
        /// Stamps the faint text bitmap from CreateImageFromText once, near the top right of the
        /// middle page, and returns the saved document.
        /// </summary>
        public async Task<byte[]> AddTextAsImageToPdf(byte[] inputPdfBytes, string text)
        {
            return await Task.Run(() =>
            {
                using (Bitmap txt = CreateImageFromText(text))
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        txt.Save(ms, ImageFormat.Png); // Save to MemoryStream
                        ms.Seek(0, SeekOrigin.Begin);

                        using (MemoryStream ms1 = new MemoryStream(inputPdfBytes))
                        using (PdfSharp.Pdf.PdfDocument document = PdfReader.Open(ms1, PdfDocumentOpenMode.Modify))
                        {
                            // Ensure the PDF version supports modern features
                            if (document.Version < 14)
                            {
                                document.SetRequiredVersion(14);
                            }

                            // Odd counts take the exact middle and even counts the first of the
                            // two middle pages. For example, 5 pages give index 2 and 6 pages give
                            // index 2 as well.
                            int pageIndex = document.PageCount % 2 !=0 ? document.PageCount / 2 : (document.PageCount / 2)-1; // Middle page of the document
                            PdfSharp.Pdf.PdfPage page = document.Pages[pageIndex];

                            using (XGraphics gfx = XGraphics.FromPdfPage(page))
                            {

                                using (var image = PdfSharp.Drawing.XImage.FromStream(ms))
                                {
                                    // Convert pixels to points (1 pixel = 1/300 inch, and 1 inch = 72 points)
                                    int imageWidthInPoints = image.PixelWidth * 72 / 300;
                                    // Integer arithmetic treats pixels as 1/300 inch and
                                    // truncates. For example, 1001 pixels give 1001*72/300 = 240
                                    // points.
                                    int imageHeightInPoints = image.PixelHeight * 72 / 300;

                                    // The image's right edge sits 20 points from the page's right
                                    // edge and its top 20 points from the top.
                                    double x = page.Width.Point - imageWidthInPoints - 20; // Adjusting X to fit the image within the page width
                                    double y = 20;

                                    // Draw the image on the PDF page
                                    gfx.DrawImage(image, x, y, imageWidthInPoints, imageHeightInPoints);

                                    // Save the PDF document to a byte array and return
                                    using (var outputStream = new MemoryStream())
                                    {
                                        document.Save(outputStream);
                                        return outputStream.ToArray();
                                    }
                                }

                            }


                        }
                    }

                }
            });
        }

        /// <summary>
        /// Opens the PDF with PdfSharp only to count pages. A document that PdfSharp cannot parse
        /// throws here.
        /// </summary>
        private static bool IsTwoPagesOrLess(byte[] pdfBytes)
        {
            using (var ms = new MemoryStream(pdfBytes))
            using (var document = PdfReader.Open(ms))
            {
                return document.PageCount <= 2;
            }
        }

        /// <summary>
        /// Builds a new document: PDFium renders the first and last pages to 300-dpi bitmaps, and
        /// PdfSharp copies the pages in between unchanged, so page order is kept.
        /// </summary>
        public async Task<byte[]> RasterizeFirstAndLastPageAsync(byte[] inputPdfBytes)
        {
            return await Task.Run(() =>
            {
                using var inputStream = new MemoryStream(inputPdfBytes);
                using var pdfDoc = PdfiumViewer.PdfDocument.Load(inputStream);

                int totalPages = pdfDoc.PageCount;
                var outputDoc = new PdfSharp.Pdf.PdfDocument();

                // Read original pages to match size
                using var originalInputStream = new MemoryStream(inputPdfBytes);
                // Import mode is what lets PdfSharp copy these pages into outputDoc with AddPage.
                var originalDoc = PdfSharp.Pdf.IO.PdfReader.Open(originalInputStream, PdfDocumentOpenMode.Import);

                // CorrectFromDpi makes PDFium size the render by the requested 300 dpi.
                var options = PdfRenderFlags.CorrectFromDpi;

                // First page
                using (var firstImage = pdfDoc.Render(0, 300, 300, options))
                {
                    AddImagePageMatchingOriginalSize(outputDoc, originalDoc.Pages[0], (Bitmap)firstImage);
                }

                // Middle pages (copy original)
                if (totalPages > 2)
                {
                    for (int i = 1; i < totalPages - 1; i++)
                    {
                        outputDoc.AddPage(originalDoc.Pages[i]);
                    }
                }

                // Last page
                using (var lastImage = pdfDoc.Render(totalPages - 1, 300, 300, options))
                {
                    AddImagePageMatchingOriginalSize(outputDoc, originalDoc.Pages[totalPages - 1], (Bitmap)lastImage);
                }

                using var outputMs = new MemoryStream();
                // Passing false leaves outputMs open, so ToArray can still read it before
                // disposal.
                outputDoc.Save(outputMs, false);
                return outputMs.ToArray();
            });
        }

        /// <summary>
        /// Adds a page with the original page's size and draws the bitmap on it, scaled to fit and
        /// centred.
        /// </summary>
        private void AddImagePageMatchingOriginalSize(PdfSharp.Pdf.PdfDocument doc, PdfSharp.Pdf.PdfPage originalPage, Bitmap bmp)
        {
            using var ms = new MemoryStream();
            bmp.Save(ms, ImageFormat.Png);
            ms.Position = 0;
            var ximage = XImage.FromStream(ms);

            var page = doc.AddPage();
            page.Width = originalPage.Width;
            page.Height = originalPage.Height;

            using XGraphics gfx = XGraphics.FromPdfPage(page);

            // Maintain aspect ratio
            double widthRatio = (double)(page.Width / ximage.PointWidth);
            double heightRatio = (double)(page.Height / ximage.PointHeight);
            // The smaller ratio makes the whole image fit. For example, a 600x800 page and a
            // 1200x1200-point image give ratios 0.5 and 0.667. Using 0.5 draws it at 600x600 at
            // (0, 100), with the spare height split above and below.
            double ratio = Math.Min(widthRatio, heightRatio);

            double newWidth = ximage.PointWidth * ratio;
            double newHeight = ximage.PointHeight * ratio;

            double x = (double)((page.Width - (XUnit)newWidth) / 2);
            double y = (double)((page.Height - (XUnit)newHeight) / 2);

            gfx.DrawImage(ximage, x, y, newWidth, newHeight);
        }
    }

}
