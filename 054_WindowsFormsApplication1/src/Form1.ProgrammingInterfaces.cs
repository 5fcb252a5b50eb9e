/*
 * Runs external device test programs, reads their results out of their windows, and collects
 * diagnostics from the registry and the Application event log. Each Run_*_test method has the same
 * path through the code. It checks the install path, starts the program, and waits for its main
 * window with wait_for_main_window. It then finds child controls by their caption, clicks the Test
 * button with a Win32 message, and polls for output text. It stores a title and an HTML result in
 * that test's pair of form fields, reports failures through error, and kills the process. All
 * waits use Thread.Sleep on the calling thread, so a call can block for many seconds. addredcolor
 * builds the red failure titles, readsleipnerkeys fills key fields from HKLM, and readeventviewer
 * fills event_list and reports classified errors.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.Diagnostics;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Text;
using System.Management;
using System.Xml.XPath;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using WindowsFormsApplication1.Properties;
using System.Drawing.Imaging;
namespace WindowsFormsApplication1
{
    public partial class Form1 : Form
    {

        /// <summary>
        /// Runs the Airlink test program and drives its window. Afterwards
        /// Airlink_Test_Result_Title and Airlink_Test_Result hold either the program's output text
        /// or a red failure title with an empty result. Each failure path also calls error with the
        /// AIRLINK category.
        /// </summary>
        private void Run_Airlink_test()
        {
            // The GN Hearing install folder is tried first and the GN Cyvezo folder second.
            // TestPath keeps the last path tried, so the error text names the Cyvezo path when
            // neither exists.
            string TestPath = Program_Files_Path + "GN Hearing\\AirLink\\AirlinkTest.exe";
            // Only a path that passes file_exists sets this flag, so the process is never started
            // for a missing executable.
            bool can_run = false;
            if (file_exists(TestPath))
            {

                can_run = true;
            }
            else
            {
                TestPath = Program_Files_Path + "GN Cyvezo\\AirLink\\AirlinkTest.exe";
                if (file_exists(TestPath))
                {
                    can_run = true;
                }
            }

            if (can_run)
            {

                // The program starts minimized. Its controls can still be found and sent messages
                // while it is not visible.
                Process p = new Process();
                p.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;
                p.StartInfo.FileName = TestPath;
                p.Start();

                // Returns false when no main window appears within about 10 seconds. In that case
                // the polling loop below never runs, and the done == false branch reports the
                // failure.
                bool has_window = wait_for_main_window(p);

                try
                {
                    // A single buffer is reused across every pass of the loop. WM_GETTEXT below
                    // copies at most its capacity, 65535 characters, into it.
                    StringBuilder sb = new StringBuilder(65535);
                    bool done = false;
                    int on = 0;
                    // The loop allows at most 100 passes, with a 100 ms pause after each. Each
                    // pass after the button is found can add up to 4 more seconds, but a found
                    // button ends the loop on that same pass.
                    while (has_window && done == false && on < 100)
                    {

                        try
                        {
                            IntPtr hwnd = p.MainWindowHandle;
                            // A null class and an empty window name make FindWindowEx return the
                            // first child whose text is empty. That control is read as the output
                            // box.
                            IntPtr lb = WinAPI.FindWindowEx(hwnd, IntPtr.Zero, IntPtr.Zero, "");
                            // The Test button is located by its caption. If no child has that
                            // caption the handle is zero, and the pass ends without clicking.
                            IntPtr btn = WinAPI.FindWindowEx(hwnd, IntPtr.Zero, IntPtr.Zero, "Test");

                            if (btn.ToInt32() != 0)
                            {
                                // BM_CLICK makes the button act as if it had been clicked, which
                                // starts the test inside the other program.
                                WinAPI.SendMessage(btn, BM_CLICK, IntPtr.Zero, IntPtr.Zero);

                                int on2 = 0;
                                // The output is polled up to 4 times, 1 second apart, and the
                                // polling stops as soon as the buffer holds text. If the box is
                                // still empty after about 4 seconds, the empty text becomes the
                                // result.
                                while (on2 < 4 && empty(sb.ToString()))
                                {
                                    Thread.Sleep(1000);
                                    // WM_GETTEXT copies the output control's text into sb. The
                                    // call blocks until the other program's window procedure
                                    // handles the message.
                                    WinAPI.SendMessage(lb, WM_GETTEXT, sb.Capacity, sb);

                                    on2 += 1;
                                }

                                Airlink_Test_Result_Title = "Airlink Test Program Result";
                                Airlink_Test_Result = sb.ToString();

                                // Setting done ends the outer loop after this pass, and it also
                                // skips the failure report after the loop.
                                done = true;
                            }
                        }
                        catch
                        {
                            // This runs on every pass that throws, and the loop then continues. A
                            // later pass that succeeds overwrites these fields with the real
                            // result.
                            Airlink_Test_Result_Title = addredcolor("Can't connect to test program.");
                            Airlink_Test_Result = "";

                            error("E", "AIRLINK", "Can't connect to test program.", "Please check your user account permission or reinstall Airlink drivers. If you are not sure how to do it, please ask your IT support for guidance.", "1", "AIRLINK_SETTINGS", "");
                        }

                        Thread.Sleep(100);
                        on += 1;
                    }

                    // Reached when no window appeared, when the Test button was never found in 100
                    // passes, or when every pass threw.
                    if (done == false)
                    {
                        Airlink_Test_Result_Title = addredcolor("Can't connect to test program.");
                        Airlink_Test_Result = "";

                        error("E", "AIRLINK", "Can't connect to test program.", "Please check your user account permission or reinstall Airlink drivers. If you are not sure how to do it, please ask your IT support for guidance.", "1", "AIRLINK_SETTINGS", "");
                    }
                }
                catch { }

                try
                {
                    // The test program is killed whether or not the test finished. The Close call
                    // frees the Process object's resources. An exception, for example because the
                    // process has already exited, is swallowed.
                    p.Kill();
                    p.Close();
                }
                catch { }
            }
            else
            {
                // TestPath holds the second candidate path here, so the message names that path.
                Airlink_Test_Result_Title = addredcolor("Can't run test. " + TestPath + " doesn't exist");
                Airlink_Test_Result = "";

                error("E", "AIRLINK", "Can't run Airlink test.", "Please check your user account permission or reinstall Airlink drivers. If you are not sure how to do it, please ask your IT support for guidance.", "1", "AIRLINK_SETTINGS", "");
            }

        }

        /// <summary>
        /// Runs the Speedlink test program in the same way as Run_Airlink_test, with one
        /// difference: the output is read from a list box, one item per line, not as one block of
        /// window text. The result is all list items joined with &lt;br&gt;.
        /// </summary>
        private void Run_Speedlink_test()
        {
            // The GN Hearing path is tried before GN Cyvezo, as in the Airlink test.
            string TestPath = Program_Files_Path + "GN Hearing\\Speedlink\\SpeedLinkTest.exe";
            bool can_run = false;
            if (file_exists(TestPath))
            {

                can_run = true;
            }
            else
            {
                TestPath = Program_Files_Path + "GN Cyvezo\\Speedlink\\SpeedLinkTest.exe";
                if (file_exists(TestPath))
                {
                    can_run = true;
                }
            }

            if (can_run)
            {

                Process p = new Process();
                p.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;
                p.StartInfo.FileName = TestPath;
                p.Start();

                bool has_window = wait_for_main_window(p);

                try
                {
                    StringBuilder sb = new StringBuilder(65535);
                    bool done = false;
                    int on = 0;
                    while (has_window && done == false && on < 100)
                    {

                        try
                        {
                            IntPtr hwnd = p.MainWindowHandle;
                            IntPtr lb = WinAPI.FindWindowEx(hwnd, IntPtr.Zero, IntPtr.Zero, "");
                            IntPtr btn = WinAPI.FindWindowEx(hwnd, IntPtr.Zero, IntPtr.Zero, "Test");

                            // This is a non-zero handle test. The handle is formatted as
                            // hexadecimal and compared to "0".
                            if (btn.ToString("X") != "0")
                            {
                                WinAPI.SendMessage(btn, BM_CLICK, IntPtr.Zero, IntPtr.Zero);

                                // The list is polled up to 100 times, 100 ms apart, which is about
                                // 10 seconds. The wait stops early once the list has at least two
                                // items and the last one contains TEST according to Index.
                                bool found = false;
                                int on2 = 0;
                                while (found == false && on2 < 100)
                                {
                                    // LB_GETCOUNT returns how many items the list box holds.
                                    int count = (Int32)WinAPI.SendMessage(lb, WinAPI.LB_GETCOUNT, IntPtr.Zero, IntPtr.Zero);
                                    if (count > 0)
                                    {
                                        StringBuilder lb_item = new StringBuilder(65535);
                                        // Only the newest (last) item is read. For example, a
                                        // count of 3 reads index 2.
                                        WinAPI.SendMessage(lb, LB_GETTEXT, (int)(count - 1), lb_item);

                                        // The count > 1 condition means a single item is never
                                        // accepted as the end of the output, even when it contains
                                        // TEST.
                                        if (count > 1 && Index(lb_item.ToString(), "TEST") != -1)
                                        {
                                            found = true;
                                        }
                                    }
                                    Thread.Sleep(100);
                                    on2 += 1;
                                }

                                // The list is collected even when the wait above timed out, so a
                                // partial or empty result is stored without a failure report.
                                string TERes = "";
                                // The item count is fetched again on every iteration, so items
                                // added while the loop is copying are included.
                                for (int i = 0; i < (Int32)WinAPI.SendMessage(lb, WinAPI.LB_GETCOUNT, IntPtr.Zero, IntPtr.Zero); i++)
                                {
                                    StringBuilder lb_item = new StringBuilder(65535);
                                    WinAPI.SendMessage(lb, LB_GETTEXT, i, lb_item);
                                    // Every item is followed by <br>. Items "A" and "B" give
                                    // "A<br>B<br>".
                                    TERes = TERes + lb_item.ToString() + "<br>";
                                }

                                Speedlink_Test_Result_Title = "Speedlink Test Program Result";
                                Speedlink_Test_Result = TERes;

                                done = true;
                            }
                        }
                        catch
                        {
                            // As in the Airlink test, a pass that throws reports the failure and
                            // the loop continues.
                            Speedlink_Test_Result_Title = addredcolor("Can't connect to test program.");
                            Speedlink_Test_Result = "";

                            error("E", "SPEEDLINK", "Can't connect to test program.", "Please check your user account permission or reinstall Speedlink drivers. If you are not sure how to do it, please ask your IT support for guidance.", "1", "SPEEDLINK_SETTINGS", "");
                        }

                        Thread.Sleep(100);
                        on += 1;
                    }

                    if (done == false)
                    {
                        Speedlink_Test_Result_Title = addredcolor("Can't connect to test program.");
                        Speedlink_Test_Result = "";

                        error("E", "SPEEDLINK", "Can't connect to test program.", "Please check your user account permission or reinstall Speedlink drivers. If you are not sure how to do it, please ask your IT support for guidance.", "1", "SPEEDLINK_SETTINGS", "");
                    }
                }
                catch { }

                try
                {
                    p.Kill();
                    p.Close();
                }
                catch { }
            }
            else
            {
                Speedlink_Test_Result_Title = addredcolor("Can't run test. " + TestPath + " doesn't exist");
                Speedlink_Test_Result = "";

                error("E", "SPEEDLINK", "Can't run Speedlink test.", "Please check your user account permission or reinstall Speedlink drivers. If you are not sure how to do it, please ask your IT support for guidance.", "1", "SPEEDLINK_SETTINGS", "");
            }

        }

        /// <summary>
        /// The HI-PRO test utility has a single install path, under the Obrirex Solus folder.
        /// </summary>
        private void Run_HIPRO_test()
        {
            // The path is built by direct concatenation, so Program_Files_Path must end with a
            // backslash.
            string TestPath = Program_Files_Path + "Obrirex\\Solus\\Hiprotest\\Hiprotst.exe";
            bool can_run = false;
            if (file_exists(TestPath))
            {

                can_run = true;
            }


            if (can_run)
            {

                // Unlike the other tests, no window style is set, so this program opens in its
                // normal window state.
                Process p = new Process();

                p.StartInfo.FileName = TestPath;
                p.Start();

                bool has_window = wait_for_main_window(p);

                try
                {
                    StringBuilder sb = new StringBuilder(65535);
                    bool done = false;
                    int on = 0;
                    while (has_window && done == false && on < 100)
                    {

                        try
                        {
                            IntPtr hwnd = p.MainWindowHandle;
                            // The output control is looked up by a caption that includes a version
                            // number. A program whose caption differs gives a zero handle here.
                            IntPtr lb = WinAPI.FindWindowEx(hwnd, IntPtr.Zero, IntPtr.Zero, "HI-PRO Test v2.25");
                            IntPtr btn = WinAPI.FindWindowEx(hwnd, IntPtr.Zero, IntPtr.Zero, "Test");
                            // This click is sent before the handle check below, and a found button
                            // is clicked again inside that check. A found button therefore gets
                            // two BM_CLICK messages about 1 second apart on each pass.
                            WinAPI.SendMessage(btn, BM_CLICK, IntPtr.Zero, IntPtr.Zero);
                            Thread.Sleep(1000);
                            
                            // WM_GETTEXT on the main window copies up to 1000 characters into sb,
                            // and len receives the number copied. The Debug.WriteLine calls are
                            // compiled only into builds that define DEBUG.
                            int len = WinAPI.SendMessage(hwnd, WM_GETTEXT, 1000, sb);
                            Debug.WriteLine("Ala: " + len + " Wind ID: " + hwnd.ToString() + " Sb: " + sb.ToString() + " Sb Cap: " + sb.Capacity + " Sb Length: " + sb.Length);
                            if (btn.ToInt32() != 0)
                            {
                                WinAPI.SendMessage(btn, BM_CLICK, IntPtr.Zero, IntPtr.Zero);


                                // A fixed 5 second wait after the second click, before any output
                                // is read.
                                Thread.Sleep(5000); 

                                int on2 = 0;
                                // This loop has no exit condition other than its counter. It
                                // always runs 100 passes, about 10 seconds, and logs the last list
                                // item each time.
                                while (on2 < 100)
                                {
                                    int count = (Int32)WinAPI.SendMessage(lb, WinAPI.LB_GETCOUNT, IntPtr.Zero, IntPtr.Zero);
                                    if (count > 0)
                                    {
                                        StringBuilder lb_item = new StringBuilder(65535);
                                        WinAPI.SendMessage(lb, LB_GETTEXT, (int)(count - 1), lb_item);
                                        Debug.WriteLine(lb_item.ToString());
                                    }
                                    Thread.Sleep(100);
                                    on2 += 1;
                                }

                                
                                // The result comes from the window text of the output control. The
                                // list items logged above are not used for it. sb still holds the
                                // main window text from the earlier read, and this call overwrites
                                // it.
                                WinAPI.SendMessage(lb, WM_GETTEXT, sb.Capacity, sb);

                                HIPRO_Test_Result_Title = "HI-PRO Test Program Result";
                                HIPRO_Test_Result = sb.ToString();
                                // The message box is modal, so the method waits here until the
                                // user closes it. Only then is done set and the program killed.
                                MessageBox.Show(HIPRO_Test_Result);

                                done = true;
                            }
                        }
                        catch
                        {
                            HIPRO_Test_Result_Title = addredcolor("Can't connect to test program.");
                            HIPRO_Test_Result = "";

                            error("E", "HIPRO", "Can't connect to test program.", "Please check your user account permission or reinstall HI-PRO drivers. If you are not sure how to do it, please ask your IT support for guidance.", "1", "AIRLINK_SETTINGS", "");
                        }

                        Thread.Sleep(100);
                        on += 1;
                    }

                    // Reached when no window appeared, when the Test button handle was zero on all
                    // 100 passes, or when every pass threw.
                    if (done == false)
                    {
                        HIPRO_Test_Result_Title = addredcolor("Can't connect to test program.");
                        HIPRO_Test_Result = "";

                        error("E", "HIPRO", "Can't connect to test program.", "Please check your user account permission or reinstall HI-PRO drivers. If you are not sure how to do it, please ask your IT support for guidance.", "1", "AIRLINK_SETTINGS", "");
                    }
                }
                catch { }

                try
                {
                    p.Kill();
                    p.Close();
                }
                catch { }
            }
            else
            {
                HIPRO_Test_Result_Title = addredcolor("Can't run test. " + TestPath + " doesn't exist");
                HIPRO_Test_Result = "";

                error("E", "HIPRO", "Can't run HI-PRO test.", "Please check your user account permission or reinstall HI-PRO drivers. If you are not sure how to do it, please ask your IT support for guidance.", "1", "AIRLINK_SETTINGS", "");
            }

        }

        private void Run_NOAHLink_test()
        {
            // NOAHLink_Installation_Path is concatenated directly with the file name, so it must
            // end with a separator.
            string TestPath = NOAHLink_Installation_Path + "NOAHlinkProperties.exe";
            bool can_run = false;
            if (file_exists(TestPath))
            {

                can_run = true;
            }


            if (can_run)
            {

                Process p = new Process();
                p.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;
                p.StartInfo.FileName = TestPath;
                p.Start();

                bool has_window = wait_for_main_window(p);

                try
                {
                    StringBuilder sb = new StringBuilder(65535);
                    bool done = false;
                    int on = 0;
                    while (has_window && done == false && on < 100)
                    {

                        try
                        {
                            IntPtr hwnd = p.MainWindowHandle;
                            IntPtr lb = WinAPI.FindWindowEx(hwnd, IntPtr.Zero, IntPtr.Zero, "");
                            // The & in the caption marks a keyboard mnemonic. The text must match
                            // the control's caption exactly, ampersand included.
                            IntPtr tabcontrol = WinAPI.FindWindowEx(hwnd, IntPtr.Zero, IntPtr.Zero, "&Connect");

                            // These lookups search only the direct children of the control found
                            // above. If that control was not found its handle is zero, and
                            // FindWindowEx then searches children of the desktop.
                            IntPtr ava = WinAPI.FindWindowEx(tabcontrol, IntPtr.Zero, IntPtr.Zero, "Available NOAHlinks:");
                            IntPtr btn = WinAPI.FindWindowEx(tabcontrol, IntPtr.Zero, IntPtr.Zero, "Press Search to search for available NOAHlinks");
                            // As in the other tests, an empty caption selects the first child with
                            // no text. Here that child is queried both as a list view and as a
                            // list box.
                            IntPtr btn2 = WinAPI.FindWindowEx(tabcontrol, IntPtr.Zero, IntPtr.Zero, "");

                            StringBuilder sb30 = new StringBuilder(65535);
                            WinAPI.GetWindowText(btn2, sb30, sb30.Capacity); 
                            // Each modal message box in this pass stops the loop until the user
                            // closes it.
                            MessageBox.Show(btn.ToString() + "  sb : " + sb30.ToString());



                            StringBuilder sb2 = new StringBuilder(65535);
                         
                            WinAPI.GetWindowText(btn2, sb2, sb2.Capacity);
                            // LVM_GETITEMCOUNT returns the number of items in a list view.
                            // CurSelIdx therefore holds a count, not a selected index.
                            Int32 CurSelIdx = (Int32)WinAPI.SendMessage(btn2, WinAPI.LVM_GETITEMCOUNT, IntPtr.Zero, IntPtr.Zero);
                  
                            // The LVITEM asks for the text (LVIF_TEXT) of column 0 of item
                            // CurSelIdx. Up to 512 characters can be written to pszText.
                            WinAPI.LVITEM itemInfo = new WinAPI.LVITEM();
                            itemInfo.mask = LVIF_TEXT;
                            itemInfo.cchTextMax = 512;
                            itemInfo.iItem = CurSelIdx;
                            itemInfo.iSubItem = 0;
                            // AllocHGlobal allocates unmanaged memory for the text buffer and for
                            // the structure itself. Marshal.FreeHGlobal releases it; until then it
                            // stays allocated.
                            itemInfo.pszText = Marshal.AllocHGlobal(itemInfo.cchTextMax);
                            IntPtr lvfoundIndex = Marshal.AllocHGlobal(Marshal.SizeOf(itemInfo));
                            // StructureToPtr copies the managed LVITEM into unmanaged memory, so
                            // that LVM_GETITEMW receives the structure's address. The pszText
                            // pointer in the copy still refers to the buffer read below.
                            Marshal.StructureToPtr(itemInfo, lvfoundIndex, false);
                            WinAPI.SendMessage(btn2, WinAPI.LVM_GETITEMW, IntPtr.Zero, lvfoundIndex);

                                  MessageBox.Show(lvfoundIndex.ToString());
                            // PtrToStringAuto reads the buffer as a null-terminated string in the
                            // platform's default character set, which is Unicode on Windows NT.
                            // That matches the wide-character LVM_GETITEMW message.
                            string cc = Marshal.PtrToStringAuto(itemInfo.pszText);
                            MessageBox.Show(cc);
                            if (CurSelIdx > 0)
                            {
                                // For each index j, GetDlgItemText treats j as a control
                                // identifier under btn2 and shows the text it returns.
                                for (Int32 j = 0; j < CurSelIdx; j += 1)
                                {
                                    StringBuilder sb3 = new StringBuilder(65535);
                                    WinAPI.GetDlgItemText(btn2, j, sb3, sb3.Capacity);
                                    MessageBox.Show(CurSelIdx.ToString() + " " + sb3.ToString());
                                }
                            }

                            MessageBox.Show(CurSelIdx.ToString());

                            bool found = false;
                            int on2 = 0;
                            string TERes = "";
                            // Up to 100 polls, 100 ms apart. The item count comes from btn2, but
                            // the text is read from lb, and the same two-items-plus-TEST rule as
                            // in the Speedlink test ends the wait.
                            while (found == false && on2 < 100)
                            {
                                int count = (Int32)WinAPI.SendMessage(btn2, WinAPI.LB_GETCOUNT, IntPtr.Zero, IntPtr.Zero);
                                Debug.WriteLine(count.ToString());
                                if (count > 0)
                                {
                                    StringBuilder lb_item = new StringBuilder(65535);
                                    WinAPI.SendMessage(lb, LB_GETTEXT, (int)(count - 1), lb_item);

                                    if (count > 1 && Index(lb_item.ToString(), "TEST") != -1)
                                    {
                                        found = true;
                                    }
                                }
                                Thread.Sleep(100);
                                on2 += 1;
                            }

                            // The collected result is every item of lb joined with <br>, whether
                            // or not the wait above found its marker.
                            for (int i = 0; i < (Int32)WinAPI.SendMessage(lb, WinAPI.LB_GETCOUNT, IntPtr.Zero, IntPtr.Zero); i++)
                            {
                                StringBuilder lb_item = new StringBuilder(65535);
                                WinAPI.SendMessage(lb, LB_GETTEXT, i, lb_item);
                                TERes = TERes + lb_item.ToString() + "<br>";
                            }

                            NOAHLink_Test_Result_Title = "NOAHlink Test Program Result";
                            NOAHLink_Test_Result = TERes;

                            // done is set on any pass that gets this far without an exception. No
                            // handle check gates it, unlike the other tests.
                            done = true;
                        }
                        catch
                        {
                            NOAHLink_Test_Result_Title = addredcolor("Can't connect to test program.");
                            NOAHLink_Test_Result = "";

                            error("E", "NOAHLINK", "Can't connect to test program.", "Please check your user account permission or reinstall NOAHlink drivers. If you are not sure how to do it, please ask your IT support for guidance.", "1", "NOAHLINK_SETTINGS", "");
                        }

                        Thread.Sleep(100);
                        on += 1;
                    }

                    if (done == false)
                    {
                        NOAHLink_Test_Result_Title = addredcolor("Can't connect to test program.");
                        NOAHLink_Test_Result = "";

                        error("E", "NOAHLINK", "Can't connect to test program.", "Please check your user account permission or reinstall NOAHlink drivers. If you are not sure how to do it, please ask your IT support for guidance.", "1", "NOAHLINK_SETTINGS", "");
                    }
                }
                catch { }

                try
                {
                    p.Kill();
                    p.Close();
                }
                catch { }
            }
            else
            {
                NOAHLink_Test_Result_Title = addredcolor("Can't run test. " + TestPath + " doesn't exist");
                NOAHLink_Test_Result = "";

                error("E", "NOAHLINK", "Can't run NOAHlink test.", "Please check your user account permission or reinstall NOAHlink drivers. If you are not sure how to do it, please ask your IT support for guidance.", "1", "NOAHLINK_SETTINGS", "");
            }

        }

        /// <summary>
        /// Process caches MainWindowHandle, so Refresh is needed on each pass or the loop would
        /// keep seeing the handle read at first access. The wait ends once the test program has
        /// created its main window, after about 10 seconds, or when the program exits without one.
        /// </summary>
        private static bool wait_for_main_window(Process p)
        {
            // Stays false if the process exits, or if its main window does not appear in time.
            bool has_window = false;
            int wait = 0;
            try
            {
                // At most 100 checks, 100 ms apart, which is about 10 seconds. A non-zero handle
                // ends the wait at once.
                while (p.MainWindowHandle.ToInt32() == 0 && wait < 100)
                {
                    Thread.Sleep(100);
                    p.Refresh();
                    wait += 1;
                }
                // MainWindowHandle throws once the process has exited. The catch then leaves
                // has_window false.
                has_window = p.MainWindowHandle.ToInt32() != 0;
            }
            catch { }
            return has_window;
        }

        /// <summary>
        /// Lists every USB controller-to-device association through WMI and looks up the matching
        /// Plug and Play entity for each one, reading its Description.
        /// </summary>
        private void checkUSBprogramminginterfacestatus()
        {
            ManagementObjectSearcher listOfUsbtdevice = new ManagementObjectSearcher(@"SELECT * FROM Win32_USBControllerDevice");
            foreach (ManagementObject usbController in listOfUsbtdevice.Get())
            {
                // Dependent is a WMI object path whose key part has the form DeviceID="...".
                // Splitting on '=' and taking element 1 keeps the quoted device ID. Any text after
                // a second '=' is dropped.
                string deviceId = usbController["Dependent"].ToString();
                string[] str = deviceId.Split('=');
                deviceId = str[1];
                // Double quotes become single quotes so that the ID can be placed directly into
                // the WQL WHERE clause as a string literal.
                deviceId = deviceId.Replace('"', '\'');


                // Each associated device runs its own WMI query, so the total run time grows with
                // the number of USB devices.
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"SELECT * FROM Win32_PnPEntity Where DeviceID = " + deviceId);

                foreach (ManagementObject usb in searcher.Get())
                {
                    string d = usb["Description"].ToString();


                }
            }

        }

        /// <summary>
        /// Writes a temporary VBScript under path, runs it once with cscript for each of three
        /// interface names, and deletes it. The script creates a COM automation object, asks that
        /// object for one channel of the named communication device, and tries a boot call. It
        /// echoes the name followed by NO when the resulting error number equals one fixed value,
        /// and YES otherwise.
        /// </summary>
        public void scanprogintavailable(string path)
        {
            bool access_fail = false;

            // path must end with a separator, because the random file name is appended directly.
            // GetRandomFileName returns a random 8.3-style name, so a clash with an existing file
            // is unlikely.
            string fileName = path + Path.GetRandomFileName() + ".vbs";
            if (File.Exists(fileName) == true)
            {
                try
                {
                    File.Delete(fileName);
                }
                catch { }

            }

            try
            {
                using (StreamWriter sw = new StreamWriter(fileName))
                {

                    // WScript.Arguments(0) is the interface name that cscript passes after the
                    // script path.
                    sw.WriteLine("PI = WScript.Arguments(0)");

                    sw.WriteLine("set Sleipner = WScript.CreateObject(" + c + "Sleipner3.sleipner" + c + ")");
                    sw.WriteLine("set channel = Sleipner.CommDevices(PI).Channels(" + c + "Left" + c + ")");
                    sw.WriteLine("err.Number = 0");            // No error has occured yet.
                    // on error resume next lets the script go on after a failing call, so the next
                    // line can test err.Number without the script stopping.
                    sw.WriteLine("on error resume next");
                    sw.WriteLine("channel.BootFromHost()");
                    sw.WriteLine("If err.Number = " + c + "-2147220973" + c + " then wscript.echo(PI+" + c + "NO" + c + ") else wscript.echo(PI+" + c + "YES" + c + ")");
                    sw.Close();
                }
            }
            catch
            {

                // A write failure, for example from missing rights on path, reports the error and
                // skips the whole run, including the delete below.
                error("E", "SYSTEM", "Can't create temporary VBS", "User has no rights to access Fitting Software installation path. Please check your user account permission. If you are not sure how to do it, please ask your IT support for guidance.", "2", "ACCESSTOPATH", "");
                access_fail = true;
            }

            if (access_fail == false)
            {
                string sleipner_name = "";
                // The switch maps 1, 2 and 3 to the three interface names, so the script runs once
                // per name and in that order.
                for (int i = 1; i <= 3; i++)
                {
                    switch (i)
                    {
                        case 1:
                            {
                                sleipner_name = "HIPRO";

                                break;
                            }
                        case 2:
                            {
                                sleipner_name = "MINICOM";

                                break;
                            }
                        case 3:
                            {
                                sleipner_name = "NOAHLINK";

                                break;
                            }
                    }
                    // cscript is the console script host, so the output of wscript.echo goes to
                    // standard output and can be captured.
                    ProcessStartInfo psi = new ProcessStartInfo("cscript.exe");

                    // The script path is passed first and the interface name second, which makes
                    // the name WScript.Arguments(0) inside the script.
                    psi.Arguments = c + fileName + c + " " + sleipner_name;
                    psi.RedirectStandardOutput = true;
                    psi.CreateNoWindow = true;
                    // UseShellExecute must be false for RedirectStandardOutput to take effect.
                    psi.UseShellExecute = false;
                    psi.WindowStyle = ProcessWindowStyle.Hidden;



                    string result;
                    using (Process p = Process.Start(psi))
                    {
                        using (System.IO.StreamReader sr = p.StandardOutput)
                        {
                            // ReadToEnd blocks until cscript closes its output, that is, until the
                            // script has finished. The text is uppercased, so the echoed YES or NO
                            // can be matched without regard to case.
                            result = sr.ReadToEnd().ToUpper();
                        }
                    }


                }


                // The script is deleted only after all three runs have finished.
                File.Delete(fileName);

            }
        }

        /// <summary>
        /// Wraps value in a font tag with color #FF0000, so that it shows red where the result is
        /// rendered as HTML. An empty input, as judged by empty, becomes "" and gives an empty red
        /// tag.
        /// </summary>
        private string addredcolor(string value)
        {
            if (empty(value))
            {
                value = "";
            }
            return "<font color=" + c.ToString() + "#FF0000" + c.ToString() + ">" + value + "</font>";
        }
        /// <summary>
        /// Looks under HKLM at keyPath for subkeys with a sleipner\3 child. It reads that child's
        /// AlgorithmInfoNodeRootPath value, and FS selects which product families may match. Each
        /// match increments sleipnerfound and stores the subkey's path in one of three key fields.
        /// sleipnerfound is only incremented here, never reset, so it keeps adding up across calls.
        /// </summary>
        public void readsleipnerkeys(string keyPath, string FS)
        {
            RegistryKey Hive = Registry.LocalMachine;
            try
            {
                // OpenSubKey returns null when keyPath does not exist. GetSubKeyNames on null then
                // throws, which sends control to the outer catch and its error report.
                string[] subkeys = Hive.OpenSubKey(keyPath).GetSubKeyNames();
                foreach (string s in subkeys)
                {

                    string key = keyPath + "\\" + s + "\\sleipner\\3";
                    try
                    {
                        // A subkey without sleipner\3 makes OpenSubKey return null. The exception
                        // that follows is swallowed by the inner catch, so that subkey is skipped
                        // silently.
                        object SoftwarePath = Hive.OpenSubKey(key).GetValue("AlgorithmInfoNodeRootPath");
                        if (SoftwarePath != null)
                        {
                            // Each product family has two checks that differ only in whether the
                            // value contains KIND. The FS token chooses which of the two applies.
                            // Both checks of a family write the same key field.
                            if (Index(FS, "TALRELIO2") >= 0 && Index(SoftwarePath.ToString(), "TALRELIO") >= 0 && Index(SoftwarePath.ToString(), "KIND") == -1)
                            {
                                sleipnerfound += 1;
                                // Later matching subkeys overwrite this field, so the last match
                                // in enumeration order is kept.
                                Talrelio2_Sleipner_Key = key;
                                if (Index(Talrelio2_Sleipner_Key, "SLEIPNER\\3") >= 0)
                                {
                                    // Where Index finds the marker, the key is cut just before it.
                                    // For example, keyPath\sub\sleipner\3 would become
                                    // keyPath\sub\.
                                    Talrelio2_Sleipner_Key = Talrelio2_Sleipner_Key.Substring(0, Index(Talrelio2_Sleipner_Key, "SLEIPNER\\3"));
                                }
                            }
                            if (Index(FS, "KINDAVENTA") >= 0 && Index(SoftwarePath.ToString(), "TALRELIO") >= 0 && Index(SoftwarePath.ToString(), "KIND") >= 0)
                            {
                                sleipnerfound += 1;
                                Talrelio2_Sleipner_Key = key;
                                if (Index(Talrelio2_Sleipner_Key, "SLEIPNER\\3") >= 0)
                                {
                                    Talrelio2_Sleipner_Key = Talrelio2_Sleipner_Key.Substring(0, Index(Talrelio2_Sleipner_Key, "SLEIPNER\\3"));
                                }
                            }

                            if (Index(FS, "SOLUS2") >= 0 && Index(SoftwarePath.ToString(), "SOLUS") >= 0 && Index(SoftwarePath.ToString(), "KIND") == -1)
                            {
                                sleipnerfound += 1;
                                Solus2_Sleipner_Key = key;
                                if (Index(Solus2_Sleipner_Key, "SLEIPNER\\3") >= 0)
                                {
                                    Solus2_Sleipner_Key = Solus2_Sleipner_Key.Substring(0, Index(Solus2_Sleipner_Key, "SLEIPNER\\3"));
                                }
                            }

                            if (Index(FS, "KINDSOLUS") >= 0 && Index(SoftwarePath.ToString(), "SOLUS") >= 0 && Index(SoftwarePath.ToString(), "KIND") >= 0)
                            {
                                sleipnerfound += 1;
                                Solus2_Sleipner_Key = key;
                                if (Index(Solus2_Sleipner_Key, "SLEIPNER\\3") >= 0)
                                {
                                    Solus2_Sleipner_Key = Solus2_Sleipner_Key.Substring(0, Index(Solus2_Sleipner_Key, "SLEIPNER\\3"));
                                }
                            }

                            if (Index(FS, "APPRAISE1") >= 0 && Index(SoftwarePath.ToString(), "APPRAISE") >= 0 && Index(SoftwarePath.ToString(), "KIND") == -1)
                            {
                                sleipnerfound += 1;
                                Appraise1_Sleipner_Key = key;
                                if (Index(Appraise1_Sleipner_Key, "SLEIPNER\\3") >= 0)
                                {
                                    Appraise1_Sleipner_Key = Appraise1_Sleipner_Key.Substring(0, Index(Appraise1_Sleipner_Key, "SLEIPNER\\3"));
                                }
                            }
                            if (Index(FS, "KINDAPPRAISE") >= 0 && Index(SoftwarePath.ToString(), "APPRAISE") >= 0 && Index(SoftwarePath.ToString(), "KIND") >= 0)
                            {
                                sleipnerfound += 1;
                                Appraise1_Sleipner_Key = key;
                                if (Index(Appraise1_Sleipner_Key, "SLEIPNER\\3") >= 0)
                                {
                                    Appraise1_Sleipner_Key = Appraise1_Sleipner_Key.Substring(0, Index(Appraise1_Sleipner_Key, "SLEIPNER\\3"));
                                }
                            }
                        }
                    }
                    catch { }
                }
            }
            catch
            {
                // Only a missing or unreadable keyPath reaches here. Failures for single subkeys
                // are caught in the loop.
                error("E", "SYSTEM", keyPath + " doesn't exist", "Please check your user account permission. If the current user account belongs to Administrators, registry might be corrupted.", "2", "OSPROPERTIES", "");
            }
        }

        /// <summary>
        /// Reads the Application event log from newest to oldest entry. Each Error entry that has a
        /// source or a message is HTML-encoded and added to event_list. The entry's text is then
        /// matched against product names to pick a product code and a severity. Only entries that
        /// match a product are reported through error. Reading stops once event_list holds 50
        /// entries.
        /// </summary>
        private void readeventviewer()
        {
            string str1 = "";
            string str2 = "";
            string sverity = "";
            string fs = "";
            string advice = "";
            string comment = "";
            try
            {
                EventLog myLog = new EventLog("Application");


                // Entries are stored oldest first, so counting down from the last index visits the
                // newest first.
                for (int i = myLog.Entries.Count - 1; i >= 0; i--)
                {
                    EventLogEntry logEntry = myLog.Entries[i];
                    // Only Error entries are kept. Warnings and information entries are skipped
                    // and do not count toward the 50-entry limit.
                    if (logEntry.EntryType == EventLogEntryType.Error)
                    {

                        if (empty(logEntry.Source.ToString()) == false || empty(logEntry.Message.ToString()) == false)
                        {

                            Event_viewer Event_viewer1 = new Event_viewer();
                            Event_viewer1.Date = logEntry.TimeWritten.ToString();
                            Event_viewer1.ID = logEntry.InstanceId.ToString();
                            // Source and message are HTML-encoded before they are stored and
                            // before the matching below. The matching therefore runs on the
                            // encoded, uppercased text.
                            Event_viewer1.Source = System.Net.WebUtility.HtmlEncode(logEntry.Source.ToString());
                            Event_viewer1.Message = System.Net.WebUtility.HtmlEncode(logEntry.Message.ToString());

                            // The entry is added before classification, so event_list also holds
                            // errors that match no product.
                            event_list.Add(Event_viewer1);


                            // Uppercasing both texts lets the uppercase names below match
                            // regardless of the case in the log.
                            str1 = Event_viewer1.Source.ToUpper();
                            str2 = Event_viewer1.Message.ToUpper();
                            // These are reset for each entry, so one entry's classification never
                            // carries over to the next.
                            sverity = "E";
                            fs = "";
                            advice = "";
                            comment = "";
                            // Out-of-memory entries get fixed advice and a fixed comment. Their
                            // product code comes only from the three checks inside this block.
                            // Only when none of them matches do the name tiers below run.
                            if (Index(str2, "OUTOFMEMORYEXCEPTION") >= 0)
                            {

                                advice = "WPF Memory leak issue. Found in Event Viewer.";
                                comment = "Please update your graphic card drivers, or disable Hardware Acceleration.";

                                // These checks are not exclusive. Each match overwrites fs and
                                // sverity, so when a message names several products, the last
                                // check that matches wins: APPRAISE over SOLUS over TALRELIO.
                                if (Index(str2, "TALRELIO") >= 0)
                                {
                                    fs = "TALRELIO3";
                                    if (empty(Talrelio3_Display_Name) == false)
                                    {
                                        // Severity is E when the display-name field for that
                                        // product is non-empty, and W otherwise. The same rule is
                                        // used throughout the tiers below.
                                        sverity = "E";
                                    }
                                    else
                                    {
                                        sverity = "W";
                                    }
                                }

                                if (Index(str2, "SOLUS") >= 0)
                                {
                                    fs = "SOLUSPRO";
                                    if (empty(Solus_Pro_Display_Name) == false)
                                    {
                                        sverity = "E";
                                    }
                                    else
                                    {
                                        sverity = "W";
                                    }
                                }

                                if (Index(str2, "APPRAISE") >= 0)
                                {
                                    fs = "APPRAISE2";
                                    if (empty(Appraise2_Display_Name) == false)
                                    {
                                        sverity = "E";
                                    }
                                    else
                                    {
                                        sverity = "W";
                                    }
                                }

                            }

                            // Names are tried from most specific to most generic. Each later tier
                            // runs only while fs is still empty, so "TALRELIO 3" is never also
                            // reported as plain TALRELIO.
                            if (empty(fs))
                            {
                                if (Index(str1, "NOAH") >= 0 || Index(str2, "NOAH") >= 0)
                                {
                                    fs = "NOAH";
                                    if (empty(NOAH_Window_Title) == false)
                                    {
                                        sverity = "E";
                                    }
                                    else
                                    {
                                        sverity = "W";
                                    }
                                }

                                // Within this tier a later match overrides an earlier one. A NOAH
                                // match, for example, is replaced when the same text also names
                                // TALRELIO3.
                                if (Index(str1, "TALRELIO3") >= 0 || Index(str2, "TALRELIO3") >= 0 || Index(str1, "TALRELIO 3") >= 0 || Index(str2, "TALRELIO 3") >= 0)
                                {
                                    fs = "TALRELIO3";
                                    if (empty(Talrelio3_Display_Name) == false)
                                    {
                                        sverity = "E";
                                    }
                                    else
                                    {
                                        sverity = "W";
                                    }
                                }

                                if (Index(str1, "SOLUSPRO") >= 0 || Index(str2, "SOLUSPRO") >= 0 || Index(str1, "SOLUS PRO") >= 0 || Index(str2, "SOLUS PRO") >= 0)
                                {
                                    fs = "SOLUSPRO";
                                    if (empty(Solus_Pro_Display_Name) == false)
                                    {
                                        sverity = "E";
                                    }
                                    else
                                    {
                                        sverity = "W";
                                    }
                                }

                                if (Index(str1, "APPRAISE2") >= 0 || Index(str2, "APPRAISE2") >= 0 || Index(str1, "APPRAISE 2") >= 0 || Index(str2, "APPRAISE 2") >= 0)
                                {
                                    fs = "APPRAISE2";
                                    if (empty(Appraise2_Display_Name) == false)
                                    {
                                        sverity = "E";
                                    }
                                    else
                                    {
                                        sverity = "W";
                                    }
                                }

                                if (empty(fs))
                                {
                                    if (Index(str1, "TALRELIO2") >= 0 || Index(str2, "TALRELIO2") >= 0 || Index(str1, "TALRELIO 2") >= 0 || Index(str2, "TALRELIO 2") >= 0)
                                    {
                                        fs = "TALRELIO2";
                                        if (empty(Talrelio2_Display_Name) == false)
                                        {
                                            sverity = "E";
                                        }
                                        else
                                        {
                                            sverity = "W";
                                        }
                                    }

                                    if (Index(str1, "SOLUS2") >= 0 || Index(str2, "SOLUS2") >= 0 || Index(str1, "SOLUS 2") >= 0 || Index(str2, "SOLUS 2") >= 0)
                                    {
                                        fs = "SOLUS2";
                                        if (empty(Solus2_Display_Name) == false)
                                        {
                                            sverity = "E";
                                        }
                                        else
                                        {
                                            sverity = "W";
                                        }
                                    }

                                    // Any entry that contains APPRAISE matches here, so an entry
                                    // that contains APPRAISE but not APPRAISE2 is classified as
                                    // APPRAISE1.
                                    if (Index(str1, "APPRAISE") >= 0 || Index(str2, "APPRAISE") >= 0 || Index(str1, "APPRAISE") >= 0 || Index(str2, "APPRAISE") >= 0)
                                    {
                                        fs = "APPRAISE1";
                                        if (empty(Appraise1_Display_Name) == false)
                                        {
                                            sverity = "E";
                                        }
                                        else
                                        {
                                            sverity = "W";
                                        }
                                    }

                                }

                                if (empty(fs))
                                {
                                    if (Index(str1, "SMARTFIT") >= 0 || Index(str2, "SMARTFIT") >= 0 || Index(str1, "SMART FIT") >= 0 || Index(str2, "SMART FIT") >= 0)
                                    {
                                        fs = "SMARTFIT";
                                        if (empty(Smart_Fit_Display_Name) == false)
                                        {
                                            sverity = "E";
                                        }
                                        else
                                        {
                                            sverity = "W";
                                        }
                                    }

                                    if (Index(str1, "SOLUSMAX") >= 0 || Index(str2, "SOLUSMAX") >= 0 || Index(str1, "SOLUS MAX") >= 0 || Index(str2, "SOLUS MAX") >= 0)
                                    {
                                        fs = "SOLUSMAX";
                                        if (empty(Solus_Max_Display_Name) == false)
                                        {
                                            sverity = "E";
                                        }
                                        else
                                        {
                                            sverity = "W";
                                        }
                                    }
                                }

                                if (empty(fs))
                                {
                                    if (Index(str1, "TALRELIO") >= 0 || Index(str2, "TALRELIO") >= 0)
                                    {
                                        // The generic TALRELIO code gets E if either of the two
                                        // display-name fields is non-empty, and W only when both
                                        // are empty. The generic SOLUS check below uses the same
                                        // rule.
                                        fs = "TALRELIO";
                                        if (empty(Talrelio3_Display_Name) && empty(Talrelio2_Display_Name))
                                        {
                                            sverity = "W";
                                        }
                                        else
                                        {
                                            sverity = "E";
                                        }
                                    }
                                    if (Index(str1, "SOLUS") >= 0 || Index(str2, "SOLUS") >= 0)
                                    {
                                        fs = "SOLUS";
                                        if (empty(Solus_Pro_Display_Name) && empty(Solus2_Display_Name))
                                        {
                                            sverity = "W";
                                        }
                                        else
                                        {
                                            sverity = "E";
                                        }
                                    }

                                }

                                if (empty(fs))
                                {
                                    // The last tier uses window-title fields, not display names.
                                    // An entry that names both matches AIRLINK, because that check
                                    // runs second.
                                    if (Index(str1, "NOAHLINK WIRELESS") >= 0 || Index(str2, "NOAHLINK WIRELESS") >= 0)
                                    {
                                        fs = "NOAHLINK_WIRELESS";
                                        if (empty(Noahlink_Wireless_Window_Title))
                                        {
                                            sverity = "W";
                                        }
                                        else
                                        {
                                            sverity = "E";
                                        }
                                    }
                                    if (Index(str1, "AIRLINK") >= 0 || Index(str2, "AIRLINK") >= 0)
                                    {
                                        fs = "AIRLINK";
                                        if (empty(Airlink_Window_Title))
                                        {
                                            sverity = "W";
                                        }
                                        else
                                        {
                                            sverity = "E";
                                        }
                                    }

                                }


                            }


                            // Entries that matched no product stay in event_list but are not
                            // reported.
                            if (empty(fs) == false)
                            {


                                // When no fixed advice was set, the encoded event message itself
                                // becomes the advice.
                                if (empty(advice))
                                {
                                    advice = Event_viewer1.Message;
                                }
                                // comment is empty for every entry except out-of-memory ones, so
                                // only entries matched by name get this prefix.
                                if (empty(comment))
                                {
                                    advice = "Error within 'Event Viewer' : <br>" + advice;

                                }

                                // The error call gets the plain encoded message. The red wrapping
                                // below is applied only after this call.
                                error(sverity, fs, advice, comment, "2", "EVENTVIEWER", "");


                                
                                Event_viewer1.Message = addredcolor(Event_viewer1.Message);

                            }
                        }
                    }
                    // The limit is checked after each entry has been processed. If event_list
                    // already holds 50 entries when the method starts, one more error entry can
                    // still be added before the loop stops.
                    if (event_list.Count >= 50)
                    {
                        break;
                    }
                }
            }
            catch
            {
                // Any exception in the loop, such as a log that cannot be opened or read, ends the
                // whole scan. Entries added before the exception stay in event_list.
                error("E", "SYSTEM", "Can’t enumerate ‘Event Viewer’.", "Please check your user account permission. Please use Administrator account. If you are not sure how to do it, please ask your IT support for guidance.", "2", "EVENTVIEWER", "");
            }
        }




    }
}
