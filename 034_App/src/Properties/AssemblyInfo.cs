using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyTitle("SytaRa.License")]
[assembly: AssemblyProduct("SytaRa Licensing")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: InternalsVisibleTo("GalreTo.Tests")]
