/*
 * Checks the Jet change queue directly through File_Backup_Data_Class. NewQueue copies the shipped
 * tempf.mdb template to a fresh temp file and opens it with the Jet 4.0 OLE DB provider, so each
 * test works on a filetable of its own. The tests cover reading rows oldest first in batches of
 * 50, and the subquery that picks out a file's newest row.
 */
using System;
using System.Collections;
using System.IO;
using Xunit;

namespace tests
{
    /// <summary>A file sync task's change queue: File_Backup_Data_Class on a copy of the shipped template.</summary>
    public class JetTests
    {
        public static File_Backup_Data_Class NewQueue()
        {
            // A GUID in the file name gives each test a separate queue file.
            string file = Path.Combine(Path.GetTempPath(), "tempf_" + Guid.NewGuid().ToString("N") + ".mdb");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sy_f_tmp", "tempf.mdb"), file);
            return new File_Backup_Data_Class("Provider=Microsoft.Jet.OleDb.4.0;Data Source=" + file);
        }

        [Fact]
        public void Queue_takes_rows_in_order_and_deletes_them()
        {
            File_Backup_Data_Class q = NewQueue();
            // 60 rows are inserted, so the top 50 query leaves 10 behind.
            for (int i = 1; i <= 60; i++)
                q.ExecuteCommand("insert into filetable(fileinfo,FileorDir,flag)values('/d/F" + i + ".txt',2,1)");
            ArrayList ids = q.GetFieldValueList("SELECT top 50 id  FROM filetable order by id ", "id");
            Assert.Equal(50, ids.Count);
            // Ids come back as strings, 1 through 50 in order.
            Assert.Equal("1", ids[0]);
            Assert.Equal("50", ids[49]);
            Assert.Equal("/d/F7.txt", q.GetFieldValue("select fileinfo from filetable where id=7", "fileinfo"));
            // The insert does not set operflag, and it reads back as 0.
            Assert.Equal("0", q.GetFieldValue("select operflag from filetable where id=7", "operflag"));
            q.ExecuteCommand("delete from filetable where id=1");
            // After id 1 is deleted, the next batch starts at 2.
            Assert.Equal("2", q.GetFieldValueList("SELECT top 50 id  FROM filetable order by id ", "id")[0]);
        }

        [Fact]
        public void Newest_row_of_a_file_is_found_by_the_subquery()
        {
            File_Backup_Data_Class q = NewQueue();
            q.ExecuteCommand("insert into filetable(fileinfo,FileorDir,flag)values('/d/a.txt',2,4)");
            q.ExecuteCommand("insert into filetable(fileinfo,FileorDir,flag)values('/d/b.txt',2,1)");
            // A row matches only if it is the file's newest by id and also has flag 4 or 1; {0} is
            // filled twice with the same path.
            string sql = "select id  from filetable where fileinfo='{0}' and FileorDir=2 and (flag=4 or flag=1 ) and id=(select top 1 id from filetable where fileinfo='{0}' order by id desc)";
            // a.txt has a single row, id 1 with flag 4, so it matches.
            Assert.Equal("1", q.GetFieldValue(string.Format(sql, "/d/a.txt"), "id"));
            q.ExecuteCommand("insert into filetable(fileinfo,FileorDir,flag)values('/d/a.txt',2,2)");
            // a.txt's newest row is now id 3 with flag 2, so nothing matches and GetFieldValue
            // gives an empty string.
            Assert.Equal("", q.GetFieldValue(string.Format(sql, "/d/a.txt"), "id"));
        }
    }
}
