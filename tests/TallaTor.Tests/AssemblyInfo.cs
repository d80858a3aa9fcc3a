using Xunit;

// Mono 6.8 can crash (SIGSEGV in mono_class_from_typeref_checked) when test classes load
// TallaTor types on several threads at once, so the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
