// Tests share the console (GroupingUtil.Main prints to it) and the host's static state: run them one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
