using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Security.Cryptography;

namespace _evvivel{
    /// <summary>
    /// Hashes the files of every configured folder, reports each file added, changed or removed
    /// since the stored hashes to every logger, and stores the new hashes.
    /// </summary>
    internal class CheckProcess : IProcessInterface{
      public void process(Configuration config){
        database.FileHashesDataTable table = new database.FileHashesDataTable();
		databaseTableAdapters.FileHashesTableAdapter adapter=new databaseTableAdapters.FileHashesTableAdapter();
		adapter.Connection=new System.Data.SqlClient.SqlConnection(config.DatabaseLocation);
		adapter.ClearBeforeFill=true;
		adapter.Fill(table);

		Hashtable found=new Hashtable();
		DateTime now=DateTime.Now;
		foreach(DirectoryInfo dir in config.Directories){
			if(Directory.Exists(dir.directory)){
				check(dir.directory,dir,table,found,now,config.OutputLog);
			}else{
				foreach(ILoggerInterface logger in config.OutputLog){
					logger.directoryNotFoundLog(dir.directory);
				}
			}
		}
		foreach(DataRow row in table.Select()){
			string file=row["File"].ToString();
			if(!found.ContainsKey(file)){
				foreach(ILoggerInterface logger in config.OutputLog){
					logger.removedLog(file);
				}
				row.Delete();
			}
		}
		adapter.Update(table);
		foreach(ILoggerInterface logger in config.OutputLog){
			logger.write();
		}
      }

      /// <summary>
      /// Checks the files of one folder, and its subfolders when the configured folder is recursive.
      /// </summary>
      private void check(string folder, DirectoryInfo dir, database.FileHashesDataTable table, Hashtable found, DateTime now, ArrayList loggers){
		foreach(string file in Directory.GetFiles(folder)){
			if(excluded(file,dir) || found.ContainsKey(file)){
				continue;
			}
			found[file]=true;
			string hash=Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(file)));
			DataRow row=table.Rows.Find(file);
			if(row==null){
				table.Rows.Add(file,hash,null,now);
				foreach(ILoggerInterface logger in loggers){
					logger.addedLog(file);
				}
				continue;
			}
			if(row["hash"].ToString()!=hash){
				row["hash"]=hash;
				foreach(ILoggerInterface logger in loggers){
					logger.changedLog(file);
				}
			}
			row["datechecked"]=now;
		}
		if(dir.recursive){
			foreach(string sub in Directory.GetDirectories(folder)){
				if(!excluded(sub,dir)){
					check(sub,dir,table,found,now,loggers);
				}
			}
		}
      }

      /// <summary>
      /// An excluded entry is a path of a file or folder.
      /// </summary>
      private static bool excluded(string path, DirectoryInfo dir){
		foreach(string entry in dir.excluded){
			if(Path.TrimEndingDirectorySeparator(Path.GetFullPath(entry))==Path.GetFullPath(path)){
				return true;
			}
		}
		return false;
      }
  }
}
