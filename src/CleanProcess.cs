/*
 * Connects a FileHashes table adapter to the configured database, runs its DeleteQuery, then
 * passes a newly created, empty FileHashes table to Update.
 */
using System.Security;


namespace _evvivel{
    internal class CleanProcess : IProcessInterface{
      public void process(Configuration config){
        database.FileHashesDataTable table = new database.FileHashesDataTable();
		databaseTableAdapters.FileHashesTableAdapter adapter=new databaseTableAdapters.FileHashesTableAdapter();
		 adapter.Connection=new System.Data.SqlClient.SqlConnection(config.DatabaseLocation);
		adapter.DeleteQuery();      
		adapter.ClearBeforeFill=true;
		adapter.Update(table);   
       
    }

  }

   
}
