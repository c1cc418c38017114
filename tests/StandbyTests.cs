/*
 * Exercises the standby's TCP commands one at a time through the Wire helpers. Each test sends a
 * bracketed command with its arguments, then checks the answer or the files and folders left on
 * disk. Paths are sent with backslashes but checked with Path.Combine, so the standby must map
 * those separators onto local paths. File transfers follow one exchange: path, size and data, with
 * each step acknowledged. Each test works in its own fresh temp folder. Two tests check that the
 * listener goes on serving after a refused address and after malformed requests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace tests
{
    /// <summary>Each command of MyTask.Worker, sent over TCP to the standby as tasklisten starts it.</summary>
    public class StandbyTests
    {
        static string NewDir()
        {
            string d = Path.Combine(Path.GetTempPath(), "standby_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(d);
            return d;
        }

        /// <summary>Sends a file after the command as the clients do: path, size, data, each acked.</summary>
        static void SendFile(string command, string remote, byte[] data)
        {
            using (TcpClient c = Wire.Open(command))
            {
                Wire.Send(c, remote); Wire.Ack(c);
                Wire.Send(c, data.Length.ToString()); Wire.Ack(c);
                // A zero-length file has no data step and no acknowledgement for it.
                if (data.Length > 0) { Wire.Send(c, data); Wire.Ack(c); }
                Wire.Drain(c);
            }
        }


        [Fact]
        public void Get_driver_lists_the_root_with_its_space()
        {
            List<string> drives = Wire.List("[get_driver]");
            // The filesystem root "/" is listed with 本地磁盘 as its type and a [freespace] field.
            Assert.Contains(drives, d => d.StartsWith("/[type]本地磁盘[driveformat]") && d.Contains("[freespace]"));
        }

        [Fact]
        public void Get_path_dir_and_get_path_file_list_the_folder()
        {
            string d = NewDir();
            Directory.CreateDirectory(Path.Combine(d, "a", "inner"));
            Directory.CreateDirectory(Path.Combine(d, "b"));
            File.WriteAllText(Path.Combine(d, "f.txt"), "x");
            List<string> dirs = Wire.List("[get_path_dir]" + d);
            dirs.Sort();
            // Folder a has a subfolder, so it is marked [exists_dir_o], while the empty folder b
            // has no mark. The list is sorted because its order is not fixed.
            Assert.Equal(new[] { Path.Combine(d, "a") + "[exists_dir_o]", Path.Combine(d, "b") }, dirs);
            // get_path_file lists only files, not folders.
            Assert.Equal(new[] { Path.Combine(d, "f.txt") }, Wire.List("[get_path_file]" + d));
        }

        [Fact]
        public void File_sync_oper_mirrors_each_change()
        {
            string d = NewDir();
            // The seed 1 gives the same 25000 bytes on every run.
            byte[] data = new byte[25000];
            new Random(1).NextBytes(data);
            SendFile("[file_sync_oper]noset", d + "\\f.bin", data);
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(d, "f.bin")));

            // Operations take comma-separated arguments: ren renames a file, cir creates a folder,
            // rir renames a folder and del deletes.
            Wire.Tell("[file_sync_oper]ren," + d + "\\f.bin," + d + "\\g.bin");
            Assert.False(File.Exists(Path.Combine(d, "f.bin")));
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(d, "g.bin")));

            Wire.Tell("[file_sync_oper]cir," + d + "\\children");
            Assert.True(Directory.Exists(Path.Combine(d, "children")));
            Wire.Tell("[file_sync_oper]rir," + d + "\\children," + d + "\\kids");
            Assert.False(Directory.Exists(Path.Combine(d, "children")));
            Assert.True(Directory.Exists(Path.Combine(d, "kids")));

            Wire.Tell("[file_sync_oper]del," + d + "\\g.bin");
            Assert.False(File.Exists(Path.Combine(d, "g.bin")));
        }

        [Fact]
        public void File_sync_restore_sends_the_tree_back_under_the_target()
        {
            string d = NewDir();
            Directory.CreateDirectory(Path.Combine(d, "sub"));
            File.WriteAllText(Path.Combine(d, "a.txt"), "alpha");
            File.WriteAllText(Path.Combine(d, "sub", "b.txt"), "");
            Dictionary<string, string> got = new Dictionary<string, string>();
            // The standby sends each file in turn as path, size and data, and ends with [*end*].
            using (TcpClient c = Wire.Open("[file_sync_restore][_source]" + d + "[_des]C:\\back"))
            {
                while (true)
                {
                    string path = Wire.Read(c);
                    if (path == "[*end*]") break;
                    Wire.Back(c);
                    long size = long.Parse(Wire.Read(c));
                    Wire.Back(c);
                    byte[] buff = new byte[size];
                    int n = 0;
                    while (n < size) n += c.GetStream().Read(buff, n, (int)size - n);
                    // For an empty file no data is sent, so the test sends no acknowledgement
                    // either.
                    if (size > 0) Wire.Back(c);
                    got[path] = Encoding.UTF8.GetString(buff);
                }
            }
            // A returned path is the target joined with the relative path by "/", as in
            // C:\back/a.txt.
            Assert.Equal("alpha", got["C:\\back/a.txt"]);
            Assert.Equal("", got["C:\\back/sub/b.txt"]);
        }

        [Fact]
        public void File_backup_receives_copies_and_sends_back()
        {
            string d = NewDir();
            SendFile("[file_backup]noset", d + "\\a.txt", Encoding.UTF8.GetBytes("first"));
            // Under file_backup, ren copies rather than moves, so both a.txt and b.txt hold
            // "first".
            Wire.Tell("[file_backup]ren," + d + "\\a.txt," + d + "\\b.txt");
            Assert.Equal("first", File.ReadAllText(Path.Combine(d, "a.txt")));
            Assert.Equal("first", File.ReadAllText(Path.Combine(d, "b.txt")));
            Wire.Tell("[file_backup]cir," + d + "\\x\\y");
            // rir copies the tree too: x/y stays, and z/y appears beside it.
            Wire.Tell("[file_backup]rir," + d + "\\x," + d + "\\z");
            Assert.True(Directory.Exists(Path.Combine(d, "x", "y")));
            Assert.True(Directory.Exists(Path.Combine(d, "z", "y")));
            Wire.Tell("[file_backup]cir," + d + "\\parent");
            Assert.True(Directory.Exists(Path.Combine(d, "parent")));

            using (TcpClient c = Wire.Open("[file_backup][file_backup_restore]" + d + "\\b.txt"))
            {
                // The restore answers with the size, "5", and after the acknowledgement sends the
                // five bytes.
                Assert.Equal("5", Wire.Read(c));
                Wire.Back(c);
                byte[] b = new byte[5];
                int n = 0;
                while (n < 5) n += c.GetStream().Read(b, n, 5 - n);
                Assert.Equal("first", Encoding.UTF8.GetString(b));
            }
        }

        [Fact]
        public void File_del_copy_and_import_act_on_the_standby_files()
        {
            string d = NewDir();
            File.WriteAllText(Path.Combine(d, "keep.txt"), "k");
            File.WriteAllText(Path.Combine(d, "move.txt"), "m");
            Directory.CreateDirectory(Path.Combine(d, "folder", "inner"));
            File.WriteAllText(Path.Combine(d, "folder", "inner", "f.txt"), "f");

            // keep_backup 1 copies and leaves the source; 2 moves it. Missing parents such as
            // out/deep are created, even with "/" and "\" mixed.
            Wire.Tell("[file_copy_info]" + d + "\\keep.txt[dest_path]" + d + "/out/deep/keep.txt[keep_backup]1");
            Wire.Tell("[file_copy_info]" + d + "\\move.txt[dest_path]" + d + "\\out\\move.txt[keep_backup]2");
            // A folder source is copied with its whole tree.
            Wire.Tell("[file_copy_info]" + d + "\\folder[dest_path]" + d + "\\out\\folder[keep_backup]1");
            Assert.True(File.Exists(Path.Combine(d, "keep.txt")));
            Assert.True(File.Exists(Path.Combine(d, "out", "deep", "keep.txt")));
            Assert.False(File.Exists(Path.Combine(d, "move.txt")));
            Assert.True(File.Exists(Path.Combine(d, "out", "move.txt")));
            Assert.True(File.Exists(Path.Combine(d, "out", "folder", "inner", "f.txt")));

            Wire.Tell("[file_copy_info_import]" + d + "\\out\\folder[dest_path]" + d + "\\back\\folder");
            Assert.True(File.Exists(Path.Combine(d, "back", "folder", "inner", "f.txt")));
            // A move with keep_backup 2 also works on folders and removes the source folder.
            Wire.Tell("[file_copy_info]" + d + "\\back\\folder[dest_path]" + d + "\\moved\\folder[keep_backup]2");
            Assert.True(File.Exists(Path.Combine(d, "moved", "folder", "inner", "f.txt")));
            Assert.False(Directory.Exists(Path.Combine(d, "back", "folder")));

            // file_del_info removes files and folders alike; here the folder still holds a
            // subfolder and a file.
            Wire.Tell("[file_del_info]" + d + "\\keep.txt");
            Wire.Tell("[file_del_info]" + d + "\\folder");
            Assert.False(File.Exists(Path.Combine(d, "keep.txt")));
            Assert.False(Directory.Exists(Path.Combine(d, "folder")));
        }

        [Fact]
        public void Oracle_create_dir_and_backup_keep_the_piece_and_its_flag()
        {
            string d = NewDir();
            // The asserted folder is the parent of the path's last part.
            Wire.Tell("[oracle_create_dir]" + d + "\\2026\\A\\test");
            Assert.True(Directory.Exists(Path.Combine(d, "2026", "A")));
            SendFile("[oracle_backup]" + d + "\\2026\\A", d + "\\2026\\A\\redo01.log", Encoding.UTF8.GetBytes("redo"));
            Assert.Equal("redo", File.ReadAllText(Path.Combine(d, "2026", "A", "redo01.log")));
            // The flag file in the year folder names the last slot, A. The test polls for up to 5
            // s, since the file may be written after the reply.
            Assert.True(Stack.WaitFor(() => File.ReadAllText(Path.Combine(d, "2026", "flag")) == "A", 5));
        }

        [Fact]
        public void Exist_and_md5_checks_answer_for_present_and_missing()
        {
            string d = NewDir();
            File.WriteAllText(Path.Combine(d, "f.txt"), "abc");
            Assert.Equal("true", Wire.Ask("[Dir_exist_check]" + d));
            Assert.Equal("false", Wire.Ask("[Dir_exist_check]" + d + "\\none"));
            Assert.Equal("true", Wire.Ask("[File_exist_check]" + d + "\\f.txt"));
            Assert.Equal("false", Wire.Ask("[File_exist_check]" + d + "\\none.txt"));
            // This is the MD5 of "abc" in uppercase hex; a missing file answers "false".
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", Wire.Ask("[Get_File_Md5]" + d + "\\f.txt"));
            Assert.Equal("false", Wire.Ask("[Get_File_Md5]" + d + "\\none.txt"));
        }

        [Fact]
        public void Dir_clear_merges_an_expired_dated_folder_and_keeps_a_young_one()
        {
            string d = NewDir();
            Directory.CreateDirectory(Path.Combine(d, "data"));
            File.WriteAllText(Path.Combine(d, "data", "changed.txt"), "old");
            File.WriteAllText(Path.Combine(d, "data", "gone.txt"), "g");
            // The dated copy holds a newer changed.txt, and delback_tmp.log lists gone.txt to
            // delete. backupdir.log lists this folder and an unrelated line.
            string dated = Path.Combine(d, "data2026-1-5 3;04;05");
            Directory.CreateDirectory(Path.Combine(dated, "data"));
            File.WriteAllText(Path.Combine(dated, "data", "changed.txt"), "new");
            File.WriteAllText(Path.Combine(dated, "delback_tmp.log"), Path.Combine(d, "data", "gone.txt") + Environment.NewLine);
            File.WriteAllText(Path.Combine(d, "backupdir.log"), dated + Environment.NewLine + "other" + Environment.NewLine);

            // With the value 1 the dated folder is left as it is.
            Wire.Tell("[dir_clear_info]" + d + "[***]1");
            Assert.True(Directory.Exists(dated));

            // With 0 the copy is merged: changed.txt takes the new text, gone.txt is deleted, the
            // folder is removed, and only "other" remains in backupdir.log.
            Wire.Tell("[dir_clear_info]" + d + "[***]0");
            Assert.False(Directory.Exists(dated));
            Assert.Equal("new", File.ReadAllText(Path.Combine(d, "data", "changed.txt")));
            Assert.False(File.Exists(Path.Combine(d, "data", "gone.txt")));
            Assert.Equal("other", File.ReadAllText(Path.Combine(d, "backupdir.log")).Trim());
        }

        [Fact]
        public void Dir_clear_restores_into_a_missing_base_and_keeps_a_folder_it_cannot_restore()
        {
            string d = NewDir();
            Directory.CreateDirectory(Path.Combine(d, "data2026-1-5 3;04;05", "data"));
            File.WriteAllText(Path.Combine(d, "data2026-1-5 3;04;05", "data", "a.txt"), "a");
            Directory.CreateDirectory(Path.Combine(d, "other2026-1-6 3;04;05", "other", "sub"));
            File.WriteAllText(Path.Combine(d, "other2026-1-6 3;04;05", "other", "sub", "b.txt"), "b");
            Directory.CreateDirectory(Path.Combine(d, "other"));
            // A file named sub sits where the backup has a folder, so that copy cannot be merged.
            File.WriteAllText(Path.Combine(d, "other", "sub"), "a file where the backup has a folder");

            // The missing data base folder is created from its copy, while the other dated folder
            // is kept as it is.
            Wire.Tell("[dir_clear_info]" + d + "[***]0");
            Assert.Equal("a", File.ReadAllText(Path.Combine(d, "data", "a.txt")));
            Assert.False(Directory.Exists(Path.Combine(d, "data2026-1-5 3;04;05")));
            Assert.True(File.Exists(Path.Combine(d, "other2026-1-6 3;04;05", "other", "sub", "b.txt")));
        }

        [Fact]
        public void A_client_from_an_address_not_allowed_is_closed_unheard()
        {
            using (TcpClient c = new TcpClient(new System.Net.IPEndPoint(System.Net.IPAddress.Parse("127.0.0.9"), 0)))
            {
                c.Connect(System.Net.IPAddress.Loopback, Wire.Port);
                Wire.Send(c, "[Dir_exist_check]" + Path.GetTempPath());
                c.ReceiveTimeout = 5000;
                Assert.Equal("", Wire.Read(c));
            }
            Assert.Equal("true", Wire.Ask("[Dir_exist_check]" + Path.GetTempPath()));
        }

        [Fact]
        public void Wrong_format_request_is_dropped_and_the_server_goes_on()
        {
            // One request has no [dest_path], and the other names a missing file; the listener
            // still answers the next request.
            Wire.Tell("[file_copy_info]no destination given");
            Wire.Tell("[file_backup][file_backup_restore]/no/such/file");
            Assert.Equal("true", Wire.Ask("[Dir_exist_check]" + Path.GetTempPath()));
        }
    
        [Fact]
        public void Database_state_is_kept_per_database_and_address()
        {
            // State is stored for databases a and b at 127.0.0.1.
            Assert.Equal("ok", Wire.Ask("[set_dbs_remote_state]a,b[*]127.0.0.1"));
            Assert.Equal("1", Wire.Ask("[get_dbs_remote_state]a,b[*]127.0.0.1"));
            Assert.Equal("1", Wire.Ask("[get_dbs_remote_state]b[*]127.0.0.1"));
            // A set that includes an unknown database gives 0, and so does the same database at
            // another address.
            Assert.Equal("0", Wire.Ask("[get_dbs_remote_state]a,never[*]127.0.0.1"));
            Assert.Equal("0", Wire.Ask("[get_dbs_remote_state]a[*]127.0.0.2"));
        }
    }
}
