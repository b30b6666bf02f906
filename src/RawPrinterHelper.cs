/*
 * Sends raw bytes to a named printer and reads its replies, choosing the transport from the
 * registry. A printer whose port has a key under the Standard TCP/IP port monitor gets a TCP
 * socket to that port's address and number; any other gets a spooler handle. GetConnection opens a
 * connection on first use and caches it by printer name. Sends, and reads not given a connection,
 * go through that cache, and an exception during either drops the entry through Disconnect so the
 * next call reconnects. GetResponseFromPrinter sends an ASCII command, then polls ReadFromPrinter
 * on the same cached connection until a form feed arrives or ten polls pass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Microsoft.Win32;

namespace ColumbiaFirmwareUpdater
{
    /* Raw access to a printer, past its driver.
     * A printer on a Standard TCP/IP port is reached by a socket to its address,
     * any other one through the Windows spooler (winspool.drv).
     * A printer's connection is opened once and kept, so that a reply is read
     * on the connection that asked for it.
     */
    public class RawPrinterHelper
    {
        /// <summary>
        /// Laid out sequentially with ANSI strings so it can be passed by pointer to
        /// StartDocPrinterA as a level-1 document description; the three fields must keep this
        /// order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public class DOCINFOA
        {
            [MarshalAs(UnmanagedType.LPStr)]
            public String pDocName;
            [MarshalAs(UnmanagedType.LPStr)]
            public String pOutputFile;
            [MarshalAs(UnmanagedType.LPStr)]
            public String pDataType;
        }

        [DllImport("winspool.drv", EntryPoint = "OpenPrinterA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true)]
        static extern bool OpenPrinter([MarshalAs(UnmanagedType.LPStr)] String szPrinter, out IntPtr hPrinter, IntPtr pd);

        [DllImport("winspool.drv", EntryPoint = "ClosePrinter", SetLastError = true, ExactSpelling = true)]
        static extern bool ClosePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", EntryPoint = "StartDocPrinterA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true)]
        static extern bool StartDocPrinter(IntPtr hPrinter, Int32 level, [In, MarshalAs(UnmanagedType.LPStruct)] DOCINFOA di);

        [DllImport("winspool.drv", EntryPoint = "EndDocPrinter", SetLastError = true, ExactSpelling = true)]
        static extern bool EndDocPrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", EntryPoint = "StartPagePrinter", SetLastError = true, ExactSpelling = true)]
        static extern bool StartPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", EntryPoint = "EndPagePrinter", SetLastError = true, ExactSpelling = true)]
        static extern bool EndPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", EntryPoint = "WritePrinter", SetLastError = true, ExactSpelling = true)]
        static extern bool WritePrinter(IntPtr hPrinter, Byte[] pBytes, Int32 dwCount, out Int32 dwWritten);

        [DllImport("winspool.drv", EntryPoint = "ReadPrinter", SetLastError = true, ExactSpelling = true)]
        static extern bool ReadPrinter(IntPtr hPrinter, Byte[] pBuf, Int32 cbBuf, out Int32 pNoBytesRead);

        const String PrintersKey = "SYSTEM\\CurrentControlSet\\Control\\Print\\Printers\\";
        const String TcpPortsKey = "SYSTEM\\CurrentControlSet\\Control\\Print\\Monitors\\Standard TCP/IP Port\\Ports\\";

        /// <summary>
        /// Keyed by the printer name exactly as given, compared case-sensitively; failed attempts
        /// are not stored, so each later call tries again.
        /// </summary>
        static Dictionary<String, PrinterSocket> connections = new Dictionary<String, PrinterSocket>();

        // the printer's open connection, or null when it can't be reached
        private static PrinterSocket GetConnection(String szPrinterName)
        {
            PrinterSocket ps;
            if (connections.TryGetValue(szPrinterName, out ps)) return ps;

            ps = new PrinterSocket();
            try
            {
                RegistryKey printer = Registry.LocalMachine.OpenSubKey(PrintersKey + szPrinterName);
                // The printer's Port value names its port, and only a port with a key under the
                // TCP/IP monitor path counts as a network one; a missing printer key leaves port
                // null, so an unknown name falls through to OpenPrinter.
                RegistryKey port = printer == null ? null :
                    Registry.LocalMachine.OpenSubKey(TcpPortsKey + printer.GetValue("Port"));

                if (port != null)
                {
                    // Standard TCP/IP port: a socket carries the data and the replies
                    ps.bNetwork = true;
                    ps.ipaddr = BitConverter.ToUInt32(IPAddress.Parse((String)port.GetValue("IPAddress")).GetAddressBytes(), 0);
                    ps.socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    // A refused connection throws into the catch below, which closes the socket
                    // and caches nothing.
                    ps.socket.Connect(new IPEndPoint(ps.ipaddr, (int)port.GetValue("PortNumber")));
                }
                else if (!OpenPrinter(szPrinterName, out ps.hPrinter, IntPtr.Zero))
                {
                    return null;
                }
            }
            catch
            {
                // no port, refused, or no spooler
                if (ps.socket != null) ps.socket.Close();
                return null;
            }

            // Reached only after a successful connect or OpenPrinter, so the cache holds only
            // opened connections.
            connections[szPrinterName] = ps;
            return ps;
        }

        private static void Disconnect(String szPrinterName, PrinterSocket ps)
        {
            // The entry is removed first so the next call reopens the printer even if closing
            // throws.
            connections.Remove(szPrinterName);
            try
            {
                if (ps.bNetwork) ps.socket.Close();
                else ClosePrinter(ps.hPrinter);
            }
            catch
            {
                /* no harm */
            }
        }

        public static bool HasConnection(String szPrinterName)
        {
            // Opens and caches the connection as a side effect, so a later send reuses it.
            return GetConnection(szPrinterName) != null;
        }

        // send the bytes as they are; false when the printer can't take them
        public static bool SendBytesToPrinter(String szPrinterName, Byte[] bytes)
        {
            PrinterSocket ps = GetConnection(szPrinterName);
            if (ps == null) return false;

            try
            {
                if (ps.bNetwork)
                {
                    // The socket path has no document framing and returns true as soon as Send
                    // returns.
                    ps.socket.Send(bytes);
                    return true;
                }

                DOCINFOA di = new DOCINFOA();
                di.pDocName = "Columbia & Delta Firmware";
                di.pDataType = "RAW";

                bool bSuccess = false;
                // The bytes go out as one RAW document of one page. The page and the document are
                // ended even when the write fails, and success needs every byte written.
                if (StartDocPrinter(ps.hPrinter, 1, di))
                {
                    if (StartPagePrinter(ps.hPrinter))
                    {
                        Int32 dwWritten;
                        bSuccess = WritePrinter(ps.hPrinter, bytes, bytes.Length, out dwWritten) && dwWritten == bytes.Length;
                        EndPagePrinter(ps.hPrinter);
                    }
                    EndDocPrinter(ps.hPrinter);
                }
                return bSuccess;
            }
            catch
            {
                // Only an exception drops the cached connection; spooler calls that just return
                // false keep it.
                Disconnect(szPrinterName, ps);
                return false;
            }
        }

        public static bool SendStringToPrinter(String szPrinterName, String szString)
        {
            // ASCII encoding turns any character above 127 into '?'.
            return SendBytesToPrinter(szPrinterName, Encoding.ASCII.GetBytes(szString));
        }

        public static bool SendFileToPrinter(String szPrinterName, String szFileName)
        {
            // The whole file is read into memory and sent as one block or one spooler document.
            return SendBytesToPrinter(szPrinterName, File.ReadAllBytes(szFileName));
        }

        /* what the printer has sent back, without waiting for it;
           ps null means the printer's own connection.
           returns 0 on success */
        public static int ReadFromPrinter(String szPrinterName, PrinterSocket ps, Byte[] buffer, out int count)
        {
            count = 0;
            // A given ps lets a caller read from a connection other than the cached one.
            if (ps == null) ps = GetConnection(szPrinterName);
            if (ps == null) return -1;

            try
            {
                if (ps.bNetwork)
                {
                    // Receive is called only when bytes are waiting, so this does not block; with
                    // nothing waiting, count stays 0 and the result is still 0.
                    if (ps.socket.Available > 0) count = ps.socket.Receive(buffer);
                    return 0;
                }
                // On failure the spooler path returns the Win32 last-error code instead of -1.
                return ReadPrinter(ps.hPrinter, buffer, buffer.Length, out count) ? 0 : Marshal.GetLastWin32Error();
            }
            catch
            {
                Disconnect(szPrinterName, ps);
                return -1;
            }
        }

        // send a command and return the reply, "" when none comes within a second
        public static String GetResponseFromPrinter(String szPrinterName, String szCommand)
        {
            StringBuilder sb = new StringBuilder();
            if (!SendStringToPrinter(szPrinterName, szCommand)) return "";

            Byte[] buffer = new Byte[3200];
            int count;
            // Stops at the first form feed, which ends a reply, or after ten 100 ms waits (about
            // one second); a reply arriving over several reads is joined here.
            for (int tries = 0; tries < 10 && sb.ToString().IndexOf('\f') < 0; tries++)
            {
                Thread.Sleep(100);
                // A failed read ends the wait early, and whatever has arrived so far is returned.
                if (ReadFromPrinter(szPrinterName, null, buffer, out count) != 0) break;
                sb.Append(Encoding.ASCII.GetString(buffer, 0, count));
            }
            return sb.ToString();
        }
    }
}
