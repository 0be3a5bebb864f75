using System;

namespace _evvivel{
    /// <summary>
    /// FileIntegrityChecker config.xml [clean]: makes the database and its table when they are
    /// missing, then runs the check, or with clean empties the stored hashes.
    /// </summary>
    internal class Program{
        public static void Main(string[] args){
            if(args.Length<1){
                Console.WriteLine("usage: FileIntegrityChecker <config file> [clean]");
                return;
            }
            Configuration config=new Configuration();
            config.readFile(args[0]);
            config.parseConfiguration();
            DatabaseCreator.CreateDatabase(config);
            DatabaseCreator.CreateTable(config);
            IProcessInterface job=new CheckProcess();
            if(args.Length>1 && args[1]=="clean"){
                job=new CleanProcess();
            }
            job.process(config);
        }
    }
}
