/*
 * Calls an export of a native library by hand, and adds a boot menu entry with its boot files to
 * drive C. copyf loads asjwss.dll from the application folder, binds its copy export to the gscopy
 * delegate through GetProcAddress, passes three ANSI strings, and frees the library.
 * bootfile_modify appends a line to C:\boot.ini when its marker is missing and then calls
 * pe_filecopy, which copies the loader files and an image folder from the application folder to
 * C:\. Every failure is swallowed.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO;

namespace sytemex
{
    public unsafe class QYMLIDLL_USE
    {
        /// <summary>
        /// Pointer-typed delegate matching the native export. Its sbyte* parameters are why the
        /// class is declared unsafe.
        /// </summary>
        public  delegate int gscopy(sbyte* sq1, sbyte* sq2, sbyte* sq3);
        [DllImport("Kernel32", CharSet = CharSet.Ansi, EntryPoint = "LoadLibrary", ExactSpelling=false, PreserveSig=true)]
        public static extern int LoadLibrary(string fileName);

        [DllImport("Kernel32", CharSet = CharSet.Ansi, EntryPoint = "GetProcAddress", ExactSpelling=false, PreserveSig=true)]
        public static extern int GetProcAddress(int handle, string funcname);
        
        [DllImport("Kernel32", CharSet = CharSet.Ansi, EntryPoint = "FreeLibrary", ExactSpelling=false, PreserveSig=true)]
        public static extern int FreeLibrary(int handle);

        /// <summary>
        /// Looks up functionName in a loaded module and wraps it as a delegate of type t, which
        /// must be a delegate type. Returns null when the export is not found, because
        /// GetProcAddress returns 0.
        /// </summary>
        public static Delegate GetFunctionAddress(int dllModule, string functionName, Type t)
        {
            int address = GetProcAddress(dllModule, functionName);
            if (address == 0)
            {
                return null;
            }
            else
            {
                return Marshal.GetDelegateForFunctionPointer(new IntPtr(address), t);
            }
        }
        /// <summary>
        /// Wraps a raw function pointer as a delegate of type t, returning null for a zero pointer.
        /// </summary>
        public static Delegate GetDelegateFromIntPtr(IntPtr address, Type t)
        {
            if (address == IntPtr.Zero)
            {
                return null;
            }
            else
            {
                return Marshal.GetDelegateForFunctionPointer(address, t);
            }
        }
        /// <summary>
        /// Same as the IntPtr overload, for addresses held as int.
        /// </summary>
        public static Delegate GetDelegateFromIntPtr(int address, Type t)
        {
            if (address == 0)
            {
                return null;
            }
            else
            {
                return Marshal.GetDelegateForFunctionPointer(new IntPtr(address), t);
            }
        }

        /// <summary>
        /// Passes the three strings as byte pointers in the system ANSI code page, each ended by a
        /// null byte as the native copy expects. Always returns false, whatever the copy did.
        /// </summary>
        public static bool  copyf(string source, string det, string flag)
        {
            bool result = false;
            // The cast through object lets the byte[] from GetBytes be used as sbyte[], with the
            // bytes unchanged.
            sbyte[] source_str = (sbyte[])(object)System.Text.Encoding.Default.GetBytes(source + "\0");
            sbyte[] det_str = (sbyte[])(object)System.Text.Encoding.Default.GetBytes(det + "\0");
            sbyte[] flag_str = (sbyte[])(object)System.Text.Encoding.Default.GetBytes(flag + "\0");
            // fixed pins all three arrays so their addresses stay valid for the whole native call.
            fixed (sbyte* p1= source_str, p2= det_str, p3= flag_str)
            {
                int dllModule = 0;
                try
                {
                    dllModule = QYMLIDLL_USE.LoadLibrary(Application.StartupPath + "\\asjwss.dll");
                    // A missing DLL or export makes the delegate null, and the call then throws
                    // into the empty catch; the library is freed in any case.
                    QYMLIDLL_USE.gscopy copy = ((QYMLIDLL_USE.gscopy)(QYMLIDLL_USE.GetFunctionAddress(dllModule, "gs20101023copy", typeof(QYMLIDLL_USE.gscopy))));
                    copy(p1, p2, p3);
                }
                catch (Exception)
                {
                }
                finally
                {
                    if (dllModule != 0)
                    {
                        QYMLIDLL_USE.FreeLibrary(dllModule);
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// Adds the boot menu line only once, detected by the "sytemex-SoftWare" marker, and
        /// copies the boot files only when the line is first added.
        /// </summary>
        public static void bootfile_modify()
        {
            if (File.Exists("C:\\boot.ini") == true)
            {
                #region  ***存在***
                try
                {
                    FileInfo finf = new FileInfo("C:\\boot.ini");
                    FileAttributes boot_attr = finf.Attributes;
                    // The attribute check is done on the text of the flags, looking for
                    // "readonly".
                    if (finf.Attributes.ToString().ToLower().IndexOf("readonly") != -1)
                    {
                        // boot.ini is often read-only, so it is made writable to append and given
                        // back its own attributes afterwards.
                        finf.Attributes = FileAttributes.Normal;

                    }
                    StreamReader sr = new StreamReader("C:\\boot.ini");
                    string str = sr.ReadToEnd();
                    sr.Close();
                    // Finding the marker means the line was added before, so both the append and
                    // the file copies are skipped.
                    if (str.IndexOf("sytemex-SoftWare") < 0)
                    {
                        StreamWriter sw = File.AppendText("C:\\boot.ini");
                        sw.WriteLine("C:\\AVLDR=\"sytemex-SoftWare\"");
                        sw.Flush();
                        sw.Close();

                        QYMLIDLL_USE.pe_filecopy();
                    }
                    // Puts back the attributes saved before the change, including read-only.
                    finf.Attributes = boot_attr;
                }
                catch (Exception)
                {
                }
                #endregion
            }

        }
        /// <summary>
        /// Copies each boot file to C:\ only when it is missing there, so files already in place
        /// are kept. The three C:\AXPE files come from the log1 subfolder. One try wraps the whole
        /// list, so the first failure silently skips every copy after it.
        /// </summary>
        public static void pe_filecopy()
        {

            try
            {

          
            if (File.Exists("c:\\AVLDR") == false)
            {
                File.Copy(System.Windows.Forms.Application.StartupPath + "\\AVLDR", "c:\\AVLDR", true);
            }
            if (File.Exists("c:\\PELDR") == false)
            {
                File.Copy(System.Windows.Forms.Application.StartupPath + "\\PELDR", "c:\\PELDR", true);
            }
            if (File.Exists("c:\\WINPE.XPE") == false)
            {
                File.Copy(System.Windows.Forms.Application.StartupPath + "\\WINPE.XPE", "c:\\WINPE.XPE", true);
            }
            if (File.Exists("c:\\WNPEFONT.BIN") == false)
            {
                File.Copy(System.Windows.Forms.Application.StartupPath + "\\WNPEFONT.BIN", "c:\\WNPEFONT.BIN", true);
            }
            if (Directory.Exists("c:\\AXPE") == false)
            {
                // The folder is created before the three copies into it, which would fail without
                // it.
                Directory.CreateDirectory("c:\\AXPE");
            }
            if (File.Exists("c:\\AXPE\\NTDETECT.COM") == false)
            {
                File.Copy(Application.StartupPath + "\\log1\\NTDETECT.COM", "c:\\AXPE\\NTDETECT.COM", true);
            }
            if (File.Exists("c:\\AXPE\\SETUPLDR.BIN") == false)
            {
                File.Copy(Application.StartupPath + "\\log1\\SETUPLDR.BIN", "c:\\AXPE\\SETUPLDR.BIN", true);
            }
            if (File.Exists("c:\\AXPE\\WINPE.IM_") == false)
            {
                File.Copy(Application.StartupPath + "\\log1\\WINPE.IM_", "c:\\AXPE\\WINPE.IM_", true);
            }

            }
            catch (Exception)
            {
            }
        }
    }
}
