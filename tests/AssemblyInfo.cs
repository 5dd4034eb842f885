using Xunit;

// XMLHelper keeps one static document for the whole process, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
