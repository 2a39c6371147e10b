using System.Reflection;

[assembly: AssemblyVersion(AssemblyProperties.AssemblyVersion)]
[assembly: AssemblyFileVersion(AssemblyProperties.AssemblyFileVersion)]
[assembly: AssemblyInformationalVersion(AssemblyProperties.AssemblyBranch)]
