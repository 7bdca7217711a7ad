using Xunit;

// The settings file (ConfigHelper) and the ODBC driver are shared by the whole process: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
