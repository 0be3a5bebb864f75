namespace _evvivel{
    /// <summary>
    /// One output: each report is handed to it as it is found, and write ends the check.
    /// </summary>
    interface ILoggerInterface{
        void addedLog(string file);
        void changedLog(string file);
        void removedLog(string file);
        void directoryNotFoundLog(string dir);
        void write();
    }
}
