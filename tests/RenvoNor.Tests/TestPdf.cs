using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace RenvoNor.Tests
{
    /// <summary>
    /// Writes small PDF files for the tests: one page per text, shown with Helvetica; optionally encrypted
    /// with a user password (standard security handler, revision 2, RC4 40-bit); or a scanned page.
    /// </summary>
    internal static class TestPdf
    {
        static readonly byte[] Pad = {
            0x28, 0xBF, 0x4E, 0x5E, 0x4E, 0x75, 0x8A, 0x41, 0x64, 0x00, 0x4E, 0x56, 0xFF, 0xFA, 0x01, 0x08,
            0x2E, 0x2E, 0x00, 0xB6, 0xD0, 0x68, 0x3E, 0x80, 0x2F, 0x0C, 0xA9, 0xFE, 0x64, 0x53, 0x69, 0x7A };

        public static string Write(string folder, string password, params string[] pageTexts)
        {
            int count = pageTexts.Length;
            byte[] id = Guid.NewGuid().ToByteArray(), key = null, o = null, u = null;
            if (password != null)
            {
                byte[] padded = Padded(password);
                o = Rc4(Md5(Padded(password)).Take(5).ToArray(), padded);
                key = Md5(padded.Concat(o).Concat(BitConverter.GetBytes(-4)).Concat(id).ToArray()).Take(5).ToArray();
                u = Rc4(key, Pad);
            }

            var objects = new string[3 + 2 * count];
            objects[0] = "<< /Type /Catalog /Pages 2 0 R >>";
            objects[1] = "<< /Type /Pages /Kids [" + string.Join(" ", Enumerable.Range(0, count).Select(i => (4 + 2 * i) + " 0 R")) + "] /Count " + count + " >>";
            objects[2] = "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>";
            for (int i = 0; i < count; i++)
            {
                string content = "BT /F1 12 Tf 72 700 Td (" + pageTexts[i] + ") Tj ET";
                if (key != null)
                {
                    byte[] objectKey = Md5(key.Concat(new byte[] { (byte)(5 + 2 * i), 0, 0, 0, 0 }).ToArray()).Take(10).ToArray();
                    content = Latin1(Rc4(objectKey, Encoding.ASCII.GetBytes(content)));
                }
                objects[3 + 2 * i] = "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (5 + 2 * i) + " 0 R >>";
                objects[4 + 2 * i] = "<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream";
            }

            string trailer = "/ID [<" + Hex(id) + "> <" + Hex(id) + ">]";
            if (key != null)
                trailer += " /Encrypt << /Filter /Standard /V 1 /R 2 /O <" + Hex(o) + "> /U <" + Hex(u) + "> /P -4 >>";
            return Save(Path.Combine(folder, (password == null ? "plain" : "locked") + count + ".pdf"), objects, trailer);
        }

        /// <summary>One page whose only content is a JPEG image (144 dpi) filling it, as a scanner makes it.</summary>
        public static string WriteScan(string folder, byte[] jpeg, int width, int height)
        {
            string size = width / 2 + " " + height / 2, content = "q " + size.Replace(" ", " 0 0 ") + " 0 0 cm /Im0 Do Q";
            return Save(Path.Combine(folder, "scan.pdf"), new[] {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + size + "] /Resources << /XObject << /Im0 5 0 R >> >> /Contents 4 0 R >>",
                "<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream",
                "<< /Type /XObject /Subtype /Image /Width " + width + " /Height " + height + " /ColorSpace /DeviceRGB /BitsPerComponent 8 /Filter /DCTDecode /Length " +
                    jpeg.Length + " >>\nstream\n" + Latin1(jpeg) + "\nendstream" }, "");
        }

        static string Save(string path, string[] objects, string trailer)
        {
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new int[objects.Length];
            for (int i = 0; i < objects.Length; i++)
            {
                offsets[i] = pdf.Length;
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets)
                pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R ").Append(trailer);
            pdf.Append(" >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            File.WriteAllBytes(path, pdf.ToString().Select(c => (byte)c).ToArray());
            return path;
        }

        static byte[] Padded(string password) => Encoding.ASCII.GetBytes(password).Concat(Pad).Take(32).ToArray();

        static byte[] Md5(byte[] data)
        {
            using (var md5 = MD5.Create()) return md5.ComputeHash(data);
        }

        static byte[] Rc4(byte[] key, byte[] data)
        {
            byte[] s = Enumerable.Range(0, 256).Select(i => (byte)i).ToArray(), result = new byte[data.Length];
            for (int i = 0, j = 0; i < 256; i++)
            {
                j = (j + s[i] + key[i % key.Length]) & 255;
                (s[i], s[j]) = (s[j], s[i]);
            }
            for (int n = 0, i = 0, j = 0; n < data.Length; n++)
            {
                i = (i + 1) & 255;
                j = (j + s[i]) & 255;
                (s[i], s[j]) = (s[j], s[i]);
                result[n] = (byte)(data[n] ^ s[(s[i] + s[j]) & 255]);
            }
            return result;
        }

        static string Hex(byte[] data) => string.Concat(data.Select(b => b.ToString("X2")));

        static string Latin1(byte[] data) => new string(data.Select(b => (char)b).ToArray());
    }
}
