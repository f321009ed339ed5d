/*
 * Drives the tray info window and the order dialog directly through their handlers and buttons,
 * with the English texts loaded once by the static constructor. The first test pushes event
 * messages through a GUIUpdate into the tray window. The second queues two orders on a configured
 * FTPOrderManager and checks that the dialog's select and remove buttons act only on the selected
 * row.
 */
using System.Windows.Forms;
using Album_FTP_Uploader;
using TelbeLia.Utilities;
using Xunit;

namespace AlbumFTPUploader.Tests
{
    public class FormTests
    {
        static FormTests()
        {
            TestEnv.UseEnglish();
        }

        // The managers send StartUpload; the tray window reads it as UploadStarting.
        [Fact]
        public void TrayInfoWindowShowsTheStartedOrder()
        {
            using (NotifyIconInfoForm info = new NotifyIconInfoForm(true))
            {
                GUIUpdate sender = new GUIUpdate();
                // GUIUpdate calls its handlers synchronously, so each label can be checked
                // straight after its send.
                sender.NewMessage += info.UpdateGUI;
                sender.SendEventMessage(FTPManagerMessageArgs.EventType.StartUpload, "T9");
                Assert.Equal("Started Order", info.Controls.Find("OrderStatusLabel", true)[0].Text);
                Assert.Equal("T9", info.Controls.Find("OrderIDLabel", true)[0].Text);

                sender.SendEventMessage(FTPManagerMessageArgs.EventType.NotifyInternetConnectionLost, string.Empty);
                Assert.Equal("Connection lost", info.Controls.Find("OrderStatusLabel", true)[0].Text);
                // Regaining the connection restores the started-order status rather than showing a
                // separate connected text.
                sender.SendEventMessage(FTPManagerMessageArgs.EventType.NotifyInternetConnectionFound, string.Empty);
                Assert.Equal("Started Order", info.Controls.Find("OrderStatusLabel", true)[0].Text);
            }
        }

        // Job 4 with every question answered by the hidden message box (neither Yes nor No).
        [Fact]
        public void OrderDialogSelectsAndRemovesOnlyTheChosenRow()
        {
            string dir = TestEnv.TempDir();
            FTPOrderManager manager = new FTPOrderManager();
            // The test stops here if SetConfig rejects the config built on a fresh temporary
            // folder.
            Assert.True(manager.SetConfig(TestEnv.Config(dir, 2121)));
            manager.AddOrderToQueue("T10", TestEnv.MakeOrder(dir, "T10"));
            manager.AddOrderToQueue("T11", TestEnv.MakeOrder(dir, "T11"));
            using (OrderForm form = new OrderForm(manager))
            {
                form.Show();
                ListView rows = (ListView)form.Controls.Find("OrderQueueControlList", true)[0];
                Button select = (Button)form.Controls.Find("SelectOrderButton", true)[0];
                Button remove = (Button)form.Controls.Find("RemoveOrderButton", true)[0];
                Assert.Equal(2, rows.Items.Count);

                // With no row selected, neither button changes an order or sets NeedsToUpdateGUI.
                remove.PerformClick();
                select.PerformClick();
                Assert.Equal(new[] { FTPOrderManager.OrderStatus.Not_Started, FTPOrderManager.OrderStatus.Not_Started }, manager.GetOrderStatusList());
                Assert.False(form.NeedsToUpdateGUI);

                rows.Items[0].Selected = true;
                remove.PerformClick();
                Assert.Equal(new[] { FTPOrderManager.OrderStatus.Canceled, FTPOrderManager.OrderStatus.Not_Started }, manager.GetOrderStatusList());
                Assert.Equal("Canceled", rows.Items[0].SubItems[2].Text);
                ((CheckBox)form.Controls.Find("ShowFinishedOrdersCheckBox", true)[0]).Checked = false;
                Assert.Equal("T11", ((ListViewItem)Assert.Single(rows.Items)).Text);

                rows.Items[0].Selected = true;
                select.PerformClick();
                // Selecting makes T11 the current order and sets NeedsToUpdateGUI, but starts no
                // upload.
                Assert.True(form.NeedsToUpdateGUI);
                Assert.Equal("T11", manager.CurrentOrderId);
                Assert.False(manager.IsCurrentlyUploading);
            }
            // The manager is stopped only after the form using it has been disposed.
            manager.StopWorking();
        }
    }
}
