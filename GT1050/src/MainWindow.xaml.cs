/*
 * Drives a serial-port instrument from a WPF window: the user picks a port, and each toolbar
 * action sets Mode and calls SendCom, which clears the receive buffer and writes the matching
 * Protocol command. Serial bytes are read on the port's event thread and appended to RecieveSp on
 * the UI thread. Once a reply is complete, a dispatcher operation's Completed event runs
 * TaskUpdateUI_Completed, which reads the buffer according to Mode and resets Mode to Init. Live
 * readings come from TimerSend polling with Real requests, and stored records come from a Download
 * request sized by the record count in its 16-byte header; device settings and alarm limits are
 * read as a chained pair and written from the settings panel. Readings go to Data_Device, shown in
 * the grid, and to two chart series, and can be exported to or imported from .xls files, while UI
 * strings come from a merged resource dictionary chosen by Lang and saved in application settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Ports;
using System.Text.RegularExpressions;
using System.Collections.ObjectModel;
using System.Data;
using System.Runtime.InteropServices;
using System.Timers;
using System.Threading;
using System.Diagnostics;

using System.Windows;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Automation;

using Visifire.Charts;
using GT1050_ProtocolDll;
namespace GT1050
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
         /// <summary>
         /// Chart series for each reading's Main_Value, created in MainWindow_Loaded and added to
         /// _Chart0; every point uses the reading's NO as its X value.
         /// </summary>
         DataSeries dataSeries0;
         /// <summary>
         /// Series for Tem_Value on _Chart1; only the Real branch and Import_Click add to it, while
         /// a download adds points to dataSeries0 alone.
         /// </summary>
         DataSeries dataSeries1;
         /// <summary>
         /// Win32 language queries behind the static properties near the end of the class;
         /// GetLanguage consults only the user UI language, and only when no language has been
         /// saved.
         /// </summary>
         [DllImport("kernel32.dll")]
         private static extern UInt16 GetUserDefaultUILanguage();

         [DllImport("kernel32.dll")]
         private static extern UInt16 GetSystemDefaultLangID();

         [DllImport("kernel32.dll")]
         private static extern UInt16 GetUserDefaultLangID();
        #region 定义全体变量
        /// <summary>
        /// Port-picking dialog; it is set to null when it closes and after a successful open, so
        /// MenuOpen_Click builds a new one whenever the field is null.
        /// </summary>
        Settings SetCom;//通信串口设置
        //通信串口
        SerialPort Sp = new SerialPort();
        /// <summary>
        /// Filled, parsed and cleared on the UI thread only, from the bytes the serial thread reads;
        /// whatever clears it decides where the next reply starts.
        /// </summary>
        List<byte> RecieveSp = new List<byte>();
        //数据设备链表
        ObservableCollection<Protocol._Member> Data_Device = new ObservableCollection<Protocol._Member>();
        /// <summary>
        /// /软件模式
        /// </summary>
        public enum _Mode
        {
            /// <summary>
            /// Idle state; every branch of TaskUpdateUI_Completed ends by setting Mode back to this
            /// value, and SendCom falls back to it when the port is closed or a write fails.
            /// </summary>
            Init,
            Settings_Read,
            /// <summary>
            /// Live reading requested on each TimerSend tick; its reply is a single 16-byte point.
            /// </summary>
            Real,
            /// <summary>
            /// Reading stored records; the only mode in which Sp_DataReceived keeps accumulating a
            /// reply longer than 16 bytes instead of clearing it.
            /// </summary>
            Download,
            Delete,
            /// <summary>
            /// Link command whose payload depends on UsbConnect; its reply is only discarded.
            /// </summary>
            Usb,
            Alarm_Read,
            Settings_Write,
            Alarm_Write
        }
        /// <summary>
        /// Set by the UI handlers and by TimerSend's thread, and read both by SendCom to pick the
        /// command and by TaskUpdateUI_Completed to pick how to read the reply, so it has to be set
        /// before SendCom is called and stays until the reply has been handled.
        /// </summary>
        public _Mode Mode = _Mode.Init;

        /// <summary>
        /// Last settings parsed from the device, and also what WriteSettings sends after
        /// SetStorage_Click edits it; total_records sizes a download and feeds the storage
        /// percentages.
        /// </summary>
        private Protocol._Settings Set = new Protocol._Settings();//仪器设置
        /// <summary>
        /// Alarm limits and switch, filled by the Alarm_Read branch and sent by SetAlarm_Click.
        /// </summary>
        private Protocol._Alarm Alarm = new Protocol._Alarm();//报警设置
        /// <summary>
        /// Chooses whether the Usb command asks to connect or to disconnect; each caller sets it
        /// just before sending a Usb command.
        /// </summary>
        private Protocol._LinkState UsbConnect = Protocol._LinkState.disconnect;
        //仪器通信间隔时间控制
        System.Timers.Timer TimerSend = new System.Timers.Timer();
        /// <summary>
        /// Watchdog started by Download_Click; it stops itself on its first tick, one second later,
        /// so it acts once per download.
        /// </summary>
        System.Timers.Timer TimerReset = new System.Timers.Timer();

        /// <summary>
        /// Recording switch shown on Switch and copied into Set.enable_records by SetStorage_Click.
        /// </summary>
        bool check = false;
        /// <summary>
        /// Alarm switch shown on AlarmSw and copied into Alarm.enable_alarm by SetAlarm_Click.
        /// </summary>
        bool checkAla = false;

        /// <summary>
        /// Holds "en-us" or "zh-cn" when set by this class, or whatever text was saved in settings;
        /// UpdateLanguage uses it as the file name of the resource dictionary to activate.
        /// </summary>
        static public string Lang { get; set; }
        #endregion
        
        #region 软件初始配置
        public MainWindow()
        {

            InitializeComponent();

            // Must run before the FindResource calls below, which read from whichever language
            // dictionary it moved to the end of the merged list.
            GetLanguage();
            // Columns 4 and 5 take datagrid10 and datagrid11, and columns 6 and 7 take datagrid8
            // and datagrid9; the same mapping is repeated in both language handlers and has to
            // stay in step with this one.
            Dgv.Columns[0].Header = FindResource("datagrid0") as String;
            Dgv.Columns[1].Header = FindResource("datagrid1") as String;
            Dgv.Columns[2].Header = FindResource("datagrid2") as String;
            Dgv.Columns[3].Header = FindResource("datagrid3") as String;
            Dgv.Columns[4].Header = FindResource("datagrid10") as String;
            Dgv.Columns[5].Header = FindResource("datagrid11") as String;
            Dgv.Columns[6].Header = FindResource("datagrid8") as String;
            Dgv.Columns[7].Header = FindResource("datagrid9") as String;
            State.Content = FindResource("string12") as String;
            // Starts with Start, Stop and Download disabled; ComButton_Click enables them once a
            // port opens.
            Button_Disconnect();

            
            // Loaded shows the port dialog, so that step waits until the window itself is up.
            this.Loaded += new RoutedEventHandler(MainWindow_Loaded);
            this.Closed += new EventHandler(MainWindow_Closed);
            this.MouseLeftButtonDown += new MouseButtonEventHandler(MainWindow_MouseLeftButtonDown);
        }
        /// <summary>
        /// Any left click on the window clears the progress or download-size text shown in Percent.
        /// </summary>
        private void MainWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Percent.Content.ToString() != "")
                Percent.Content = "";
        }
        /// <summary>
        /// Sends the Usb disconnect command first, during which SendCom blocks this thread for
        /// about 200 ms; Environment.Exit then ends the whole process, timer and serial threads
        /// included.
        /// </summary>
        private void MainWindow_Closed(object sender, EventArgs e)
        {
            Mode = _Mode.Usb;
            UsbConnect = Protocol._LinkState.disconnect;
            SendCom(Mode);
            this.Close();
            
            Environment.Exit(0);
        }

        /// <summary>
        /// DataReceived is subscribed before the dialog opens, so replies to the Usb commands that
        /// ComButton_Click sends from inside the dialog are already handled. ShowDialog returns
        /// only when the dialog closes, so the grid, chart series and timer handlers are wired
        /// after a port has been chosen or the dialog was dismissed.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Sp.DataReceived += new SerialDataReceivedEventHandler(Sp_DataReceived);
            SetCom = new Settings();
            SetCom.Com.DropDownOpened += new EventHandler(Com_DropDownOpened);
            SetCom.ComButton.Click += new RoutedEventHandler(ComButton_Click);
            SetCom.Closed += new EventHandler(SetCom_Closed);
            
            SetCom.ShowDialog();
            this.IsEnabled = true;
            
            Dgv.ItemsSource = Data_Device;
            dataSeries0 = new DataSeries();
            _Chart0.Series.Add(dataSeries0);
            dataSeries1 = new DataSeries();
            _Chart1.Series.Add(dataSeries1);
            //發送定時
            TimerSend.Elapsed += new ElapsedEventHandler(TimerSend_Elapsed);
            // Neither timer is started here; Start_Click starts TimerSend and Download_Click
            // starts TimerReset.
            TimerReset.Elapsed+=new ElapsedEventHandler(TimerReset_Elapsed);
            Percent.Content = "";
        }
        

        /// <summary>
        /// Nulling the field lets MenuOpen_Click see that the dialog is gone and build a new one.
        /// </summary>
        private void SetCom_Closed(object sender, EventArgs e)
        {
            SetCom = null;
        }

        /// <summary>
        /// Opens the chosen port at 9600 baud, 8 data bits, no parity and one stop bit, closing any
        /// port already open; an empty name only shows text2 and leaves the dialog open. After
        /// opening, the Usb connect command is sent ten times, and because each SendCom sleeps
        /// about 200 ms the loop holds the UI thread for roughly two seconds. Failures from Open or
        /// from the settings are shown as a message.
        /// </summary>
        private void ComButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Sp.IsOpen)
                    Sp.Close();
                if (SetCom.Com.Text == "")
                {
                    MessageBox.Show(FindResource("text2") as String);
                    return;
                }
                Sp.PortName = SetCom.Com.Text;
                Sp.BaudRate = 9600;
                Sp.DataBits = 8;
                Sp.StopBits = StopBits.One;
                Sp.Parity = Parity.None;

                Sp.Open();
                // Closing the dialog raises SetCom_Closed as well, which also nulls the field.
                SetCom.Close();
                SetCom = null;


                State.Content = Sp.PortName + " " + FindResource("string13");
                Button_Connect();
                UsbConnect = Protocol._LinkState.connect;
                Mode = _Mode.Usb;
                for (int i = 0; i < 10; i++)
                {
                    SendCom(Mode);
                    Thread.Sleep(10);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Refills the port list each time the box drops down; Array.Sort compares the names as
        /// text, so COM10 sorts before COM2.
        /// </summary>
        private void Com_DropDownOpened(object sender, EventArgs e)
        {
            SetCom.Com.Items.Clear();
            string[] names = System.IO.Ports.SerialPort.GetPortNames();
            Array.Sort(names);//排序端口号

            foreach (string Port in names)
                SetCom.Com.Items.Add(Port);
        }


        /// <summary>
        /// Runs on the serial port's event thread. The 30 ms sleep lets more of a reply arrive
        /// before BytesToRead is sampled, which matters because outside Download mode a 16-byte
        /// reply is handled only when it lands in the buffer in one event.
        /// </summary>
        private void Sp_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            Thread.Sleep(30);
            try
            {
                byte[] ReDatas = new byte[Sp.BytesToRead];
                Sp.Read(ReDatas, 0, ReDatas.Length);
                // The buffer is only touched on the UI thread. BeginInvoke keeps the chunks in order
                // and never blocks this thread, which Sp.Close waits for.
                Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    RecieveSp.AddRange(ReDatas);
                    // In Download mode nothing is discarded: the first 16 bytes are a header from
                    // which AnalyseTotalRecords reads the record count, and every chunk updates
                    // the progress. The header is parsed again on each chunk once 16 bytes are
                    // present; until then the count tested below is whatever Set already held.
                    if (Mode == _Mode.Download)
                    {
                        if (RecieveSp.Count >= 16) Set.total_records = Protocol.AnalyseTotalRecords(RecieveSp.GetRange(0, 16).ToArray());
                        // A count of zero means there is nothing to download, and
                        // Restore_Completed resets the window instead of waiting for records.
                        if (Set.total_records == 0)
                        {
                       
                            // The dispatched action only sets the window's Name to "Main"; what
                            // matters is its Completed event, which then runs the handler on the
                            // UI thread after this work item. The same pattern is used wherever a
                            // handler is attached this way below.
                            var task = Application.Current.Dispatcher.BeginInvoke(
                                (Action)(() =>
                                {
                                    Application.Current.MainWindow.Name = "Main";
                                }));
                            task.Completed += new EventHandler(Restore_Completed);
                        
                        }
                        else
                        {
                        
                            var task = Application.Current.Dispatcher.BeginInvoke(
                                (Action)(() =>
                                {
                                    Application.Current.MainWindow.Name = "Main";
                                }));
                            task.Completed += new EventHandler(ProgressTask_Completed);
                        }
                    }
                    else
                    {

                    
                        // Outside Download mode a reply is taken only when the buffer holds
                        // exactly 16 bytes starting with 0x43; any other content, shorter or
                        // longer, is cleared so the next chunk starts a fresh reply.
                        if (RecieveSp.Count == 16 && RecieveSp[0] == 0x43)
                        {
                            var task = Application.Current.Dispatcher.BeginInvoke(
                                (Action)(() =>
                                {
                                    Application.Current.MainWindow.Name = "Main";
                                }));
                            task.Completed += new EventHandler(TaskUpdateUI_Completed);
                        }
                        else RecieveSp.Clear();

                    
                    }
                }));
            }
            catch (Exception ex)
            {
                // A failed read is reported with a message box raised from the serial event
                // thread.
                MessageBox.Show(ex.Message);
            }
        }

        //Download进度条
        private void ProgressTask_Completed(object sender, EventArgs e)
        {
            try
            {
                // Progress.Value is zero only on the first update after Download_Click, so the
                // maximum is fixed once per download. It counts bytes: a 16-byte header plus four
                // bytes per record, with the record count rounded up to a multiple of four. For 5
                // records, 5 % 4 = 1, the padding is (4 - 1) * 4 = 12, and Maximum = 20 + 12 + 16
                // = 48; for 8 records it is 32 + 0 + 16 = 48.
                if (Progress.Value == 0)
                {
                    int a = Set.total_records % 4;
                    if (a != 0) a = (4 - a)*4;
                    Progress.Maximum = Set.total_records * 4 + a + 16;
                    Progress.Minimum = 0;
                   
                }
                // Value follows the bytes received, and Percent shows it as a share of Maximum
                // with one decimal, so 24 of 48 bytes gives "50.0%".
                Progress.Value = RecieveSp.Count;
                Percent.Content = ((Progress.Value * 100.0) / Progress.Maximum).ToString("F1") + "%";
                // The download counts as finished only when the byte count equals Maximum exactly;
                // the window is then re-enabled and TaskUpdateUI_Completed parses the records with
                // Mode still Download.
                if (Progress.Maximum == RecieveSp.Count)
                {
                   
                    this.IsEnabled = true;
                    var task = Application.Current.Dispatcher.BeginInvoke(
                        (Action)(() =>
                        {
                            Application.Current.MainWindow.Name = "Main";
                        }));
                    task.Completed += new EventHandler(TaskUpdateUI_Completed);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //还原中
        private void Restore_Completed(object sender, EventArgs e)
        {
            
            // Reached when the header reports zero records: the window and toolbar are enabled
            // again, Mode returns to Init, and the header bytes are dropped before tip13 is shown.
            this.IsEnabled = true;
            Button_Connect();
            Mode = _Mode.Init;
            RecieveSp.Clear();
            MessageBox.Show(FindResource("tip13") as String);
        }

        /// <summary>
        /// Reads RecieveSp according to the Mode of the request that produced it, then returns Mode
        /// to Init. It runs on the UI thread as the Completed handler of a dispatcher operation,
        /// started by Sp_DataReceived for a single 16-byte reply, by ProgressTask_Completed at the
        /// end of a download, and by TimerReset_Elapsed when a download got no bytes within a
        /// second.
        /// </summary>
        private void TaskUpdateUI_Completed(object sender, EventArgs e)
        {
            Protocol._Member Point = new Protocol._Member();
            byte[] ReDatas = new byte[16];
            switch (Mode)
            {
                case _Mode.Download:
                    Mode = _Mode.Init;
                    Progress.Value = 0;
                    Progress.Visibility = Visibility.Hidden;
                    Percent.SetValue(Grid.ColumnProperty, 3);
                    // The size shown is RecieveSp.Count * 8 / 1024 with two decimals, taken before
                    // the header is removed, so 48 bytes gives 0.375, shown as "0.38". When
                    // TimerReset triggers this branch the buffer is empty and the figure is 0.00.
                    Percent.Content = (FindResource("string20") as String) + " " + (RecieveSp.Count * 1.0 * 8.0 / 1024.0).ToString("F2") + " " + FindResource("string19") + "; " + Set.total_records + FindResource("string22");
                    if (RecieveSp.Count > 0)
                    {
                        // Drops the 16-byte header; the records follow as four-byte groups.
                        RecieveSp.RemoveRange(0, 16);

                        while (true)
                        {
                            try
                            {
                                // Stops once as many rows as the header's record count have been
                                // added. Data_Device was cleared by Download_Click, so its count
                                // is the number of records parsed so far, and any padding bytes
                                // counted in Progress.Maximum are never parsed.
                                if (Data_Device.Count >= Set.total_records)
                                {
                                    RecieveSp.Clear();
                                    break;
                                }
                                // Each pass takes one four-byte group from the front of the
                                // buffer; if fewer than four bytes remain, GetRange throws, and
                                // the catch below shows the message and ends the loop.
                                if (RecieveSp.Count > 0)
                                {
                                    ReDatas = RecieveSp.GetRange(0, 4).ToArray();
                                    RecieveSp.RemoveRange(0, 4);
                                }
                                Point = Protocol.AnalyseRecords(ReDatas);
                                // Rows are numbered from 1 in arrival order, and the same number
                                // is the chart's X value; double.Parse reads Main_Value in the
                                // current culture.
                                Point.NO = Data_Device.Count + 1;
                                DataPoint dbPoint = new DataPoint();
                                dbPoint.XValue = Point.NO;
                                dbPoint.YValue = double.Parse(Point.Main_Value);
                                dataSeries0.RenderAs = RenderAs.QuickLine;
                                dataSeries0.DataPoints.Add(dbPoint);
                                Data_Device.Add(Point);
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(ex.Message);
                                RecieveSp.Clear();
                                break;
                            }
                        }
                    }
                    // Whatever the outcome, the window and the Start and Download buttons are
                    // enabled again and the buffer is emptied, so the next request starts from
                    // index 0.
                    this.IsEnabled = true;
                    Download.IsEnabled = true;
                    Button_Download(Download.IsEnabled);
                    Start.IsEnabled = true;
                    Button_Start(Start.IsEnabled);
                    RecieveSp.Clear();
                    break;
                case _Mode.Real://点型实时
                    // Mode is reset before parsing, so even the early break below leaves the
                    // window idle.
                    Mode = _Mode.Init;
                    try
                    {
                        // If fewer than 16 bytes are present, GetRange throws and the catch drops
                        // this reading without touching the display.
                        ReDatas = RecieveSp.GetRange(0, 16).ToArray();
                        RecieveSp.Clear();
                    }
                    catch (Exception )
                    {
                        RecieveSp.Clear();
                        break;
                    }
                    Percent.Content = "";
                    Point = Protocol.AnalysePoint(ReDatas);
                    // Time and date come from the PC clock when the reply is handled, not from the
                    // reply itself.
                    Point.Time = DateTime.Now.ToLongTimeString();
                    Point.Date = DateTime.Now.ToShortDateString();

                    // NO continues from the rows already in the grid; Start_Click clears them only
                    // when the display panel was hidden, so repeated Start and Stop keep the
                    // numbering going upward.
                    Point.NO = Data_Device.Count + 1;
                    IlluData.Content = Point.Main_Value;
                    // Commas are replaced with dots only for display; the chart values below are
                    // parsed from the unmodified strings in the current culture.
                    IlluData.Content = IlluData.Content.ToString().Replace(',', '.');
                    IllUnit.Content = Point.Main_Unit;
                    IlluMode.Content = Point.Main_Mode;
                    TemData.Content = Point.Tem_Value;

                    TemData.Content = TemData.Content.ToString().Replace(',', '.');
                    TemUnit.Content = Point.Tem_Unit;

                    DataPoint dbPoint0 = new DataPoint();
                    dbPoint0.XValue = Point.NO;
                    dbPoint0.YValue = double.Parse(Point.Main_Value);
                    dataSeries0.RenderAs = RenderAs.QuickLine;
                    dataSeries0.DataPoints.Add(dbPoint0);

                    DataPoint dbPoint1 = new DataPoint();
                    dbPoint1.XValue = Point.NO;
                    dbPoint1.YValue = double.Parse(Point.Tem_Value);
                    dataSeries1.RenderAs = RenderAs.QuickLine;
                    dataSeries1.DataPoints.Add(dbPoint1);

                    Data_Device.Add(Point);
                    // Keeps the newest row in view as each polling tick adds one.
                    Dgv.ScrollIntoView(Point);
                    break;

                #region Settings_Read
                case _Mode.Settings_Read:
                    Mode = _Mode.Init;
                    try
                    {
                        ReDatas = RecieveSp.GetRange(0, 16).ToArray();
                        RecieveSp.Clear();
                        Set = Protocol.AnalyseSettings(ReDatas);
                        Shutdown.Text = Set.auto_shut.ToString();
                        // A shut_enable of zero unchecks AutoShut and locks the minutes field; any
                        // other value checks and enables both.
                        if (Set.shut_enable == 0)
                        {
                            AutoShut.IsChecked = false;
                            Shutdown.IsEnabled = false;
                        }
                        else
                        {
                            AutoShut.IsChecked = true;
                            Shutdown.IsEnabled = true;
                        }

                        StorageSum.Content = Set.total_records;
                        Interval.Text = Set.interval.ToString();
                        if (Set.enable_records == 0) check = false;
                        else check = true;
                        Switch.Content = Button_Switch(check);

                        // Once this settings reply has been handled, ReadAlarm_Completed sends the
                        // alarm request, so a single Settings click reads both blocks in turn;
                        // because the request goes out from the operation's Completed event, it
                        // comes after the Clear at the end of this branch.
                        var task = Application.Current.Dispatcher.BeginInvoke(
                            (Action)(() =>
                            {
                                Application.Current.MainWindow.Name = "Main";
                            }));
                        task.Completed += new EventHandler(ReadAlarm_Completed);

                        // Fill level against 32752 records, so 16376 stored records shows 50.0%.
                        Already.Text = (FindResource("label3") as String) + (Set.total_records * 100.0 / 32752.0).ToString("F1") + "%";
                    }
                    catch (Exception)
                    {
                    }
                    RecieveSp.Clear();
                    break;

                #endregion

                #region Settings_Write
                case _Mode.Settings_Write:
                    Mode = _Mode.Init;
                    // With recording on, the remaining time is (32752 - total_records) * interval,
                    // split into hours, minutes and seconds with no zero padding: 32000 records at
                    // an interval of 2 leave 752 * 2 = 1504, shown as 0:25:4. The shutdown time is
                    // appended when auto shutdown is enabled; with recording off, the same tip14
                    // as for Delete and Alarm_Write is shown.
                    if (Set.enable_records == 1)
                    {
                        int time = (32752 - Set.total_records) * Set.interval;
                        int h = time / 3600;
                        int m = (time % 3600) / 60;
                        int s = (time % 60);
                        string shut = "";
                        if (Set.shut_enable != 0) shut = "; " + FindResource("label8") + Set.auto_shut.ToString();
                        MessageBox.Show(FindResource("tip15") as String + h.ToString() + ":" + m.ToString() + ":" + s.ToString() + shut);
                    }
                    else
                    {
                        MessageBox.Show(FindResource("tip14") as String);
                    }
                    RecieveSp.Clear();
                    break;

                #endregion

                #region Delete
                // The device's reply to a delete only triggers tip14; Data_Device and the charts
                // are left as they are.
                case _Mode.Delete:
                    Mode = _Mode.Init;
                    MessageBox.Show(FindResource("tip14") as String);
                    RecieveSp.Clear();
                    break;

                #endregion

                #region Usb
                // A Usb reply carries nothing to show, so its bytes are only discarded.
                case _Mode.Usb:
                    Mode = _Mode.Init;

                    RecieveSp.Clear();
                    break;

                #endregion

                #region Alarm_Read
                case _Mode.Alarm_Read:
                    Mode = _Mode.Init;
                    try
                    {
                        // A short reply leaves the limits and the switch as they were, rather than
                        // parsing the zero-filled array from the top of this method.
                        ReDatas = RecieveSp.GetRange(0, 16).ToArray();
                    }
                    catch (Exception ) { RecieveSp.Clear(); break; }
                    // checkAla follows enable_alarm, with nonzero meaning on, so the next
                    // SetAlarm_Click sends the same state unless the switch is toggled first.
                    Alarm = Protocol.AnalyseAlarm(ReDatas);
                    AlarmHi.Text = Alarm.alarmH.ToString();
                    AlarmLo.Text = Alarm.alarmL.ToString();
                    if (Alarm.enable_alarm == 0) checkAla = false;
                    else checkAla = true;
                    AlarmSw.Content = Button_Switch(checkAla);
                    RecieveSp.Clear();
                    break;

                #endregion

                #region Alarm_Write
                case _Mode.Alarm_Write:
                    Mode = _Mode.Init;
                    MessageBox.Show(FindResource("tip14") as String);
                    RecieveSp.Clear();
                    break;

                #endregion
                // Init and any other value only reset the mode and clear the buffer.
                default:
                    Mode = _Mode.Init;
                    RecieveSp.Clear();
                    break;
            }
        }

        /// <summary>
        /// Chained from the Settings_Read branch: it switches Mode and requests the alarm block,
        /// whose reply lands in the Alarm_Read branch.
        /// </summary>
        private void ReadAlarm_Completed(object sender, EventArgs e)
        {
            Mode = _Mode.Alarm_Read;
            SendCom(Mode);
        }

        //向COM口發送數據
        private void SendCom(_Mode mode)
        {
            try
            {
                // Real and Download both use ReadPoint and differ only in the source argument.
                // Settings_Write and Alarm_Write serialise the current Set and Alarm, so those
                // fields have to be filled before the call.
                List<byte> SendData = new List<byte>();
                switch (mode)
                {
                    #region Real
                    case _Mode.Real://伺服器主站模式
                        SendData.AddRange(Protocol.ReadPoint(Protocol._FromWhere.real));
                        break;

                    #endregion

                    #region Download
                    case _Mode.Download://伺服器读取数据指令
                        SendData.AddRange(Protocol.ReadPoint(Protocol._FromWhere.memory));
                        break;

                    #endregion

                    #region Settings_Read
                    case _Mode.Settings_Read:
                        SendData.AddRange(Protocol.ReadSettings());
                        break;

                    #endregion

                    #region Settings_Write
                    case _Mode.Settings_Write:
                        SendData.AddRange(Protocol.WriteSettings(Set));
                        break;

                    #endregion

                    #region Delete
                    case _Mode.Delete:
                        SendData.AddRange(Protocol.DeleteMemory());
                        break;

                    #endregion

                    #region Usb
                    case _Mode.Usb:
                        SendData.AddRange(Protocol.USB(UsbConnect));
                        break;

                    #endregion

                    #region Alarm_Read
                    case _Mode.Alarm_Read:
                        SendData.AddRange(Protocol.ReadAlarm());
                        break;

                    #endregion

                    #region Alarm_Write
                    case _Mode.Alarm_Write:
                        SendData.AddRange(Protocol.WriteAlarm(Alarm));
                        break;

                    #endregion
                    // Init reaches this case and leaves SendData empty.
                    default:
                        Mode = _Mode.Init;
                        break;
                }

                if (Sp.IsOpen)
                {
                    // The buffer is emptied before writing so the reply is parsed from index 0 and
                    // no stale bytes are mixed into it. Polling sends from a timer thread, so the
                    // buffer and the controls below are reached through the UI thread's dispatcher.
                    Application.Current.Dispatcher.Invoke(() => RecieveSp.Clear());
                    // The two sleeps hold the calling thread for about 200 ms per command. On the
                    // UI thread this also means the reply's BeginInvoke work cannot run until
                    // SendCom returns, so the buffer cleared above is not refilled while the
                    // command is still being written.
                    Thread.Sleep(100);
                    Sp.Write(SendData.ToArray(), 0, SendData.Count);
                    Thread.Sleep(100);
                }
                else
                {
                    // A closed port is not treated as an error: Mode returns to Init, and the
                    // status and toolbar show the disconnected state.
                    Mode = _Mode.Init;
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        State.Content = Sp.PortName + " " + FindResource("string14");
                        Button_Disconnect();
                        this.IsEnabled = true;
                    });
                }
            }
            catch (Exception )//沒發送成功
            {
                // A failed write stops polling, so no further Real requests are sent, returns Mode
                // to Init and shows text2 together with the disconnected state.
                TimerSend.Stop();
                Mode = _Mode.Init;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    State.Content = Sp.PortName + " " + FindResource("string14");
                    Button_Disconnect();
                    MessageBox.Show(FindResource("text2") as String);
                    this.IsEnabled = true;
                });
            }
        }
        #endregion
        #region 菜单栏按键
        #region MenuOpen菜单
        /// <summary>
        /// Reopens the port dialog with the current port name filled in, and ComButton_Click
        /// reopens the port if the user confirms. After the dialog closes, one Usb connect command
        /// is sent; with no open port it goes through SendCom's closed-port path, and the toolbar
        /// is enabled only when the port is open.
        /// </summary>
        private void MenuOpen_Click(object sender, RoutedEventArgs e)
        {
            if (SetCom == null) SetCom = new Settings();
            SetCom.Com.DropDownOpened += new EventHandler(Com_DropDownOpened);
            SetCom.ComButton.Click += new RoutedEventHandler(ComButton_Click);
            SetCom.Closed += new EventHandler(SetCom_Closed);
            
            ComboBoxItem item = new ComboBoxItem();
            item.Content=Sp.PortName;
            SetCom.Com.Items.Clear();
            SetCom.Com.Items.Add(item);

            SetCom.Com.Text = Sp.PortName;
            SetCom.ShowDialog();
            Mode = _Mode.Usb;
            UsbConnect = Protocol._LinkState.connect;
            SendCom(Mode);
            if (Sp.IsOpen)
                Button_Connect();
        }

        #endregion

        #region MenuClose菜单
        /// <summary>
        /// The disconnect command goes out before Sp.Close, because SendCom writes only to an open
        /// port.
        /// </summary>
        private void MenuClose_Click(object sender, RoutedEventArgs e)
        {
            Mode = _Mode.Usb;
            UsbConnect = Protocol._LinkState.disconnect;
            SendCom(Mode);
            Button_Disconnect();
            TimerSend.Stop();
            State.Content = Sp.PortName + " " + FindResource("string14");
            if (Sp.IsOpen)
                Sp.Close();
        }
        #endregion
        #region MenuAbout菜单
        private void MenuAbout_Click(object sender, RoutedEventArgs e)
        {
            // Both the title and the body come from the active language dictionary.
            MessageBox.Show(FindResource("string29") as String + "\n" + FindResource("string30"), FindResource("string27") as String, MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
        #endregion
        //Menuhelp菜單
        #region Menuhelp菜單
        private void MenuHelp_Click(object sender, RoutedEventArgs e)
        {
            // Opens the manual that matches Lang through the shell's file association; for a Lang
            // other than the two handled nothing is opened, and a missing file shows tip7.
            if (MessageBox.Show(FindResource("tip6") as String, FindResource("string28") as String, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                try
                {
                    if (Lang == "en-us")
                    {
                        if (System.IO.File.Exists(AppDomain.CurrentDomain.BaseDirectory + @"\readme\GT1050 Manual_EN.mht"))
                            System.Diagnostics.Process.Start(AppDomain.CurrentDomain.BaseDirectory + @"\readme\GT1050 Manual_EN.mht");
                        else
                            System.Windows.Forms.MessageBox.Show(FindResource("tip7") as String);
                    }
                    else if (Lang == "zh-cn")
                    {
                        if (System.IO.File.Exists(AppDomain.CurrentDomain.BaseDirectory + @"\readme\GT1050 Manual_CH.mht"))
                            System.Diagnostics.Process.Start(AppDomain.CurrentDomain.BaseDirectory + @"\readme\GT1050 Manual_CH.mht");
                        else
                            System.Windows.Forms.MessageBox.Show(FindResource("tip7") as String);
                    }
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.Message);
                }

            }
        }
        #endregion
        #region MenuChinese菜单
        /// <summary>
        /// The status is matched against the current language's strings before switching, because
        /// after GetLanguage FindResource returns the new language and would no longer match:
        /// string14 gives 1, string12 gives 0, and anything else gives 2. The status is then
        /// rewritten in the new language from that index, without the port name that
        /// ComButton_Click or SendCom put in front of it.
        /// </summary>
        private void MenuChinese_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int j = 0;
                if (State.Content.ToString().Contains(FindResource("string14") as String))
                    j = 1;
                else
                {
                    if (State.Content.ToString().Contains(FindResource("string12") as String))
                        j = 0;
                    else
                        j = 2;
                }
                Lang = "zh-cn";
                SaveLanguage();
                GetLanguage();
                // Rebuilding the toolbar buttons refreshes their labels, which ButtonStyle reads
                // from resources when it builds them.
                if (Sp.IsOpen)
                    Button_Connect();
                else
                    Button_Disconnect();
                switch (j)
                {
                    case 0: State.Content = FindResource("string12") as String;
                        break;
                    case 1: State.Content = FindResource("string14") as String;
                        break;
                    case 2: State.Content = FindResource("string13") as String;
                        break;
                }
                
                Dgv.Columns[0].Header = FindResource("datagrid0") as String;
                Dgv.Columns[1].Header = FindResource("datagrid1") as String;
                Dgv.Columns[2].Header = FindResource("datagrid2") as String;
                Dgv.Columns[3].Header = FindResource("datagrid3") as String;
                Dgv.Columns[4].Header = FindResource("datagrid10") as String;
                Dgv.Columns[5].Header = FindResource("datagrid11") as String;
                Dgv.Columns[6].Header = FindResource("datagrid8") as String;
                Dgv.Columns[7].Header = FindResource("datagrid9") as String;
                Result.Content = "";
                Percent.Content = "";


                // Switching language also stops polling and clears the buffer, the grid and
                // dataSeries0; dataSeries1 keeps its points.
                TimerSend.Stop();
                RecieveSp.Clear();
                Data_Device.Clear();
                dataSeries0.DataPoints.Clear();
                Already.Text = (FindResource("label3") as String) + (Set.total_records * 100.0 / 32752.0).ToString("F1") + "%";

            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
            
        }
        #endregion

        #region MenuEnglish菜单
        /// <summary>
        /// Same steps as MenuChinese_Click with Lang set to "en-us"; the two handlers have to be
        /// kept in step.
        /// </summary>
        private void MenuEnglish_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int j = 0;
                if (State.Content.ToString().Contains(FindResource("string14") as String))
                    j = 1;
                else
                {
                    if (State.Content.ToString().Contains(FindResource("string12") as String))
                        j = 0;
                    else
                        j = 2;
                }
                Lang = "en-us";
                SaveLanguage();
                GetLanguage();
                if (Sp.IsOpen)
                    Button_Connect();
                else
                    Button_Disconnect();
                switch (j)
                {
                    case 0: State.Content = FindResource("string12") as String;
                        break;
                    case 1: State.Content = FindResource("string14") as String;
                        break;
                    case 2: State.Content = FindResource("string13") as String;
                        break;
                }
                Dgv.Columns[0].Header = FindResource("datagrid0") as String;
                Dgv.Columns[1].Header = FindResource("datagrid1") as String;
                Dgv.Columns[2].Header = FindResource("datagrid2") as String;
                Dgv.Columns[3].Header = FindResource("datagrid3") as String;
                Dgv.Columns[4].Header = FindResource("datagrid10") as String;
                Dgv.Columns[5].Header = FindResource("datagrid11") as String;
                Dgv.Columns[6].Header = FindResource("datagrid8") as String;
                Dgv.Columns[7].Header = FindResource("datagrid9") as String;
                Result.Content = "";
                Percent.Content = "";

                TimerSend.Stop();
                RecieveSp.Clear();
                Data_Device.Clear();
                dataSeries0.DataPoints.Clear();
                Already.Text = (FindResource("label3") as String) + (Set.total_records * 100.0 / 32752.0).ToString("F1") + "%";
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
            
        }
        #endregion
        #endregion

        #region 上菜单栏按钮
        /// <summary>
        /// Connected toolbar: Start and Download on, Stop off; each Button_* call rebuilds that
        /// button's image and label to match its new IsEnabled.
        /// </summary>
        public void Button_Connect()
        {
            Start.IsEnabled = true;
            Button_Start(Start.IsEnabled);
            Stop.IsEnabled = false;
            Button_Stop(Stop.IsEnabled);
            Download.IsEnabled = true;
            Button_Download(Download.IsEnabled);

        }
        /// <summary>
        /// Disconnected toolbar with all three buttons off; it also empties RecieveSp, so a partial
        /// reply is dropped whenever the link is shown as down.
        /// </summary>
        public void Button_Disconnect()
        {
            Start.IsEnabled = false;
            Button_Start(Start.IsEnabled);
            Stop.IsEnabled = false;
            Button_Stop(Stop.IsEnabled);
            Download.IsEnabled = false;
            Button_Download(Download.IsEnabled);
            RecieveSp.Clear();
        }
        /// <summary>
        /// Picks the normal or the greyed image by en and takes the label from the active language,
        /// so calling it after a language change also relabels the button.
        /// </summary>
        public void Button_Start(bool en)
        {
            string ImagePath;
            if (en)
                ImagePath = @"pack://application:,,,/Resources/Start.png";
            else
                ImagePath = @"pack://application:,,,/Resources/Start_.png";
            string str = FindResource("button0") as String;
            Start.Content = ButtonStyle(ImagePath, str);
        }

        /// <summary>
        /// Same pattern as Button_Start, with the Stop images and the button1 label.
        /// </summary>
        public void Button_Stop(bool en)
        {
            string ImagePath;
            if (en)
                ImagePath = @"pack://application:,,,/Resources/Stop.png";
            else
                ImagePath = @"pack://application:,,,/Resources/Stop_.png";
            string str = FindResource("button1") as String;
            Stop.Content = ButtonStyle(ImagePath, str);
        }

        /// <summary>
        /// Same pattern as Button_Start, with the Download images and the button2 label.
        /// </summary>
        public void Button_Download(bool en)
        {
            string ImagePath;
            if (en)
                ImagePath = @"pack://application:,,,/Resources/Download.png";
            else
                ImagePath = @"pack://application:,,,/Resources/Download_.png";
            string str = FindResource("button2") as String;
            Download.Content = ButtonStyle(ImagePath, str);
        }

        /// <summary>
        /// Image-only content for the on and off switches; unlike ButtonStyle it has no text label
        /// and no fixed size.
        /// </summary>
        public System.Windows.Controls.StackPanel Button_Switch(bool en)
        {
            string ImagePath;
            if (en)
                ImagePath = @"pack://application:,,,/Resources/btncheckon.png";
            else
                ImagePath = @"pack://application:,,,/Resources/btncheckoff.png";
            Image img = new Image();
            img.Source = new BitmapImage(new Uri(ImagePath, UriKind.Absolute));
            img.Visibility = Visibility.Visible;
            img.Stretch = System.Windows.Media.Stretch.Uniform;
            img.StretchDirection = System.Windows.Controls.StretchDirection.Both;
            StackPanel stack = new StackPanel();
            stack.Orientation = Orientation.Vertical;
            stack.Children.Add(img);
            return stack;
        }

        /// <summary>
        /// Builds toolbar button content: a 40 by 40 image above a centred text label.
        /// </summary>
        public StackPanel ButtonStyle(string imagePath, String str)
        {
            Image img = new Image();
            img.Source = new BitmapImage(new Uri(imagePath, UriKind.RelativeOrAbsolute));
            img.Height = 40;
            img.Width = 40;
            img.Visibility = Visibility.Visible;
            img.Stretch = System.Windows.Media.Stretch.Uniform;


            TextBlock label = new TextBlock();
            label.Text = str;
            label.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            StackPanel stack = new StackPanel();
            stack.Orientation = Orientation.Vertical;
            stack.Children.Add(img);
            stack.Children.Add(label);
            return stack;
        }
        #endregion

        #region 定时器
        /// <summary>
        /// Runs on a thread-pool thread every TimerSend.Interval milliseconds; each tick asks for
        /// one live reading, and the reply is handled in the Real branch of TaskUpdateUI_Completed.
        /// </summary>
        private void TimerSend_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                Mode = _Mode.Real;
                SendCom(Mode);
            }
            catch (Exception)
            {
                TimerSend.Stop();
            }
        }
        #endregion

        #region Start
        /// <summary>
        /// Does nothing unless the port is open. It hides the settings panel, and when it comes
        /// from a download or import view it clears the old rows and both series and shows
        /// DisplayPanel with both charts before polling starts.
        /// </summary>
        private void Start_Click(object sender, RoutedEventArgs e)
        {
            if (Sp.IsOpen)
            {
                Start.IsEnabled = false;
                Button_Start(Start.IsEnabled);
                Stop.IsEnabled = true;
                Button_Stop(Stop.IsEnabled);
                if (Sp.IsOpen)
                    Download.IsEnabled = true;
                else
                    Download.IsEnabled = false;
                Button_Download(Download.IsEnabled);

                if (SetPanel.Visibility == Visibility.Visible)
                    SetPanel.Visibility = Visibility.Hidden;

                if (DisplayPanel.Visibility == Visibility.Hidden)
                {
                    Data_Device.Clear();
                    dataSeries0.DataPoints.Clear();
                    dataSeries1.DataPoints.Clear();

                    DisplayPanel.Visibility = Visibility.Visible;
                    DChart0.SetValue(Grid.RowProperty, 1);

                    DChart1.SetValue(Grid.RowProperty, 2);
                    DChart1.Visibility = Visibility.Visible;
                }
                // Seconds to milliseconds: "5" gives 5000. The field takes at most 3 digits, so
                // the longest interval is 999 s. An entry that is empty or not above zero goes back
                // to 1, as in CloseSet, because int.Parse throws on empty text and Timer.Interval
                // must be above zero; the panel may be left open, so CloseSet need not have run.
                if (!int.TryParse(MeasureInterval.Text, out int seconds) || seconds < 1) MeasureInterval.Text = "1";
                TimerSend.Interval = 1000 * int.Parse(MeasureInterval.Text);

                TimerSend.Start();
            }
        }
        #endregion

        #region Stop
        /// <summary>
        /// Stops polling and returns to Init; Start is enabled only if the port is still open,
        /// while Download is always enabled again.
        /// </summary>
        private void Stop_Click(object sender, RoutedEventArgs e)
        {
            if (Sp.IsOpen)
                Start.IsEnabled = true;
            else
                Start.IsEnabled = false;
            Button_Start(Start.IsEnabled);
            Stop.IsEnabled = false;
            Button_Stop(Stop.IsEnabled);

            TimerSend.Stop();
            Download.IsEnabled = true;
            Button_Download(Download.IsEnabled);
            RecieveSp.Clear();

            Mode = _Mode.Init;
        }
        #endregion

        /// <summary>
        /// Fires once, a second after a download request, and stops itself first so it does not
        /// tick again. If no byte has arrived by then, TaskUpdateUI_Completed runs in Download mode
        /// with an empty buffer, which hides the progress bar and enables the window and buttons
        /// again.
        /// </summary>
        private void TimerReset_Elapsed(object sender, ElapsedEventArgs e)
        {
            TimerReset.Stop();
            if (RecieveSp.Count == 0)
            {
                var task = Application.Current.Dispatcher.BeginInvoke(
                        (Action)(() =>
                        {
                            Application.Current.MainWindow.Name = "Main";
                        }));
                task.Completed += new EventHandler(TaskUpdateUI_Completed);
            }
        }

        #region Download
        /// <summary>
        /// Starts a download: polling stops, the grid and dataSeries0 are cleared, and the view
        /// switches to the first chart alone with the progress bar reset to zero, which
        /// ProgressTask_Completed relies on to size the maximum.
        /// </summary>
        private void Download_Click(object sender, RoutedEventArgs e)
        {
            if (SetPanel.Visibility == Visibility.Visible)
                SetPanel.Visibility = Visibility.Hidden;
            Download.IsEnabled = false;
            Button_Download(Download.IsEnabled);
            Start.IsEnabled = false;
            Button_Start(Start.IsEnabled);
            Stop.IsEnabled = false;
            Button_Stop(Stop.IsEnabled);

            TimerSend.Stop();
            RecieveSp.Clear();
            Data_Device.Clear();
            dataSeries0.DataPoints.Clear();

            DisplayPanel.Visibility = Visibility.Hidden;
            DChart0.SetValue(Grid.RowProperty, 0);
            DChart1.Visibility = Visibility.Hidden;
            Progress.Visibility = Visibility.Visible;
            Progress.Value = 0;
            Percent.SetValue(Grid.ColumnProperty, 2);
            Mode = _Mode.Download;
            // Disabled before the send so the user cannot start another request before the reply;
            // a failed send, TimerReset or the final progress update enables it again.
            this.IsEnabled = false;
            SendCom(Mode);
            // The one-second watchdog starts only after SendCom returns, which itself takes about
            // 200 ms.
            TimerReset.Interval = 1000;
            TimerReset.Start();
        }
        #endregion
        
        #region Close
        /// <summary>
        /// Clears the displayed readings and both charts and stops polling, but leaves the panels
        /// and chart layout as they are.
        /// </summary>
        private void Close__Click(object sender, RoutedEventArgs e)
        {
            if (Sp.IsOpen)
            {
                Start.IsEnabled = true;
            }
            else
            {
                Start.IsEnabled = false;
            }
            Button_Start(Start.IsEnabled);
            Stop.IsEnabled = false;
            Button_Stop(Stop.IsEnabled);

            TimerSend.Stop();
            RecieveSp.Clear();
            Data_Device.Clear();
            dataSeries0.DataPoints.Clear();
            dataSeries1.DataPoints.Clear();
        }
        #endregion

        #region Import
        /// <summary>
        /// Loads readings from an .xls file into the grid and charts, replacing what was shown. The
        /// column names must match those Export_Click writes, and NO and Illumination must parse as
        /// numbers in the current culture; otherwise the import stops with a message and keeps the
        /// rows already added.
        /// </summary>
        private void Import_Click(object sender, RoutedEventArgs e)
        {
            
            try
            {
                if (Sp.IsOpen)
                {
                    Start.IsEnabled = true;
                }
                else
                {
                    Start.IsEnabled = false;
                }
                Button_Start(Start.IsEnabled);
                Stop.IsEnabled = false;
                Button_Stop(Stop.IsEnabled);

                TimerSend.Stop();
                RecieveSp.Clear();

                DisplayPanel.Visibility = System.Windows.Visibility.Hidden;
                DChart0.SetValue(Grid.RowProperty, 0 );
                DChart1.SetValue(Grid.RowProperty, 1);
                DChart1.Visibility = Visibility.Visible;

                Excel excel = new Excel("", "");


                System.Windows.Forms.OpenFileDialog openfile = new System.Windows.Forms.OpenFileDialog();

                openfile.Filter = "Excel(*.xls)|*.xls";//只打开xls格式文件

                openfile.RestoreDirectory = true;

                if (openfile.ShowDialog() == System.Windows.Forms.DialogResult.OK)

                {
                    DataTable dt = excel.Import(openfile.FileName);
                    // The table's first row is removed before any row is read, so it never reaches
                    // the grid.
                    dt.Rows.RemoveAt(0);
                    Data_Device.Clear();
                    dataSeries0.DataPoints.Clear();
                    dataSeries1.DataPoints.Clear();
                    Protocol._Member m;
                    DataPoint dbPoint;
                    DataPoint dbPoint1;
                    foreach (DataRow dr in dt.Rows)
                    {
                        m = new Protocol._Member();
                        m.NO = int.Parse(dr["NO"].ToString());
                        m.Main_Value = dr["Illumination"].ToString();
                        m.Main_Unit = dr["Ill_Unit"].ToString();
                        m.Main_Mode = dr["Ill_Mode"].ToString();
                        m.Tem_Value = dr["Temperature"].ToString();
                        m.Tem_Unit = dr["Tem_Unit"].ToString();
                        m.Time = dr["Time"].ToString();
                        m.Date = dr["Date"].ToString();
                        Data_Device.Add(m);
                        dbPoint = new DataPoint();
                        dbPoint.XValue = m.NO;
                        dbPoint.YValue = double.Parse(m.Main_Value);
                        dataSeries0.RenderAs = RenderAs.QuickLine;
                        dataSeries0.DataPoints.Add(dbPoint);
                        // A row with an empty temperature still gets a grid row and a Main_Value
                        // point, but no temperature point.
                        if (m.Tem_Value != "")
                        {
                            dbPoint1 = new DataPoint();
                            dbPoint1.XValue = m.NO;
                            dbPoint1.YValue = double.Parse(m.Tem_Value);
                            dataSeries1.RenderAs = RenderAs.QuickLine;
                            dataSeries1.DataPoints.Add(dbPoint1);
                        }
                    }

                    Result.Content = (FindResource("button6") as String) + " " + openfile.FileName;
                    openfile = null;
                }
                else
                {
                    openfile = null;
                }
                
            }

            catch (Exception ex)

            {

                System.Windows.Forms.MessageBox.Show(ex.Message);

            }
        }

        #endregion

        #region Export
        /// <summary>
        /// Writes every row of Data_Device, in grid order, to an .xls file with the same eight
        /// column names that Import_Click reads.
        /// </summary>
        private void Export_Click(object sender, RoutedEventArgs e)
        {
            
            try
            {
                if (Sp.IsOpen)
                {
                    Start.IsEnabled = true;
                }
                else
                {
                    Start.IsEnabled = false;
                }
                Button_Start(Start.IsEnabled);
                Stop.IsEnabled = false;
                Button_Stop(Stop.IsEnabled);
                TimerSend.Stop();
                RecieveSp.Clear();

                // The computer name from the environment is passed both to the Excel constructor
                // and to Export as its path argument.
                string path = System.Environment.GetEnvironmentVariable("computername");
                Excel excel = new Excel(path, "");

                System.Windows.Forms.SaveFileDialog savefile = new System.Windows.Forms.SaveFileDialog();

                savefile.Filter = "Excel(*.xls)|*.xls";//只保存为xls格式文件
                savefile.RestoreDirectory = true;

                if (savefile.ShowDialog() == System.Windows.Forms.DialogResult.OK)

                {
                    DataTable dt = new DataTable();
                    dt.Columns.Add("NO");
                    dt.Columns.Add("Illumination");
                    dt.Columns.Add("Ill_Unit");
                    dt.Columns.Add("Ill_Mode");
                    dt.Columns.Add("Temperature");
                    dt.Columns.Add("Tem_Unit");
                    dt.Columns.Add("Time");
                    dt.Columns.Add("Date");
                    // os is refilled with all eight values for each member before its row is
                    // added.
                    Object[] os = new Object[8];
                    foreach (Protocol._Member m in Data_Device)
                    {
                        os[0] = m.NO;
                        os[1] = m.Main_Value;
                        os[2] = m.Main_Unit;
                        os[3] = m.Main_Mode;
                        os[4] = m.Tem_Value;
                        os[5] = m.Tem_Unit;
                        os[6] = m.Time;
                        os[7] = m.Date;
                        dt.Rows.Add(os);
                    }


                    excel.Export(dt, path, savefile.FileName);
                    Result.Content = (FindResource("button7") as String) + " " + savefile.FileName;
                    savefile = null;
                }
                else
                {
                    savefile = null;
                }
            }

            catch (Exception ex)

            {

                System.Windows.Forms.MessageBox.Show(ex.Message);

            }
            
        }
        #endregion

        #region Delete
        /// <summary>
        /// Sends the delete-memory command; the device's answer is handled in the Delete branch of
        /// TaskUpdateUI_Completed.
        /// </summary>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            Mode = _Mode.Delete;
            SendCom(Mode);
        }
        #endregion
        #region Settings
        /// <summary>
        /// Opens the settings panel and starts a read of the device settings, whose reply fills the
        /// panel and chains an alarm read. Download stays disabled until CloseSet_Click rebuilds
        /// the toolbar.
        /// </summary>
        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            
            Download.IsEnabled = false;
            Button_Download(Download.IsEnabled);
            if (Sp.IsOpen)
                Start.IsEnabled = true;
            else
                Start.IsEnabled = false;
            Button_Start(Start.IsEnabled);
            Stop.IsEnabled = false;
            Button_Stop(Stop.IsEnabled);

            TimerSend.Stop();

            Mode = _Mode.Settings_Read;
            SendCom(Mode);

            SetPanel.Visibility = Visibility.Visible;
        }
        #endregion

        #region Quit
        /// <summary>
        /// Same disconnect-then-exit sequence as MainWindow_Closed, with TimerSend closed first.
        /// </summary>
        private void Quit_Click(object sender, RoutedEventArgs e)
        {
            Mode = _Mode.Usb;
            UsbConnect = Protocol._LinkState.disconnect;
            SendCom(Mode);
            TimerSend.Close();
            this.Close();
            
            Environment.Exit(0);
        }
        #endregion

        #region 下菜单栏
        #region Shutdown时间设置
        /// <summary>
        /// Filters typed characters for the shutdown field. The pattern matches anything other than
        /// digits, dots and hyphens, and dots and hyphens are refused separately, so only digits
        /// pass. Text.Length is the length before the new character, so a third digit is refused,
        /// matching the 2 in the message; a refused key also clears the field.
        /// </summary>
        private void Shutdown_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex re = new Regex("[^0-9.-]+");
            if (re.IsMatch(e.Text) || Shutdown.Text.Length > 1 || e.Text == "." || e.Text == "-")
            {
                e.Handled = true;
                MessageBox.Show(FindResource("tip10") as String + " 2 " + FindResource("tip11"), "", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                Shutdown.Text = "";
            }
        }
        #endregion

        #region Interval时间设置
        /// <summary>
        /// Same filter for the storage interval; Length &gt; 3 allows up to four digits, which
        /// always fit the ushort parse in SetStorage_Click.
        /// </summary>
        private void Interval_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex re = new Regex("[^0-9.-]+");
            if (re.IsMatch(e.Text) || Interval.Text.Length > 3 || e.Text == "." || e.Text == "-")
            {
                e.Handled = true;
                MessageBox.Show(FindResource("tip10") as String + " 4 " + FindResource("tip11"), "", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                Interval.Text = "";
            }
        }
        #endregion

        #region Switch
        /// <summary>
        /// Only flips the displayed recording switch; nothing is sent until SetStorage_Click.
        /// </summary>
        private void Switch_Click(object sender, RoutedEventArgs e)
        {
            check = !check;
            Switch.Content = Button_Switch(check);
        }
        #endregion

        #region CloseSet
        /// <summary>
        /// Hides the settings panel and turns an empty or "0" polling interval into 1; rebuilding
        /// the toolbar from the port state re-enables Download after Settings_Click disabled it.
        /// </summary>
        private void CloseSet_Click(object sender, RoutedEventArgs e)
        {
            SetPanel.Visibility = Visibility.Hidden;
            if (MeasureInterval.Text == "" || MeasureInterval.Text == "0") MeasureInterval.Text = "1";
            if (Sp.IsOpen)
                Button_Connect();
            else
                Button_Disconnect();
        }
        #endregion

        #region SetStorage
        /// <summary>
        /// Copies the panel into Set and writes it to the device. An empty shutdown field becomes
        /// 10, "0" turns auto shutdown off, and the two digits the filter allows always fit
        /// byte.Parse; an empty or "0" interval becomes 1. The reply is handled in the
        /// Settings_Write branch, which estimates the remaining recording time from these values.
        /// </summary>
        private void SetStorage_Click(object sender, RoutedEventArgs e)
        {
            if (Shutdown.Text == "") Shutdown.Text = "10";
            if (Shutdown.Text == "0")
            {
                AutoShut.IsChecked = false;
                Shutdown.IsEnabled = false;
            }
            if (Interval.Text == "0" || Interval.Text == "") Interval.Text = "1";
            Set.auto_shut = byte.Parse(Shutdown.Text);

            if (AutoShut.IsChecked == true)
                Set.shut_enable = 1;
            else
                Set.shut_enable = 0;

            Set.interval = ushort.Parse(Interval.Text);
            if (check)
                Set.enable_records = 1;
            else
                Set.enable_records = 0;

            Mode = _Mode.Settings_Write;
            SendCom(Mode);

        }
        #endregion
        #endregion

        #region 测量周期设置
        /// <summary>
        /// Polling interval filter; Length &gt; 2 allows up to three digits, the 999-second ceiling
        /// Start_Click relies on.
        /// </summary>
        private void MeasureInterval_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex re = new Regex("[^0-9.-]+");
            if (re.IsMatch(e.Text) || MeasureInterval.Text.Length > 2 || e.Text == "." || e.Text == "-")
            {
                e.Handled = true;
                MessageBox.Show(FindResource("tip10") as String + " 3 " + FindResource("tip11"), "", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                MeasureInterval.Text = "";
            }
        }
        #endregion

        #region AlarmHi设置
        /// <summary>
        /// Alarm limit filter: digits and dots are accepted and hyphens are not, with up to six
        /// characters, such as "200000" or "1500.5". A refused key resets the field to 10000.
        /// </summary>
        private void AlarmHi_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex re = new Regex("[^0-9.-]+");
            if (re.IsMatch(e.Text) || AlarmHi.Text.Length > 5 || e.Text == "-")
            {
                e.Handled = true;
                MessageBox.Show(FindResource("tip9") as String + "0.0~200000", "", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                AlarmHi.Text = "10000";
            }
        }
        #endregion

        #region AlarmLo设置
        /// <summary>
        /// Same filter as AlarmHi, except that a refused key resets the field to 0.0.
        /// </summary>
        private void AlarmLo_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex re = new Regex("[^0-9.-]+");
            if (re.IsMatch(e.Text) || AlarmLo.Text.Length > 5 || e.Text == "-")
            {
                e.Handled = true;
                MessageBox.Show(FindResource("tip9") as String + "0.0~200000", "", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                AlarmLo.Text = "0.0";
            }
        }
        #endregion

        #region AlarmSw
        /// <summary>
        /// Only flips the displayed alarm switch; nothing is sent until SetAlarm_Click.
        /// </summary>
        private void AlarmSw_Click(object sender, RoutedEventArgs e)
        {
            checkAla = !checkAla;
            AlarmSw.Content = Button_Switch(checkAla);
        }
        #endregion

        #region SetAlarm
        /// <summary>
        /// Validates both limits and writes them with the alarm switch. When the culture's currency
        /// decimal separator is a comma, typed dots are turned into commas so Double.Parse in that
        /// culture reads them. Each limit must lie within 0 to 200000 and the high limit must be at
        /// least the low one, so high 150 with low 200 shows warning1 and clears the high field. An
        /// entry that cannot be parsed ends in the catch with the exception message.
        /// </summary>
        private void SetAlarm_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string separator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator;
                string ah;
                string al;
                if (separator == ",")
                {
                    ah = AlarmHi.Text.Replace('.', ',');
                    al = AlarmLo.Text.Replace('.', ',');
                }
                else
                {
                    ah = AlarmHi.Text;
                    al = AlarmLo.Text;
                }

                double ah1 = System.Double.Parse(ah);
                // Both fields are rewritten with one decimal before the range checks, so even a
                // value that is then rejected appears reformatted.
                AlarmHi.Text = ah1.ToString("F1");
                double al1 = System.Double.Parse(al);
                AlarmLo.Text = al1.ToString("F1");
                if (ah1 > 200000 || ah1 < 0)
                {
                    MessageBox.Show(FindResource("warning0") as String + FindResource("tip16"), "", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    AlarmHi.Text = "10000";
                    return;
                }
                if (al1 > 200000 || al1 < 0)
                {
                    MessageBox.Show(FindResource("warning0") as String + FindResource("tip16"), "", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    AlarmLo.Text = "0.0";
                    return;
                }
                if (ah1 < al1)
                {
                    MessageBox.Show(FindResource("warning1") as String, "", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    AlarmHi.Text = "";
                    return;
                }
                
                Alarm.alarmH = ah1;
                Alarm.alarmL = al1;
                if (checkAla) Alarm.enable_alarm = 1;
                else Alarm.enable_alarm = 0;

                Mode = _Mode.Alarm_Write;
                SendCom(Mode);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            
        }

        #endregion

        #region AutoShut开关
        /// <summary>
        /// Enables the minutes field only while auto shutdown is checked.
        /// </summary>
        private void AutoShut_Click(object sender, RoutedEventArgs e)
        {
            
            if (AutoShut.IsChecked == true)
            {
                Shutdown.IsEnabled = true;
            }
            else
            {
                Shutdown.IsEnabled = false;
            }
        }
        #endregion

        #region 设置语言相关函数
        /// <summary>
        /// Thin wrappers over the kernel32 language queries declared at the top of the class.
        /// </summary>
        static public ushort UserDefaultUILanguage
        {
            get
            {
                return GetUserDefaultUILanguage();
            }
        }
        static public ushort UserDefaultLangID
        {
            get
            {
                return GetUserDefaultLangID();
            }
        }
        static public ushort SystemDefaultLangID
        {
            get
            {
                return GetSystemDefaultLangID();
            }
        }

        /// <summary>
        /// Reads the saved language. If reading fails, including a null value whose Trim throws,
        /// Lang is left as it was. An empty or null result falls back to zh-cn when the user UI
        /// language id is 0x0804 and to en-us otherwise, and the chosen dictionary is then
        /// activated.
        /// </summary>
        private void GetLanguage()
        {
            try
            {
                Lang = GT1050.Properties.Settings.Default.Language.Trim();
            }
            catch (Exception)
            { }

            if (Lang == "" || Lang == null)
            {
                if (UserDefaultUILanguage == 0x0804)
                    Lang = "zh-cn";
                else
                    Lang = "en-us";
            }
            UpdateLanguage();
        }
        /// <summary>
        /// Persists Lang for the next start; any save error is ignored.
        /// </summary>
        private void SaveLanguage()
        {
            try
            {
                GT1050.Properties.Settings.Default.Language = Lang;
                GT1050.Properties.Settings.Default.Save();
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Activates a language by moving its dictionary to the end of the merged list, where WPF
        /// resource lookup finds it before the earlier dictionaries, so its strings win. Only
        /// dictionaries already merged are found, matched on the source text "{Lang}.xaml"; an
        /// unknown Lang falls back to en-us.xaml, and if neither is present nothing changes.
        /// </summary>
        static public void UpdateLanguage()
        {
            var dictList = new List<ResourceDictionary>();
            foreach (ResourceDictionary d in Application.Current.Resources.MergedDictionaries)
            {
                dictList.Add(d);
            }

            string requestedLanguage = string.Format(@"{0}.xaml", Lang);
            var resourceDictionary = dictList.FirstOrDefault(d => d.Source.OriginalString.Equals(requestedLanguage));
            if (resourceDictionary == null)
            {
                requestedLanguage = @"en-us.xaml";
                resourceDictionary = dictList.FirstOrDefault(d => d.Source.OriginalString.Equals(requestedLanguage));
            }
            if (resourceDictionary != null)
            {
                Application.Current.Resources.MergedDictionaries.Remove(resourceDictionary);
                Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
            }
        }

        #endregion
    }
}
