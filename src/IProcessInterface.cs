namespace _evvivel{
    /// <summary>
    /// One job that the start runs on the parsed configuration.
    /// </summary>
    interface IProcessInterface{
        void process(Configuration config);
    }
}
