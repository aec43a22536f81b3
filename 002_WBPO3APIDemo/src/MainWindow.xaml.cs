/*
 * Drives a blood pressure monitor through the WBP_O3 library from a WPF window. A key typed by the
 * user creates the shared static device object o3, and a Bluetooth discovery dialog can later
 * replace it with a BLE-connected one built from the same key. The send button issues the one
 * command picked in comboBox1. Each command stops on a null reply or a NACK; otherwise it casts
 * callBack.Data to that command's result type and shows it in richTextBox1. Results are printed by
 * reflection through PrintAllProperties and PrintAllPropertiesToTemp, which call each other
 * recursively and share the sb builder and the 縮排 indentation counter.
 */
namespace WBP_O3_API_Demo
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using Connection;
    using Connection.Class;
    using WBP_O3;
    using static Connection.Connection;
    using D = WBP_O3.Class;

    /// <summary>
    /// Choice read back from the discovery dialog after it closes; Button_BLE_Click acts on
    /// Connect, Disconnect, Pair and Unpair and does nothing for None.
    /// </summary>
    public enum BLEAction { None, Connect, Disconnect, Pair, Unpair };

    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Reply command byte that an ABPM settings write is compared against; only an exact match
        /// prints "Write Success!", and any other reply that is not NACK leaves the box as it was.
        /// </summary>
        private const byte ABPMSettingWriteReply = 8;
        /// <summary>
        /// Reply command byte that a time write is compared against; only an exact match prints the
        /// sync message.
        /// </summary>
        private const byte TimeWriteReply = 13;

        /// <summary>
        /// Shared device object. Button2_Click creates it first, and Button_BLE_Click disposes and
        /// replaces it on each BLE connect or disconnect. Commands go through it cast to
        /// Connection.
        /// </summary>
        private static global::WBP_O3.WBP_O3 o3;
        /// <summary>
        /// Key text captured once by Button2_Click and passed to every WBP_O3 constructed later in
        /// Button_BLE_Click.
        /// </summary>
        private string key = "";
        /// <summary>
        /// Indentation width in spaces, used through IntToSpace for every printed property line; it
        /// is raised by 2 around each nested list or object and lowered again afterwards, so each
        /// nesting level prints two spaces deeper.
        /// </summary>
        private int 縮排 = 0;

        public MainWindow()
        {
            this.Closing += new System.ComponentModel.CancelEventHandler(this.Form_Closing);

            InitializeComponent();

            // The title pairs this program's name and version with the name and version of the
            // assembly that holds WBP_O3, both read at run time by reflection.
            Assembly apAssembly = Assembly.GetExecutingAssembly();
            AssemblyName asAssembly = Assembly.GetAssembly(typeof(global::WBP_O3.WBP_O3)).GetName();
            this.Title = $"{apAssembly.GetName().Name}  v{apAssembly.GetName().Version.ToString()}           {asAssembly.Name}  v{asAssembly.Version}";
        }

        /// <summary>
        /// Sets the starting choices: the first command in comboBox1 and index 1 in comboBox3,
        /// which case 1 passes on as data format 1.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            comboBox1.SelectedIndex = 0;
            comboBox3.SelectedIndex = 1;
        }

        private void Form_Closing(object sender, CancelEventArgs e)
        {
        }

        /// <summary>
        /// Clears the device path and disables sending, marshalled to the UI thread through
        /// Dispatcher.Invoke so it can be raised from any thread; Button_BLE_Click also calls it
        /// directly when a BLE connect fails. Any exception from the update is ignored.
        /// </summary>
        void O3_OnDisConnected()
        {
            try
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    Label_DevicePath.Content = "";
                    button_Send.IsEnabled = false;
                }));
            }
            catch { }
        }

        /// <summary>
        /// Shows the connection's DevicePath and enables sending on the UI thread; unlike the
        /// disconnect handler, it does not catch exceptions.
        /// </summary>
        void O3_OnConnected()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                Label_DevicePath.Content = ((Connection)o3).DevicePath;
                button_Send.IsEnabled = true;
            }));
        }

        /// <summary>
        /// Every case sends one request and waits for the reply through Connection.SendMessage,
        /// then checks the reply's CMD byte. A null reply means none arrived, and NACK means the
        /// device refused. Only after both checks is Data cast to the type that command returns.
        /// </summary>
        private void Button_Send_Click(object sender, EventArgs e)
        {
            Command callBack;
            // This local builder hides the field of the same name, so the text built in case 3
            // never mixes with the printers' shared buffer.
            StringBuilder sb = new StringBuilder();
            switch (comboBox1.SelectedIndex)
            {
                // Reads the list of stored records. Every record is printed, but comboBox2 offers
                // only records whose Condition is Measured_Anded and whose CSBP is above zero, and
                // case 1 reads from that list.
                case 0:
                    //讀BPM數據的 index
                    callBack = ((Connection)o3).SendMessage(SendMessage.ToCommand.dataReadAll());
                    if (callBack == null)
                    {
                        richTextBox1.Document.Blocks.Clear();
                        richTextBox1.Document.Blocks.Add(new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run("No call back,Please try again")));
                        return;
                    }

                    if (callBack.CMD == (byte)CommandList.NACK)
                    {
                        Extention.SetText(richTextBox1, "NACK");
                        return;
                    }

                    // Emptied first so that indexes from an earlier read do not stay in the list.
                    comboBox2.Items.Clear();
                    var datas = (List<D.MData>)callBack.Data;
                    //跳過無測量紀錄的index
                    datas.Where(x => x.Condition == (byte)global::WBP_O3.Enum.DataCondition.Measured_Anded && x.CSBP > 0)
                        .ToList()
                        .ForEach(x => {  comboBox2.Items.Add(x.Index); });
                    // Any exception here is ignored. When no record passed the filter, comboBox2
                    // has no selection, and case 1 then asks the user to pick an id.
                    try { comboBox2.SelectedIndex = 0; } catch { }

                    PrintAllProperties(datas);
                    break;
                case 1:
                    //讀BPM數據
                    if (comboBox2.SelectedIndex == -1)
                    {
                        Extention.SetText(richTextBox1, "Select a id in combobox first.");
                        return;
                    }
                    // Maps comboBox3 to a DataFormat: indexes 0 and 1 pass through unchanged and
                    // index 2 becomes 3, so format 2 is never requested. Example: index 2 → 3 →
                    // byte 3 → int 3 → DataFormat 3.
                    callBack = ((Connection)o3).SendMessage(SendMessage.ToCommand.dataRead((int)comboBox2.SelectedItem, (global::WBP_O3.Enum.DataFormat)(int)(byte)(comboBox3.SelectedIndex == 2 ? 3 : comboBox3.SelectedIndex)));
                    if (callBack == null)
                    {
                        Extention.SetText(richTextBox1, "No call back,Please try again");
                        return;
                    }

                    if (callBack.CMD == (byte)CommandList.NACK)
                    {
                        Extention.SetText(richTextBox1, "NACK");
                        return;
                    }

                    D.Data data = (D.Data)callBack.Data;
                    PrintAllProperties(data);
                    break;
                // Erases the stored records; any reply that is neither null nor NACK counts as
                // done.
                case 2:
                    //清除所有數據
                    callBack = ((Connection)o3).SendMessage(SendMessage.ToCommand.DataClear());
                    if (callBack == null)
                    {
                        Extention.SetText(richTextBox1, "No call back,Please try again");
                        return;
                    }

                    if (callBack.CMD == (byte)CommandList.NACK)
                    {
                        Extention.SetText(richTextBox1, "NACK");
                        return;
                    }
                    Extention.SetText(richTextBox1, "Memory have clear!");
                    break;

                // Reads the user information and formats each field on its own line, showing
                // FMDate as year-month-day only.
                case 3:
                    //讀userInfo
                    callBack = ((Connection)o3).SendMessage(SendMessage.ToCommand.userInfoRead());
                    if (callBack == null)
                    {
                        Extention.SetText(richTextBox1, "No call back,Please try again");
                        return;
                    }

                    if (callBack.CMD == (byte)CommandList.NACK)
                    {
                        Extention.SetText(richTextBox1, "NACK");
                        return;
                    }

                    D.UserInfo ui = (D.UserInfo)callBack.Data;
                    sb.AppendLine($"UserID:{ui.UserID}");
                    sb.AppendLine($"Protocal ID:{ui.ProtocolID}");
                    sb.AppendLine($"Max memory:{ui.MaxMemory}");
                    sb.AppendLine($"IHB:{ui.IHB}");
                    sb.AppendLine($"Firewall version:{ui.FMVersion}");
                    sb.AppendLine($"Firewall Date:{ui.FMDate.ToString("yyyy-MM-dd")}");
                    sb.AppendLine($"CBP:{ui.CBP}");
                    sb.AppendLine($"Voltage:{ui.BatteryVoltage} V");
                    sb.AppendLine($"arrhythmiaDisplay:{ui.arrhythmiaDisplay.ToString()}");
                    sb.AppendLine($"AFIB:{ui.Afib}");

                    Extention.SetText(richTextBox1, sb.ToString());
                    // Copies the current id into the edit box so that case 4 starts from the value
                    // the device holds.
                    textBox_NewID.Text = ui.UserID;
                    break;
                // Writes the text of textBox_NewID as the new user id.
                case 4:
                    //寫UserID
                    callBack = ((Connection)o3).SendMessage(SendMessage.ToCommand.userIDWrite(textBox_NewID.Text));
                    if (callBack == null)
                    {
                        Extention.SetText(richTextBox1, "No call back,Please try again");
                        return;
                    }
                    if (callBack.CMD == (byte)CommandList.NACK)
                    {
                        Extention.SetText(richTextBox1, "NACK");
                        return;
                    }
                    // Only an ACK prints a confirmation; any other reply leaves the box unchanged.
                    if (callBack.CMD == (byte)CommandList.ACK)
                    {
                        Extention.SetText(richTextBox1, "New ID have writed");
                        return;
                    }

                    break;
                // Reads the ABPM settings, prints them, and loads every value into the edit boxes
                // so that case 6 can change them and write them back.
                case 5:
                    //讀ABPM設定資料
                    callBack = ((Connection)o3).SendMessage(SendMessage.ToCommand.settingRead_ABPM());
                    if (callBack == null)
                    {
                        Extention.SetText(richTextBox1, "No call back,Please try again");
                        return;
                    }

                    if (callBack.CMD == (byte)CommandList.NACK)
                    {
                        Extention.SetText(richTextBox1, "NACK");
                        return;
                    }
                    D.Setting_ABPM sa = (D.Setting_ABPM)callBack.Data;
                    PrintAllProperties(sa);

                    textBox1.Text = sa.ABPMStart_1.ToString();
                    textBox2.Text = sa.ABPMEnd_1.ToString();
                    textBox3.Text = sa.ABPMInt_1.ToString();
                    textBox4.Text = sa.ABPMInt_2.ToString();
                    // Each boolean maps to a combo index, true to 1 and false to 0; case 6 reads
                    // index 1 back as true, so a read followed by a write keeps the flags
                    // unchanged.
                    comboBox4.SelectedIndex = sa.CBP_zone1_meas_off ? 1 : 0;
                    comboBox5.SelectedIndex = sa.CBP_zone2_meas_off ? 1 : 0;
                    textBox5.Text = sa.CBPInt_1.ToString();
                    textBox6.Text = sa.CBPInt_2.ToString();
                    textBox7.Text = sa.HI_infPressure.ToString();
                    comboBox6.SelectedIndex = sa.SW_checkhide ? 1 : 0;
                    comboBox7.SelectedIndex = sa.SW_SEL_silent ? 1 : 0;

                    break;
                case 6:
                    //寫ABPM設定資料
                    D.Setting_ABPM wax;
                    try
                    {
                        // int.Parse also throws on values outside the int range, such as
                        // 99999999999, and that also lands in the catch; a combo with no selection
                        // (index -1) gives false.
                        wax = new D.Setting_ABPM
                        {
                            ABPMStart_1 = int.Parse(textBox1.Text),
                            ABPMEnd_1= int.Parse(textBox2.Text),
                            ABPMInt_1 = int.Parse(textBox3.Text),
                            ABPMInt_2 = int.Parse(textBox4.Text),
                            CBP_zone1_meas_off = comboBox4.SelectedIndex == 1,
                            CBP_zone2_meas_off = comboBox5.SelectedIndex == 1,
                            CBPInt_1 = int.Parse(textBox5.Text),
                            CBPInt_2 = int.Parse(textBox6.Text),
                            HI_infPressure = int.Parse(textBox7.Text),
                            SW_checkhide = comboBox6.SelectedIndex == 1,
                            SW_SEL_silent = comboBox7.SelectedIndex == 1
                        };
                    }
                    catch (Exception ex)
                    {
                        // A setting box is empty or does not hold a whole number; nothing is sent.
                        Extention.SetText(richTextBox1, ex.Message);
                        return;
                    }

                    // The values are shown before the write, with PrintAllProperties appending
                    // below this header; the reply replaces them with a status line only on null,
                    // NACK or the expected reply byte.
                    Extention.SetText(richTextBox1, "ABPM setting had been set to:\r\n");
                    PrintAllProperties(wax, true);

                    callBack = ((Connection)o3).SendMessage(SendMessage.ToCommand.settingWrite_ABPM(wax));
                    if (callBack == null)
                    {
                        Extention.SetText(richTextBox1, "No call back,Please try again");
                        return;
                    }

                    if (callBack.CMD == (byte)CommandList.NACK)
                    {
                        Extention.SetText(richTextBox1, "NACK");
                        return;
                    }
                    if (callBack.CMD == ABPMSettingWriteReply)
                    {
                        Extention.SetText(richTextBox1, "Write Success!");
                        return;
                    }

                    break;
                // Reads the device id and information and prints all of its properties.
                case 7:
                    //讀DeviceInfo
                    callBack = ((Connection)o3).SendMessage(SendMessage.ToCommand.deviceIDRead());
                    if (callBack == null)
                    {
                        Extention.SetText(richTextBox1, "No call back,Please try again");
                        return;
                    }

                    if (callBack.CMD == (byte)CommandList.NACK)
                    {
                        Extention.SetText(richTextBox1, "NACK");
                        return;
                    }
                    D.DeviceID_and_Info dai = (D.DeviceID_and_Info)callBack.Data;
                    PrintAllProperties(dai);
                    break;

                case 8:
                    //讀時間
                    callBack = ((Connection)o3).SendMessage(SendMessage.ToCommand.timeRead());
                    if (callBack == null)
                    {
                        Extention.SetText(richTextBox1, "No call back,Please try again");
                        return;
                    }

                    if (callBack.CMD == (byte)CommandList.NACK)
                    {
                        Extention.SetText(richTextBox1, "NACK");
                        return;
                    }
                    // This reply's Data is a DateTime, printed to the second.
                    DateTime time = (DateTime)callBack.Data;
                    Extention.SetText(richTextBox1, time.ToString("yyyy-MM-dd HH:mm:ss"));
                    break;
                case 9:
                    //寫時間
                    callBack = ((Connection)o3).SendMessage(SendMessage.ToCommand.timeWrite(DateTime.Now));
                    if (callBack == null)
                    {
                        Extention.SetText(richTextBox1, "No call back,Please try again");
                        return;
                    }

                    if (callBack.CMD == (byte)CommandList.NACK)
                    {
                        Extention.SetText(richTextBox1, "NACK");
                        return;
                    }

                    if (callBack.CMD == TimeWriteReply)
                    {
                        Extention.SetText(richTextBox1, "Time had been sync");
                        return;
                    }

                    break;
                // Reads the BPM function settings and prints all of their properties.
                case 10:
                    //讀BPM_Function
                    callBack = ((Connection)o3).SendMessage(SendMessage.ToCommand.settingRead_BPM_Function());
                    if (callBack == null)
                    {
                        Extention.SetText(richTextBox1, "No call back,Please try again");
                        return;
                    }

                    if (callBack.CMD == (byte)CommandList.NACK)
                    {
                        Extention.SetText(richTextBox1, "NACK");
                        return;
                    }
                    D.Setting_BPM_Function sbf = (D.Setting_BPM_Function)callBack.Data;
                    PrintAllProperties(sbf);
                    break;
                case 11:
                    //讀藍芽名稱
                    callBack = ((Connection)o3).SendMessage(SendMessage.ToCommand.bluetoothnameRead());
                    if (callBack == null)
                    {
                        Extention.SetText(richTextBox1, "No call back,Please try again");
                        return;
                    }

                    if (callBack.CMD == (byte)CommandList.NACK)
                    {
                        Extention.SetText(richTextBox1, "NACK");
                        return;
                    }
                    // This reply's Data is the name as a string, shown unchanged.
                    string bluetoothName = (string)callBack.Data;
                    Extention.SetText(richTextBox1, bluetoothName);
                    break;
                case 12:
                    //解密
                    callBack = ((Connection)o3).SendMessage(SendMessage.ToCommand.devicDecrypt(textBox8.Text));
                    if (callBack == null)
                    {
                        Extention.SetText(richTextBox1, "No call back,Please try again");
                        return;
                    }

                    if (callBack.CMD == (byte)CommandList.NACK)
                    {
                        Extention.SetText(richTextBox1, "NACK");
                        return;
                    }

                    Extention.SetText(richTextBox1, "ACK");
                    break;
                // Any other index, including -1 when nothing is selected, does nothing.
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns n spaces, for example n = 4 gives four spaces and n = 0 an empty string; a
        /// negative n makes Enumerable.Repeat throw.
        /// </summary>
        private string IntToSpace(int n) => string.Join("", Enumerable.Repeat(' ', n));

        /// <summary>
        /// Buffer shared by both printers. Text gathers here and goes to richTextBox1 either at the
        /// end of PrintAllProperties or just before a nested block is printed, so lines come out in
        /// property order.
        /// </summary>
        StringBuilder sb = new StringBuilder();
        /// <summary>
        /// Prints obj into richTextBox1, replacing the existing text unless append is true. A list
        /// prints each element's properties followed by a blank line, so two records give their two
        /// blocks separated by empty lines.
        /// </summary>
        void PrintAllProperties(object obj, bool append = false)
        {
            if (!append)
            {
                Extention.Clear(richTextBox1);
            }
            // The builder is a shared field. A recursive call from PrintAllPropertiesToTemp starts
            // with it empty, as the caller writes its pending lines to the box first, and every
            // call empties it again once its text is in the box.
            sb.Clear();

            if (obj is IList)
            {
                foreach (var id in obj as IList)
                {
                    PrintAllPropertiesToTemp(id, true);
                    sb.AppendLine();
                }
            }
            else
            {
                PrintAllPropertiesToTemp(obj, true);
            }

            // Writes out the lines gathered since the last nested block was printed.
            richTextBox1.AppendText(sb.ToString());
            sb.Clear();
        }

        /// <summary>
        /// Walks the public properties of obj through TypeDescriptor and writes name:value lines
        /// into sb at the current indent. Known list and array types are joined into one
        /// comma-separated line. Other lists, and class-typed values, are flushed and printed
        /// recursively one level deeper. Everything else prints its default text.
        /// </summary>
        void PrintAllPropertiesToTemp(object obj, bool append = false)
        {

            foreach (PropertyDescriptor item in TypeDescriptor.GetProperties(obj))
            {
                var name = item.Name;
                var value = item.GetValue(obj);
                // Set once the property has been written, so the later list, class and fallback
                // branches skip it.
                bool doAppened = false;

                //List<int>
                if (value is List<int>)
                {
                    // The counter puts a comma before every value but the first; for example, a
                    // List<int> {120, 80} named X at indent 2 gives "  X:120,80".
                    sb.AppendFormat(IntToSpace(縮排) + "{0}:", name);
                    int index = 0;
                    ((List<int>)value).ToList().ForEach(x => sb.AppendFormat("{0}{1}", index++ == 0 ? "" : ",", x));
                    sb.AppendLine();
                    doAppened = true;
                }
                //List<double>
                else if (value is List<double>)
                {
                    sb.AppendFormat(IntToSpace(縮排) + "{0}:", name);
                    int index = 0;
                    ((List<double>)value).ToList().ForEach(x => sb.AppendFormat("{0}{1}", index++ == 0 ? "" : ",", x));
                    sb.AppendLine();
                    doAppened = true;
                }
                //List<double>[]
                else if (value is List<double>[])
                {
                    // Element 0 prints on a line ending _R and element 1 on one ending _L, so the
                    // array must hold at least two lists that are not null.
                    sb.AppendFormat(IntToSpace(縮排) + "{0}_R:", name);
                    int index = 0;
                    ((List<double>[])value)[0].ForEach(x => sb.AppendFormat("{0}{1}", index++ == 0 ? "" : ",", x));
                    sb.AppendLine();

                    sb.AppendFormat(IntToSpace(縮排) + "{0}_L:", name);
                    index = 0;
                    ((List<double>[])value)[1].ForEach(x => sb.AppendFormat("{0}{1}", index++ == 0 ? "" : ",", x));
                    sb.AppendLine();
                    doAppened = true;
                }
                //List<string>
                else if (value is List<string>)
                {
                    // A List<string> is joined on one line; an empty list prints just "name:".
                    sb.AppendFormat(IntToSpace(縮排) + "{0}:{1}\r\n", name, string.Join(",", ((List<string>)value)));
                    doAppened = true;
                }
                //int[]
                else if (value is int[])
                {
                    sb.AppendFormat(IntToSpace(縮排) + "{0}:", name);
                    int index = 0;
                    ((int[])value).ToList().ForEach(x => sb.AppendFormat("{0}{1}", index++ == 0 ? "" : ",", x));
                    sb.AppendLine();
                    doAppened = true;
                }
                //List<int>[]
                else if (value is List<int>[])
                {
                    sb.AppendFormat(IntToSpace(縮排) + "{0}_R:", name);
                    int index = 0;
                    ((List<int>[])value)[0].ForEach(x => sb.AppendFormat("{0}{1}", index++ == 0 ? "" : ",", x));
                    sb.AppendLine();

                    sb.AppendFormat(IntToSpace(縮排) + "{0}_L:", name);
                    index = 0;
                    ((List<int>[])value)[1].ForEach(x => sb.AppendFormat("{0}{1}", index++ == 0 ? "" : ",", x));
                    sb.AppendLine();
                    doAppened = true;
                }
                else if (value is DateTimeOffset)
                {
                    // A DateTimeOffset is printed to the second without its offset. A plain
                    // DateTime is not a class, so it reaches the fallback line instead and uses
                    // its default text.
                    sb.AppendLine(IntToSpace(縮排) + $"{name}: {((DateTimeOffset)value).ToString("yyyy-MM-dd HH:mm:ss")}");
                    doAppened = true;
                }
                else if (value is string)
                {
                    // Strings are handled here because string is a class; otherwise they would
                    // reach the class branch and be printed by their properties instead of their
                    // text.
                    sb.AppendLine(IntToSpace(縮排) + string.Format("{0}:{1}", name, value));
                    doAppened = true;
                }

                //IList
                if (value is IList && !doAppened)
                {
                    // The lines before this one go to the box ahead of the nested text.
                    richTextBox1.AppendText(sb.ToString());
                    sb.Clear();
                    // Any list not matched above, such as a list of records, gets a heading line;
                    // each element is then printed with append true and followed by a newline.
                    // Elements of a type with no public properties, such as the bytes of a byte
                    // array, print only that newline.
                    richTextBox1.AppendText(IntToSpace(縮排) + string.Format("{0}:\r\n", name));

                    // Children print two spaces deeper, and the counter is restored after the loop
                    // so the properties that follow keep this level. For example, at 縮排 0 a list
                    // named Items prints "Items:" and then its elements' lines at 2 spaces.
                    縮排 += 2;
                    foreach (var id in value as IList)
                    {
                        PrintAllProperties(id, true);
                        richTextBox1.AppendText(Environment.NewLine);
                    }
                    縮排 -= 2;
                    doAppened = true;
                }
                //class
                else if (item.PropertyType.IsClass && !doAppened)
                {
                    // Chosen by the declared property type rather than the runtime value. Any
                    // class-typed property that was not already handled as a list or string is
                    // flushed and printed as a nested block. Value-type properties such as int,
                    // bool and enums fall through to the fallback line.
                    richTextBox1.AppendText(sb.ToString());
                    sb.Clear();
                    richTextBox1.AppendText(IntToSpace(縮排)+ string.Format("{0}:\r\n", name));
                    縮排 += 2;
                    PrintAllProperties(value, true);
                    縮排 -= 2;
                    doAppened = true;
                }

                //all type except class and struct and string
                if (!doAppened )
                {
                    // Uses the value's default text; for example, an int property Pulse holding 72
                    // at indent 0 prints "Pulse:72".
                    sb.AppendLine(IntToSpace(縮排) + string.Format("{0}:{1}", name, value));
                }

            }
        }

        /// <summary>
        /// Creates the device object from the key text and hooks both connection events. It then
        /// enables the BLE button and locks the key box and this button, so every later BLE
        /// connection uses the same key. If the constructor throws, the message is shown and
        /// nothing is locked.
        /// </summary>
        private void Button2_Click(object sender, EventArgs e)
        {
            try
            {
                key = textBox_key.Text;
                o3 = new global::WBP_O3.WBP_O3(key);
                ((Connection)o3).OnConnected += O3_OnConnected;
                ((Connection)o3).OnDisConnected += O3_OnDisConnected;
                button_BLE.IsEnabled = true;
                textBox_key.IsEnabled = false;
                (sender as Button).IsEnabled = false;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        [STAThread]
        private async void Button_BLE_Click(object sender, EventArgs e)
        {
            // Stops with a message unless GlobalFunction.WinRT_API_Support reports support.
            if (!GlobalFunction.WinRT_API_Support)
            {
                System.Windows.MessageBox.Show("Operating system requires Windows 10 1803 or higher!");
                return;
            }

            Window_BluetoothDiscover form_BLE_Discover = new Window_BluetoothDiscover();
            // ShowDialog blocks until the discovery window closes; its BLEAction and BLE_ID then
            // decide what happens.
            form_BLE_Discover.ShowDialog();

            switch (form_BLE_Discover.BLEAction)
            {
                case BLEAction.Connect:
                    if (o3 != null)
                    {
                        o3.Dispose();
                    }
                    // Connect replaces any existing object with a new one built from the same key
                    // and true. Only OnDisConnected is hooked; success is reported by calling
                    // O3_OnConnected once the checks below pass.
                    o3 = new global::WBP_O3.WBP_O3(key, true);
                    o3.OnDisConnected += O3_OnDisConnected;
                    var ttt = await o3.ConnectWithBLE(form_BLE_Discover.BLE_ID, false);
                    // The result's ErrorMessage is compared word for word with one text, and only
                    // that text shows the advice dialog; the Connected check below still runs
                    // afterwards.
                    if (ttt.ErrorMessage == "Device is unreachable (i.e. out of range or shutoff)")
                    {
                        System.Windows.MessageBox.Show("Please check the connection or unpair BLE, both of PC and blood pressure monitor.");
                        O3_OnDisConnected();
                    }

                    if (o3.Connected)
                    {
                        // Once connected, the device is paired; after a half-second pause a time
                        // read runs as a test command, and its result is not used.
                        await PairingHelper.PairDeviceAsync(form_BLE_Discover.BLE_ID);
                        await Task.Delay(500);

                        Exception excepton = null;
                        try
                        {
                            var y2 =await o3.SendMessageAsync(SendMessage.ToCommand.timeRead());
                        }
                        catch(Exception ex)
                        {
                            excepton = ex;
                        }

                        if (excepton != null)
                        {
                            // If the exception message holds this code, the PC side is unpaired,
                            // the user is asked to unpair on the monitor, and a disconnect is
                            // reported. Any other exception is held but ignored, and the
                            // connection is reported as made.
                            if (excepton.Message.Contains("0x80650005"))
                            {
                                await PairingHelper.UnpairDeviceAsync(form_BLE_Discover.BLE_ID);
                                System.Windows.MessageBox.Show("Please unpair BLE on blood pressure monitor.");
                                O3_OnDisConnected();
                                return;
                            }
                        }


                        O3_OnConnected();
                    }
                    break;
                case BLEAction.Disconnect:
                    // Only when the current object is a BLE connection is it disposed and replaced
                    // by a fresh one built as in Button2_Click, with both events hooked.
                    if (o3.ConnectionType == (byte)global::Connection.Enum.ConnectionType.BLE)
                    {
                        if (o3 != null)
                        {
                            o3.Dispose();
                        }
                        o3 = new global::WBP_O3.WBP_O3(key);
                        o3.OnConnected += O3_OnConnected;
                        o3.OnDisConnected += O3_OnDisConnected;
                    }
                    break;
                case BLEAction.Pair:
                    // Pair and Unpair act only on the selected BLE_ID and leave o3 unchanged.
                    await PairingHelper.PairDeviceAsync(form_BLE_Discover.BLE_ID);
                    break;
                case BLEAction.Unpair:
                    await PairingHelper.UnpairDeviceAsync(form_BLE_Discover.BLE_ID);
                    break;
                default:
                    break;
            }
        }
    }
}
