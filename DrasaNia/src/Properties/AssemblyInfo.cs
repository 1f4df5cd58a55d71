using System.Reflection;

// drasaNiaForm.updateClient compares this with version.txt on the update host.
[assembly: AssemblyConfiguration("1.0.0")]
