// Forms and Splat state is global: run the test collections one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
