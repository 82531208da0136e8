using System;
using System.Reflection;
using TorvaDor;

namespace SELDARIX
{
    /// <summary>
    /// Application metadata read from the attributes of an assembly
    /// (<see cref="AssemblyTitleAttribute"/>, <see cref="AssemblyDescriptionAttribute"/>, <see cref="AssemblyCopyrightAttribute"/>,
    /// <see cref="AssemblyProductAttribute"/>, <see cref="AssemblyCompanyAttribute"/>) and its version.
    /// </summary>
    public sealed class AssemblyAppInfoProvider : IAppInfoProvider
    {
        private readonly Assembly assembly;

        public AssemblyAppInfoProvider()
            : this(Assembly.GetExecutingAssembly())
        {
        }

        internal AssemblyAppInfoProvider(Assembly assembly)
        {
            // A null assembly is rejected here, so every property can use it without checking.
            this.assembly = assembly ?? throw new ArgumentNullException(nameof(assembly));
        }

        public string Title => GetAttribute<AssemblyTitleAttribute>()?.Title
            ?? assembly.GetName().Name
            ?? string.Empty;

        public Version Version => assembly.GetName().Version ?? new Version(0, 0, 0, 0);

        public string Description => GetAttribute<AssemblyDescriptionAttribute>()?.Description ?? string.Empty;

        public string Product => GetAttribute<AssemblyProductAttribute>()?.Product ?? string.Empty;

        public string Copyright => GetAttribute<AssemblyCopyrightAttribute>()?.Copyright ?? string.Empty;

        public string Company => GetAttribute<AssemblyCompanyAttribute>()?.Company ?? string.Empty;

        private T GetAttribute<T>() where T : Attribute
            => assembly.GetCustomAttribute<T>();
    }
}
