using System.Runtime.CompilerServices;

// The tests and examples play the machine: they write the stand-in's pin-status registers through
// NativMethods, at the addresses of GPIO's one register table.
[assembly: InternalsVisibleTo("BELNEREN.Tests")]
[assembly: InternalsVisibleTo("GPIOWrapper.Example")]
[assembly: InternalsVisibleTo("Communication.Example")]
