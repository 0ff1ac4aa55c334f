// One UI thread, one local server and one mailbox serve every test: they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
