using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using NUnit.Framework;

namespace ColumbiaFirmwareUpdater.Tests
{
    /* Drives the dialog as a user does, against the printers that stubs/with-printers.sh
     * stands in for; PRINTER_FILES is the printer stand-in's file system (a:/).
     * The stand-in answers a connection's lines in order, so once Connect has its reply,
     * all that was sent before it has landed. */
    [TestFixture, RequiresSTA]
    public class UpdaterDialogTests
    {
        /// <summary>
        /// Selects the dialog's private instance fields, which hold its controls.
        /// </summary>
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        /// <summary>
        /// Must be set; a null value makes Directory.GetDirectories throw in every SetUp.
        /// </summary>
        static readonly String Files = Environment.GetEnvironmentVariable("PRINTER_FILES");

        UpdaterDialog dialog;
        String work;

        [SetUp]
        public void StartDialog()
        {
            // Only subdirectories are removed, so an upload that recreates RenreVo/ shows up as a
            // new directory.
            foreach (String dir in Directory.GetDirectories(Files)) Directory.Delete(dir, true);
            // false lets this pass when the key is already absent.
            Registry.CurrentUser.DeleteSubKeyTree("SOFTWARE\\RenreVo", false);
            work = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            // Relative paths given to WriteFile land in this test's own directory.
            Environment.CurrentDirectory = work;

            dialog = new UpdaterDialog();
            // Show rather than ShowDialog, so the test keeps control of the thread.
            dialog.Show();
        }

        [TearDown]
        public void CloseDialog()
        {
            dialog.Dispose();
            // The current directory leaves work first so that work can be deleted.
            Environment.CurrentDirectory = Path.GetTempPath();
            Directory.Delete(work, true);
        }

        T Control<T>(String name)
        {
            // Looks the field up by name; an unknown name makes GetField return null and GetValue
            // throw.
            return (T)typeof(UpdaterDialog).GetField(name, Private).GetValue(dialog);
        }

        void Click(String button)
        {
            Control<Button>(button).PerformClick();
        }

        static byte[] Stored(String path)
        {
            return File.ReadAllBytes(Path.Combine(Files, path));
        }

        // a file's bytes: PJL's own separators inside, to show they pass as data
        static byte[] WriteFile(String path)
        {
            byte[] data = Encoding.UTF8.GetBytes("S0" + Path.GetFileName(path) + "\r\n\u001B%-12345X@PJL\n\f\u00ff");
            File.WriteAllBytes(path, data);
            return data;
        }

        // answers the next modal dialog
        void Answer(Action<Form> action)
        {
            // A Windows Forms timer ticks on the UI thread, so it still fires while a modal dialog
            // runs its own message loop.
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                Form modal = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form != dialog);
                if (modal == null) return;
                // Disposed before acting, so the action runs once even if the modal stays open.
                timer.Dispose();
                action(modal);
            };
            timer.Start();
        }

        void ChooseFolder(String path)
        {
            Answer(form =>
            {
                // The modal form keeps its FolderBrowserDialog in a private owner field; setting
                // SelectedPath and then clicking the accept button returns that path.
                FolderBrowserDialog fb = (FolderBrowserDialog)form.GetType().GetField("owner", Private).GetValue(form);
                fb.SelectedPath = path;
                form.AcceptButton.PerformClick();
            });
        }

        // chooses a folder of two files for the button, then finds them whole in a:/<target>
        void AssertFolderSent(String button, String target)
        {
            String folder = Directory.CreateDirectory(Path.Combine(work, "chosen")).FullName;
            byte[] one = WriteFile(Path.Combine(folder, "one.wav"));
            byte[] two = WriteFile(Path.Combine(folder, "two words.wav"));
            // The first Connect enables the buttons that send.
            Click("buttonConnect");
            // Set up before the click, which blocks while the folder dialog is open.
            ChooseFolder(folder);

            Click(button);
            Click("buttonConnect");

            // target ends with a slash, so plain concatenation forms the stored path.
            Assert.AreEqual(one, Stored(target + "one.wav"));
            Assert.AreEqual(two, Stored(target + "two words.wav"));
        }

        [Test]
        public void StartListsSupportedPrintersAndSelectsAndSavesTheConnectedOne()
        {
            ComboBox printers = Control<ComboBox>("comboPrinters");
            CollectionAssert.AreEquivalent(new[] { "RenreVo Columbia", "RenreVo Delta" }, printers.Items);
            Assert.AreEqual("RenreVo Columbia", printers.SelectedItem);
            // The selected printer is also saved under the current user's settings.
            Assert.AreEqual("RenreVo Columbia",
                Registry.CurrentUser.OpenSubKey("SOFTWARE\\RenreVo\\ColumbiaToolbox").GetValue("CurrentPrinter"));
        }

        [Test]
        public void ChoosingAPrinterSendsTheNextCommandThere()
        {
            Click("buttonConnect");
            Assert.IsTrue(Control<Button>("buttonUpdateFirmware").Enabled);

            Control<ComboBox>("comboPrinters").SelectedItem = "RenreVo Delta";
            Click("buttonConnect");

            // The same Connect against the newly chosen printer leaves every sending button
            // disabled.
            Assert.IsFalse(Control<Button>("buttonUpdateFirmware").Enabled);
            Assert.IsFalse(Control<Button>("buttonAddAudio").Enabled);
            Assert.IsFalse(Control<Button>("buttonFactory").Enabled);
        }

        [Test]
        public void ConnectShowsThePrintersVersionsAndEnablesTheButtons()
        {
            Click("buttonConnect");

            Assert.AreEqual("Columbia", Control<Label>("labelModelName").Text);
            Assert.AreEqual("CD-000123", Control<Label>("labelSerialNumber").Text);
            Assert.AreEqual("1.10.0", Control<Label>("labelFirmware").Text);
            Assert.AreEqual("2.0.1", Control<Label>("labelSTM8Ver").Text);
            Assert.AreEqual("0.10.0", Control<Label>("labelBootloaderVer").Text);
            foreach (String button in new[] { "buttonUpdateFirmware", "buttonAddAudio", "buttonFactory", "buttonJobs" })
                Assert.IsTrue(Control<Button>(button).Enabled, button);
            Assert.IsTrue(Control<Button>("buttonFactory").Visible); // bootloader 0.10.0 is newer than 0.3.3
        }

        [Test]
        public void UpdateFirmwareSendsBothFirmwareFilesOfTheWorkingDirectory()
        {
            byte[] stm8l = WriteFile("STM8L.srec");
            byte[] at32uc3a = WriteFile("AT32UC3A.srec");
            Click("buttonConnect");

            Click("buttonUpdateFirmware");
            Click("buttonConnect");

            Assert.AreEqual(stm8l, Stored("RenreVo/firmware/STM8L.srec"));
            Assert.AreEqual(at32uc3a, Stored("RenreVo/firmware/AT32UC3A.srec"));
        }

        [Test]
        public void UpdateFirmwareWithAFileMissingSaysSoAndSendsNothing()
        {
            // Only one of the two firmware files is written, so the check must fail.
            WriteFile("STM8L.srec");
            Click("buttonConnect");
            String message = null;
            Answer(box =>
            {
                // The message box form keeps its text in a private field, read before closing it.
                message = (String)box.GetType().GetField("msgbox_text", Private).GetValue(box);
                box.Close();
            });

            Click("buttonUpdateFirmware");
            Click("buttonConnect");

            Assert.AreEqual("AT32UC3A.srec is not present", message);
            // SetUp removed every directory, so any upload would have recreated RenreVo.
            Assert.IsFalse(Directory.Exists(Path.Combine(Files, "RenreVo")));
        }

        [Test]
        public void InstallAudioFilesSendsTheFolderToThePrintersLanguage()
        {
            AssertFolderSent("buttonAddAudio", "RenreVo/audio/ENGLISH/");
            Assert.AreEqual("Audio downloaded", Control<Button>("buttonAddAudio").Text);
        }

        [Test]
        public void FactoryOffersTheDownloadThenSendsFactorySrecThenFindsIt()
        {
            byte[] factory = WriteFile("factory.srec");
            Button button = Control<Button>("buttonFactory");
            Click("buttonConnect");

            Click("buttonFactory");
            // The first click only offers the download.
            Assert.AreEqual("download factory.srec", button.Text); // firmware 1.10.0 is newer than 1.2.4

            // The second click sends the file, and the Connect after it waits for it to land.
            Click("buttonFactory");
            Click("buttonConnect");
            Assert.AreEqual(factory, Stored("RenreVo/firmware/factory.srec"));

            // The third click looks for the file on the printer, finds it and disables the button.
            Click("buttonFactory");
            Assert.AreEqual("factory.srec is present", button.Text);
            Assert.IsFalse(button.Enabled);
        }

        [Test]
        public void AddDemoJobsSendsTheFolderToDemoJobs()
        {
            AssertFolderSent("buttonJobs", "RenreVo/Demo Jobs/");
        }
    }
}
