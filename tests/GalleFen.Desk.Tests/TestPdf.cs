using System.IO;
using System.Text;

namespace GalleFen.Desk.Tests
{
    /// <summary>
    /// Writes small PDF files for the tests: one page per text, each shown with a simple font.
    /// </summary>
    internal static class TestPdf
    {
        public static string Write(params string[] pageTexts)
        {
            int count = pageTexts.Length;
            var bodies = new string[3 + 2 * count];
            bodies[0] = "<< /Type /Catalog /Pages 2 0 R >>";
            var kids = new StringBuilder();
            for (int i = 0; i < count; i++)
                kids.Append(4 + 2 * i).Append(" 0 R ");
            bodies[1] = "<< /Type /Pages /Kids [" + kids + "] /Count " + count + " >>";
            bodies[2] = "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>";
            for (int i = 0; i < count; i++)
            {
                string content = "BT /F1 12 Tf 72 720 Td (" + pageTexts[i] + ") Tj ET";
                bodies[3 + 2 * i] = "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (5 + 2 * i) + " 0 R >>";
                bodies[4 + 2 * i] = "<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream";
            }
            var pdf = new StringBuilder("%PDF-1.7\n");
            var offsets = new int[bodies.Length];
            for (int i = 0; i < bodies.Length; i++)
            {
                offsets[i] = pdf.Length;
                pdf.Append(i + 1).Append(" 0 obj\n").Append(bodies[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(bodies.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets)
                pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(bodies.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            string path = TempPath(".pdf");
            File.WriteAllText(path, pdf.ToString(), Encoding.ASCII);
            return path;
        }

        public static string TempPath(string extension)
        {
            return Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + extension);
        }
    }
}
