using System;
using System.Windows;
using System.Windows.Media;
using GalleFen.NativeMethod;
using MiveVo.AnnotEvent;
using MiveVo.PdfViewer;
using PDFSettings;

namespace ViewerExample
{
    /// <summary>
    /// Verifies the licence key given, opens the PDF given in a window hosting CPDFViewer,
    /// and sets the square annotation tool from a default annotation property.
    /// Usage: ViewerExample.exe LICENSE_KEY FILE.pdf
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                MessageBox.Show("Usage: ViewerExample.exe LICENSE_KEY FILE.pdf");
                return 2;
            }
            LicenseErrorCode licence = CPDFSDKVerifier.LicenseVerify(args[0]);

            // The viewer hooks Application.Exit to stop its render threads: the application comes first.
            Application application = new Application();
            CPDFViewer viewer = new CPDFViewer();
            viewer.InitDocument(args[1]);
            if (viewer.Document == null)
            {
                MessageBox.Show("Licence: " + licence + ". The document could not be opened.");
                return 1;
            }
            viewer.Load();

            // The tool's look comes from the saved default properties of the square tool.
            DefaultAnnotProperties defaults = new DefaultAnnotProperties();
            defaults.SetAnnotProperty(new DefaultAnnotProperty
            {
                AnnotToolType = AnnotArgsType.AnnotSquare,
                BorderColor = Colors.Red,
                BackgroundColor = Colors.Transparent,
                Thickness = 2,
                Opacity = 1
            });
            DefaultAnnotProperty square = defaults.GetAnnotProperty(AnnotArgsType.AnnotSquare);
            SquareAnnotArgs squareArgs = new SquareAnnotArgs
            {
                LineColor = square.BorderColor,
                BgColor = square.BackgroundColor,
                LineWidth = square.Thickness,
                Transparency = square.Opacity
            };
            viewer.SetMouseMode(MouseModes.AnnotCreate);
            viewer.SetToolParam(squareArgs);

            Window window = new Window
            {
                Title = "Viewer example - " + args[1] + " (licence: " + licence + ")",
                Width = 900,
                Height = 700,
                Content = viewer
            };
            return application.Run(window);
        }
    }
}
