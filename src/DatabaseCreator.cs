/*
 * Sets up SQL Server storage for file hashes. CreateDatabase acts only when the configured data
 * file is absent: over a user-instance server connection it drops any database named after that
 * file path, creates one whose primary file is that path, and disables its Service Broker.
 * CreateTable connects through the configuration's attach-file connection string to create the
 * FileHashes table.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;

using System.Security.AccessControl;
using System.Security.Principal;


namespace _evvivel{
internal class DatabaseCreator {
		/// <summary>
		/// Reads the file's access control list, appends one allow or deny rule for the account,
		/// and writes the whole list back.
		/// </summary>
		private static void AddFileSecurity(string fileName, string account,
       FileSystemRights rights, AccessControlType controlType)
{
    FileSecurity fSecurity = new FileInfo(fileName).GetAccessControl();

    fSecurity.AddAccessRule(new FileSystemAccessRule(account,
    rights, controlType));

    new FileInfo(fileName).SetAccessControl(fSecurity);
}

    /// <summary>
    /// Doubles each closing bracket so the value stays inside a [..] identifier, e.g. a]b becomes
    /// a]]b; null passes through.
    /// </summary>
    private static string EscapeIdentifier(string value){
        return value==null ? null : value.Replace("]","]]");
    }

    /// <summary>
    /// Doubles each single quote for use inside a '..' string literal, e.g. O'Neil becomes O''Neil;
    /// null passes through.
    /// </summary>
    private static string EscapeLiteral(string value){
        return value==null ? null : value.Replace("'","''");
    }

    public static void CreateTable(Configuration config){

        SqlConnection myConnection=new SqlConnection();
        myConnection.ConnectionString=config.DatabaseLocation;
		
		SqlCommand myCommand = myConnection.CreateCommand();
		myCommand.CommandText="CREATE TABLE [dbo].[FileHashes]([File] [varchar](max) NOT NULL,[hash] [nvarchar](max) NULL,[type] [int] NULL,[datechecked] [datetime] NULL) ON [PRIMARY]";
		
		

		// Any failure, including a table that already exists, is discarded without output.
		try
		   {
          myConnection.Open();
          myCommand.ExecuteNonQuery();
          System.Console.WriteLine("Table created");
           

           }catch(Exception) {}finally{
		   	myConnection.Close();
		   }
    }
    public static void CreateDatabase(Configuration config){

        // check if exists
        if(File.Exists(config.DataFile)){
        }else{

        SqlConnection myConnection=new SqlConnection();
        myConnection.ConnectionString="Server="+config.DataSource+";"+config.DBSecurity+";user instance = TRUE";
		

		
		string sqlCommand;
		sqlCommand=" IF  EXISTS (SELECT name FROM sys.databases "+
					" WHERE name = N'"+EscapeLiteral(config.DataFile)+"') "+ 
					" DROP DATABASE [" + EscapeIdentifier(config.DataFile)+"]";

		SqlCommand myCommand = new SqlCommand(sqlCommand, myConnection);

		try
		   {
          myConnection.Open();
          Console.WriteLine("Dropping old database");
          myCommand.ExecuteNonQuery();

		  
           
           }catch(Exception)
            {
				Console.WriteLine("...");

		    }
        // Runs on the connection opened before the drop; if that Open failed, this command's
        // exception is caught and printed below.
        myCommand = new SqlCommand(" CREATE DATABASE  [" + EscapeIdentifier(config.DataFile)+"] " +
               "ON PRIMARY "+
               " (NAME = N'database', "+
               " FILENAME = '"+EscapeLiteral(config.DataFile)+"', "+
               " SIZE = 3MB, FILEGROWTH = 2MB ) ", myConnection);

		try
		   {
		   myCommand.ExecuteNonQuery();
		   myCommand=new SqlCommand("ALTER DATABASE  [" + EscapeIdentifier(config.DataFile)+"] SET  DISABLE_BROKER ",myConnection);
		   myCommand.ExecuteNonQuery();
           Console.WriteLine("Database created");
			   
           
           }catch(Exception er)
            {
				Console.WriteLine(er);
		    }
			finally {
			  myConnection.Close();
			}
			
        }
    }
}
}
