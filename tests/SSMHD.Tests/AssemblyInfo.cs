// Every test drives the one static HDDriver and WinForms under Mono: run them one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
