/*
 * Keeps FileHashes rows in memory and moves them to and from the stored table over the
 * SqlConnection set on the adapter. Fill loads every stored row. Callers then add, edit or delete
 * rows, and Update turns each changed row into one INSERT, UPDATE or DELETE by its RowState, then
 * accepts the changes so a second Update sends nothing. DeleteQuery empties the stored table but
 * leaves any in-memory table as it is.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace _evvivel{
    /// <summary>
    /// The typed data set of the tool's database, written by hand with the members the jobs call.
    /// </summary>
    internal class database : DataSet{
        /// <summary>
        /// FileHashes with the columns of the CREATE TABLE in DatabaseCreator.CreateTable, keyed on File.
        /// </summary>
        internal class FileHashesDataTable : DataTable{
            public FileHashesDataTable() : base("FileHashes"){
                DataColumn file=Columns.Add("File",typeof(string));
                Columns.Add("hash",typeof(string));
                Columns.Add("type",typeof(int));
                Columns.Add("datechecked",typeof(DateTime));
                // Rows.Find in CheckProcess needs this key, and a second row with the same File is
                // refused with a ConstraintException.
                PrimaryKey=new DataColumn[]{file};
            }
        }
    }
}

namespace _evvivel.databaseTableAdapters{
    /// <summary>
    /// Reads and writes FileHashes; each call opens Connection and closes it again.
    /// </summary>
    internal class FileHashesTableAdapter{
        public SqlConnection Connection { get; set; }
        public bool ClearBeforeFill { get; set; }

        public void Fill(database.FileHashesDataTable table){
            if(ClearBeforeFill){
                table.Clear();
            }
            Connection.Open();
            try{
                // Load brings rows in as Unchanged, so Update sends only the edits made after
                // Fill.
                table.Load(new SqlCommand("SELECT [File], [hash], [type], [datechecked] FROM [dbo].[FileHashes]",Connection).ExecuteReader());
            }finally{
                Connection.Close();
            }
        }

        public int DeleteQuery(){
            Connection.Open();
            try{
                return new SqlCommand("DELETE FROM [dbo].[FileHashes]",Connection).ExecuteNonQuery();
            }finally{
                Connection.Close();
            }
        }

        /// <summary>
        /// Sends the added, changed and deleted rows, then accepts the changes.
        /// </summary>
        public int Update(database.FileHashesDataTable table){
            int count=0;
            Connection.Open();
            try{
                // Deleted rows stay in Rows until AcceptChanges, which is how they are reached
                // here; a row added and deleted before Update is already gone and sends nothing.
                foreach(DataRow row in table.Rows){
                    string sql;
                    if(row.RowState==DataRowState.Added){
                        sql="INSERT INTO [dbo].[FileHashes] ([File], [hash], [type], [datechecked]) VALUES (@File, @hash, @type, @datechecked)";
                    }else if(row.RowState==DataRowState.Modified){
                        sql="UPDATE [dbo].[FileHashes] SET [hash] = @hash, [type] = @type, [datechecked] = @datechecked WHERE [File] = @File";
                    }else if(row.RowState==DataRowState.Deleted){
                        sql="DELETE FROM [dbo].[FileHashes] WHERE [File] = @File";
                    }else{
                        continue;
                    }
                    SqlCommand command=new SqlCommand(sql,Connection);
                    // A Deleted row's current values cannot be read and an Added row has no
                    // original version, so only Added rows take the key from Current.
                    command.Parameters.AddWithValue("@File",row["File",row.RowState==DataRowState.Added ? DataRowVersion.Current : DataRowVersion.Original]);
                    if(row.RowState!=DataRowState.Deleted){
                        command.Parameters.AddWithValue("@hash",row["hash"]);
                        command.Parameters.AddWithValue("@type",row["type"]);
                        command.Parameters.AddWithValue("@datechecked",row["datechecked"]);
                    }
                    count+=command.ExecuteNonQuery();
                }
            }finally{
                Connection.Close();
            }
            // Reached only if every command succeeded; for example, one added, one edited and one
            // deleted row send three commands and leave two Unchanged rows.
            table.AcceptChanges();
            return count;
        }
    }
}
