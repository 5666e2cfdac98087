/*
 * Opens a file or folder named in a JSON request, or shows the Form1 window when started with no
 * arguments. The JSON is the first argument when it begins with a brace, otherwise it is read from
 * standard input. FromJson turns it into a ClientParam, and the editor name is looked up in
 * config.ini beside the executable to find the program for an existing file.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Runtime.Serialization.Json;

namespace Telescape
{
    static class Program
    {
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filepath);
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                String s = "";
                foreach (string c in args)
                    s += c + ",";

                string inputStr = "";
                string errMsg = "";
                // Only a brace at position 0 counts as inline JSON; any other first argument makes
                // the request come from standard input.
                if (args[0].IndexOf("{") == 0){
                    inputStr = args[0];
                    errMsg = "来自命令行\n\nargs: " + s + "\n\n" + inputStr;
                }
                else{
                    inputStr = getInputStr();
                    if (inputStr == null)
                        return;
                    errMsg = "来自Chrome扩展\n\nargs:" + s + "\n\n通过Console.OpenStandardInput解析得到的：" + inputStr;
                }
                // On a parse failure FromJson returns its error text, so the as-cast yields null
                // and Main exits.
                ClientParam param = FromJson(inputStr) as ClientParam;
                if (param == null)
                    return;

                // An empty result means config.ini has no entry for this editor.
                string editor = getEditorFromIni(inputStr, param);
                if (File.Exists(param.FilePath))
                {
                    if (editor == "")
                    {
                        MessageBox.Show("来自Telescape的错误提示\n\n    找不到编辑器：" + param.Editor);
                    }
                    else if (param.Editor.ToLower() == "editplus")
                    {
                        Process.Start(editor, "-e \"" + param.FilePath + "\"");
                    }
                    else
                    {
                        Process.Start(editor, "\"" + param.FilePath + "\"");
                    }
                }
                else if (Directory.Exists(param.FilePath))
                {
                    // A directory is started as a bare path, with no program named.
                    Process.Start("\"" + param.FilePath + "\"");
                }
                else
                {
                    MessageBox.Show("来自Telescape的错误提示\n\n    找不到目标：" + param.FilePath);
                }
            }
            else
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new Form1());
            }
        }

        private static string getEditorFromIni(string _inputStr, ClientParam _cp)
        {
            StringBuilder sb = new StringBuilder(1000);
            // Reads the lower-cased editor name as a key in section Editor, so "EditPlus" reads
            // editplus. A null editor becomes an empty key, a missing key yields the "" default,
            // and values are cut to fit the 1000-character buffer.
            GetPrivateProfileString("Editor", (_cp.Editor ?? "").ToLower(),"", sb, 1000, Application.StartupPath + "\\config.ini");
            return sb.ToString();
        }

        private static object FromJson(string strJson)
        {
            try
            {
                DataContractJsonSerializer json = new DataContractJsonSerializer(typeof(ClientParam));
                // Whitespace around the JSON is trimmed before the UTF-8 bytes are parsed.
                MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(strJson.Trim()));
                return json.ReadObject(stream);
            }
            catch (Exception ex)
            {
                string msg = "错误：" + ex.GetType().ToString() + "\n" + ex.StackTrace + "\n\n" + ex.Message;
                MessageBox.Show(msg);
                return msg;
            }
        }

        private static string getInputStr()
        {
            try
            {
                Stream stm = Console.OpenStandardInput();
                int value = 0;
                byte[] bs = new byte[4];
                // The first four bytes hold the message length in the machine's byte order; bytes
                // 05 00 00 00 give 5 on little-endian hardware.
                stm.Read(bs, 0, 4);
                value = BitConverter.ToInt32(bs, 0);
                // A negative length gives an empty buffer and an empty string, which then fails to
                // parse.
                byte[] buffer = new byte[Math.Max(value, 0)];
                for (int i = 0; i < buffer.Length; i++)
                {
                    buffer[i] = (byte)stm.ReadByte();
                }
                return Encoding.UTF8.GetString(buffer);
            }
            catch(Exception ex)
            {
                string msg = "错误：" + ex.GetType().ToString() + "\n" + ex.StackTrace + "\n\n" + ex.Message;
                MessageBox.Show(msg);
                // Null makes Main return without opening anything.
                return null;
            }
        }
    }
}
