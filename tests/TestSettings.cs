using Xunit;

// The kiosk's parts share static state (DependencyManager, PaymentProcessing) and files under
// <system drive>/Dispatcher, so the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
