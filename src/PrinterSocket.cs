/*
 * Groups one printer's connection data: a handle, a network flag, a numeric address and a socket.
 */
using System;
using System.Net.Sockets;

namespace ColumbiaFirmwareUpdater
{
    public class PrinterSocket
    {
        public IntPtr hPrinter;
        public bool bNetwork;
        public uint ipaddr;
        public Socket socket;

        public PrinterSocket()
        {
        }
    }
}
