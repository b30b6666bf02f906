/*
 * Runs a dialog that talks to one chosen printer through RawPrinterHelper with PJL commands: it
 * reads version data, then uploads firmware images, audio files, demo jobs and a factory image,
 * each as a PJL FSDOWNLOAD job. The constructor fills the printer list and sets szPrinterName,
 * which every later command uses and each combo box selection updates. Connect must succeed first,
 * because the action buttons start disabled and only a parsed INFO VERSIONS reply enables them and
 * fills the labels and the version field. Firmware comes from embedded resources when both images
 * are non-empty, otherwise from .srec files in the working directory. Replies are collected by
 * polling through GetBytesFromPrinter and GetResponse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using System.Reflection;
using System.Diagnostics;

using System.Windows.Forms;

using ColumbiaFirmwareUpdater.Properties;

namespace ColumbiaFirmwareUpdater
{
    public partial class UpdaterDialog : Form
    {
        /// <summary>
        /// Target of every command; set at startup from the connected or saved printer and
        /// afterwards from each combo box selection.
        /// </summary>
        String szPrinterName;

        const int READTIMEOUT = 5;
        /// <summary>
        /// Factory image state for buttonFactory_Click: -1 means not yet checked, 0 checked and
        /// absent, 1 present. Connect resets it to -1, so the next click checks again instead of
        /// downloading.
        /// </summary>
        private int factory_present = -1;
        /// <summary>
        /// Primary firmware version taken from the FWPRIMARY line by parseVersionInfo;
        /// buttonFactory_Click compares it with 1.2.4, so it must hold text that Version can parse.
        /// </summary>
        private String version = "";

        public UpdaterDialog()
        {
            InitializeComponent();

            // Runs after InitializeComponent because it fills comboPrinters, which must exist by
            // then.
            initPrintersComboBox();

            try
            {
                FileVersionInfo myFileVersionInfo =
                    FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                // Builds major.minor.build, e.g. 1.2.3, leaving out the revision part.
                string ver = myFileVersionInfo.FileMajorPart + "." +
                                myFileVersionInfo.FileMinorPart + "." + myFileVersionInfo.FileBuildPart;
                this.Text = this.Text + " " + ver;
            }
            catch
            {
                // Do nothing
            }

            // When both embedded firmware images are non-empty, the build carries its own firmware
            // and the audio, demo job and factory buttons are hidden; any exception here leaves
            // all buttons shown.
            try
            {
                var embedded_at32uc3a = Resources.AT32UC3A.ToArray();
                var embedded_stm8l = Resources.STM8L.ToArray();

                if (embedded_at32uc3a.Length != 0 && embedded_stm8l.Length != 0)
                {
                     buttonAddAudio.Hide();
                     buttonJobs.Hide();
                     buttonFactory.Hide();

                }
            }
            catch
            {
                // Opps we have a problem with the embedded program code
            }
            // Replaces the whole title, including the assembly version appended above.
            this.Text = "Columbia & Delta Firmware 11.24.45";
        }

        private void initPrintersComboBox()
        {
            // Copies the installed printer names into a list that foreach can walk.
            ArrayList aPrinters = new System.Collections.ArrayList(System.Drawing.Printing.PrinterSettings.InstalledPrinters);

            RegistryKey currentUser = Registry.CurrentUser;

            String CP = "";
            try
            {
                // If the key is missing, OpenSubKey returns null and the resulting exception is
                // caught, leaving CP empty.
                CP = (String)currentUser
                    .OpenSubKey("SOFTWARE\\RenreVo\\ColumbiaToolbox")
                    .GetValue("CurrentPrinter");
            }
            catch
            {
                /* no harm */
            }

            // Index of the last supported printer that RawPrinterHelper.HasConnection reports as
            // connected; each later match overwrites an earlier one.
            int idx = -1;
            foreach (string installedPrinter in aPrinters)
            {
                // Only supported names enter the list, so combo indices differ from positions in
                // aPrinters.
                if (!Program.IsSupportedPrinter(installedPrinter)) continue;
                int index = comboPrinters.Items.Add(installedPrinter);

                if (RawPrinterHelper.HasConnection(installedPrinter))
                    idx = index;
            }

            // no printers present
            if (comboPrinters.Items.Count <= 0)
            {
                // With no supported printer the name stays empty and nothing is selected.
                szPrinterName = "";
                return;
            }

            if (idx >= 0)
            {
                // select printer with connection
                comboPrinters.SelectedIndex = idx;
                // Setting SelectedIndex above also raises SelectedIndexChanged, which already sets
                // szPrinterName to this same name.
                CP = comboPrinters.SelectedItem.ToString();

                // save in registry
                try
                {
                    // CreateSubKey opens the key or creates it, so the first run also stores the
                    // choice.
                    currentUser.CreateSubKey("SOFTWARE\\RenreVo\\ColumbiaToolbox")
                    .SetValue("CurrentPrinter", CP, RegistryValueKind.String);
                }
                catch
                {
                    /* no harm */
                }
            }
            else
            {
                // Without a connected printer, falls back to the saved name; szPrinterName takes
                // that name below even when the list does not contain it.
                comboPrinters.SelectedItem = CP;
            }

            szPrinterName = CP;
        }

        /// <summary>
        /// Uploads the STM8L image, then the AT32UC3A image into the printer's firmware folder,
        /// then sends SERVICE FIRMWARE; no reply is read here.
        /// </summary>
        private void buttonUpdateFirmware_Click(object sender, EventArgs e)
        {
            String sz;
            var embedded_at32uc3a = Resources.AT32UC3A.ToArray();
            var embedded_stm8l = Resources.STM8L.ToArray();
            var embedded_tables = Resources.TABLES.ToArray();
            
            String folderName = "RenreVo";

            // Embedded images are used only when both are non-empty; the tables resource goes
            // first, sent as is without a download header.
            if (embedded_at32uc3a.Length != 0 && embedded_stm8l.Length != 0)
            {
                // send the tables first
                RawPrinterHelper.SendBytesToPrinter(szPrinterName, embedded_tables);

                // always write firmware.srec
                sz = "\u001B%-12345X@PJL FSDOWNLOAD SIZE=" + String.Format("{0}", embedded_stm8l.Length) + " NAME=\"a:/" + folderName + "/firmware/STM8L.srec\"\n";

                // Buffer holds header, image and 14 bytes for the closing ESC %-12345X @PJL plus
                // newline (1 + 8 + 4 + 1). The header is ASCII, so its character count is its byte
                // count and the image offset. Example: a 1000-byte image with a 70-character
                // header gives 1084 bytes, trailer at offset 1070.
                byte[] FileData = new byte[embedded_stm8l.Length + sz.Length + 14];

                Encoding.ASCII.GetBytes(sz).CopyTo(FileData, 0);
                embedded_stm8l.CopyTo(FileData, sz.Length);
                // The trailing PJL universal exit language command closes the download job.
                Encoding.ASCII.GetBytes("\u001B%-12345X@PJL\n").CopyTo(FileData, embedded_stm8l.Length + sz.Length);

                RawPrinterHelper.SendBytesToPrinter(szPrinterName, FileData);

                // always write firmware.srec
                sz = "\u001B%-12345X@PJL FSDOWNLOAD SIZE=" + String.Format("{0}", embedded_at32uc3a.Length) + " NAME=\"a:/" + folderName + "/firmware/AT32UC3A.srec\"\n";

                FileData = new byte[embedded_at32uc3a.Length + sz.Length + 14];

                Encoding.ASCII.GetBytes(sz).CopyTo(FileData, 0);
                embedded_at32uc3a.CopyTo(FileData, sz.Length);

                Encoding.ASCII.GetBytes("\u001B%-12345X@PJL\n").CopyTo(FileData, embedded_at32uc3a.Length + sz.Length);

                RawPrinterHelper.SendBytesToPrinter(szPrinterName, FileData);

                // Sent only after both downloads, so both images are on the printer when the
                // firmware service command arrives.
                sz = "\u001B%-12345X@PJL SERVICE FIRMWARE\r\n";
                RawPrinterHelper.SendStringToPrinter(szPrinterName, sz);

                /* Looks like the reply to SERVICE FIRMWARE is shelved until
                 * the next status request.
                 * There's no information about the result right now
                 */
            }
            else
            {
                // Without embedded images, both files must exist in the current working directory;
                // a missing one shows a message and nothing at all is sent.
                var fi_stm8l = new FileInfo("STM8L.srec");
                if (!fi_stm8l.Exists)
                {
                    MessageBox.Show(string.Format("{0} is not present", fi_stm8l.Name));
                    return;
                }

                var fi_at32uc3a = new FileInfo("AT32UC3A.srec");
                if (!fi_at32uc3a.Exists)
                {
                    MessageBox.Show(string.Format("{0} is not present", fi_at32uc3a.Name));
                    return;
                }

                // always write firmware.srec
                long l = fi_stm8l.Length;
                sz = "\u001B%-12345X@PJL FSDOWNLOAD SIZE=" + String.Format("{0}", l) + " NAME=\"a:/" + folderName + "/firmware/STM8L.srec\"\n";

                // Same layout as the embedded path: header, file bytes read straight into place,
                // then the 14-byte trailer at offset l plus header length.
                byte[] FileData = new byte[l + sz.Length + 14];

                Encoding.ASCII.GetBytes(sz).CopyTo(FileData, 0);

                BinaryReader binReader = new BinaryReader(new FileStream("STM8L.srec", FileMode.Open));
                binReader.Read(FileData, sz.Length, (Int32)l);
                binReader.Close();

                Encoding.ASCII.GetBytes("\u001B%-12345X@PJL\n").CopyTo(FileData, l + sz.Length);

                RawPrinterHelper.SendBytesToPrinter(szPrinterName, FileData);

                // always write firmware.srec
                l = fi_at32uc3a.Length;
                sz = "\u001B%-12345X@PJL FSDOWNLOAD SIZE=" + String.Format("{0}", l) + " NAME=\"a:/" + folderName + "/firmware/AT32UC3A.srec\"\n";

                FileData = new byte[l + sz.Length + 14];

                Encoding.ASCII.GetBytes(sz).CopyTo(FileData, 0);

                binReader = new BinaryReader(new FileStream("AT32UC3A.srec", FileMode.Open));
                binReader.Read(FileData, sz.Length, (Int32)l);
                binReader.Close();

                Encoding.ASCII.GetBytes("\u001B%-12345X@PJL\n").CopyTo(FileData, l + sz.Length);

                RawPrinterHelper.SendBytesToPrinter(szPrinterName, FileData);

                sz = "\u001B%-12345X@PJL SERVICE FIRMWARE\r\n";
                RawPrinterHelper.SendStringToPrinter(szPrinterName, sz);

                /* Looks like the reply to SERVICE FIRMWARE is shelved until
                 * the next status request.
                 * There's no information about the result right now
                 */
            }
        }

        /// <summary>
        /// Polls the read channel at most nine times (tries starts at 10 and is pre-decremented),
        /// 333 ms apart, returning the first non-empty read decoded as UTF-8, or an empty string
        /// after about three seconds.
        /// </summary>
        private String GetBytesFromPrinter()
        {
            String sResponse = "";
            Byte[] Bytes = new Byte[3200];
            int nCount;
            int tries = 10;

            while (--tries > 0)
            {
                int response = RawPrinterHelper.ReadFromPrinter(szPrinterName, null, Bytes, out nCount);

                if (response == 0 && nCount > 0)
                {
                    sResponse = Encoding.UTF8.GetString(Bytes);
                    break;
                }

                Thread.Sleep(333);
            }
            return sResponse;
        }

        private String GetResponse(String sPJL)
        {
            String s = "";

            bool esc = false;
            int nStatus = 0;
            while (!esc)
            {
                s = GetBytesFromPrinter();
                if (s.Length > 0)
                {
                    // look for matching response
                    if (s.Substring(0, sPJL.Length) == sPJL)
                    {
                        // got it!
                        esc = true;
                    }
                    // else another response may be waiting
                    else if (s.Substring(0, 12) == "@PJL USTATUS")
                    {
                        nStatus++;
                    }
                    if (nStatus > 4)
                    {
                        // safety net 
                        esc = true;
                    }
                }
                else
                {
                    // Waits once more before giving up and returning the empty string.
                    Thread.Sleep(333);
                    esc = true;
                }
            }
            return s;
        }

        /// <summary>
        /// Splits the reply on CR, LF and form feed and reads KEY=value lines; each recognised key
        /// sets its label and adds one to the returned count. Example: FWPRIMARY=1.2.4 has '=' at
        /// index 9 and sets labelFirmware and version to 1.2.4.
        /// </summary>
        private int parseVersionInfo(String s)
        {
            String sz;
            int count = 0;
            String[] list;
            list = s.Split(new char[] { '\x0d', '\x0a', '\x0c' });
            foreach (String part in list)
            {
                int pos = part.IndexOf('=');
                // Needs at least two characters before '=', so lines without '=' are skipped.
                if (pos >= 2)
                {

                    // Keys are found with Contains and the first matching branch wins, so the
                    // order of these checks decides which label a line fills.
                    if (part.Contains("MODEL"))
                    {
                        sz = part.Substring(pos + 1);
                        labelModelName.Text = sz;
                        count++;
                    }
                    else if (part.Contains("SERIALNUMBER"))
                    {
                        sz = part.Substring(pos + 1);
                        labelSerialNumber.Text = sz;
                        count++;
                    }
                    else if (part.Contains("FWPRIMARY"))
                    {
                        sz = part.Substring(pos + 1);
                        labelFirmware.Text = sz;
                        version = sz;
                        count++;
                    }
                    else if (part.Contains("FWSECONDARY"))
                    {
                        sz = part.Substring(pos + 1);
                        labelSTM8Ver.Text = sz;
                        count++;
                    }
                    else if (part.Contains("FWBOOTLOADER"))
                    {
                        sz = part.Substring(pos + 1);
                        labelBootloaderVer.Text = sz;
                        count++;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Turns off unsolicited status, asks for version info, and enables the action buttons only
        /// when enough fields were parsed.
        /// </summary>
        private void buttonConnect_Click(object sender, EventArgs e)
        {
            String sz;

            sz = "\u001B%-12345X@PJL USTATUSOFF\n";
            sz += "@PJL INFO VERSIONS\r\n";
            RawPrinterHelper.SendStringToPrinter(szPrinterName, sz);

            // Gives the printer time to answer before polling starts.
            Thread.Sleep(333);

            sz = GetResponse("@PJL INFO VERSIONS");

            // Five or more matched lines count as connected; with one line per key that means all
            // five keys were found.
            if (parseVersionInfo(sz) >= 5)
            {

                // reset factory
                factory_present = -1;

                buttonUpdateFirmware.Enabled = true;
                buttonAddAudio.Enabled = true;
                buttonFactory.Text = "Check for Factory.srec";
                buttonFactory.Enabled = true;
                buttonJobs.Enabled = true;

                // Bootloader 0.3.3 or older hides the factory button; the label text must parse as
                // a Version, such as 0.3.4.
                if (new Version(labelBootloaderVer.Text) <= new Version("0.3.3"))
                {
                    buttonFactory.Visible = false;

                }
            }
            else
            {
                // A short or missing reply disables the update, audio and factory buttons again.
                buttonUpdateFirmware.Enabled = false;
                buttonAddAudio.Enabled = false;
                buttonFactory.Enabled = false;
            }
        }

        private String DINQUIRE(string s)
        {
            String sz="";
            String PJL_start = "\u001B%-12345X";
            String Line = "@PJL DINQUIRE " + s + "\r\n";
            String szCommand = PJL_start + Line;
            RawPrinterHelper.SendStringToPrinter(szPrinterName, szCommand);

            Thread.Sleep(333);

            bool esc = false;
            while(!esc)
            {
                // The expected prefix includes CR LF, so only the echo of this exact command line
                // matches.
                sz = GetResponse(Line);

                if (sz.Length <= 0) break;

                // An index above 0 needs the variable name after the start of the reply, where the
                // echoed command line places it.
                if (sz.IndexOf(s)>0)
                {
                    // example:
                    // @PJL DINQUIRE CMPRODUCER\x0d\x0amake=...\x0d\x0a
                    String[] lines = sz.Split(new char[] { '\x0d', '\x0a' });
                    // Splitting on CR and LF separately leaves an empty entry between them: "@PJL
                    // DINQUIRE LANGUAGE\r\nX\r\n" gives the command, an empty string and X, so the
                    // value sits at index 2.
                    if (lines.Length > 2)
                    {
                        sz = lines[2];
                    }
                    esc = true;
                }
            }
            return sz;
        }

        private void comboPrinters_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Keeps szPrinterName in step with the list; every later command goes to this name.
            szPrinterName = comboPrinters.SelectedItem.ToString();
        }

        private void buttonAddAudio_Click(object sender, EventArgs e)
        {
            String cmd = "";
            String folderName = "RenreVo";

            // The printer's LANGUAGE value becomes a folder name under audio, so each language
            // gets its own audio folder.
            String language = DINQUIRE("LANGUAGE");

            FolderBrowserDialog fb = new FolderBrowserDialog();

            if (DialogResult.OK == fb.ShowDialog(this))
            {
                // Add PJL header
                string[] fileEntries = Directory.GetFiles(fb.SelectedPath);

                foreach (var fileName in fileEntries)
                {

                    FileInfo fi = new FileInfo(fileName);

                    long l = fi.Length;

                    cmd = "\u001B%-12345X@PJL FSDOWNLOAD SIZE=" + String.Format("{0}",l) + " NAME=\"a:/" + folderName + "/audio/" + language + "/" + fi.Name + "\"\n";

                    // Header and file go as two separate sends; the SIZE in the header tells the
                    // printer how many following bytes belong to the file.
                    RawPrinterHelper.SendStringToPrinter(szPrinterName, cmd);
                    RawPrinterHelper.SendFileToPrinter(szPrinterName, fileName);

                }
            }

            // Runs even when the folder dialog is cancelled, so the button is disabled either way
            // until Connect enables it again.
            buttonAddAudio.Text = "Audio downloaded";
            buttonAddAudio.Enabled = false;
        }

        /* first check whether factory.srec is on the printer;
           otherwise read file, add header and send to printer

           supported firmware: filename = factory.srec
        */
        private void buttonFactory_Click(object sender, EventArgs e)
        {
            String sz, pj;
            long l;

            // First click after Connect lists the firmware folder and decides whether to offer the
            // download; a later click downloads.
            if (factory_present == -1)
            {
                string folderName = "RenreVo";
                // Printer names containing this marker use a different top folder on the printer.
                if (szPrinterName.Contains("Weltanex")) {
                    folderName = "Weltanex";
                }
                sz = "@PJL FSDIRLIST NAME=\"a:/" + folderName + "/firmware/\"\r\n";
                String PJL_start = "\u001B%-12345X@PJL USTATUSOFF\n";
                // Sends USTATUSOFF twice through GetResponseFromPrinter, then the directory
                // listing, which is retried once if the reply is empty.
                String sCheckValid = RawPrinterHelper.GetResponseFromPrinter(szPrinterName, PJL_start);
                sCheckValid = RawPrinterHelper.GetResponseFromPrinter(szPrinterName, PJL_start);
                sCheckValid = RawPrinterHelper.GetResponseFromPrinter(szPrinterName, sz);

                if (sCheckValid.Length==0) sCheckValid = RawPrinterHelper.GetResponseFromPrinter(szPrinterName, sz);

                // Only the presence of the file name anywhere in the listing text is checked.
                if (sCheckValid.Contains("factory.srec"))
                {
                    buttonFactory.Text = "factory.srec is present";
                    buttonFactory.Enabled = false;
                    factory_present = 1;
                }
                else
                {
                    factory_present = 0;
                    // Download is offered only when the primary firmware is 1.2.4 or newer;
                    // otherwise the button stays disabled with a note.
                    if (new Version(version) >= new Version("1.2.4"))
                    {
                        buttonFactory.Text = "download factory.srec";
                        buttonFactory.Enabled = true;
                    }
                    else
                    {
                        buttonFactory.Text = "need 1.2.4 to downoad factory.srec";
                        buttonFactory.Enabled = false;
                    }
                }
                return;
            }

            // Reached only when factory_present is 0 or 1; with 1 the button is already disabled,
            // so in practice after a check found no file.
            FileInfo fi = new FileInfo("factory.srec");
            if (!fi.Exists)
            {
                MessageBox.Show(string.Format("{0} is not present", fi.Name));
                return;
            }

            l = fi.Length;

            string folderName2 = "RenreVo";
            if (szPrinterName.Contains("Weltanex"))
            {
                folderName2 = "Weltanex";
            }

            pj = "\u001B%-12345X@PJL FSDOWNLOAD SIZE=" + String.Format("{0}",l) + " NAME=\"a:/" + folderName2 + "/firmware/factory.srec\"\n";

            // Unlike the firmware uploads, this buffer holds only header and file, with no closing
            // exit command.
            byte[] FileData = new byte[pj.Length + l];

            Encoding.ASCII.GetBytes(pj).CopyTo(FileData,0);
            BinaryReader binReader = new BinaryReader(new FileStream("factory.srec", FileMode.Open));
            binReader.Read(FileData, pj.Length, (Int32)l);
            binReader.Close();
            RawPrinterHelper.SendBytesToPrinter(szPrinterName, FileData);

            // Disabled after sending; Connect resets factory_present and enables the button for a
            // fresh check.
            buttonFactory.Enabled = false;

        }

        /// <summary>
        /// Uploads every file directly in the chosen folder into the Demo Jobs folder on the
        /// printer, each as its own FSDOWNLOAD job built from header plus file bytes.
        /// </summary>
        private void buttonJobs_Click(object sender, EventArgs e)
        {
            String pj;
            String folderName = "RenreVo";
            if (szPrinterName.Contains("Weltanex"))
            {
                folderName = "Weltanex";
            }
            FolderBrowserDialog fb = new FolderBrowserDialog();

            if (DialogResult.OK == fb.ShowDialog(this))
            {
                // Add PJL header
                string[] fileEntries = Directory.GetFiles(fb.SelectedPath);

                foreach (var fileName in fileEntries)
                {
                    FileInfo fi = new FileInfo(fileName);

                    long l = fi.Length;

                    pj = "\u001B%-12345X@PJL FSDOWNLOAD SIZE=" + String.Format("{0}", l) + " NAME=\"a:/" + folderName + "/Demo Jobs/" + fi.Name + "\"\n";

                    byte[] FileData = new byte[pj.Length + l];

                    Encoding.ASCII.GetBytes(pj).CopyTo(FileData, 0);
                    BinaryReader binReader = new BinaryReader(new FileStream(fileName, FileMode.Open));
                    binReader.Read(FileData, pj.Length, (Int32)l);
                    binReader.Close();

                    RawPrinterHelper.SendBytesToPrinter(szPrinterName, FileData);
                }
            }
        }
    }
}
