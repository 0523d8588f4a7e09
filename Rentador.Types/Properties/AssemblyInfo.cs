using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// General Information about an assembly is controlled through the following 
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyTitle("Rentador.Types")]
[assembly: AssemblyDescription("Free Hungarian Rentador DALNEVIO collection of basic types")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Rentador-DALNEVIO Biztosító Zrt.")]
[assembly: AssemblyProduct("Rentador.Types")]
[assembly: AssemblyCopyright("Copyright © Rentador-DALNEVIO Biztosító Zrt. 2009")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

// Setting ComVisible to false makes the types in this assembly not visible 
// to COM components.  If you need to access a type in this assembly from 
// COM, set the ComVisible attribute to true on that type.
[assembly: ComVisible(false)]

// The following GUID is for the ID of the typelib if this project is exposed to COM
[assembly: Guid("783e9ca0-aabc-4b01-9830-004d64a75f59")]

// Version information for an assembly consists of the following four values:
//
//      Major Version
//      Minor Version 
//      Build Number
//      Revision
//
[assembly: AssemblyVersion("1.2.7.0")]
[assembly: AssemblyFileVersion("1.2.7.0")]
