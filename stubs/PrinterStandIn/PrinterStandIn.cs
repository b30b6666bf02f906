/* Printer stand-in: not part of the updater. It stands in for a RenreVo braille
 * embosser, which these machines lack, and answers the PJL that the updater sends,
 * over TCP on 127.0.0.1, with a folder standing in for the printer's file system.
 *
 *   mono PrinterStandIn.exe <port> <folder> [NAME=VALUE ...]
 *
 * NAME=VALUE sets what INFO VERSIONS and DINQUIRE answer (say FWPRIMARY=1.2.4).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace PrinterStandIn
{
    static class Program
    {
        static readonly string[] Versions = { "MODEL", "SERIALNUMBER", "FWPRIMARY", "FWSECONDARY", "FWBOOTLOADER" };

        static readonly Dictionary<string, string> settings = new Dictionary<string, string>
        {
            { "MODEL", "Columbia" }, { "SERIALNUMBER", "CD-000123" }, { "FWPRIMARY", "1.10.0" },
            { "FWSECONDARY", "2.0.1" }, { "FWBOOTLOADER", "0.10.0" }, { "LANGUAGE", "ENGLISH" },
        };

        static string root;

        static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            root = Path.GetFullPath(args[1]);
            foreach (string arg in args.Skip(2))
            {
                int eq = arg.IndexOf('=');
                settings[arg.Substring(0, eq)] = arg.Substring(eq + 1);
            }

            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("printer stand-in on 127.0.0.1:{0}, file system in {1}", port, root);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        // one connection: PJL lines, each answered on the same connection
        static void Serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                string line;
                while ((line = ReadLine(stream)) != null)
                {
                    line = line.Replace("\u001B%-12345X", "").TrimEnd('\r');
                    string reply = Answer(line, stream);
                    if (reply == null) continue;
                    byte[] bytes = Encoding.ASCII.GetBytes(line + "\r\n" + reply + "\f");
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
        }

        // the bytes up to '\n', null at the end of the stream
        static string ReadLine(Stream stream)
        {
            List<byte> bytes = new List<byte>();
            int b;
            while ((b = stream.ReadByte()) != -1 && b != '\n') bytes.Add((byte)b);
            return b == -1 && bytes.Count == 0 ? null : Encoding.ASCII.GetString(bytes.ToArray());
        }

        // the printer's reply to one line, null for none
        static string Answer(string line, Stream stream)
        {
            if (line == "@PJL INFO VERSIONS")
                return string.Concat(Versions.Select(name => name + "=" + settings[name] + "\r\n"));

            string value;
            if (line.StartsWith("@PJL DINQUIRE "))
                return settings.TryGetValue(line.Substring(14).Trim(), out value) ? value + "\r\n" : null;

            // a:/X/Y is <folder>/X/Y
            string path = Path.Combine(root, Regex.Match(line, "NAME=\"a:/([^\"]*)\"").Groups[1].Value);
            if (line.StartsWith("@PJL FSDIRLIST "))
            {
                if (!Directory.Exists(path)) return "";
                return string.Concat(Directory.GetFiles(path).Select(file =>
                    Path.GetFileName(file) + " TYPE=FILE SIZE=" + new FileInfo(file).Length + "\r\n"));
            }

            if (line.StartsWith("@PJL FSDOWNLOAD "))
            {
                byte[] data = new byte[int.Parse(Regex.Match(line, "SIZE=(\\d+)").Groups[1].Value)];
                int got = 0, n;
                while (got < data.Length && (n = stream.Read(data, got, data.Length - got)) > 0) got += n;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, data.Take(got).ToArray());
                Console.WriteLine("FSDOWNLOAD {0}: {1} bytes", path, got);
            }
            else if (line.StartsWith("@PJL SERVICE FIRMWARE"))
            {
                Console.WriteLine("SERVICE FIRMWARE");
            }
            return null;
        }
    }
}
