/*
 * Drives the tester's windows through FormDriver.Run and checks what a user sees after each
 * action. The tests cover icons and titles when forms open, the row chosen in the selection list,
 * and error dialogs from failed scheme and tenant requests. They also cover generated content, the
 * retention-date buttons, which content controls are enabled, and how the size box is validated.
 * Each test opens its own forms inside the callback and disposes them with using declarations, so
 * no form is shared between tests. Controls are found by their designer names with FormDriver.Get
 * and private handlers are called by name with FormDriver.Call, so renaming a control or handler
 * breaks these tests.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Xunit;

namespace HybridStoreTester.Tests
{
    public class FormTests
    {
        [Fact]
        public void FormsOpenWithTheIconOfTheirResources()
        {
            // The main form comes from the driver, while the selection list and cancel dialog are
            // built directly; each is asserted only after it is shown.
            FormDriver.Run(driver =>
            {
                using var main = driver.OpenMainForm();
                Assert.True(main.Visible);
                Assert.StartsWith("HybridStore Tester - ", main.Text);
                Assert.NotNull(main.Icon);

                using var select = new SelectListForm();
                select.Show();
                Assert.NotNull(select.Icon);

                // The cancel dialog is given the main form as owner and shown with it. SafeSetInfo
                // takes a composite format and its arguments, and here the test only requires that
                // the call on a shown dialog returns.
                using var cancel = new CancelDialog(main);
                cancel.Show(main);
                cancel.SafeSetInfo("{0} of {1}", 1, 2);
                Assert.NotNull(cancel.Icon);
            });
        }

        [Fact]
        public void SelectListOkTakesTheTagAndTextOfTheSelectedRow()
        {
            FormDriver.Run(driver =>
            {
                // TextColumnIndex 1 points ClickedText at the first sub-item, so this row must
                // report "Archive" after OK, not its row text "3".
                using var select = new SelectListForm { TextColumnIndex = 1 };
                // AddItem sets the row text "3" and the tag 3; the sub-item "Archive" added here
                // is column index 1.
                select.AddItem("3", 3).SubItems.Add("Archive");
                select.Show();
                select.List.Items[0].Selected = true;
                // Selecting the row in code and then PerformClick on the OK button stands in for
                // the user's choice. ClickedTag is an object, so it is cast to int before the
                // tuple is compared.
                FormDriver.Get<Button>(select, "btnOK").PerformClick();

                Assert.Equal((3, "Archive"), ((int)select.ClickedTag, select.ClickedText));
            });
        }

        [Fact]
        public void SelectListFillsTheRowsOfATypeWithProperties()
        {
            FormDriver.Run(driver =>
            {
                using var select = new SelectListForm();
                // Fill gets one HsSchemeInfo, and the expected row shows Name as the row text and
                // SchemeId, as the text "3", in the second column.
                select.Fill(new[] { new OBTARIX.HsSchemeInfo { Name = "Archive", SchemeId = 3 } });

                var row = select.List.Items[0];
                Assert.Equal(("Archive", "3"), (row.Text, row.SubItems[1].Text));
            });
        }

        [Theory]
        [InlineData("net.tcp://127.0.0.1:{0}/HybridStore", false)]
        [InlineData("https://127.0.0.1:{0}/HybridStore", true)]
        public void ListSchemesShowsAFailedConnectionAsError(string url, bool useGrpc)
        {
            FormDriver.Run(driver =>
            {
                using var form = driver.OpenMainForm();
                // The port comes from FakeService.FreePort and no service is started in this test,
                // so the request cannot succeed. The two rows cover the net.tcp address with
                // chk_UseGrpc off and the https address with it on, and both must end in the same
                // ERROR dialog.
                FormDriver.Get<TextBox>(form, "txt_Url").Text = string.Format(url, FakeService.FreePort());
                // A new tenant GUID in N format, 32 hex digits with no dashes, is used on each
                // run.
                FormDriver.Get<TextBox>(form, "txt_Tenant").Text = Guid.NewGuid().ToString("N");
                FormDriver.Get<CheckBox>(form, "chk_UseGrpc").Checked = useGrpc;

                // ClickAndWaitForDialog performs the click and hands back the dialog it raises,
                // whose Caption and Text are asserted.
                var dialog = driver.ClickAndWaitForDialog(form, FormDriver.Get<Button>(form, "btn_ListSchemes").PerformClick);

                Assert.Equal("ERROR", dialog.Caption);
                Assert.Contains("Error reading the schemes from HybridStore!", dialog.Text);
            });
        }

        [Fact]
        public void GrpcNeedsAnHttpsUrl()
        {
            FormDriver.Run(driver =>
            {
                using var form = driver.OpenMainForm();
                // A plain http URL is given with gRPC checked, so the form must stop with the
                // https message and also clear the checkbox.
                FormDriver.Get<TextBox>(form, "txt_Url").Text = "http://127.0.0.1:1/HybridStore";
                FormDriver.Get<TextBox>(form, "txt_Tenant").Text = Guid.NewGuid().ToString("N");
                var grpc = FormDriver.Get<CheckBox>(form, "chk_UseGrpc");
                grpc.Checked = true;

                var dialog = driver.ClickAndWaitForDialog(form, FormDriver.Get<Button>(form, "btn_ListSchemes").PerformClick);

                Assert.StartsWith("The gRPC connection is only supported for https!", dialog.Text);
                Assert.False(grpc.Checked);
            });
        }

        [Fact]
        public void ListTenantsWithoutConfigShowsAFailedAdminConnection()
        {
            FormDriver.Run(driver =>
            {
                using var form = driver.OpenMainForm();
                // Only the URL is set and no config file has been loaded, so listing tenants goes
                // to a free port and ends in the tenants error.
                FormDriver.Get<TextBox>(form, "txt_Url").Text = $"net.tcp://127.0.0.1:{FakeService.FreePort()}/HybridStore";

                var dialog = driver.ClickAndWaitForDialog(form, FormDriver.Get<Button>(form, "btnShowTenant").PerformClick);

                Assert.Equal("ERROR", dialog.Caption);
                Assert.Contains("Error reading the tenants from HybridStore!", dialog.Text);
            });
        }

        [Fact]
        public void GenerateWritesATimestampAndTheProcessIntoTheContent()
        {
            FormDriver.Run(driver =>
            {
                using var form = driver.OpenMainForm();
                // With typed content selected, btnMakeUnique fills the content box with text that
                // starts with today's date as yyyy.MM.dd and holds "; PID=", this process's id and
                // "; Ticks=".
                FormDriver.Get<RadioButton>(form, "rad_ContentByUser").Checked = true;
                FormDriver.Get<Button>(form, "btnMakeUnique").PerformClick();

                var text = FormDriver.Get<TextBox>(form, "txt_FileContent").Text;
                Assert.StartsWith(DateTime.Now.ToString("yyyy.MM.dd"), text);
                Assert.Contains("; PID=" + System.Diagnostics.Process.GetCurrentProcess().Id + "; Ticks=", text);
            });
        }

        [Fact]
        public void RetentionButtonsMoveTheDateAndSetIt()
        {
            FormDriver.Run(driver =>
            {
                using var form = driver.OpenMainForm();
                var picker = FormDriver.Get<DateTimePicker>(form, "date_Retention");

                // Each button is pressed with the picker in a known state. It is unchecked before
                // AddMonth and Now, so both buttons must check it as well as set the date.
                picker.Checked = false;
                FormDriver.Get<Button>(form, "btn_RetAddMonth").PerformClick();
                Assert.True(picker.Checked);
                Assert.Equal(DateTime.Now.AddMonths(1).Date, picker.Value.Date);

                // The year step from 31 Jan 2030 must give 31 Jan 2031; only .Date is compared, so
                // any time of day the picker keeps is ignored.
                picker.Value = new DateTime(2030, 1, 31);
                FormDriver.Get<Button>(form, "btn_RetAddYear").PerformClick();
                Assert.Equal(new DateTime(2031, 1, 31), picker.Value.Date);

                picker.Checked = false;
                FormDriver.Get<Button>(form, "btn_RetNow").PerformClick();
                Assert.True(picker.Checked);
                Assert.Equal(DateTime.Now.Date, picker.Value.Date);
            });
        }

        [Fact]
        public void ContentSourceEnablesItsControls()
        {
            FormDriver.Run(driver =>
            {
                using var form = driver.OpenMainForm();
                // The two radio buttons switch between a content file and typed content. Each must
                // enable its own inputs and disable the other's, and txt_Size belongs to typed
                // content.
                FormDriver.Get<RadioButton>(form, "rad_ContentByFile").Checked = true;
                Assert.True(FormDriver.Get<Button>(form, "btn_ContentFile").Enabled);
                Assert.False(FormDriver.Get<TextBox>(form, "txt_Size").Enabled);
                Assert.False(FormDriver.Get<TextBox>(form, "txt_FileContent").Enabled);

                FormDriver.Get<RadioButton>(form, "rad_ContentByUser").Checked = true;
                Assert.True(FormDriver.Get<TextBox>(form, "txt_FileContent").Enabled);
                Assert.True(FormDriver.Get<TextBox>(form, "txt_Size").Enabled);
                Assert.False(FormDriver.Get<TextBox>(form, "txt_ContentFile").Enabled);
            });
        }

        [Theory]
        [InlineData("10 MB", false)]
        [InlineData("512", false)]
        [InlineData("10 XB", true)]
        [InlineData("-5", true)]
        public void SizeMustBeANumberWithAUnit(string size, bool refused)
        {
            FormDriver.Run(driver =>
            {
                using var form = driver.OpenMainForm();
                FormDriver.Get<TextBox>(form, "txt_Size").Text = size;
                // The Validating handler is called directly with the form as sender and a fresh
                // CancelEventArgs, and e.Cancel set to true means the text was refused. "512"
                // without a unit and "10 MB" are accepted, while the unknown unit "XB" and the
                // negative "-5" are refused.
                var e = new CancelEventArgs();
                FormDriver.Call(form, "txt_Size_Validating", form, e);
                Assert.Equal(refused, e.Cancel);
            });
        }
    }
}
