/*
 * Holds the program's settings read from an XML file. readFile loads the file into a DataSet, and
 * parseConfiguration must follow it to turn that DataSet into logger objects, database connection
 * parts and the directories to scan with their exclusions. The database parts are exposed raw and
 * also combined into a user-instance connection string.
 */
using System;
using System.Collections;
using System.Data;


namespace _evvivel {
   

   /// <summary>
   /// One directory to scan: its path, whether subdirectories are included, and the exclusion
   /// strings read from its exclude rows.
   /// </summary>
   class DirectoryInfo{
       public string directory;
       public bool recursive;
       public ArrayList excluded;

       public DirectoryInfo(){
           directory=null;
           recursive=false;
           this.excluded=new ArrayList();
       }

   }

   class Configuration{
       System.Data.DataSet config=null;

       ArrayList directories_;
       ArrayList outputLog;

       string dblocation_;
         string dbsource_;
         string dbfile_;

		string dbsecurity_;
		
		public string DataFile{
			get {
				return dbfile_;
			}
		}
		public string DBSecurity{
			get{
				return dbsecurity_;
			}
		}
         public string DataSource{
         get {
             return dbsource_;
         }
     }

       
    public ArrayList OutputLog {
        get {return outputLog;}
    }     
   
      public string DatabaseLocation{
          get{
              // The security text has no key of its own, so it must carry full key=value pairs;
              // e.g. source .\SQLEXPRESS, file C:\h.mdf, security Integrated Security=True give
              // Data Source=.\SQLEXPRESS; AttachDbFilename=C:\h.mdf;Integrated Security=True; User
              // Instance=True;.
              return " Data Source="+dbsource_+"; AttachDbFilename="+dbfile_+";"+dbsecurity_+"; User Instance=True;" ;

		  }
      }

      public ArrayList Directories {
          get{
            return directories_;
          }
      }

      

       public Configuration(){
           directories_=new ArrayList();
           outputLog=new ArrayList();
           
       }

       public void readFile(string filename){
           // Only the first call loads a file; later calls keep the data already loaded.
           if(this.config==null){

           config=new DataSet("config");
           config.ReadXml(filename);
           }
 
       }


       
       public void parseConfiguration(){
           
           // Without a prior readFile, every field keeps its constructor default.
           if(config==null){
               return;
           }

        try{
           DataTable outputs =  config.Tables["outputs"];
           DataTable database = config.Tables["database"];
           DataTable directories = config.Tables["directories"];
		   
         
           foreach(DataRow output in outputs.Rows){
               DataRow[] rows=output.GetChildRows("outputs_output");

               foreach(DataRow row in rows){
                   // Type matching ignores case, and an unrecognised type still yields a
                   // NULLLogger, so each output row adds one logger.
                   string type=row["type"].ToString().ToLower();
				   
                   if(type=="logfile"){
                   string filename=row["filename"].ToString();
                   outputLog.Add(new FileLogger(filename));
                   }else if(type=="syslog"){
					   string host =row["host"].ToString();
					   // A non-numeric port throws FormatException, which leaves the method
					   // through the rethrow below.
					   int port=int.Parse(row["port"].ToString());
					   outputLog.Add(new SysLogger(host,port));
				   }else if(type=="email"){
					   string to = row["to"].ToString();
					   string server=row["server"].ToString();
					   
					   outputLog.Add(new EmailLogger(server,to));
				   }else if(type=="eventlog"){
					   outputLog.Add(new EventLogger());
				   }else
                   {
                     outputLog.Add(new NULLLogger());

                   }

               }
        
           
           }

           
           // Only the first database row is read; an empty table throws.
           dbsource_=database.Rows[0]["datasource"].ToString();
           dbfile_=database.Rows[0]["datafile"].ToString();
		   dbsecurity_=database.Rows[0]["security"].ToString();

         

           // This is the whole loaded DataSet, so every directory row in the file is read, not
           // only those under the first directories row; at least one directories row must exist.
           DataSet ds = directories.Rows[0].Table.DataSet;
               
           foreach(DataRow r in ds.Tables["directory"].Rows){
               DirectoryInfo i = new DirectoryInfo();
               i.directory=r["location"].ToString();
               i.recursive=bool.Parse(r["recursive"].ToString());

               DataRow[] exc=r.GetChildRows("directory_excluded");
               foreach(DataRow row in exc){
                   DataRow[] excl=row.GetChildRows("excluded_exclude");
                   foreach(DataRow row2 in excl){
                   i.excluded.Add(row2[0].ToString());
                   }
               }

               directories_.Add(i);
           }
           

        }catch(Exception e){
           
			throw e;
        }

       }
   }
}
