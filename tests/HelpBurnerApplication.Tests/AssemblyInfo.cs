// The stand-in keeps one application, dispatcher and focus at a time, as the plug-in does: tests run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
