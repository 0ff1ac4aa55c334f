// Stand-in for the remote document server, which can't be had here.
// A small multipart/form-data parser over the raw request bytes (file bytes kept exact).
using System;
using System.Collections.Generic;
using System.Text;

namespace DocServer
{
    static class Multipart
    {
        public class Part
        {
            public string Name;
            public string FileName; // null for a plain field
            public byte[] Data;
        }

        public static string Boundary(string contentType)
        {
            if (contentType == null || !contentType.TrimStart().StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
                return null;
            foreach (string piece in contentType.Split(';'))
            {
                string p = piece.Trim();
                if (p.StartsWith("boundary=", StringComparison.OrdinalIgnoreCase))
                    return p.Substring(9).Trim('"');
            }
            return null;
        }

        public static List<Part> Parse(byte[] body, string boundary)
        {
            var parts = new List<Part>();
            byte[] first = Encoding.ASCII.GetBytes("--" + boundary);
            byte[] delim = Encoding.ASCII.GetBytes("\r\n--" + boundary);
            byte[] crlf2 = { 13, 10, 13, 10 };
            int pos = IndexOf(body, first, 0);
            if (pos < 0) return parts;
            pos += first.Length;
            while (true)
            {
                // after a boundary: "--" ends the body, otherwise CRLF then the part's headers
                if (pos + 1 < body.Length && body[pos] == '-' && body[pos + 1] == '-') break;
                int lineEnd = IndexOf(body, new byte[] { 13, 10 }, pos);
                if (lineEnd < 0) break;
                int headStart = lineEnd + 2;
                int headEnd = IndexOf(body, crlf2, headStart);
                if (headEnd < 0) break;
                int dataStart = headEnd + 4;
                int next = IndexOf(body, delim, dataStart);
                if (next < 0) break;
                string headers = Encoding.UTF8.GetString(body, headStart, headEnd - headStart);
                var part = new Part();
                foreach (string line in headers.Split(new[] { "\r\n" }, StringSplitOptions.None))
                    if (line.StartsWith("Content-Disposition:", StringComparison.OrdinalIgnoreCase))
                        ReadDisposition(line.Substring(20), part);
                part.Data = new byte[next - dataStart];
                Buffer.BlockCopy(body, dataStart, part.Data, 0, part.Data.Length);
                if (part.Name != null) parts.Add(part);
                pos = next + delim.Length;
            }
            return parts;
        }

        static void ReadDisposition(string value, Part part)
        {
            // form-data; name="x"; filename="y" (quoted values may hold ';')
            int i = 0;
            while (i < value.Length)
            {
                while (i < value.Length && (value[i] == ';' || value[i] == ' ' || value[i] == '\t')) i++;
                int eq = value.IndexOfAny(new[] { '=', ';' }, i);
                if (eq < 0 || value[eq] == ';') { i = eq < 0 ? value.Length : eq; continue; }
                string key = value.Substring(i, eq - i).Trim().ToLowerInvariant();
                var sb = new StringBuilder();
                i = eq + 1;
                if (i < value.Length && value[i] == '"')
                {
                    for (i++; i < value.Length && value[i] != '"'; i++)
                    {
                        if (value[i] == '\\' && i + 1 < value.Length && (value[i + 1] == '"' || value[i + 1] == '\\')) i++;
                        sb.Append(value[i]);
                    }
                    i++;
                }
                else
                    for (; i < value.Length && value[i] != ';'; i++) sb.Append(value[i]);
                if (key == "name") part.Name = sb.ToString();
                else if (key == "filename") part.FileName = sb.ToString().Trim();
            }
        }

        static int IndexOf(byte[] hay, byte[] needle, int start)
        {
            for (int i = start; i <= hay.Length - needle.Length; i++)
            {
                int j = 0;
                while (j < needle.Length && hay[i + j] == needle[j]) j++;
                if (j == needle.Length) return i;
            }
            return -1;
        }
    }
}
