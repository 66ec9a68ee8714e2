// Stand-in for a network signage device ("ECD"): lets the Digital Signage Station
// (WPF_SignageUtility) be tried without hardware. It serves, on http://<ip>:80/, the HTTP
// calls the station makes (see HttpAPI.cs and SendURL in MainWindow.TaskExecution.cs), and really
// stores what it is sent in a data folder.
//
// Usage: SignageDevice.exe <ip> <account> <password> [dataFolder]
//   dataFolder defaults to a folder named after <ip> in the current directory.
//   Runs until killed. Never answers 5xx.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace SignageDevice
{
    static class Program
    {
        const string InitialLayout =
            "<Views><View><Order>1,2,3,4</Order><Layout>4</Layout><Stretch>true</Stretch></View></Views>";

        static string expectedAuth;   // "Basic base64(account:password)"
        static string dataFolder;
        static readonly object stateLock = new object();
        static byte[] layout;         // current Views XML, served verbatim on getLocal
        static byte[] snapshotPng;

        static int Main(string[] args)
        {
            if (args.Length < 3 || args.Length > 4)
            {
                Console.Error.WriteLine("usage: SignageDevice.exe <ip> <account> <password> [dataFolder]");
                return 2;
            }
            string ip = args[0];
            expectedAuth = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(args[1] + ":" + args[2]));
            dataFolder = Path.GetFullPath(args.Length > 3 ? args[3] : ip);
            Directory.CreateDirectory(dataFolder);

            // A layout saved by an earlier run survives a restart, like a real device's settings.
            string layoutPath = Path.Combine(dataFolder, "layout.xml");
            layout = Encoding.ASCII.GetBytes(InitialLayout);
            if (File.Exists(layoutPath))
            {
                byte[] saved = File.ReadAllBytes(layoutPath);
                if (RootName(saved) == "Views") layout = saved;
            }
            snapshotPng = SolidPng(160, 90, 0x20, 0x60, 0xC0);

            var listener = new HttpListener();
            listener.Prefixes.Add("http://" + ip + ":80/");
            listener.Start();
            Console.WriteLine("Signage device stand-in on http://{0}:80/  data folder: {1}", ip, dataFolder);

            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception ex) { Console.WriteLine("accept failed: " + ex.Message); Thread.Sleep(100); continue; }
                ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
            }
        }

        static void Serve(HttpListenerContext ctx)
        {
            string who = "?", method = "?", rawUrl = "?", note = "";
            int status = 0;
            try
            {
                // Read these first: under Mono, RemoteEndPoint throws once the response is closed.
                var req = ctx.Request;
                who = Convert.ToString(req.RemoteEndPoint);
                method = req.HttpMethod;
                rawUrl = req.RawUrl ?? "/";
                status = Handle(ctx, method, rawUrl, out note);
            }
            catch (Exception ex)
            {
                // Never 5xx: a failure while handling is reported as a bad request.
                note = ex.GetType().Name + ": " + ex.Message;
                status = TrySend(ctx.Response, 400, "text/plain", Encoding.ASCII.GetBytes("Bad Request\r\n"));
            }
            Console.WriteLine("{0:HH:mm:ss} {1} {2} {3} -> {4}{5}", DateTime.Now, who, method, rawUrl, status,
                note.Length > 0 ? "  " + note : "");
        }

        static int Handle(HttpListenerContext ctx, string method, string rawUrl, out string note)
        {
            var req = ctx.Request;
            var resp = ctx.Response;
            note = "";

            if (req.Headers["Authorization"] != expectedAuth)
            {
                Drain(req);
                resp.AddHeader("WWW-Authenticate", "Basic realm=\"SignageDevice\"");
                return Send(resp, 401, "text/plain", "Unauthorized\r\n");
            }

            string path = rawUrl, query = "";
            int q = rawUrl.IndexOf('?');
            if (q >= 0) { path = rawUrl.Substring(0, q); query = rawUrl.Substring(q + 1); }

            if (method == "POST" && path == "/media/signage/upload_files")
            {
                byte[] zip = MultipartFile(req.ContentType, ReadBody(req), "file");
                if (zip == null) return Send(resp, 400, "text/plain", "no multipart part named file\r\n");
                lock (stateLock) File.WriteAllBytes(Path.Combine(dataFolder, "files.zip"), zip);
                note = "files.zip " + zip.Length + " bytes";
                return Send(resp, 200, "text/plain", "OK");
            }

            if (method == "GET" && path == "/cgi-bin/liveSync" && query == "getLocal")
            {
                byte[] current;
                lock (stateLock) current = layout;
                return Send(resp, 200, "text/xml", current);
            }

            if (method == "POST" && path == "/cgi-bin/liveSync" && query == "setLocal")
            {
                byte[] body = ReadBody(req);
                if (RootName(body) != "Views") return Send(resp, 400, "text/plain", "body is not a Views XML\r\n");
                lock (stateLock)
                {
                    layout = body;
                    File.WriteAllBytes(Path.Combine(dataFolder, "layout.xml"), body);
                }
                note = "layout " + body.Length + " bytes";
                return Send(resp, 200, "text/plain", "OK");
            }

            const string schedulePrefix = "/media/signage/update_schedule&channel=";
            if (method == "POST" && path.StartsWith(schedulePrefix, StringComparison.Ordinal))
            {
                int channel;
                string n = path.Substring(schedulePrefix.Length);
                if (!int.TryParse(n, System.Globalization.NumberStyles.None, null, out channel) || channel < 1)
                {
                    Drain(req);
                    return Send(resp, 400, "text/plain", "bad channel number\r\n");
                }
                byte[] body = ReadBody(req);
                if (RootName(body) != "schedule") return Send(resp, 400, "text/plain", "body is not a schedule XML\r\n");
                lock (stateLock) File.WriteAllBytes(Path.Combine(dataFolder, "schedule_" + channel + ".xml"), body);
                note = "schedule_" + channel + ".xml " + body.Length + " bytes";
                return Send(resp, 200, "text/plain", "OK");
            }

            if (method == "GET" && path == "/cgi-bin/serverConfig" && query == "Action=reboot")
            {
                // The stub only logs this request and answers OK. The process keeps running, and
                // the layout and stored files stay as they are, unlike a device that actually
                // restarts.
                note = "reboot requested (nothing to do)";
                return Send(resp, 200, "text/plain", "OK");
            }

            // The account/password in the query are not checked: the station's manual snapshot sends
            // the literal YOUR_ACCOUNT/YOUR_PASSWORD. The Basic header is what authenticates.
            if (method == "GET" && path == "/cgi-bin/debug" && ("&" + query + "&").Contains("&action=snapshot&"))
                return Send(resp, 200, "image/png", snapshotPng);

            if (method == "GET" && path == "/")
            {
                string html = "<!DOCTYPE html><html><head><title>Signage device stand-in</title></head><body>"
                    + "<h1>Signage device stand-in</h1><p>Current layout:</p><pre>"
                    + WebUtility.HtmlEncode(Encoding.Default.GetString(layout)) + "</pre></body></html>";
                return Send(resp, 200, "text/html; charset=utf-8", Encoding.UTF8.GetBytes(html));
            }

            Drain(req);
            return Send(resp, 404, "text/plain", "Not Found\r\n");
        }

        // ---- HTTP helpers ----

        static byte[] ReadBody(HttpListenerRequest req)
        {
            using (var ms = new MemoryStream())
            {
                if (req.HasEntityBody) req.InputStream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        static void Drain(HttpListenerRequest req)
        {
            try { if (req.HasEntityBody) req.InputStream.CopyTo(Stream.Null); } catch { }
        }

        static int Send(HttpListenerResponse resp, int status, string contentType, string text)
        {
            return Send(resp, status, contentType, Encoding.ASCII.GetBytes(text));
        }

        static int Send(HttpListenerResponse resp, int status, string contentType, byte[] body)
        {
            resp.StatusCode = status;
            resp.ContentType = contentType;
            resp.ContentLength64 = body.Length;
            resp.OutputStream.Write(body, 0, body.Length);
            resp.OutputStream.Close();
            return status;
        }

        static int TrySend(HttpListenerResponse resp, int status, string contentType, byte[] body)
        {
            try { return Send(resp, status, contentType, body); }
            catch { try { resp.Abort(); } catch { } return status; }
        }

        // Root element name of an XML body, or null if it does not parse. The station sends the
        // body in the Windows ANSI code page with no declaration; Latin-1 decoding keeps every byte,
        // which is enough to check the structure. The body itself is stored unchanged.
        static string RootName(byte[] body)
        {
            try
            {
                var doc = new XmlDocument();
                doc.LoadXml(Encoding.GetEncoding(28591).GetString(body).TrimStart('\uFEFF', '\u00EF', '\u00BB', '\u00BF'));
                return doc.DocumentElement.Name;
            }
            catch (XmlException) { return null; }
        }

        // Returns the content of the multipart/form-data part whose name is partName, or null.
        static byte[] MultipartFile(string contentType, byte[] body, string partName)
        {
            if (contentType == null) return null;
            string boundary = null;
            foreach (string piece in contentType.Split(';'))
            {
                string p = piece.Trim();
                if (p.StartsWith("boundary=", StringComparison.OrdinalIgnoreCase))
                    boundary = p.Substring(9).Trim('"');
            }
            if (string.IsNullOrEmpty(boundary)) return null;

            byte[] delim = Encoding.ASCII.GetBytes("--" + boundary);
            byte[] nextDelim = Encoding.ASCII.GetBytes("\r\n--" + boundary);
            byte[] headerEnd = Encoding.ASCII.GetBytes("\r\n\r\n");

            int pos = IndexOf(body, delim, 0);
            while (pos >= 0)
            {
                int after = pos + delim.Length;
                if (after + 2 > body.Length || (body[after] == '-' && body[after + 1] == '-')) return null; // closing delimiter
                int hEnd = IndexOf(body, headerEnd, after);
                if (hEnd < 0) return null;
                string headers = Encoding.UTF8.GetString(body, after, hEnd - after);
                int dataStart = hEnd + 4;
                int dataEnd = IndexOf(body, nextDelim, dataStart);
                if (dataEnd < 0) return null;
                if (PartName(headers) == partName)
                {
                    var data = new byte[dataEnd - dataStart];
                    Buffer.BlockCopy(body, dataStart, data, 0, data.Length);
                    return data;
                }
                pos = dataEnd + 2;
            }
            return null;
        }

        static string PartName(string headers)
        {
            foreach (string line in headers.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!line.StartsWith("Content-Disposition:", StringComparison.OrdinalIgnoreCase)) continue;
                foreach (string piece in line.Substring(20).Split(';'))
                {
                    string p = piece.Trim();
                    if (p.StartsWith("name=", StringComparison.OrdinalIgnoreCase)) return p.Substring(5).Trim('"');
                }
            }
            return null;
        }

        static int IndexOf(byte[] hay, byte[] needle, int start)
        {
            for (int i = Math.Max(start, 0); i <= hay.Length - needle.Length; i++)
            {
                int j = 0;
                while (j < needle.Length && hay[i + j] == needle[j]) j++;
                if (j == needle.Length) return i;
            }
            return -1;
        }

        // ---- PNG (solid colour, RGB, zlib with one stored deflate block) ----

        static byte[] SolidPng(int w, int h, byte r, byte g, byte b)
        {
            var raw = new byte[h * (1 + 3 * w)];   // must stay below 65536 for a single stored block
            for (int y = 0, i = 0; y < h; y++)
            {
                raw[i++] = 0; // filter: none
                for (int x = 0; x < w; x++) { raw[i++] = r; raw[i++] = g; raw[i++] = b; }
            }

            var z = new MemoryStream();
            z.WriteByte(0x78); z.WriteByte(0x01);                       // zlib header
            z.WriteByte(1);                                              // final stored block
            z.WriteByte((byte)raw.Length); z.WriteByte((byte)(raw.Length >> 8));
            z.WriteByte((byte)~raw.Length); z.WriteByte((byte)(~raw.Length >> 8));
            z.Write(raw, 0, raw.Length);
            uint a = 1, s = 0;
            foreach (byte v in raw) { a = (a + v) % 65521; s = (s + a) % 65521; }
            WriteBE(z, (s << 16) | a);                                  // Adler-32

            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            var ihdr = new MemoryStream();
            WriteBE(ihdr, (uint)w); WriteBE(ihdr, (uint)h);
            ihdr.Write(new byte[] { 8, 2, 0, 0, 0 }, 0, 5);              // 8-bit RGB
            Chunk(png, "IHDR", ihdr.ToArray());
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            WriteBE(s, (uint)data.Length);
            byte[] t = Encoding.ASCII.GetBytes(type);
            s.Write(t, 0, 4);
            s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFF;
            foreach (byte[] part in new[] { t, data })
                foreach (byte v in part)
                {
                    crc ^= v;
                    for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            WriteBE(s, ~crc);
        }

        static void WriteBE(Stream s, uint v)
        {
            s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v);
        }
    }
}
