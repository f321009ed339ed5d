/*
 * Checks how language files reach enums and dialogs. MPRAppTexts and ApplicationTexts keep the
 * current language in static state, so the static constructor loads English first and each test
 * that loads other texts restores English in a finally block.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Album_FTP_Uploader;
using TelbeLia.Files;
using TelbeLia.Utilities;
using Xunit;

namespace AlbumFTPUploader.Tests
{
    public class LanguageTests
    {
        static LanguageTests()
        {
            TestEnv.UseEnglish();
        }

        [Fact]
        public void EnumsReadTheirLanguageTextsAndFileForms()
        {
            Assert.Equal("Finished", FTPOrderManager.OrderStatus.Finished.ToLangString());
            Assert.Equal("Please select an order.", LocalLanguage.PLEASE_SELECT_ORDER.ToLangString());
            Assert.Equal("Uploading", FTPAgent.LocalLanguage.UPLOADING.ToLangString());
            // A value with no language text reads as an empty string, not as its enum name.
            Assert.Equal(string.Empty, FTPManagerMessageArgs.Recomendation.DIE.ToLangString());

            Assert.Equal(FTPUploadManager.FileStatus.Is_Running, EnumEx.FromFileString(typeof(FTPUploadManager.FileStatus), FTPUploadManager.FileStatus.Is_Running.ToFileString()));
            Assert.ThrowsAny<ArgumentException>(() => EnumEx.FromFileString(typeof(FTPOrderManager.OrderStatus), "Lost"));
            // FromFileString refuses a plain number just as it refuses an unknown name.
            Assert.ThrowsAny<ArgumentException>(() => EnumEx.FromFileString(typeof(FTPOrderManager.OrderStatus), "7"));
        }

        [Fact]
        public void AnotherLanguageFolderPutsItsTextsOnTheOrderDialog()
        {
            string root = TestEnv.TempDir();
            Directory.CreateDirectory(Path.Combine(root, "Test"));
            // RightToLeft=1 is what turns the checkbox right to left below, and 50082 is the id
            // the test expects Finished to read.
            File.WriteAllText(Path.Combine(root, "Test", MPRAppTexts.TextsFileName), "[SETTINGS]\nRightToLeft=1\n[TEXTS]\n50082=Fertig\n");
            File.WriteAllText(Path.Combine(root, "Test", "AlbumFTPUploaderDialogs.txt"),
                "[Album_FTP_Uploader.OrderForm]\n$this=Bestellungen\nAddOrderButton=Bestellung hinzufuegen\nOrderStatus=Zustand\n");
            try
            {
                MPRAppTexts.Init(root, "Test");
                // Init runs before the dialogs file is looked up, since it is what sets
                // ApplicationTexts.LangFolder to the Test folder.
                ApplicationTexts.Global.ReadDialogTexts(ApplicationTexts.GetLangFilePath("AlbumFTPUploaderDialogs.txt"));
                using (OrderForm form = new OrderForm(new FTPOrderManager()))
                {
                    Assert.Equal("Bestellungen", form.Text);
                    Assert.Equal("Bestellung hinzufuegen", form.Controls.Find("AddOrderButton", true)[0].Text);
                    Assert.Equal("Zustand", ((ListView)form.Controls.Find("OrderQueueControlList", true)[0]).Columns[2].Text);
                    // A control missing from the dialogs file keeps the text it already had.
                    Assert.Equal("Remove Order", form.Controls.Find("RemoveOrderButton", true)[0].Text);
                    Assert.Equal(RightToLeft.Yes, form.Controls.Find("ShowFinishedOrdersCheckBox", true)[0].RightToLeft);
                }
                Assert.Equal("Fertig", FTPOrderManager.OrderStatus.Finished.ToLangString());
            }
            finally
            {
                // English is restored even if an assertion fails, so later tests do not see the
                // made-up language.
                TestEnv.UseEnglish();
            }
        }

        // Job 7: the program run with WRITETEXTS writes the four dialogs' texts, then runs on.
        [Fact]
        public void WriteTextsWritesTheDialogsFileThatReadDialogTextsReadsBack()
        {
            string dir = TestEnv.TempDir();
            // GetFiles takes only the top level of the build folder, so the English texts file is
            // copied into Lang on its own.
            foreach (string file in Directory.GetFiles(TestEnv.BinDir))
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            Directory.CreateDirectory(Path.Combine(dir, "Lang", "English"));
            File.Copy(Path.Combine(TestEnv.BinDir, "Lang", "English", MPRAppTexts.TextsFileName), Path.Combine(dir, "Lang", "English", MPRAppTexts.TextsFileName));
            string written = Path.Combine(dir, "Lang", "English", "AlbumFTPUploaderDialogs.txt");

            ProcessStartInfo start = new ProcessStartInfo("mono", "AlbumFTPUploader.exe WRITETEXTS");
            start.WorkingDirectory = dir;
            start.UseShellExecute = false;
            using (Process program = Process.Start(start))
            {
                try
                {
                    // The file counts as ready only once the EndFTPPayDlg section appears in it,
                    // not as soon as it exists.
                    TestEnv.WaitFor(() => File.Exists(written) && File.ReadAllText(written).Contains("EndFTPPayDlg"), 60, "the dialogs file");
                    // WRITETEXTS must leave the program running after writing, so it is still
                    // alive here and is killed in the finally block.
                    Assert.False(program.HasExited);
                }
                finally
                {
                    program.Kill();
                }
            }

            CfgFileParser texts = new CfgFileParser();
            Assert.True(texts.OpenFile(written, FileMode.Open));
            // Each dialog is a section named by its full type name, holding "$this" for the title
            // and field names for the rest.
            Assert.Equal("Album FTPUploader v0.4.5", texts.GetData("Album_FTP_Uploader.AlbumFTPUploader", "$this"));
            Assert.Equal("Details Window", texts.GetData("Album_FTP_Uploader.AlbumFTPUploader", "ShowDetailsCommand"));
            Assert.Equal("Order Status :", texts.GetData("Album_FTP_Uploader.NotifyIconInfoForm", "OrderStatusTextLabel"));
            Assert.Equal("Show finished orders", texts.GetData("Album_FTP_Uploader.OrderForm", "ShowFinishedOrdersCheckBox"));
            // Editing and saving the written file checks that ReadDialogTexts takes back what
            // WRITETEXTS produced, since a new EndFTPPayDlg then shows the edited button text.
            texts.SetData("Album_FTP_Uploader.EndFTPPayDlg", "PayButton", "Jetzt bezahlen");
            texts.SaveData();
            try
            {
                ApplicationTexts.Global.ReadDialogTexts(written);
                using (EndFTPPayDlg pay = new EndFTPPayDlg("http://lab.test/pay?order=", "T8"))
                    Assert.Equal("Jetzt bezahlen", pay.Controls["PayButton"].Text);
            }
            finally
            {
                TestEnv.UseEnglish();
            }
        }
    }
}
