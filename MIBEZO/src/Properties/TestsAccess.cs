// Lets the test project reach the program's internal parsers and calculators.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("MIBEZO.Tests")]
