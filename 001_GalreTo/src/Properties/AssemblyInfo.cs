using System.Runtime.CompilerServices;

// The tests reach the model's internal parts (the CFQL parser) directly.
[assembly: InternalsVisibleTo("GalreTo.Tests")]
