/*
 * Declares native entry points in Mysms.dll for modem initialisation, sending and reading SMS,
 * dialling and hanging up; each takes com and beter first and reports success as a bool.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace threadt
{
    /// <summary>
    /// No CharSet is set, so strings marshal as ANSI; ReadSms's StringBuilder arguments are
    /// writable buffers whose capacity callers should set beforehand.
    /// </summary>
    public class smsend
    {
        //动态库里的初始化函数
        [DllImport("Mysms.dll")]
        public static extern bool InitModem(Int32 com, Int32 beter);

        //动态库里的发送短信函数
        [DllImport("Mysms.dll")]
        public static extern bool SendSms(Int32 com, Int32 beter, string context, string code, bool english, bool mianti, bool report);

        //动态库里的读取短信函数
        [DllImport("Mysms.dll")]
        public static extern bool ReadSms(Int32 com, Int32 beter, Int32 smsId, StringBuilder context, StringBuilder code, StringBuilder gettime, bool del);

        //动态库里的拨打号码函数
        [DllImport("Mysms.dll")]
        public static extern bool Dail(Int32 com, Int32 beter, string code, string wav);

        //动态库里的挂断函数
        [DllImport("Mysms.dll")]
        public static extern bool HangUp(Int32 com, Int32 beter);
    }
}
